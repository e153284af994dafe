/*
 * Authorization rule that accepts a request when a named principal is present, the controller
 * class allows HTTP basic, and MethodWhitoutAttribute is set.
 */
namespace PrivaTo.Rest.Configuration.Security.Rules
{
    public class AllowHttpBasicClassAttributeRule : IAuthorizationRule
    {
        private readonly IRuleTool _ruleTool;

        public AllowHttpBasicClassAttributeRule(IRuleTool ruleTool)
        {
            _ruleTool = ruleTool;
        }

        public bool Eval(IAttributeRestActionRule enviromentRule)
        {
            // All three must hold, so a missing principal fails the rule whatever the attributes
            // are.
            if (_ruleTool.HasPrincipalInRequest()
                && enviromentRule.HasAllowHttpBasicClassAttribute
                && enviromentRule.MethodWhitoutAttribute)
            {
                return true;
            }

            return false;
        }
    }
}
