/*
 * A flat summary of one submitted card: date, course and marker as plain strings, the adjusted
 * gross when known, the attester's name and two status flags.
 */
using System;

namespace SolsaVia.Core.Entities.Scorecards {
    public class SubmittedScorecard {
        public int Id { get; set; }
        public DateTime DatePlayed { get; set; }
        public string CourseName { get; set; }
        public string Marker { get; set; }
        public bool NineHole { get; set; }
        public int? AdjustedGross { get; set; }
        public string AttesterName { get; set; }
        public bool PlayerCanEdit { get; set; }
        public bool ScoreIntentFulfilled { get; set; }
    }
}
