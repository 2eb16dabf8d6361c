/*
 * User profile with personal details, club memberships, settings and app configuration values.
 * HomeClub and IsCasualGolfer are computed from Clubs on each access, not stored. GetRequestDelay
 * turns the optional setting into a delay in milliseconds that is kept within bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities {
    public class UserProfile {
        
        /// <summary>
        /// Uses 2000 when Settings or its value is null, or when the value falls outside 1000 to
        /// 30000 inclusive; for example, 500 gives 2000, 5000 stays 5000 and 30001 gives 2000.
        /// </summary>
        public int GetRequestDelay() {
            var requestDelay = Settings?.RequestDelayMillisecond ?? 2000;
            if (requestDelay < 1000 || requestDelay > 30000)
                requestDelay = 2000;
            return requestDelay;
        }

        [JsonProperty(PropertyName = "Dob")]
        public DateTime? BirthDate { get; set; }

        public IList<ClubRec> Clubs { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        
        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public string PhoneNumber { get; set; }

        public decimal? HandicapIndex { get; set; }

        public string CentralMemberCode { get; set; }

        public SettingsRec Settings { get; set; }

        /// <summary>
        /// Returns the first club whose IsHomeClub is true, counting a null flag as false; returns
        /// null when Clubs is null or no club qualifies.
        /// </summary>
        public ClubRec HomeClub => Clubs?.FirstOrDefault(x => x.IsHomeClub.GetValueOrDefault());

        public string BenefitsLink { get; set; }
        
        public string RulesOfGolfLink { get; set; }
        
        /// <summary>
        /// True whenever HomeClub is null, which includes the case where Clubs itself is null.
        /// </summary>
        public bool IsCasualGolfer => HomeClub == null;

        public string DeleteAccountNarration { get; set; }

        public string BannerAdvertisingUnitId { get; set; }
        
        public string AdvertisingUnitId { get; set; }
        /// <summary>
        /// Set to Default when the payload omits the key; an explicit JSON null overwrites it.
        /// </summary>
        public string AppUITheme { get; set; } = "Default";

        public class SettingsRec {
            public int? RequestDelayMillisecond { get; set; }
        }

        public class ClubRec : Club {
            public CategoryRec MembershipCategory { get; set; }
            public string LogoImageUrl { get; set; }
            public string MemberCode { get; set; }
            public string MemberCodeImageBase64 { get; set; }
            public bool DisplayQRCode { get; set; }

            public class CategoryRec {
                public int CategoryId { get; set; }
                public string Name { get; set; }
            }
        }
    }
}
