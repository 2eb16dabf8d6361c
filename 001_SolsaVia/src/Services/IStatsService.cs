using SolsaVia.Core.Entities.Stats;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  /// <summary>
  /// Per-hole and per-round statistics for a scorecard.
  /// </summary>
  public interface IStatsService
  {
    /// <summary>
    /// Reads the statistics of one hole by its index on the card.
    /// </summary>
    Task<GetScoreHoleStatResponse> GetScoreHoleStat(int scorecardId, int holeIndex, CancellationToken cancellationToken);

    Task<RoundStats> GetRoundStats(int scorecardId, CancellationToken cancellationToken);

    /// <summary>
    /// Updates stats for a score's hole.
    /// </summary>
    Task<ScoreHoleStat> SaveHoleStat(int scorecardId, HoleStat holeStat, int? scoreHoleStatId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the equipment golf bags of the club in which the player currently plays. 
    /// </summary>
    Task<EquipmentGolfBagResponse> GetEquipmentGolfBags(CancellationToken cancellationToken);
  }
}
