/*
 * Sums up what a club offers for a search. Price, time range and hole count arrive as display
 * strings, and the default nine-hole and specials-only filters come from DefaultFilterNineHole and
 * DefaultFilterSpecialsOnly.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class ClubAvailability
    {
        public Club Club { get; set; }
        public int? CourseId { get; set; }
        [JsonProperty("DistanceKM")]
        public float? Distance { get; set; }
        public bool HighlightPrice { get; set; }
        public string Holes { get; set; }
        [JsonProperty("DefaultFilterNineHole")]
        public bool? IsNineHole { get; set; }
        [JsonProperty("DefaultFilterSpecialsOnly")]
        public bool? IsSpecial { get; set; }
        public string Price { get; set; }
        public string PriceAnnotation { get; set; }
        [JsonProperty("TimeRangeText")]
        public string TimeRange { get; set; }
    }
}
