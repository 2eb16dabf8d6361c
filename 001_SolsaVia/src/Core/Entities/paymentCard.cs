/*
 * Payment card with a holder, a number and a type; Type is written and read as the enum member
 * name under the key CardType.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities {
    public class PaymentCard {
        [JsonProperty(PropertyName = "CardHolderName")]
        public string Holder { get; set; }

        [JsonProperty(PropertyName = "CardNumber")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "CardType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PaymentCardType Type { get; set; }
    }
}
