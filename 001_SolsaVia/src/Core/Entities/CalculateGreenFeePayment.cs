/*
 * Holds the result of a green-fee calculation: the total fee, earlier payments and the per-player
 * lines. CalculateGreenFeePaymentEntry uses the same JSON names as BookingFeeEntry but has no
 * Charge record or payee key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class CalculateGreenFeePayment
    {
        public IList<CalculateGreenFeePaymentEntry> Entries { get; set; }
        [JsonProperty("BookingFee")]
        public float? Fee { get; set; }
        [JsonProperty("PreviousPayments")]
        public float? PaidFee { get; set; }
    }

    public class CalculateGreenFeePaymentEntry
    {
        public float Amount { get; set; }
        public string Description { get; set; }
        [JsonProperty("ClubFeeDetailId_GreenFee")]
        public int? FeeId { get; set; }
        [JsonProperty("PlayerNo")]
        public int Index { get; set; }
        [JsonProperty("LineNo")]
        public int LineNumber { get; set; }
        public float Quantity { get; set; }
    }
}
