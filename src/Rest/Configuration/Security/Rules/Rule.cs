namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// Security attributes types
    /// </summary>
    public enum Rule
    {
        /// <summary>
        /// AuthenticatedAndOAuth2Attribute attribute
        /// </summary>
        AllowUserAuthenticatedAndOAuth2Attribute,

        /// <summary>
        /// AuthenticatedAttribute attribute
        /// </summary>
        AllowUserAuthenticatedAttribute,

        /// <summary>
        /// AllowAnonymousMethodAttribute attribute
        /// </summary>
        AllowAnonymousMethodAttribute,

        /// <summary>
        /// OAuth2Attribute attribute
        /// </summary>
        AllowOAuth2Attribute,

        /// <summary>
        /// AllowAnonymousClassAttribute attribute
        /// </summary>
        AllowAnonymousClassAttribute,

        /// <summary>
        /// AllowHttpBasicMethod attribute
        /// </summary>
        AllowHttpBasicMethodAttribute,

        /// <summary>
        /// AllowHttpBasicClass attribute
        /// </summary>
        AllowHttpBasicClassAttribute
    }
}
