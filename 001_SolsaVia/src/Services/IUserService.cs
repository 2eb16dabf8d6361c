using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;

namespace SolsaVia.Services
{
    /// <summary>
    /// Operations for user profiles.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Gets the current user from the auth token.
        /// </summary>
        Task<UserProfile> GetUserProfileAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets user details from another user's auth token.
        /// </summary>
        Task<UserProfile> GetUserProfileAsync(string accessToken, CancellationToken cancellationToken);
    }
}
