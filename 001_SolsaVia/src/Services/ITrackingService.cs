using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities.Tracking;

namespace SolsaVia.Services
{
    /// <summary>
    /// User tracking to determine speed of play for golfers
    /// </summary>
    public interface ITrackingService
    {
        /// <summary>
        /// Save the tracking data for a specific selected timeslot on the player's scorecard
        /// </summary>
        Task<TrackSpeedOfPlayResponse> TrackSpeedOfPlay(TrackSpeedOfPlayRequest request, CancellationToken cancellationToken);
    }
}
