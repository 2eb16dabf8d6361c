/*
 * Playing handicap for one marker on a course: ratings, total par, gender, nine-hole and back-nine
 * details, an optional playing handicap, and flags for handicapping eligibility and course rating.
 */
namespace SolsaVia.Core.Entities {
    public class MarkerPlayingHandicap {
        public int NZCRDataId { get; set; }
        public int MarkerId { get; set; }
        public string Name { get; set; }
        public string MarkerFriendlyName { get; set; }
        public string Gender { get; set; }
        public string NineHole { get; set; }
        public bool IsBackNine { get; set; }
        public float CourseRating { get; set; }
        public float SlopeRating { get; set; }
        public int TotalPar { get; set; }
        /// <summary>
        /// Nullable, unlike the other numbers, so a missing playing handicap stays null instead of
        /// becoming 0.
        /// </summary>
        public int? PlayingHandicap { get; set; }
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public bool IsEligibleForHandicapping { get; set; }
        public bool IsCourseWHSRated { get; set; }
    }
}
