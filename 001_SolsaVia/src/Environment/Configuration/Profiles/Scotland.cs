/*
 * Supplies this region's app settings: fixed names, codes, currency and culture, plus values that
 * depend on the Location given to the constructor. The API key is chosen by comparing Location
 * with Stage. The API host is delegated to ApiHosts with Country and Location. Each link property
 * looks up its URL in a static table keyed by the pair of UrlName and Location. Location is
 * assigned only in the constructor, so one instance always answers for one environment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SolsaVia.Environment.Configuration.Profiles
{
    /// <summary>
    /// Region profile for Scotland. Every environment-dependent value comes from the Location given
    /// to the constructor.
    /// </summary>
    public class Scotland : IConfigurationProfile
    {
        /// <summary>
        /// Built once per profile instance. Tee booking is off and score entry is on.
        /// </summary>
        public Features Features { get; } = new MyGolfAppFeatures
        {
            Dashboard = true,
            Friends = true,
            Messages = true,
            TeeBooking = false,
            EnableScoreEntry = true,
            MemberSearchRules = new PublicMemberSearchRules
            {
                SearchWithinHomeClubRestriction = SearchRestriction.ByMemberNameOnly,
                SearchOutsideHomeClubRestriction = SearchRestriction.ByMemberNameOnly
            }
        };
        /// <summary>
        /// Location is the only per-instance input, and the dependent properties read it on every
        /// access instead of caching a result.
        /// </summary>
        public Scotland(Location location)
        {
            Location = location;
        }

        public string AppName => "Sample Union";
        /// <summary>
        /// Recomputed on each read, so it follows whatever ApiHosts returns for this Country and
        /// Location pair.
        /// </summary>
        public string ApiHost => ApiHosts.GetApiHost(Country, Location);
        public string ApiClientId => "YOUR_API_CLIENT_ID";
        /// <summary>
        /// Any Location other than Stage, Development included, gets the second key.
        /// </summary>
        public string ApiKey =>
            Location == Location.Stage
                ? "YOUR_STAGE_API_KEY_PLACEHOLDER_VALUE"
                : "YOUR_PRODUCTION_API_KEY_PLACEHOLDER";

        public Country Country => Country.Scotland;
        public string CountryCode => "SCO";
        public string DefaultAppStoreCountryCode => "gb";
        public string AppDefaultTimeZone => "Europe/London";
        public string TermCasualGolfer => "Casual Golfer";
        /// <summary>
        /// SignUpCasualGolferLink has no entry in _appUrls for any Location, so this returns null;
        /// SignupFlexiLink below resolves the same way.
        /// </summary>
        public string SignupCasualGolferLink => ResolveLinkUrl(UrlName.SignUpCasualGolferLink);
        public string MyStatsLink => ResolveLinkUrl(UrlName.MyStats);
        public string AboutLink => ResolveLinkUrl(UrlName.AboutUs);
        public string ForgotPasswordLink => ResolveLinkUrl(UrlName.ForgotPassword);
        public string SignupLink => ResolveLinkUrl(UrlName.SignUpLink);
        public string SignupFlexiLink => ResolveLinkUrl(UrlName.SignUpFlexiLink);
        public string PublicSiteUrl => ResolveLinkUrl(UrlName.PublicSiteUrl);
        public string TermFlexiMembership => "";
        public string TermUnionName => "Sample Union";
        public Location Location { get; private set; }
        public string CurrencySymbol => "£";
        /// <summary>
        /// CreateSpecificCulture builds a new CultureInfo on every read of this property.
        /// </summary>
        public CultureInfo CultureInfo => CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// Returns null when no URL is registered for this name and Location.
        /// </summary>
        public string ResolveLinkUrl(UrlName urlName)
        {
            // The bool result is ignored: an absent key leaves url null, while a registered key
            // returns its stored string, even an empty one.
            _appUrls.TryGetValue((urlName, Location), out var url);
            return url;
        }

        /// <summary>
        /// Keys are value tuples, so a lookup matches only when both UrlName and Location are
        /// equal; for example (PrivacyPolicy, Development) has no entry and resolves to null. A
        /// duplicate key in this initializer would make Add throw when the type initializes.
        /// </summary>
        private static readonly Dictionary<(UrlName, Location), string> _appUrls =
            new Dictionary<(UrlName, Location), string>
            {
                {
                    (UrlName.PublicSiteUrl, Location.Production), "https://members.scotland.union.example"
                },
                {
                    (UrlName.PublicSiteUrl, Location.Stage), "https://members.scotland.union.example"
                },
                {
                    (UrlName.PublicSiteUrl, Location.Development), "https://localhost:5001"
                },
                {
                    (UrlName.AboutUs, Location.Production), "https://www.scotland.union.example/about"
                },
                {
                    (UrlName.AboutUs, Location.Stage), "https://www.scotland.union.example/about"
                },
                {
                    (UrlName.AboutUs, Location.Development), "https://localhost:5001/about"
                },
                {
                    (UrlName.ForgotPassword, Location.Production),
                    "https://members.scotland.union.example/p/app-mygolf/forgot-password"
                },
                {
                    (UrlName.ForgotPassword, Location.Stage),
                    "https://members.scotland.union.example/p/app-mygolf/forgot-password"
                },
                {
                    (UrlName.ForgotPassword, Location.Development),
                    "https://localhost:5001/p/app-mygolf/forgot-password"
                },
                {
                    (UrlName.SignUpLink, Location.Production),
                    "https://members.scotland.union.example/p/app-mygolf/register"
                },
                {
                    (UrlName.SignUpLink, Location.Stage),
                    "https://members.scotland.union.example/p/app-mygolf/register"
                },
                {
                    (UrlName.SignUpLink, Location.Development),
                    "https://localhost:5001/p/app-mygolf/register"
                },
                {
                    (UrlName.PrivacyPolicy, Location.Production),
                    "https://members.scotland.union.example/p/app/mygolf/privacy-policy"
                },
                {
                    (UrlName.PrivacyPolicy, Location.Stage),
                    "https://members.scotland.union.example/p/app/mygolf/privacy-policy"
                },
                {
                    (UrlName.MyStats, Location.Production),
                    "https://members.scotland.union.example/p/app/my-stats-mobile"
                },
                {
                    (UrlName.MyStats, Location.Stage),
                    ""
                },
                {
                    (UrlName.MyStats, Location.Development),
                    ""
                },
                {
                    (UrlName.FeedbackForm, Location.Development), "https://localhost:5001/feedback"
                },
                {
                    (UrlName.MembersClubs, Location.Development), "https://localhost:5001/clubs"
                },
                {
                    (UrlName.CISClubs, Location.Development), "https://localhost:5001/clubs/signout"
                }
            };
    }
}
