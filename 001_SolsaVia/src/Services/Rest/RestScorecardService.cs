/*
 * Talks to the server's scorecard endpoints over HTTP. It loads active and submitted cards,
 * course, player and marker data, saves round setup and hole scores, submits and verifies scores,
 * and manages teams. A request method generally puts its arguments in a JSON body (or in the path
 * or query) and awaits EnsureAuthorizationHeader. It then sends through the inherited Client,
 * passes send failures through WrapIfNetworkException, and reads named fields from the token
 * GetResult returns. Several overloads only fill in defaults and delegate to a fuller overload.
 * Apart from the inherited client and cache, the only state is the OnScoreCardCreated event, which
 * a successful SubmitScores raises before calling ExpireCache.
 */
using SolsaVia.Core;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;
using SolsaVia.Resources;

namespace SolsaVia.Services.Rest
{
    /// <summary>
    /// Relies on Client, EnsureAuthorizationHeader, PostJsonContent, GetResult,
    /// WrapIfNetworkException and ExpireCache from RestService. The JSON field names sent in
    /// anonymous types and read as string keys are not checked at compile time, so they must match
    /// what the server uses.
    /// </summary>
    public class RestScorecardService : RestService, IScorecardService
    {
        public RestScorecardService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext,
                                    IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config)
        {
            // Resolving "scorecard/" against the inherited base address appends it only when that
            // base ends in a slash. A base ending in "api/" becomes one ending in
            // "api/scorecard/", while a base ending in "api" would have that last segment
            // replaced. The trailing slash on "scorecard/" likewise lets relative paths such as
            // "markers" or "load-scorecard/" land inside the scorecard segment.
            Client.BaseAddress = new Uri(Client.BaseAddress, "scorecard/");
            // Asks the server for JSON on every request sent through this client; the replies are
            // read below as JSON tokens.
            Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Raised only by SubmitScores, and only after a reply that reports success.
        /// </summary>
        public event EventHandler<ScoreCardCreatedArgs> OnScoreCardCreated;

        public async Task<GetActiveScorecardsResponse> GetActiveScorecards(CancellationToken cancellationToken)
        {
            // Passes no club and no location, so the body carries ClubId as null and no
            // UserLocation object.
            return await GetActiveScorecards(null, null, null, cancellationToken);
        }

        public async Task<GetActiveScorecardsResponse> GetActiveScorecards(int? clubId, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            // ClubId is always present in the body, as JSON null when clubId is null. A JObject is
            // used so that UserLocation can be added only when it is needed.
            JObject parameters = new JObject { { "ClubId", clubId } };
            // Location is sent only when both coordinates are present; a latitude without a
            // longitude, or the reverse, is dropped without notice.
            if (latitude.HasValue && longitude.HasValue)
                parameters["UserLocation"] = new JObject { { "Latitude", latitude.Value}, { "Longitude", longitude.Value } };

            var json = JsonConvert.SerializeObject(parameters);

            // Awaited before the request so the inherited client carries an authorization header
            // when it sends.
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // Sends the body through the inherited helper; several later methods instead build
                // their own StringContent and post through Client directly.
                response = await PostJsonContent("load-active-scorecards/", json, cancellationToken);
            }
            catch (Exception e)
            {
                // Only the send is guarded: whatever WrapIfNetworkException returns for the caught
                // exception is thrown in its place. Exceptions raised while reading the reply
                // below come from GetResult as they are.
                throw WrapIfNetworkException(e);
            }

            // Disposes the reply after its fields have been copied into the returned object.
            using (response)
            {
                var result = await GetResult(response);

                // Each flag maps a missing or null field to false through ToObject<bool?> and ??;
                // for example, a reply without AllowEnterScoresFromAwayCourse yields false. The
                // object fields and the confirmation message become null when absent.
                return new GetActiveScorecardsResponse
                {
                    Scorecards = result["Results"]?.ToObject<IList<Scorecard>>(),
                    CheckInAtClub = result["CheckedInAtClub"]?.ToObject<CheckInAtClub>(),
                    ScoreIntentConfirmationMessage = result["ScoreIntentConfirmationMessage"]?.ToString(),
                    ClubNearMe = result["ClubNearMe"]?.ToObject<ClubAvailability>(),
                    AllowEnterScoresFromAwayCourse = result["AllowEnterScoresFromAwayCourse"]?.ToObject<bool?>() ?? false,
                    AllowHomeClubMembersCreateDigitalScorecard = result["AllowHomeClubMembersCreateDigitalScorecard"]?.ToObject<bool?>() ?? false,
                    AllowAffiliatedVisitorsCreateDigitalScorecard = result["AllowAffiliatedVisitorsCreateDigitalScorecard"]?.ToObject<bool?>() ?? false,
                    EnableMultipleOptionsForCreatingDigitalScorecard = result["EnableMultipleOptionsForCreatingDigitalScorecard"]?.ToObject<bool?>() ?? false
                };
            }
        }

