namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// One survey question, with the interaction it is asked in and the answer given (null until
    /// answered).
    /// </summary>
    public class QuestionModel {
        public int SVQuestionId { get; set; }
        public string QuestionText { get; set; }
        public string InteractionUid { get; set; }
        public int? Answer { get; set; }
    }
}
