/*
 * Response wrapping the list of interop markers for scorecards.
 */
using System.Collections.Generic;
using SolsaVia.Core.Entities.Interop;

namespace SolsaVia.Core.Entities.Scorecards {
    public class GetInteropMarkerResponse {
        public IList<InteropMarker> Markers { get; set; }
    }
}
