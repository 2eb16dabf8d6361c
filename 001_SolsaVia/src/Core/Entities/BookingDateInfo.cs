/*
 * Pairs a date with a booking status, which Json.NET reads and writes as the enum member's name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SolsaVia.Core.Entities
{
    public class BookingDateInfo
    {
        public DateTime Date { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public BookingDateStatus Status { get; set; }
    }
}
