/*
 * Request body naming the interaction whose survey is being completed.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class CompleteSurveyRequest {
        public string InteractionUid { get; set; }
    }
}
