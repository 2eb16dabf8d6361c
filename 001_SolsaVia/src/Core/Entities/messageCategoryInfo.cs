/*
 * Pairs a message category, read from the key MessageType, with an enabled flag.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class MessageCategoryInfo {
        [JsonProperty(PropertyName = "MessageType")]
        public MessageCategory Category { get; set; }
        public bool Enabled { get; set; }
    }
}
