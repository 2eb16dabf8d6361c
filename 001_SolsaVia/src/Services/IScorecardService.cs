using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using static SolsaVia.Core.Entities.Scorecards.Scorecard;

namespace SolsaVia.Services
{
  /// <summary>
  /// Live scorecards: creation, setup, scoring, submission, teams and verification.
  /// </summary>
  public interface IScorecardService
  {
    /// <summary>
    /// Raised when a scorecard has been created.
    /// </summary>
    event EventHandler<ScoreCardCreatedArgs> OnScoreCardCreated;
    /// <summary>
    /// Overload without filters.
    /// </summary>
    Task<GetActiveScorecardsResponse> GetActiveScorecards(CancellationToken cancellationToken);

    /// <summary>
    /// Gets the active cards.
    /// </summary>
    /// <param name="clubId">The club identifier.
    /// Pass null to only return cards of the club of the user.
    /// Pass 0 to return all cards
    /// </param>
    /// <param name="latitude">The latitude.</param>
    /// <param name="longitude">The longitude.</param>
    Task<GetActiveScorecardsResponse> GetActiveScorecards(int? clubId, double? latitude, double? longitude, CancellationToken cancellationToken);
    /// <summary>
    /// Active cards for the dashboard, with the same filters as GetActiveScorecards.
    /// </summary>
    Task<GetActiveScorecardsResponse> GetDashboardActiveCards(int? clubId, double? latitude, double? longitude, CancellationToken cancellationToken);
    /// <summary>
    /// Returns active cards together with the user's check-in record at a club.
    /// </summary>
    Task<(IList<Scorecard> cards, CheckInAtClub checkInRecord)> GetActiveScorecardsAndCheckInRecord(CancellationToken cancellationToken);

    Task<(IList<Scorecard> cards, CheckInAtClub checkInRecord)> GetActiveScorecardsAndCheckInRecord(int? clubId, CancellationToken cancellationToken);

    Task<Scorecard> GetPlayerScorecard(int scorecardId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the scorecard by id.
    /// </summary>
    /// <param name="scorecardId">The scorecard identifier.</param>
    /// <param name="readOnly">if true, will not request current playing round information, game and pairing statistics</param>
    Task<Scorecard> GetPlayerScorecard(int scorecardId, bool readOnly, CancellationToken cancellationToken);

    /// <summary>
    /// Looks up a card by club and by member or non-affiliate player.
    /// </summary>
    Task<Scorecard> GetPlayerScorecardByPlayerId(int clubId, int memberOrNonAffiliateId, CancellationToken cancellationToken);

    /// <summary>
    /// Course details for one hole of a marker; playDate selects the date.
    /// </summary>
    Task<CourseInfo> GetCourseInformation(int markerId, int holeNo, DateTime playDate, CancellationToken cancellationToken);

    Task<IList<ScorecardPlayer>> GetEligibleFriendsAsync(int scorecardId, CancellationToken cancellationToken);
    /// <summary>
    /// restartRound is nullable, so callers may leave the restart choice unset.
    /// </summary>
    Task<Scorecard> SaveRoundSetup(Scorecard scorecard, bool? restartRound, CancellationToken cancellationToken);
    /// <summary>
    /// holeNo may be null when no single hole is being saved.
    /// </summary>
    Task<SaveScoreResponse> SaveScorecard(Scorecard scorecard, int? holeNo, CancellationToken cancellationToken);
    /// <summary>
    /// Returns a success flag plus, on failure, the reason to show the user.
    /// </summary>
    Task<(bool Successful, string FailedReason)> SubmitScores(Scorecard scorecrd, CancellationToken cancellationToken);

    /// <summary>
    /// Adds attester details, each optional, identifying the attester by number, name, passport or
    /// player ID.
    /// </summary>
    Task<(bool Successful, string FailedReason)> SubmitScores(Scorecard scorecrd, string attesterMemberNoOrName, int? attesterPassportId,
                                                          int? attesterMemberOrNonAffiliateId, bool? attesterIsInternationalGolfer,
                                                          CancellationToken cancellationToken);

    Task<PlayerRec> GetPlayerInfo(int memberOrNonAffiliateId, int markerId, string gender, CancellationToken cancellationToken);

    /// <summary>
    /// Fuller form: marker data can be loaded from an existing scorecard, and guests and
    /// international golfers are identified by golferID and countryCode.
    /// </summary>
    Task<PlayerRec> GetPlayerInfo(int memberOrNonAffiliateId, int markerId, int? loadMarkerInfoFromScorecardId, decimal? handicapIndex, bool isGuest,
                                  string gender, string golferID, string countryCode, CancellationToken cancellationToken);

    Task<GetMarkersResponse> GetMarkers(CancellationToken cancellationToken);

    /// <summary>
    /// Gets the markers of active scorecards of the player
    /// </summary>
    Task<GetMarkersResponse> GetMarkers(int clubId, int? courseId, bool includeOffCourseFacilities, CancellationToken cancellationToken);
    /// <summary>
    /// competitionRoundIds links the new card to one or more competition rounds.
    /// </summary>
    Task<CreateScorecard> CreateCard(int courseId, int? clubId, int[] competitionRoundIds, int markerId, CancellationToken cancellationToken);

    /// <summary>
    /// Adds position and an activation code, which VerifyActivationCode can check beforehand.
    /// </summary>
    Task<CreateScorecard> CreateCard(int courseId, int? clubId, int[] competitionRoundIds, int markerId,
                                     double? latitude, double? longitude, string activationCode, CancellationToken cancellationToken);

    /// <summary>
    /// Pages submitted cards from startScorecardId, null meaning the start; hasMore tells the
    /// caller that more cards follow this page.
    /// </summary>
    Task<(IList<SubmittedScorecard> scorecards, bool hasMore)> GetScorecards(int? startScorecardId, int count, CancellationToken cancellationToken);

    Task<IList<Club>> FindClubAsync(string searchKeyword, double? latitude, double? longitude, CancellationToken cancellationToken);

    Task<ScoreVerificationResponse> ProcessScoreVerificationAsync(ScoreVerificationRequest scoreVerificationRequest, CancellationToken cancellationToken);
    /// <summary>
    /// A reason is sent along with the deletion.
    /// </summary>
    Task<DeleteScorecardResponse> DeleteScorecardAsync(int scorecardId, string reason, CancellationToken cancellationToken);
    Task<VerifyScorecardActivationCodeResponse> VerifyActivationCode(string code, double? latitude, double? longitude, CancellationToken cancellationToken);
    Task SendReminderAsync(int scorecardId, bool sendEmail, bool sendPushNotification, CancellationToken cancellationToken);
    Task<FindPlayersResponse> FindPlayersAsync(SearchParameters parameters, CancellationToken cancellationToken);
    /// <summary>
    /// Checks each member ID against the card and, optionally, a competition.
    /// </summary>
    Task<IList<PlayerEligibility>> CheckEligibility(int scorecardId, int[] memberIds, int? competitionId, CancellationToken cancellationToken);
    /// <summary>
    /// Groups the given members into a named team for the competition.
    /// </summary>
    Task<Team> TeamPlayers(int scorecardId, int[] memberIds, int competitionId,
                           string teamName, CancellationToken cancellationToken);

    Task<bool>
      DisbandTeam(int screcardId, int competitionId, int teamEntryId, CancellationToken cancellationToken);

    Task<LocalRules> GetLocalRules(int clubId, CancellationToken cancellationToken);
  }
}
