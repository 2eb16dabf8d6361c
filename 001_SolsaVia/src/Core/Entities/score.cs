/*
 * Score for one round: gross totals, handicap values, course, marker, rating details, per-hole
 * results, comments and many status flags. Several non-nullable fields ignore JSON nulls, so a
 * null in the payload leaves them at their default instead of failing. Some keys are renamed, such
 * as ScoreId, TScore, PermalinkURL and UserCanAddComment.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities {
    public class Score {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ActualGross { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int AdjustedGross { get; set; }
        [JsonProperty(PropertyName = "UserCanAddComment")]
        public bool AllowsComments { get; set; }
        public IList<Comment> Comments { get; set; }
        public Course Course { get; set; }
        /// <summary>
        /// CourseHandicapIndex is an int, while HandicapIndex is a float and HandicapIndexText
        /// carries the text form.
        /// </summary>
        public int CourseHandicapIndex { get; set; }
        public float? CourseRating { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float HandicapDifferential { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float HandicapIndex { get; set; }
        public string HandicapIndexText { get; set; }
        [JsonProperty(PropertyName = "ScoreId", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsAdjustedGrossScore { get; set; }
        [JsonProperty(PropertyName = "IsCombinedScore")]
        public bool IsCombined { get; set; }
        public bool IsCounter { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from false when the payload gives no value;
        /// AllHolesAttempted below works the same way.
        /// </summary>
        public bool? IsNineHole { get; set; }
        [JsonProperty(PropertyName = "TScore")]
        public bool IsTScore { get; set; }
        public IList<Hole> Holes { get; set; }
        public Marker Marker { get; set; }
        [JsonProperty(PropertyName = "PermalinkURL")]
        public string Permalink { get; set; }
        public DateTime? PlayDate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float ProjectedHandicapIndex { get; set; }
        public int? SlopeRating { get; set; }
        public decimal? Pcc { get; set; }
        public bool IsNonAffiliate { get; set; }
        public bool IsPenaltyScore { get; set; }
        public bool IsLastCounterScore { get; set; }
        public bool IsEligibleForHandicapping { get; set; }
        public bool IsCasualScore { get; set; }
        public int TotalHoles { get; set; }
        public bool IsPlayedAtWHSRatedCourse { get; set; }
        public bool? AllHolesAttempted { get; set; }
        public bool HideAdjustedGrossScores { get; set; }
        public bool EnteredHoleByHole { get; set; }
    }
}
