/*
 * Wraps the mygolf REST endpoints for comments on scores, friends and friend requests, player
 * profiles and pictures, score listings, course, club and marker searches, advertising and
 * competitions. Each request method checks its arguments, awaits EnsureAuthorizationHeader from
 * the base class, and serializes an anonymous object or JObject into a UTF-8 JSON body. It then
 * sends the request through the shared Client, whose base address the constructor points at
 * mygolf/, and reads named properties from the JSON that GetResult returns. Exceptions thrown
 * while sending go through WrapIfNetworkException, while exceptions raised by GetResult propagate
 * unchanged. Ad, profile, score-list and top-score reads go through the base caching helpers
 * instead. Their keys join a CacheKey prefix, the signed-in user's id, and either the request URI
 * or an MD5 hex digest of the request text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Cache;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Resources;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Club = SolsaVia.Core.Entities.Club;
using Course = SolsaVia.Core.Entities.Course;
using Gender = SolsaVia.Core.Entities.Gender;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Implements IMyGolfService on top of RestService, from which Client, SecurityManager and the
    /// authorization, result and caching helpers used below are inherited.
    /// </summary>
    public class RestMyGolfService : RestService, IMyGolfService
    {
        /// <summary>
        /// Same DataCache instance that the constructor also hands to the base class.
        /// </summary>
        private readonly DataCache dataCache;

        public RestMyGolfService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config, DataCache dataCache)
            : base(securityManager, securityContext, appContext, config, dataCache)
        {
            this.dataCache = dataCache;

            // Uri combination keeps the old path only when it ends in a slash, so a base path of
            // /api/ becomes /api/mygolf/, and request paths such as score/12 then resolve to
            // /api/mygolf/score/12; every request path below is relative with no leading slash for
            // this reason.
            Client.BaseAddress = new Uri(Client.BaseAddress, "mygolf/");
        }

        /// <summary>
        /// Posts the text as a Comment property to score/{scoreId}/comment; an empty string passes
        /// the null check and is sent as is.
        /// </summary>
        public async Task CreateCommentAsync(string text, int scoreId, CancellationToken cancellationToken)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            // Zero is accepted; only negative ids are rejected, before any authorization or
            // request work is done.
            if (scoreId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(scoreId));

            var parameters = new
            {
                Comment = text,
            };
            var json = JsonConvert.SerializeObject(parameters);

            // Awaited without ConfigureAwait(false), unlike the send and result calls, so this
            // await resumes on the caller's context.
            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                // Only the send sits in the try, so WrapIfNetworkException sees failures from
                // sending, including cancellation, but not anything raised later by GetResult.
                try
                {
                    response = await Client.PostAsync($"score/{scoreId}/comment", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // WrapIfNetworkException returns an exception rather than throwing it; the
                    // throw here raises whatever it hands back.
                    throw WrapIfNetworkException(ex);
                }

                // The response is disposed only after GetResult has finished with it; the value
                // GetResult returns is not used by this method.
                using (response)
                    await GetResult(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// DELETE on the comment's own path under its score; both ids must be non-negative, and
        /// zero passes.
        /// </summary>
        public async Task DeleteCommentAsync(int commentId, int scoreId, CancellationToken cancellationToken)
        {
            if (commentId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(commentId));
            if (scoreId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(scoreId));

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.DeleteAsync($"score/{scoreId}/comment/{commentId}", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
                await GetResult(response).ConfigureAwait(false);
        }

        /// <summary>
        /// DELETE on profile/image, the same path UpdatePlayerProfilePictureAsync posts to; no
        /// argument names a user.
        /// </summary>
        public async Task DeletePlayerProfilePictureAsync(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.DeleteAsync("profile/image", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
                await GetResult(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Always searches with isCasualGolferSearch false and keeps only the result list, dropping
        /// SearchHint; the list is null when the response has no Results.
        /// </summary>
        public async Task<IList<FriendSearchResult>> FindPotentialFriendsAsync(string name, int? clubId, CancellationToken cancellationToken)
        {
            var response = await FindPlayersAsync(name, clubId, false, cancellationToken);
            return response.FriendSearchResults;
        }

        /// <summary>
        /// Packs the loose arguments into a SearchParameters, leaving SearchByMembershipNumber and
        /// CountryCode at their defaults.
        /// </summary>
        public async Task<FindPlayersResponse> FindPlayersAsync(string name, int? clubId, bool isCasualGolferSearch, CancellationToken cancellationToken)
        {
            return await FindPlayersAsync(new SearchParameters { SearchText = name, ClubId = clubId, IsCasualGolferSearch = isCasualGolferSearch }, cancellationToken);
        }

        /// <summary>
        /// Maps SearchParameters onto the server's names (SearchText as SearchKeyword,
        /// IsCasualGolferSearch as IsCasualGolfer) and posts them to search-for-friends.
        /// </summary>
        public async Task<FindPlayersResponse> FindPlayersAsync(SearchParameters searchParams, CancellationToken cancellationToken)
        {
            // nameof(searchParams.SearchText) yields just SearchText as the reported parameter
            // name; ClubId, CountryCode and the flags are not checked.
            if (searchParams.SearchText == null)
                throw new ArgumentNullException(nameof(searchParams.SearchText));

            var parameters = new
            {
                ClubId = searchParams.ClubId,
                SearchKeyword = searchParams.SearchText,
                SearchByMembershipNumber = searchParams.SearchByMembershipNumber,
                IsCasualGolfer = searchParams.IsCasualGolferSearch,
                CountryCode = searchParams.CountryCode
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-for-friends", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    // Both properties are optional: a missing SearchHint or Results leaves the
                    // matching field null instead of throwing.
                    return new FindPlayersResponse { SearchHint = result["SearchHint"]?.ToString(), FriendSearchResults = result["Results"]?.ToObject<IList<FriendSearchResult>>() };
                }
            }
        }

        /// <summary>
        /// Sends a PUT with no content to friends/{userId}; UnfriendAsync sends DELETE to the same
        /// path, so the HTTP verb alone selects the action.
        /// </summary>
        public async Task FriendAsync(int userId, CancellationToken cancellationToken)
        {
            if (userId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(userId));

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.PutAsync($"friends/{userId}", null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
                await GetResult(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Requests ads sized for the given screen and returns them with the ValidUntil time from
        /// the response.
        /// </summary>
        public async Task<(IList<AdInfo> ads, DateTime expiry)> GetAdsAsync(int screenWidth, int screenHeight, int screenDensity, CancellationToken cancellationToken)
        {
            if (screenWidth < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(screenWidth));
            if (screenHeight < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(screenHeight));
            if (screenDensity < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(screenDensity));

            // This text is both the query string and the input to the cache key hash, so its exact
            // form decides cache hits; 1080, 1920 and 420 give
            // screenWidth=1080&screenHeight=1920&screenPixelsPerInch=420.
            var parameters = $"screenWidth={screenWidth}&screenHeight={screenHeight}&screenPixelsPerInch={screenDensity}";

            await EnsureAuthorizationHeader();
            // MD5 of the ASCII query, written as two lowercase hex digits per byte, gives a
            // 32-character tag, so each distinct screen geometry gets its own cache entry for each
            // user.
            var requestHash = string.Join("", MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(parameters)).Select(x => x.ToString("x2")));

            // false is passed for expireCache on every call, unlike the score methods, which let
            // the caller choose.
            var result = await GetCachedJsonContentAsync("advertising?" + parameters, CacheKey.AdvertisingLegacy + "-" + SecurityManager.User.UserId + "-" + requestHash, false, cancellationToken);
            var ads = result["Advertisements"]?.ToObject<IList<AdInfo>>();
            var expiry = result["ValidUntil"].ToObject<DateTime>();
            return (ads, expiry);
        }

        /// <summary>
        /// Posts paging options to list-friends with sorting fixed to Name; unlike the score
        /// listings, this read is not cached.
        /// </summary>
        public async Task<(IList<Friend> friends, int totalCount)> GetFriendsAsync(int pageIndex, int pageSize, CancellationToken cancellationToken)
        {
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(pageIndex));
            if (pageSize < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(pageSize));

            var parameters = new
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                PageSizeSpecified = true,
                SortBy = "Name"
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("list-friends", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    var friends = result["Friends"]?.ToObject<IList<Friend>>();
                    // TotalFriendCount falls back to 0 when absent, while a missing Friends list
                    // stays null, so callers can receive (null, 0).
                    var totalCount = result["TotalFriendCount"]?.ToObject<int>() ?? 0;
                    return (friends, totalCount);
                }
            }
        }

        /// <summary>
        /// Not async, so a negative density throws straight to the caller instead of being stored
        /// in the returned task.
        /// </summary>
        public Task<PlayerProfile> GetPlayerProfileAsync(int screenDensity, CancellationToken cancellationToken)
        {
            if (screenDensity < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(screenDensity));

            return GetPlayerProfileAsync($"profile?screenPixelsPerInch={screenDensity}", cancellationToken);
        }

        /// <summary>
        /// Another user's profile: the cache key still starts with the signed-in user's id, and the
        /// requested userId appears only inside the URI part of the key.
        /// </summary>
        public Task<PlayerProfile> GetPlayerProfileAsync(int userId, int screenDensity, CancellationToken cancellationToken)
        {
            if (userId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(userId));
            if (screenDensity < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(screenDensity));

            return GetPlayerProfileAsync($"profile/{userId}?screenPixelsPerInch={screenDensity}", cancellationToken);
        }

        /// <summary>
        /// Shared by both public overloads; the caller-built URI is used both as the request path
        /// and as part of the cache key.
        /// </summary>
        private async Task<PlayerProfile> GetPlayerProfileAsync(string requestUri, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            // The key uses the raw request URI rather than a hash, for example the
            // DashboardProfile prefix, signed-in id 12 and profile/34?screenPixelsPerInch=420
            // joined by dashes; a different density or target user therefore gets a separate
            // entry.
            var result = await GetCachedJsonContentAsync(requestUri, CacheKey.DashboardProfile + "-" + SecurityManager.User.UserId + "-" + requestUri, false, cancellationToken);
            return result.ToObject<PlayerProfile>();
        }

        /// <summary>
        /// Uncached GET of one score together with its parent score; either tuple member is null
        /// when the response lacks Score or ParentScore.
        /// </summary>
        public async Task<(Score score, Score parent)> GetScoreAsync(int scoreId, CancellationToken cancellationToken)
        {
            if (scoreId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(scoreId));

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync($"score/{scoreId}", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var score = result["Score"]?.ToObject<Score>();
                var parent = result["ParentScore"]?.ToObject<Score>();
                return (score, parent);
            }
        }

        /// <summary>
        /// Cached, paged score listing filtered by facility type, hole count and casual flag;
        /// expireCache is forwarded to the caching helper.
        /// </summary>
        public async Task<GetScoresResponse> GetScoresAsync(int userId, int pageIndex, int pageSize, int? facilityTypeId, int? numberOfHoles, bool casualScoresOnly, bool expireCache, CancellationToken cancellationToken)
        {
            if (userId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(userId));
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(pageIndex));
            if (pageSize < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(pageSize));

            var parameters = new
            {
                FacilityTypeId = facilityTypeId,
                NumberOfHoles = numberOfHoles,
                PageIndex = pageIndex,
                PageSize = pageSize,
                PlayerId = userId,
                CasualScoresOnly = casualScoresOnly
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            // Hashing the serialized body covers every filter and paging field, so each
            // combination of userId, page, size, facility type, holes and casual flag has its own
            // entry under the signed-in user's id.
            var requestHash = string.Join("", MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(json)).Select(x => x.ToString("x2")));

            JObject result;

            // Here the whole cached post sits inside the try, so any exception from
            // PostJsonContentWithCachingAsync goes through WrapIfNetworkException, not only send
            // failures.
            try
            {
                result = await PostJsonContentWithCachingAsync("whs/list-scores", json, CacheKey.DashboardScoresListing + "-" + SecurityManager.User.UserId + "-" + requestHash, expireCache, cancellationToken);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            // CanLoadMoreScores compares the total with pageIndex times pageSize: a total of 45
            // with pageIndex 2 and pageSize 20 gives 45 > 40, so it is true; pageIndex 0 reports
            // more for any positive total, and a missing total gives 0 > 0, which is false.
            return new GetScoresResponse
            {
                Scores = result["Scores"]?.ToObject<IList<Score>>(),
                TotalCount = result["TotalScoreCount"]?.ToObject<int>() ?? 0,
                CanLoadMoreScores = (result["TotalScoreCount"]?.ToObject<int>() ?? 0) > pageIndex * pageSize,
                HolesFilter = result["HolesFilter"]?.ToObject<IList<int>>()
            };
        }

        /// <summary>
        /// Builds optional filter segments onto the counted-period path and uses the shared cached
        /// GET below.
        /// </summary>
        public Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int? facilityTypeId, int? numberOfHoles, bool expireCache, CancellationToken cancellationToken)
        {
            var extraParameters = "";
            extraParameters += facilityTypeId.HasValue ? $"facilityType/{facilityTypeId}" : "";
            // The slash is inserted only when a facility segment precedes it: facilityTypeId 3
            // with numberOfHoles 18 gives facilityType/3/holes/18, holes alone gives holes/18, and
            // neither leaves an empty suffix, so the URI ends in list-counted-period-scores/.
            extraParameters += numberOfHoles.HasValue ? $"{(facilityTypeId.HasValue ? "/" : "")}holes/{numberOfHoles}" : "";

            return GetTopScoresAsync("whs/list-counted-period-scores/" + extraParameters, expireCache, cancellationToken);
        }

        /// <summary>
        /// Not async, so a negative userId throws at the call itself; the user id becomes the only
        /// path segment after the endpoint.
        /// </summary>
        public Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int userId, bool expireCache, CancellationToken cancellationToken)
        {
            if (userId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(userId));

            return GetTopScoresAsync($"whs/list-counted-period-scores/{userId}", expireCache, cancellationToken);
        }

        /// <summary>
        /// Common cached GET for both path-based overloads; expireCache is passed through
        /// unchanged.
        /// </summary>
        private async Task<(IList<Score> scores, int? average)> GetTopScoresAsync(string requestUri, bool expireCache, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            var sw = new Stopwatch();
            sw.Start();

            // Hashing the full request URI keeps the per-user and per-filter variants in separate
            // cache entries under the shared DashboardTopScores prefix.
            var requestHash = string.Join("", MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(requestUri)).Select(x => x.ToString("x2")));
            var result = await GetCachedJsonContentAsync(requestUri, CacheKey.DashboardTopScores + "-" + SecurityManager.User.UserId + "-" + requestHash, expireCache, cancellationToken);
            // AverageScore is read as a nullable int, so a missing value or a JSON null both give
            // a null average; Scores is null when absent.
            return (result["Scores"]?.ToObject<IList<Score>>(), result["AverageScore"]?.ToObject<int?>());
        }

        /// <summary>
        /// Posts the filters as a JSON body instead of path segments; facilityTypeId travels as
        /// FilterByFacilityTypeUID, and userId is not range-checked.
        /// </summary>
        public async Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int? userId, int? facilityTypeId, int? numberOfHoles, bool casualScoresOnly, bool expireCache, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            var sw = new Stopwatch();
            sw.Start();

            var parameters = new
            {
                PlayerId = userId,
                FilterByFacilityTypeUID = facilityTypeId,
                NumberOfHoles = numberOfHoles,
                CasualScoresOnly = casualScoresOnly
            };
            var json = JsonConvert.SerializeObject(parameters);
            var requestHash = string.Join("", MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(json)).Select(x => x.ToString("x2")));
            // A userId adds a path segment as well as appearing in the body as PlayerId; without
            // one, the path has no trailing slash.
            var requestUri = userId.HasValue ? $"whs/list-counted-period-scores/{userId}" : "whs/list-counted-period-scores";
            // Shares the DashboardTopScores prefix with the GET variants, but here the hash is of
            // the JSON body rather than of a URI.
            var result = await PostJsonContentWithCachingAsync(requestUri, json, CacheKey.DashboardTopScores + "-" + SecurityManager.User.UserId + "-" + requestHash, expireCache, cancellationToken);
            return (result["Scores"]?.ToObject<IList<Score>>(), result["AverageScore"]?.ToObject<int?>());
        }

        /// <summary>
        /// DELETE counterpart of FriendAsync on friends/{userId}; a negative id throws before any
        /// request.
        /// </summary>
        public async Task UnfriendAsync(int userId, CancellationToken cancellationToken)
        {
            if (userId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(userId));

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.DeleteAsync($"friends/{userId}", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
                await GetResult(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses POST, not PUT: the same Comment body as CreateCommentAsync, sent to the comment's
        /// own path under its score.
        /// </summary>
        public async Task UpdateCommentAsync(string text, int commentId, int scoreId, CancellationToken cancellationToken)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (commentId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(commentId));
            if (scoreId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(scoreId));

            var parameters = new
            {
                Comment = text,
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync($"score/{scoreId}/comment/{commentId}", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                    await GetResult(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends a partial profile update with PUT; a null profile throws before any request.
        /// </summary>
        public async Task UpdatePlayerProfileAsync(PlayerProfile profile, CancellationToken cancellationToken)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            // Only these seven values are sent, under the server's names (BirthDate as DOB,
            // MobilePhone as PhoneMobile); other PlayerProfile changes are not transmitted.
            var parameters = new
            {
                Address1 = profile.Address1,
                Address2 = profile.Address2,
                City = profile.City,
                DOB = profile.BirthDate,
                Email = profile.Email,
                PhoneMobile = profile.MobilePhone,
                PostalCode = profile.PostalCode
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    // The fields list names exactly the properties in the body; adding a field to
                    // one needs the same name added to the other.
                    response = await Client.PutAsync("profile?fields=Address1,Address2,City,DOB,Email,PhoneMobile,PostalCode", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                    await GetResult(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uploads raw image bytes as a single multipart file part to profile/image.
        /// </summary>
        public async Task UpdatePlayerProfilePictureAsync(byte[] image, CancellationToken cancellationToken)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            await EnsureAuthorizationHeader();

            using (var content = new MultipartFormDataContent())
            using (var fileContent = new ByteArrayContent(image))
            {
                // The content type comes from the leading bytes alone; for unrecognized data no
                // Content-Type is set and the extension is null, so the file name interpolates to
                // profile-picture with no suffix.
                var (type, extension) = GetImageInfo(image);
                if (type != null)
                    fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(type);
                // The form field name and file name carry explicit double quotes; data detected as
                // JPEG is sent as profile-picture.jpg.
                content.Add(fileContent, "\"file\"", $"\"profile-picture{extension}\"");

                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("profile/image", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                    await GetResult(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Leading byte signatures that GetImageInfo compares against the start of an upload.
        /// </summary>
        private static readonly byte[] JpegMagic = { 255, 216, 255 };
        private static readonly byte[] PngMagic = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly byte[] GifMagic = { 71, 73, 70 };

        /// <summary>
        /// Tests the signatures in JPEG, PNG, GIF order and returns the first match. Take yields
        /// fewer bytes than the signature when the data is shorter, so SequenceEqual fails, and an
        /// empty array returns (null, null).
        /// </summary>
        private static (string type, string extension) GetImageInfo(byte[] data)
        {
            if (JpegMagic.SequenceEqual(data.Take(JpegMagic.Length)))
                return ("image/jpeg", ".jpg");
            else if (PngMagic.SequenceEqual(data.Take(PngMagic.Length)))
                return ("image/png", ".png");
            else if (GifMagic.SequenceEqual(data.Take(GifMagic.Length)))
                return ("image/gif", ".gif");
            else
                return (null, null);
        }

        /// <summary>
        /// Builds a date-based course search body and hands it to the shared search-for-courses
        /// post.
        /// </summary>
        public Task<FindAvailableCourseResponse> FindAvailableCourseAsync(DateTime date, double? latitude, double? longitude, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, Guid? facilityUID, CancellationToken cancellationToken)
        {
            // Implicit JToken conversions turn a null countryCode or facilityUID into a JSON null,
            // so these keys are present in the body even when unset.
            var parameters = new JObject()
            {
                ["Date"] = date,
                ["CountryCode"] = countryCode,
                ["IncludeOffCourseFacilities"] = includeOffCourseFacilities,
                ["IsWHSRated"] = isWHSRated,
                ["FilterByFacilityTypeUID"] = facilityUID
            };

            // UserLocation is added only when both coordinates are present; a latitude without a
            // longitude, or the reverse, is dropped.
            if (latitude != null && longitude != null)
                parameters["UserLocation"] = new JObject() { ["Latitude"] = (double)latitude, ["Longitude"] = (double)longitude };

            return FindAvailableCourseByDateAndLocationAsync(parameters, cancellationToken);
        }

        /// <summary>
        /// Same as the overload above plus RegionId in the body; zero passes the check, and only
        /// negative ids throw, before any request is built.
        /// </summary>
        public Task<FindAvailableCourseResponse> FindAvailableCourseAsync(DateTime date, int regionId, double? latitude, double? longitude, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, Guid? facilityUID, CancellationToken cancellationToken)
        {
            if (regionId < 0)
                throw new ArgumentOutOfRangeException(nameof(regionId), Strings.ArgNonNegativeNumberRequired);

            var parameters = new JObject()
            {
                ["Date"] = date,
                ["RegionId"] = regionId,
                ["CountryCode"] = countryCode,
                ["IncludeOffCourseFacilities"] = includeOffCourseFacilities,
                ["IsWHSRated"] = isWHSRated,
                ["FilterByFacilityTypeUID"] = facilityUID
            };

            if (latitude != null && longitude != null)
                parameters["UserLocation"] = new JObject() { ["Latitude"] = (double)latitude, ["Longitude"] = (double)longitude };

            return FindAvailableCourseByDateAndLocationAsync(parameters, cancellationToken);
        }

        /// <summary>
        /// Public entry for any prebuilt parameters object, also used by FindCourse; posts it
        /// unchanged to search-for-courses.
        /// </summary>
        public async Task<FindAvailableCourseResponse> FindAvailableCourseByDateAndLocationAsync(JObject parameters, CancellationToken cancellationToken)
        {
            // Created before the request so that a partly read response can still be returned from
            // the catch below.
            var data = new FindAvailableCourseResponse();
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-for-courses", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    // A parsing exception here returns data as filled so far: if FacilityTypes
                    // fails, Courses stays set and HasMoreResults keeps its default. Errors from
                    // sending or GetResult are not caught here.
                    try
                    {
                        if (result["Results"] != null)
                        {
                            // Results is round-tripped through its JSON text and deserialized as a
                            // list of Course.
                            data.Courses = JsonConvert.DeserializeObject<List<Course>>(result["Results"].ToString());
                        }

                        if (result["FacilityTypes"] != null)
                        {
                            data.FacilityTypes = JsonConvert.DeserializeObject<List<FacilityType>>(result["FacilityTypes"].ToString());
                        }

                        // A missing HasMoreResults counts as false.
                        data.HasMoreResults = result["HasMoreResults"]?.ToObject<bool>() ?? false;
                    }
                    catch (Exception ex)
                    {
                        return data;
                    }

                    return data;
                }
            }
        }


        /// <summary>
        /// Delegates with null coordinates, so no UserLocation is sent.
        /// </summary>
        public async Task<IList<Course>> FindCourse(string name, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, Guid? facilityTypeUID,
            CancellationToken cancellationToken)
        {
            return await FindCourse(name, countryCode, includeOffCourseFacilities, isWHSRated, null, null, facilityTypeUID, cancellationToken);
        }

        /// <summary>
        /// Keyword search instead of a date search over the same search-for-courses post; returns
        /// only the course list, which is null when the response has no Results.
        /// </summary>
        public async Task<IList<Course>> FindCourse(string name, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, double? latitude, double? longitude, Guid? facilityTypeUID,
            CancellationToken cancellationToken)
        {
            var parameters = new JObject() {
                ["SearchKeyword"] = name,
                ["CountryCode"] = countryCode,
                ["IncludeOffCourseFacilities"] = includeOffCourseFacilities,
                ["IsWHSRated"] = isWHSRated,
            };

            // Unlike FindAvailableCourseAsync, the facility filter is left out entirely when null
            // and sent as a string when set.
            if (facilityTypeUID != null)
                parameters["FilterByFacilityTypeUID"] = facilityTypeUID.Value.ToString();

            if (latitude != null && longitude != null)
                parameters["UserLocation"] = new JObject() { ["Latitude"] = (double)latitude, ["Longitude"] = (double)longitude };

            var json = JsonConvert.SerializeObject(parameters);

            var response = await FindAvailableCourseByDateAndLocationAsync(
                parameters,
                cancellationToken);

            return response.Courses;
        }

        /// <summary>
        /// Gender is sent as its enum member name, and nullable arguments are forwarded as they
        /// are; courseId is not range-checked, and the result is null when the response lacks
        /// Results.
        /// </summary>
        public async Task<IList<MarkerPlayingHandicap>> LoadMarkersAndPlayingHandicap(int courseId, Gender gender, bool? nineHole, decimal? handicapIndex, Guid? courseUid, string countryCode, CancellationToken cancellationToken)
        {
            var parameters = new
            {
                CourseId = courseId,
                Gender = gender.ToString(),
                NineHole = nineHole,
                HandicapIndex = handicapIndex,
                CourseUID = courseUid,
                CountryCode = countryCode
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("list-markers", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Results"]?.ToObject<IList<MarkerPlayingHandicap>>();
                }
            }
        }

        /// <summary>
        /// The action becomes a lower-cased enum member name appended to friends/{friendRequestId},
        /// sent as a PUT with no content, the same verb FriendAsync uses on the shorter path.
        /// </summary>
        public async Task UpdateFriendRequestAsync(int friendRequestId, Core.Entities.Friends.FriendRequestAction action, CancellationToken cancellationToken)
        {
            if (friendRequestId < 0)
                throw new ArgumentOutOfRangeException(Strings.ArgNonNegativeNumberRequired, nameof(friendRequestId));

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.PutAsync($"friends/{friendRequestId}/{action.ToString().ToLower()}", null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
                await GetResult(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages through friend requests starting after an optional request id and reports whether
        /// more exist.
        /// </summary>
        public async Task<(IList<Core.Entities.Friends.FriendRequest> friendRequests, bool moreAvailable)> GetFriendRequestsAsync(int? startRequestId, int count, CancellationToken cancellationToken)
        {
            // A null startRequestId makes the lifted comparison false, so null passes the check
            // and is left out of the query.
            if (startRequestId < 0)
                throw new ArgumentOutOfRangeException(nameof(startRequestId), startRequestId, Strings.ArgNonNegativeNumberRequired);
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), count, Strings.ArgNonNegativeNumberRequired);

            // Interpolating null adds nothing: count 20 with no start gives
            // friend-requests?pageSize=20, while start 55 gives
            // friend-requests?pageSize=20&rangeFromRequestId=55.
            var requestUri = $"friend-requests?pageSize={count}{(startRequestId.HasValue ? $"&rangeFromRequestId={startRequestId}" : null)}";

            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(requestUri, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var hasMore = result["HaveMoreMessages"].Value<bool>();
                var friendRequests = result["FriendRequests"]?.ToObject<IList<Core.Entities.Friends.FriendRequest>>();
                return (friendRequests, hasMore);
            }
        }

        /// <summary>
        /// Club search by keyword, adding UserLocation only when both coordinates are given; a null
        /// searchKeyword is sent as a JSON null.
        /// </summary>
        public async Task<IList<Club>> FindClubAsync(string searchKeyword, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            var parameters = new JObject() { ["SearchKeyword"] = searchKeyword };
            if (latitude != null && longitude != null)
                parameters["UserLocation"] = new JObject() { ["Latitude"] = (double)latitude, ["Longitude"] = (double)longitude };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await Client.PostAsync("search-for-clubs", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result["Results"]?.ToObject<IList<Club>>();
                }
            }
        }

        /// <summary>
        /// Looks up the club that owns a course; courseId is not range-checked, and a JSON null
        /// ClubId comes back as null.
        /// </summary>
        public async Task<int?> FindClubIdByCourseId(int courseId, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync($"club-by-course/{courseId}", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result["ClubId"].Value<int?>();
            }
        }

        /// <summary>
        /// Uncached GET of the available hole and facility-type filters; each list is null when its
        /// key is absent from the response.
        /// </summary>
        public async Task<GetScoreFiltersResponse> GetScoreFilters(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();
            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync("score-filters", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                return new GetScoreFiltersResponse
                {
                    Holes = result["Holes"]?.ToObject<List<int>>(),
                    FacilityTypes = result["FacilityTypes"]?.ToObject<List<FacilityType>>()
                };
            }
        }

        /// <summary>
        /// Serializes the request object as is and maps the whole response onto
        /// ListCompetitionsResponse, so property names on both types must match the server's JSON.
        /// </summary>
        public async Task<Core.Entities.MyGolf.ListCompetitionsResponse> GetCompetitions(Core.Entities.MyGolf.ListCompetitionsRequest request, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(request);

            await EnsureAuthorizationHeader();

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;

                try
                {
                    response = await Client.PostAsync("list-competitions", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }

                using (response)
                {
                    var result = await GetResult(response).ConfigureAwait(false);
                    return result.ToObject<Core.Entities.MyGolf.ListCompetitionsResponse>();
                }
            }
        }
    }
}
