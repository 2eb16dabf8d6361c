/*
 * Aggregated statistics for a round: putting, fairway and green-in-regulation accuracy and counts,
 * the lie tendency, the per-hole records and club types, and a link to overall stats.
 */
using System.Collections.Generic;
using SolsaVia.Core.Entities.Stats;

namespace SolsaVia.Core.Entities.Stats {
    public class RoundStats {

        public decimal AveratePutting { get; set; }
        public int PuttsCount { get; set; }

        public decimal GreenInRegulationAccuracy { get; set; }
        public decimal FairwayAccuracy { get; set; }
        /// <summary>
        /// The hit and miss counts are decimals, like the accuracy values beside them.
        /// </summary>
        public decimal FairwayHitCount { get; set; }
        public decimal FairwayMissCount { get; set; }
        public decimal GreenInRegulationHitCount { get; set; }
        public decimal GreenInRegulationMissCount { get; set; }
        public string FairwayLieTendency { get; set; }
        public IList<ScoreHoleStat> ScoreHoleStats { get; set; }
        public IList<GolfClubType> ClubTypes { get; set; }
        public string OverallStatsURL { get; set; }
    }
}
