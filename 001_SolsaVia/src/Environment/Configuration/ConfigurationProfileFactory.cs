/*
 * Maps a union and an environment to a new profile object, with one constructor per union, each
 * given the Location. Each call builds a fresh instance, so nothing is cached here.
 */
using System;
using SolsaVia.Environment.Configuration.Profiles;

namespace SolsaVia.Environment.Configuration
{
    public static class ConfigurationProfileFactory
    {
        /// <summary>
        /// A new profile of the union for that environment; a union with no profile throws.
        /// </summary>
        public static IConfigurationProfile GetProfileFor(Country country, Location location)
        {
            switch (country)
            {
                case Country.Wales:
                    return new Wales(location);
                case Country.England:
                    return new England(location);
                case Country.Ireland:
                    return new Ireland(location);
                case Country.Scotland:
                    return new Scotland(location);
                case Country.NewZealand:
                    return new NewZealand(location);
                default:
                    // Country.Norway is declared in the Country enum but has no case here, so it
                    // reaches this throw, as does any integer cast to Country outside the enum.
                    throw new ArgumentOutOfRangeException(nameof(country), country, "No configuration profile for this country.");
            }
        }
    }
}
