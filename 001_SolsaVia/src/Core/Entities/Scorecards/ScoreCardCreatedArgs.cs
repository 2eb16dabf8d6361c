using System;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// Raised after scores are submitted; ScoreUID names the posted score.
    /// </summary>
    public class ScoreCardCreatedArgs : EventArgs {
        public string ScoreUID { get; set; }
        public int? ClubId { get; set; }
    }
}
