/*
 * Represents an automatic booking over a time window from StartTime to EndTime, read and written
 * under the service's JSON names, with a Clone that lets a caller edit the entry list of a copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class AutoBooking
    {
        public Club Club { get; set; }
        public Course Course { get; set; }
        [JsonProperty("EndTime")]
        public DateTime EndDate { get; set; }
        public IList<AutoBookingEntry> Entries { get; set; }
        [JsonProperty("BookingId")]
        public int? Id { get; set; }
        public bool? IsNineHole { get; set; }
        [JsonProperty("OwnerPassportId")]
        public int? OwnerId { get; set; }
        [JsonProperty("PreferredTime")]
        public DateTime? PreferredDate { get; set; }
        [JsonProperty("StartTime")]
        public DateTime StartDate { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property by reference, so Club and Course stay shared with
        /// the original. Only Entries is rebuilt, with each entry cloned, so adding, removing or
        /// editing entries on the copy leaves the source untouched; a null Entries stays null.
        /// </summary>
        public AutoBooking Clone()
        {
            var clone = (AutoBooking)this.MemberwiseClone();

            if (this.Entries != null)
            {
                clone.Entries = new List<AutoBookingEntry>();

                foreach (var entry in this.Entries)
                    clone.Entries.Add(entry.Clone());
            }

            return clone;
        }
    }
}
