// Stand-in for the missing product library PrireNor.OAuth2.Loader: loads the OAuth2 authorization
// server's client applications at start (seed.json "oauth2Applications").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.OAuth2;
using Prirenor.Metadata.Authentication.OAuth2;

namespace PrireNor.OAuth2.Loader
{
    public static partial class OAuth2ApplicationsLoader
    {
        /// <summary>The client applications of the seed data.</summary>
        public static List<OAuth2ServerApp> Load()
        {
            var tools = new OAuth2Tools();
            return Stubs.SeedData.Array("oauth2Applications").OfType<JObject>().Select(o => new OAuth2ServerApp
            {
                Id = Guid.TryParse((string)o["id"], out var id) ? id : Guid.NewGuid(),
                Name = (string)o["name"],
                Description = (string)o["description"],
                Website = (string)o["website"],
                ClientId = (string)o["clientId"],
                ClientSecret = (string)o["clientSecret"],
                AuthorizationGrantType = (string)o["grantTypes"],
                RedirectUri = (string)o["redirectUri"],
                RedirectUriStrategy = (string)o["redirectUriStrategy"] ?? CallbackUriStrategy.Exact,
                DefaultUserDomain = (string)o["defaultUserDomain"],
                DefaultUserName = (string)o["defaultUserName"],
                AllowedScope = tools.ParseScopes((string)o["scopes"]),
                AccessTokenLifetimeInMinutes = (int?)o["accessTokenLifetimeInMinutes"] ?? 60,
                TokenLifetimeType = TokenLifetimeTypeParser.ToType((string)o["tokenLifetimeType"]),
                IsNative = (bool?)o["isNative"] ?? false
            }).ToList();
        }
    }
}
