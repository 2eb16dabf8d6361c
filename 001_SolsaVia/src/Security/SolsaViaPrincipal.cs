using System.Security.Claims;
using SolsaVia.Core.Entities;

namespace SolsaVia.Security
{
    /// <summary>
    /// The signed-in user: its Identity is always a SolsaViaIdentity, and UserId is the token's
    /// "passportId" claim.
    /// </summary>
    public class SolsaViaPrincipal : ClaimsPrincipal
    {
        public SolsaViaPrincipal(SolsaViaIdentity identity) : base(identity)
        {
        }

        public string UserId => FindFirst("passportId")?.Value;

        public string UserName => Identity.Name;

        public UserProfile Profile { get; set; }

        public string AppUITheme => Profile?.AppUITheme;
    }
}
