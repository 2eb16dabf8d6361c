/*
 * Checks scorecard scoring and handicap rules, score summaries, attester checks, competition round
 * selection, display texts and app time, with no server involved. Small builders make par-4 holes,
 * entries with chosen scores and a rated-course card whose settings, competitions and stats are
 * empty. Each test then overwrites only the fields its rule reads. Most assertions are worked
 * totals: scores capped at net double bogey, or Stableford points that count the strokes received.
 * The last test sets the static BaseApp instance to a Wales development profile before converting
 * times.
 */
using Newtonsoft.Json;
using SolsaVia.BusinessLogic;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Environment.Configuration;
using SolsaVia.Environment.Configuration.Profiles;
using SolsaVia.Utils;
using Xunit;
using EligibleCompetitionRoundRec = SolsaVia.Core.Entities.Competitions.GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec;
using static SolsaVia.Core.Entities.Scorecards.Scorecard;
using static SolsaVia.Core.Entities.Scorecards.Scorecard.ScoreEntryRec;

namespace SolsaVia.Tests;

public class ScorecardRulesTests
{
    // Par 4 everywhere; the player receives one stroke on holes 1-9 and none on 10-18.
    static HoleScoreRec Hole(int index, short? score, int strokes = 1) =>
        new HoleScoreRec { HoleIndex = index, Par = 4, StrokeAllocation = strokes, HoleScore = score };

    /// <summary>
    /// The primary entry gets PlayerNum 0 and the others reuse their stage id; the tests pass 1 to
    /// the total methods but 0 to IsHoleNotAttempted for the same primary entry.
    /// </summary>
    static ScoreEntryRec Entry(int stageId, bool primary, params short?[] scores) => new ScoreEntryRec
    {
        ScoreEntryStageId = stageId, IsPrimary = primary, PlayerNum = primary ? 0 : stageId, CourseHandicap = 9,
        Holes = scores.Select((s, i) => Hole(i + 1, s, i < 9 ? 1 : 0)).ToList()
    };

    static Scorecard Card(params ScoreEntryRec[] entries) => new Scorecard
    {
        IsWHSRatedCourse = true, Entries = entries.ToList(), RegisteredCompetitions = new List<CompetitionRec>(),
        ScorecardSettings = new SettingsRec(), Club = new ClubRec { Course = new CourseRec { Marker = new MarkerRec() } },
        Stats = new RoundStats { ScoreHoleStats = new List<ScoreHoleStat>() }
    };

    /// <summary>
    /// Index i holds hole i + 1, so scores[8] is hole 9.
    /// </summary>
    static short?[] Scores(int count, short? score) => Enumerable.Repeat(score, count).ToArray();

    [Fact]
    public void MaxScoreIsNetDoubleBogeyAndCapsTheAdjustedGross()
    {
        // Net double bogey is par + 2 + strokes received: 4 + 2 + 1 = 7. A hole with nothing set
        // has no maximum.
        Assert.Equal(7, Hole(1, 5).GetMaxScoreForHole());
        Assert.Null(new HoleScoreRec().GetMaxScoreForHole());

        Assert.Equal(5, Hole(1, 5).GetAdjustedGrossForHole());
        Assert.Equal(7, Hole(1, 9).GetAdjustedGrossForHole());
        Assert.Equal(6, Hole(1, 9, strokes: 0).GetAdjustedGrossForHole());
        Assert.Equal(0, Hole(1, null).GetAdjustedGrossForHole());
        // A score of 0, a negative score or the IsPickup flag each count as a pickup and take the
        // full maximum of 7, even with 5 recorded.
        foreach (var pickup in new[] { Hole(1, 0), Hole(1, -2), new HoleScoreRec { Par = 4, StrokeAllocation = 1, HoleScore = 5, IsPickup = true } })
            Assert.Equal(7, pickup.GetAdjustedGrossForHole());

        Assert.Equal(20, ScorecardUtils.GetAdjustedScoreIfAboveMaximum(25));
        Assert.Equal(12, ScorecardUtils.GetAdjustedScoreIfAboveMaximum(12));
    }

