using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Environment.Configuration;
using SolsaVia.Environment.Configuration.Profiles;
using SolsaVia.Services;
using Xunit;

namespace SolsaVia.Tests.Rest;

/// <summary>Friends, scores, tee times, events, scorecards and hole statistics, through the app's REST services against the server stand-in.</summary>
[Collection("server")]
public class GolfJobTests
{
    static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task FriendRequestFoundBySearchBecomesAFriendshipWhenAccepted()
    {
        var carys = await Session.SignInAsync("carys");
        Assert.Equal(["Alice Morgan"], (await carys.MyGolf.GetFriendsAsync(1, 20, None)).friends.Select(f => f.Name));
        Assert.NotNull((await carys.MyGolf.FindPlayersAsync(new SearchParameters { SearchText = "nobody" }, None)).SearchHint);

        var eleri = Assert.Single((await carys.MyGolf.FindPlayersAsync(new SearchParameters { SearchText = "eleri jo" }, None)).FriendSearchResults);
        Assert.False(eleri.IsFriend);
        await carys.MyGolf.FriendAsync(eleri.Id, None);
        await Assert.ThrowsAsync<ApiServiceException>(() => carys.MyGolf.FriendAsync(eleri.Id, None));

        var eleriSession = await Session.SignInAsync("eleri");
        var request = (await eleriSession.MyGolf.GetFriendRequestsAsync(null, 10, None)).friendRequests.Single(r => r.SenderOrRecipientPassportId == 1003);
        await eleriSession.MyGolf.UpdateFriendRequestAsync(request.FriendRequestId, FriendRequestAction.Accept, None);

        var (friends, total) = await carys.MyGolf.GetFriendsAsync(1, 20, None);
        Assert.Equal(2, total);
        Assert.Contains(friends, f => f.Id == 1005);
    }

    [Fact]
    public async Task FriendCommentsOnAScoreAndOnlyFriendsSeeIt()
    {
        var bryn = await Session.SignInAsync("bryn");
        var (score, _) = await bryn.MyGolf.GetScoreAsync(2, None);
        Assert.Equal(score.Holes.Sum(h => h.ActualGross), score.ActualGross);
        Assert.True(score.AdjustedGross <= score.ActualGross && score.AllowsComments);

        await bryn.MyGolf.CreateCommentAsync("Great putting!", 2, None);
        var comment = (await bryn.MyGolf.GetScoreAsync(2, None)).Item1.Comments.Single(c => c.Text == "Great putting!");
        Assert.True(comment.IsUpdatable);
        await bryn.MyGolf.UpdateCommentAsync("Great putting on the 9th!", comment.CommentId, 2, None);
        Assert.Contains((await bryn.MyGolf.GetScoreAsync(2, None)).Item1.Comments, c => c.Text == "Great putting on the 9th!");

        var dylan = await Session.SignInAsync("dylan");
        await Assert.ThrowsAsync<ApiServiceException>(() => dylan.MyGolf.GetScoreAsync(2, None));

        await bryn.MyGolf.DeleteCommentAsync(comment.CommentId, 2, None);
        Assert.DoesNotContain((await bryn.MyGolf.GetScoreAsync(2, None)).Item1.Comments, c => c.CommentId == comment.CommentId);
    }

    [Fact]
    public async Task LockedTeeTimeIsBookedWithAGuestOncePaid()
    {
        var alice = await Session.SignInAsync("alice");
        var tee = alice.TeeBooking;
        var slot = (await tee.FindTimeslotsAsync(1, 11, DateTime.Today.AddDays(6), 2, false, false, None)).Slots.First(s => s.Entries.Count == 0);
        await tee.LockTimeslotsAsync([slot.Id], 1, null, 5, None);
        await Assert.ThrowsAsync<ApiServiceException>(async () => await (await Session.SignInAsync("bryn")).TeeBooking.LockTimeslotsAsync([slot.Id], 1, null, 5, None));

        var booking = new Booking
        {
            ClubId = 1, TimeslotId = slot.Id, Entries = new List<BookingEntry>
            {
                new() { Index = 1, PlayerId = 1001, Booked = true, IsEditable = true, PlayerFirstName = "Alice", PlayerLastName = "Morgan", PlayerGender = Gender.Female },
                new() { Index = 2, Booked = true, PlayerFirstName = "Gareth", PlayerLastName = "Guest", PlayerGender = Gender.Male },
            },
        };
        Assert.Equal(50f, (await tee.CalculateBookingFeeAsync(booking, None)).Entries.Sum(e => e.Amount * e.Quantity));

        var state = await tee.SaveBookingAsync(booking, false, None);
        Assert.True(state.IsPaymentRequired && !state.Confirmed);
        Assert.Empty((await tee.GetTimeslotAsync(slot.Id, null, None)).Entries);

        await Session.PayAtGatewayAsync(state.PaymentGatewayUri);
        state = await tee.SaveBookingAsync(booking, state.PaymentGatewayUri, state.Signature, None);
        Assert.True(state.Confirmed);
        var (bookings, _, _, _) = await tee.GetBookingsAndSuggestionsAsync(1, 3, None);
        Assert.Equal(2, bookings.Single(b => b.TimeslotId == slot.Id).Entries.Count);
    }

