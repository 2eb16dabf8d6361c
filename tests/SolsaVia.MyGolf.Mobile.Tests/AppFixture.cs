using Device;
using SolsaVia.MyGolf.Mobile.UI;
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

        /// <summary>Installs and starts the app; a new data folder unless one is given (a restart).</summary>
        public static Phone Start(string dataDir = null)
        {
            var phone = new Phone(dataDir ?? Directory.CreateTempSubdirectory("mygolf-").FullName);
            phone.Boot();
            return phone;
        }

        /// <summary>Starts the app and signs in on the login screen; the main screen is then open.</summary>
        public static Phone SignIn(string userName = "alice", string password = Password, string dataDir = null)
        {
            var phone = Start(dataDir);
            phone.Execute($"type userNameField {userName}");
            phone.Execute($"type passwordField {password}");
            phone.Execute("tap loginButton");
            Assert.IsType<MainActivity>(phone.Activity);
            return phone;
        }
    }
}
