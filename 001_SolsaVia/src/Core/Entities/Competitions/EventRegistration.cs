using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A registration for a competition round: the players entered and, when the competition is
    /// linked to others, one registration per competition.
    /// </summary>
    public class EventRegistration {
        public int? RegistrationId { get; set; }
        public int CompetitionId { get; set; }
        public int CompetitionRoundId { get; set; }
        public int? TimeSlotId { get; set; }
        public IList<PlayerEntry> Entries { get; set; }
        public IList<CompetitionRegistrationRec> CompetitionRegistrations { get; set; } = new List<CompetitionRegistrationRec>();
    }
}
