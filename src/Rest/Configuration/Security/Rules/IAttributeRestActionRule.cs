using PrireNor.Defs.Authentication.OAuth2.Model;
using System.Collections.Generic;

namespace PrivaTo.Rest.Configuration.Security.Rules
{
    /// <summary>
    /// Interface for action enviroment
    /// </summary>
    public interface IAttributeRestActionRule
    {
        /// <summary>
        /// Gets a value indicating whether it has allow anonymous method attribute
        /// </summary>
        bool HasAllowAnonymousMethodAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow anonymous class attribute
        /// </summary>
        bool HasAllowAnonymousClassAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has user authenticated class attribute
        /// </summary>
        bool HasUserAuthenticatedClassAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow oauth2 class attribute
        /// </summary>
        bool HasAllowOAuth2ClassAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has oauth2 scope class attribute
        /// </summary>
        bool HasOAuth2ScopeClassAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow user authenticated method attribute
        /// </summary>
        bool HasAllowUserAuthenticatedMethodAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow oauth2 method attribute
        /// </summary>
        bool HasAllowOAuth2MethodAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has oauth2 scope method attribute
        /// </summary>
        bool HasOAuth2ScopeMethodAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow httpBasic method attribute
        /// </summary>
        bool HasAllowHttpBasicMethodAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether it has allow httpBasic class attribute
        /// </summary>
        bool HasAllowHttpBasicClassAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether the controller method has no attributes
        /// </summary>
        bool MethodWhitoutAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether the controller has no attributes
        /// </summary>
        bool ClassWhitoutAttribute { get; }

        /// <summary>
        /// Gets the list of class oauth2 scope attribute
        /// </summary>
        List<OAuth2Scope> GetClassOAuth2Scopes { get; }

        /// <summary>
        /// Gets the list of method oauth2 scope attribute
        /// </summary>
        List<OAuth2Scope> GetMethodOAuth2Scopes { get; }
    }
}
