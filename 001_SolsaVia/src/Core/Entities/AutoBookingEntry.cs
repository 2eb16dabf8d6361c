/*
 * Describes one player slot in an automatic booking; AutoBooking.Clone uses its shallow Clone for
 * each entry.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class AutoBookingEntry
    {
        [JsonProperty("IsDeleted")]
        public bool Deleted { get; set; }
        [JsonProperty("EntryId")]
        public int? Id { get; set; }
        /// <summary>
        /// Never read from or written to JSON, so it holds whatever the caller assigns in memory.
        /// </summary>
        [JsonIgnore]
        public int Index { get; set; }
        [JsonProperty("CanDelete")]
        public bool IsEditable { get; set; }
        [JsonProperty("PassportId")]
        public int? PlayerId { get; set; }
        [JsonProperty("DisplayName")]
        public string PlayerName { get; set; }

        /// <summary>
        /// A shallow copy is a full copy here because every property is a value type or a string.
        /// </summary>
        public AutoBookingEntry Clone()
        {
            return (AutoBookingEntry)this.MemberwiseClone();
        }
    }
}
