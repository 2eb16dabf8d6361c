using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class GetScoresResponse
    {
        public IList<Score> Scores { get; set; }
        /// <summary>
        /// Read separately from Scores, not taken from the list's length.
        /// </summary>
        public int TotalCount { get; set; }
        public IList<int> HolesFilter { get; set; }
        /// <summary>
        /// True while pages after the one read (pages count from 1) hold more scores.
        /// </summary>
        public bool CanLoadMoreScores { get; set; }
    }
}
