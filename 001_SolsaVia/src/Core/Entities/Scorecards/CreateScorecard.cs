/*
 * Outcome of creating a scorecard: the new id or an error message.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class CreateScorecard {
        public int ScoreCardId { get; set; }
        public string ErrorMessage { get; set; }
    }
}
