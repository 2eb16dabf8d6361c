namespace SolsaVia.Utils
{
    /// <summary>
    /// A player's progress in the round so far, as the score entry screen shows it.
    /// </summary>
    public class PlayerScoreSummaryRec
    {
        /// <summary>
        /// 0 until a hole has a score.
        /// </summary>
        public int LastEnteredScoreAtHoleNo { get; set; }
        public int NumberOfHolesScored { get; set; }
        public string TotalOverParText { get; set; }
        public string TotalStablefordPointsText { get; set; }
    }
}
