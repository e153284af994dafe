namespace PrivaTo.Rest.Configuration.Security.Rules
{
    using PrireNor.Authentication.SessionValidationMethod;
    using PrireNor.Defs.Authentication.OAuth2.Model;
    using PrireNor.OAuth2.Errors;
    using PrireNor.OAuth2.Exceptions;
    using PrireNor.Web.Interfaces.Authentication.OAuth2;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class implement the IAuthorizationRule and evaluates if the allow o auth2 rule.
    /// </summary>
    public class AllowOAuth2AttributeRule : IAuthorizationRule
    {
        private readonly IOAuth2ErrorResponse _errors;
        private readonly IOAuth2AuthorizationServer _authorizationServer;
        private readonly IRuleTool _ruleTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowOAuth2AttributeRule" /> class.
        /// </summary>
        /// <param name="authorizationServer">The authorization server.</param>
        /// <param name="errors">The errors.</param>
        /// <param name="ruleTool">The rule tool.</param>
        public AllowOAuth2AttributeRule(IOAuth2AuthorizationServer authorizationServer, IOAuth2ErrorResponse errors, IRuleTool ruleTool)
        {
            _authorizationServer = authorizationServer;
            _errors = errors;
            _ruleTool = ruleTool;
        }

        /// <summary>
        /// Evaluates the specified rest environment rule.
        /// enviromentRule is the rule that contain the environment to evaluate.
        /// </summary>
        /// <param name="enviromentRule">The rest environment rule.</param>
        /// <returns>
        ///     <c>true</c> if the evaluation passed; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="OAuth2InvalidScopeException">thrown when the access token does not have sufficient scope.</exception>
        public bool Eval(IAttributeRestActionRule enviromentRule)
        {
            // All three conditions must hold: an OAuth2 attribute, a principal, and a session
            // validated by the API OAuth2 token. If any is missing, the method returns false so
            // other rules can be tried.
            if (_ruleTool.HasOAuth2Attribute(enviromentRule) && _ruleTool.HasPrincipalInRequest() && ValidationMethod.ApiOAuth2Token.Equals(_ruleTool.ValidationMethodUsed()))
            {
                List<OAuth2Scope> oAuth2Scopes = GetScopes(enviromentRule);

                // An empty scope list is passed through when neither the method nor the controller
                // declares scopes. Whether that passes depends on the authorization server.
                if (_authorizationServer.HasAccessTokenSufficientScope(_ruleTool.CurrentOAuth2AccessToken(), oAuth2Scopes))
                {
                    return true;
                }

                // A valid OAuth2 caller without enough scope gets an exception, not false. This
                // ends evaluation instead of falling through to other rules.
                throw new OAuth2InvalidScopeException();
            }

            return false;
        }

        /// <summary>
        /// Gets the scopes.
        /// </summary>
        /// <param name="enviromentRule">The environment rule.</param>
        /// <returns>list of scopes from attribute</returns>
        private List<OAuth2Scope> GetScopes(IAttributeRestActionRule enviromentRule)
        {
            List<OAuth2Scope> oAuth2Scopes = new List<OAuth2Scope>();

            // Method scopes replace controller scopes entirely and are not merged with them. For
            // example, controller [A] with method [B] requires only B.
            if (enviromentRule.HasOAuth2ScopeMethodAttribute)
            {
                oAuth2Scopes = enviromentRule.GetMethodOAuth2Scopes;
            }
            else if (enviromentRule.HasOAuth2ScopeClassAttribute)
            {
                oAuth2Scopes = enviromentRule.GetClassOAuth2Scopes;
            }

            return oAuth2Scopes;
        }
    }
}
