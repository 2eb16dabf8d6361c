/*
 * Carries one account transaction for Newtonsoft.Json serialization: nullable date, amount and
 * balance values, matching string fields, and a list of line details.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class AccountTransaction
    {
        public int Id { get; set; }
        public string Club { get; set; }
        [JsonProperty("TranDate")]
        public DateTime? Date { get; set; }
        public string Description { get; set; }
        public decimal? Amount { get; set; }
        public string AmountText { get; set; }
        public decimal? Balance { get; set; }
        public string BalanceText { get; set; }
        /// <summary>
        /// Serialized under the JSON name BalanceAsAtUtc instead of the property name.
        /// </summary>
        [JsonProperty("BalanceAsAtUtc")]
        public DateTime? BalanceAsAt { get; set; }
        public IList<AccountTransactionLineDetail> LoyaltyPoints { get; set; }
    }
}