    [Fact]
    public void StablefordPointsCountTheStrokesReceived()
    {
        // Points come to 2 + par + strokes − score: 2+4+1−5 = 2, 2+5−3 = 4, with no stroke 2+4−5 =
        // 1, with two strokes 2+6−5 = 3.
        Assert.Equal(2, Hole(1, 5).TryGetStablefordPoints());
        Assert.Equal(4, Hole(1, 3).TryGetStablefordPoints());
        Assert.Equal(1, Hole(1, 5, strokes: 0).TryGetStablefordPoints());
        Assert.Equal(3, Hole(1, 5, strokes: 2).TryGetStablefordPoints());
        // A 9 would give 2+5−9 = −2 and comes out 0. A pickup scores 0, and a blank hole gives
        // null here but 0 from GetStablefordPoints.
        Assert.Equal(0, Hole(1, 9).TryGetStablefordPoints());
        Assert.Equal(0, Hole(1, 0).TryGetStablefordPoints());
        Assert.Null(Hole(1, null).TryGetStablefordPoints());
        Assert.Equal(0, ScorecardUtils.GetStablefordPoints(Hole(1, null)));
    }

    [Fact]
    public void NotAttemptedScoresNetParAndPickupNetDoubleBogey()
    {
        // With two strokes received, true adds the strokes and false leaves them out: not
        // attempted is 6 or 4, pickup is 8 or 6.
        var hole = Hole(1, null, strokes: 2);
        Assert.Equal(6, ScorecardUtils.CalculateScoreForNotAttempted(hole, true));
        Assert.Equal(4, ScorecardUtils.CalculateScoreForNotAttempted(hole, false));
        Assert.Equal(8, ScorecardUtils.CalculateScoreForPickup(hole, true));
        Assert.Equal(6, ScorecardUtils.CalculateScoreForPickup(hole, false));
    }

    [Fact]
    public void TotalsCoverInclusiveNineHoleRangesAndPickupsSwitchToAdjustedFormat()
    {
        var scores = Scores(18, 5);
        scores[8] = 9;   // hole 9: capped at 7 (one stroke received)
        scores[11] = 0;  // hole 12: pickup, 6 adjusted (no stroke)
        scores[17] = null;
        var card = Card(Entry(1, true, scores));

        // Front nine: eight 5s plus the 9 make 49, and capping the 9 at 7 gives 47. Back nine:
        // seven 5s make 35, and the pickup adds 4+2+0 = 6, giving 41.
        Assert.Equal(49, card.GetTotalGrossForPlayer(1, 1, 9));
        Assert.Equal(47, card.GetTotalAdjustedGrossForPlayer(1, 1, 9));
        Assert.Equal(35, card.GetTotalGrossForPlayer(1, 10, 18));
        Assert.Equal(41, card.GetTotalAdjustedGrossForPlayer(1, 10, 18));
        Assert.Equal(84, card.GetTotalGrossForPlayer(1));
        Assert.Equal(88, card.GetTotalAdjustedGrossForPlayer(1));

        // The adjusted format applies only to a range that holds a pickup, here anything including
        // hole 12.
        Assert.False(ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(card, 1, 1, 9));
        Assert.True(ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(card, 1, 10, 18));
        Assert.True(card.ShouldUseAdjustedGrossScoreFormat(1));
        Assert.True(card.PlayerDidPickupOnHole(1, 12, 12));
        Assert.Equal(0, card.GetTotalGrossForPlayer(99));
    }

