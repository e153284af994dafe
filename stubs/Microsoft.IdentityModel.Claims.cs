// Stand-in for the missing library Microsoft.IdentityModel.Claims (Windows Identity Foundation): the
// claims identity of a federated sign-in and its claims.
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>The identity of a federated sign-in: its claims; its name is the value of the name claim.</summary>
    public partial class ClaimsIdentity : IClaimsIdentity
    {
        public ClaimsIdentity(IEnumerable<Claim> claims, string authenticationType)
        {
            Claims = new List<Claim>(claims);
            AuthenticationType = authenticationType;
        }

        public IList<Claim> Claims { get; }

        public string AuthenticationType { get; }

        public bool IsAuthenticated => !string.IsNullOrEmpty(AuthenticationType);

        public string Name => Claims.FirstOrDefault(c => c.ClaimType == System.Security.Claims.ClaimTypes.Name)?.Value;
    }
}
