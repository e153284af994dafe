// Stand-in for the missing product library Prirenor.Metadata.Authentication.OAuth2: the client
// applications registered with the OAuth2 authorization server (kept in memory by the server).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PrireNor.Defs.Authentication.OAuth2.Model;

namespace Prirenor.Metadata.Authentication.OAuth2
{
    /// <summary>How long the tokens of an application live.</summary>
    public enum TokenLifetimeType
    {
        /// <summary>Expires AccessTokenLifetimeInMinutes after it is issued.</summary>
        Fixed,
        /// <summary>Expires AccessTokenLifetimeInMinutes after its last use.</summary>
        Sliding,
        /// <summary>Never expires.</summary>
        Unlimited
    }

    public static partial class TokenLifetimeTypeParser
    {
        /// <summary>The type of a name (case-insensitive); Fixed when empty or unknown.</summary>
        public static TokenLifetimeType ToType(string value)
        {
            TokenLifetimeType type;
            return Enum.TryParse(value ?? "", true, out type) ? type : TokenLifetimeType.Fixed;
        }
    }

    /// <summary>How a token request's redirect_uri is checked against the application's.</summary>
    public static partial class CallbackUriStrategy
    {
        public const string Exact = "exact";
        public const string StartsWith = "startsWith";
        public const string Any = "any";

        public static List<string> Strategies => new List<string> { Exact, StartsWith, Any };

        public static bool Matches(string strategy, string registered, string requested)
        {
            if (string.IsNullOrEmpty(requested))
            {
                return true;
            }
            switch (strategy)
            {
                case Any:
                    return true;
                case StartsWith:
                    return !string.IsNullOrEmpty(registered) && requested.StartsWith(registered, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.IsNullOrEmpty(registered) || string.Equals(registered, requested, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>A client application of the OAuth2 authorization server.</summary>
    public partial class OAuth2ServerApp
    {
        /// <summary>Null for "no such application".</summary>
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Website { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>authorization_code, password, client_credentials (comma-separated when several).</summary>
        public string AuthorizationGrantType { get; set; }
        public string RedirectUri { get; set; }
        public string RedirectUriStrategy { get; set; }
        public string UsernameCreator { get; set; }
        public string DefaultUserDomain { get; set; }
        public string DefaultUserName { get; set; }
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<OAuth2Scope> AllowedScope { get; set; } = new List<OAuth2Scope>();
        public int AccessTokenLifetimeInMinutes { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public TokenLifetimeType TokenLifetimeType { get; set; }
        public bool IsNative { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;

        public bool AllowsGrant(string grantType)
        {
            if (string.IsNullOrEmpty(AuthorizationGrantType))
            {
                return true;
            }
            return AuthorizationGrantType.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(g => string.Equals(g, grantType, StringComparison.OrdinalIgnoreCase));
        }

        public JObject ToJson()
        {
            // A serializer of its own: the names stay the properties' whatever JsonConvert.DefaultSettings holds.
            return JObject.FromObject(this, new JsonSerializer());
        }
    }
}
