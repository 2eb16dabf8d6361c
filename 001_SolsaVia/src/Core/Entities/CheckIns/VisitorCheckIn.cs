/*
 * Plain data object for a visitor check-in, with only settable properties and no validation.
 */
namespace SolsaVia.Core.Entities.CheckIns {
    /// <summary>
    /// A visitor's check-in at a club.
    /// </summary>
    public class VisitorCheckIn {
        public int ClubId { get; set; }
        /// <summary>
        /// Nullable, so a check-in may name a club without any course.
        /// </summary>
        public int? CourseId { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public string Purpose { get; set; }
        public string Address { get; set; }
    }
}
