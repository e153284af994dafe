// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject:
// the answer to a request to delete an analysis cube. Plain data.
namespace PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject
{
    public partial class DeleteCubeActionDummyResponse
    {
        public int IdCube { get; set; }
        public bool Deleted { get; set; }
        public string Message { get; set; }
    }
}

namespace PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject
{
    /// <summary>A node of the query tree (a folder or a query form).</summary>
    public partial class Node
    {
    }
}

namespace PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject
{
    using System;

    public partial class Node
    {
        /// <summary>The query form.</summary>
        public Guid GuidForm { get; set; }

        public string DisplayName { get; set; }

        public PrireNor.Web.Interfaces.Forms.QueryForms.QueryFormType QueryType { get; set; }

        /// <summary>The entity the query searches (the process entity of the cases it finds).</summary>
        public Guid GuidContextEntity { get; set; }
    }
}
