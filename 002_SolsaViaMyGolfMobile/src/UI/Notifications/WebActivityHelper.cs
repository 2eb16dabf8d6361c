using SolsaVia.MyGolf.Mobile.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// The extras BrowseWebPageActivity reads: screen title, page, page loaded on leaving, and
    /// whether the web cache is cleared first.
    /// </summary>
    public static class WebActivityHelper
    {
        public const string ScreenTitleKey = IntentConstants.ScreenTitle;
        public const string UrlKey = IntentConstants.Url;
        public const string LogoutUrlKey = IntentConstants.LogoutUrl;
        public const string ClearWebCacheKey = IntentConstants.ClearWebCache;
    }
}
