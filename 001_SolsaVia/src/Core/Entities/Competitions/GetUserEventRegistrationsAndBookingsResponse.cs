using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// The user's upcoming event registrations and tee bookings, with suggestions.
    /// </summary>
    public class GetUserEventRegistrationsAndBookingsResponse {
        public IList<EventRegistrationRec> EventRegistrations { get; set; }
        public IList<Booking> Bookings { get; set; }
        public IList<AutoBooking> AutoBookings { get; set; }
        public IList<BookingSuggestion> BookingSuggestions { get; set; }
        public IList<AutoBookingSuggestion> AutoBookingSuggestions { get; set; }
    }
}
