using System.ComponentModel.DataAnnotations;

namespace PrivaTo.Rest.Controllers.OAuth2AuthorizationServer.Model
{
    /// <summary>
    ///     Contains auth data
    /// </summary>
    public class FormData
    {
        /// <summary>
        ///     Saml2 State value.
        /// </summary>
        [StringLength(300)]
        public string state { get; set; }

        /// <summary>
        ///     Saml2 Error value.
        /// </summary>
        [StringLength(500)]
        public string error { get; set; }

        /// <summary>
        /// The base64 JWT Id Token.
        /// </summary>
        [StringLength(350)]
        public string id_token { get; set; }
    }
}
