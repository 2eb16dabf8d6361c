using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Cache;

namespace SolsaVia.Security
{
    /// <summary>
    /// The platform-free part of the security manager: the current user, the sign-in events and
    /// token renewal. A subclass signs in through the services and keeps the session on the
    /// device.
    /// </summary>
    public abstract class SecurityManager : ISecurityManager
    {
        private readonly DataCache _dataCache;
        private Task<bool> _renewal;

        protected SecurityManager(DataCache dataCache)
        {
            _dataCache = dataCache;
        }

        public event EventHandler Authenticated;
        public event EventHandler Unauthenticated;
        public event EventHandler Unauthenticating;

        /// <summary>
        /// A guest uses the app-signed token; an expired user token is then not renewed.
        /// </summary>
        public bool GuestMode { get; set; }

        public SolsaViaPrincipal User { get; private set; } = new SolsaViaPrincipal(new SolsaViaIdentity(null, null));

        public abstract void Initialize();
        public abstract Task<LoginResult> LoginAsync(string userName, string password, CancellationToken cancellationToken);

        /// <summary>
        /// Renews the session from the access token held, and returns whether it is valid again.
        /// </summary>
        public abstract Task<bool> AutoLoginAsync(CancellationToken cancellationToken);
        public abstract Task LogoutAsync();
        public abstract bool ShowAnnouncement();
        public abstract void ViewedAnnouncement();

        /// <summary>
        /// Resumes a session that is still valid.
        /// </summary>
        public virtual void Start() => OnAuthenticated();

        public virtual void NotifyLoggingOut() => Unauthenticating?.Invoke(this, EventArgs.Empty);

        public virtual void ExpireCache() => _dataCache?.Clear();

        /// <summary>
        /// Called after the server refused the user's token: renews the session and runs retry,
        /// or signs out when it cannot be renewed.
        /// </summary>
        public virtual async void RequireLogin(Action retry)
        {
            bool renewed;
            try
            {
                renewed = await AutoLoginAsync(CancellationToken.None);
            }
            catch (Exception)
            {
                renewed = false;
            }

            if (renewed)
                retry();
            else
                await LogoutAsync();
        }

        /// <summary>
        /// Returns a valid user token, renewing an expired one; concurrent callers share one
        /// renewal. Null when there is no session.
        /// </summary>
        public async Task<string> EnsureAccessTokenAsync()
        {
            var identity = (SolsaViaIdentity)User.Identity;
            if (identity.AccessToken == null)
                return null;

            if (!identity.IsAuthenticated)
            {
                var renewal = _renewal;
                if (renewal == null || renewal.IsCompleted)
                    _renewal = renewal = AutoLoginAsync(CancellationToken.None);
                await renewal;
            }

            return User.Identity.IsAuthenticated ? ((SolsaViaIdentity)User.Identity).AccessToken.RawData : null;
        }

        /// <summary>
        /// Replaces the session. A null token leaves the user signed out, keeping the
        /// name; the profile stays while the user is the same.
        /// </summary>
        protected void SetSession(string userName, string accessToken)
        {
            var token = string.IsNullOrEmpty(accessToken) ? null : new JwtSecurityToken(accessToken);
            User = new SolsaViaPrincipal(new SolsaViaIdentity(userName, token)) { Profile = userName == User.UserName ? User.Profile : null };
        }

        protected void OnAuthenticated() => Authenticated?.Invoke(this, EventArgs.Empty);

        protected void OnUnauthenticated() => Unauthenticated?.Invoke(this, EventArgs.Empty);
    }
}
