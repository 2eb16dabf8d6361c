/*
 * Message category with a description; Id is read from MessageTypeId and Name from Title.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class MessageCategory {
        public string Description { get; set; }
        [JsonProperty(PropertyName = "MessageTypeId")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "Title")]
        public string Name { get; set; }
    }
}
