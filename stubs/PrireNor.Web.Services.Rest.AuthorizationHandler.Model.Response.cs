// Stand-in for the missing product library PrireNor.Web.Services.Rest.AuthorizationHandler.Model.Response:
// the answer of a permission check.
namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Model.Response
{
    public partial class PermissionResponseInfo
    {
        public bool IsAuthorized { get; set; }
        public int IdWfClass { get; set; }
        public string Message { get; set; }
    }
}
