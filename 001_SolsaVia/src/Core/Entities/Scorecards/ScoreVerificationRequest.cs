namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// A verifier's answer to a submitted score; sent whole.
    /// </summary>
    public class ScoreVerificationRequest {
    }
}
