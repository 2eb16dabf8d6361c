/*
 * Profile of a player as shown to the user: contact and address data, birth date, handicap text
 * and projected value, home club, latest scores, friendship status, a member benefits link, and
 * per-club membership records. Several JSON keys map onto local property names, among them DOB,
 * FullName, PhoneMobile, ThumbnailUrl and LatestScores. The nested ClubMembershipRec describes one
 * club membership. The nested ScoreFiltersRec holds the hole counts and facility types that scores
 * can be filtered by.
 */
using System;
using System.Collections.Generic;
using SolsaVia.Core.Entities.Friends;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class PlayerProfile {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        [JsonProperty(PropertyName = "DOB")]
        public DateTime? BirthDate { get; set; }
        public string City { get; set; }
        public IList<string> ClubNames { get; set; }
        public string Email { get; set; }
        [JsonProperty(PropertyName = "CurrentHandicapText")]
        public string HandicapLabel { get; set; }
        public string HomeClubName { get; set; }
        public bool IsElitePlayer { get; set; }
        [JsonProperty(PropertyName = "FullName")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "IsCasualGolfer")]
        public bool IsCasualGolfer { get; set; }

        [JsonProperty(PropertyName = "HomeClubMemberNo")]
        public string MemberNumber { get; set; }

        [JsonProperty(PropertyName = "PhoneMobile")]
        public string MobilePhone { get; set; }

        public string PostalCode { get; set; }
        [JsonProperty(PropertyName = "ThumbnailUrl")]
        public string ProfilePictureUrl { get; set; }

        /// <summary>
        /// Held as text read from NewHandicapIndexValue, like the current handicap label, so it is
        /// passed on as given rather than computed.
        /// </summary>
        [JsonProperty(PropertyName = "NewHandicapIndexValue")]
        public string ProjectedHandicapLabel { get; set; }

        [JsonProperty(PropertyName = "LatestScores")]
        public IList<Score> Scores { get; set; }
        public FriendshipStatus FriendshipStatus { get; set; }
        /// <summary>
        /// Set to Member Benefits when the payload omits the key; an explicit JSON null still
        /// overwrites it with null.
        /// </summary>
        public string MemberBenefitsPageTitle { get; set; } = "Member Benefits";
        public string MemberBenefitsPageUrl { get; set; }
        public bool IsAffiliatedMember { get; set; }
        public bool IsSocialMember { get; set; }
        public string ProfileMessage { get; set; }

        public IList<ClubMembershipRec> Clubs { get; set; }
        public ScoreFiltersRec ScoreFilters { get; set; }

        public class ClubMembershipRec {
            public int ClubId { get; set; }
            public string ClubName { get; set; }
            public int CategoryId { get; set; }
            public string Category { get; set; }
            public bool IsHomeClub { get; set; }
            public string LogoImageUrl { get; set; }
            public string MemberNumber { get; set; }
            /// <summary>
            /// Base64 text of the member code image.
            /// </summary>
            public string MemberCodeImageBase64 { get; set; }
            public bool DisplayQRCode { get; set; }
        }

        public class ScoreFiltersRec {
            public IList<int> Holes { get; set; }
            public IList<FacilityType> FacilityTypes { get; set; }
            /// <summary>
            /// Optional default facility type, held as a nullable Guid.
            /// </summary>
            public Guid? DefaultFacilityTypeUID { get; set; }
        }
    }
}
