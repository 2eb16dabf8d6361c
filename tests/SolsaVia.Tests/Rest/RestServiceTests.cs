using System.Reflection;
using SolsaVia.Services;
using SolsaVia.Services.Rest;
using Xunit;

namespace SolsaVia.Tests.Rest;

[Collection("server")]
public class RestServiceTests
{
    [Fact]
    public async Task ARefusedTokenRaisesUnauthorizedAccess()
    {
        // Signed out, the call goes out under the app token, which the user's profile does not accept.
        var e = await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => new Session().Users.GetUserProfileAsync(CancellationToken.None));
        Assert.Equal("Authorization has been denied for this request.", e.Message);
        Assert.Contains("401", e.InnerException.Message);
    }

    [Fact]
    public async Task AnErrorBodyRaisesServiceExceptionWithItsMessageAndType()
    {
        var bryn = await Session.SignInAsync("bryn");
        var e = await Assert.ThrowsAsync<ApiServiceException>(() => bryn.MyGolf.CreateCommentAsync("  ", 2, CancellationToken.None));
        Assert.Equal("A comment cannot be empty.", e.Message);
        Assert.Contains("400", e.InnerException.Message);
    }

    [Fact]
    public async Task AnUnreachableHostRaisesServiceUnreachable()
    {
        var e = await Assert.ThrowsAsync<ServiceUnreachableException>(() => new Session("localhost:5999").Users.GetUserProfileAsync(CancellationToken.None));
        Assert.Contains("localhost", e.Message);
        Assert.IsAssignableFrom<HttpRequestException>(e.InnerException);
    }

    [Fact]
    public async Task TheHeaderCarriesARenewedTokenThenTheUsersTokenElseTheAppToken()
    {
        var session = new Session();
        // No user: the app token, which the club list accepts.
        Assert.NotEmpty(await session.TeeBooking.GetAllClubsAsync(CancellationToken.None));

        await session.LoginAsync("carys", "golf1234", CancellationToken.None);
        var users = session.Users;
        Assert.Equal("Carys Evans", (await users.GetUserProfileAsync(CancellationToken.None)).Name);
        Assert.Equal(0, session.Renewals);

        // An expired token is renewed before the call, and the new one is sent.
        session.Expire();
        Assert.Equal("Carys Evans", (await users.GetUserProfileAsync(CancellationToken.None)).Name);
        Assert.Equal(1, session.Renewals);

        // A guest is not renewed: the app token goes out, and the user's profile is refused.
        session.Expire();
        session.GuestMode = true;
        await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => users.GetUserProfileAsync(CancellationToken.None));
        Assert.Equal(1, session.Renewals);
    }

    [Fact]
    public async Task CallsInParallelPutTheTokenInTheHeaderOnce()
    {
        // A service's calls share its client; after sign-in, two that find the app token there both set the user's.
        var session = await Session.SignInAsync("carys");
        var ensure = typeof(RestService).GetMethod("EnsureAuthorizationHeader", BindingFlags.NonPublic | BindingFlags.Instance);
        var client = typeof(RestService).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Instance);
        for (var i = 0; i < 5000; i++)
        {
            var users = session.Users;
            var headers = ((HttpClient)client.GetValue(users)).DefaultRequestHeaders;
            headers.Authorization = new("Bearer", "the-app-token-of-an-earlier-call");
            var call = ensure.CreateDelegate<Func<Task>>(users);
            var go = new ManualResetEventSlim();
            var calls = Enumerable.Range(0, 2).Select(_ => Task.Run(() => { go.Wait(); return call(); })).ToArray();
            go.Set();
            await Task.WhenAll(calls);
            Assert.Single(headers.GetValues("Authorization"));
        }
    }
}
