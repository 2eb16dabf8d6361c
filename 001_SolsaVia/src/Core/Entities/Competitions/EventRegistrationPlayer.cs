using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A player picked to add to an event registration.
    /// </summary>
    public class EventRegistrationPlayer {
        public int PassportId { get; set; }
        public int? MemberId { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        public decimal? HandicapIndex { get; set; }
    }
}
