namespace PrivaTo.Rest.Configuration.Security.Rules
{
    using PrireNor.Authentication;
    using PrireNor.OAuth2.Errors;

    /// <summary>
    /// This class implement the IAuthorizationRule and evaluates if the allow user authenticated and o auth2 rule.
    /// </summary>
    public class AllowUserAuthenticatedAndOAuth2AttributeRule : IAuthorizationRule
    {
        private readonly IOAuth2ErrorResponse _errors;
        private readonly IRuleTool _ruleTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowUserAuthenticatedAndOAuth2AttributeRule" /> class.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="ruleTool">The rule tool.</param>
        public AllowUserAuthenticatedAndOAuth2AttributeRule(IOAuth2ErrorResponse errors, IRuleTool ruleTool)
        {
            _errors = errors;
            _ruleTool = ruleTool;
        }

        /// <summary>
        /// Gets a value indicating whether the authorization rule is accepted.
        /// </summary>
        /// <param name="enviromentRule">It's a enviroment rule</param>
        /// <returns>
        ///   <c>true</c> if the evaluation is allowed; otherwise, <c>false</c>.
        /// </returns>
        public bool Eval(IAttributeRestActionRule enviromentRule)
        {
            // Short-circuit order matters. The XSRF check runs only after the attribute and
            // principal checks pass, and it receives the rule tool to inspect the request.
            return _ruleTool.HasUserAuthenticatedAndOAuth2Attribute(enviromentRule)
                && _ruleTool.HasPrincipalInRequest()
                && XSRFManager.VerifyXSRFSecurityBy(_ruleTool);
        }
    }
}