        /// <summary>
        /// Dashboard specific version of GetActiveScorecards. In addition, it returns the
        /// list of clubs that the member is currently at.
        /// </summary>
        public async Task<GetActiveScorecardsResponse> GetDashboardActiveCards(int? clubId, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            JObject parameters = new JObject { { "ClubId", clubId } };
            if (latitude.HasValue && longitude.HasValue)
                parameters["UserLocation"] = new JObject { { "Latitude", latitude.Value }, { "Longitude", longitude.Value } };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // Same body as GetActiveScorecards but a different endpoint. The reply is mapped
                // the same way, plus the Clubs field, which becomes MemberAtClubs and is null when
                // absent.
                response = await PostJsonContent("load-dashboard-activecards/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                return new GetActiveScorecardsResponse
                {
                    Scorecards = result["Results"]?.ToObject<IList<Scorecard>>(),
                    CheckInAtClub = result["CheckedInAtClub"]?.ToObject<CheckInAtClub>(),
                    ScoreIntentConfirmationMessage = result["ScoreIntentConfirmationMessage"]?.ToString(),
                    ClubNearMe = result["ClubNearMe"]?.ToObject<ClubAvailability>(),
                    AllowHomeClubMembersCreateDigitalScorecard = result["AllowHomeClubMembersCreateDigitalScorecard"]?.ToObject<bool?>() ?? false,
                    AllowAffiliatedVisitorsCreateDigitalScorecard = result["AllowAffiliatedVisitorsCreateDigitalScorecard"]?.ToObject<bool?>() ?? false,
                    EnableMultipleOptionsForCreatingDigitalScorecard = result["EnableMultipleOptionsForCreatingDigitalScorecard"]?.ToObject<bool?>() ?? false,
                    AllowEnterScoresFromAwayCourse = result["AllowEnterScoresFromAwayCourse"]?.ToObject<bool?>() ?? false,
                    MemberAtClubs = result["Clubs"]?.ToObject<IList<CheckInAtClub>>()
                };
            }
        }

        public async Task<(IList<Scorecard> cards, CheckInAtClub checkInRecord)> GetActiveScorecardsAndCheckInRecord(CancellationToken cancellationToken)
        {
            // Delegates with no club id.
            return await GetActiveScorecardsAndCheckInRecord(null, cancellationToken);
        }

        public async Task<(IList<Scorecard> cards, CheckInAtClub checkInRecord)> GetActiveScorecardsAndCheckInRecord(int? clubId, CancellationToken cancellationToken)
        {
            // Goes through GetActiveScorecards without a location, so no UserLocation is sent. It
            // keeps only the cards and the check-in record; the permission flags and other reply
            // fields are dropped.
            var apiResponse = await GetActiveScorecards(clubId, null, null, cancellationToken);
            return (apiResponse.Scorecards, apiResponse.CheckInAtClub);
        }

