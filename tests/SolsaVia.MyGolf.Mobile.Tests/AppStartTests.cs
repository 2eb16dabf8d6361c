/*
 * Boots the app from a fresh data folder and checks what startup chose from the manifest: the
 * country and location in BaseApp.Profile, the configurator BaseApp.GetInstance returns and the
 * one the Autofac container resolves. The first test uses the built manifest. It also checks that
 * the Wales configurator's raw resource ids match the built resources and that every typed service
 * in the container resolves. The second test boots from a copy of the manifest that names
 * Scotland. The assembly attribute runs the tests of the whole assembly one at a time, so no other
 * boot runs while these read the static profile.
 */
using Autofac;
using Device;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile;
using SolsaVia.MyGolf.Mobile.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolsaVia.MyGolf.Mobile.Tests
{
    public class AppStartTests
    {
        /// <summary>
        /// Each call creates a new uniquely named temporary folder, so every boot starts without
        /// data left by another test.
        /// </summary>
        private static string DataDir() => Directory.CreateTempSubdirectory("mygolf-").FullName;

        /// <summary>The container App built (App keeps it internal).</summary>
        internal static IComponentContext Container(Phone phone) =>
            (IComponentContext)typeof(App).GetProperty("ComponentContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(phone.Application);

        [Fact]
        public void StartFromTheManifestPicksWalesAndResolvesEveryService()
        {
            // Only a data folder is given, so the phone boots from the built manifest, as
            // AppFixture.Start does without a manifest path.
            var phone = new Phone(DataDir());
            phone.Boot();

            Assert.IsType<App>(phone.Application);
            Assert.Equal(Country.Wales, BaseApp.Profile.Country);
            Assert.Equal(Location.Development, BaseApp.Profile.Location);
            var configurator = Assert.IsType<WalesApp>(BaseApp.GetInstance());
            // WalesApp names its resources by raw id: they must be the ids the build gave them.
            Assert.Equal("Playing Handicap", phone.Application.GetString(configurator.Strings.PlayingHandicap));
            // GetResourceEntryName maps the id back to its entry name, so an id that is valid but
            // points at another drawable fails here.
            Assert.Equal("wales_appIcon", phone.Application.Resources.GetResourceEntryName(configurator.Drawables.AppLogo));

            var container = Container(phone);
            // OfType keeps only typed services, so keyed and named ones are skipped. Autofac's
            // Resolve throws when a dependency cannot be built, so the first broken registration
            // fails the test.
            foreach (var registration in container.ComponentRegistry.Registrations)
                foreach (var service in registration.Services.OfType<Autofac.Core.TypedService>())
                    Assert.NotNull(container.Resolve(service.ServiceType));
            // The container must hand out the same configurator type that BaseApp.GetInstance
            // returned above.
            Assert.IsType<WalesApp>(container.Resolve<IDroidConfigurator>());
        }

        [Fact]
        public void AManifestNamingAnotherCountryGetsThatCountrysConfigurator()
        {
            // ManifestFor saves a copy of the built manifest, with its ".country" meta-data value
            // set to Scotland, in a new temporary folder.
            var phone = new Phone(DataDir(), AppFixture.ManifestFor("Scotland"));
            phone.Boot();

            // Only the country is checked here; the location is left to the test above.
            Assert.Equal(Country.Scotland, BaseApp.Profile.Country);
            Assert.IsType<ScotlandApp>(BaseApp.GetInstance());
            Assert.IsType<ScotlandApp>(Container(phone).Resolve<IDroidConfigurator>());
        }
    }
}
