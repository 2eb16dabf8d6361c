/*
 * Sums up the fee for a ticket. It holds the fee, the earlier payments read from PreviousPayments,
 * the per-player fee lines and the payees that may be charged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class BookingFee
    {
        public IList<BookingFeeEntry> Entries { get; set; }
        [JsonProperty("BookingFee")]
        public float? Fee { get; set; }
        [JsonProperty("PreviousPayments")]
        public float? PaidFee { get; set; }
        public int? TicketId { get; set; }
        public bool AllowMultiplePayees { get; set; }
        public IList<Payee> EligiblePayees { get; set; }
    }
}
