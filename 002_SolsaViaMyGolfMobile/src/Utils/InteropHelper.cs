using SolsaVia.Core.Entities.Interop;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// The country that course, marker and player searches run against. It is the union's own
    /// country until a screen picks another one, and screens set it back when they are done.
    /// </summary>
    public static class InteropHelper
    {
        private static InteropCountry _selectedCountry;

        public static InteropCountry GetSelectedCountry() => _selectedCountry ??= UnionCountry;

        public static void SetSelectedCountry(InteropCountry country) => _selectedCountry = country;

        public static void ResetBackToCurrentUnionCountry() => _selectedCountry = UnionCountry;

        private static InteropCountry UnionCountry => new InteropCountry
        {
            Code = BaseApp.Profile.CountryCode,
            Name = BaseApp.Profile.Country.ToString()
        };
    }
}
