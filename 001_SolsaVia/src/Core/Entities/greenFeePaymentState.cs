/*
 * Green fee payment state built on GreenFeePayment, mapping several JSON keys onto local property
 * names.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class GreenFeePaymentState : GreenFeePayment {
        /// <summary>
        /// The keys IsSuccessful, PaymentRequired, PaymentResponseMessage, Card,
        /// RedirectToPaymentGatewayURL and SignatureText map onto the differently named properties
        /// below, and serializing writes those JSON names back.
        /// </summary>
        [JsonProperty(PropertyName = "IsSuccessful")]
        public bool Confirmed { get; set; }
        [JsonProperty(PropertyName = "PaymentRequired")]
        public bool IsPaymentRequired { get; set; }
        [JsonProperty(PropertyName = "PaymentResponseMessage")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "Card")]
        public PaymentCard PaymentCard { get; set; }
        [JsonProperty(PropertyName = "RedirectToPaymentGatewayURL")]
        public string PaymentGatewayUri { get; set; }
        [JsonProperty(PropertyName = "SignatureText")]
        public string Signature { get; set; }
        /// <summary>
        /// Fee has no attribute, so its JSON key is Fee.
        /// </summary>
        public float? Fee { get; set; }
    }
}
