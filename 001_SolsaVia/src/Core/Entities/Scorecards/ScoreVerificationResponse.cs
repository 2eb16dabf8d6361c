/*
 * Reply to a score verification, saying only whether it was processed.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class ScoreVerificationResponse {
        public bool Processed { get; set; }
    }
}
