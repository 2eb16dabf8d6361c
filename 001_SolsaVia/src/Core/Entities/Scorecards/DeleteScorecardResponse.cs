/*
 * Outcome of deleting a scorecard, with a success flag and a message.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class DeleteScorecardResponse {
        public bool Successful { get; set; }
        public string ResultMessage { get; set; }
    }
}
