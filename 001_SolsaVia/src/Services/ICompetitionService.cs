/*
 * Declares asynchronous competition operations. They cover eligible rounds, event search and
 * detail, registration, timeslot search, eligible players, bookings, scorecard generation and
 * competition zones. ApplyRegistrationChangesAsync and CompleteRegistrationAsync both take an
 * EventRegistration and return an EventRegistrationState. Only the complete call carries a payment
 * URI, signature and pay-on-account flag.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface ICompetitionService
  {
    /// <summary>
    /// Only clubId is required; course and registration ids are nullable filters.
    /// </summary>
    Task<GetEligibleCompetitionRoundsResponse> GetEligibleCompetitionsAsync(int clubId, int? courseId, int? registrationId, CancellationToken cancellationToken);

    Task<SearchClubEventsResponse> SearchClubEventsAsync(SearchClubEventsRequest request, CancellationToken cancellationToken);

    Task<GetClubEventDetailResponse> GetEventDetail(int competitionId, int? competitionRoundId, CancellationToken cancellationToken);

    Task<PreRegistrationResponse> Register(PreRegistrationRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// billStoredCard is the only payment input here; payment URI and signature go to
    /// CompleteRegistrationAsync instead.
    /// </summary>
    Task<EventRegistrationState> ApplyRegistrationChangesAsync(EventRegistration registration, bool billStoredCard, CancellationToken cancellationToken);

    Task<EventRegistrationState> CompleteRegistrationAsync(EventRegistration registration, string paymentUri, string signature, bool payOnAccount, CancellationToken cancellationToken);

    /// <summary>
    /// Searches one date for a given competition and round, narrowed by nineHolesOnly and
    /// playerCount.
    /// </summary>
    Task<FindTimeSlotsResponse> FindTimeslotsAsync(DateTime date, int competitionId, int competitionRoundId,
                                                    bool nineHolesOnly, int playerCount, CancellationToken cancellationToken);
    Task<GetEligiblePlayerResponse> GetEligiblePlayersAsync(int competitionId, CancellationToken cancellationToken);
    /// <summary>
    /// All three filters are nullable, so a caller may pass none of them.
    /// </summary>
    Task<GetUserEventRegistrationsAndBookingsResponse> GetBookings(int? clubId, bool? includeBookings, int? suggestionCount, CancellationToken cancellationToken); 
    Task<CreateScorecard> GenerateScorecard(int registrationId, CancellationToken cancellationToken);
    Task<IList<CompetitionZone>> ListCompetitionZonesAsync(int competitionId, CancellationToken cancellationToken);
  }
}
