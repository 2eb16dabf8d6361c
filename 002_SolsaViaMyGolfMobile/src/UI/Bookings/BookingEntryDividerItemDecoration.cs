using Android.Content;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// The list divider under every row but the last, with no top dividers.
    /// </summary>
    public class BookingEntryDividerItemDecoration : ScoreDividerItemDecoration
    {
        public BookingEntryDividerItemDecoration(Context context) : base(context, position => false)
        {
        }
    }
}
