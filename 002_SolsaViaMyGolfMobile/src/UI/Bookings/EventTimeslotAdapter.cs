using SolsaVia.TeeBooking.Mobile.UI.Adapters;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// The tee times of a competition round: the tee time list without the day strip and filters.
    /// </summary>
    public class EventTimeslotAdapter : TimeslotAdapter
    {
        public EventTimeslotAdapter(bool isMember) : base(isMember, default, null)
        {
        }
    }
}
