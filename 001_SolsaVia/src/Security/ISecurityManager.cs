using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Security
{
    /// <summary>
    /// Signs the user in and out and keeps the session that every service call runs under.
    /// </summary>
    public interface ISecurityManager : ISecurityContext
    {
        event EventHandler Authenticated;
        event EventHandler Unauthenticated;
        event EventHandler Unauthenticating;

        void Initialize();
        void Start();
        Task<LoginResult> LoginAsync(string userName, string password, CancellationToken cancellationToken);
        Task<bool> AutoLoginAsync(CancellationToken cancellationToken);
        Task LogoutAsync();
        void NotifyLoggingOut();
        void RequireLogin(Action retry);
        Task<string> EnsureAccessTokenAsync();
        void ExpireCache();
        bool ShowAnnouncement();
        void ViewedAnnouncement();
    }
}
