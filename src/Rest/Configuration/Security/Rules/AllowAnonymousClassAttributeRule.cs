namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// This class implement the IAuthorizationRule and evaluates if the allow anonymous class rule.
    /// </summary>
    public class AllowAnonymousClassAttributeRule : IAuthorizationRule
    {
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
            // A controller-level AllowAnonymous applies only when the method has no
            // AllowUserAuthenticated or AllowOAuth2 marker. Such method markers override the
            // controller's anonymous access.
            if (enviromentRule.HasAllowAnonymousClassAttribute && enviromentRule.MethodWhitoutAttribute)
            {
                return true;
            }

            return false;
        }
    }
}