    [Fact]
    public void ScoreSummaryFollowsTheOrderOfPlayFromTheStartTee()
    {
        var scores = Scores(18, null);
        scores[9] = 6; scores[10] = 3; scores[0] = 0;  // holes 10, 11 and a pickup on 1
        var card = Card(Entry(1, true, scores));
        // Starting at tee 10 makes the play order 10-18 and then 1-9, so hole 1 is the last
        // entered.
        card.StartTees = new List<Tee> { new Tee { Id = 7, TeeNo = 10 } };
        card.StartTeeId = 7;

        var summary = card.GetScoreSummaryForPlayer(1);
        Assert.Equal(1, summary.LastEnteredScoreAtHoleNo);
        Assert.Equal(3, summary.NumberOfHolesScored);
        Assert.Equal("+4", summary.TotalOverParText);   // +2, -1, and the pickup at net double bogey +3
        // Holes 10 and 11 get no stroke: 2+4−6 = 0 and 2+4−3 = 3, plus 0 for the pickup, so 3.
        Assert.Equal("3", summary.TotalStablefordPointsText);

        // Blank hole 12 comes before the scored hole 1 in play order, so it was skipped. Blank
        // hole 2 comes after the last entry, and hole 10 is scored.
        Assert.True(ScorecardUtils.IsHoleNotAttempted(card, 0, 12));
        Assert.False(ScorecardUtils.IsHoleNotAttempted(card, 0, 2));
        Assert.False(ScorecardUtils.IsHoleNotAttempted(card, 0, 10));
        Assert.True(ScorecardUtils.RoundHasStarted(card));

        Assert.Equal(0, Card(Entry(1, true, Scores(9, null))).GetScoreSummaryForPlayer(1).LastEnteredScoreAtHoleNo);
        // 4, 3 and 5 on three par 4s sum to par, shown as "E".
        Assert.Equal("E", Card(Entry(1, true, 4, 3, 5)).GetScoreSummaryForPlayer(1).TotalOverParText);
    }

    [Fact]
    public void SideMatchSumsTheHoleResults()
    {
        var card = Card(Entry(1, true, 5));
        Assert.Empty(card.GetSideMatch().MatchScores);
        Assert.Equal(0, card.GetOverallMatchScores());

        var sideMatch = card.GetSideMatch();
        foreach (var (hole, score) in new[] { (1, 1), (2, -1), (3, 1), (4, 1) })
            sideMatch.MatchScores.Add(new SideMatch.MatchScore { HoleIndex = hole, Score = score });
        // Added results reach the card only through SideMatchJSON, and they sum to 1 − 1 + 1 + 1 =
        // 2.
        card.SideMatchJSON = JsonConvert.SerializeObject(sideMatch);
        Assert.Equal(2, card.GetOverallMatchScores());

        card.SideMatchJSON = "{\"MatchScores\":null}";
        Assert.Empty(ScorecardUtils.GetSideMatch(card).MatchScores);
    }

    [Fact]
    public void HandicapReferencesNeedARatedCourseAndACourseHandicap()
    {
        var guest = Entry(2, false, 5);
        guest.CourseHandicap = null;
        var card = Card(Entry(1, true, 5), guest);

        // References show only with a course handicap on a rated course. A guest without one, a
        // null hole or an unrated course hides them.
        Assert.False(ScorecardUtils.ShouldHideHandicapReferences(card, card.Entries[0].Holes[0]));
        Assert.True(ScorecardUtils.ShouldHideHandicapReferences(card, guest.Holes[0]));
        Assert.True(ScorecardUtils.ShouldHideHandicapReferences(card, null));
        card.IsWHSRatedCourse = false;
        Assert.True(ScorecardUtils.ShouldHideHanidcapReferencesForPlayer(card, card.Entries[0]));
    }

