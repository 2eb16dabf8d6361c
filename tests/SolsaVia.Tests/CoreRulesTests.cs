/*
 * Unit tests for shared rules: the data cache and how it reads expiry from HTTP headers, how
 * server exception type names map to exception classes, the competition and scorecard partner
 * helpers, stats text, string, number and date extensions, and user profile defaults.
 */
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using SolsaVia.Cache;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Services;
using SolsaVia.Utils;
using Xunit;
using static SolsaVia.Core.Entities.Scorecards.Scorecard;

namespace SolsaVia.Tests;

public class CoreRulesTests
{
    [Fact]
    public async Task DataCacheKeepsResultsUntilTheirExpiryUnlessForced()
    {
        var cache = new DataCache("MyGolf-Development");
        var fetches = 0;
        var expireAt = (DateTime?)null;
        // Each call bumps the counter, so the returned n shows whether a query was served from the
        // cache or fetched again. CacheExpireAt is added only when set.
        Task<JObject> Fetch()
        {
            var result = new JObject { ["n"] = ++fetches };
            if (expireAt != null) result.Add("CacheExpireAt", expireAt);
            return Task.FromResult(result);
        }
        async Task<int> Query(string key, bool force) => (int)(await cache.QueryCache(key, TimeSpan.FromMinutes(5), Fetch, force))["n"];

        // Key "a" is fetched once and then served from the cache. Force refetches it (2), and the
        // new key "b" fetches (3).
        Assert.Equal(1, await Query("a", false));
        Assert.Equal(1, await Query("a", false));
        Assert.Equal(2, await Query("a", true));
        Assert.Equal(3, await Query("b", false));

        // A CacheExpireAt in the past overrides the five-minute span, so "c" is fetched on each
        // query (4, then 5).
        expireAt = DateTime.UtcNow.AddSeconds(-1);
        Assert.Equal(4, await Query("c", false));
        Assert.Equal(5, await Query("c", false));

        // A failing forced fetch passes its exception on and leaves the cached value 2 for "a" in
        // place.
        await Assert.ThrowsAsync<HttpRequestException>(() => cache.QueryCache("a", TimeSpan.FromMinutes(5), () => throw new HttpRequestException(), true));
        Assert.Equal(2, await Query("a", false));
    }

