/*
 * Lists what each union profile supplies for one environment: service host, client id and key,
 * regional codes, time zone, culture, wording and links. In every shown profile the link
 * properties go through ResolveLinkUrl, so a caller may get null or an empty string.
 */
using System.Globalization;

namespace SolsaVia.Environment.Configuration
{
    /// <summary>
    /// A union's settings for one environment: its service host and keys, links, terms and
    /// features.
    /// </summary>
    public interface IConfigurationProfile
    {
        /// <summary>
        /// Typed as the base Features, which has no members; switches are read by casting to the
        /// subclass a profile stores, which is MyGolfAppFeatures in each shown profile.
        /// </summary>
        Features Features { get; }
        string AppName { get; }
        string ApiHost { get; }
        string ApiClientId { get; }
        string ApiKey { get; }
        Country Country { get; }
        string CountryCode { get; }
        string DefaultAppStoreCountryCode { get; }
        string AppDefaultTimeZone { get; }
        string TermCasualGolfer { get; }
        string SignupCasualGolferLink { get; }
        string MyStatsLink { get; }
        string AboutLink { get; }
        string ForgotPasswordLink { get; }
        string SignupLink { get; }
        string SignupFlexiLink { get; }
        string PublicSiteUrl { get; }
        string TermFlexiMembership { get; }
        string TermUnionName { get; }
        Location Location { get; }
        string CurrencySymbol { get; }
        CultureInfo CultureInfo { get; }
        string ResolveLinkUrl(UrlName urlName);
    }
}
