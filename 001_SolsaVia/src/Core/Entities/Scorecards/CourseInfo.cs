/*
 * Course layout for one course and marker: the ids and names of both, the holes in the order
 * given, and the local rules.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Scorecards {
    public class CourseInfo {
        /// <summary>
        /// One hole's details; PlayTimeMinutes is nullable, so it stays null when the payload gives
        /// no value.
        /// </summary>
        public class HoleRec {
            public int HoleNo { get; set; }
            public string Name { get; set; }
            public int Par { get; set; }
            public int DistanceToPinMeters { get; set; }
            public int? PlayTimeMinutes { get; set; }
            public string ImageUrl { get; set; }
        }
        
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public int MarkerId { get; set; }
        public string MarkerName { get; set; }
        public IEnumerable<HoleRec> Holes { get; set; }
        public LocalRules LocalRules { get; set; }
    }
}
