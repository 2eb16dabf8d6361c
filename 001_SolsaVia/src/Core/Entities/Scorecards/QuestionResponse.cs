namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// The survey questions for a score.
    /// </summary>
    public class QuestionResponse {
    }
}
