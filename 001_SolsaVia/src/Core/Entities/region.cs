/*
 * Region with its clubs; RegionId, MapCenterLatitude, MapCenterLongitude and Region map onto Id,
 * Latitude, Longitude and Name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class Region {
        public IList<Club> Clubs { get; set; }

        [JsonProperty(PropertyName = "RegionId")]
        public int Id { get; set; }

        /// <summary>
        /// The coordinates are nullable, so a region without a map center keeps null.
        /// </summary>
        [JsonProperty(PropertyName = "MapCenterLatitude")]
        public double? Latitude { get; set; }

        [JsonProperty(PropertyName = "MapCenterLongitude")]
        public double? Longitude { get; set; }

        [JsonProperty(PropertyName = "Region")]
        public string Name { get; set; }
    }
}
