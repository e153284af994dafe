// Stand-in for the missing product library PrireNor.Saml2: the SAML 2.0 service provider (its metadata
// document, built from SamlFederateOptions).
using System;
using System.Text;
using System.Xml.Linq;
using PrireNor.Defs.Authentication;
using PrireNor.Saml2.Errors;
using PrireNor.Saml2.Responses;
using Prirenor.Injection.Attributes;

namespace PrireNor.Saml2
{
    public partial interface ISaml2AuthenticationService
    {
        SPMetadataDocumentResponse GetServiceProviderMetadataDocument(string encoding, SamlFederateOptions options);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Saml2AuthenticationService : ISaml2AuthenticationService
    {
        private static readonly XNamespace Md = "urn:oasis:names:tc:SAML:2.0:metadata";

        public SPMetadataDocumentResponse GetServiceProviderMetadataDocument(string encoding, SamlFederateOptions options)
        {
            var response = new SPMetadataDocumentResponse();
            if (options == null || string.IsNullOrEmpty(options.ServiceProviderURL))
            {
                response.Error = new Saml2ErrorResponse().ConfigurationNotFoundError;
                return response;
            }
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(string.IsNullOrEmpty(encoding) ? "UTF-8" : encoding);
            }
            catch (ArgumentException)
            {
                enc = Encoding.UTF8;
            }
            var baseUrl = options.ServiceProviderURL.EndsWith("/") ? options.ServiceProviderURL : options.ServiceProviderURL + "/";
            var entityId = string.IsNullOrEmpty(options.ServiceProviderEntityId) ? baseUrl : options.ServiceProviderEntityId;
            var document = new XDocument(new XDeclaration("1.0", enc.WebName, null),
                new XElement(Md + "EntityDescriptor",
                    new XAttribute(XNamespace.Xmlns + "md", Md),
                    new XAttribute("entityID", entityId),
                    new XElement(Md + "SPSSODescriptor",
                        new XAttribute("AuthnRequestsSigned", "false"),
                        new XAttribute("WantAssertionsSigned", "true"),
                        new XAttribute("protocolSupportEnumeration", "urn:oasis:names:tc:SAML:2.0:protocol"),
                        new XElement(Md + "SingleLogoutService",
                            new XAttribute("Binding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"),
                            new XAttribute("Location", baseUrl + "saml2/logout")),
                        new XElement(Md + "NameIDFormat", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"),
                        new XElement(Md + "AssertionConsumerService",
                            new XAttribute("Binding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"),
                            new XAttribute("Location", baseUrl + "saml2/assertionConsumer"),
                            new XAttribute("index", "0"),
                            new XAttribute("isDefault", "true")))));
            response.Encoding = enc;
            response.Document = document.Declaration + Environment.NewLine + document.ToString();
            return response;
        }
    }
}
