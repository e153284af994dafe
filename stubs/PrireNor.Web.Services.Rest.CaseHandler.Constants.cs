// Stand-in for the missing product library PrireNor.Web.Services.Rest.CaseHandler.Constants: the
// names of the case handler's operations as the responses label them.
namespace PrireNor.Web.Services.Rest.CaseHandler.Constants
{
    public static partial class CaseOperations
    {
        public const string Reassigned = "reassigned";
        public const string Deleted = "deleted";
        public const string Executed = "executed";
    }
}
