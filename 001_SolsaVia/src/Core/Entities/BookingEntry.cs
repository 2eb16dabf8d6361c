/*
 * Describes one player position within a Booking: who the player is, whether their place was
 * booked, and any failure reason, all read under the service's JSON names. Booking.Clone calls
 * Clone once per entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SolsaVia.Core.Entities
{
    public class BookingEntry
    {
        [JsonProperty("IsBooked")]
        public bool Booked { get; set; }
        [JsonProperty("FailReason")]
        public string BookingFailReason { get; set; }
        [JsonProperty("IsFatal")]
        public bool HasFatalBookingError { get; set; }
        [JsonProperty("TimeSlotEntryId")]
        public int? Id { get; set; }
        /// <summary>
        /// Read from PlayerNum: the player's position number within the booking.
        /// </summary>
        [JsonProperty("PlayerNum")]
        public int Index { get; set; }
        public bool? IsAffiliate { get; set; }
        [JsonProperty("MemberCanEdit")]
        public bool IsEditable { get; set; }
        [JsonProperty("NineHoleBooking")]
        public bool? IsNineHole { get; set; }
        [JsonProperty("MemberCanSeeName")]
        public bool IsPlayerNameAllowed { get; set; }
        [JsonProperty("Email")]
        public string PlayerEmail { get; set; }
        [JsonProperty("FirstName")]
        public string PlayerFirstName { get; set; }
        /// <summary>
        /// Gender travels as the enum member's name; a name that StringEnumConverter cannot match
        /// to Gender makes deserialisation throw.
        /// </summary>
        [JsonProperty("Gender"), JsonConverter(typeof(StringEnumConverter))]
        public Gender PlayerGender { get; set; }
        [JsonProperty("HandicapIndex")]
        public float? PlayerHandicapIndex { get; set; }
        [JsonProperty("HandicapText")]
        public string PlayerHandicapText { get; set; }
        [JsonProperty("PassportId")]
        public int? PlayerId { get; set; }
        [JsonProperty("LastName")]
        public string PlayerLastName { get; set; }
        [JsonProperty("Name")]
        public string PlayerName { get; set; }
        [JsonProperty("ContactPhone")]
        public string PlayerPhoneNumber { get; set; }
        public int? ChargePlayerNum { get; set; }
        public int? ChargePlayerMemberId { get; set; }
        public int? ChargePlayerNonAffiliateId { get; set; }
        public int? TicketId { get; set; }

        /// <summary>
        /// A shallow copy is enough because every property is a value type, a nullable value or a
        /// string.
        /// </summary>
        public BookingEntry Clone()
        {
            return (BookingEntry)this.MemberwiseClone();
        }
    }
}
