/*
 * Sends event and competition requests to a REST endpoint under the shared client's events/ path:
 * registration changes and confirmation, eligibility lookups, event detail, search, tee time slot
 * search, eligible players, a user's bookings, scorecard creation and zone listing. Each call
 * checks its arguments and builds either a URL path or an anonymous object serialized with
 * Json.NET. It then calls EnsureAuthorizationHeader, sends the request and rethrows any send
 * failure through WrapIfNetworkException. Finally it passes the response to GetResult and maps the
 * returned token onto a response type, awaiting GetResult before the response is disposed so the
 * body is read while it is still open.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Resources;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;

namespace SolsaVia.Services.Rest
{
    public class RestCompetitionService : RestService, ICompetitionService
    {
        public RestCompetitionService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config)
        {
            // The trailing slash on "events/" lets later relative paths land beneath it, so a
            // request for "search-slots" resolves to .../events/search-slots; without the slash, a
            // relative path would replace the "events" segment rather than follow it.
            Client.BaseAddress = new Uri(Client.BaseAddress, "events/");
        }

        /// <summary>
        /// Sends the draft registration to registration/apply-changes and returns the state the
        /// server computes for it; unlike CompleteRegistrationAsync, no payment URI, signature or
        /// account flag is sent, and billStoredCard goes through unchanged as UseStoredCard.
        /// </summary>
        public async Task<EventRegistrationState> ApplyRegistrationChangesAsync(EventRegistration registration, bool billStoredCard, CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            var request = new {
                CompetitionRegistrations = registration.CompetitionRegistrations?.Select(c => new { c.CompetitionId, c.CompetitionRoundId, Entries = ToEntryObjects(c.Entries), c.CompetitionZoneId }),
                CompetitionId = registration.CompetitionId,
                CompetitionRoundId = registration.CompetitionRoundId,
                Entries = ToEntryObjects(registration.Entries),
                UseStoredCard = billStoredCard,
                RegistrationId = registration.RegistrationId,
                TimeSlotId = registration.TimeSlotId,
            };

            string json = JsonConvert.SerializeObject(request);

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent("registration/apply-changes", json, cancellationToken);
            }
            catch (Exception e)
            {
                // Callers receive whatever WrapIfNetworkException returns for e, not the raw
                // exception from the send.
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                // ToObject maps the result's properties onto EventRegistrationState by name.
                return result.ToObject<EventRegistrationState>();
            }
        }


        /// <summary>
        /// Confirms the registration at registration/apply-changes-confirm and selects one payment
        /// route: a payment URI, pay on account, or the stored card when neither of those is given.
        /// </summary>
        public async Task<EventRegistrationState> CompleteRegistrationAsync(EventRegistration registration, string paymentUri, string signature, bool payOnAccount, CancellationToken cancellationToken)
        {
            if (registration == null)
                throw new ArgumentNullException("registration");
            // The check runs before any request is made, so no call is sent when both a non-empty
            // paymentUri and payOnAccount are supplied.
            if (!string.IsNullOrEmpty(paymentUri) && payOnAccount)
                throw new Exception("Multiple payment methods is not supported");

            await EnsureAuthorizationHeader();

            var request = new {
                CompetitionRegistrations = registration.CompetitionRegistrations.Select(c => new { CompetitionId = c.CompetitionId, CompetitionRoundId = c.CompetitionRoundId, Entries = ToEntryObjects(c.Entries), MasterRegistrationId = c.MasterRegistrationId, CompetitionZoneId = c.CompetitionZoneId}),
                RegistrationId = registration.RegistrationId,
                UseStoredCard = string.IsNullOrEmpty(paymentUri) && !payOnAccount,
                CompetitionId = registration.CompetitionId,
                CompetitionRoundId = registration.CompetitionRoundId,
                Entries = ToEntryObjects(registration.Entries),
                PaymentUri = paymentUri,
                PayOnAccount = payOnAccount,
                Signature = signature,
                TimeSlotId = registration.TimeSlotId,
            };

            string json = JsonConvert.SerializeObject(request);

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent("registration/apply-changes-confirm", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                return result.ToObject<EventRegistrationState>();
            }
        }

        /// <summary>
        /// Builds the path from the club and at most one optional id, and registrationId wins over
        /// courseId. For example, clubId 5, courseId 2 and registrationId 9 give
        /// eligible-competitions/club/5/registration/9, while clubId 5 with courseId 2 alone gives
        /// eligible-competitions/club/5/course/2.
        /// </summary>
        public async Task<GetEligibleCompetitionRoundsResponse> GetEligibleCompetitionsAsync(int clubId, int? courseId, int? registrationId, CancellationToken cancellationToken)
        {
            // Zero is rejected here, whereas the FindTimeslotsAsync overloads accept a clubId of
            // 0.
            if (clubId <= 0)
                throw new ArgumentOutOfRangeException("Argument clubId must be greater than 0.");

            string parameters = $"club/{clubId}";
            if (registrationId.HasValue)
                parameters += $"/registration/{registrationId}";
            else if (courseId.HasValue)
                parameters += $"/course/{courseId}";

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await Client.GetAsync($"eligible-competitions/{parameters}", cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);

                // Each key is looked up with nameof of the matching property, so renaming a
                // property on GetEligibleCompetitionRoundsResponse also changes the JSON key that
                // is read.
                GetEligibleCompetitionRoundsResponse getEligibleCompetitionRoundsResponse = new GetEligibleCompetitionRoundsResponse()
                {
                    IsMultiCourseClub = result[nameof(GetEligibleCompetitionRoundsResponse.IsMultiCourseClub)].ToObject<bool>(),
                    Markers = result[nameof(GetEligibleCompetitionRoundsResponse.Markers)].ToObject<IList<GetEligibleCompetitionRoundsResponse.MarkerRec>>(),
                    EligibleCompetitionRounds = result[nameof(GetEligibleCompetitionRoundsResponse.EligibleCompetitionRounds)].ToObject<IList<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec>>(),
                };
                return getEligibleCompetitionRoundsResponse;
            }
        }

        public async Task<GetClubEventDetailResponse> GetEventDetail(int id, int? competitionRoundId, CancellationToken cancellationToken)
        {
            if (id <= 0)
                throw new ArgumentOutOfRangeException("Argument id must be greater than 0.");
            // A null competitionRoundId skips this check; a supplied value must be positive.
            if (competitionRoundId.HasValue && (competitionRoundId <= 0))
                throw new ArgumentOutOfRangeException("Argument competitionRoundId must be greater than 0.");

            // For example, id 12 with round 3 requests competition/12/round/3, and id 12 with no
            // round requests competition/12.
            string parameters = competitionRoundId.HasValue
                ? $"{id}/round/{competitionRoundId}"
                : $"{id}";

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await Client.GetAsync($"competition/{parameters}", cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                return result.ToObject<GetClubEventDetailResponse>();
            }
        }

        /// <summary>
        /// Only five fields of the request are posted. CompetitionId appears both in the body and
        /// in the path competition/{CompetitionId}/register.
        /// </summary>
        public async Task<PreRegistrationResponse> Register(PreRegistrationRequest request, CancellationToken cancellationToken)
        {
            var parameters = new { request.CompetitionId, request.CompetitionRoundId, request.Email, request.HandicapIndex, request.Name };

            await EnsureAuthorizationHeader();

            string json = JsonConvert.SerializeObject(parameters);

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent($"competition/{request.CompetitionId}/register", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                return result.ToObject<PreRegistrationResponse>();
            }
        }

        public async Task<SearchClubEventsResponse> SearchClubEventsAsync(SearchClubEventsRequest request, CancellationToken cancellationToken)
        {
            // The paging, last-seen competition, event type and date filters are copied field by
            // field, so a property added to SearchClubEventsRequest is not sent unless it is
            // listed here.
            var parameters = new { request.ClubId, request.PageNumber, request.PageSize, request.LastCompetitionId, request.EventType, request.RelativeDateFilter, request.FromDate, request.ToDate };

            await EnsureAuthorizationHeader();

            string json = JsonConvert.SerializeObject(parameters);

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent($"search/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                return result.ToObject<SearchClubEventsResponse>();
            }
        }

        /// <summary>
        /// Projects each entry into an anonymous object and writes Gender as its enum member name
        /// through Enum.GetName instead of its number; Enum.GetName gives null for a value not
        /// defined in Gender. A null sequence returns null, which the serializer writes as null.
        /// Select is lazy, so the projection runs when the request is serialized.
        /// </summary>
        static IEnumerable<object> ToEntryObjects(IEnumerable<PlayerEntry> entries)
        {
            return entries == null ? null : entries.Select(e => new {e.FirstName, Gender = Enum.GetName(typeof(Gender), e.Gender), e.HandicapIndex, e.LastName, e.Operation, e.PassportId, e.TimeSlotId, e.RegistrationId, e.TimeSlotEntryId});
        }

        /// <summary>
        /// Maps the three states of friendSlotsOnly onto two flags. True sends friendSlotsOnly true
        /// and nineHolesOnly false; false sends nineHolesOnly true and friendSlotsOnly false; null
        /// sends both as false.
        /// </summary>
        public Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, bool? friendSlotsOnly, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException(nameof(clubId), Strings.ArgNonNegativeNumberRequired);
            // A lifted comparison of a null courseId with 0 is false, so a missing course passes
            // and only a supplied negative value throws.
            if (courseId < 0)
                throw new ArgumentOutOfRangeException(nameof(courseId), Strings.ArgNonNegativeNumberRequired);

            var parameters = new { clubId = clubId, courseId = courseId, date = date, nineHolesOnly = (friendSlotsOnly == false), friendSlotsOnly = (friendSlotsOnly == true) };

            return FindTimeslotsInternalAsync(parameters, cancellationToken);
        }

        /// <summary>
        /// Adds player count, specials-only, nine-holes-only and optional competition filters, and
        /// posts through the same search-slots helper as the overload above.
        /// </summary>
        public Task<FindTimeSlotsResponse> FindTimeslotsAsync(int clubId, int? courseId, DateTime date, int playerCount, bool specialsOnly, bool nineHolesOnly, int? competitionId, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException(nameof(clubId), Strings.ArgNonNegativeNumberRequired);
            if (courseId < 0)
                throw new ArgumentOutOfRangeException(nameof(courseId), Strings.ArgNonNegativeNumberRequired);
            if (playerCount < 0)
                throw new ArgumentOutOfRangeException(nameof(playerCount), Strings.ArgNonNegativeNumberRequired);

            var parameters = new { clubId = clubId, competitionId = competitionId, courseId = courseId, date = date, nineHolesOnly = nineHolesOnly, playerCount = playerCount, specialsOnly = specialsOnly };

            return FindTimeslotsInternalAsync(parameters, cancellationToken);
        }

        /// <summary>
        /// Shared by the first two overloads; parameters may be any object, and its public
        /// properties become the JSON body.
        /// </summary>
        private async Task<FindTimeSlotsResponse> FindTimeslotsInternalAsync(object parameters, CancellationToken cancellationToken)
        {
            string json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            // The StringContent is disposed as soon as PostAsync completes, while the response is
            // kept for the using block below.
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    // ConfigureAwait(false) lets the continuation resume without returning to the
                    // caller's synchronization context.
                    response = await Client.PostAsync("search-slots", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                // The result is rendered back to JSON text and deserialized with JsonConvert,
                // rather than mapped with ToObject as the other methods do.
                var findTimeSlotsResponse = JsonConvert.DeserializeObject<FindTimeSlotsResponse>(result.ToString());
                return findTimeSlotsResponse;
            }
        }


        /// <summary>
        /// Searches slots for a specific competition round at the same search-slots endpoint,
        /// repeating the body of FindTimeslotsInternalAsync inline; zero passes the checks for both
        /// ids and for playerCount.
        /// </summary>
        public async Task<FindTimeSlotsResponse> FindTimeslotsAsync(DateTime date, int competitionId, int competitionRoundId, bool nineHolesOnly, int playerCount, CancellationToken cancellationToken)
        {
            if (competitionId < 0)
                throw new ArgumentOutOfRangeException(nameof(competitionId), Strings.ArgNonNegativeNumberRequired);
            if (competitionRoundId < 0)
                throw new ArgumentOutOfRangeException(nameof(competitionRoundId), Strings.ArgNonNegativeNumberRequired);
            if (playerCount < 0)
                throw new ArgumentOutOfRangeException(nameof(playerCount), Strings.ArgNonNegativeNumberRequired);

            var parameters = new { competitionId = competitionId, competitionRoundId = competitionRoundId, date = date, nineHolesOnly = nineHolesOnly, playerCount = playerCount };
            string json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("search-slots", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var findTimeSlotsResponse = JsonConvert.DeserializeObject<FindTimeSlotsResponse>(result.ToString());
                return findTimeSlotsResponse;
            }
        }

        /// <summary>
        /// Posts the competition id to list-eligible-players; a competitionId of 0 passes the check
        /// and is sent.
        /// </summary>
        public async Task<GetEligiblePlayerResponse> GetEligiblePlayersAsync(int competitionId, CancellationToken cancellationToken)
        {
            if (competitionId < 0)
                throw new ArgumentOutOfRangeException(nameof(competitionId), Strings.ArgNonNegativeNumberRequired);

            var parameters = new { competitionId = competitionId };
            string json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("list-eligible-players", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var eligiblePlayersResponse = JsonConvert.DeserializeObject<GetEligiblePlayerResponse>(result.ToString());
                return eligiblePlayersResponse;
            }
        }

        /// <summary>
        /// Fetches the user's bookings, auto bookings, both kinds of suggestions and event
        /// registrations in one call. A null clubId or suggestionCount passes the checks because
        /// lifted comparisons with null are false, and is sent as null.
        /// </summary>
        public async Task<GetUserEventRegistrationsAndBookingsResponse> GetBookings(int? clubId, bool? includeBookings, int? suggestionCount, CancellationToken cancellationToken)
        {
            if (clubId < 0)
                throw new ArgumentOutOfRangeException(nameof(clubId), Strings.ArgNonNegativeNumberRequired);
            if (suggestionCount < 0)
                throw new ArgumentOutOfRangeException(nameof(suggestionCount), Strings.ArgNonNegativeNumberRequired);

            var parameters = new { clubId = clubId, suggestionCount = suggestionCount, includeBookings = includeBookings };
            string json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    response = await Client.PostAsync("user-event-registrations-and-bookings", content, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw WrapIfNetworkException(e);
                }
            }

            using (response) {

                var result = await GetResult(response).ConfigureAwait(false);
                // The ?. leaves a list null when its key is absent from the result, instead of
                // throwing.
                var bookings = result["Bookings"]?.ToObject<IList<Booking>>();
                var autoBookings = result["AutoBookings"]?.ToObject<IList<AutoBooking>>();
                var bookingSuggestions = result["BookingSuggestions"]?.ToObject<IList<BookingSuggestion>>();
                var autoBookingSuggestions = result["AutoBookingSuggestions"]?.ToObject<IList<AutoBookingSuggestion>>();
                var eventRegistrations = result["EventRegistrations"]?.ToObject<IList<EventRegistrationRec>>();
                if (bookings != null) 
                {
                    foreach (var booking in bookings)
                    {
                        // Each booking keeps only entries whose Booked equals true, so entries
                        // flagged true, false and true leave two. A null Entries list stays null.
                        booking.Entries = booking.Entries?.Where(e => e.Booked == true).ToList();
                    }
                }
                var getUserEventRegistrationAndBookingsResponse = new GetUserEventRegistrationsAndBookingsResponse()
                {
                    AutoBookings = autoBookings,
                    AutoBookingSuggestions = autoBookingSuggestions,
                    Bookings = bookings,
                    BookingSuggestions = bookingSuggestions,
                    EventRegistrations = eventRegistrations,

                };

                return getUserEventRegistrationAndBookingsResponse;
            }
        }

        /// <summary>
        /// Posts the registration id to generate-scorecard/ and returns the new scorecard id
        /// together with any error message in the result.
        /// </summary>
        public async Task<CreateScorecard> GenerateScorecard(int registrationId, CancellationToken cancellationToken)
        {
            var parameters = new { registrationId = registrationId };
            string json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent("generate-scorecard/", json, cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                return new CreateScorecard {
                    ScoreCardId = result["ScoreCardId"]?.ToObject<int?>() ?? default(int),
                    ErrorMessage = result["ErrorMessage"]?.ToString()
                };
            }
        }

        public async Task<IList<CompetitionZone>> ListCompetitionZonesAsync(int competitionId, CancellationToken cancellationToken)
        {
            // Zero and negative ids throw before any request; a valid id requests
            // competition/{id}/zones.
            if (competitionId <= 0)
                throw new ArgumentOutOfRangeException("Argument competitionId must be greater than 0.");

            string parameters = $"{competitionId}";

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await Client.GetAsync($"competition/{parameters}/zones", cancellationToken);
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                // The list is read from the Results property of the returned object.
                return result["Results"].ToObject<IList<CompetitionZone>>();
            }
        }
    }
}
