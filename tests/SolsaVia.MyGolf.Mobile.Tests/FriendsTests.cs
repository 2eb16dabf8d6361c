/*
 * Drives the mobile app through a simulated phone with text commands ("menu", "row", "tap-row",
 * "hold", "swipe", "type", "key", "scroll", "wait"). Each command returns a text dump of the
 * screen, and the tests read that dump alongside the server's Store, where the side effects land.
 * Helpers write members, friendships, friend requests and inbox messages straight into the Store
 * before SignIn, so the app finds them on first load. Row and Count parse the indented dump. Until
 * keeps issuing "wait" until a condition holds, which covers debounces and background calls.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.Notifications;
using SolsaVia.MyGolf.Mobile.UI.Survey;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>
    /// Friends, player search, friend requests, the inbox, message settings and the competitions
    /// listing, from the app's start. Tests that change the server's state make their own members.
    /// </summary>
    [Collection("server")]
    public class FriendsTests
    {
        /// <summary>
        /// Message type passed to Notify for friend-request notifications. Message uses 3 and the
        /// survey test uses 4.
        /// </summary>
        private const int FriendsMessageType = 1;

        [Fact]
        public void FriendsListLoadsTheNextPageWhenScrolledToItsEnd()
        {
            // Thirty-five friends force a second page: the first screen is expected to hold 30
            // rows and the scroll loads the other 5. ToArray runs the lazy Select now, so the
            // friends exist before the member who befriends them. The "00" format gives names such
            // as Friend01 and Friend30.
            var friends = Enumerable.Range(1, 35).Select(i => NewMember("Paged", $"Friend{i:00}")).ToArray();
            // Passing the friend ids to NewMember stores one friendship pair per friend.
            var phone = AppFixture.SignIn(UserName(NewMember("Many", "Friends", friends)));

            var screen = phone.Execute("menu navigation_friends");
            Assert.Equal(30, Count(screen, "playerNameTextView"));
            Assert.Contains("Paged Friend30", screen);

            // The extra rows come from a background call, so the first screen after the scroll may
            // still show 30. Until waits for more than 30.
            screen = Until(phone, "scroll friendRecyclerView", s => Count(s, "playerNameTextView") > 30);
            Assert.Equal(35, Count(screen, "playerNameTextView"));
            Assert.Contains("Paged Friend35", screen);
        }

        [Fact]
        public void TappingAFriendOpensTheirDashboard()
        {
            var phone = AppFixture.SignIn("alice");
            var screen = phone.Execute("menu navigation_friends");
            // Row limits each check to the first list row, so a match elsewhere on the screen
            // cannot pass it. The pattern expects "Played", a day, a three-letter month and a
            // four-digit year.
            Assert.Contains("playerNameTextView (TextView) \"Bryn Davies\"", Row(screen, 0));
            Assert.Matches("dateTextView \\(TextView\\) \"Played \\d{1,2} [A-Z][a-z]{2} \\d{4}\"", Row(screen, 0));

            // Tapping the friend's row opens their dashboard, with intent extras marking them as a
            // friend and giving their user id.
            phone.Execute("row friendRecyclerView 0");
            var dashboard = Assert.IsType<DashboardActivity>(phone.Activity);
            Assert.True(dashboard.Intent.GetBooleanExtra("solsavia.isFriend", false));
            Assert.Equal(1002, dashboard.Intent.GetIntExtra("solsavia.userId", 0));
        }

        [Fact]
        public void RemovingAFriendCanBeUndoneAndIsSentWhenTheUndoTimesOut()
        {
            var kept = NewMember("Kept", "Friend");
            var gone = NewMember("Gone", "Friend");
            // The member has two friends, so one should remain after the removal is really sent.
            var me = NewMember("Removing", "Member", kept, gone);
            var phone = AppFixture.SignIn(UserName(me));
            phone.Execute("menu navigation_friends");

            // A long press selects row 0, which the snackbar confirms is the second friend. The
            // menu item then drops it from the list at once.
            phone.Execute("hold friendRecyclerView 0");
            var screen = phone.Execute("menu menu_removeFriend");
            Assert.Equal(1, Count(screen, "playerNameTextView"));
            Assert.Contains("snackbar: Gone Friend was removed from your friends. [Undo]", screen);
            // Tapping the snackbar runs its Undo action.
            screen = phone.Execute("snackbar");
            Assert.Contains("\"Gone Friend\"", Row(screen, 1));

            // Undo put the friend back at the end of the list.
            phone.Execute("hold friendRecyclerView 1");
            // Removing again without undo: right after this the friendship is still in the Store,
            // because the request only goes out once the undo window closes.
            phone.Execute("menu menu_removeFriend");
            Assert.True(Store.AreFriends(me, gone));
            // The sleep has to outlast the snackbar's undo window. The following "wait" then lets
            // the removal call finish, so the Store no longer holds the friendship.
            Thread.Sleep(3500);
            screen = phone.Execute("wait");
            Assert.False(Store.AreFriends(me, gone));
            Assert.True(Store.AreFriends(me, kept));
            Assert.Equal(1, Count(screen, "playerNameTextView"));
        }

        [Fact]
        public void PlayerSearchRefusesAShortQueryThenFindsAPlayerAndSendsAFriendRequest()
        {
            // The unusual surname makes the query "quill" match this member alone.
            var player = NewMember("Zebedee", "Quillfeather");
            var me = NewMember("Searching", "Member");
            var phone = AppFixture.SignIn(UserName(me));
            phone.Execute("menu navigation_friends");
            // Add friend opens the player search screen.
            var screen = phone.Execute("menu menu_addFriend");
            Assert.IsType<PlayerSearchActivity>(phone.Activity);
            // The friends list asks for the country filter ("disable" false).
            Assert.Contains("\"Country\"", screen);

            // A two-letter query should bring no results, even after the debounce has had time to
            // run.
            phone.Execute("type player_search_edit_text qu");
            // A condition of true makes Until return straight after the key press. The sleep that
            // follows gives the debounced search time to fire before the check.
            screen = Until(phone, "key player_search_edit_text", s => true);
            Thread.Sleep(2500);
            screen = phone.Execute("wait");
            Assert.DoesNotContain("player_search_result_name", screen);

            phone.Execute("type player_search_edit_text quill");
            // Five letters are enough. Until polls until the debounced search returns the member,
            // whose row shows an "Add friend" button.
            screen = Until(phone, "key player_search_edit_text", s => s.Contains("Zebedee Quillfeather"));
            Assert.Contains("player_search_result_friend (Button) \"Add friend\"", screen);

            // With a location fix the dashboard behind the tabs puts no "location not known" snackbar over the confirmation.
            Android.StandIn.Host.Location = new Android.Locations.Location("gps") { Latitude = 51.48, Longitude = -3.18 };
            // The finally clears the location fix even if the wait fails, so later tests in the
            // collection don't inherit it.
            try
            {
                // Row 1 is the country picker, which the next test opens, so the first result sits
                // at position 2. Sending the request returns the app to MainActivity and shows a
                // snackbar.
                screen = Until(phone, "tap-row player_search_recycler_view 2 player_search_result_friend", s => s.Contains("friend request was sent"));
            }
            finally
            {
                Android.StandIn.Host.Location = null;
            }
            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Contains("snackbar: A friend request was sent to Zebedee Quillfeather.", screen);
            // The request is stored from this member to the found player.
            Assert.Contains(Store.All("FriendRequests"), r => r.I("From") == me && r.I("To") == player);
        }

        [Fact]
        public void PlayerSearchSearchesTheCountryItShows()
        {
            var phone = AppFixture.SignIn("alice");
            phone.Execute("menu navigation_friends");
            phone.Execute("menu menu_addFriend");
            // Row 1 of the search list opens the country list.
            phone.Execute("row player_search_recycler_view 1");
            // The country at position 1 of that list is picked.
            Assert.Contains("\"Ireland\"", phone.Execute("row country_search_list 1"));
            phone.Execute("back");
            // The pick stays with that search: later screens (a new scorecard) run in the union's country.
            Assert.Equal(BaseApp.Profile.CountryCode, Utils.InteropHelper.GetSelectedCountry().Code);

            // A new search shows the home union again, and searches it.
            Assert.Contains("\"Wales\"", phone.Execute("menu menu_addFriend"));
            // A search after the country pick uses the home union again.
            phone.Execute("type player_search_edit_text carys");
            // The condition also accepts "No players were found", so an empty search ends the wait
            // at once and the next assert shows the screen.
            var screen = Until(phone, "key player_search_edit_text", s => s.Contains("player_search_result_name") || s.Contains("No players were found"));
            Assert.Contains("player_search_result_name (TextView) \"Carys Evans\"", screen);
            // A look at the country list keeps the results when the search shows again.
            phone.Execute("row player_search_recycler_view 1");
            // Going back from the country list keeps the earlier results on screen.
            Assert.Contains("player_search_result_name (TextView) \"Carys Evans\"", phone.Execute("back"));
            // Tapping a result row opens that player's dashboard.
            phone.Execute("row player_search_recycler_view 2");
            Assert.IsType<DashboardActivity>(phone.Activity);
        }

        [Fact]
        public void FriendRequestsScreenAcceptsOneRequestAndIgnoresAnother()
        {
            var me = NewMember("Requested", "Member");
            var accepted = NewMember("Accepted", "Sender");
            var ignored = NewMember("Ignored", "Sender");
            // Ignored is sent first and Accepted second. The requests screen is expected to show
            // the later one at row 0.
            SendFriendRequest(ignored, me);
            SendFriendRequest(accepted, me);
            var phone = AppFixture.SignIn(UserName(me));
            phone.Execute("menu nav_notifications");

            // Row 2 of the inbox is expected to open the friend-requests screen.
            var screen = phone.Execute("row notificationRecyclerView 2");
            Assert.IsType<FriendRequestsActivity>(phone.Activity);
            Assert.Contains("\"Accepted Sender\"", Row(screen, 0));

            // Accepting removes the request, so the ignored sender moves up to row 0. That is why
            // both taps use position 0.
            screen = Until(phone, "tap-row eulaMessageRecyclerView 0 acceptButton", s => s.Contains("snackbar"));
            Assert.Contains("snackbar: You and Accepted Sender are now friends.", screen);
            screen = Until(phone, "tap-row eulaMessageRecyclerView 0 ignoreButton", s => s.Contains("was ignored"));
            Assert.Contains("snackbar: The friend request from Ignored Sender was ignored.", screen);

            Assert.True(Store.AreFriends(me, accepted));
            Assert.False(Store.AreFriends(me, ignored));
            // Both accept and ignore remove the request from the Store.
            Assert.DoesNotContain(Store.All("FriendRequests"), r => r.I("To") == me);
        }

        [Fact]
        public void InboxOpensMarksDeletesAndRestoresTheRightMessages()
        {
            var me = NewMember("Inbox", "Member");
            SendFriendRequest(NewMember("Pending", "Friend"), me);
            // Message returns the new MessageId, which the Inbox helper and the ad's container id
            // use.
            var older = Message(me, "Older club news");
            var newer = Message(me, "Newer club news");
            // An ad goes before the older message. Rows: the request, "view all", the newer message,
            // the ad, the older message, the request's message.
            Store.Add("Ads", new JsonObject { ["AdContainerId"] = $"messages-inline-native-before-{older}", ["BannerImageURL"] = "https://ads.example/inbox.png", ["LinkUrl"] = "https://shop.example/" });
            var phone = AppFixture.SignIn(UserName(me));

            var screen = phone.Execute("menu nav_notifications");
            Assert.Contains("\"Newer club news\"", Row(screen, 2));
            // The dump alone does not show the ad's view type, so RowView fetches the actual row
            // view.
            Assert.IsType<UI.AdView>(RowView(phone, "notificationRecyclerView", 3));

            phone.Execute("row notificationRecyclerView 2");
            Assert.IsType<NotificationActivity>(phone.Activity);
            Assert.Contains("notification_text (TextView) \"Newer club news\"", phone.Execute("wait"));
            // Leaving the opened message marks it read in the Store. Until polls for the flag
            // because the save runs in the background.
            Until(phone, "back", s => Inbox(newer).B("Read"));

            // After a long press, clickMarkAll toggles only the held row: it marks the older
            // message read here, and a second use marks the newer one unread again.
            phone.Execute("hold notificationRecyclerView 4");
            Until(phone, "menu clickMarkAll", s => Inbox(older).B("Read"));
            phone.Execute("hold notificationRecyclerView 2");
            Until(phone, "menu clickMarkAll", s => !Inbox(newer).B("Read"));
            // Toggling the newer message must leave the older one read.
            Assert.True(Inbox(older).B("Read"));

            // With no row held, the same menu item marks every message of this member read.
            Until(phone, "menu clickMarkAll", s => Store.All("Messages").Where(m => m.I("PassportId") == me).All(m => m.B("Read")));

            // Swiping row 4 (the older message) deletes it. The newer message must stay undeleted.
            screen = Until(phone, "swipe notificationRecyclerView 4 start", s => Inbox(older).B("Deleted"));
            Assert.DoesNotContain("Older club news", screen);
            Assert.False(Inbox(newer).B("Deleted"));
            // The snackbar's undo clears Deleted, and the message shows again.
            Until(phone, "snackbar", s => !Inbox(older).B("Deleted"));
            Assert.Contains("Older club news", phone.Execute("wait"));
        }

        [Fact]
        public void AFriendRequestIsAcceptedFromTheInbox()
        {
            var me = NewMember("Accepting", "Member");
            var sender = NewMember("Inbox", "Sender");
            SendFriendRequest(sender, me);
            var phone = AppFixture.SignIn(UserName(me));
            var screen = phone.Execute("menu nav_notifications");
            Assert.Contains("textview_notification_friend_request_name (TextView) \"Inbox Sender\"", screen);

            // The accept button sits inside the inbox row itself. Accepting removes the request
            // row from the inbox.
            screen = Until(phone, "tap-row notificationRecyclerView 0 button_notification_friend_request_accept", s => s.Contains("snackbar"));
            Assert.Contains("snackbar: You and Inbox Sender are now friends.", screen);
            Assert.DoesNotContain("textview_notification_friend_request_name", screen);
            Assert.True(Store.AreFriends(me, sender));
        }

        [Fact]
        public void AFriendRequestShowsInAnInboxWithNoMessages()
        {
            var me = NewMember("Quiet", "Member");
            // The request without its message, as after that message was deleted.
            Store.Add("FriendRequests", new JsonObject { ["FriendRequestId"] = Store.NextId(Store.All("FriendRequests"), "FriendRequestId"), ["From"] = NewMember("Only", "Request"), ["To"] = me });
            var phone = AppFixture.SignIn(UserName(me));

            var screen = phone.Execute("menu nav_notifications");
            Assert.Contains("textview_notification_friend_request_name (TextView) \"Only Request\"", screen);
            // The empty-inbox text must not show while a request is listed.
            Assert.DoesNotContain("noDataText", screen);
        }

        [Fact]
        public void MessageCategoriesAreSwitchedOffAndOn()
        {
            var me = NewMember("Settings", "Member");
            var phone = AppFixture.SignIn(UserName(me));
            phone.Execute("menu nav_notifications");
            var screen = phone.Execute("menu options_item_notifications_settings");
            // The settings menu item opens the message categories screen.
            Assert.IsType<CategoriesActivity>(phone.Activity);
            Assert.Contains("itemTitle (TextView) \"Surveys\"", screen);

            // The switch in the row at position 3 is expected to add type 4 to the member's
            // disabled types. Tapping it again removes the type. Each save is polled from the
            // Store.
            Until(phone, "tap-row list_categories 3 itemSwitch", s => Store.Member(me).Ints("DisabledMessageTypes").Contains(4));
            Until(phone, "tap-row list_categories 3 itemSwitch", s => !Store.Member(me).Ints("DisabledMessageTypes").Contains(4));
        }

        [Fact]
        public void CompetitionsListOpensALeaderboard()
        {
            var phone = AppFixture.SignIn("alice");
            var screen = phone.Execute("menu nav_competitions");
            Assert.IsType<CompetitionsListingActivity>(phone.Activity);
            // Takes the first quoted text in row 1 as the competition's name.
            var name = Regex.Match(screen, "row 1:\\s+[^\\n]*?\"([^\"]+)\"").Groups[1].Value;
            Assert.Matches("text_details \\(TextView\\) \"Mixed, round \\d+, \\d+ holes\"", Row(screen, 1));
            // Single throws if no stored competition has that name, or if more than one does.
            var competition = Store.All("Competitions").Single(c => c.S("Name") == name);

            phone.Execute("row recyclerView 1");
            var page = Assert.IsType<BrowseWebPageActivity>(phone.Activity);
            // The tapped competition opens a web page whose URL ends with the leaderboard path and
            // that competition's id.
            Assert.EndsWith($"/leaderboard/{competition.I("CompetitionId")}", page.Intent.GetStringExtra("solsavia.url"));
        }

        [Fact]
        public void SurveyFromTheInboxIsAnsweredAndCompleted()
        {
            var me = NewMember("Surveyed", "Member");
            // A message of type 4 with the "survey" kind and its payload. Opening it is expected
            // to start the survey.
            AccountEndpoints.Notify(me, null, 4, "How was your round?", "survey", "svy_5");
            var phone = AppFixture.SignIn(UserName(me));
            phone.Execute("menu nav_notifications");

            // Opening row 0 starts the survey screen at its first question.
            var screen = Until(phone, "row notificationRecyclerView 0", s => s.Contains("How stoked were you with the course today?"));
            Assert.IsType<StokOMeterActivity>(phone.Activity);
            // Answer 5 moves on to the pace-of-play question. Answer 2 then ends the survey.
            screen = Until(phone, "tap stokometer_answer_5", s => s.Contains("pace of play"));
            screen = Until(phone, "tap stokometer_answer_2", s => s.Contains("Thank you for your answers."));
            Assert.IsNotType<StokOMeterActivity>(phone.Activity);

            var interaction = Store.All("SurveyInteractions").Single(i => i.I("PassportId") == me);
            Assert.True(interaction.B("Completed"));
            // The two answers are stored as percentages: answer 5 becomes 100 and answer 2 becomes
            // 25.
            Assert.Equal(new int?[] { 100, 25 }, interaction.Objects("Answers").Select(a => a.In("StokedPercentage")));
        }

        private static int NewMember(string firstName, string lastName, params int[] friends)
        {
            // NextId yields a PassportId for the new member. The user name "member{id}" must match
            // UserName, and the shared Password lets SignIn log in.
            var id = Store.NextId(Store.All("Members"), "PassportId");
            Store.Add("Members", new JsonObject
            {
                ["PassportId"] = id, ["UserName"] = $"member{id}", ["Password"] = AppFixture.Password, ["FirstName"] = firstName, ["LastName"] = lastName,
                ["Gender"] = "Male", ["HandicapIndex"] = 18.2, ["Clubs"] = new JsonArray(),
            });
            // Each friendship is stored once, as the pair [new member, friend].
            foreach (var friend in friends)
                Store.A("Friendships").Add(new JsonArray(id, friend));
            return id;
        }

        private static string UserName(int passportId) => $"member{passportId}";

        /// <summary>
        /// Stores the request record and the inbox notification that goes with it. The inbox test
        /// for requests without messages stores only the record.
        /// </summary>
        private static void SendFriendRequest(int from, int to)
        {
            Store.Add("FriendRequests", new JsonObject { ["FriendRequestId"] = Store.NextId(Store.All("FriendRequests"), "FriendRequestId"), ["From"] = from, ["To"] = to });
            AccountEndpoints.Notify(to, from, FriendsMessageType, $"{Store.Name(Store.Member(from))} sent you a friend request.", "friend", from.ToString());
        }

        private static int Message(int to, string text)
        {
            AccountEndpoints.Notify(to, null, 3, text, null, null);
            // Relies on Notify appending the new message last in Messages.
            return Store.All("Messages").Last().I("MessageId");
        }

        /// <summary>
        /// Single throws when the id is absent, so a vanished message fails the test.
        /// </summary>
        private static JsonObject Inbox(int messageId) => Store.All("Messages").Single(m => m.I("MessageId") == messageId);

        /// <summary>The lines of a list row on the screen.</summary>
        private static string Row(string screen, int position)
        {
            // Finds the "row N:" line and returns the lines below it that are indented deeper. For
            // example, with "row 0:" at 4 spaces, the lines at 6 spaces are kept until the next
            // "row 1:" at 4. An absent row gives "".
            var lines = screen.Split('\n');
            var start = Array.FindIndex(lines, l => l.Trim() == $"row {position}:");
            var indent = start < 0 ? 0 : lines[start].Length - lines[start].TrimStart().Length;
            return start < 0 ? "" : string.Join("\n", lines.Skip(start + 1).TakeWhile(l => l.Length - l.TrimStart().Length > indent));
        }

        /// <summary>
        /// Counts view ids in the dump. The word boundary and the trailing " (" stop a longer id
        /// that merely contains this one from being counted.
        /// </summary>
        private static int Count(string screen, string id) => Regex.Matches(screen, $"\\b{id} \\(").Count;

        private static Android.Views.View RowView(Phone phone, string list, int position)
        {
            Android.Views.View row = null;
            // The lookup runs through Host.Run, resolves the list's id by its resource name, and
            // treats the list as IRows to index its row views.
            Android.StandIn.Host.Run(() => row = ((Android.StandIn.IRows)phone.Activity.FindViewById(Android.StandIn.Host.ResourceTable.IdOf("id", list))).Rows[position]);
            return row;
        }

        /// <summary>Runs the command, then waits for the app's background work (debounces, calls) until the screen meets the condition.</summary>
        private static string Until(Phone phone, string command, Func<string, bool> done)
        {
            var screen = phone.Execute(command);
            // Polls up to 100 times, 100 ms apart, so about ten seconds plus command time. The
            // final assert reports the command and the last screen when the condition never held.
            for (var i = 0; i < 100 && !done(screen); i++)
            {
                Thread.Sleep(100);
                screen = phone.Execute("wait");
            }
            Assert.True(done(screen), $"after {command}:\n{screen}");
            return screen;
        }
    }
}
