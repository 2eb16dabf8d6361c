/*
 * Holds one fee line for one player, numbered by PlayerNo and LineNo, with an optional Charge
 * record that says how the line is charged.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class BookingFeeEntry
    {
        /// <summary>
        /// Being const, this value is compiled into every assembly that reads it, so changing it
        /// means rebuilding those assemblies too.
        /// </summary>
        public const string CurrentUserPayeeKey = "ME";
        
        public float Amount { get; set; }
        public string Description { get; set; }
        [JsonProperty("ClubFeeDetailId_GreenFee")]
        public int? FeeId { get; set; }
        [JsonProperty("PlayerNo")]
        public int Index { get; set; }
        [JsonProperty("LineNo")]
        public int LineNumber { get; set; }
        public float Quantity { get; set; }
        
        public ChargeRec Charge { get; set; }
        
        /// <summary>
        /// Has no JsonProperty attributes, so its property names serve as the JSON names.
        /// </summary>
        public class ChargeRec
        {
            public string PayeeKey { get; set; }
            public int? PendingRegistrationId { get; set; }
            
            public bool Paid { get; set; }

            public TypeEnum Type { get; set; }
            public int? NonAffiliateId { get; set; }
            public int? MemberId { get; set; }
            
            /// <summary>
            /// Int-backed enum; None = 0 is also the value Type keeps when the JSON leaves it out.
            /// </summary>
            public enum TypeEnum
            {
                None = 0,
                Affiliate = 1,
                NonAffiliate = 2
            }
        }
    }
}
