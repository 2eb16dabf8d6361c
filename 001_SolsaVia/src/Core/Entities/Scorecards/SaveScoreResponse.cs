using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Scorecards {
    public class SaveScoreResponse {
        /// <summary>
        /// The card that was saved, or null when the save failed.
        /// </summary>
        public Scorecard Scorecard { get; set; }
        public IList<HoleScoreDiscrepancyRec> ScoreDiscrepancies { get; set; }

        /// <summary>
        /// A hole where the partners' scores differ.
        /// </summary>
        public class HoleScoreDiscrepancyRec {
        }
    }
}
