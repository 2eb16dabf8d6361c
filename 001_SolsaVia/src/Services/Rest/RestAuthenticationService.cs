/*
 * Sends sign-in, password change, token renewal, revocation and account deactivation to the
 * authentication service. AuthenticateAsync and RenewAccessTokenAsync go through
 * PostWithAppTokenAsync, which sets the app's SecurityToken as the bearer header and returns the
 * reply's AccessToken as a string. The other calls use PostAsync, which first runs
 * EnsureAuthorizationHeader. Null arguments are rejected before any request is made.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Security;
using Newtonsoft.Json;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Sign-in and the token lifecycle, under the auth/ route.
    /// </summary>
    public class RestAuthenticationService : JsonRestService, IAuthenticationService
    {
        public RestAuthenticationService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config, "auth/")
        {
        }

        public Task<string> AuthenticateAsync(string userName, string password, CancellationToken cancellationToken)
        {
            // This method is not async, so these ArgumentNullExceptions are thrown at the call
            // itself and not placed on the returned task.
            if (userName == null)
                throw new ArgumentNullException(nameof(userName));
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            return PostWithAppTokenAsync("authenticate", new { UserName = userName, Password = password }, cancellationToken);
        }

        public Task ChangePasswordAsync(string currentPassword, string newPassword, CancellationToken cancellationToken)
        {
            if (currentPassword == null)
                throw new ArgumentNullException(nameof(currentPassword));
            if (newPassword == null)
                throw new ArgumentNullException(nameof(newPassword));

            // The Task<JObject> from PostAsync is exposed as a plain Task, so the reply body is
            // discarded.
            return PostAsync("change-password", new { CurrentPassword = currentPassword, NewPassword = newPassword }, cancellationToken);
        }

        public Task<string> RenewAccessTokenAsync(string accessToken, CancellationToken cancellationToken)
        {
            if (accessToken == null)
                throw new ArgumentNullException(nameof(accessToken));

            return PostWithAppTokenAsync("renew-access-token", new { AccessToken = accessToken }, cancellationToken);
        }

        /// <summary>
        /// Passing null makes PostAsync send an empty JSON object as the body.
        /// </summary>
        public Task RevokeAccessTokenAsync(CancellationToken cancellationToken) => PostAsync("revoke-access-token", null, cancellationToken);

        public Task DeactivateAccount(CancellationToken cancellationToken) => PostAsync("deactivate-account", null, cancellationToken);

        /// <summary>
        /// Sign-in and renewal go out under the app-signed token. EnsureAuthorizationHeader would
        /// first renew an expired user token, and a renewal that waits on itself never ends.
        /// </summary>
        private async Task<string> PostWithAppTokenAsync(string apiMethod, object parameters, CancellationToken cancellationToken)
        {
            // The lock serializes writes to the client's shared default headers. The header is set
            // on the defaults rather than on one request, so it stays in place for later calls on
            // this client until something replaces it.
            lock (Client.DefaultRequestHeaders)
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", SecurityToken);

            using (var response = await PostJsonContent(apiMethod, JsonConvert.SerializeObject(parameters), cancellationToken))
            {
                var result = await GetResult(response).ConfigureAwait(false);
                // Returns null when the reply has no AccessToken property.
                return result["AccessToken"]?.ToString();
            }
        }
    }
}
