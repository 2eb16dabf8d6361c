/*
 * Request that reports location updates for speed-of-play tracking, with an optional scorecard,
 * marker and current hole index.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Tracking {
    public class TrackSpeedOfPlayRequest {
        public int? ScorecardId { get; set; }
        public int? MarkerId { get; set; }
        public int? AtHoleIndex { get; set; }
        public IEnumerable<ILocationUpdate> Locations { get; set; }
    }
}