    [Fact]
    public void HandicappingNeedsFourteenOfEighteenOrSevenOfNineHoles()
    {
        // Blanks on 15-18 leave 14 of 18 scored, which is enough. The all-blank second entry
        // doesn't count, so only four holes are reported as not attempted.
        var scores = Scores(18, 5);
        for (var i = 14; i < 18; i++) scores[i] = null;
        var card = Card(Entry(1, true, scores), Entry(2, false, Scores(18, null)));
        Assert.True(card.ScorecardEligibleForHandicapping());
        Assert.Equal(4, card.NumberOfHolesNotAttempted());
        Assert.True(card.HasHoleNotAttempted());

        card.Entries[0].Holes[0].HoleScore = null;
        Assert.False(card.ScorecardEligibleForHandicapping());

        // On nine holes the pickup counts as played, so two blanks leave 7 of 9; a third blank
        // fails.
        var nine = Scores(9, 4);
        nine[0] = 0; nine[1] = null; nine[2] = null;
        Assert.True(Card(Entry(1, true, nine)).ScorecardEligibleForHandicapping());
        nine[3] = null;
        Assert.False(Card(Entry(1, true, nine)).ScorecardEligibleForHandicapping());
        Assert.False(Card(Entry(1, true, Scores(9, 4))).HasHoleNotAttempted());
    }

    [Fact]
    public void AttesterRulesFollowTheCardTheUnionAndTheAttester()
    {
        var card = Card(Entry(1, true, 5));
        var features = new MyGolfAppFeatures { RequireAttesterPassportId = true };
        var member = new ScorecardPlayer { PassportId = 55 };
        var guest = new ScorecardPlayer { Name = "Guest", IsGuest = true };

        Assert.True(card.RequireAttester());
        // With the passport feature, a guest needs a registered attester but an international
        // golfer doesn't. The member with passport 55 needn't sign, but the guest must.
        Assert.True(features.RequireRegisteredPlayerAsAttester(card, guest));
        Assert.False(features.RequireRegisteredPlayerAsAttester(card, new ScorecardPlayer { IsInternationalGolfer = true }));
        Assert.False(features.RequireAttesterSignature(card, member));
        Assert.True(features.RequireAttesterSignature(card, guest));

        var noPassport = new MyGolfAppFeatures();
        Assert.False(noPassport.RequireRegisteredPlayerAsAttester(card, member));
        Assert.True(noPassport.RequireAttesterSignature(card, member));
        card.ScorecardSettings.ScoreVerificationWorkflowEnabled = true;
        Assert.True(noPassport.RequireRegisteredPlayerAsAttester(card, member));

        // An unrated card needs neither an attester nor a signature until a competition is
        // registered.
        card.IsWHSRatedCourse = false;
        Assert.False(card.RequireAttester());
        Assert.False(features.RequireAttesterSignature(card, guest));
        card.RegisteredCompetitions.Add(new CompetitionRec());
        Assert.True(card.RequireAttester());
    }

    [Fact]
    public void EligibleAttestersAreThePartnersAndGuestsOnlyWithFreeText()
    {
        var guest = Entry(2, false, 5);
        guest.IsGuest = true;
        var deleted = Entry(3, false, 5);
        deleted.Delete = true;
        var card = Card(Entry(1, true, 5), guest, deleted, Entry(4, false, 5));

        // Primary entry 1 and deleted entry 3 are never offered, and guest entry 2 is offered only
        // with free text.
        Assert.Equal(new[] { 4 }, card.GetEligibleAttesters(false).Select(e => e.ScoreEntryStageId));
        Assert.Equal(new[] { 2, 4 }, card.GetEligibleAttesters(true).Select(e => e.ScoreEntryStageId));
    }

    [Fact]
    public void BackNineStatsLiveUnderTheCardHoleIndexAndAreCreatedOnce()
    {
        var card = Card(Entry(1, true, 5));
        Assert.Equal(3, 3.GetHoleStatHoleIndexProperly(card));
        card.Club.Course.Marker.IsBack9Course = true;
        // On a back-nine marker, indexes 1-9 shift by nine (3 becomes 12), while 10 stays.
        Assert.Equal(12, 3.GetHoleStatHoleIndexProperly(card));
        Assert.Equal(10, 10.GetHoleStatHoleIndexProperly(card));

        var stat = ScorecardUtils.GetScoreHoleStatByHoleIndex(card, 12);
        stat.Putts = 2;
        // The first lookup creates the stat, and later lookups return that same object.
        Assert.Same(stat, ScorecardUtils.GetScoreHoleStatByHoleIndex(card, 12));
        Assert.Single(card.Stats.ScoreHoleStats);
    }

