using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Security;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// The signed-in user's profile, under the user/ route.
    /// </summary>
    public class RestUserService : JsonRestService, IUserService
    {
        public RestUserService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config, "user/")
        {
        }

        public async Task<UserProfile> GetUserProfileAsync(CancellationToken cancellationToken)
        {
            var result = await GetAsync("profile", cancellationToken);
            return result.ToObject<UserProfile>();
        }

        /// <summary>
        /// Sends the given token on this one request, so the profile loads while the sign-in is
        /// still being set up. Without a token it is the signed-in user's profile.
        /// </summary>
        public async Task<UserProfile> GetUserProfileAsync(string accessToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(accessToken))
                return await GetUserProfileAsync(cancellationToken);

            using (var request = new HttpRequestMessage(HttpMethod.Get, "profile"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(@"Bearer", accessToken);

                HttpResponseMessage response;
                try
                {
                    response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<UserProfile>();
                }
            }
        }
    }
}
