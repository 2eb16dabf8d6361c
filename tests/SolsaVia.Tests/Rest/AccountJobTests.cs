using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.CheckIns;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Services;
using Xunit;

namespace SolsaVia.Tests.Rest;

/// <summary>Sign-in, the inbox, member accounts, surveys and check-in, through the app's REST services against the server stand-in.</summary>
[Collection("server")]
public class AccountJobTests
{
    static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task SignInLoadsTheUserAndProfileAndRenewalRetiresTheOldToken()
    {
        var session = new Session();
        await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => session.Auth.AuthenticateAsync("alice", "wrong", None));

        var token = await session.Auth.AuthenticateAsync("alice", "golf1234", None);
        var user = await session.Users.GetUserProfileAsync(token, None);
        Assert.Equal("Alice Morgan", user.Name);
        Assert.Equal(1, user.HomeClub.Id);

        await session.LoginAsync("alice", "golf1234", None);
        Assert.Equal("1001", session.User.UserId);
        var profile = await session.MyGolf.GetPlayerProfileAsync(160, None);
        Assert.Equal("12.4", profile.HandicapLabel);
        Assert.NotEmpty(profile.Scores);

        var renewed = await session.Auth.RenewAccessTokenAsync(token, None);
        await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => session.Users.GetUserProfileAsync(token, None));
        Assert.Equal("Alice Morgan", (await session.Users.GetUserProfileAsync(renewed, None)).Name);
    }

    [Fact]
    public async Task InboxPagesNewestFirstAndKeepsReadAndDeletedMarks()
    {
        var inbox = (await Session.SignInAsync("alice")).Messages;
        var (first, requests, more) = await inbox.GetMessagesAsync(null, 2, None);
        var (second, _, _) = await inbox.GetMessagesAsync(first[^1].Id, 2, None);
        Assert.True(more);
        Assert.Contains(requests, r => r.SenderOrRecipientPassportId == 1004);
        Assert.Empty(first.Select(m => m.Id).Intersect(second.Select(m => m.Id)));
        Assert.True(first[^1].CreationDate >= second[0].CreationDate);

        var unread = await inbox.GetUnreadMessageCountAsync(None);
        await inbox.MarkAsReadAsync(4, None);
        Assert.Equal(unread - 1, await inbox.GetUnreadMessageCountAsync(None));
        await inbox.MarkAsUnreadAsync(4, None);
        Assert.Equal(unread, await inbox.GetUnreadMessageCountAsync(None));

        var detail = await inbox.GetMessageDetails(4, None);
        Assert.Equal(ViewMessageAction.Webpage, detail.ViewAction);
        Assert.StartsWith("https://", detail.Url);

        await inbox.MarkAsDeleted(4, None);
        Assert.DoesNotContain((await inbox.GetMessagesAsync(null, 50, None)).messages, m => m.Id == 4);
        await inbox.UndoMarkAsDeleted(4, None);
        Assert.Contains((await inbox.GetMessagesAsync(null, 50, None)).messages, m => m.Id == 4);

        await inbox.MarkAsReadAsync(None);
        Assert.Equal(0, await inbox.GetUnreadMessageCountAsync(None));
    }

    [Fact]
    public async Task TopUpIsCreditedOnceTheGatewayHasPaid()
    {
        var accounts = (await Session.SignInAsync("alice")).Accounts;
        async Task<decimal> Balance() => (await accounts.GetAccounts(1, None)).Single().AccountBalance;
        var before = await Balance();
        await Assert.ThrowsAsync<ApiServiceException>(() => accounts.ApplyAccountTopup("a1001-bar", 5m, false, false, None));

        var state = await accounts.ApplyAccountTopup("a1001-bar", 20m, false, false, None);
        Assert.StartsWith("https://127.0.0.1:5001/gateway/", state.PaymentGatewayUri);
        Assert.Equal(before, await Balance());
        await Assert.ThrowsAnyAsync<ServiceException>(() => accounts.CompleteAccountTopup("a1001-bar", state.PaymentGatewayUri, null, None));
        await Session.PayAtGatewayAsync(state.PaymentGatewayUri);

        await accounts.CompleteAccountTopup("a1001-bar", state.PaymentGatewayUri, null, None);
        Assert.Equal(before + 20, await Balance());
        await Assert.ThrowsAsync<ApiServiceException>(() => accounts.CompleteAccountTopup("a1001-bar", state.PaymentGatewayUri, null, None));
        Assert.Equal(50, (await accounts.ApplyAccountTopup("a1001-bar", "tp50", true, false, None)).Amount);
    }

    [Fact]
    public async Task SurveyAnswersAreTakenUntilTheSurveyIsCompleted()
    {
        var surveys = (await Session.SignInAsync("alice")).Surveys;
        var uid = Guid.NewGuid().ToString();
        Assert.True(await surveys.LogAnswer(new CustomerSatisfactionRequest { QuestionId = 1, InteractionUid = uid, StokedPercentage = 80 }, None));
        await Assert.ThrowsAsync<ApiServiceException>(() => surveys.LogAnswer(new CustomerSatisfactionRequest { QuestionId = 2, InteractionUid = uid, StokedPercentage = 150 }, None));

        Assert.True(await surveys.CompleteAnswer(new CompleteSurveyRequest { InteractionUid = uid }, None));
        await Assert.ThrowsAsync<ApiServiceException>(() => surveys.LogAnswer(new CustomerSatisfactionRequest { QuestionId = 2, InteractionUid = uid, StokedPercentage = 60 }, None));
    }

    [Fact]
    public async Task VisitorChecksInWithoutSigningIn()
    {
        var device = new Session();
        Assert.True(await device.CheckIns.CheckIn(new VisitorCheckIn { ClubId = 3, CourseId = 31, Name = "Vic Visitor", PhoneNumber = "07700 900999", Purpose = "Golf" }, None));
        Assert.NotNull(await device.CheckIns.GetCheckInStatus(None));

        var e = await Assert.ThrowsAsync<ApiServiceException>(() => device.CheckIns.CheckIn(new VisitorCheckIn { ClubId = 3, PhoneNumber = "07700 900999" }, None));
        Assert.Equal("Please enter your name.", e.Message);
    }
}
