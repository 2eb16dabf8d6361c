/*
 * Result of answering a satisfaction question, echoing back the question's id.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class AnswerSatisfactionResponse {
        public bool Success { get; set; }
        public int QuestionId { get; set; }
    }
}
