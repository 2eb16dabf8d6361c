/*
 * Returns the slots found by a search, with day-level flags: whether today can be booked, whether
 * an auto-booking may be created, when the next day opens, and a message for when there are no
 * slots.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class FindTimeSlotsResponse
    {
        public IList<Timeslot> Slots { get; set; }

        public bool AllowBookingsForToday { get; set; }
        public bool CanCreateAutoBooking { get; set; }
        public DateTime? NextDayOpensAt { get; set; }
        public bool OpensToday { get; set; }
        public string NoAvailableTimeSlotsMessage { get; set; }
    }
}
