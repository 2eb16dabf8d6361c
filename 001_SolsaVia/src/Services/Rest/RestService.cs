#region

using System;
using System.Collections.Generic;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Cache;
using SolsaVia.Core;
using SolsaVia.Resources;
using SolsaVia.Security;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace SolsaVia.Services.Rest
{
    public abstract class RestService
    {
        /// <summary>
        /// Expiry of the self-signed token in _securityToken; static, so one value is shared by all
        /// instances and subclasses.
        /// </summary>
        private static DateTime _expires;

        /// <summary>
        /// Must hold "ApiHost" for the base address; "ApiKey" and "ThirdPartyCode" are read only
        /// when SecurityToken builds a new JWT.
        /// </summary>
        private readonly IDictionary<string, string> _config;
        /// <summary>
        /// May be null, in which case both caching methods go straight to the network.
        /// </summary>
        private readonly DataCache _dataCache;
        private readonly JsonSerializer _serializer = JsonSerializer.CreateDefault();
        /// <summary>
        /// Cached signed JWT string, rebuilt by SecurityToken together with _expires.
        /// </summary>
        private static string _securityToken;

        /// <summary>
        /// Passes a null DataCache, so instances built this way never cache results.
        /// </summary>
        protected RestService(ISecurityManager securityManager, ISecurityContext securityContext,
                              IAppContext appContext, IDictionary<string, string> config)
            : this(securityManager, securityContext, appContext, config, null)
        {
        }

        /// <summary>
        /// Every argument except dataCache is required and throws ArgumentNullException when null.
        /// </summary>
        protected RestService(ISecurityManager securityManager, ISecurityContext securityContext,
                              IAppContext appContext, IDictionary<string, string> config, DataCache dataCache)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _dataCache = dataCache;
            AppContext = appContext ?? throw new ArgumentNullException(nameof(appContext));
            SecurityContext = securityContext ?? throw new ArgumentNullException(nameof(securityContext));
            SecurityManager = securityManager ?? throw new ArgumentNullException(nameof(securityManager));

            Client = new HttpClient { BaseAddress = new Uri(@"https://" + _config["ApiHost"] + @"/api/v1/") };
            Client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(appContext.Name, appContext.Version));
            // Second User-Agent entry is a parenthesised comment, e.g. "(Android, abc123)".
            Client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(@"(" + appContext.Platform + @", " + appContext.UniqueId + @")"));
            Client.DefaultRequestHeaders.Add(@"X-DG-AppPlatform", appContext.Platform);
            Client.DefaultRequestHeaders.Add(@"X-DG-AppClientId", appContext.UniqueId);
        }

        protected IAppContext AppContext { get; }
        protected HttpClient Client { get; }
        protected ISecurityContext SecurityContext { get; }
        protected ISecurityManager SecurityManager { get; }

        /// <summary>
        /// Picks the bearer token in order of preference: a token from EnsureAccessTokenAsync, then
        /// the authenticated identity's raw token, then the app-signed SecurityToken. It then
        /// writes the token to the shared default headers only if it differs.
        /// </summary>
        protected async Task EnsureAuthorizationHeader()
        {
            var identity = ((SolsaViaIdentity)SecurityContext.User.Identity);
            string accessToken = null;

            // A refresh is requested only when the identity holds a raw access token, is not
            // authenticated, and the manager is not in guest mode.
            if (!String.IsNullOrEmpty(identity.AccessToken?.RawData) && !identity.IsAuthenticated && !((SecurityManager as SecurityManager).GuestMode))
                accessToken = await SecurityManager.EnsureAccessTokenAsync();

            // An unauthenticated identity without a refreshed token falls back to the app-level
            // JWT from SecurityToken.
            var token = !String.IsNullOrEmpty(accessToken) ? accessToken :
                        identity.IsAuthenticated ? identity.AccessToken.RawData : SecurityToken;

            // If accessToken came from the identity object, but the headers hasn't been set, set it. We need this for inbound guest users.
            // Calls run in parallel on one client, and two writers at once can leave the token in
            // the header twice, which the server refuses.
            lock (Client.DefaultRequestHeaders)
            if (Client.DefaultRequestHeaders.Authorization?.Parameter != token)
            {
                // Assigning replaces the whole Authorization value instead of adding one, so the
                // header keeps a single token.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", token);
            }
        }

        /// <summary>
        /// Reads the body as JSON into a JObject and returns it on a 2xx status. Any other status
        /// is turned into an exception, using the body's ExceptionMessage and ExceptionType fields
        /// when present. The caller still owns and disposes the response.
        /// </summary>
        protected async Task<JObject> GetResult(HttpResponseMessage response)
        {
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(stream))
            using (var json = new JsonTextReader(reader))
            {
                try
                {
                    var result = (JObject)_serializer.Deserialize(json);
                    // The cache expiry from the response headers is added to the body as
                    // "CacheExpireAt", so it travels with the JObject that QueryCache receives.
                    var expireAt = DataCache.GetCacheExpiry(response);
                    if (expireAt != null && result != null)
                    {
                        result.Add(@"CacheExpireAt", expireAt);
                    }
                    if (response.IsSuccessStatusCode)
                        return result;

                    // Example: a 404 with an empty body gives a null result, so the message is
                    // Strings.GenericError and the inner exception reads "404 (Not Found)".
                    var exceptionMessage = result?[@"ExceptionMessage"]?.Value<string>() ?? Strings.GenericError;
                    var exceptionType = result?[@"ExceptionType"]?.Value<string>();
                    var innerException =
                        new HttpRequestException(string.Format(@"{0} ({1})", (int)response.StatusCode,
                                                                response.ReasonPhrase));
                    // A 401 becomes UnauthorizedAccessException rather than a ServiceException.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        throw new UnauthorizedAccessException(exceptionMessage, innerException);

                    throw ServiceException.CreateException(exceptionMessage, exceptionType, innerException);
                }
                catch (JsonException ex)
                {
                    // Unparseable JSON is reported with the generic message, and the parser error
                    // is kept as the inner exception.
                    throw new ServiceException(Strings.GenericError, ex);
                }
            }
        }

        /// <summary>
        /// Does not set the Authorization header, so callers run EnsureAuthorizationHeader first.
        /// The request content is disposed once the send completes, but the returned response
        /// belongs to the caller.
        /// </summary>
        protected async Task<HttpResponseMessage> PostJsonContent(string apiMethod, string json, CancellationToken cancellationToken)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    return await Client.PostAsync(apiMethod, content, cancellationToken)
                                       .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
            }
        }

        /// <summary>
        /// With no cache this is a plain POST plus GetResult. Otherwise QueryCache decides, by
        /// cacheKey, DefaultCacheTime and forceRefresh, whether the delegate runs.
        /// </summary>
        protected async Task<JObject> PostJsonContentWithCachingAsync(string apiMethod, string json, string cacheKey, bool forceRefresh,
                                                                      CancellationToken cancellationToken)
        {
            if (_dataCache == null)
            {
                using (var response = await PostJsonContent(apiMethod, json, cancellationToken))
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result;
                }
            }

            return await _dataCache.QueryCache(cacheKey, DataCache.DefaultCacheTime, async () =>
            {
                using (var response = await PostJsonContent(apiMethod, json, cancellationToken))
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    return result;
                }
            }, forceRefresh);
        }

        /// <summary>
        /// GET counterpart of PostJsonContent; network errors are wrapped the same way, and the
        /// response belongs to the caller.
        /// </summary>
        protected async Task<HttpResponseMessage> GetJsonContentAsync(string requestUri, CancellationToken cancellationToken)
        {
            try
            {
                return await Client.GetAsync(requestUri, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }
        }

        /// <summary>
        /// Same flow as PostJsonContentWithCachingAsync, but for a GET of requestUri.
        /// </summary>
        protected async Task<JObject> GetCachedJsonContentAsync(string requestUri, string cacheKey, bool forceRefresh,
                                                                CancellationToken cancellationToken)
        {
            if (_dataCache == null)
            {
                using (var response = await GetJsonContentAsync(requestUri, cancellationToken))
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result;
                }
            }

            var json = await _dataCache.QueryCache(cacheKey, DataCache.DefaultCacheTime, async () =>
            {
                using (var response = await GetJsonContentAsync(requestUri, cancellationToken))
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    return result;
                }
            }, forceRefresh);
            return json;
        }

        /// <summary>
        /// Classifies by the type's full name. For example, System.Net.Http.HttpRequestException
        /// becomes ServiceUnreachableException naming the API host, while
        /// System.Threading.Tasks.TaskCanceledException is returned unchanged. The caller does the
        /// throwing.
        /// </summary>
        protected Exception WrapIfNetworkException(Exception ex)
        {
            var typename = ex.GetType().FullName;
            return typename != null && (typename.StartsWith(@"System.Net.", StringComparison.Ordinal) ||
                                        typename.StartsWith(@"Java.Net.", StringComparison.Ordinal) ||
                                        typename.StartsWith(@"Java.IO.", StringComparison.Ordinal))
                ? new ServiceUnreachableException(string.Format(Strings.ServiceUnreachableError, Client.BaseAddress.Host), ex)
                : ex;
        }

        protected void ExpireCache()
        {
            SecurityManager.ExpireCache();
        }

        /// <summary>
        /// Builds a new HS256 JWT when none exists or when fewer than two minutes of its ten-hour
        /// lifetime remain. It is signed with the UTF-8 bytes of ApiKey, and ThirdPartyCode is the
        /// issuer. It has no audience, claims or not-before time. Example: a token created at 08:00
        /// expires at 18:00 and is rebuilt on the first read after 17:58.
        /// </summary>
        protected string SecurityToken
        {
            get
            {
                if (_securityToken == null || _expires.AddMinutes(-2) < DateTime.UtcNow)
                {
                    var created = DateTime.UtcNow;
                    _expires = created.AddHours(10);
                    var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config[@"ApiKey"]));
                    var header = new JwtHeader(new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
                    var payload = new JwtPayload(_config[@"ThirdPartyCode"],
                                                 null,
                                                 (IEnumerable<Claim>)null,
                                                 null,
                                                 _expires,
                                                 created);
                    var token = new JwtSecurityToken(header, payload);
                    _securityToken = new JwtSecurityTokenHandler().WriteToken(token);
                }
                return _securityToken;
            }
        }
    }
}
