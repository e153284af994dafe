// Stand-in for the missing product library PrireNor.Saml2.Responses: the answers of the SAML2 service.
using System.Text;
using PrireNor.Defs.Authentication;

namespace PrireNor.Saml2.Responses
{
    /// <summary>The service provider's metadata document.</summary>
    public partial class SPMetadataDocumentResponse
    {
        public string Document { get; set; }
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public AuthErrorResponse Error { get; set; }
        public bool HasError => Error != null;
    }
}
