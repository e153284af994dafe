// Stand-in for the missing product library PrireNor.Web.Services.Rest.ProcessesHandler.Model: how a
// process list is filtered.
namespace PrireNor.Web.Services.Rest.ProcessesHandler.Model
{
    public partial class ProcessListFilter
    {
        public string TaskState { get; set; } = "all";
        public bool OnlyFavorites { get; set; }
        public int IdWorkflow { get; set; } = -1;
    }
}
