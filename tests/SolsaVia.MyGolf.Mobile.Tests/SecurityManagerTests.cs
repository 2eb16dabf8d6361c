using Autofac;
using Device;
using SolsaVia.Security;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    [Collection("server")]
    public class SecurityManagerTests
    {
        private readonly string _dataDir = Directory.CreateTempSubdirectory("mygolf-").FullName;

        private ISecurityManager Boot()
        {
            var phone = new Phone(_dataDir);
            phone.Boot();
            return AppStartTests.Container(phone).Resolve<ISecurityManager>();
        }

        [Fact]
        public async Task SignInLoadsTheUserAndARestartRestoresTheSession()
        {
            var securityManager = Boot();
            var authenticated = false;
            securityManager.Authenticated += (s, e) => authenticated = true;

            Assert.Equal(LoginResult.Success, await securityManager.LoginAsync("alice", "golf1234", CancellationToken.None));
            Assert.True(authenticated);
            Assert.Equal("1001", securityManager.User.UserId);
            Assert.NotNull(securityManager.User.Profile);

            var restarted = Boot();
            Assert.True(restarted.User.Identity.IsAuthenticated);
            Assert.Equal("alice", restarted.User.Identity.Name);
            Assert.Equal(securityManager.User.Profile.Name, restarted.User.Profile.Name);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var securityManager = Boot();

            Assert.Equal(LoginResult.InvalidCredentials, await securityManager.LoginAsync("alice", "wrong", CancellationToken.None));
            Assert.False(securityManager.User.Identity.IsAuthenticated);
        }

        [Fact]
        public async Task SignOutEndsTheSessionButKeepsTheName()
        {
            var securityManager = Boot();
            await securityManager.LoginAsync("alice", "golf1234", CancellationToken.None);
            var unauthenticated = false;
            securityManager.Unauthenticated += (s, e) => unauthenticated = true;

            await securityManager.LogoutAsync();

            Assert.True(unauthenticated);
            var restarted = Boot();
            Assert.False(restarted.User.Identity.IsAuthenticated);
            Assert.Equal("alice", restarted.User.Identity.Name);
            Assert.Null(restarted.User.Profile);
        }
    }
}
