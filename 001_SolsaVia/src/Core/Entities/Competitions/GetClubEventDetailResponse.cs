/*
 * Models the server's answer for one competition round's detail page: the round itself, the user
 * as MainPlayer, any AdditionalPlayers, and the time slot or competition zone held.
 * TimeSlotRequiredToRegister and CompetitionZoneRequiredToRegister say whether a slot or zone must
 * be chosen before registering. RegistrationId stays null while the user holds no registration.
 * The nested records are plain data for deserialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A competition round with the user's registration in it, if any.
    /// </summary>
    public class GetClubEventDetailResponse {
        public ClubEventDetailRec ClubEvent { get; set; }
        public int? RegistrationId { get; set; }
        public RegistrationRec MainPlayer { get; set; }
        public IList<RegistrationRec> AdditionalPlayers { get; set; }
        public int? MaxNumberOfPlayers { get; set; }
        public string TermsAndServicesUrl { get; set; }
        public Timeslot TimeSlot { get; set; }
        public bool TimeSlotRequiredToRegister { get; set; }
        public CompetitionZone CompetitionZone { get; set; }
        public bool CompetitionZoneRequiredToRegister { get; set; }

        /// <summary>
        /// Unlike ClubEventDetail, which calls the competition's id Id, this record names it
        /// CompetitionId and adds NineHole and the registration flags.
        /// </summary>
        public class ClubEventDetailRec {
            public int CompetitionId { get; set; }
            public int CompetitionRoundId { get; set; }
            public string Name { get; set; }
            public string CompetitionType { get; set; }
            public int ClubId { get; set; }
            public string ClubName { get; set; }
            public DateTime RoundDate { get; set; }
            public bool NineHole { get; set; }
            public bool Registered { get; set; }
            public bool RegistrationClosed { get; set; }
            public bool AllowRegistration { get; set; }
            public bool AutoEntry { get; set; }
        }

        public class RegistrationRec {
            public int PassportId { get; set; }
            public int? RegistrationId { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public string MemberCode { get; set; }
            /// <summary>
            /// Gender is read and written by its name, not its number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public Gender Gender { get; set; }
            public decimal? HandicapIndex { get; set; }
            public bool IsBooked { get; set; }
        }
    }
}
