/*
 * Authorization rule that accepts a request when a named principal is present and the action
 * itself is marked for HTTP basic, whatever the class attributes are.
 */
namespace PrivaTo.Rest.Configuration.Security.Rules
{
    public class AllowHttpBasicMethodAttributeRule : IAuthorizationRule
    {
        private readonly IRuleTool _ruleTool;

        public AllowHttpBasicMethodAttributeRule(IRuleTool ruleTool)
        {
            _ruleTool = ruleTool;
        }

        public bool Eval(IAttributeRestActionRule enviromentRule)
        {
            // Unlike the class-level rule, this one does not consult MethodWhitoutAttribute.
            if (_ruleTool.HasPrincipalInRequest()
                && enviromentRule.HasAllowHttpBasicMethodAttribute)
            {
                return true;
            }

            return false;
        }
    }
}
