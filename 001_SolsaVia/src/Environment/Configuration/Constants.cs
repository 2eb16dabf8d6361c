namespace SolsaVia.Environment.Configuration
{
    public static class AppUIThemes
    {
        public const string iGolf = "iGolf";
    }

    public static class SolsaViaConstants
    {
        /// <summary>
        /// Local broadcasts that move the main screen to a tab.
        /// </summary>
        public static class BroadcastActions
        {
            public const string NavigateToDashboard = "solsavia.navigateToDashboard";
            public const string NavigateToClubs = "solsavia.navigateToClubs";
        }
    }
}
