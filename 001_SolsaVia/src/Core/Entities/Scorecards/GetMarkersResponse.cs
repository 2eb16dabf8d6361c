/*
 * Deserialization target for a markers request, carrying an error text, the markers and the club's
 * courses. A marker points at its course through CourseId, which matches a CourseRec's CourseId.
 * Both nested records are plain data with settable properties.
 */
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// The markers (tees) a scorecard can be played from, with the club's courses.
    /// </summary>
    public class GetMarkersResponse {
        public string ErrorMessage { get; set; }
        public IList<MarkerRec> Markers { get; set; }
        public IList<CourseRec> Courses { get; set; }

        public class MarkerRec {
            /// <summary>
            /// Every id here is nullable, so a marker may arrive with only some of MarkerId,
            /// MarkerUID and MarkerWHSUID set, and each must be checked before use.
            /// </summary>
            public int? MarkerId { get; set; }
            public Guid? MarkerUID { get; set; }
            public Guid? MarkerWHSUID { get; set; }
            public int? ClubId { get; set; }
            public int? CourseId { get; set; }
            public string CourseName { get; set; }
            public string Name { get; set; }
            public string Gender { get; set; }
            public decimal? CourseRating { get; set; }
            public int? SlopeRating { get; set; }
            public int? TotalPar { get; set; }
            public int? PlayerCourseHandicap { get; set; }
            public int? Holes { get; set; }
            public bool IsNineHole { get; set; }
            public bool IsCourseWHSRated { get; set; }
            public string InEligibleForHandicappingReason { get; set; }
            public LengthUnit LengthUnit { get; set; }
        }

        public class CourseRec {
            public int? CourseId { get; set; }
            public string Name { get; set; }
        }
    }
}
