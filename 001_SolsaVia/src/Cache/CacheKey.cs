namespace SolsaVia.Cache
{
    /// <summary>
    /// Prefixes of the DataCache keys; callers add the user id and a hash of the request.
    /// </summary>
    public static class CacheKey
    {
        public const string AdvertisingLegacy = "AdvertisingLegacy";
        public const string DashboardProfile = "DashboardProfile";
        public const string DashboardScoresListing = "DashboardScoresListing";
        public const string DashboardTopScores = "DashboardTopScores";
    }
}
