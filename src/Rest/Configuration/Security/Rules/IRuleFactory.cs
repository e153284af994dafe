namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// Rule for security attributes
    /// </summary>
    public interface IRuleFactory
    {
        /// <summary>
        /// Gets the rule for validation
        /// </summary>
        /// <param name="rule">The rule to find a validator</param>
        /// <returns>The corresponding validator for the rule</returns>
        IAuthorizationRule GetRule(Rule rule);
    }
}
