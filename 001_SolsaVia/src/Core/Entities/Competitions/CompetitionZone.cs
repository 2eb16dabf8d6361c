using System;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A block of start times a player can enter a competition round in.
    /// </summary>
    public class CompetitionZone {
        public int CompetitionZoneId { get; set; }
        public int ZoneNo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
