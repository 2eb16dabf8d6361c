/*
 * Player as listed for bookings: names, gender, handicap index, club, and flags for bookability,
 * friendship and club membership.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities {
    public class Player {
        /// <summary>
        /// Mapped from the JSON key Reason.
        /// </summary>
        [JsonProperty(PropertyName = "Reason")]
        public string BookingUnavailabilityReason { get; set; }
        public Club Club { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// Gender is sent as the enum member name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        public float? HandicapIndex { get; set; }
        [JsonProperty(PropertyName = "PassportId")]
        public int Id { get; set; }

        /// <summary>
        /// CanBook, IsFriendOfUser and IsMemberAtClub map onto the Is-prefixed flags below.
        /// </summary>
        [JsonProperty(PropertyName = "CanBook")]
        public bool IsBookable { get; set; }

        [JsonProperty(PropertyName = "IsFriendOfUser")]
        public bool IsFriend { get; set; }

        [JsonProperty(PropertyName = "IsMemberAtClub")]
        public bool IsMember { get; set; }

        public string LastName { get; set; }
        public string Name { get; set; }
        public int? MemberOrNonAffiliateId { get; set; }
    }
}
