/*
 * Pairs a Club with its address lines and an optional distance read from DistanceKM.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class ClubAddress
    {
        public IList<string> AddressLines { get; set; }
        public Club Club { get; set; }
        [JsonProperty("DistanceKM")]
        public float? Distance { get; set; }
    }
}
