using Newtonsoft.Json;
using SolsaVia.Core.Entities.MemberAccounts;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A registration plus the result of applying it: the charges, and how they can be paid.
    /// </summary>
    public class EventRegistrationState : EventRegistration {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
        public string RegistrationMessage { get; set; }
        public bool? PaymentRequired { get; set; }
        public bool? AllowOnlinePayment { get; set; }
        public decimal? BookingFee { get; set; }
        public decimal? TotalCharges { get; set; }
        public PaymentCard Card { get; set; }
        public MemberAccount Account { get; set; }
        [JsonProperty("RedirectToPaymentGatewayURL")]
        public string PaymentGatewayUri { get; set; }
        [JsonProperty("SignatureText")]
        public string Signature { get; set; }
    }
}
