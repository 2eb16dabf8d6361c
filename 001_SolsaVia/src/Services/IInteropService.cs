/*
 * Declares asynchronous lookups, mostly keyed by a country code. They cover country lists, course
 * markers, courses by location or keyword, player lookups and course handicap calculation. Country
 * lists come in two variants, one for score return and one for golfer lookup.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Core.Entities.Scorecards;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IInteropService
  {
    Task<GetCountriesResponse> GetCountriesForScoreReturn(CancellationToken cancellationToken);

    /// <summary>
    /// Gets the countries list for golfer profile lookup.
    /// </summary>
    Task<GetCountriesResponse> GetCountriesForGolferLookup(CancellationToken cancellationToken);
    /// <summary>
    /// Identifies the course by both its Guid and its name within the given country.
    /// </summary>
    Task<GetMarkersResponse> GetMarkersByCourseUId(string countryCode, Guid courseUID, string courseName, CancellationToken cancellationToken);
    /// <summary>
    /// Posts a course and marker pair for a country and returns a GetInteropClubResponse.
    /// </summary>
    Task<GetInteropClubResponse> PostCourseMarkerByLocation(string countryCode, InteropCourse interopCourse, InteropMarker interopMarker, CancellationToken cancellationToken);
    Task<IList<Course>> GetCoursesByLocation(string countryCode, InteropUserLocation userLocation, CancellationToken cancellationToken);
    Task<IList<Course>> GetCoursesByKeyword(string keyword, string countryCode, InteropUserLocation userLocation, CancellationToken cancellationToken);
    Task<FindPlayersResponse> GetPlayerByLocationAndCode(string countryCode, string golferCode, CancellationToken cancellationToken);
    /// <summary>
    /// Combines a central member code with marker, scorecard and competition ids to get one
    /// player's interop details.
    /// </summary>
    Task<GetInteropPlayerResponse> GetInteropPlayerInfo(string countryCode, string centralMemberCode, int markerId, int scorecardId, int competitionId, CancellationToken cancellationToken);
    Task<PostCourseHandicapCalculateResponse> PostCalculateCourseHandicap(PostCourseHandicapCalculateRequest request, CancellationToken cancellationToken);
  }
}
