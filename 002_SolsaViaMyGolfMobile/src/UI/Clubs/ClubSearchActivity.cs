using Android.App;
using Android.Views;
using SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    /// <summary>
    /// The club search of the clubs tab, started by the screens that filter by a club; they use
    /// only a club result and ignore a place, a region or a search mode.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ClubSearchActivity : SearchActivity
    {
    }
}
