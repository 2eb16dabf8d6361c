/*
 * Per-hole score record: gross values, alias, distance, id, number, par, strokes allowed, stroke
 * number and a played flag.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class Hole {
        /// <summary>
        /// Because nulls are ignored, a JSON null for a gross value leaves the int at 0 instead of
        /// failing to convert to a non-nullable int.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ActualGross { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int AdjustedGross { get; set; }
        [JsonProperty(PropertyName = "HoleAlias")]
        public string Alias { get; set; }
        public int Distance { get; set; }
        [JsonProperty(PropertyName = "HoleId")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "HoleNo")]
        public int Number { get; set; }
        public int Par { get; set; }
        /// <summary>
        /// StrokeCount comes from the key StrokesAllowed, while StrokeNumber keeps its own name.
        /// </summary>
        [JsonProperty(PropertyName = "StrokesAllowed")]
        public int StrokeCount { get; set; }
        public int StrokeNumber { get; set; }
        public bool? Played { get; set; }
    }
}
