/*
 * Provides one shared factory, created on first use, that hands out authorization rule objects by
 * Rule value. The factory holds the OAuth2 authorization server, an error response object and a
 * rule tool, and passes these same instances to every rule that needs them. Each rule object is
 * built the first time its Rule value is requested and then kept in a field, so later calls for
 * that value return the same object. Values not handled by the switch yield null, so callers must
 * check the result.
 */
namespace PrivaTo.Rest.Configuration.Security.Rules
{
    using PrireNor.OAuth2.Errors;
    using PrireNor.Web.Interfaces.Authentication.OAuth2;

    /// <summary>
    /// This class implement the IRuleFactory and get the Rule to evaluate the authentication types.
    /// </summary>
    public class RuleFactory : IRuleFactory
    {
        /// <summary>
        /// Holds the single factory returned by GetInstance; it stays null until the first access
        /// of that property.
        /// </summary>
        private static IRuleFactory _ruleFactory;
        /// <summary>
        /// Cache fields, one per Rule case in GetRule; each is null until that case is first
        /// requested and then keeps its rule for the factory's lifetime.
        /// </summary>
        private AllowAnonymousClassAttributeRule _classAnonymousAttributeRule;
        private AllowUserAuthenticatedAndOAuth2AttributeRule _implicitAndOAuth2AttributeRule;
        private AllowUserAuthenticatedAttributeRule _implicitAttributeRule;
        private AllowAnonymousMethodAttributeRule _methodAnonymousAttributeRule;
        private AllowOAuth2AttributeRule _oauth2AttributeRule;
        private AllowHttpBasicMethodAttributeRule _httpBasicMethodAttributeRule;
        private AllowHttpBasicClassAttributeRule _httpBasicClassAttributeRule;
        /// <summary>
        /// Dependencies set once in the constructor and shared by every rule the factory creates,
        /// so all rules see the same rule tool and error response.
        /// </summary>
        private IOAuth2AuthorizationServer _oauth2AuthorizationServer;
        private IOAuth2ErrorResponse _oauth2Errors;
        private IRuleTool _ruleTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleFactory" /> class.
        /// </summary>
        /// <param name="oauth2AuthorizationServer">The o auth2 authorization server.</param>
        /// <param name="oauth2Errors">The o auth2 errors.</param>
        /// <param name="ruleTool">The rule tool.</param>
        private RuleFactory(IOAuth2AuthorizationServer oauth2AuthorizationServer, IOAuth2ErrorResponse oauth2Errors, IRuleTool ruleTool)
        {
            _oauth2AuthorizationServer = oauth2AuthorizationServer;
            _oauth2Errors = oauth2Errors;
            _ruleTool = ruleTool;
        }

        /// <summary>
        /// Gets the rule factory instance.
        /// </summary>
        /// <value>
        /// The instance rule factory.
        /// </value>
        public static IRuleFactory GetInstance
        {
            get
            {
                // Creates the factory only when none exists yet; after that, every access returns
                // the same object along with its cached rules.
                if (_ruleFactory == null)
                {
                    // The authorization server comes from the service locator, while the error
                    // response and rule tool are created here, so callers cannot supply their own
                    // through this property.
                    _ruleFactory = new RuleFactory(
                        Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<IOAuth2AuthorizationServer>.Service,
                        new OAuth2ErrorResponse(),
                        new RuleTool());
                }

                return _ruleFactory;
            }
        }

        /// <summary>
        /// Gets the rule.
        /// </summary>
        /// <param name="rule">It's the rule.</param>
        /// <returns>
        /// The rule.
        /// </returns>
        public IAuthorizationRule GetRule(Rule rule)
        {
            // Each case follows the same pattern: build the rule on first request, store it,
            // return the stored object. For example, two calls with Rule.AllowOAuth2Attribute
            // return one and the same AllowOAuth2AttributeRule.
            switch (rule)
            {
                case Rule.AllowAnonymousClassAttribute:
                    if (_classAnonymousAttributeRule == null)
                    {
                        // The anonymous rules read only the environment rule passed to Eval, so
                        // they need no constructor arguments.
                        _classAnonymousAttributeRule = new AllowAnonymousClassAttributeRule();
                    }

                    return _classAnonymousAttributeRule;

                case Rule.AllowAnonymousMethodAttribute:
                    if (_methodAnonymousAttributeRule == null)
                    {
                        _methodAnonymousAttributeRule = new AllowAnonymousMethodAttributeRule();
                    }

                    return _methodAnonymousAttributeRule;

                case Rule.AllowUserAuthenticatedAndOAuth2Attribute:
                    if (_implicitAndOAuth2AttributeRule == null)
                    {
                        _implicitAndOAuth2AttributeRule = new AllowUserAuthenticatedAndOAuth2AttributeRule(_oauth2Errors, _ruleTool);
                    }

                    return _implicitAndOAuth2AttributeRule;

                case Rule.AllowUserAuthenticatedAttribute:
                    if (_implicitAttributeRule == null)
                    {
                        _implicitAttributeRule = new AllowUserAuthenticatedAttributeRule(_ruleTool);
                    }

                    return _implicitAttributeRule;

                case Rule.AllowOAuth2Attribute:
                    if (_oauth2AttributeRule == null)
                    {
                        // Only the OAuth2 rule receives the authorization server, which it uses to
                        // check whether the access token has sufficient scope.
                        _oauth2AttributeRule = new AllowOAuth2AttributeRule(_oauth2AuthorizationServer, _oauth2Errors, _ruleTool);
                    }

                    return _oauth2AttributeRule;

                case Rule.AllowHttpBasicMethodAttribute:
                    if (_httpBasicMethodAttributeRule == null)
                    {
                        _httpBasicMethodAttributeRule = new AllowHttpBasicMethodAttributeRule(_ruleTool);
                    }

                    return _httpBasicMethodAttributeRule;

                case Rule.AllowHttpBasicClassAttribute:
                    if (_httpBasicClassAttributeRule == null)
                    {
                        _httpBasicClassAttributeRule = new AllowHttpBasicClassAttributeRule(_ruleTool);
                    }

                    return _httpBasicClassAttributeRule;

                // Any Rule value without a case here returns null instead of throwing.
                default:
                    return null;
            }
        }
    }
}
