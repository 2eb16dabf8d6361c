using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using SolsaVia.Core;
using SolsaVia.Environment.Configuration;
using SolsaVia.Environment.Configuration.Profiles;
using SolsaVia.Security;
using SolsaVia.Server;
using SolsaVia.Services.Rest;
using Xunit;

// Tests that change the server stand-in's state run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolsaVia.Tests.Rest;

/// <summary>Starts the server stand-in in-process on https://localhost:5001 once for every test in the "server" collection.</summary>
public sealed class ServerFixture : IDisposable
{
    readonly Microsoft.AspNetCore.Builder.WebApplication _host = ServerHost.Start();

    public void Dispose() => _host.DisposeAsync().AsTask().GetAwaiter().GetResult();
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>
/// One device's session: a SecurityManager that signs in through RestAuthenticationService, and the
/// REST services made the way App.RegisterComponents makes them.
/// </summary>
public class Session : SecurityManager, IAppContext
{
    readonly Dictionary<string, string> _config;
    string _password;

    public Session(string apiHost = null) : base(null)
    {
        var profile = new Wales(Location.Development);
        _config = new Dictionary<string, string> { { "ApiHost", apiHost ?? profile.ApiHost }, { "ApiKey", profile.ApiKey }, { "ThirdPartyCode", profile.ApiClientId } };
    }

    public int Renewals { get; private set; }
    public string Name => "MyGolf";
    public string Platform => "Android";
    public string UniqueId => "test-device-1";
    public string Version => "1.0";

    public RestAuthenticationService Auth => new(this, this, this, _config);
    public RestUserService Users => new(this, this, this, _config);
    public RestMyGolfService MyGolf => new(this, this, this, _config, null);
    public RestMessageService Messages => new(this, this, this, _config);
    public RestTeeBookingService TeeBooking => new(this, this, this, _config);

    public static async Task<Session> SignInAsync(string userName)
    {
        var session = new Session();
        await session.LoginAsync(userName, "golf1234", CancellationToken.None);
        return session;
    }

    public override async Task<LoginResult> LoginAsync(string userName, string password, CancellationToken cancellationToken)
    {
        SetSession(userName, await Auth.AuthenticateAsync(userName, password, cancellationToken));
        _password = password;
        return LoginResult.Success;
    }

    /// <summary>Renews by signing in again with the remembered password.</summary>
    public override async Task<bool> AutoLoginAsync(CancellationToken cancellationToken)
    {
        Renewals++;
        await LoginAsync(User.UserName, _password, cancellationToken);
        return User.Identity.IsAuthenticated;
    }

    /// <summary>Keeps the user's name but holds a token that expired a minute ago.</summary>
    public void Expire() => SetSession(User.UserName, new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("union", null,
        [new Claim("passportId", User.UserId)], DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddMinutes(-1))));

    public override void Initialize() { }
    public override Task LogoutAsync() { SetSession(User.UserName, null); return Task.CompletedTask; }
    public override bool ShowAnnouncement() => false;
    public override void ViewedAnnouncement() { }
}
