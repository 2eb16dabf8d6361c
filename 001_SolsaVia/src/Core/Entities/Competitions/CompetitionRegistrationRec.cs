using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// The entries of one competition within a registration.
    /// </summary>
    public class CompetitionRegistrationRec {
        public int CompetitionId { get; set; }
        public int CompetitionRoundId { get; set; }
        public int? CompetitionZoneId { get; set; }
        public int? MasterRegistrationId { get; set; }
        public IEnumerable<PlayerEntry> Entries { get; set; }
    }
}
