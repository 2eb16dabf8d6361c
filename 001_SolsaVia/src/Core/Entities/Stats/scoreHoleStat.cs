/*
 * HoleStat as stored, with its own id, UTC timestamps and a copy method.
 */
using System;

namespace SolsaVia.Core.Entities.Stats {
    public class ScoreHoleStat : HoleStat {
        public int ScoreHoleStatId { get; set; }
        public DateTime CreateDateUTC { get; set; }
        public DateTime ChangeDateUTC { get; set; }
        public DateTime? DeletedDateUTC { get; set; }
        /// <summary>
        /// Makes a shallow copy with MemberwiseClone; every field is a value type or a string, so
        /// the copy shares no mutable state.
        /// </summary>
        public ScoreHoleStat Clone() {
            return (ScoreHoleStat) MemberwiseClone();
        }
    }
}