        public async Task<CourseInfo> GetCourseInformation(int markerId, int holeNo, DateTime playDate, CancellationToken cancellationToken)
        {
            // playDate is sent as a full Json.NET date value, time of day included, not as a bare
            // date.
            var parameters = new
            {
                MarkerId = markerId,
                HoleNo = holeNo,
                PlayDate = playDate
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("load-course-info/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // Returns null when the reply has no Course field.
                return result["Course"]?.ToObject<CourseInfo>();
            }
        }

        public async Task<IList<ScorecardPlayer>> GetEligibleFriendsAsync(int scorecardId, CancellationToken cancellationToken)
        {
            var parameters = new
            {
                ScorecardId = scorecardId
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("list-eligible-players/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // Returns null, not an empty list, when the reply has no Results field.
                return result["Results"]?.ToObject<IList<ScorecardPlayer>>();
            }
        }

        public async Task<Scorecard> GetPlayerScorecard(int scorecardId, CancellationToken cancellationToken)
        {
            // Defaults to an editable load, sending ReadOnly as false.
            return await GetPlayerScorecard(scorecardId, false, cancellationToken);
        }

        public async Task<Scorecard> GetPlayerScorecard(int scorecardId, bool readOnly, CancellationToken cancellationToken)
        {
            var parameters = new
            {
                ScorecardId = scorecardId,
                ReadOnly = readOnly
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("load-scorecard/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                // The card, its start tees and its settings arrive as sibling fields of the reply.
                // The tees and settings are copied onto the card only when a card came back; a
                // null card is returned as is.
                var scorecard = result["Scorecard"]?.ToObject<Scorecard>();
                if (scorecard != null)
                {
                    scorecard.StartTees = result["StartTees"]?.ToObject<IList<Scorecard.Tee>>();
                    scorecard.ScorecardSettings = result["ScorecardSettings"]?.ToObject<Scorecard.SettingsRec>();
                }

                return scorecard;
            }
        }

        public async Task<Scorecard> GetPlayerScorecardByPlayerId(int clubId, int memberOrNonAffiliateId,
            CancellationToken cancellationToken)
        {
            // Looks a card up by club and player rather than by card id and sends the player id
            // under the key MemOrNonAffId. Unlike GetPlayerScorecard, it does not attach StartTees
            // or ScorecardSettings.
            var parameters = new
            {
                ClubId = clubId,
                MemOrNonAffId = memberOrNonAffiliateId
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("load-player-scorecard/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                return result["Scorecard"]?.ToObject<Scorecard>();
            }
        }

        public async Task<Scorecard> SaveRoundSetup(Scorecard scorecard, bool? restartRound, CancellationToken cancellationToken)
        {
            // Flattens the card into the explicit overload. Club, Club.Course and
            // Club.Course.Marker must all be non-null here, while a missing PlayingPartner just
            // sends a null partner id.
            return await SaveRoundSetup(scorecard.Id, scorecard.PlayingPartnerScorecardId, scorecard.PlayingPartner?.MemberOrNonAffiliateId,
                scorecard.StartTeeId, scorecard.Club.Course.CourseId, scorecard.Club.Course.Marker.MarkerId,
                scorecard.IsSideMatchOn, restartRound, scorecard.Entries, cancellationToken);
        }

        /// <summary>
        /// Applies round setup changes and returns the card rebuilt from the reply, with tees and
        /// settings attached as in GetPlayerScorecard.
        /// </summary>
        public async Task<Scorecard> SaveRoundSetup(int playerScorecardId, int? playingPartnerScorecardId, int? playedWithMemberOrNonAffiliateId,
            int? startTeeId, int courseId, int markerId, bool? sideMatchOn, bool? restartRound, IList<Scorecard.ScoreEntryRec> entries, CancellationToken cancellationToken)
        {
            // SetupStartTeeStep repeats startTeeId, so the server receives the same value under
            // both keys. SideMatchOn becomes false when null, but RestartRound is sent as given,
            // null included. Players holds only non-primary entries; for example, three entries
            // with one primary yield two players, and a null entries list makes Players null.
            var parameters = new
            {
                PlayerScorecardId = playerScorecardId,
                PlayingPartnerScorecardId = playingPartnerScorecardId,
                PlayedWithMemberOrNonAffiliateId = playedWithMemberOrNonAffiliateId,
                StartTeeId = startTeeId,
                SetupStartTeeStep = startTeeId,
                CourseId = courseId,
                MarkerId = markerId,
                SideMatchOn = sideMatchOn ?? false,
                RestartRound = restartRound,
                Players = entries?.Where(e => !e.IsPrimary).Select(p => new
                    {
                        ScoreEntryStageId = p.ScoreEntryStageId,
                        MemberOrNonAffiliateId = p.MemberOrNonAffiliateId,
                        IsGuest = p.IsGuest,
                        HandicapIndex = p.HandicapIndex,
                        PlayerName = p.PlayerName,
                        Gender = p.Gender,
                        PlayerNum = p.PlayerNum,
                        Delete = p.Delete,
                        MarkerId = p.MarkerId,
                        IsInternationalGolfer = p.IsInternationalGolfer,
                        GolferID = p.GolferID,
                        GolferCountryCode = p.GolferCountryCode
                    }).ToList()
            };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // This path has no trailing slash, unlike most paths here; relative resolution
                // still places it under scorecard/.
                response = await PostJsonContent("round-setup-apply-changes", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // The card returned is the server's version after the changes, not the object
                // passed in; it is null when the reply has no Scorecard.
                var scorecard = result["Scorecard"]?.ToObject<Scorecard>();
                if (scorecard != null)
                {
                    scorecard.StartTees = result["StartTees"]?.ToObject<IList<Scorecard.Tee>>();
                    scorecard.ScorecardSettings = result["ScorecardSettings"]?.ToObject<Scorecard.SettingsRec>();
                }

                return scorecard;
            }
        }

        // Get the score of the given hole.
        private short? GetHoleScore(Scorecard.ScoreEntryRec se, int holeIndex)
        {
            // Takes the first hole whose HoleIndex matches. It returns null when Holes is null, no
            // hole matches or that hole has no score; for example, a card with holes 1 to 9 only
            // gives null for Hole10 to Hole18.
            return se.Holes?.FirstOrDefault(h => h.HoleIndex == holeIndex)?.HoleScore;
        }

        public async Task<SaveScoreResponse> SaveScorecard(Scorecard scorecard, int? atHoleNo, CancellationToken cancellationToken)
        {
            // Players is a lazy query over scorecard.Entries that runs while SerializeObject walks
            // the object, so GetHoleScore is called at that point and Entries must be non-null
            // then.
            var parameters = new
            {
                PlayerScorecardId = scorecard.Id,
                SideMatchOn = scorecard.IsSideMatchOn ?? false,
                AtHoleNo = atHoleNo,
                Players = from se in scorecard.Entries
                          select new
                          {
                              // Each player gets eighteen flat Hole fields filled from HoleIndex
                              // values 1 to 18, plus the card-level SideMatchJSON repeated on
                              // every player. A hole with any other index is never sent.
                              ScoreEntryStageId = se.ScoreEntryStageId,
                              SideMatchJSON = scorecard.SideMatchJSON,
                              Hole1 = GetHoleScore(se, 1),
                              Hole2 = GetHoleScore(se, 2),
                              Hole3 = GetHoleScore(se, 3),
                              Hole4 = GetHoleScore(se, 4),
                              Hole5 = GetHoleScore(se, 5),
                              Hole6 = GetHoleScore(se, 6),
                              Hole7 = GetHoleScore(se, 7),
                              Hole8 = GetHoleScore(se, 8),
                              Hole9 = GetHoleScore(se, 9),
                              Hole10 = GetHoleScore(se, 10),
                              Hole11 = GetHoleScore(se, 11),
                              Hole12 = GetHoleScore(se, 12),
                              Hole13 = GetHoleScore(se, 13),
                              Hole14 = GetHoleScore(se, 14),
                              Hole15 = GetHoleScore(se, 15),
                              Hole16 = GetHoleScore(se, 16),
                              Hole17 = GetHoleScore(se, 17),
                              Hole18 = GetHoleScore(se, 18),
                              IsPrimary = se.IsPrimary,
                              MemberOrNonAffiliateId = se.MemberOrNonAffiliateId,
                              IsInternationalGolfer = se.IsInternationalGolfer
                          }

            };

            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("save-score/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                // A missing Success field counts as a failed save.
                var savedSuccess = result["Success"]?.ToObject<bool>() ?? false;

                // ScoreDiscrepancies is an empty list rather than null when the reply has none, so
                // callers can enumerate it without a check. On failure, Scorecard is null.
                return new SaveScoreResponse
                {
                    /*
                     * NOTE: There's no need to round-trip the scorecard here since the score edits
                     * are done in-place on the referenced object! This means it's either the caller
                     * is responsible for (re)syncing the scorecard or the passed in scorecard is the
                     * the latest scorecard already.
                    */
                    Scorecard = savedSuccess ? scorecard : null,
                    ScoreDiscrepancies = result["ScoreDiscrepancies"]?.ToObject<IList<SaveScoreResponse.HoleScoreDiscrepancyRec>>() ?? Enumerable.Empty<SaveScoreResponse.HoleScoreDiscrepancyRec>().ToList()
                };
            }
        }

        public async Task<(bool Successful, string FailedReason)> SubmitScores(Scorecard scorecard,
            CancellationToken cancellationToken)
        {
            // Submits without an attester: the four attester values are null, and
            // AttesterIsAnInternationalGolfer is then sent as false.
            return await SubmitScores(scorecard, null, null, null, null, cancellationToken);
        }

        public async Task<(bool Successful, string FailedReason)> SubmitScores(Scorecard scorecard,
            string attesterMembershipNumberOrFullName,
            int? attesterPassportId,
            int? attesterMemberOrNonAffiliateId,
            bool? attesterIsAnInternationalGolfer,
            CancellationToken cancellationToken)
        {
            // The Players shape differs from SaveScorecard: it adds GolferID and GolferCountryCode
            // and leaves out MemberOrNonAffiliateId and the side match flag. Signatures and
            // attester details travel at the top level beside the player and partner card ids.
            var parameters = new
            {
                PlayerScorecardId = scorecard.Id,
                PlayingPartnerScorecardId = scorecard.PlayingPartnerScorecardId,
                Players = from se in scorecard.Entries
                          select new
                          {
                              // As in SaveScorecard, hole scores are read from Entries only when
                              // the body is serialized.
                              ScoreEntryStageId = se.ScoreEntryStageId,
                              SideMatchJSON = scorecard.SideMatchJSON,
                              Hole1 = GetHoleScore(se, 1),
                              Hole2 = GetHoleScore(se, 2),
                              Hole3 = GetHoleScore(se, 3),
                              Hole4 = GetHoleScore(se, 4),
                              Hole5 = GetHoleScore(se, 5),
                              Hole6 = GetHoleScore(se, 6),
                              Hole7 = GetHoleScore(se, 7),
                              Hole8 = GetHoleScore(se, 8),
                              Hole9 = GetHoleScore(se, 9),
                              Hole10 = GetHoleScore(se, 10),
                              Hole11 = GetHoleScore(se, 11),
                              Hole12 = GetHoleScore(se, 12),
                              Hole13 = GetHoleScore(se, 13),
                              Hole14 = GetHoleScore(se, 14),
                              Hole15 = GetHoleScore(se, 15),
                              Hole16 = GetHoleScore(se, 16),
                              Hole17 = GetHoleScore(se, 17),
                              Hole18 = GetHoleScore(se, 18),
                              IsPrimary = se.IsPrimary,
                              // New international changes - We send the SolsaVia or RG Member ID
                              IsInternationalGolfer = se.IsInternationalGolfer,
                              GolferID = se.GolferID,
                              GolferCountryCode = se.GolferCountryCode
                          },
                PlayerSignature = scorecard.PlayerSignature,
                PlayingPartnerSignature = scorecard.PlayingPartnerSignature,
                AttesterMembershipNumberOrFullName = attesterMembershipNumberOrFullName,
                AttesterPassportId = attesterPassportId,
                AttesterMemberOrNonAffiliateId = attesterMemberOrNonAffiliateId,
                AttesterIsAnInternationalGolfer = attesterIsAnInternationalGolfer ?? false
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("submit-scores/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // Success defaults to false when missing. FailedReason is read only on failure and
                // may be null there, while success yields an empty string; for example, a rejected
                // submission with no reason gives (false, null).
                var successful = result["Success"]?.ToObject<bool>() ?? false;
                var failedReason = !successful ? result["FailedReason"]?.ToString() : "";
                if (successful)
                {
                    // The server's ScoreUID, null if absent, goes to OnScoreCardCreated along with
                    // scorecard.Club.ClubId, so Club must be non-null on this path. The event
                    // handlers run before ExpireCache is called.
                    var scoreUid = result["ScoreUID"]?.ToString();
                    OnScoreCardCreated?.Invoke(this, new ScoreCardCreatedArgs { ScoreUID = scoreUid, ClubId = scorecard.Club.ClubId });

                    ExpireCache();
                }

                return (successful, failedReason);
            }
        }

        // This method returns the specified member's name and handicap index.
        public async Task<Scorecard.PlayerRec> GetPlayerInfo(int memberOrNonAffiliateId, int markerId, string gender, CancellationToken cancellationToken)
        {
            // Asks for the player as a non-guest, with no partner card, handicap index, golfer id
            // or country code.
            return await GetPlayerInfo(memberOrNonAffiliateId, markerId, null, null, false, gender, null, null, cancellationToken);
        }

        public async Task<Scorecard.PlayerRec> GetPlayerInfo(int memberOrNonAffiliateId, int markerId, int? partnerScorecardId,
            decimal? handicapIndex, bool isGuest, string gender, string golferID, string countryCode, CancellationToken cancellationToken)
        {
            var parameters = new
            {
                MemberOrNonAffiliateId = memberOrNonAffiliateId,
                MarkerId = markerId,
                PartnerScorecardId = partnerScorecardId,
                HandicapIndex = handicapIndex,
                IsGuest = isGuest,
                Gender = gender,
                GolferID = golferID,
                CountryCode = countryCode
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("get-player-info/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // Returns null when the reply has no Player field.
                return result["Player"]?.ToObject<Scorecard.PlayerRec>();
            }
        }

        public async Task<GetMarkersResponse> GetMarkers(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // A plain GET with no body. This overload reads only ErrorMessage and Markers, so
                // Courses stays unset.
                response = await Client.GetAsync("markers", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                // ConfigureAwait(false) lets the rest of this method continue without returning to
                // the caller's synchronization context.
                var result = await GetResult(response).ConfigureAwait(false);

                return new GetMarkersResponse()
                {
                    ErrorMessage = result["ErrorMessage"]?.ToObject<string>(),
                    Markers = result["Markers"]?.ToObject<IList<GetMarkersResponse.MarkerRec>>()
                };
            }
        }

        public async Task<GetMarkersResponse> GetMarkers(int clubId, int? courseId, bool includeOffCourseFacilities, CancellationToken cancellationToken)
        {
            // Additional parameter: 'includeOffCourseFacilities' - to determine when we should include "Off-Course" markers in the return.
            // Since we don't wanna modify the API signature 100%, we use new method name 'list-markers' instead (parallel to 'list-courses' method).

            var parameters = new
            {
                ClubId = clubId,
                CourseId = courseId,
                IncludeOffCourseFacilities = includeOffCourseFacilities
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // Unlike the parameterless overload, this one posts a body, and courseId may be
                // null.
                response = await PostJsonContent("list-markers", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                return new GetMarkersResponse()
                {
                    ErrorMessage = result["ErrorMessage"]?.ToObject<string>(),
                    Markers = result["Markers"]?.ToObject<IList<GetMarkersResponse.MarkerRec>>(),
                    // We need the list of active course per club, that belongs to the marker list returned above.
                    Courses = result["Courses"]?.ToObject<IList<GetMarkersResponse.CourseRec>>()
                };
            }
        }


        public async Task<CreateScorecard> CreateCard(int courseId, int? clubId, int[] competitionRoundIds, int markerId, CancellationToken cancellationToken)
        {
            // Creates a card with no location and no activation code.
            return await CreateCard(courseId, clubId, competitionRoundIds, markerId, null, null, null, cancellationToken);
        }


        public async Task<CreateScorecard> CreateCard(int courseId, int? clubId, int[] competitionRoundIds, int markerId, double? latitude, double? longitude, string activationCode, CancellationToken cancellationToken)
        {
            // Unlike the other bodies, the keys here are camelCase. location is a nested object
            // only when both coordinates are given and null otherwise; for example, latitude alone
            // yields a null location.
            var parameters = new
            {
                clubId = clubId,// may be null
                courseId = courseId,
                competitionRoundIDs = competitionRoundIds,
                markerId = markerId,
                location = (latitude.HasValue && longitude.HasValue) ? new { latitude = latitude.Value, longitude = longitude.Value } : null,
                activationCode = activationCode
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await PostJsonContent("create/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // ScoreCardId falls back to 0 when the reply has no usable id, so 0 is what
                // callers see when no id came back. ErrorMessage is null when absent.
                return new CreateScorecard
                {
                    ScoreCardId = result["ScoreCardId"]?.ToObject<int?>() ?? 0,
                    ErrorMessage = result["ErrorMessage"]?.ToString()
                };
            }
        }

        public async Task<(IList<SubmittedScorecard>, bool)> GetScorecards(int? startScorecardId, int count,
            CancellationToken cancellationToken)
        {
            // The lifted comparison is false for null, so a null start passes and only negative
            // values throw. A count of 0 is allowed.
            if (startScorecardId < 0)
                throw new ArgumentOutOfRangeException(nameof(startScorecardId), startScorecardId, Strings.ArgNonNegativeNumberRequired);
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), count, Strings.ArgNonNegativeNumberRequired);

            // Builds the query directly. For example, count 20 and start 150 give
            // "list-submitted-scorecards?pageSize=20&rangeFromScorecardId=150". A null start
            // interpolates as nothing and gives "list-submitted-scorecards?pageSize=20".
            var requestUri = $"list-submitted-scorecards?pageSize={count}{(startScorecardId.HasValue ? $"&rangeFromScorecardId={startScorecardId}" : null)}";

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(requestUri, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                var scorecards = result["Scorecards"]?.ToObject<IList<SubmittedScorecard>>();
                // HasMore is read without a null check, so the reply must contain it; Scorecards
                // may be absent and then comes back null.
                bool hasMore = result["HasMore"].Value<bool>();

                // The element names written in this tuple do not carry over to the declared return
                // type, whose elements are unnamed.
                return (Scorecards: scorecards, HasMore: hasMore);
            }
        }

        public async Task<IList<Club>> FindClubAsync(string searchKeyword, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            JObject parameters = new JObject { { "SearchKeyword", searchKeyword } };
            if (latitude.HasValue && longitude.HasValue)
                parameters["UserLocation"] = new JObject { { "Latitude", latitude.Value }, { "Longitude", longitude.Value } };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            // Builds its own UTF-8 JSON content instead of using PostJsonContent and disposes it
            // as soon as the send completes; the reply is read afterwards, outside this block.
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("search-for-clubs", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // Returns null when the reply has no Results field.
                return result["Results"]?.ToObject<IList<Club>>();
            }
        }

        public async Task<ScoreVerificationResponse> ProcessScoreVerificationAsync(ScoreVerificationRequest scoreVerificationRequest, CancellationToken cancellationToken)
        {
            // The request object is serialized whole, so its property names become the field names
            // sent to the server.
            var json = JsonConvert.SerializeObject(scoreVerificationRequest);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("process-score-verification", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // The whole reply token is deserialized into the response type rather than picking
                // named fields.
                return result?.ToObject<ScoreVerificationResponse>();
            }
        }

        public async Task<DeleteScorecardResponse> DeleteScorecardAsync(int scorecardId, string reason, CancellationToken cancellationToken)
        {
            var parameters = new
            {
                ScorecardId = scorecardId,
                Reason = reason
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    // Deletion is sent as a PUT whose JSON body carries the card id and the
                    // reason.
                    response = await Client.PutAsync("delete-scorecard", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // As in ProcessScoreVerificationAsync, the full reply becomes the response object.
                return result?.ToObject<DeleteScorecardResponse>();
            }
        }

        public async Task<VerifyScorecardActivationCodeResponse> VerifyActivationCode(string code, double? latitude, double? longitude, CancellationToken cancellationToken)
        {
            // Follows the same UserLocation rule as GetActiveScorecards: it is added only when
            // both coordinates are present.
            JObject parameters = new JObject { { "ActivationCode", code } };
            if (latitude.HasValue && longitude.HasValue)
                parameters["UserLocation"] = new JObject { { "Latitude", latitude.Value }, { "Longitude", longitude.Value } };

            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("verify-activation-code", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // Valid is false when missing, and Club is null when absent.
                return new VerifyScorecardActivationCodeResponse()
                {
                    Valid = result["Valid"]?.ToObject<bool>() ?? false,
                    Club = result["Club"]?.ToObject<VerifyScorecardActivationCodeResponse.ClubRec>()
                };
            }
        }

        public async Task SendReminderAsync(int scorecardId, bool sendEmail, bool sendPushNotification, CancellationToken cancellationToken)
        {
            // Zero is rejected as well as negatives, so only ids of 1 or more are sent.
            if (scorecardId <= 0)
                throw new ArgumentOutOfRangeException(nameof(scorecardId), Strings.ArgNonNegativeNumberRequired);

            // At least one channel must be chosen; with both false the call throws before any
            // request is made.
            if (!sendEmail && !sendPushNotification)
                throw new ArgumentException("There should be at least one notification type enabled. Turn on either e-mail or push notification.");

            var parameters = new
            {
                ScorecardId = scorecardId,
                SendEmail = sendEmail,
                SendPushNotification = sendPushNotification
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            // The send is not inside a try block, so exceptions from PostJsonContent reach the
            // caller without passing through WrapIfNetworkException.
            var response = await PostJsonContent("score-verification-notification", json, cancellationToken).ConfigureAwait(false);

            using (response)
            {
                // The reply's content is discarded; only GetResult's handling of the response
                // matters here.
                await GetResult(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Search for registered members - either via membership number or full name
        /// </summary>
        public async Task<FindPlayersResponse> FindPlayersAsync(SearchParameters searchParams, CancellationToken cancellationToken)
        {
            // Only SearchText is checked before the body is built; the other search values are
            // sent as given.
            if (searchParams.SearchText == null)
                throw new ArgumentNullException(nameof(SearchParameters.SearchText));

            var parameters = new
            {
                ClubID = searchParams.ClubId,
                Search = searchParams.SearchText,
                SearchByMembershipNumber = searchParams.SearchByMembershipNumber,
                CountryCode = searchParams.CountryCode,
                IsCasualGolferSearch = searchParams.IsCasualGolferSearch
            };

            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    // Send failures are still wrapped and thrown here; only the reading of the
                    // reply falls back below.
                    response = await Client.PostAsync("search-players", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                try
                {
                    var result = await GetResult(response).ConfigureAwait(false);

                    FindPlayersResponse res = new FindPlayersResponse()
                    {
                        SearchHint = result["SearchHint"]?.ToString(),
                        FriendSearchResults = result["Results"]?.ToObject<IList<FriendSearchResult>>()
                    };

                    return res;
                }
                catch (Exception x)
                {
                    // The value WrapIfNetworkException returns is not thrown here. Any failure in
                    // GetResult or in mapping the fields therefore ends in the fallback reply: a
                    // fixed hint and an empty, non-null result list.
                    WrapIfNetworkException(x);
                    // As a fail safe, we resort to return empty list
                    FindPlayersResponse res = new FindPlayersResponse()
                    {
                        SearchHint = "Unable to find member.",
                        FriendSearchResults = new List<FriendSearchResult>()
                    };
                    return res;
                }
            }
        }

        /// <summary>
        /// Check eligibility prior to the round
        /// </summary>
        public async Task<IList<PlayerEligibility>> CheckEligibility(int scorecardId, int[] memberIds, int? competitionId, CancellationToken cancellationToken)
        {
            // Zero is accepted as a card id here, unlike in SendReminderAsync and DisbandTeam;
            // competitionId may be null.
            if (scorecardId < 0)
                throw new ArgumentOutOfRangeException(nameof(scorecardId), scorecardId, Strings.ArgNonNegativeNumberRequired);

            if (memberIds.Length < 0)
                throw new InvalidEnumArgumentException("Please provide at least 1 member id.");

            var parameters = new
            {
                ScorecardId = scorecardId,
                MemberIds = memberIds,
                CompetitionId = competitionId
            };

            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("check-eligibility", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // Returns null when the reply has no Results field.
                return result["Results"]?.ToObject<IList<PlayerEligibility>>();
            }
        }

        /// <summary>
        /// Team players
        /// </summary>
        public async Task<Team> TeamPlayers(int scorecardId, int[] memberIds, int competitionId, string teamName, CancellationToken cancellationToken)
        {
            // Rejects a negative card or competition id and an empty member list; for example, a
            // memberIds array of length 0 throws, while ids of 0 pass.
            if ((scorecardId < 0 || competitionId < 0) || memberIds.Length < 1)
                throw new InvalidEnumArgumentException("Incomplete paramter values");

            var parameters = new
            {
                ScorecardId = scorecardId,
                MemberIds = memberIds,
                CompetitionId = competitionId,
                TeamName = teamName
            };
            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("team-players", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // The fields are read without null checks, so CompetitionId, TeamName, Players and
                // TeamRSEntryId must all be in the reply; a missing one throws when it is read.
                return new Team()
                {
                    CompetitionId = result["CompetitionId"].ToObject<int>(),
                    TeamName = result["TeamName"].ToObject<string>(),
                    Players = result["Players"].ToObject<IList<RegisteredPlayer>>(),
                    TeamRSEntryId = result["TeamRSEntryId"].ToObject<int>()
                };
            }
        }

        /// <summary>
        /// Disbands a team
        /// </summary>
        public async Task<bool> DisbandTeam(int scorecardId, int competitionId, int teamEntryId, CancellationToken cancellationToken)
        {
            // All three ids must be 1 or more, a stricter rule than in TeamPlayers, which accepts
            // 0.
            if ((scorecardId <= 0 || competitionId <= 0) || teamEntryId <= 0)
                throw new InvalidEnumArgumentException("Incomplete paramter values");

            var parameters = new
            {
                ScorecardId = scorecardId,
                CompetitionId = competitionId,
                TeamEntryId = teamEntryId
            };
            var json = JsonConvert.SerializeObject(parameters);
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("disband-team", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                // GetResult is used so that a failed response still throws.
                await GetResult(response).ConfigureAwait(false);

                // Returns true whenever GetResult returns normally; the reply body itself is not
                // inspected.
                return true;
            }

        }

        /// <summary>
        /// Local Rules
        /// </summary>
        public async Task<LocalRules> GetLocalRules(int clubId, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // The club id becomes part of the path; for example, club 42 requests
                // local-rules/42 under the scorecard/ base.
                response = await Client.GetAsync($"local-rules/{clubId}", cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);

                // The whole reply is deserialized into LocalRules, with no field picked out by
                // name.
                return result.ToObject<LocalRules>();
            }
        }
    }
}
