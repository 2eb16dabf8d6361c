/*
 * Payer on a fee payment: player number, key, ids, member number, name and email, plus a shallow
 * copy method.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class Payee {
        public int PlayerNo { get; set; }
        public string PayeeKey { get; set; }

        [JsonProperty(PropertyName = "PassportId")]
        public int PlayerId { get; set; }

        [JsonProperty(PropertyName = "CentralMemberCode")]
        public string MemberNumber { get; set; }

        public int? MemberId { get; set; }
        public int? NonAffiliateId { get; set; }

        [JsonProperty(PropertyName = "PlayerName")]
        public string Name { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field; all of them are ints, nullable ints or strings, so
        /// changes to the copy leave the original untouched.
        /// </summary>
        public Payee Clone() {
            return (Payee) MemberwiseClone();
        }
    }
}
