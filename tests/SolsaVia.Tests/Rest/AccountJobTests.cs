/*
 * Signs in against the test server through the app's REST services, checks the user and golf
 * profile that come back, and confirms that renewing a token makes the old one unusable. The inbox
 * test pages one user's messages two at a time, then toggles the read and deleted marks on message
 * 4. It measures each unread count against the count it started from.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Services;
using Xunit;

namespace SolsaVia.Tests.Rest;

/// <summary>Token renewal and inbox paging (which no app test reaches), through the app's REST services against the server stand-in.</summary>
[Collection("server")]
public class AccountJobTests
{
    static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task SignInLoadsTheUserAndProfileAndRenewalRetiresTheOldToken()
    {
        var session = new Session();
        // A wrong password fails with the services' own UnauthorizedAccessException before any
        // token exists.
        await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => session.Auth.AuthenticateAsync("alice", "wrong", None));

        var token = await session.Auth.AuthenticateAsync("alice", "golf1234", None);
        var user = await session.Users.GetUserProfileAsync(token, None);
        Assert.Equal("Alice Morgan", user.Name);
        Assert.Equal(1, user.HomeClub.Id);

        // Session.LoginAsync stores the token on the session, so later calls such as MyGolf send
        // it without being passed a token.
        await session.LoginAsync("alice", "golf1234", None);
        Assert.Equal("1001", session.User.UserId);
        var profile = await session.MyGolf.GetPlayerProfileAsync(160, None);
        Assert.Equal("12.4", profile.HandicapLabel);
        Assert.NotEmpty(profile.Scores);

        var renewed = await session.Auth.RenewAccessTokenAsync(token, None);
        // Once renewed, the old token is refused, while the new one still loads the same profile.
        await Assert.ThrowsAsync<SolsaVia.Services.UnauthorizedAccessException>(() => session.Users.GetUserProfileAsync(token, None));
        Assert.Equal("Alice Morgan", (await session.Users.GetUserProfileAsync(renewed, None)).Name);
    }

    [Fact]
    public async Task InboxPagesNewestFirstAndKeepsReadAndDeletedMarks()
    {
        var inbox = (await Session.SignInAsync("alice")).Messages;
        // The tuple holds a page of messages, the pending requests and whether more remain; a null
        // cursor starts from the newest.
        var (first, requests, more) = await inbox.GetMessagesAsync(null, 2, None);
        // The last id of a page is the cursor for the next, so the two pages must not overlap and
        // dates must not rise across them.
        var (second, _, _) = await inbox.GetMessagesAsync(first[^1].Id, 2, None);
        Assert.True(more);
        Assert.Contains(requests, r => r.SenderOrRecipientPassportId == 1004);
        Assert.Empty(first.Select(m => m.Id).Intersect(second.Select(m => m.Id)));
        Assert.True(first[^1].CreationDate >= second[0].CreationDate);

        var unread = await inbox.GetUnreadMessageCountAsync(None);
        await inbox.MarkAsReadAsync(4, None);
        // Counts are taken relative to the start, because tests in the collection share the server
        // and change its state.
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

        // Without an id, every message is marked read.
        await inbox.MarkAsReadAsync(None);
        Assert.Equal(0, await inbox.GetUnreadMessageCountAsync(None));
    }
}
