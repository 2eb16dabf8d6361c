using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace SolsaVia.Security
{
    /// <summary>
    /// The user's identity, made from the access token's claims. It keeps an expired token, so the
    /// session can be renewed, but counts as authenticated only while the token is valid.
    /// </summary>
    public class SolsaViaIdentity : ClaimsIdentity
    {
        private readonly string _name;

        public SolsaViaIdentity(string name, JwtSecurityToken accessToken)
            : base(accessToken?.Claims, "Bearer")
        {
            _name = name;
            AccessToken = accessToken;
        }

        public JwtSecurityToken AccessToken { get; }

        public override bool IsAuthenticated => AccessToken != null && AccessToken.ValidTo > DateTime.UtcNow;

        public override string Name => _name;
    }
}
