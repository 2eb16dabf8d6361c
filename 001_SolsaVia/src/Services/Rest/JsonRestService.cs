using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// The calls the account, user, message, interop and authentication services share: a request
    /// under the route given to the constructor, sent with EnsureAuthorizationHeader and read
    /// through GetResult.
    /// </summary>
    public abstract class JsonRestService : RestService
    {
        protected JsonRestService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config, string route)
            : base(securityManager, securityContext, appContext, config)
        {
            // The trailing slash on the route keeps each method's path under it.
            Client.BaseAddress = new Uri(Client.BaseAddress, route);
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        protected Task<JObject> GetAsync(string requestUri, CancellationToken cancellationToken) => SendAsync(HttpMethod.Get, requestUri, null, cancellationToken);

        protected Task<JObject> PostAsync(string requestUri, object parameters, CancellationToken cancellationToken) => SendAsync(HttpMethod.Post, requestUri, parameters ?? new { }, cancellationToken);

        /// <summary>
        /// Without parameters the request has no body, as FriendAsync sends its PUT.
        /// </summary>
        protected async Task<JObject> SendAsync(HttpMethod method, string requestUri, object parameters, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            using (var request = new HttpRequestMessage(method, requestUri))
            {
                if (parameters != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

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
                    return await GetResult(response).ConfigureAwait(false);
            }
        }
    }
}
