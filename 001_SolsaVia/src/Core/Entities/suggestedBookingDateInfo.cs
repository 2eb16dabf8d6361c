/*
 * Suggested booking date; IsAutoBooking is true only when Type equals AutoBooking exactly, so
 * autobooking or a null Type gives false.
 */
using System;

namespace SolsaVia.Core.Entities {
    public class SuggestedBookingDateInfo {
        public DateTime Date { get; set; }
        public bool IsAutoBooking => Type == "AutoBooking";
        
        public string Type { get; set; }
    }
}
