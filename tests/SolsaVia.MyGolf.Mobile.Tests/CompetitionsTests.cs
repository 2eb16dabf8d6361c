/*
 * Drives the app through Phone.Execute text commands from its start, then checks both the screen
 * text each command returns and the server's Store, which the tests read and change directly
 * because the server runs in the same process. Each test seeds what it needs in Store before
 * signing in, then taps, types and picks rows by view id, and the app's requests reach the same
 * objects the test holds. A change a test makes stays for later tests in the collection, so those
 * tests make their own member, events or score. Helpers find event rows by regex over the screen
 * dump, post a card to the payment page, and walk the view tree for views no command reaches.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android.StandIn;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Competitions;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>
    /// Club events and registration, from the app's start. Tests that change the server's state
    /// make their own member or events.
    /// </summary>
    [Collection("server")]
    public class CompetitionsTests
    {
        [Fact]
        public void EventsArePagedAndFilteredByTypeAndClub()
        {
            // Club 3 is the club the test switches to; its name is read from Store so the
            // assertions follow whatever the seed calls it.
            var club = Store.Club(3);
            // Twenty-five Championship events at club 3, one a day from tomorrow, named Links Cup
            // 01 to 25 by the :00 format; NextId is asked again after each Add so it sees the
            // event just added. The events stay in Store after the test.
            for (var day = 1; day <= 25; day++)
                Store.Add("Competitions", new JsonObject
                {
                    ["CompetitionId"] = Store.NextId(Store.All("Competitions"), "CompetitionId"), ["ClubId"] = 3, ["Name"] = $"Links Cup {day:00}", ["CompetitionType"] = "Medal",
                    ["EventType"] = "Championship", ["EntryFee"] = 4, ["AllowRegistration"] = true, ["MaxNumberOfPlayers"] = 1,
                    ["Rounds"] = new JsonArray(new JsonObject { ["CompetitionRoundId"] = 90000 + day, ["RoundNo"] = 1, ["RoundDate"] = Store.Date(DateTime.Today.AddDays(day)), ["CourseId"] = 31 }),
                });
            var phone = AppFixture.SignIn("alice");

            // The list opens on Cardiff Bay Golf Club and the Competition type, so the social
            // Daily Pairs Stableford is not listed until Social is chosen.
            var screen = phone.Execute("menu navigation_competitions");
            Assert.Contains("buttonClubDropDown (Button) \"Cardiff Bay Golf Club\"", screen);
            Assert.Contains("(SegmentButton) \"Competition\" [checked]", screen);
            Assert.Contains("\"Spring Medal\"", screen);
            Assert.DoesNotContain("\"Daily Pairs Stableford\"", screen);

            screen = phone.Execute("tap-text Social");
            Assert.Contains("\"Daily Pairs Stableford\"", screen);
            Assert.DoesNotContain("\"Spring Medal\"", screen);

            phone.Execute("tap-text Championship");
            phone.Execute("tap buttonClubDropDown");
            // The club search fills in after background work, so Until polls the screen until the
            // club's name shows before it is tapped.
            Until(phone, "type searchEditText Pembroke", s => s.Contains(club.S("Name")));
            screen = phone.Execute("tap-text " + club.S("Name"));
            Assert.Contains($"buttonClubDropDown (Button) \"{club.S("Name")}\"", screen);
            // The first page holds 20 rows; scrolling the list loads the other 5, so the count of
            // 25 and Links Cup 25 show only after the scroll.
            Assert.Equal(20, Count(screen, "textCompetitionName"));
            Assert.Contains("\"Links Cup 20\"", screen);

            screen = phone.Execute("scroll clubEventsRecycler");
            Assert.Equal(25, Count(screen, "textCompetitionName"));
            Assert.Contains("\"Links Cup 25\"", screen);
        }

        [Fact]
        public void AMemberOfNoClubIsToldThereAreNoEvents()
        {
            // AppFixture.NewMember gives no clubs, so the club name in the message is empty and
            // the text ends in "at .".
            var phone = AppFixture.SignIn(AppFixture.UserName(AppFixture.NewMember("Clubless", "Golfer")));
            Assert.Contains("\"There are no upcoming events at .\"", phone.Execute("menu navigation_competitions"));
        }

        [Fact]
        public void AnEventsDetailShowsTheEventThePlayerAndWhatItNeeds()
        {
            var phone = AppFixture.SignIn("alice");
            // SelectEvent taps Select on the event's row; the registerEvents menu item then opens
            // the detail in SecondaryActivity, whose fragment Content reads.
            SelectEvent(phone, phone.Execute("menu navigation_competitions"), "Spring Medal");

            var screen = phone.Execute("menu registerEvents");
            Assert.IsType<ClubEventDetailFragment>(Content(phone));
            Assert.Contains("textViewName (TextView) \"Spring Medal\"", screen);
            Assert.Contains("\"Registration is open.\"", screen);
            // The player row shows the member's name with the handicap index in brackets.
            Assert.Contains("textViewName (TextView) \"Alice Morgan (12.4)\"", screen);
            Assert.Contains("textViewBookTeeTime (TextView) \"Choose a tee-off time\"", screen);
            Assert.Contains("payButton", screen);
        }

        [Fact]
        public void TheSecondRoundOfAnEventIsSelectedAndOpened()
        {
            var phone = AppFixture.SignIn("alice");
            // Skip 1 taps the second Summer Pairs row, the event's second round; the start line
            // then carries that round's day, ten days from today, in the invariant-culture long
            // form.
            SelectEvent(phone, phone.Execute("menu navigation_competitions"), "Summer Pairs", 1);

            var screen = phone.Execute("menu registerEvents");
            Assert.Contains($"Starts {DateTime.Today.AddDays(10).ToString("dddd d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture)}\"", screen);
        }

        [Fact]
        public void TheDashboardOpensAnEventWithoutItsRound()
        {
            // The intent carries only the competition id and the fragment name; event 505 is one
            // Alice is registered for, and its detail lists Bryn Davies and her email.
            var phone = AppFixture.SignIn("alice");
            // The dashboard leaves the round out when the registration has none.
            Host.Run(() => phone.Activity.StartActivity(new Android.Content.Intent(phone.Activity, typeof(SecondaryActivity))
                .PutExtra("solsavia.competitionId", 505)
                .PutExtra("ContentFragment", typeof(ClubEventDetailFragment).FullName)));

            var screen = phone.Execute("wait");
            Assert.Contains("textViewName (TextView) \"Daily Pairs Stableford\"", screen);
            Assert.Contains("\"You are registered for this event.\"", screen);
            Assert.Contains("cancelRegistrationButton", screen);
            Assert.Contains("\"Bryn Davies\"", screen);
            Assert.Contains("Email: alice.morgan@example.com\"", screen);
        }

        [Fact]
        public void AFreeEventIsRegisteredFromTheSaveMenuWithoutPayment()
        {
            // Club 2's Club Championship is event 503; Save registers the member without asking
            // for payment and closes back to MainActivity.
            var me = NewMember(2, "Champion");
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            phone.Execute("menu navigation_competitions");
            SelectEvent(phone, phone.Execute("tap-text Championship"), "Club Championship");
            phone.Execute("menu registerEvents");

            phone.Execute("menu menu_save");
            Assert.IsType<MainActivity>(phone.Activity);
            // Single also proves there is one entry, the member alone.
            Assert.Equal(me, Registration(503, me).Objects("Entries").Single().I("PassportId"));
        }

        [Fact]
        public void RegisteringWithATeeTimeLocksTheLastChosenAndPaysByANewCard()
        {
            // A balance of 1 is less than the £5 fee, so paying from the account is refused below.
            var me = NewMember(1, "Teetime", balance: 1);
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            SelectEvent(phone, phone.Execute("menu navigation_competitions"), "Spring Medal");
            phone.Execute("menu registerEvents");

            // Save checks the tee time as Pay does, so the registration is not sent without one.
            var screen = phone.Execute("menu menu_save");
            Assert.Contains("snackbar: Please choose a tee time first.", screen);
            screen = phone.Execute("tap payButton");
            Assert.Contains("snackbar: Please choose a tee time first.", screen);
            phone.Execute("tap teeTimeCardView");
            phone.Execute("row recyclerView 2");
            // The fee shown for one tee time, another is chosen: the registration takes that one.
            phone.Execute("tap payButton");
            // Back from the payment screen before paying, so the tee time chosen next has to
            // replace row 2's in what is sent.
            phone.Execute("back");
            phone.Execute("tap teeTimeCardView");
            screen = phone.Execute("row recyclerView 4");
            Assert.Contains("textViewBookTeeTime (TextView) \"Tee off at 10:00\"", screen);

            screen = phone.Execute("tap payButton");
            Assert.Contains("totalFeeText (TextView) \"£ 5\"", screen);
            screen = phone.Execute("row paymentMethodList 0");
            Assert.Contains("snackbar: There is not enough money in your account.", screen);
            // Not paid yet: the detail opened again still offers to pay.
            phone.Execute("back");
            Assert.Contains("\"Registration is open.\"", phone.Execute("menu registerEvents"));
            phone.Execute("tap payButton");
            // "Pay by new card" opens the gateway page; its text reads the title, the £5.00
            // heading and the Pay button.
            screen = phone.Execute("dialog Pay by new card");
            Assert.Contains("\"Card payment Pay £5.00 Pay\"", screen);
            // The card 4242424242424242 passes the gateway's Luhn check: from the right, eight 2s
            // kept and eight 4s doubled to 8 sum to 16 + 64 = 80, a multiple of 10.
            PayByCard(phone);

            Assert.IsType<MainActivity>(phone.Activity);
            var registration = Registration(501, me);
            Assert.True(registration.B("Paid"));
            // Hour 10 proves the slot is the last one chosen (row 4), not row 2; the balance of 1
            // is untouched because the card paid.
            Assert.Equal(10, TeeBookingEndpoints.SlotById(registration.I("TimeSlotId")).D("SlotDateTime").Hour);
            Assert.Equal(1m, Account(me).M("AccountBalance"));
        }

        [Fact]
        public void RegisteringWithAZoneAndPartnersPaysByTheStoredCardAndCanBeCancelled()
        {
            // A club-3 member with 100 on account.
            var me = NewMember(3, "Threeball");
            // A card is stored by paying a top-up in the payment page with "save the card" ticked (the England app has accounts).
            var topUp = AppFixture.SignIn(AppFixture.UserName(me), manifestPath: AppFixture.ManifestFor("England"));
            // The contributions menu lists the member's accounts; after the amount and the ticked
            // rules box, the last row tap brings up the card page that PayByCard fills.
            topUp.Execute("menu nav_membershipContribs");
            topUp.Execute("row list 0");
            topUp.Execute("type amount_editText 10");
            topUp.Execute("tap-row recyclerView 0 cbAcceptRules");
            topUp.Execute("row recyclerView 0");
            // The gateway stored the masked card on the member in Store, which the payment below
            // relies on; the top-up leaves the balance at 110.
            Assert.Contains("£10.00 was added to Bar card.", PayByCard(topUp));
            // A second club-3 member to add as partner; Store.Name gives the name the app shows.
            var partnerId = NewMember(3, "Partner");
            var partner = Store.Name(Store.Member(partnerId));
            // Three players at £10 each and two zones twelve days on;
            // CompetitionZoneRequiredToRegister makes the tee-time card open the zone list. The
            // round id is derived from the competition id, e.g. 507 gives 5071.
            var competitionId = Store.NextId(Store.All("Competitions"), "CompetitionId");
            Store.Add("Competitions", new JsonObject
            {
                ["CompetitionId"] = competitionId, ["ClubId"] = 3, ["Name"] = "Links Threeball", ["CompetitionType"] = "Stableford", ["EventType"] = "Competition", ["EntryFee"] = 10,
                ["AllowRegistration"] = true, ["MaxNumberOfPlayers"] = 3, ["CompetitionZoneRequiredToRegister"] = true,
                ["Rounds"] = new JsonArray(new JsonObject { ["CompetitionRoundId"] = competitionId * 10 + 1, ["RoundNo"] = 1, ["RoundDate"] = Store.Date(DateTime.Today.AddDays(12)), ["CourseId"] = 31 }),
                ["Zones"] = new JsonArray(
                    new JsonObject { ["CompetitionZoneId"] = 31, ["ZoneNo"] = 1, ["StartTime"] = Store.Date(DateTime.Today.AddDays(12).AddHours(8)), ["EndTime"] = Store.Date(DateTime.Today.AddDays(12).AddHours(10)) },
                    new JsonObject { ["CompetitionZoneId"] = 32, ["ZoneNo"] = 2, ["StartTime"] = Store.Date(DateTime.Today.AddDays(12).AddHours(12)), ["EndTime"] = Store.Date(DateTime.Today.AddDays(12).AddHours(14)) }),
            });
            // Signed in again with the built manifest and a new data folder: the card is kept on
            // the server, not on the phone.
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            SelectEvent(phone, phone.Execute("menu navigation_competitions"), "Links Threeball");
            phone.Execute("menu registerEvents");
            phone.Execute("tap teeTimeCardView");
            // Row 1 of the zone list is zone 2, id 32.
            phone.Execute("row listView 1");

            // One partner per "Add player": row 0 is Dylan Hughes, passport 1004 as the entries
            // check shows, and row 1 the new partner.
            phone.Execute("tap-text Add player");
            phone.Execute("row listView 0");
            phone.Execute("tap-text Add player");
            var screen = phone.Execute("row listView 1");
            Assert.Contains("\"Dylan Hughes\"", screen);
            Assert.Contains($"\"{partner}\"", screen);
            // The second partner is taken off again, and the freed place filled anew.
            Host.Run(() => RemoveLabels(phone)[1].PerformClick());
            Assert.DoesNotContain($"\"{partner}\"", phone.Execute("wait"));
            phone.Execute("tap-text Add player");
            // Row 1 again, so the same partner fills the place and the entries keep the order
            // member, Dylan, partner.
            phone.Execute("row listView 1");

            screen = phone.Execute("tap payButton");
            Assert.Contains("player (TextView) \"Dylan Hughes\"", screen);
            // £ 30 is the £10 fee for each of the three players.
            Assert.Contains("totalFeeText (TextView) \"£ 30\"", screen);
            // A completion the server refuses (the card was taken off meanwhile) is reported, and Pay can be tapped again.
            var card = Store.Member(me)["Card"].DeepClone();
            Store.Member(me)["Card"] = null;
            Assert.Contains("snackbar: Something went wrong. Please try again later.", phone.Execute("row paymentMethodList 0"));
            Store.Member(me)["Card"] = card;
            phone.Execute("tap payButton");
            phone.Execute("row paymentMethodList 0");

            var registration = Registration(competitionId, me);
            Assert.True(registration.B("Paid"));
            Assert.Equal(32, registration.I("CompetitionZoneId"));
            // Entries are in place order: the member first, then the partners as added.
            Assert.Equal(new[] { me, 1004, partnerId }, registration.Objects("Entries").Select(e => e.I("PassportId")));
            // The stored card paid, so the account stays at 110: 100 to start plus the 10 top-up.
            Assert.Equal(110m, Account(me).M("AccountBalance"));

            phone.Execute("menu navigation_competitions");
            SelectEvent(phone, phone.Execute("wait"), "Links Threeball");
            screen = phone.Execute("menu registerEvents");
            Assert.Contains("\"You are registered for this event.\"", screen);
            screen = phone.Execute("tap cancelRegistrationButton");
            Assert.Contains("dialog: \"Cancel registration\" \"Do you want to cancel your registration?\"", screen);
            // Confirming deletes the registration on the server and closes back to MainActivity;
            // Registration then gives null.
            phone.Execute("dialog positive");

            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Null(Registration(competitionId, me));
        }

        [Fact]
        public void TheZoneScreenListsTheZonesAndReturnsTheOneTapped()
        {
            var phone = AppFixture.SignIn("alice");
            SelectEvent(phone, phone.Execute("menu navigation_competitions"), "Summer Pairs");
            phone.Execute("menu registerEvents");

            var screen = phone.Execute("tap teeTimeCardView");
            Assert.IsType<CompetitionsZoneFragment>(Content(phone));
            // The "/" in the format is the current culture's date separator, so the expected text
            // follows the machine's culture.
            var day = DateTime.Today.AddDays(9).ToString("dd/MM/yyyy");
            Assert.Contains($"textZone (TextView) \"Zone 1\"\n          textZoneTime (TextView) \"From {day} 08:00 to {day} 11:00\"", screen);
            Assert.Contains("\"Zone 2\"", screen);

            // Tapping a zone returns to the detail with that zone's name and times in the tee-time
            // card.
            screen = phone.Execute("row listView 1");
            Assert.IsType<ClubEventDetailFragment>(Content(phone));
            Assert.Contains("textViewBookTeeTime (TextView) \"Zone 2\"", screen);
            Assert.Contains($"textViewBookTeeTimeDesc (TextView) \"From {day} 12:00 to {day} 15:00\"", screen);
        }

        [Fact]
        public void APostedScoreShowsItsHolesNinesAndTotal()
        {
            var me = NewMember(1);
            NewScore(me);
            var phone = AppFixture.SignIn(AppFixture.UserName(me));

            // The score's total, 89, is tapped on the main screen to open its scorecard.
            var screen = phone.Execute("tap-text 89");
            Assert.IsType<UI.Scores.ScorecardActivity>(phone.Activity);
            Assert.Contains("core_score_course_text_view (TextView) \"Bay Course\"", screen);
            Assert.Contains("core_score_hole_no_text_view (TextView) \"1\"\n          core_score_par_text_view (TextView) \"4\"", screen);
            Assert.Contains("core_score_hole_no_text_view (TextView) \"Out\"\n          core_score_par_text_view (TextView) \"36\"", screen);
            Assert.Contains("core_score_hole_no_text_view (TextView) \"In\"\n          core_score_par_text_view (TextView) \"35\"", screen);
            // Par 36 out and 35 in make 71; the bogeys give 45 out (5+5+4+6+5+5+4+5+6) and 44 in,
            // 89 in all.
            Assert.Matches("core_score_par_text_view \\(TextView\\) \"71\"\\n.*\\n\\s+core_score_hole_text_view \\(TextView\\) \"89\"", screen);
            // Eighteen hole rows plus the Out and In rows.
            Assert.Equal(18 + 2, Count(screen, "core_score_hole_no_text_view"));
        }

        [Fact]
        public void ACommentIsAddedEditedAndDeletedButNotWhenEmpty()
        {
            var me = NewMember(1);
            var score = NewScore(me);
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            phone.Execute("tap-text 89");

            // Only blank text is typed; "key" sends it, nothing is posted, so the count stays 0
            // and Store has no comment.
            phone.Execute("type core_comment_comment_text_view  ");
            var screen = phone.Execute("key core_comment_comment_text_view");
            Assert.Contains("core_header_title_text_view (TextView) \"0 comments\"", screen);
            Assert.Empty(score.Objects("Comments"));

            phone.Execute("type core_comment_comment_text_view Great back nine");
            screen = phone.Execute("key core_comment_comment_text_view");
            Assert.Contains("core_header_title_text_view (TextView) \"1 comments\"", screen);
            Assert.Equal("Great back nine", score.Objects("Comments").Single().S("MessageText"));

            // Row 24 of the scorecard list holds the comment in this layout; its edit button turns
            // the text into an edit field.
            phone.Execute("tap-row score_recycler_view 24 core_comment_edit_button");
            phone.Execute("type core_comment_comment_edit_text Great front nine");
            screen = phone.Execute("key core_comment_comment_edit_text");
            Assert.Contains("core_comment_comment_text_view (TextView) \"Great front nine\"", screen);
            Assert.Equal("Great front nine", score.Objects("Comments").Single().S("MessageText"));

            // Deleting hides the comment at once, but the server keeps it while the Undo snackbar
            // shows; after 3.5 s the deletion has been sent.
            screen = phone.Execute("tap-row score_recycler_view 24 core_comment_delete_button");
            Assert.Contains("\"0 comments\"", screen);
            Assert.Contains("snackbar: Comment deleted [Undo]", screen);
            Assert.Single(score.Objects("Comments"));
            Thread.Sleep(3500);
            phone.Execute("wait");
            Assert.Empty(score.Objects("Comments"));
        }

        [Fact]
        public void TwoCommentsDeletedOneAfterTheOtherAreBothDeleted()
        {
            var me = NewMember(1);
            var score = NewScore(me);
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            phone.Execute("tap-text 89");
            foreach (var text in new[] { "First", "Second" })
            {
                phone.Execute($"type core_comment_comment_text_view {text}");
                phone.Execute("key core_comment_comment_text_view");
            }

            // After the first delete hides one comment the other takes row 24; its delete is
            // tapped while the first waits out its Undo time, and both have to reach the server.
            phone.Execute("tap-row score_recycler_view 24 core_comment_delete_button");
            var screen = phone.Execute("tap-row score_recycler_view 24 core_comment_delete_button");
            Assert.Contains("\"0 comments\"", screen);
            Thread.Sleep(3500);
            phone.Execute("wait");
            Assert.Empty(score.Objects("Comments"));
        }

        [Fact]
        public void AHolesStatisticsAreEditedWithTheClubPickedAndSaved()
        {
            var me = NewMember(1);
            // The member's card takes card 7001's content with a new id and owner, and its one
            // entry moves to the member too.
            var card = (JsonObject)Store.All("Scorecards").Single(c => c.I("Id") == 7001).Copy();
            card["Id"] = Store.NextId(Store.All("Scorecards"), "Id");
            card["PassportId"] = me;
            card["Entries"][0]["PassportId"] = me;
            // A single stat for hole index 1, 2 putts and the fairway hit with the driver; its id
            // is the next over the hole stats of every scorecard.
            card["HoleStats"] = new JsonArray(new JsonObject
            {
                ["ScoreHoleStatId"] = Store.NextId(Store.All("Scorecards").SelectMany(c => c.Objects("HoleStats")), "ScoreHoleStatId"), ["ScorecardId"] = card.I("Id"), ["HoleIndex"] = 1,
                ["Putts"] = 2, ["FairwayHit"] = true, ["FairwayClub"] = "Driver", ["GreenHit"] = true,
            });
            Store.Add("Scorecards", card);
            var phone = AppFixture.SignIn(AppFixture.UserName(me));
            phone.Execute("menu navigation_scorecards");
            phone.Execute("tap-text Bay Course, Red, 18 holes");
            phone.Execute("tap summaryStatsTab");

            // Row 2 of the summary list opens hole 1's stat, shown as 1st, par 4.
            var screen = phone.Execute("row summaryRecyclerView 2");
            Assert.IsType<UI.Stats.EditHoleStatFragment>(Content(phone));
            Assert.Contains("fragment_scorecard_hole_number (TextView) \"1st\"", screen);
            Assert.Contains("fragment_scorecard_par (TextView) \"Par 4\"", screen);
            Assert.Contains("fairway_club_used_button (Button) \"Driver\"", screen);
            screen = phone.Execute("tap fairway_club_used_button");
            Assert.IsType<UI.Stats.ClubTypesFragment>(Content(phone));
            Assert.Contains("scorecard_cluboption_title (TextView) \"7 iron\"", screen);
            // Row 1 of the club list is 7 iron, which replaces Driver on the button.
            screen = phone.Execute("row addscore_clubmap_recycler 1");
            Assert.Contains("fairway_club_used_button (Button) \"7 iron\"", screen);

            // The server refuses as many putts as strokes (4 on this hole).
            phone.Execute("tap putt_plus_button");
            phone.Execute("tap putt_plus_button");
            // 2 putts plus two taps make 4, as many as the hole's strokes; the refusal shows in a
            // snackbar and the edit stays open.
            screen = phone.Execute("menu menu_save");
            Assert.Contains("snackbar: Putts must be fewer than the strokes taken on the hole.", screen);
            phone.Execute("tap putt_minus_button");
            // One less, 3 putts, is saved and closes back to the summary.
            screen = phone.Execute("menu menu_save");

            Assert.IsType<UI.Scorecards.ScorecardSummaryActivity>(phone.Activity);
            Assert.Matches("hole \\(TextView\\) \"1\"[^\\n]*\\n(.*\\n){2}\\s+putts \\(TextView\\) \"3\"", screen);
            // card is the object passed to Store.Add, so these reads see the save only because the
            // server changes that object.
            var stat = card.Objects("HoleStats").Single();
            Assert.Equal(3, stat.I("Putts"));
            Assert.Equal("7 iron", stat.S("FairwayClub"));
        }

        /// <summary>A member of the club with money on account there.</summary>
        private static int NewMember(int clubId, string lastName = "Entrant", decimal balance = 100)
        {
            // AppFixture.NewMember makes the member with no club; Clubs is then replaced by one
            // home club with member code M{id}.
            var id = AppFixture.NewMember("Event", lastName);
            var member = Store.Member(id);
            member["Clubs"] = new JsonArray(new JsonObject { ["ClubId"] = clubId, ["MemberCode"] = $"M{id}", ["IsHomeClub"] = true });
            // One account at the same club, shown as Bar card, holding the balance given with no
            // transactions; Account below expects only this one.
            Store.Add("Accounts", new JsonObject
            {
                ["AccountUID"] = $"a{id}", ["PassportId"] = id, ["ClubId"] = clubId, ["AccountTypeDescription"] = "Members' account", ["DisplayName"] = "Bar card", ["AccountBalance"] = balance, ["Transactions"] = new JsonArray(),
            });
            return id;
        }

        /// <summary>A posted score on Bay Course (par 71), a bogey at every hole: 45 out, 44 in, 89.</summary>
        private static JsonObject NewScore(int passportId) => Store.Add("Scores", new JsonObject
        {
            ["ScoreId"] = Store.NextId(Store.All("Scores"), "ScoreId"), ["PassportId"] = passportId, ["PlayDate"] = Store.Date(DateTime.Today.AddDays(-1)), ["MarkerId"] = 112, ["HandicapIndex"] = 12.4,
            ["Gross"] = new JsonArray(5, 5, 4, 6, 5, 5, 4, 5, 6, 5, 4, 5, 6, 5, 5, 4, 5, 5),
        });

        /// <summary>Posts a good card in the form of the payment page on show, as its user does.</summary>
        private static string PayByCard(Phone phone)
        {
            // The card page is in the web_view of the activity on show; its id comes from the
            // resource table.
            var web = (Android.Webkit.WebView)phone.Activity.FindViewById(Host.ResourceTable.IdOf("id", "web_view"));
            // The body uses the gateway form's field names (Holder with + for the space,
            // CardNumber, Expiry, Cvc) and goes to the page's own address, as its form does;
            // "wait" returns the screen after the gateway redirects to the return address.
            Host.Run(() => web.PostUrl(web.Url, System.Text.Encoding.ASCII.GetBytes("Holder=E+Entrant&CardNumber=4242424242424242&Expiry=12/30&Cvc=123")));
            return phone.Execute("wait");
        }

        /// <summary>Taps Select on the first row (or the one after as many given) of the event of that name.</summary>
        private static void SelectEvent(Phone phone, string screen, string name, int skip = 0)
        {
            // Each match starts at "row N:" and the tempered token (?!row \d+:) keeps it from
            // crossing into the next row, so group 1 is the row number and group 2 that row's
            // event name; ElementAt throws if fewer rows match than skip + 1.
            var row = Regex.Matches(screen, @"row (\d+):(?:(?!row \d+:)[\s\S])*?textCompetitionName \(TextView\) ""([^""]*)""").Where(m => m.Groups[2].Value == name).ElementAt(skip).Groups[1].Value;
            phone.Execute($"tap-row clubEventsRecycler {row} buttonSelect");
        }

        /// <summary>The "×" of each partner place, in place order.</summary>
        private static List<Android.Views.View> RemoveLabels(Phone phone)
        {
            var labels = new List<Android.Views.View>();
            void Walk(Android.Views.View view)
            {
                if (view is Android.Widget.TextView { Text: "×", IsShown: true })
                    labels.Add(view);
                if (view is Android.Views.ViewGroup group)
                    for (var i = 0; i < group.ChildCount; i++)
                        Walk(group.GetChildAt(i));
            }
            // Depth-first from the decor view, so labels come in view-tree order; only shown text
            // views reading "×" count.
            Walk(phone.Activity.Window.DecorView);
            return labels;
        }

        /// <summary>
        /// SingleOrDefault gives null when the member has no registration, as after a cancel, and
        /// throws if there are two.
        /// </summary>
        private static JsonObject Registration(int competitionId, int passportId) =>
            Store.All("Competitions").Find("CompetitionId", competitionId, "Competition").Objects("Registrations").SingleOrDefault(r => r.I("PassportId") == passportId);

        private static JsonObject Account(int passportId) => Store.All("Accounts").Single(a => a.I("PassportId") == passportId);

        /// <summary>
        /// Only valid while a SecondaryActivity is on show; the cast throws on MainActivity.
        /// </summary>
        private static AndroidX.Fragment.App.Fragment Content(Phone phone) =>
            ((SecondaryActivity)phone.Activity).SupportFragmentManager.FindFragmentById(Host.ResourceTable.IdOf("id", "fragment_container"));

        /// <summary>Runs the command, then waits for the app's background work until the screen meets the condition.</summary>
        private static string Until(Phone phone, string command, Func<string, bool> done)
        {
            var screen = phone.Execute(command);
            // At most 50 polls 100 ms apart, about five seconds; then the assert fails with the
            // last screen.
            for (var i = 0; i < 50 && !done(screen); i++)
            {
                Thread.Sleep(100);
                screen = phone.Execute("wait");
            }
            Assert.True(done(screen), $"after {command}:\n{screen}");
            return screen;
        }

        /// <summary>
        /// The id goes into the pattern unescaped, which suits ids of letters and underscores; \b
        /// and the " (" after it match only views with exactly that id, as the dump writes "id
        /// (Type)".
        /// </summary>
        private static int Count(string screen, string id) => Regex.Matches(screen, $"\\b{id} \\(").Count;
    }
}
