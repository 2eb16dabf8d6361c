/*
 * Defines two views of a golfer. Friend has a home club and a last score, while FriendSearchResult
 * is one ranked row of a player search with friend-request state. Both read Gender as the enum
 * member's name and take Id from PassportId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SolsaVia.Core.Entities
{
    public class Friend
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        [JsonProperty("HandicapIndexText")]
        public string HandicapLabel { get; set; }
        public Club HomeClub { get; set; }
        [JsonProperty("PassportId")]
        public int Id { get; set; }
        public bool? IsNineHole { get; set; }
        public Score LastScore { get; set; }
        public string Name { get; set; }
        [JsonProperty("ThumbnailUrl")]
        public string ProfilePictureUrl { get; set; }
        [JsonProperty("ProjectedHandicapIndexText")]
        public string ProjectedHandicapLabel { get; set; }
    }

    /// <summary>
    /// Unlike Friend, it carries the home club only as a name from HomeClubName, and the handicap
    /// both as a number and as the text label.
    /// </summary>
    public class FriendSearchResult
    {
        [JsonProperty("Gender"), JsonConverter(typeof(StringEnumConverter))] public Gender Gender { get; set; }
        public decimal? HandicapIndex { get; set; }
        [JsonProperty("HandicapIndexText")]
        public string HandicapLabel { get; set; }
        [JsonProperty("HomeClubName")]
        public string HomeClub { get; set; }
        public Guid PassportUID { get; set; }
        [JsonProperty("PassportId")]
        public int Id { get; set; }
        public bool IsFriend { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public int? MemberOrNonAffiliateId { get; set; }
        public int? ScorecardId { get; set; }
        public int? FriendRequestId { get; set; }
        public bool FriendRequestSent { get; set; }
        public bool AllowProfileView { get; set; }
        public string GolferID { get; set; }
        public bool IsInternationalGolfer { get; set; }
        /// <summary>
        /// Starts as a non-null string and keeps that value when the JSON leaves the field out.
        /// </summary>
        public string WhsMemberId { get; set; } = string.Empty;
    }
}
