/*
 * Holds one player's line in a green-fee payment. ClubFeeDetail describes one club fee option, and
 * its GreenFee is read from Amount.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class GreenFeePaymentEntry
    {
        [JsonProperty("IsPaid")]
        public bool Paid { get; set; }
        [JsonProperty("FailReason")]
        public string FailReason { get; set; }
        [JsonProperty("IsFatal")]
        public bool HasFatalError { get; set; }
        [JsonProperty("PlayerNum")]
        public int Index { get; set; }
        public bool? IsAffiliate { get; set; }
        [JsonProperty("NineHoleBooking")]
        public bool? IsNineHole { get; set; }
        [JsonProperty("LastName")]
        public string PlayerLastName { get; set; }

        /// <summary>
        /// Unlike the nullable FeeId in BookingFeeEntry, this one is a non-nullable int: a missing
        /// field leaves 0, and a JSON null makes deserialisation throw.
        /// </summary>
        [JsonProperty("ClubFeeDetailId_GreenFee")]
        public int FeeId { get; set; }
        [JsonProperty("Description")]
        public string ClubFeeDescription { get; set; }

        [JsonProperty("ContactPhone")]
        public string PlayerPhoneNumber { get; set; }
        /// <summary>
        /// Has no JsonProperty, so it reads a Booked field; this is separate from Paid, which comes
        /// from IsPaid.
        /// </summary>
        public bool Booked { get; set; }
        public decimal? Amount { get; set; }

        /// <summary>
        /// A shallow copy is a full copy because every property is a value type, a nullable value
        /// or a string.
        /// </summary>
        public GreenFeePaymentEntry Clone()
        {
            return (GreenFeePaymentEntry)this.MemberwiseClone();
        }
    }

    public class ClubFeeDetail
    {
        public int ClubFeeDetailId { get; set; }
        [JsonProperty("Amount")]
        public decimal GreenFee { get; set; }
        public bool IsDiscount { get; set; }
        public bool IsEighteenHoles { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public bool IsCalculated { get; set; }
        public bool? IsJuniorRate { get; set; }
        public bool? IsAffiliatedRate { get; set; }
    }
}
