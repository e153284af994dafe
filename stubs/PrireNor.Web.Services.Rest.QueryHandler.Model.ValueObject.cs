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
