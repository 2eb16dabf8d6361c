/*
 * Drives the app through scripted phones to test scorecards. The tests cover creating a card,
 * round setup, scoring hole by hole, the card summary, signing and submitting, the attester's
 * review and the scorecards dashboard. Each test signs a seed or fresh member in and sends text
 * commands through Phone.Execute, which returns the screen as text. It then asserts on that text,
 * or on views read directly through Host. The private helpers find rows and views by resource id,
 * so a test can turn a visible label into the row position that a "row" or "tap-row" command
 * needs. Some tests change the server's Store before signing in, so the app loads the changed
 * data.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>
    /// The digital scorecard from the app's start: each seed member has today's card for one job
    /// (stubs/Server/seed.json), so the tests do not depend on each other.
    /// </summary>
    [Collection("server")]
    public class ScorecardsTests
    {
        /// <summary>Signed in on the Game and Scorecards tab.</summary>
        private static Phone Scorecards(string user, Phone phone = null)
        {
            // A phone passed in, such as one signed in under England's profile, is reused as it
            // is; only when none is given does the default sign-in run.
            phone ??= AppFixture.SignIn(user);
            // The "menu" command selects the bottom-navigation item with that id.
            phone.Execute("menu navigation_scorecards");
            return phone;
        }

        /// <summary>Signed in with another union's profile: England's shows player statistics.</summary>
        private static Phone SignInWithEnglandsProfile(string user)
        {
            // Each call gets its own temporary directory, so the patched manifest never overwrites
            // the one next to the test assembly and two phones never share data.
            var dir = Directory.CreateTempSubdirectory("mygolf-").FullName;
            // The manifest copied to the test output is the starting point, so every other setting
            // stays as shipped.
            var manifest = System.Xml.Linq.XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
            // The manifest's attributes live in the android XML namespace, so unqualified
            // attribute names would not match.
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            // Single throws unless exactly one meta-data name ends with ".country"; only that
            // value is replaced.
            manifest.Descendants("meta-data").Single(m => ((string)m.Attribute(android + "name")).EndsWith(".country")).SetAttributeValue(android + "value", "England");
            manifest.Save(Path.Combine(dir, "AndroidManifest.xml"));
            // The one directory serves as the phone's data directory and also holds the patched
            // manifest it reads.
            var phone = new Phone(dir, Path.Combine(dir, "AndroidManifest.xml"));
            // The phone must boot before typing, because the sign-in fields exist only once the
            // login screen is up.
            phone.Boot();
            // This phone is not signed in by AppFixture, so the credentials are typed by hand. No
            // assertion follows, so a failed sign-in shows up only in the caller's next command.
            phone.Execute($"type userNameField {user}");
            phone.Execute($"type passwordField {AppFixture.Password}");
            phone.Execute("tap loginButton");
            return phone;
        }

        /// <summary>
        /// Reads a view of the top activity by id name. The cast throws if the view has another
        /// type, and the result is null if no view has that id.
        /// </summary>
        private static T View<T>(string id) where T : View
        {
            T view = null;
            // The lambda runs through Host.Run, and the captured local carries the view back out.
            Host.Run(() => view = (T)Host.TopActivity.FindViewById(Host.ResourceTable.IdOf("id", id)));
            return view;
        }

        /// <summary>
        /// The list view must implement IRows. ToList takes a snapshot, so the positions stay fixed
        /// while later commands change the screen.
        /// </summary>
        private static List<View> Rows(string list)
        {
            List<View> rows = null;
            Host.Run(() => rows = ((IRows)Host.TopActivity.FindViewById(Host.ResourceTable.IdOf("id", list))).Rows.ToList());
            return rows;
        }

        /// <summary>The position of the first row of a list that shows the text.</summary>
        private static int Row(string list, string text)
        {
            // FindIndex gives -1 when no row matches, and the assert turns that into a message
            // naming the list and text. Matching is by substring, so the first of several rows
            // wins: searching "Hole 1" would also match a row showing "Hole 10".
            var position = Rows(list).FindIndex(row => Shows(row, text));
            Assert.True(position >= 0, $"no row of {list} shows {text}");
            return position;
        }

        /// <summary>The position of the first row whose view of that id shows just the text.</summary>
        private static int Row(string list, string id, string text)
        {
            // This lookup compares one child's text exactly, so "1" finds only the row for hole 1,
            // not 10 or 12. Text returns null when the row has no such TextView, and the ?. turns
            // that into a non-match.
            var position = Rows(list).FindIndex(row => Text(row, id)?.Text == text);
            Assert.True(position >= 0, $"no row of {list} has {id} {text}");
            return position;
        }

        /// <summary>Picks a club's course on the new-card screen by a course search.</summary>
        private static string ChooseCourse(Phone phone, string search, string course)
        {
            // The order matters: the tap opens the search screen, the key command submits the
            // typed search, and only then is the result list read for the course's position.
            phone.Execute("tap selectClubCourseText");
            phone.Execute($"type searchField {search}");
            phone.Execute("key searchField");
            // Returns the screen after the pick, so callers can assert on the new-card screen.
            return phone.Execute($"row list {Row("list", course)}");
        }

        /// <summary>Picks a marker on the new-card screen.</summary>
        private static void ChooseMarker(Phone phone, string marker)
        {
            // The position is computed only after the tap has opened the marker list.
            phone.Execute("tap selectMarkerEditText");
            phone.Execute($"row clubRecyclerView {Row("clubRecyclerView", marker)}");
        }

        /// <summary>
        /// The "as" cast gives null for a missing or non-text view instead of throwing.
        /// </summary>
        private static TextView Text(View row, string id) => row.FindViewById(Host.ResourceTable.IdOf("id", id)) as TextView;

        /// <summary>
        /// A depth-first search: a TextView (EditText and Button included) matches on a substring,
        /// and a ViewGroup matches if any descendant does.
        /// </summary>
        private static bool Shows(View view, string text) =>
            view is TextView field && field.Text.Contains(text) || view is ViewGroup group && Enumerable.Range(0, group.ChildCount).Any(i => Shows(group.GetChildAt(i), text));

        [Fact]
        public void AnActivationCodeIsCheckedFromSixCharactersAndOpensTheClubsNewScorecard()
        {
            // Eleri is at Cardiff Bay, where she is not a member: the footer checks her in.
            Host.Location = new Android.Locations.Location("gps") { Latitude = 51.4635, Longitude = -3.164 };
            // Host.Location is shared by every test in the collection, so the finally block clears
            // it even when an assertion fails.
            try
            {
                var phone = Scorecards("eleri");
                // At this location the member is not at one of her clubs, so the footer button
                // offers check-in instead of a new card.
                Assert.Contains("Check in", phone.Execute("tap manage_scorecard_button"));

                // "BAY" has three characters, fewer than six, so no check is made and no error
                // snackbar appears.
                Assert.DoesNotContain("snackbar: That activation code is not valid.", phone.Execute("type ActivationCodeEditText BAY"));
                // "WRONG1" reaches six characters, so it is checked and refused.
                Assert.Contains("snackbar: That activation code is not valid.", phone.Execute("type ActivationCodeEditText WRONG1"));
                // The accepted code fills in the club and locks its field.
                Assert.Contains("selectClubCourseText (TextView) \"Cardiff Bay Golf Club\" [disabled]", phone.Execute("type ActivationCodeEditText BAY2024"));

                ChooseMarker(phone, "Red (Bay Course)");
                phone.Execute("tap saveButton");
                // Save asks for confirmation, and the positive button accepts it.
                var screen = phone.Execute("dialog positive");
                Assert.IsType<MainActivity>(phone.Activity);
                Assert.Contains("clubName (TextView) \"Cardiff Bay Golf Club\"", screen);
            }
            finally
            {
                // Clears the location so later tests see none.
                Host.Location = null;
            }
        }

        [Fact]
        public void ANewScorecardTakesTheChosenClubCourseMarkerAndCompetition()
        {
            var phone = Scorecards("alice");
            phone.Execute("tap manage_scorecard_button");
            ChooseCourse(phone, "Cardiff", "Bay Course");
            ChooseMarker(phone, "Red (Bay Course)");
            // The competition is found by substring, and tapping its row ticks the player's
            // checkbox.
            Assert.Contains("playerCheckBox (CheckBox) [checked]", phone.Execute($"row competitionsRecycler {Row("competitionsRecycler", "Daily Pairs Stableford")}"));

            phone.Execute("tap saveButton");
            var screen = phone.Execute("dialog positive");

            Assert.IsType<MainActivity>(phone.Activity);
            // The card row is found by its exact course name, so a longer name containing it
            // cannot match.
            var card = Rows("scorecardsRecyclerView")[Row("scorecardsRecyclerView", "courseName", "Bay Course")];
            // The marker_hole field joins the hole count and the marker colour.
            Assert.Equal("18H Red", Text(card, "marker_hole").Text);
            // The competitions field ends in 1, matching the one competition ticked above.
            Assert.EndsWith("1", Text(card, "competitions").Text);
        }

        [Fact]
        public void AnotherClubClearsTheMarkerChosenAndOffersItsOwnMarkers()
        {
            // A fresh member, so the card saved here never changes a seed member's cards.
            var id = AppFixture.NewMember("Changing", "Clubs");
            // The clubs are replaced before sign-in, so the app loads a single home club with
            // ClubId 2.
            Store.Member(id)["Clubs"] = JsonNode.Parse("[{\"ClubId\": 2, \"IsHomeClub\": true}]");
            var phone = Scorecards(AppFixture.UserName(id));
            phone.Execute("tap manage_scorecard_button");
            ChooseCourse(phone, "Cardiff", "Bay Course");
            ChooseMarker(phone, "Red (Bay Course)");

            // Choosing another club's course sets the marker field back to its prompt.
            Assert.Contains("selectMarkerEditText (TextView) \"Choose a marker\"", ChooseCourse(phone, "Snowdon", "Summit Course"));
            // Save stays disabled until a marker is chosen again.
            Assert.False(View<Button>("saveButton").Enabled);

            ChooseMarker(phone, "White (Summit Course)");
            phone.Execute("tap saveButton");
            phone.Execute("dialog positive");
            // The check is made on the server's store: the saved card belongs to the new member
            // and carries ClubId 2, the club of the second course.
            Assert.Contains(Store.All("Scorecards"), card => card.I("PassportId") == id && card.I("ClubId") == 2);
        }

        [Fact]
        public void RoundSetupSavesTheStartTeeSideMatchAndPartnerAndStartsScoring()
        {
            var phone = Scorecards("carys");
            // Opening a card that is already under way leads to its round setup.
            var screen = phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Summit Course")}");
            Assert.Contains("competitionName (TextView) \"Midweek Medal\"", screen);

            // The start tee spinner is set to hole 10, which the scoring screen later opens on.
            phone.Execute($"row StartingHoleSpinner {Row("StartingHoleSpinner", "Hole 10")}");
            phone.Execute("tap SideMatchSwitch");
            // The "Add a playing partner" row opens the player picker.
            phone.Execute($"row RoundSetupRecyclerView {Row("RoundSetupRecyclerView", "Add a playing partner")}");
            // Picking a player adds them to the card at once.
            Assert.Contains("playerText (TextView) \"Alice Morgan\"", phone.Execute($"row playerList {Row("playerList", "Alice Morgan")}"));
            // Alice is on the card, though not saved yet: she is not offered again.
            Assert.DoesNotContain("Alice Morgan", phone.Execute($"row RoundSetupRecyclerView {Row("RoundSetupRecyclerView", "Add a playing partner")}"));
            // Back closes the picker before the round is saved.
            phone.Execute("back");
            // This id has a capital S and is a different view from the new-card saveButton, since
            // ids are case-sensitive.
            screen = phone.Execute("tap SaveButton");

            // Saving starts scoring on the chosen tee, with the partner listed and the side match
            // level.
            Assert.IsType<ScoreEntryViewPagerActivity>(phone.Activity);
            Assert.Contains("hole (TextView) \"Hole 10\"", screen);
            Assert.Contains("name_text (TextView) \"Alice Morgan\"", screen);
            Assert.Contains("match_status_text (TextView) \"All square\"", screen);
        }

        [Fact]
        public void ATeamIsMadeForATeamCompetitionFromThePlayingPartners()
        {
            var phone = Scorecards("bryn");
            phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Summit Course")}");
            // The "tap-row" command taps the editTeam child inside the competition's row, not the
            // row itself.
            var screen = phone.Execute($"tap-row RoundSetupRecyclerView {Row("RoundSetupRecyclerView", "Greensomes")} editTeam");
            // The team's Save button stays disabled until a partner is picked.
            Assert.Contains("button_save (Button) \"Save\" [disabled]", screen);

            // Picking a partner fills in the team name from both players' surnames, joined by a
            // plus sign.
            Assert.Contains("editText_teamName (EditText) \"Davies+Morgan\"", phone.Execute($"row recyclerView {Row("recyclerView", "Alice Morgan")}"));
            screen = phone.Execute("tap button_save");

            Assert.Contains("teamName (TextView) \"Davies+Morgan\"", screen);
        }

        [Fact]
        public void ScoresStatsAndTheSideMatchAreEnteredHoleByHoleAndSaved()
        {
            // The England phone is passed in, so the statistics tab is present on the scoring
            // screen.
            var phone = Scorecards("dylan", SignInWithEnglandsProfile("dylan"));
            phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Pembroke Links")}");
            // A card opens on hole 1, and the first "next" moves to hole 2.
            Assert.Contains("hole (TextView) \"Hole 2\"", phone.Execute("tap button_next"));

            // The rows are addressed by position: row 0 is the signed-in player, row 3 holds the
            // other player's options and row 4 holds the side-match choice.
            Assert.Contains("score_field (EditText) \"5\"", phone.Execute("tap-row score_input_recycler_view 0 plus_button"));
            Assert.Contains("dialog: \"Gareth Price, hole 2\"", phone.Execute("tap-row score_input_recycler_view 3 hole_options_button"));
            // The pickup enters that player's score for the hole, shown here as 8.
            Assert.Contains("score_field (EditText) \"8\"", phone.Execute("tap pickupButton"));
            // Winning hole 2 through the radio button puts the side match 1 up.
            Assert.Contains("match_status_text (TextView) \"1 up\"", phone.Execute("tap-row score_input_recycler_view 4 one_up_radio"));
            phone.Execute("tap tab_radio_stats");
            phone.Execute("tap miss_button");
            phone.Execute("tap fairway_lie_left_button");
            // Two taps on the putt plus button give 2 putts.
            phone.Execute("tap putt_plus_button");
            Assert.Contains("putts_edittext (EditText) \"2\"", phone.Execute("tap putt_plus_button"));
            // Moving on to hole 3 stores hole 2's scores and stats.
            Assert.Contains("hole (TextView) \"Hole 3\"", phone.Execute("tap button_next"));

            // The card as the server now has it.
            phone.Execute("menu more_menu");
            phone.Execute("tap button_view_scorecard");
            // The exact-text lookup finds hole "2" and not hole 12.
            var hole2 = Rows("summaryRecyclerView")[Row("summaryRecyclerView", "hole", "2")];
            // Comparing tuples reports all three values in one failure message.
            Assert.Equal(("5", "8", "1 up Won"), (Text(hole2, "gross").Text, Text(hole2, "gross2").Text, Text(hole2, "sidematch").Text));
            phone.Execute("tap summaryStatsTab");
            // The rows are read again, because switching tabs rebinds the list with stats columns.
            Assert.Equal("2", Text(Rows("summaryRecyclerView")[Row("summaryRecyclerView", "hole", "2")], "putts").Text);
        }

        [Fact]
        public void TheCardSummaryLeadsBackToAHoleAndTheLeaderboardShowsTheCompetition()
        {
            var phone = Scorecards("dylan");
            phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Pembroke Links")}");
            phone.Execute("menu more_menu");
            var screen = phone.Execute("tap button_view_scorecard");
            Assert.Contains("player1 (TextView) \"Dylan Hughes\"", screen);
            Assert.Contains("player2 (TextView) \"Gareth Price\"", screen);
            var hole1 = Rows("summaryRecyclerView")[Row("summaryRecyclerView", "hole", "1")];
            // The gross scores for the card's two players on hole 1.
            Assert.Equal(("5", "4"), (Text(hole1, "gross").Text, Text(hole1, "gross2").Text));

            // Tapping hole 3 goes back to scoring on hole 3.
            screen = phone.Execute($"row summaryRecyclerView {Row("summaryRecyclerView", "hole", "3")}");
            // Tapping a summary row goes back to the scoring pager.
            Assert.IsType<ScoreEntryViewPagerActivity>(phone.Activity);
            Assert.Contains("hole (TextView) \"Hole 3\"", screen);

            phone.Execute("menu more_menu");
            Assert.Contains("Links Stableford", phone.Execute("tap button_leaderboard"));
            // The leaderboard web view's URL ends with the competition's path.
            Assert.EndsWith("/leaderboard/508", View<Android.Webkit.WebView>("leaderboardWebView").Url);
        }

        [Fact]
        public void TheRoundIsSignedAndSubmittedWithARegisteredAttester()
        {
            // England's profile asks for the attester's passport id, so the attester is searched for.
            var phone = Scorecards("fionn", SignInWithEnglandsProfile("fionn"));
            // The Parkland card is found by substring.
            phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Parkland Course")}");
            // Seventeen "next" taps move from hole 1 to hole 18.
            for (var hole = 1; hole < 18; hole++)
                phone.Execute("tap button_next");
            Assert.Contains("Sign and submit", phone.Execute("tap confirm_scores_button"));

            // The player signs on the pad in row 1 of the sign-and-submit list.
            phone.Execute("tap-row recycler_view 1 signaturePad");
            // Under this profile the attester is chosen through a player search, not typed in.
            phone.Execute("tap attester_text_view");
            phone.Execute("type searchText bryn");
            phone.Execute("tap searchButton");
            // Picking the search result puts the attester's name on the sign-off screen.
            Assert.Contains("attester_text_view (TextView) \"Bryn Davies\"", phone.Execute($"row playerList {Row("playerList", "Bryn Davies")}"));
            Assert.Contains("dialog: \"Scorecard\" \"Your scores were submitted.\"", phone.Execute("tap button_submit"));

            // Dismissing the confirmation returns to the main screen, which now offers a reminder
            // to the attester.
            var screen = phone.Execute("dialog OK");
            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Contains("Send a reminder to Bryn Davies", screen);
        }

        [Fact]
        public void TheRoundIsSignedAndSubmittedWithATypedAttester()
        {
            // The manifest as shipped (Wales) has the attester typed in. A member of its own has a
            // scored card under way (alice's 7001 again).
            var me = AppFixture.NewMember("Typed", "Attester");
            // The copy leaves card 7001 in the store untouched. The signature, attester and
            // verification keys are removed, so the copy starts unsigned.
            var card = (JsonObject)Store.All("Scorecards").Single(c => c.I("Id") == 7001).Copy();
            foreach (var key in new[] { "PlayerSignature", "AttesterName", "AttesterPassportId", "Verified" })
                card.Remove(key);
            // NextId gives an id not yet used among the stored cards.
            card["Id"] = Store.NextId(Store.All("Scorecards"), "Id");
            // Both the card and its first entry are moved to the new member, so the card appears
            // as his own.
            card["PassportId"] = me;
            card["Entries"][0]["PassportId"] = me;
            // An Active status makes the card appear among those under way.
            card["Status"] = "Active";
            // The card is added before sign-in, so the dashboard loads it.
            Store.Add("Scorecards", card);
            var phone = Scorecards(AppFixture.UserName(me));
            phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Bay Course")}");
            // Seventeen taps reach hole 18, as in the registered-attester test.
            for (var hole = 1; hole < 18; hole++)
                phone.Execute("tap button_next");
            phone.Execute("tap confirm_scores_button");
            phone.Execute("tap-row recycler_view 1 signaturePad");
            // The typed attester name is what the dashboard later shows as awaited.
            phone.Execute("type attester_field Gwen Thomas");

            // Before the attester signs, one dialog says so.
            var screen = phone.Execute("tap button_submit");
            // The multiline "^dialog:" pattern counts dialogs shown on the screen, and Single
            // fails if a second one is stacked on the first.
            Assert.Single(Regex.Matches(screen, "^dialog:", RegexOptions.Multiline));
            Assert.Contains("dialog: \"Sign and submit\" \"Attester signature is required.\"", screen);
            phone.Execute("dialog OK");

            // Once the attester has signed on the pad, the same submit succeeds.
            phone.Execute("tap attester_signature_pad_view");
            Assert.Contains("dialog: \"Scorecard\" \"Your scores were submitted.\"", phone.Execute("tap button_submit"));
            screen = phone.Execute("dialog OK");
            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Contains("\"Awaiting approval from Gwen Thomas\"", screen);
            Assert.NotEmpty(card.S("PlayingPartnerSignature"));
        }

        [Fact]
        public void AClubTheMemberIsAtStartsANewCardThere()
        {
            // Carys has a card under way, so the footer offers no new card; her clubs are listed.
            var phone = Scorecards("carys");
            // The club row is found by substring in the list of clubs the member is at.
            var screen = phone.Execute($"row memberAtClubsRecyclerView {Row("memberAtClubsRecyclerView", "Cardiff Bay Golf Club")}");
            // The new card opens with that club filled in and locked.
            Assert.Contains("selectClubCourseText (TextView) \"Cardiff Bay Golf Club\" [disabled]", screen);
        }

        [Fact]
        public void AFourPlayerCardsSummaryShowsPlayersThreeAndFourOnItsSecondPage()
        {
            var phone = Scorecards("dylan");
            // Opening a card with four players shows its summary directly.
            var screen = phone.Execute($"row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Links Course, Blue")}");
            Assert.Contains("player1 (TextView) \"Dylan Hughes\"", screen);
            Assert.Contains("player2 (TextView) \"Gareth Price\"", screen);
            // The side match over the front nine: the first two holes won.
            Assert.Equal("2 up", Text(Rows("summaryRecyclerView")[Row("summaryRecyclerView", "hole", "Front 9")], "sidematch").Text);

            // The summary's "next" page holds the third and fourth players.
            screen = phone.Execute("tap button_next");
            Assert.Contains("player1 (TextView) \"Huw Lloyd\"", screen);
            Assert.Contains("player2 (TextView) \"Ifan Rees\"", screen);

            // One fairway hit of two, both greens in regulation.
            phone.Execute("tap summaryStatsTab");
            // Row 0 of the stats tab is the overview with accuracy percentages.
            var overview = Rows("summaryRecyclerView")[0];
            // The expected values are formatted with the current culture's P0, so the test holds
            // under any culture: 0.5 gives "50%" or "50 %", depending on the culture.
            Assert.Equal((0.5m.ToString("P0"), 1m.ToString("P0")), (Text(overview, "fairway_accuracy_value_label").Text, Text(overview, "green_in_regulation_accuracy_value_label").Text));
        }

        [Fact]
        public void AScorecardCreatedPushOpensThatCard()
        {
            var phone = AppFixture.SignIn("carys");
            // The push is posted as a notification with the card's id.
            phone.Execute("push type=scorecardCreated scorecardId=7101 title=MyGolf body=\"Your scorecard is ready\"");
            // Opening notification 7101 shows that card's round setup.
            Assert.Contains("competitionName (TextView) \"Midweek Medal\"", phone.Execute("notification 7101"));
        }

        [Fact]
        public void TheAttesterApprovesAScoreFromTheInbox()
        {
            var phone = AppFixture.SignIn("alice");
            phone.Execute("menu nav_notifications");
            // The verify request opens the review screen.
            var screen = phone.Execute($"row notificationRecyclerView {Row("notificationRecyclerView", "asks you to verify a score")}");
            Assert.IsType<ReviewScorecardActivity>(phone.Activity);

            // The front nine's subtotal counts the par of hole 9, and a tap reports the hole tapped.
            Assert.Equal("36", Text(Rows("reviewRecyclerView")[Row("reviewRecyclerView", "holetextview", "Front")], "partextview").Text);
            // A nullable starts unset, so a missing event can be told apart from a reported index
            // of 0.
            int? tapped = null;
            // The handler is attached through Host.Run directly to the adapter's event, because
            // the reported hole is not visible on screen.
            Host.Run(() => ((ReviewScorecardAdapter)View<RecyclerView>("reviewRecyclerView").GetAdapter()).ItemClicked += (s, e) => tapped = e.HoleIndex);
            // An exact lookup for hole "1", so holes 10 to 18 cannot match.
            phone.Execute($"row reviewRecyclerView {Row("reviewRecyclerView", "holetextview", "1")}");
            // The row labelled 1 reports HoleIndex 1.
            Assert.Equal(1, tapped);

            // The approve button in row 0 sends the verification.
            screen = phone.Execute("tap-row reviewRecyclerView 0 approvebutton");
            // Approving returns to the notifications screen.
            Assert.IsType<UI.Notifications.NotificationsActivity>(phone.Activity);
            Assert.Contains("snackbar: Thank you. The score verification was processed.", screen);
        }

        [Fact]
        public void TheAttesterRejectsAScoreWithAReasonThePlayerIsTold()
        {
            var phone = AppFixture.SignIn("carys");
            phone.Execute("menu nav_notifications");
            phone.Execute($"row notificationRecyclerView {Row("notificationRecyclerView", "asks you to verify a score")}");
            // The reject dialog opens with its positive button disabled until a reason is typed.
            Assert.Contains("[positive] \"Reject\" (disabled)", phone.Execute("tap-row reviewRecyclerView 0 rejectbutton"));
            phone.Execute("type remarks_edit Hole 12 was a 6");
            // Once remarks are typed, Reject goes through.
            Assert.Contains("snackbar: Thank you. The score verification was processed.", phone.Execute("dialog positive"));

            // Signing in as the card's player shows the dispute and the reason in their
            // notifications.
            phone = AppFixture.SignIn("bryn");
            Assert.Contains("Carys Evans disputed your score: Hole 12 was a 6", phone.Execute("menu nav_notifications"));
        }

        [Fact]
        public void TheDashboardListsCardsSendsAReminderAndDeletesACardBySwipe()
        {
            var phone = Scorecards("bryn");
            // The reminder button sits inside the card's row, found by the player's name.
            Assert.Contains("snackbar: A reminder was sent to Dylan Hughes.", phone.Execute($"tap-row scorecardsRecyclerView {Row("scorecardsRecyclerView", "Dylan Hughes")} btnSendReminder"));

            // Swiping toward the end deletes card 7106, whose row is found by its exact card
            // number.
            var screen = phone.Execute($"swipe scorecardsRecyclerView {Row("scorecardsRecyclerView", "card_number", "7106")} end");
            Assert.Contains("snackbar: The scorecard was deleted.", screen);
            // The quoted number no longer appears on the refreshed list.
            Assert.DoesNotContain("\"7106\"", screen);
            // A fresh phone reloads from the server, so this confirms the deletion was stored.
            Assert.DoesNotContain("\"7106\"", Scorecards("bryn").Execute("screen"));

            // A card with no attester moves to the top: the row it leaves, reused for the card
            // below it, shows that card's reminder again.
            var card = Store.All("Scorecards").First(c => c.I("Id") == 7004).Copy().AsObject();
            // The copy of card 7004 gets a new id and a date ten days back.
            card["Id"] = Store.NextId(Store.All("Scorecards"), "Id");
            card["DatePlayed"] = Store.Date(DateTime.Today.AddDays(-10));
            // Removing both attester keys leaves the card with no attester.
            card.Remove("AttesterName");
            card.Remove("AttesterPassportId");
            // The card is added before this phone loads the list, so it starts in date order among
            // the others.
            Store.Add("Scorecards", card);
            phone = Scorecards("bryn");
            // The date is changed after the list has loaded, so only the reload after the tab
            // switch sees the newer date.
            card["DatePlayed"] = Store.Date(DateTime.Now);
            phone.Execute("menu navigation_dashboard");
            // The reload reorders the list, and the reminder must still be shown for the right
            // card.
            Assert.Contains("Send a reminder to Dylan Hughes", phone.Execute("menu navigation_scorecards"));
            // Removes the added card so the other tests in the collection do not see it.
            Store.A("Scorecards").Remove(card);
        }

        [Fact]
        public void MarkersFilteredByHolesStayWithinTheCompetitionsMarkers()
        {
            // As the new-card screen opens the markers: its club, no course yet, and the markers of
            // the competition rounds chosen.
            var phone = AppFixture.SignIn("alice");
            // The markers screen is started directly, with club 1, course 0 and the marker ids
            // passed as JSON array text.
            Host.Run(() => Host.TopActivity.StartActivity(new Intent(Host.TopActivity, typeof(ScorecardMarkersActivity))
                .PutExtra("solsavia.clubId", 1).PutExtra("solsavia.courseId", 0).PutExtra("solsavia.scorecard.markerIds", "[111]")));
            // The "wait" command lets the screen load and returns it, without the marker outside
            // the given ids.
            Assert.DoesNotContain("Red (Bay Course)", phone.Execute("wait"));

            // The 18-hole filter keeps only markers that are among the given ids.
            var screen = phone.Execute("tap location18");
            Assert.Contains("White (Bay Course)", screen);
            Assert.DoesNotContain("Red (Bay Course)", screen);
            // No nine-hole marker is among the given ids, so none are listed.
            screen = phone.Execute("tap location9");
            Assert.DoesNotContain("(Marsh Nine)", screen);
            Assert.Contains("No markers were found", screen);
            // A course chosen then keeps to the nine holes too.
            screen = phone.Execute("row courseSpinner 1");
            Assert.DoesNotContain("White (Bay Course)", screen);
            Assert.Contains("No markers were found", screen);
        }
    }
}