    [Fact]
    public void CompetitionRoundsFollowTheChosenMarker()
    {
        var rounds = new List<EligibleCompetitionRoundRec>
        {
            new() { CompetitionRoundId = 1, MarkerId = 10 }, new() { CompetitionRoundId = 1, MarkerId = 11 },
            new() { CompetitionRoundId = 2, MarkerId = 11 }, new() { CompetitionRoundId = 3, MarkerId = 12 }
        };
        var service = new CompetitionRoundSelectService(rounds);
        Assert.Null(service.CompetitionRoundMarkerIds);

        service.SelectCompetitionRound(rounds[0], null);
        service.SelectCompetitionRound(rounds[2], null);
        // Round 1 is offered at markers 10 and 11 and round 2 only at 11, so the shared marker is
        // 11.
        Assert.Equal(new[] { 11 }, service.CompetitionRoundMarkerIds);

        // Round 3 is offered only at 12, so with marker 11 chosen the selection stays at two.
        service.SelectCompetitionRound(rounds[3], 11);
        Assert.Equal(2, service.SelectedCompetitionRounds.Count);

        // Marker 10 drops round 2, which isn't offered there.
        service.SelectMarker(10);
        Assert.Equal(new[] { 1 }, service.SelectedCompetitionRounds.Select(s => s.CompetitionRoundId));
        Assert.Equal(new[] { 10 }, service.CompetitionRoundMarkerIds);

        // Selecting round 1 again, even through its marker-11 record, removes it.
        service.SelectCompetitionRound(rounds[1], 10);
        Assert.Empty(service.SelectedCompetitionRounds);
    }

    [Fact]
    public void HandicapTextsPuttsAndHiddenRounds()
    {
        // Negative values are plus handicaps, shown with a leading plus; indexes keep one decimal.
        Assert.Equal("+2", ScorecardUtils.GetPlayingHandicapText(-2));
        Assert.Equal("18", ScorecardUtils.GetPlayingHandicapText(18));
        Assert.Equal("+1.2", ScorecardUtils.GetHandicapIndexText(-1.2m));
        Assert.Equal("12.0", ScorecardUtils.GetHandicapIndexText(12m));
        Assert.Equal("", ScorecardUtils.GetHandicapIndexText(null));

        Assert.True(ScorecardUtils.TryParseHandicapIndex("+1.2", out var plus));
        Assert.Equal(-1.2m, plus);
        // Spaces are trimmed and a comma works as the decimal point.
        Assert.True(ScorecardUtils.TryParseHandicapIndex(" 12,4 ", out var comma));
        Assert.Equal(12.4m, comma);
        Assert.False(ScorecardUtils.TryParseHandicapIndex("abc", out var none));
        Assert.Null(none);

        Assert.True(StatsUtils.ShowPuttsWarning(4, 4));
        Assert.False(StatsUtils.ShowPuttsWarning(4, 3));
        Assert.False(StatsUtils.ShowPuttsWarning(0, 2));

        Assert.False(new ScoresHelper().CanViewScoreDetail(new Score()));
        Assert.True(new ScoresHelper().CanViewScoreDetail(new Score { Holes = new List<Hole> { new Hole() } }));
    }

    class TestApp(IConfigurationProfile profile) : BaseApp(profile)
    {
        public override string AppCenterKey => "";
    }

    [Fact]
    public void AppTimeIsTheProfilesWallClock()
    {
        BaseApp.SetCurrentInstance(new TestApp(new Wales(Location.Development)));

        var summerUtc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        // A UTC time moves to the profile's clock (one hour ahead on 1 July, level on 1 January),
        // while a time not marked UTC is returned unchanged.
        Assert.Equal(new DateTime(2024, 7, 1, 13, 0, 0), summerUtc.ToAppTime());
        Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0), new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc).ToAppTime());
        var teeTime = new DateTime(2024, 7, 1, 8, 30, 0);
        Assert.Equal(teeTime, teeTime.ToAppTime());
    }
}
