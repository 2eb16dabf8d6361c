using System;

namespace SolsaVia.Core.Entities.Interop {
    /// <summary>
    /// A marker (tee) of another union's course. Gender is "M", "W" or "B" (both).
    /// </summary>
    public class InteropMarker {
        public Guid UID { get; set; }
        public Guid WHSUID { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }
        public decimal CourseRating { get; set; }
        public int? SlopeRating { get; set; }
        public int? Holes { get; set; }
        public LengthUnit LengthUnit { get; set; }
    }
}
