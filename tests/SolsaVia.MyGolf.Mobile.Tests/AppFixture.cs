using System.Text.Json.Nodes;
using System.Xml.Linq;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>Starts the server stand-in once for the tests that call it.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = SolsaVia.Server.ServerHost.Start();

        public void Dispose() => _server.DisposeAsync().AsTask().Wait();
    }

    /// <summary>Tests in this collection share the server stand-in on https://localhost:5001.</summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// The app on the phone stand-in, from its start, against the server stand-in. Use it in a
    /// [Collection("server")] class. Seed members: alice, bryn, carys, dylan, eleri, fionn.
    /// </summary>
    public static class AppFixture
    {
        public const string Password = "golf1234";

        /// <summary>Installs and starts the app; a new data folder unless one is given (a restart), the built manifest unless one is given.</summary>
        public static Phone Start(string dataDir = null, string manifestPath = null)
        {
            var phone = new Phone(dataDir ?? Directory.CreateTempSubdirectory("mygolf-").FullName, manifestPath);
            phone.Boot();
            return phone;
        }

        /// <summary>Starts the app and signs in on the login screen; the main screen is then open.</summary>
        public static Phone SignIn(string userName = "alice", string password = Password, string dataDir = null, string manifestPath = null)
        {
            var phone = Start(dataDir, manifestPath);
            phone.Execute($"type userNameField {userName}");
            phone.Execute($"type passwordField {password}");
            var screen = phone.Execute("tap loginButton");
            Assert.True(phone.Activity is MainActivity, screen);
            return phone;
        }

        /// <summary>A new member on the server (user name "member{id}", the seed password, no club), friends with the members given; for tests that change state.</summary>
        public static int NewMember(string firstName, string lastName, params int[] friends)
        {
            var id = Store.NextId(Store.All("Members"), "PassportId");
            Store.Add("Members", new JsonObject
            {
                ["PassportId"] = id, ["UserName"] = UserName(id), ["Password"] = Password, ["FirstName"] = firstName, ["LastName"] = lastName,
                ["Gender"] = "Male", ["HandicapIndex"] = 18.2, ["Clubs"] = new JsonArray(),
            });
            foreach (var friend in friends)
                Store.A("Friendships").Add(new JsonArray(id, friend));
            return id;
        }

        public static string UserName(int passportId) => $"member{passportId}";

        /// <summary>A copy of the app's manifest that names another country (another union's app).</summary>
        public static string ManifestFor(string country)
        {
            var manifest = XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            manifest.Descendants("meta-data").Single(m => ((string)m.Attribute(android + "name")).EndsWith(".country")).SetAttributeValue(android + "value", country);
            var path = Path.Combine(Directory.CreateTempSubdirectory("mygolf-").FullName, "AndroidManifest.xml");
            manifest.Save(path);
            return path;
        }
    }
}
