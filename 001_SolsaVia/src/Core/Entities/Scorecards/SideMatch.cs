using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// The side match between the player and the playing partner, kept as JSON in
    /// Scorecard.SideMatchJSON.
    /// </summary>
    public class SideMatch {
        public IList<MatchScore> MatchScores { get; set; }

        public class MatchScore {
            public int HoleIndex { get; set; }
            public int Score { get; set; }
        }
    }
}
