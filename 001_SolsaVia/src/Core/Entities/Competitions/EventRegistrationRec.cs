/*
 * Summarizes one listed event registration; unlike EventRegistration, RegistrationId is required
 * while CompetitionRoundId may be null.
 */
namespace SolsaVia.Core.Entities.Competitions {
    public class EventRegistrationRec {
        public int RegistrationId { get; set; }
        public int CompetitionId { get; set; }
        public int? CompetitionRoundId { get; set; }
        public int ClubId { get; set; }
        public string ClubName { get; set; }
        public bool AllowCreateScorecard { get; set; }
    }
}
