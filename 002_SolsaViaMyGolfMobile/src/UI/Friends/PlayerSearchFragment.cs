using SolsaVia.MyGolf.Mobile.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    /// <summary>
    /// The player search's extra keys under the name the drawer uses; the screen itself is
    /// PlayerSearchActivity.
    /// </summary>
    public static class PlayerSearchFragment
    {
        public const string DisableCountryFilterKey = IntentConstants.EnableCountryFilter;
    }
}
