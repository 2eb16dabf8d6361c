/*
 * Tests the app shell end to end through scripted phones. The tests cover sign-in outcomes,
 * restoring the session from a data directory, the bottom tabs and the drawer, dashboard filters,
 * friends, web pages, password and profile changes, sign-out and push notifications. Each test
 * starts or signs in a phone through AppFixture, sends text commands with Phone.Execute and checks
 * the returned screen text. It also checks the top activity or its fragment, the external intents
 * Host records, and the server's Store. Fresh members from NewMember keep changes away from seed
 * data. SecurityManagerOf reads the app's own sign-in state from its container.
 */
using System.Text.RegularExpressions;
using Android.App;
using Android.StandIn;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Account;
using SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.MyGolf.Mobile.UI.Competitions;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.GreenFeePayments;
using SolsaVia.MyGolf.Mobile.UI.Login;
using SolsaVia.MyGolf.Mobile.UI.Notifications;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.MyGolf.Mobile.UI.Scores;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>
    /// The app shell from its start: sign-in, the main screen's tabs and drawer, the dashboard,
    /// about and web pages, password and profile, sign-out and push messages.
    /// </summary>
    [Collection("server")]
    public class ShellTests
    {
        [Fact]
        public void AStartOpensTheLoginScreen()
        {
            // Start boots without signing in. Screen returns the screen text, starting with the
            // activity name in brackets.
            var screen = AppFixture.Start().Screen();

            Assert.StartsWith("[LoginActivity]", screen);
            Assert.Contains("userNameField (EditText)", screen);
            Assert.Contains("loginButton (Button) \"Sign in\"", screen);
        }

        [Fact]
        public void AGoodPasswordOpensTheMainScreen()
        {
            var screen = AppFixture.SignIn("alice").Screen();

            Assert.StartsWith("[MainActivity]", screen);
            Assert.Contains("text_account (TextView) \"Alice Morgan\"", screen);
            // The email field shows the user name the member signed in with.
            Assert.Contains("text_email (TextView) \"alice\"", screen);
            Assert.Contains("nav_digitalmembercard \"Digital membership card\"", screen);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessage()
        {
            var phone = AppFixture.Start();
            phone.Execute("type userNameField alice");
            phone.Execute("type passwordField wrong");

            var screen = phone.Execute("tap loginButton");

            Assert.IsType<LoginActivity>(phone.Activity);
            Assert.Contains("dialog: \"The user name or password is incorrect.\"", screen);
            // After the failed attempt the password field is empty and shows its hint.
            Assert.Contains("passwordField (EditText) [hint", screen);
        }

        [Fact]
        public void AnEmptyFieldIsRefused()
        {
            var phone = AppFixture.Start();
            // The password is left empty.
            phone.Execute("type userNameField alice");

            var screen = phone.Execute("tap loginButton");

            Assert.IsType<LoginActivity>(phone.Activity);
            // The app refuses the attempt without a dialog and stays on the login screen.
            Assert.DoesNotContain("dialog:", screen);
            // The app's security manager confirms that no one is signed in.
            Assert.False(SecurityManagerOf(phone).User.Identity.IsAuthenticated);
        }

        [Fact]
        public void ARestartRestoresTheSession()
        {
            // Both starts share this directory, so the second one can find the saved session.
            var dataDir = Directory.CreateTempSubdirectory("mygolf-").FullName;
            AppFixture.SignIn("bryn", dataDir: dataDir);

            // A new start on the same directory opens the main screen directly.
            var screen = AppFixture.Start(dataDir).Screen();

            Assert.StartsWith("[MainActivity]", screen);
            Assert.Contains("text_profile_name (TextView) \"Bryn Davies\"", screen);
        }

        [Fact]
        public void EachBottomNavigationTabOpensItsScreen()
        {
            var phone = AppFixture.SignIn("alice");
            var tabs = new (string item, Type fragment)[]
            {
                ("navigation_bookings", typeof(ClubsFragment)),
                ("navigation_scorecards", typeof(ScorecardsDashboardFragment)),
                ("navigation_friends", typeof(FriendsFragment)),
                ("navigation_competitions", typeof(ClubEventsFragment)),
                ("navigation_dashboard", typeof(DashboardFragment)),
            };

            foreach (var (item, fragment) in tabs)
            {
                phone.Execute("menu " + item);
                // Fragments are looked up by their full type name as the tag. Tabs already visited
                // stay in the manager, so IsHidden shows which one is on screen.
                var shown = ((AndroidX.Fragment.App.FragmentActivity)phone.Activity).SupportFragmentManager.FindFragmentByTag(fragment.FullName);
                // The property pattern is false for null as well, so a missing fragment fails too.
                Assert.True(shown is { IsHidden: false }, $"{item} shows {fragment.Name}");
            }
        }

        [Fact]
        public void EachDrawerItemOpensItsScreen()
        {
            var phone = AppFixture.SignIn("alice");
            var items = new (string item, Type activity)[]
            {
                ("nav_myprofile", typeof(MyProfileActivity)),
                ("nav_changePassword", typeof(PasswordActivity)),
                ("nav_notifications", typeof(NotificationsActivity)),
                ("nav_categories", typeof(CategoriesActivity)),
                ("nav_friends", typeof(PlayerSearchActivity)),
                ("nav_gameandscorecards", typeof(ScorecardsDashboardFragment)),
                ("nav_competitions", typeof(CompetitionsListingActivity)),
                ("nav_courseSearch", typeof(CoursesActivity)),
                ("nav_receipts", typeof(ReceiptsFragment)),
                ("nav_memberBenefits", typeof(BrowseWebPageActivity)),
                ("nav_about", typeof(AboutActivity)),
            };

            // Some entries are fragments, which AssertShows finds inside a SecondaryActivity.
            foreach (var (item, screen) in items)
            {
                phone.Execute("menu " + item);
                AssertShows(phone, screen);
                // Back returns to the main screen, so the next drawer item is opened from there.
                phone.Execute("back");
                Assert.IsType<MainActivity>(phone.Activity);
            }

            // This item leaves the app. Host records the intent, and Last is the most recent one.
            phone.Execute("menu nav_bookTeeTimes");
            Assert.Equal("https://play.google.com/store/apps/details?id=com.example.teebooking", Host.ExternalIntents.Last().Data.ToString());
        }

        [Fact]
        public void TheDashboardShowsTheMembersProfileHandicapAndScores()
        {
            var screen = AppFixture.SignIn("alice").Screen();

            Assert.Contains("text_profile_name (TextView) \"Alice Morgan\"", screen);
            Assert.Contains("text_profile_handicap (TextView) \"Handicap index 12.4\"", screen);
            Assert.Contains("text_profile_club (TextView) \"Cardiff Bay Golf Club\"", screen);
            Assert.Contains("text_total_scores (TextView) \"Scores: 6\"", screen);
            // The expected date is today minus 40 days in the invariant culture, because seed
            // dates are relative to today. The regex escapes the parentheses and allows any
            // whitespace between a row's fields.
            Assert.Matches($"row 8:\\s+date_textView \\(TextView\\) \"{DateTime.Today.AddDays(-40).ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture)} Bay Course\"\\s+score_textView \\(ScoreTextView\\) \"88\"", screen);
        }

        [Fact]
        public void TheFacilityAndHolesFiltersChangeTheList()
        {
            var phone = AppFixture.SignIn("alice");

            // Row 1 of the dashboard holds the filter buttons; this one opens the list of hole
            // options.
            var screen = phone.Execute("tap-row dashboard_recycler_view 1 button_filter_holes");
            Assert.Contains("clubTypeCourseName (TextView) \"9 Holes\"", screen);
            // Option 0 selects nine holes, leaving one score, played 20 days ago.
            screen = phone.Execute("row list_options 0");
            Assert.Contains("button_filter_holes (Button) \"9 holes\"", screen);
            Assert.Contains("text_total_scores (TextView) \"Scores: 1\"", screen);
            Assert.Contains($"date_textView (TextView) \"{DateTime.Today.AddDays(-20).ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture)} ", screen);
            // The holes on offer are still those of all the member's scores.
            Assert.Contains("\"18 Holes\"", phone.Execute("tap-row dashboard_recycler_view 1 button_filter_holes"));
            // Back closes the hole options.
            phone.Execute("back");

            screen = phone.Execute("tap-row dashboard_recycler_view 1 button_filter_facility_type");
            Assert.Contains("clubTypeCourseName (TextView) \"Par 3 course\"", screen);
            // Option 1 of the facility list selects the par 3 course. The holes filter goes back
            // to all holes, and no scores match.
            screen = phone.Execute("row list_options 1");
            Assert.Contains("button_filter_facility_type (Button) \"Par 3 course\"", screen);
            Assert.Contains("button_filter_holes (Button) \"All holes\"", screen);
            Assert.Contains("text_total_scores (TextView) \"Scores: 0\"", screen);
        }

        [Fact]
        public void AnotherPlayersDashboardOpensWithUnfriendAndFriend()
        {
            var ann = AppFixture.NewMember("Ann", "Shell");
            // The second member is created with the first member's id, which puts him at row 0 of
            // the first member's friends.
            var ben = AppFixture.NewMember("Ben", "Shell", ann);
            var phone = AppFixture.SignIn(AppFixture.UserName(ann));
            phone.Execute("menu navigation_friends");

            var screen = phone.Execute("row friendRecyclerView 0");
            Assert.IsType<DashboardActivity>(phone.Activity);
            Assert.Contains("text_profile_name (TextView) \"Ben Shell\"", screen);

            // On a friend's dashboard this menu item removes the friendship.
            screen = phone.Execute("menu menu_friend");
            Assert.Contains("snackbar: Removing Ben Shell from your friends. [Undo]", screen);
            // The removal is sent when the undo snackbar times out (3 s).
            Thread.Sleep(3500);
            // The "wait" command lets the timed removal run before the store is checked.
            phone.Execute("wait");
            Assert.False(AreFriends(ann, ben));

            // With the friendship gone, the same menu item sends a friend request.
            screen = phone.Execute("menu menu_friend");
            Assert.Contains("snackbar: Friend request sent to Ben Shell.", screen);
            Assert.Contains(Store.All("FriendRequests"), r => r.I("From") == ann && r.I("To") == ben);
        }

        [Fact]
        public void AFriendRequestIsAcceptedOnTheRequestersDashboard()
        {
            var cai = AppFixture.NewMember("Cai", "Shell");
            var dee = AppFixture.NewMember("Dee", "Shell");
            var phone = AppFixture.SignIn(AppFixture.UserName(cai));
            // The pending request is written to the store after sign-in and before the push that
            // refers to it.
            Store.Add("FriendRequests", new System.Text.Json.Nodes.JsonObject { ["FriendRequestId"] = Store.NextId(Store.All("FriendRequests"), "FriendRequestId"), ["From"] = dee, ["To"] = cai });

            var screen = phone.Execute($"push type=friend friendId={dee} title=Friends body=\"Dee wants to be friends\"");
            // Opening the notification shows the requester's dashboard with the request.
            screen = phone.Execute("notification " + dee);
            Assert.Contains("text_friend_request (TextView) \"Dee Shell wants to be your friend.\"", screen);

            // The accept button is in row 1 of that dashboard.
            screen = phone.Execute("tap-row dashboard_recycler_view 1 button_accept_friend_request");
            Assert.Contains("snackbar: You and Dee Shell are now friends.", screen);
            Assert.DoesNotContain("text_friend_request", screen);
            // The accepted request is stored as a friendship.
            Assert.True(AreFriends(cai, dee));
        }

        [Fact]
        public void AnEventRegistrationOnTheDashboardCreatesAScorecard()
        {
            // England's app books tee times, so its dashboard has the bookings segment.
            var phone = AppFixture.SignIn("alice", manifestPath: AppFixture.ManifestFor("England"));
            // Switching row 1 to its bookings segment brings up the booking rows.
            var screen = phone.Execute("tap-row dashboard_recycler_view 1 button_segment_bookings");
            Assert.Contains("button_segment_bookings", screen);

            // Row 3 opens a booking's dialog, which offers to create a scorecard.
            phone.Execute("row dashboard_recycler_view 3");
            screen = phone.Execute("tap dialogFragmentManageBookingCreateScorecard");

            // The card opens in a SecondaryActivity, whose intent carries the registration and
            // club ids as strings.
            var secondary = Assert.IsType<SecondaryActivity>(phone.Activity);
            Assert.IsType<MemberScorecardDetailFragment>(secondary.SupportFragmentManager.FindFragmentByTag(typeof(MemberScorecardDetailFragment).FullName));
            Assert.Equal("3003", secondary.Intent.GetStringExtra("solsavia.eventRegistrationId"));
            Assert.Equal("1", secondary.Intent.GetStringExtra("solsavia.scorecard.restrictedToClubId"));
        }

        [Fact]
        public void AboutAndTheInAppWebPage()
        {
            var phone = AppFixture.SignIn("alice");

            var screen = phone.Execute("menu nav_about");
            Assert.StartsWith("[AboutActivity] About Sample Union", screen);
            // The about page is loaded in the in-app web view.
            Assert.Contains("webView (WebView) https://localhost:5001/about \"About the union", screen);

            phone.Execute("back");
            screen = phone.Execute("menu nav_memberBenefits");
            Assert.StartsWith("[BrowseWebPageActivity] Member benefits", screen);
            // The page is sent the member's token, so it knows who is asking.
            Assert.Contains("WebPage (WebView) https://localhost:5001/benefits \"Member benefits Benefits for Alice:", screen);
        }

        [Fact]
        public void TheLoginAndDrawerLinksOpenTheUnionSitesPages()
        {
            // Another union than the manifest's: England's drawer also has My clubs.
            var phone = AppFixture.Start(manifestPath: AppFixture.ManifestFor("England"));
            // These links open outside the app, so each one is checked through the intent Host
            // records.
            phone.Execute("tap passwordButton");
            Assert.Equal("https://localhost:5001/p/app-mygolf/forgot-password", Host.ExternalIntents.Last().Data.ToString());
            phone.Execute("tap signUpButton");
            Assert.Equal("https://localhost:5001/p/app-mygolf/register", Host.ExternalIntents.Last().Data.ToString());

            // This phone came from Start, so the sign-in is done by hand.
            phone.Execute("type userNameField alice");
            phone.Execute("type passwordField " + AppFixture.Password);
            phone.Execute("tap loginButton");
            phone.Execute("menu nav_feedbackForm");
            Assert.Equal("https://localhost:5001/feedback", Host.ExternalIntents.Last().Data.ToString());
            // My clubs opens inside the app, unlike the feedback form.
            Assert.Contains("WebPage (WebView) https://localhost:5001/clubs \"My clubs Cardiff Bay Golf Club\"", phone.Execute("menu nav_membershipClubs"));
            phone.Execute("back");
            Assert.Contains("webView (WebView) https://localhost:5001/about \"About the union", phone.Execute("menu nav_about"));
        }

        [Fact]
        public void ChangePassword()
        {
            // A fresh member, so changing the password leaves seed members' passwords alone.
            var member = AppFixture.UserName(AppFixture.NewMember("Eve", "Shell"));
            var phone = AppFixture.SignIn(member);
            phone.Execute("menu nav_changePassword");
            // A wrong current password with a valid new one.
            phone.Execute("type currentPasswordField nope");
            phone.Execute("type newPasswordField golf5678");

            var screen = phone.Execute("tap changePasswordButton");
            // The refused change stays on the password screen with the server's message.
            Assert.IsType<PasswordActivity>(phone.Activity);
            Assert.Contains("snackbar: The current password is incorrect.", screen);

            // Only the current password is typed again; the new one is still in its field.
            phone.Execute("type currentPasswordField " + AppFixture.Password);
            screen = phone.Execute("tap changePasswordButton");
            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Contains("toast: Your password has been changed.", screen);

            // Sign out first, so the next sign-in has to use the new password.
            phone.Execute("menu nav_logout");
            // The sign-in with the new password is the check.
            AppFixture.SignIn(member, "golf5678");
        }

        [Fact]
        public void MyProfileSavesTheContactDetails()
        {
            var id = AppFixture.NewMember("Fay", "Shell");
            var phone = AppFixture.SignIn(AppFixture.UserName(id));
            var screen = phone.Execute("menu nav_myprofile");
            Assert.Contains("text_profile_name (TextView) \"Fay Shell\"", screen);

            phone.Execute("type emailField fay@example.org");
            phone.Execute("type cityField Swansea");
            screen = phone.Execute("tap saveButton");

            Assert.Contains("toast: Your profile has been saved.", screen);
            // The server's store holds the new email and city.
            Assert.Equal("fay@example.org", Store.Member(id).S("Email"));
            Assert.Equal("Swansea", Store.Member(id).S("City"));
            // The app's signed-in profile is updated as well, not only the server.
            Assert.Equal("fay@example.org", SecurityManagerOf(phone).User.Profile.Email);
            // Reopening the profile shows the saved city.
            screen = phone.Execute("menu nav_myprofile");
            Assert.Contains("cityField (EditText) \"Swansea\"", screen);
        }

        [Fact]
        public void SignOutReturnsToTheLoginScreen()
        {
            var dataDir = Directory.CreateTempSubdirectory("mygolf-").FullName;
            var phone = AppFixture.SignIn("carys", dataDir: dataDir);

            // Signing out lands on the login screen with empty fields.
            var screen = phone.Execute("menu nav_logout");
            Assert.IsType<LoginActivity>(phone.Activity);
            Assert.Contains("userNameField (EditText) [hint", screen);

            // The signed-in screens are gone, and a restart stays signed out.
            Assert.StartsWith("[no activity]", phone.Execute("back"));
            // A restart on the same data directory stays on the login screen, so the session was
            // cleared.
            Assert.StartsWith("[LoginActivity]", AppFixture.Start(dataDir).Screen());
        }

        [Fact]
        public void APushMessageOfEachTypeOpensItsScreen()
        {
            var phone = AppFixture.SignIn("alice");
            // Each entry gives the push data, the id its notification is posted under, and the
            // screen it should open.
            var pushes = new (string data, int id, Type screen)[]
            {
                ("type=score scoreId=1", 1, typeof(ScorecardActivity)),
                ("type=friend friendId=1002", 1002, typeof(DashboardActivity)),
                ("type=verifyScoreRequest scorecardId=7", 7, typeof(NotificationsFragment)),
                ("type=scorecardCreated scorecardId=8", 8, typeof(ScorecardsDashboardFragment)),
            };

            foreach (var (data, id, screen) in pushes)
            {
                phone.Execute($"push {data} title=MyGolf body=\"{data}\"");
                // Notifications are indexed by the id each push was posted under.
                var notification = NotificationManager.FromContext(phone.Application).Notifications[id];
                // Posted on the channel the app created, or Android would drop it.
                Assert.NotNull(NotificationManager.FromContext(phone.Application).GetNotificationChannel(notification.ChannelId));
                // The notification text is the push body, which here repeats its data.
                Assert.Equal(data, notification.Text);

                // The "notification" command opens the notification with that id.
                phone.Execute("notification " + id);
                AssertShows(phone, screen);
                // Back returns to the main screen before the next push.
                phone.Execute("back");
            }

            // A survey opens nothing; an untyped message is not shown while the app is in front,
            // and opens the app when it is not.
            phone.Execute("push type=survey scoreId=3 title=Survey body=Rate");
            // The survey is posted under id 0 without a content intent, so tapping it opens
            // nothing.
            Assert.Null(NotificationManager.FromContext(phone.Application).Notifications[0].ContentIntent);
            phone.Execute("push title=News body=Untyped");
            // While the app is in front, the untyped push is not posted, so slot 0 keeps other
            // text.
            Assert.NotEqual("Untyped", NotificationManager.FromContext(phone.Application).Notifications[0].Text);
            // Back from the main screen leaves no activity, putting the app in the background.
            Assert.StartsWith("[no activity]", phone.Execute("back"));
            // With the app in the background, the same push is posted and opens the main screen.
            phone.Execute("push title=News body=Untyped");
            phone.Execute("notification 0");
            Assert.IsType<MainActivity>(phone.Activity);
        }

        /// <summary>The activity on top is that screen, or a SecondaryActivity hosting that fragment.</summary>
        private static void AssertShows(Phone phone, Type screen)
        {
            // This is an exact type check, so a subclass of SecondaryActivity goes the other way.
            if (phone.Activity.GetType() == typeof(SecondaryActivity))
                Assert.IsType(screen, ((SecondaryActivity)phone.Activity).SupportFragmentManager.FindFragmentByTag(screen.FullName));
            else
                Assert.IsType(screen, phone.Activity);
        }

        /// <summary>
        /// Resolves the security manager from the phone's Autofac container through
        /// AppStartTests.Container.
        /// </summary>
        private static SolsaVia.Security.ISecurityManager SecurityManagerOf(Phone phone) =>
            Autofac.ResolutionExtensions.Resolve<SolsaVia.Security.ISecurityManager>(AppStartTests.Container(phone));

        /// <summary>
        /// Friendships is an array of id pairs. Both sides are sorted, so a pair stored in either
        /// order matches, and entries that are not arrays are skipped.
        /// </summary>
        private static bool AreFriends(int a, int b) =>
            Store.A("Friendships").OfType<System.Text.Json.Nodes.JsonArray>().Any(f => f.Select(x => (int)x).OrderBy(x => x).SequenceEqual(new[] { a, b }.OrderBy(x => x)));
    }
}
