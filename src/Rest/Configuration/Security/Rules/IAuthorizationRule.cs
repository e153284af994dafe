namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// Action rule for enter to action method
    /// </summary>
    public interface IAuthorizationRule
    {
        /// <summary>
        /// Validate if any enviroment action attribute is valid
        /// </summary>
        /// <param name="enviromentRule">The environment to validate</param>
        /// <returns>true if the rule is valid, false otherwise</returns>
        bool Eval(IAttributeRestActionRule enviromentRule);
    }
}
