using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// The competition rounds a new scorecard can be entered in, with the markers they allow.
    /// </summary>
    public class GetEligibleCompetitionRoundsResponse {
        public bool IsMultiCourseClub { get; set; }
        public IList<MarkerRec> Markers { get; set; }
        public IList<EligibleCompetitionRoundRec> EligibleCompetitionRounds { get; set; }

        public class MarkerRec {
            public int MarkerId { get; set; }
        }

        public class EligibleCompetitionRoundRec {
            public int CompetitionRoundId { get; set; }
            public string Name { get; set; }
            public int? MarkerId { get; set; }
            public decimal PlayerEntryFee { get; set; }
        }
    }
}
