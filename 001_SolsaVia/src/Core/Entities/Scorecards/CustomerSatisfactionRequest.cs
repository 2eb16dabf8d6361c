/*
 * One satisfaction answer: question, interaction, optional percentage and the UTC time it was
 * shown.
 */
using System;

namespace SolsaVia.Core.Entities.Scorecards {
    public class CustomerSatisfactionRequest {
        public int QuestionId { get; set; }
        public string InteractionUid { get; set; }
        public int? StokedPercentage { get; set; }
        public DateTime PresentedAtUTC { get; set; }
    }
}
