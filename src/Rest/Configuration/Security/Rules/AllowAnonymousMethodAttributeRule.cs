namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// This class implement the IAuthorizationRule and evaluates if the allow anonymous method rule.
    /// </summary>
    public class AllowAnonymousMethodAttributeRule : IAuthorizationRule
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
            // Only the action's own AllowAnonymous marker counts here. The controller-level marker
            // is handled by the class rule.
            if (enviromentRule.HasAllowAnonymousMethodAttribute)
            {
                return true;
            }

            return false;
        }
    }
}
