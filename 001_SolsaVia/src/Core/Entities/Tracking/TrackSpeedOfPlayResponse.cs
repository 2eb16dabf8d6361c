/*
 * Empty response for speed-of-play tracking; it declares no properties.
 */
namespace SolsaVia.Core.Entities.Tracking {
    public class TrackSpeedOfPlayResponse {
    }
}
