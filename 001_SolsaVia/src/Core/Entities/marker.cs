/*
 * Tee marker with course and slope ratings; JSON nulls are skipped, so the non-nullable numbers
 * stay at 0, and so does Id, which is read from MarkerId.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class Marker {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float CourseRating { get; set; }
        [JsonProperty(PropertyName = "MarkerId", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int SlopeRating { get; set; }
    }
}
