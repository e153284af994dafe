// Stand-in for the missing library Microsoft.IdentityModel.Claims (Windows Identity Foundation): the
// claims identity of a federated sign-in and its claims.
using System.Collections.Generic;
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    /// <summary>One claim of an identity.</summary>
    public partial class Claim
    {
        public Claim(string claimType, string value, string issuer = null)
        {
            ClaimType = claimType;
            Value = value;
            Issuer = issuer;
        }

        public string ClaimType { get; }

        public string Value { get; }

        public string Issuer { get; }
    }

    /// <summary>An identity that carries claims.</summary>
    public partial interface IClaimsIdentity : IIdentity
    {
        IList<Claim> Claims { get; }
    }
}
