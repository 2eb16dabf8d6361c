/*
 * Describes a golf club as the service returns it. Id comes from ClubId, and position, time zone
 * and the DistKM distance are optional.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class Club
    {
        public int? CourseId { get; set; }
        [JsonProperty("ClubId")]
        public int Id { get; set; }
        public bool? IsHomeClub { get; set; }
        [JsonProperty("IsCategoryNineHole")]
        public bool? IsNineHole { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string Name { get; set; }
        [JsonProperty("TimeZoneId")]
        public string TimeZone { get; set; }

        [JsonProperty("DistKM")]
        public decimal? Distance { get; set; }

        /// <summary>
        /// These three flags start as false and keep that value when the JSON leaves them out.
        /// </summary>
        public bool HasTBP { get; set; } = false;
        public bool HasUFP { get; set; } = false;
        public bool IsCasualGolfer { get; set; } = false;
    }
}
