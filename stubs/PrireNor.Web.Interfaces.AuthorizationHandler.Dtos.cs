// Stand-in for the missing product library PrireNor.Web.Interfaces.AuthorizationHandler.Dtos: the answer
// to an authorization question.
namespace PrireNor.Web.Interfaces.AuthorizationHandler.Dtos
{
    public partial class AuthorizationResultDto
    {
        public bool Authorized { get; set; }
        public string Reason { get; set; }
    }
}
