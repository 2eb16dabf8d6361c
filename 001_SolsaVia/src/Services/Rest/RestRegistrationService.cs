/*
 * Sends visitor check-ins and check-in status queries as JSON POST requests to a check-in endpoint
 * under the inherited REST client's base address. Both calls follow the same order: build an
 * anonymous object, serialize it, ensure the authorization header, post, then read the response
 * through the base class's GetResult. Each request carries AppContext.UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities.CheckIns;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaVia.Services.Rest
{
    public class RestRegistrationService : RestService, IRegistrationService
    {
        public RestRegistrationService (
            ISecurityManager securityManager,
            ISecurityContext securityContext,
            IAppContext appContext,
            IDictionary<string, string> config
        )
            : base (securityManager, securityContext, appContext, config)
        {
            // Uri resolution keeps the base path only if it ends with a slash; otherwise its last
            // segment is replaced. The trailing slash here makes the relative paths used below,
            // empty and status/, resolve under check-in/.
            Client.BaseAddress = new Uri (Client.BaseAddress, "check-in/");
            Client.DefaultRequestHeaders.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
        }

        public async Task<bool> CheckIn (VisitorCheckIn visitorCheckIn, CancellationToken cancellationToken)
        {
            // Property names become the JSON keys in the request body, so renaming them changes
            // the request; EmailAddress is sent as email.
            var parameters = new {
                clubId = visitorCheckIn.ClubId,
                courseId = visitorCheckIn.CourseId,
                name = visitorCheckIn.Name,
                phoneNumber = visitorCheckIn.PhoneNumber,
                email = visitorCheckIn.EmailAddress,
                purpose = visitorCheckIn.Purpose,
                address = visitorCheckIn.Address,
                uniqueId = AppContext.UniqueId,
            };

            var json = JsonConvert.SerializeObject (parameters);
            await EnsureAuthorizationHeader ();

            HttpResponseMessage response;
            using (var content = new StringContent (json, Encoding.UTF8, "application/json")) {
                try {
                    response = await Client.PostAsync ("", content, cancellationToken).ConfigureAwait (false);
                } catch (Exception ex) {
                    // Any failure from sending, including cancellation, goes through
                    // WrapIfNetworkException, and whatever it returns is thrown.
                    throw WrapIfNetworkException (ex);
                }
            }

            // GetResult's parsed result is discarded here; only its completion matters.
            using (response) {
                await GetResult (response).ConfigureAwait (false);
            }

            // Returns true or throws; false is never returned.
            return await Task.FromResult (true);
        }

        public async Task<CheckInStatus> GetCheckInStatus (CancellationToken cancellationToken)
        {
            var parameters = new {
                uniqueId = AppContext.UniqueId,
            };

            var json = JsonConvert.SerializeObject (parameters);
            await EnsureAuthorizationHeader ();

            HttpResponseMessage response;
            using (var content = new StringContent (json, Encoding.UTF8, "application/json")) {
                try {
                    // Resolves to check-in/status/ relative to the adjusted base address.
                    response = await Client.PostAsync ("status/", content, cancellationToken).ConfigureAwait (false);
                } catch (Exception ex) {
                    throw WrapIfNetworkException (ex);
                }
            }

            using (response) {
                JObject result = await GetResult (response).ConfigureAwait (false);
                // Json.NET maps the result's properties onto CheckInStatus by name.
                return result.ToObject<CheckInStatus> ();
            }
        }
    }
}
