/*
 * Represents a booked time slot with one entry per player, under the service's JSON names.
 * BookingState derives from it, and Clone gives a copy whose entries can be edited on their own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class Booking
    {
        public int ClubId { get; set; }
        public string CourseName { get; set; }
        [JsonProperty("SlotDateTime")]
        public DateTime Date { get; set; }
        public IList<BookingEntry> Entries { get; set; }
        [JsonProperty("AffiliatedMembersOnly")]
        public bool? IsAffiliatedMembersOnly { get; set; }
        [JsonProperty("NineHoleSlot")]
        public bool? IsNineHole { get; set; }
        [JsonProperty("NumberOfPlayersAllowed")]
        public int MaxPlayerCount { get; set; }
        public int? StartTee { get; set; }
        public int? TicketId { get; set; }
        [JsonProperty("TimeSlotId")]
        public int TimeslotId { get; set; }

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so cloning a BookingState yields a BookingState
        /// typed as Booking, with its extra fields copied. Entries is rebuilt from per-entry clones
        /// so changes to the copy's entries don't reach the original; a null Entries stays null.
        /// </summary>
        public Booking Clone()
        {
            var clone = (Booking)this.MemberwiseClone();

            if (this.Entries != null)
            {
                clone.Entries = new List<BookingEntry>();

                foreach (var entry in this.Entries)
                    clone.Entries.Add(entry.Clone());
            }

            return clone;
        }
    }
}