    [Fact]
    public async Task EventRegistrationNeedsATeeTimeAndIsPaidOnAccount()
    {
        var alice = await Session.SignInAsync("alice");
        var events = alice.Events;
        var detail = await events.GetEventDetail(501, null, None);
        Assert.False(detail.ClubEvent.Registered);

        var registration = new EventRegistration
        {
            CompetitionId = 501, CompetitionRoundId = 5011,
            Entries = [new PlayerEntry { PassportId = 1001, FirstName = "Alice", LastName = "Morgan", Gender = Gender.Female, Operation = Operation.Create }],
        };
        Assert.Equal("Please choose a tee time.", (await events.ApplyRegistrationChangesAsync(registration, true, None)).RegistrationMessage);

        registration.TimeSlotId = (await events.FindTimeslotsAsync(detail.ClubEvent.RoundDate, 501, 5011, false, 1, None)).Slots.First().Id;
        var state = await events.ApplyRegistrationChangesAsync(registration, true, None);
        Assert.True(state.IsSuccessful && state.PaymentRequired == true);
        Assert.Equal(5m, state.TotalCharges);
        Assert.NotNull(state.Entries.Single().TimeSlotEntryId);

        var balance = (await alice.Accounts.GetAccounts(1, None)).Single().AccountBalance;
        Assert.True((await events.CompleteRegistrationAsync(state, null, state.Signature, true, None)).IsSuccessful);
        Assert.Equal(balance - 5, (await alice.Accounts.GetAccounts(1, None)).Single().AccountBalance);
        Assert.True((await events.GetEventDetail(501, null, None)).ClubEvent.Registered);
    }

    [Fact]
    public async Task ScorecardIsCreatedSavedAndSubmittedOnceEveryHoleIsScored()
    {
        var cards = (await Session.SignInAsync("bryn")).Scorecards;
        var created = await cards.CreateCard(11, 1, [], 111, None);
        Assert.Null(created.ErrorMessage);
        Assert.NotNull((await cards.CreateCard(11, 1, [], 111, None)).ErrorMessage);

        var card = await cards.GetPlayerScorecard(created.ScoreCardId, None);
        var holes = card.Entries.Single().Holes;
        foreach (var hole in holes.Take(17))
            hole.HoleScore = (short)hole.Par;
        Assert.Empty((await cards.SaveScorecard(card, 17, None)).ScoreDiscrepancies);

        card.PlayerSignature = "signed";
        Assert.Equal((false, "Please enter a score for hole 18."), await cards.SubmitScores(card, "Alice Morgan", null, 1001, false, None));
        holes[17].HoleScore = 4;
        Assert.True((await cards.SubmitScores(card, "Alice Morgan", null, 1001, false, None)).Item1);
        Assert.Contains((await cards.GetScorecards(null, 10, None)).Item1, s => s.Id == card.Id && s.AttesterName == "Alice Morgan");
    }

    class StatsApp() : BaseApp(new England(Location.Development))
    {
        public override string AppCenterKey => "";
    }

    [Fact]
    public async Task HoleStatsAreSavedAndSummedIntoTheRound()
    {
        var previous = BaseApp.GetInstance();
        BaseApp.SetCurrentInstance(new StatsApp());
        try
        {
            var stats = (await Session.SignInAsync("alice")).Stats;
            var saved = await stats.SaveHoleStat(7001, new HoleStat { ScorecardId = 7001, HoleIndex = 4, Putts = 2, FairwayHit = false, FairwayLie = "Left" }, null, None);
            Assert.True(saved.ScoreHoleStatId > 0);
            await Assert.ThrowsAsync<ApiServiceException>(() => stats.SaveHoleStat(7001, new HoleStat { ScorecardId = 7001, HoleIndex = 5, Putts = 5 }, null, None));

            var round = await stats.GetRoundStats(7001, None);
            Assert.Equal(7, round.PuttsCount);
            Assert.Equal(2, round.FairwayMissCount);
            Assert.Equal("Left", round.FairwayLieTendency);
            Assert.Equal(2, (await stats.GetScoreHoleStat(7001, 4, None)).HoleStat.Putts);
        }
        finally
        {
            BaseApp.SetCurrentInstance(previous);
        }
    }
}