    [Fact]
    public void CacheExpiryComesFromTheResponseHeaders()
    {
        var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{}") };
        // With no cache headers there is no expiry.
        Assert.Null(DataCache.GetCacheExpiry(response));

        response.Headers.CacheControl = new CacheControlHeaderValue { MaxAge = TimeSpan.FromMinutes(10) };
        // A max-age of ten minutes gives about now plus ten minutes. The range allows for clock
        // drift during the test.
        Assert.InRange(DataCache.GetCacheExpiry(response).Value, DateTime.UtcNow.AddMinutes(9), DateTime.UtcNow.AddMinutes(11));

        response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
        // No-cache gives an expiry at or before now.
        Assert.True(DataCache.GetCacheExpiry(response) <= DateTime.UtcNow);

        response.Headers.CacheControl = null;
        var expires = new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero);
        response.Content.Headers.Expires = expires;
        // Without Cache-Control, the content's Expires header is used, as UTC.
        Assert.Equal(expires.UtcDateTime, DataCache.GetCacheExpiry(response));
    }

    [Theory]
    [InlineData("SolsaVia.Api.ApiServiceException", typeof(ApiServiceException))]
    [InlineData("PlayerNotAllowedException", typeof(PlayerNotAllowedException))]
    [InlineData("Api.BookingLimitExceededException", typeof(BookingLimitExceededException))]
    [InlineData("System.InvalidOperationException", typeof(ServiceException))]
    [InlineData(null, typeof(ServiceException))]
    public void ServerExceptionTypeMapsToItsException(string exceptionType, Type expected)
    {
        var inner = new HttpRequestException("400 (Bad Request)");
        // Full and namespace-trimmed type names map to their own classes, while unknown or null
        // names fall back to ServiceException. The message and inner exception are kept either
        // way.
        var exception = ServiceException.CreateException("Booking closed", exceptionType, inner);

        Assert.IsType(expected, exception);
        Assert.Equal("Booking closed", exception.Message);
        Assert.Same(inner, exception.InnerException);
    }

    /// <summary>
    /// A card with the given entries, a named player and an empty list of registered competitions
    /// that the tests fill.
    /// </summary>
    static Scorecard Card(params ScoreEntryRec[] entries) => new Scorecard
    {
        Player = new PlayerRec { Name = "Jo Jones" },
        Entries = entries.ToList(),
        ScorecardSettings = new SettingsRec { AllowSelectTeamPartner = true },
        RegisteredCompetitions = new List<CompetitionRec>()
    };

    /// <summary>
    /// Competition id 9 matches the eligibility record below. Each size becomes one competition
    /// type with that many players.
    /// </summary>
    static CompetitionRec Competition(Team team, params int[] sizes) => new CompetitionRec
    {
        CompetitionId = 9,
        Team = team,
        CompetitionTypes = sizes.Select(n => new CompetitionRec.CompetitionTypeRec { NoOfPlayers = n }).ToList()
    };

    [Fact]
    public void TeamRulesFollowTheCompetitionTypesAndTeam()
    {
        var singles = Competition(null, 1);
        var fourball = Competition(null, 1, 2, 4);
        Assert.False(CompetitionEntryHelper.IsTeamCompetition(singles));
        Assert.True(CompetitionEntryHelper.IsTeamCompetition(fourball));
        // The largest type has 4 players, and the expected result is 3. A singles-only competition
        // gives -1.
        Assert.Equal(3, CompetitionEntryHelper.MaxNumberOfPartnersInTeam(fourball));
        Assert.Equal(-1, CompetitionEntryHelper.MaxNumberOfPartnersInTeam(singles));

        var card = Card();
        card.RegisteredCompetitions.Add(fourball);
        // Partners are required while the registered competition has no team. One registered
        // player is enough to clear the requirement.
        Assert.True(CompetitionEntryHelper.RequireTeamPartners(card));
        fourball.Team = new Team { Players = new List<RegisteredPlayer> { new RegisteredPlayer { MemberOrNonAffiliateId = 5 } } };
        Assert.False(CompetitionEntryHelper.RequireTeamPartners(card));
        Assert.True(CompetitionEntryHelper.PlayerIsInTeam(card, 5));
        Assert.False(CompetitionEntryHelper.PlayerIsInTeam(card, 6));

        var eligibility = new List<PlayerEligibility> { new PlayerEligibility { MemberOrNonAffiliateId = 5, Competitions = new List<PlayerEligibility.CompetitionRec> { new() { CompetitionId = 9, IsSameTeam = true } } } };
        Assert.True(CompetitionEntryHelper.GetPlayerEligibility(9, 5, eligibility).IsSameTeam);
        // An unknown player gives null, not a default record.
        Assert.Null(CompetitionEntryHelper.GetPlayerEligibility(9, 6, eligibility));
    }

    [Fact]
    public void PlayingPartnersAreAddedLookedUpAndDeleted()
    {
        // The primary player is number 0 and holds entry id 1.
        var card = Card(new ScoreEntryRec { IsPrimary = true, PlayerNum = 0, ScoreEntryStageId = 1 });
        Assert.False(card.HasPlayingPartners());

        card.AddPlayingPartner(new ScoreEntryRec { PlayerNum = 1, ScoreEntryStageId = 0 });
        card.AddPlayingPartner(new ScoreEntryRec { PlayerNum = 2, ScoreEntryStageId = 8 });
        Assert.Equal(2, card.GetPlayingPartnersCount());
        Assert.True(card.PlayerExists(2));

        // After both deletions, the partner with entry id 8 is still found by that id with Delete
        // set. The counts and the lookup by player number skip it.
        card.DeletePlayingPartner(new ScoreEntryRec { PlayerNum = 1 });
        card.DeletePlayingPartner(new ScoreEntryRec { PlayerNum = 2 });
        Assert.Equal(1, card.GetPlayerCount());
        Assert.True(card.GetPlayerByEntryId(8).Delete);
        Assert.Null(card.GetEntryByPlayerNumber(2));
        Assert.Equal(0, card.GetPlayingPartnersCount());
        // A card allows at most 3 partners.
        Assert.Equal(3, card.GetMaxAllowedPartners());

        var empty = Card();
        // On a card with no entries, player 0 is built from the card's player name with a course
        // handicap of 54, and nothing is added to Entries.
        var player = empty.GetEntryByPlayerNumber(0);
        Assert.Equal("Jo Jones", player.PlayerName);
        Assert.Equal(54, player.CourseHandicap);
        Assert.Empty(empty.Entries);
        // Holes default to 18.
        Assert.Equal(18, empty.GetNumberOfHoles());
    }

    [Fact]
    public void StatsTextsShowCountsAndHideNoPutts()
    {
        var card = Card();
        card.Stats = new RoundStats { FairwayHitCount = 7, FairwayMissCount = 5, GreenInRegulationHitCount = 2 };
        // Fairways show hits over hits plus misses: 7 of 7 + 5 = 12. GIR with no misses shows 2/2.
        // Putts text is null while the count is 0.
        Assert.Equal("(7/12)", card.GetFairwayCountText());
        Assert.Equal("(2/2)", card.GetGreenInRegulationCountText());
        Assert.Null(card.GetPuttsCountText());
        card.Stats.PuttsCount = 31;
        Assert.Equal("(31)", card.GetPuttsCountText());
    }

    [Theory]
    [InlineData(1, "1st")]
    [InlineData(2, "2nd")]
    [InlineData(3, "3rd")]
    [InlineData(11, "11th")]
    public void OrdinalsTakeTheirSuffix(int number, string expected)
    {
        // The int and string overloads must agree.
        Assert.Equal(expected, number.ToOrdinal());
        Assert.Equal(expected, number.ToString().ToOrdinal());
    }

    [Fact]
    public void StringRulesForPluralsAndEmail()
    {
        // A string that isn't a plain number comes back unchanged.
        Assert.Equal("10A", "10A".ToOrdinal());
        // {0} takes the count. A bracket with "a/b" picks a for 1 and b otherwise, while a bracket
        // with a single part is added only for counts other than 1. A third argument replaces a
        // count of 0.
        Assert.Equal("1 party", "{0} part[y/ies]".Plural(1));
        Assert.Equal("3 parties", "{0} part[y/ies]".Plural(3));
        Assert.Equal("no players", "{0} player[s]".Plural(0, "no"));

        Assert.True("jo.jones@club.example".IsValidEmailAddress());
        // Non-ASCII domains pass, while consecutive dots, a missing domain and an empty string
        // fail.
        Assert.True("jo@bücher.example".IsValidEmailAddress());
        Assert.False("jo..jones@club.example".IsValidEmailAddress());
        Assert.False("jo@".IsValidEmailAddress());
        Assert.False("".IsValidEmailAddress());
    }

    [Fact]
    public void DatesFormatInvariantlyAndConvertFromUtc()
    {
        var afternoon = new DateTime(2024, 3, 9, 14, 5, 0, DateTimeKind.Utc);
        // Formats are invariant: 12-hour time with AM/PM, and dates with the day before the month
        // and no leading zeros.
        Assert.Equal("2:05 PM", afternoon.ToTimeFormat());
        Assert.Equal("Saturday", afternoon.ToWeekdayFormat());
        Assert.Equal("9/3/2024", afternoon.ToShortDateFormat());

        var local = afternoon.UtcToLocalTime();
        Assert.Equal(DateTimeKind.Local, local.Kind);
        // Converting to local and back gives the original UTC value.
        Assert.Equal(afternoon, local.ToUniversalTime());
    }

    [Fact]
    public void ProfileRulesForRequestDelayAndHomeClub()
    {
        var profile = new UserProfile();
        // The delay is 2000 ms by default and for any setting below that. Larger settings, such as
        // 5000, are used as given.
        Assert.Equal(2000, profile.GetRequestDelay());
        profile.Settings = new UserProfile.SettingsRec { RequestDelayMillisecond = 500 };
        Assert.Equal(2000, profile.GetRequestDelay());
        profile.Settings.RequestDelayMillisecond = 5000;
        Assert.Equal(5000, profile.GetRequestDelay());

        // A profile with no clubs counts as a casual golfer. HomeClub is the club flagged
        // IsHomeClub, not the first in the list.
        Assert.True(profile.IsCasualGolfer);
        profile.Clubs = new List<UserProfile.ClubRec> { new() { Id = 1 }, new() { Id = 2, IsHomeClub = true } };
        Assert.Equal(2, profile.HomeClub.Id);
        Assert.False(profile.IsCasualGolfer);
    }
}
