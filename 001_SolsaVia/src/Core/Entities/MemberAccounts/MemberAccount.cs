using Newtonsoft.Json;

namespace SolsaVia.Core.Entities.MemberAccounts {
    /// <summary>
    /// A member's account at a club, which can pay fees and be topped up.
    /// </summary>
    public class MemberAccount {
        public string DisplayName { get; set; }
        public string AccountTypeDescription { get; set; }
        public decimal AccountBalance { get; set; }
        public string AccountUID { get; set; }
        public decimal MinimumTopupAmount { get; set; }
        /// <summary>
        /// The member's stored card, which can pay a top-up.
        /// </summary>
        [JsonProperty("Card")]
        public PaymentCard PaymentCard { get; set; }
    }
}
