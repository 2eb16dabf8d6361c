/*
 * Queries the interop service for countries, courses, markers, golfers and course handicaps in
 * other countries. The two country lists are fetched by GET, and every other call POSTs an
 * anonymous object or request built from its arguments. The JSON reply is converted either whole
 * with ToObject or from its Results property. Objects that must be sent are null-checked first,
 * and because the methods are async, a failed check faults the returned task rather than throwing
 * at the call. GetPlayerByLocationAndCode is the only call that assembles its result by hand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Security;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Look-ups of courses, markers and golfers in other countries, under the interop/ route.
    /// </summary>
    public class RestInteropService : JsonRestService, IInteropService
    {
        public RestInteropService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config, "interop/")
        {
        }

        public async Task<GetCountriesResponse> GetCountriesForScoreReturn(CancellationToken cancellationToken)
        {
            // Both country look-ups return the same response type and differ only in the path
            // requested.
            var result = await GetAsync("countries-for-score-return", cancellationToken);
            return result.ToObject<GetCountriesResponse>();
        }

        public async Task<GetCountriesResponse> GetCountriesForGolferLookup(CancellationToken cancellationToken)
        {
            var result = await GetAsync("countries-for-golfer-lookup", cancellationToken);
            return result.ToObject<GetCountriesResponse>();
        }

        public async Task<GetMarkersResponse> GetMarkersByCourseUId(string countryCode, Guid courseUID, string courseName, CancellationToken cancellationToken)
        {
            // courseUID is written by Json.NET as a Guid string, and a null courseName is sent as
            // a JSON null.
            var result = await PostAsync("markers-by-course-uid", new { CountryCode = countryCode, CourseUID = courseUID, CourseName = courseName }, cancellationToken);
            return result.ToObject<GetMarkersResponse>();
        }

        public async Task<GetInteropClubResponse> PostCourseMarkerByLocation(string countryCode, InteropCourse interopCourse, InteropMarker interopMarker, CancellationToken cancellationToken)
        {
            // These checks run before PostAsync, so no request goes out when either object is
            // missing.
            if (interopCourse == null)
                throw new ArgumentNullException(nameof(interopCourse));
            if (interopMarker == null)
                throw new ArgumentNullException(nameof(interopMarker));

            // The course and marker objects are serialized whole, nested under Course and Marker.
            var result = await PostAsync("course-marker-by-location", new { CountryCode = countryCode, Course = interopCourse, Marker = interopMarker }, cancellationToken);
            return result.ToObject<GetInteropClubResponse>();
        }

        public async Task<IList<Course>> GetCoursesByLocation(string countryCode, InteropUserLocation userLocation, CancellationToken cancellationToken)
        {
            var result = await PostAsync("courses-by-location", new { CountryCode = countryCode, UserLocation = userLocation }, cancellationToken);
            // Only the Results array is read; a reply without it yields null, not an empty list.
            return result["Results"]?.ToObject<IList<Course>>();
        }

        public async Task<IList<Course>> GetCoursesByKeyword(string keyword, string countryCode, InteropUserLocation userLocation, CancellationToken cancellationToken)
        {
            var result = await PostAsync("courses-by-keyword", new { SearchKeyword = keyword, CountryCode = countryCode, UserLocation = userLocation }, cancellationToken);
            // The keyword is not checked, so a null keyword is sent as a JSON null.
            return result["Results"]?.ToObject<IList<Course>>();
        }

        public async Task<FindPlayersResponse> GetPlayerByLocationAndCode(string countryCode, string golferCode, CancellationToken cancellationToken)
        {
            if (golferCode == null)
                throw new ArgumentNullException(nameof(golferCode));

            var result = await PostAsync("player-by-location-and-code", new { CountryCode = countryCode, GolferCode = golferCode }, cancellationToken);
            // SearchHint and FriendSearchResults are read separately, so either can be null when
            // its property is missing from the reply.
            return new FindPlayersResponse { SearchHint = result["SearchHint"]?.ToString(), FriendSearchResults = result["Results"]?.ToObject<IList<FriendSearchResult>>() };
        }

        public async Task<GetInteropPlayerResponse> GetInteropPlayerInfo(string countryCode, string centralMemberCode, int markerId, int scorecardId, int competitionId, CancellationToken cancellationToken)
        {
            // markerId, scorecardId and competitionId are plain ints, so they are always sent,
            // including when they are 0.
            var result = await PostAsync("interop-player-info", new { CountryCode = countryCode, CentralMemberCode = centralMemberCode, MarkerId = markerId, ScorecardId = scorecardId, CompetitionId = competitionId }, cancellationToken);
            return result.ToObject<GetInteropPlayerResponse>();
        }

        public async Task<PostCourseHandicapCalculateResponse> PostCalculateCourseHandicap(PostCourseHandicapCalculateRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The caller's request object is serialized unchanged as the body.
            var result = await PostAsync("calculate-course-handicap", request, cancellationToken);
            return result.ToObject<PostCourseHandicapCalculateResponse>();
        }
    }
}
