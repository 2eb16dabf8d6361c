using System;

namespace SolsaVia.Core.Entities.Interop {
    /// <summary>
    /// A course of another union, identified by its UIDs.
    /// </summary>
    public class InteropCourse {
        public Guid? UID { get; set; }
        public Guid WHSUID { get; set; }
        public string Name { get; set; }
        public InteropClub Club { get; set; }
        public decimal? DistKM { get; set; }
    }
}
