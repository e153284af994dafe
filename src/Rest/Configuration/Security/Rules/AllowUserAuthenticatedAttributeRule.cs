namespace PrivaTo.Rest.Configuration.Security.Rules
{
    using PrireNor.Authentication.SessionValidationMethod;
    using System;
    using System.Security.Authentication;

    /// <summary>
    /// This class implement the IAuthorizationRule and evaluates if the allow user authenticated rule.
    /// </summary>
    public class AllowUserAuthenticatedAttributeRule : IAuthorizationRule
    {
        private readonly IRuleTool _ruleTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowUserAuthenticatedAttributeRule" /> class.
        /// </summary>
        /// <param name="ruleTool">The rule tool.</param>
        public AllowUserAuthenticatedAttributeRule(IRuleTool ruleTool)
        {
            _ruleTool = ruleTool;
        }

        /// <summary>
        /// Evaluates the specified environment rule.
        /// enviromentRule is the rule that contain the environment to evaluate.
        /// </summary>
        /// <param name="enviromentRule">The environment rule.</param>
        /// <returns>
        ///     <c>true</c> if the evaluation passed; otherwise, <c>false</c>.
        /// </returns>
        public bool Eval(IAttributeRestActionRule enviromentRule)
        {
            // This rule applies when the method is explicitly marked, when neither the method nor
            // the controller has an AllowUserAuthenticated or AllowOAuth2 marker, or when the
            // method is unmarked and the controller is marked. A method carrying only AllowOAuth2
            // never matches.
            if (
                    enviromentRule.HasAllowUserAuthenticatedMethodAttribute ||
                    (enviromentRule.MethodWhitoutAttribute && enviromentRule.ClassWhitoutAttribute) ||
                    (enviromentRule.MethodWhitoutAttribute && enviromentRule.HasUserAuthenticatedClassAttribute)
                )
            {
                // Sessions validated by an OAuth2 token are excluded, so a bearer-token caller
                // cannot pass through the user-session path. Such sessions are left to the OAuth2
                // rule.
                if (_ruleTool.HasPrincipalInRequest() && !ValidationMethod.ApiOAuth2Token.Equals(_ruleTool.ValidationMethodUsed()))
                {
                    // With a signed-in user, the result is whatever the XSRF check decides.
                    return XSRFManager.VerifyXSRFSecurityBy(_ruleTool);
                }
            }

            return false;
        }
    }
}
