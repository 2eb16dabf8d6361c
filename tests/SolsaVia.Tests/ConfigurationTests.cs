/*
 * Checks the configuration profiles. Each manifest country name parsed with ToEnum gives its
 * union's profile, with a three-letter code, the Development location, the local API host and the
 * app feature set. Unknown countries and wrongly cased names throw. Link URLs depend on the
 * location, and a link name with no registration resolves to null.
 */
using SolsaVia.Environment.Configuration;
using SolsaVia.Environment.Configuration.Profiles;
using Xunit;

namespace SolsaVia.Tests;

public class ConfigurationTests
{
    [Theory]
    [InlineData("Wales", "WAL")]
    [InlineData("England", "ENG")]
    [InlineData("Ireland", "IRL")]
    [InlineData("Scotland", "SCO")]
    [InlineData("NewZealand", "NZL")]
    public void ManifestCountryGivesThatUnionsProfile(string country, string code)
    {
        // Both values are parsed from strings, the way manifest entries are.
        var profile = ConfigurationProfileFactory.GetProfileFor(country.ToEnum<Country>(), "Development".ToEnum<Location>());

        Assert.Equal(country, profile.Country.ToString());
        Assert.Equal(code, profile.CountryCode);
        Assert.Equal(Location.Development, profile.Location);
        Assert.Equal("localhost:5001", profile.ApiHost);
        Assert.IsType<MyGolfAppFeatures>(profile.Features);
    }

    [Fact]
    public void UnknownCountryOrNameIsRefused()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => ConfigurationProfileFactory.GetProfileFor(Country.Norway, Location.Production));
        // ToEnum is case-sensitive: the lower-case name throws.
        Assert.Throws<ArgumentException>(() => "wales".ToEnum<Country>());
    }

    [Fact]
    public void ResolveLinkUrlIsPerLocationAndNullWhenUnregistered()
    {
        var production = new Wales(Location.Production);
        Assert.StartsWith("https://", production.ResolveLinkUrl(UrlName.ForgotPassword));
        Assert.Equal(production.ResolveLinkUrl(UrlName.AboutUs), production.AboutLink);
        Assert.StartsWith("https://localhost:5001/", new Wales(Location.Development).ResolveLinkUrl(UrlName.ForgotPassword));
        // Stage gives an empty MyStatsLink, not null.
        Assert.Equal("", new Wales(Location.Stage).MyStatsLink);
        Assert.Null(production.ResolveLinkUrl(UrlName.FeedbackForm));
    }
}
