using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// The survey questions for a score.
    /// </summary>
    public class QuestionResponse {
        public IList<QuestionModel> Questions { get; set; }
    }
}
