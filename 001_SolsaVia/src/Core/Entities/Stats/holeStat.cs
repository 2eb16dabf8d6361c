/*
 * Per-hole statistics for a scorecard: fairway and green outcomes, the clubs used, putts,
 * penalties, bunker shots and notes.
 */
using System;

namespace SolsaVia.Core.Entities.Stats {
    public class HoleStat {
        public int? BunkerShots { get; set; }
        /// <summary>
        /// Equipment ids for the fairway and green shots, kept alongside the club name strings.
        /// </summary>
        public Guid? FairwayGolferEquipmentUID { get; set; }
        public Guid? GreenGolferEquipmentUID { get; set; }
        public string FairwayClub { get; set; }
        /// <summary>
        /// The outcome flags are nullable, so null stays distinct from false.
        /// </summary>
        public bool? FairwayHit { get; set; }
        public string FairwayLie { get; set; }
        public string GreenClub { get; set; }
        public bool? GreenHit { get; set; }
        public string GreenX { get; set; }
        public string GreenY { get; set; }
        /// <summary>
        /// HoleIndex and ScorecardId are non-nullable and place the record on one hole of one
        /// scorecard.
        /// </summary>
        public int HoleIndex { get; set; }
        public string Notes { get; set; }
        public int? Penalties { get; set; }
        public int? Putts { get; set; }
        public int ScorecardId { get; set; }
        public bool? GreenInRegulation { get; set; }
    }
}
