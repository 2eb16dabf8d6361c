/*
 * Tee time slot for bookings: alias, discount flag, minimum fee, entries, id, optional eligibility
 * and nine-hole flags, slot count, start tee, ticket and time, with JSON keys renamed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities {
    public class Timeslot {
        [JsonProperty(PropertyName = "FriendlySlotAlias")]
        public string Alias { get; set; }

        [JsonProperty(PropertyName = "IsDiscount")]
        public bool Discounted { get; set; }

        /// <summary>
        /// Read from MinGreenFee; it is nullable, so a slot without a fee stays null.
        /// </summary>
        [JsonProperty(PropertyName = "MinGreenFee")]
        public float? Fee { get; set; }
        public IList<BookingEntry> Entries { get; set; }

        [JsonProperty(PropertyName = "TimeSlotId")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "AffiliatedMembersOnly")]
        public bool? IsAffiliatedMembersOnly { get; set; }

        [JsonProperty(PropertyName = "NineHoleSlot")]
        public bool? IsNineHole { get; set; }

        /// <summary>
        /// Read from the JSON key NumberOfTimeSlots.
        /// </summary>
        [JsonProperty(PropertyName = "NumberOfTimeSlots")]
        public int MaxPlayerCount { get; set; }
        public int? StartTee { get; set; }
        public int? TicketId { get; set; }

        [JsonProperty(PropertyName = "SlotDateTime")]
        public DateTime Time { get; set; }
    }
}
