/*
 * Response wrapping a single hole statistic record.
 */
namespace SolsaVia.Core.Entities.Stats {
    public class GetScoreHoleStatResponse {
        public ScoreHoleStat HoleStat { get; set; }
    }
}
