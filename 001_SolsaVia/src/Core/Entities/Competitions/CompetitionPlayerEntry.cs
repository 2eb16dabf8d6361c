/*
 * Plain data for one candidate partner, holding name parts, handicap figures and a selection flag.
 */
namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A playing partner offered for a team.
    /// </summary>
    public class CompetitionPlayerEntry {
        /// <summary>
        /// One id covers both members and non-affiliates, as in PlayerEligibility and
        /// RegisteredPlayer.
        /// </summary>
        public int MemberOrNonAffiliateId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MarkerName { get; set; }
        public decimal? HandicapIndex { get; set; }
        public int? CourseHandicap { get; set; }
        public string CourseHandicapText { get; set; }
        public bool Selected { get; set; }
    }
}
