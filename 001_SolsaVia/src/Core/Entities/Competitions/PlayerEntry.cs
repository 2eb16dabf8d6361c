/*
 * Holds one player's part of an event registration, including booking and time-slot links, the
 * amount charged and a green fee record.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A player in an event registration, with the fee the server worked out.
    /// </summary>
    public class PlayerEntry {
        public int PassportId { get; set; }
        public int PlayerNum { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Nullable here, unlike EventRegistrationPlayer, and read and written by name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender? Gender { get; set; }
        public decimal? HandicapIndex { get; set; }
        public Operation Operation { get; set; }
        public bool IsBooked { get; set; }
        public int? RegistrationId { get; set; }
        public int? TimeSlotId { get; set; }
        public int? TimeSlotEntryId { get; set; }
        public decimal? Amount { get; set; }
        public GreenFeeRec GreenFee { get; set; }

        /// <summary>
        /// Shallow copy; GreenFee is shared.
        /// </summary>
        public PlayerEntry Clone() => (PlayerEntry)MemberwiseClone();

        /// <summary>
        /// Clone copies only the reference to this record, so editing Description or Amount through
        /// one entry shows in the other, while assigning a new GreenFeeRec does not.
        /// </summary>
        public class GreenFeeRec {
            public string Description { get; set; }
            public decimal? Amount { get; set; }
        }
    }
}
