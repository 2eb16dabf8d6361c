using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.Core.Entities.MyGolf;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  /// <summary>
  /// Player profile, friends, comments, scores, ads and course search for the current user.
  /// </summary>
  public interface IMyGolfService
  {
    /// <summary>
    /// Comments always belong to a score, so its ID is needed to create, edit or delete one.
    /// </summary>
    Task CreateCommentAsync(string text, int scoreId, CancellationToken cancellationToken);

    Task DeleteCommentAsync(int commentId, int scoreId, CancellationToken cancellationToken);

    Task DeletePlayerProfilePictureAsync(CancellationToken cancellationToken);

    Task<IList<FriendSearchResult>> FindPotentialFriendsAsync(string name, int? clubId, CancellationToken cancellationToken);

    /// <summary>
    /// Search for players matching by name.
    /// </summary>
    Task<FindPlayersResponse> FindPlayersAsync(string name, int? clubId, bool isCasualGolfer, CancellationToken cancellationToken);

    /// <summary>
    /// Search for players matching by name.
    /// </summary>
    Task<FindPlayersResponse> FindPlayersAsync(SearchParameters parameters, CancellationToken cancellationToken);

    Task FriendAsync(int userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// expiry is the time until which the ads stay valid.
    /// </summary>
    Task<(IList<AdInfo> ads, DateTime expiry)> GetAdsAsync(int screenWidth, int screenHeight, int screenDensity,
                                                               CancellationToken cancellationToken);

    /// <summary>
    /// pageIndex and pageSize page the friends list; totalCount is the full count across pages.
    /// </summary>
    Task<(IList<Friend> friends, int totalCount)> GetFriendsAsync(int pageIndex, int pageSize, CancellationToken cancellationToken);

    /// <summary>
    /// The first overload loads the current user's profile; screenDensity selects image size.
    /// </summary>
    Task<PlayerProfile> GetPlayerProfileAsync(int screenDensity, CancellationToken cancellationToken);

    Task<PlayerProfile> GetPlayerProfileAsync(int userId, int screenDensity, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the score together with its parent score, if any.
    /// </summary>
    Task<(Score score, Score parent)> GetScoreAsync(int scoreId, CancellationToken cancellationToken);

    /// <summary>
    /// forceRefresh bypasses any cached result; casualScoresOnly limits results to casual rounds.
    /// </summary>
    Task<GetScoresResponse> GetScoresAsync(int userId, int pageIndex, int pageSize, int? facilityTypeId, int? numberOfHoles,
                                         bool casualScoresOnly, bool forceRefresh, CancellationToken cancellationToken);
    /// <summary>
    /// Gets the 10 latest submitted scores of the current user.
    /// </summary>
    /// <param name="facilityTypeId">The facility type identifier. Pass null to return scores from 9-hole and 18-hole courses. Pass 0 for all scores regardless of facility type.</param>
    /// <param name="numberOfHoles">The number of holes. Pass null to return scores from 9-hole and 18-hole courses. Pass 0 for all scores regardless of number of holes.</param>
    Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int? facilityTypeId, int? numberOfHoles, bool forceRefresh, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the 10 latest submitted scores of the user.
    /// </summary>
    Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int userId, bool forceRefresh, CancellationToken cancellationToken);
    /// <summary>
    /// General form of the other overloads: a null userId leaves the user unspecified, and null or
    /// 0 filters follow the rules above.
    /// </summary>
    Task<(IList<Score> scores, int? average)> GetTopScoresAsync(int? userId, int? facilityTypeId, int? numberOfHoles, bool casualScoresOnly, bool forceRefresh,
                                                                                 CancellationToken cancellationToken);

    Task UnfriendAsync(int userId, CancellationToken cancellationToken = default);

    Task UpdateCommentAsync(string text, int commentId, int scoreId, CancellationToken cancellationToken);

    Task UpdatePlayerProfileAsync(PlayerProfile profile, CancellationToken cancellationToken);

    /// <summary>
    /// Image bytes for the new profile picture, replacing the current one.
    /// </summary>
    Task UpdatePlayerProfilePictureAsync(byte[] image, CancellationToken cancellationToken);

    /// <summary>
    /// Latitude and longitude are optional; facilityUID narrows the search to one facility.
    /// </summary>
    Task<FindAvailableCourseResponse> FindAvailableCourseAsync(DateTime date, double? latitude, double? longitude, string countryCode,
                                                                bool includeOffCourseFacilities,
                                                                bool isWHSRated,
                                                                Guid? facilityUID, CancellationToken cancellationToken);

    /// <summary>
    /// Same search as above, limited to one region.
    /// </summary>
    Task<FindAvailableCourseResponse> FindAvailableCourseAsync(DateTime date, int regionId, double? latitude, double? longitude, string countryCode,
                                                                bool includeOffCourseFacilities,
                                                                bool isWHSRated,
                                                                Guid? facilityUID, CancellationToken cancellationToken);

    Task<IList<Course>> FindCourse(string name, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, Guid? facilityTypeUID, CancellationToken cancellationToken);

    /// <summary>
    /// Adds an optional position to the name search.
    /// </summary>
    Task<IList<Course>> FindCourse(string name, string countryCode, bool includeOffCourseFacilities, bool isWHSRated, double? latitude, double? longitude, Guid? facilityTypeUID, CancellationToken cancellationToken);

    /// <summary>
    /// Lists markers with playing handicaps from gender, optional nine-hole flag and handicap
    /// index.
    /// </summary>
    Task<IList<MarkerPlayingHandicap>> LoadMarkersAndPlayingHandicap(int courseId, Gender gender, bool? nineHole,
       decimal? handicapIndex, Guid? courseUid,string countryCode, CancellationToken cancellationToken);

    Task UpdateFriendRequestAsync(int friendRequestId, FriendRequestAction action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages friend requests from startRequestId, null meaning the start; moreAvailable means
    /// another page follows.
    /// </summary>
    Task<(IList<FriendRequest> friendRequests, bool moreAvailable)> GetFriendRequestsAsync(int? startRequestId, int count, CancellationToken cancellationToken);

    Task<IList<Club>> FindClubAsync(string searchKeyword, double? latitude, double? longitude, CancellationToken cancellationToken);

    /// <summary>
    /// Gets an eClub ID the card bookings of a player is handled.
    /// </summary>
    /// <param name="courseId">The course ID.</param>
    Task<int?> FindClubIdByCourseId(int courseId, CancellationToken cancellationToken);
    Task<GetScoreFiltersResponse> GetScoreFilters(CancellationToken cancellationToken);
    Task<ListCompetitionsResponse> GetCompetitions(ListCompetitionsRequest request, CancellationToken cancellationToken);
  }
}
