// Stand-in for the missing product library PrireNor.Web.Services.Rest.ApplicationHandler.Model: how a
// process tree is asked for.
namespace PrireNor.Web.Services.Rest.ApplicationHandler.Model
{
    public partial class ProcessTreeRequest
    {
        public int IdApplication { get; set; } = -1;
        public int IdCategory { get; set; } = -1;
        public bool GroupByApplication { get; set; }
    }
}
