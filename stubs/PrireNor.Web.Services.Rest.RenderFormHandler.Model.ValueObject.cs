// Stand-in for the missing product library PrireNor.Web.Services.Rest.RenderFormHandler.Model.ValueObject:
// an offline change set (forms, rules or queries of one process).
using Prirenor.BusinessEntities.Forms;

namespace PrireNor.Web.Services.Rest.RenderFormHandler.Model.ValueObject
{
    public partial class ChangeSetVO
    {
        /// <summary>The change set's id.</summary>
        public int ChangeSet { get; set; }

        public ChangeSetType ChangeSetType { get; set; }

        public int IdWFClass { get; set; }

        public int IdWorkFlow { get; set; }

        /// <summary>The offline form definition as JSON (Forms change sets).</summary>
        public string OfflineForm { get; set; }

        public string Process { get; set; }

        /// <summary>Application/category/process path of the process.</summary>
        public string ProcessPath { get; set; }
    }
}
