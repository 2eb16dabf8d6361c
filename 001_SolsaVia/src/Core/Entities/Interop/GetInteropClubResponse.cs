namespace SolsaVia.Core.Entities.Interop {
    /// <summary>
    /// The local ids given to another union's course and marker.
    /// </summary>
    public class GetInteropClubResponse {
        public int? CourseID { get; set; }
        public int? MarkerID { get; set; }
    }
}
