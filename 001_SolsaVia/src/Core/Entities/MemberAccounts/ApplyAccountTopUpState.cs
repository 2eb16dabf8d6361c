using Newtonsoft.Json;

namespace SolsaVia.Core.Entities.MemberAccounts {
    /// <summary>
    /// A top-up of an account, either an amount or a price, and the page to pay it on.
    /// </summary>
    public class ApplyAccountTopUpState {
        public string AccountUID { get; set; }
        public decimal? Amount { get; set; }
        public string TopupPriceId { get; set; }
        public bool UseStoredCard { get; set; }
        public bool SaveNewCard { get; set; }
        [JsonProperty("RedirectToPaymentGatewayURL")]
        public string PaymentGatewayUri { get; set; }
        [JsonProperty("SignatureText")]
        public string Signature { get; set; }
    }
}
