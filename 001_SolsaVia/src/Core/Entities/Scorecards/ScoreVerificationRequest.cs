namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// A verifier's answer to a submitted score; sent whole.
    /// </summary>
    public class ScoreVerificationRequest {
        public int ScorecardId { get; set; }
        public bool Verified { get; set; }
        public string Reason { get; set; }
    }
}
