/*
 * Extends Booking with the result of a booking attempt: IsSuccessful, whether payment is required,
 * a response message, the payment card, a gateway URL to redirect to and signature text.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class BookingState : Booking
    {
        [JsonProperty("IsSuccessful")]
        public bool Confirmed { get; set; }
        [JsonProperty("PaymentRequired")]
        public bool IsPaymentRequired { get; set; }
        [JsonProperty("PaymentResponseMessage")]
        public string Message { get; set; }
        [JsonProperty("Card")]
        public PaymentCard PaymentCard { get; set; }
        [JsonProperty("RedirectToPaymentGatewayURL")]
        public string PaymentGatewayUri { get; set; }
        [JsonProperty("SignatureText")]
        public string Signature { get; set; }
    }
}
