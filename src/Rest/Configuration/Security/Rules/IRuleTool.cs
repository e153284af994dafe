namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// Interface to manage rules
    /// </summary>
    public interface IRuleTool
    {
        /// <summary>
        /// Gets calling method attribute
        /// </summary>
        /// <returns>The validation method</returns>
        string ValidationMethodUsed();

        /// <summary>
        /// Checks if it has an HttpListenerPrincipal in the request
        /// </summary>
        /// <returns>True if it has, false otherwise</returns>
        bool HasPrincipalInRequest();

        /// <summary>
        /// Gets the OAuth2 authorization scheme access token
        /// </summary>
        /// <returns>The beared access token</returns>
        string CurrentOAuth2AccessToken();

        /// <summary>
        /// Determine if a request is an OAuth2 or not
        /// </summary>
        /// <returns>True if it is an OAuth2 request, false otherwise</returns>
        bool IsOAuth2Request();

        /// <summary>
        /// Determines if the request has authenticated attributes and OAuth2 attributes
        /// </summary>
        /// <param name="enviromentRule">The rule to evaluate</param>
        /// <returns>True if it has, false otherwise</returns>
        bool HasUserAuthenticatedAndOAuth2Attribute(IAttributeRestActionRule enviromentRule);

        /// <summary>
        /// Determines if the request has OAuth2 attributes
        /// </summary>
        /// <param name="enviromentRule">The rule to evaluate</param>
        /// <returns>True if it has, false otherwise</returns>
        bool HasOAuth2Attribute(IAttributeRestActionRule enviromentRule);

        /// <summary>
        /// Determine if the request has http basic attributes
        /// </summary>
        /// <param name="environmentRule">The rule to evaluate</param>
        /// <returns>True if it has, false otherwise</returns>
        bool HasHttpBasicRule(IAttributeRestActionRule environmentRule);
    }
}
