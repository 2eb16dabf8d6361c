/*
 * Tests SecurityManager's token handling through a small subclass whose renewal is a replaceable
 * delegate that counts its runs. Token builds JWTs carrying a passportId claim that expire a
 * chosen span from now, so the manager can be handed valid or expired tokens. The tests check that
 * concurrent EnsureAccessTokenAsync callers share one renewal, and that RequireLogin retries after
 * renewal but signs out when renewal throws. A last test checks that ExpireCache makes a DataCache
 * fetch again.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Newtonsoft.Json.Linq;
using SolsaVia.Cache;
using SolsaVia.Core.Entities;
using SolsaVia.Security;
using Xunit;

namespace SolsaVia.Tests;

public class SecurityTests
{
    static string Token(int passportId, TimeSpan validFor)
    {
        // A negative span gives a token that has already expired; validity always starts two hours
        // before expiry.
        var expires = DateTime.UtcNow + validFor;
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("test", null,
            new[] { new Claim("passportId", passportId.ToString()) }, expires.AddHours(-2), expires));
    }

    // Stands in for the app's subclass: renews through a delegate instead of the service.
    class Manager : SecurityManager
    {
        /// <summary>
        /// Defaults to a null token, which clears the session when renewal runs.
        /// </summary>
        public Func<Task<string>> Renew = () => Task.FromResult<string>(null);
        public int Renewals;
        public readonly TaskCompletionSource LoggedOut = new();

        public Manager(DataCache cache = null) : base(cache) { }
        public void SignIn(string name, string token) => SetSession(name, token);
        public override void Initialize() { }
        public override Task<LoginResult> LoginAsync(string u, string p, CancellationToken c) => throw new NotSupportedException();
        public override async Task<bool> AutoLoginAsync(CancellationToken c)
        {
            // Interlocked keeps the count exact if renewals race; the test expects exactly 1.
            Interlocked.Increment(ref Renewals);
            SignIn(User.UserName, await Renew());
            return User.Identity.IsAuthenticated;
        }
        public override Task LogoutAsync() { SignIn(User.UserName, null); LoggedOut.TrySetResult(); return Task.CompletedTask; }
        public override bool ShowAnnouncement() => false;
        public override void ViewedAnnouncement() { }
    }

    [Fact]
    public async Task EnsureAccessTokenRenewsAnExpiredTokenOnceForConcurrentCallers()
    {
        var manager = new Manager();
        // With no one signed in there is no token, and nothing is renewed.
        Assert.Null(await manager.EnsureAccessTokenAsync());

        var valid = Token(7, TimeSpan.FromHours(1));
        manager.SignIn("jo", valid);
        Assert.Equal(valid, await manager.EnsureAccessTokenAsync());
        Assert.Equal(0, manager.Renewals);

        // The profile is set before the expired token goes in, and the last assertion shows it
        // survives the renewal.
        manager.User.Profile = new UserProfile { LastName = "Jones" };
        manager.SignIn("jo", Token(7, TimeSpan.FromMinutes(-5)));
        var renewed = Token(7, TimeSpan.FromHours(2));
        var gate = new TaskCompletionSource<string>();
        // The pending gate keeps the first renewal open while the second call arrives; both get
        // the renewed token from a single renewal.
        manager.Renew = () => gate.Task;
        var first = manager.EnsureAccessTokenAsync();
        var second = manager.EnsureAccessTokenAsync();
        gate.SetResult(renewed);

        Assert.Equal(new[] { renewed, renewed }, await Task.WhenAll(first, second));
        Assert.Equal(1, manager.Renewals);
        Assert.Equal("Jones", manager.User.Profile.LastName);
    }

    [Fact]
    public async Task RequireLoginRetriesAfterRenewalAndSignsOutWhenItFails()
    {
        var manager = new Manager();
        manager.SignIn("jo", Token(7, TimeSpan.FromMinutes(-5)));
        manager.Renew = () => Task.FromResult(Token(7, TimeSpan.FromHours(1)));
        var retried = new TaskCompletionSource();
        // RequireLogin is not awaited, so the test waits up to five seconds for the callback.
        manager.RequireLogin(() => retried.SetResult());
        await retried.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // When renewal throws, the manager logs out, skips the callback and clears the token.
        manager.Renew = () => throw new Services.UnauthorizedAccessException("revoked", null);
        var retriedAgain = false;
        manager.RequireLogin(() => retriedAgain = true);
        await manager.LoggedOut.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(retriedAgain);
        Assert.Null(((SolsaViaIdentity)manager.User.Identity).AccessToken);
    }

    [Fact]
    public async Task ExpireCacheMakesTheNextQueryFetch()
    {
        var cache = new DataCache("test");
        var fetches = 0;
        Task<JObject> Fetch() => Task.FromResult(new JObject { ["n"] = ++fetches });
        await cache.QueryCache("k", DataCache.DefaultCacheTime, Fetch, false);

        // After ExpireCache, the next query for "k" fetches again, so n reads 2.
        new Manager(cache).ExpireCache();

        Assert.Equal(2, (int)(await cache.QueryCache("k", DataCache.DefaultCacheTime, Fetch, false))["n"]);
    }
}
