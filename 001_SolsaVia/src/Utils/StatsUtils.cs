namespace SolsaVia.Utils
{
    public static class StatsUtils
    {
        /// <summary>
        /// At least one stroke of a hole is played before the green, so putts must stay below
        /// the hole score; a hole without a score raises no warning.
        /// </summary>
        public static bool ShowPuttsWarning(int holeScore, int putts) => holeScore > 0 && putts >= holeScore;
    }
}
