/*
 * Describes a window between StartDate and EndDate, filled from MinimumDateTime and
 * MaximumDateTime, for an automatic booking of up to MaxPlayerCount players at a club's course.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class AutoBookingSuggestion : IBookingSuggestion
    {
        public Club Club { get; set; }
        public Course Course { get; set; }
        [JsonProperty("MaximumDateTime")]
        public DateTime EndDate { get; set; }
        [JsonProperty("NumberOfPlayersAllowed")]
        public int MaxPlayerCount { get; set; }
        [JsonProperty("MinimumDateTime")]
        public DateTime StartDate { get; set; }
    }
}
