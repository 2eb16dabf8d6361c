/*
 * Declares asynchronous credential and token operations. Sign-in and renewal return a token
 * string. Password change, revocation and deactivation return no value and take no user argument.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IAuthenticationService
  {
    Task<string> AuthenticateAsync(string userName, string password, CancellationToken cancellationToken);

    Task ChangePasswordAsync(string currentPassword, string newPassword, CancellationToken cancellationToken);

    Task<string> RenewAccessTokenAsync(string accessToken, CancellationToken cancellationToken);

    Task RevokeAccessTokenAsync(CancellationToken cancellationToken);

    Task DeactivateAccount(CancellationToken cancellationToken);
  }
}
