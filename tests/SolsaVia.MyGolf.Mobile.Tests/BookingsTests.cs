/*
 * Drives the app on the phone through the bookings screens, club search, the map, tee times, guest
 * booking, card payment, green fees, check-in, course markers, top-ups and the terms page. It then
 * checks both the screen text that Phone.Execute returns and the records the server's Store holds
 * afterwards. Row and Texts turn a visible text into a list position, so commands can pick rows by
 * what they show rather than by a fixed index. Tests that book, pay or save a card start from a
 * new member made with AppFixture.NewMember, so what they add cannot clash with the seed members
 * or with other tests. All days are counted from DateTime.Today.
 */
using System.Text;
using Android.StandIn;
using Device;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs;
using SolsaVia.Server;
using Xunit;

namespace SolsaVia.MyGolf.Mobile.Tests
{
    /// <summary>Tee booking, clubs, green fees, markers and top-ups on the phone stand-in against the server stand-in.</summary>
    [Collection("server")]
    public class BookingsTests
    {
        /// <summary>
        /// Form-encoded card fields that Pay posts as ASCII bytes. Tests swap the card number
        /// inside it to get a card the gateway refuses or a different card to save.
        /// </summary>
        private const string GoodCard = "Holder=A+Payer&CardNumber=4242424242424242&Expiry=12/30&Cvc=123";

        /// <summary>Signs in and opens the clubs tab, past the check-in notice, on tomorrow: today's tee times run out as the day goes on.</summary>
        private static Phone Clubs(string user, string manifest = null)
        {
            // Signing in leaves the main screen open, so the bookings menu, the check-in notice's
            // continue button and the day list are reached in this order.
            var phone = AppFixture.SignIn(user, manifestPath: manifest);
            phone.Execute("menu navigation_bookings");
            phone.Execute("tap continueButton");
            // Day rows count from today: index 0 is today and index 1 is tomorrow.
            phone.Execute("row dayRecyclerView 1");
            return phone;
        }

        /// <summary>The position of the first row of the list that shows the text.</summary>
        private static int Row(Phone phone, string list, string text)
        {
            // The -1 start value stays only if no row matches, and the assert below then fails
            // with the list's id instead of passing -1 on to a row command.
            var position = -1;
            Host.Run(() =>
            {
                // The list view must expose IRows, or the cast throws; views are read inside
                // Host.Run, as in the other view reads of this file.
                var rows = ((IRows)phone.Activity.FindViewById(Host.ResourceTable.IdOf("id", list))).Rows.ToList();
                // Contains here is Enumerable.Contains on whole strings, so a row matches only
                // when one of its TextViews shows exactly the text. For example, "12:00" matches a
                // cell reading "12:00" but not one reading "12:00 (2 spaces)".
                position = rows.FindIndex(row => Texts(row).Contains(text));
            });
            Assert.True(position >= 0, $"no row of {list} shows {text}");
            return position;
        }

        /// <summary>
        /// Depth-first walk in child order: a TextView gives its own text, a ViewGroup gives its
        /// children's texts, and any other view gives nothing.
        /// </summary>
        private static IEnumerable<string> Texts(Android.Views.View view) =>
            view is Android.Widget.TextView text ? new[] { text.Text } :
            view is Android.Views.ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Texts(group.GetChildAt(i))) : Enumerable.Empty<string>();

        /// <summary>Opens a club's tee times from the clubs tab, for the day that many days ahead.</summary>
        private static void TeeTimes(Phone phone, string club, int days)
        {
            // The club row is found by name on the current list, then the day row is picked by
            // offset, so 0 is today and 2 is the day after tomorrow.
            phone.Execute($"row recyclerView {Row(phone, "recyclerView", club)}");
            phone.Execute($"row dayRecyclerView {days}");
        }

        /// <summary>Posts the card form of the payment page on show, as its user does.</summary>
        private static string Pay(Phone phone, string card)
        {
            // Posting to the page's own current Url sends the card fields as the page's form
            // would; "wait" then lets the app take in the response and returns the new screen.
            var web = (Android.Webkit.WebView)phone.Activity.FindViewById(Resource.Id.web_view);
            Host.Run(() => web.PostUrl(web.Url, Encoding.ASCII.GetBytes(card)));
            return phone.Execute("wait");
        }

        /// <summary>A new member whose home club is Cardiff Bay.</summary>
        private static int NewClubMember(string firstName, string lastName)
        {
            var id = AppFixture.NewMember(firstName, lastName);
            // NewMember gives an empty Clubs array, so this replaces it with club 1 marked as the
            // home club; Entries(1, ...) elsewhere reads the same club id.
            Store.Member(id)["Clubs"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"ClubId\": 1, \"IsHomeClub\": true}]");
            return id;
        }

        /// <summary>
        /// Matches slots by exact club id and exact date and time, and gives nothing when no slot
        /// exists at that time.
        /// </summary>
        private static IEnumerable<System.Text.Json.Nodes.JsonObject> Entries(int clubId, DateTime time) =>
            Store.All("Slots").Where(s => s.I("ClubId") == clubId && s.D("SlotDateTime") == time).SelectMany(s => s.Objects("Entries"));

        [Fact]
        public void ClubsForADayAtHomeNearMeAndAfterADayChange()
        {
            var phone = Clubs("carys");
            var screen = phone.Screen();
            Assert.Contains("\"Your clubs\"", screen);
            // Comparing the two row positions checks that the home club is listed above the "Pay a
            // green fee" row, not merely that both are present.
            Assert.True(Row(phone, "recyclerView", "Snowdon View Golf Club") < Row(phone, "recyclerView", "Pay a green fee"));

            var screenAfter = phone.Execute("row dayRecyclerView 3");
            // Selecting day 3 must mark that day's "ddd d" label as selected.
            Assert.Contains($"\"{DateTime.Today.AddDays(3):ddd d}\" [selected]", screenAfter);

            // A fixed location near Cardiff is set only for the search below; the finally block
            // clears it even when a command throws, so later tests run without a location.
            Host.Location = new Android.Locations.Location("fused") { Latitude = 51.47, Longitude = -3.17 };
            try
            {
                phone.Execute("menu itemSearch");
                screen = phone.Execute("row recyclerView 1");
            }
            finally
            {
                Host.Location = null;
            }
            Assert.Equal(1, Row(phone, "recyclerView", "Cardiff Bay Golf Club"));
            // The distance text comes from the screen of the search pick made while the location
            // was set.
            Assert.Contains("\"0.8 km\"", screen);
        }

        [Fact]
        public void SearchFindsAClubAPlaceAndARegion()
        {
            var phone = Clubs("carys");
            // The extra place lives only for this search; the finally block clears Host.Places
            // even if an assertion fails, so later searches see no Tenby.
            Host.Places.Add(new Place("pl_tenby", "Tenby", "Pembrokeshire, UK", 51.672, -4.703));
            try
            {
                phone.Execute("menu itemSearch");
                phone.Execute("type searchEditText ten");
                var screen = phone.Execute($"row recyclerView {Row(phone, "recyclerView", "Tenby")}");
                Assert.Contains("text_location (TextView) \"Tenby\"", screen);
                Assert.Contains("\"14.6 km\"", screen);
            }
            finally
            {
                Host.Places.Clear();
            }

            phone.Execute("menu itemSearch");
            var region = phone.Execute($"row recyclerView {Row(phone, "recyclerView", "North Wales")}");
            Assert.Contains("text_location (TextView) \"North Wales\"", region);
            // Only the screen text before the first "Pay a green fee" is searched, so Cardiff Bay
            // may still appear further down. IndexOf gives -1 if that text is missing, and
            // Substring then throws, so the text is required as well.
            Assert.DoesNotContain("Cardiff Bay Golf Club", region.Substring(0, region.IndexOf("Pay a green fee")));

            // Today again: a club that takes green fees but no bookings goes straight to paying
            // today's green fee.
            phone.Execute("row dayRecyclerView 0");
            phone.Execute("menu itemSearch");
            phone.Execute("type searchEditText pembroke");
            // Typing "pembroke" puts the club at list position 1; picking it must open
            // SecondaryActivity on the green fee screen, not on tee times.
            Assert.Contains("[SecondaryActivity] Pay a green fee", phone.Execute("row recyclerView 1"));
        }

        /// <summary>Tapping a club's marker label opens its tee times.</summary>
        [Fact]
        public void MapShowsTheClubsAndOpensOne()
        {
            var phone = Clubs("alice");
            phone.Execute("menu itemMap");
            var fragment = (Android.Gms.Maps.SupportMapFragment)((AndroidX.Fragment.App.FragmentActivity)phone.Activity).SupportFragmentManager.FindFragmentById(Resource.Id.map_container);
            // GetMapAsync hands the map to the callback rather than returning it, so MapReady
            // keeps it. The "wait" afterwards lets the callback run before ready.Map is read;
            // without it Map could still be null.
            var ready = new MapReady();
            Host.Run(() => fragment.GetMapAsync(ready));
            phone.Execute("wait");

            // Assert.Single fails if the map shows anything but exactly one marker for this
            // member.
            var marker = Assert.Single(ready.Map.Markers);
            Assert.Equal("Cardiff Bay Golf Club", marker.Title);
            // An info window click stands in for tapping the marker's label; the next screen must
            // be SecondaryActivity titled with the club.
            Host.Run(() => ready.Map.PerformInfoWindowClick(marker));
            Assert.Contains("[SecondaryActivity] Cardiff Bay Golf Club", phone.Execute("wait"));
        }

        /// <summary>
        /// Derives from Java.Lang.Object because an Android callback interface in .NET for Android
        /// is implemented on a Java-backed object.
        /// </summary>
        private class MapReady : Java.Lang.Object, Android.Gms.Maps.IOnMapReadyCallback
        {
            public Android.Gms.Maps.GoogleMap Map { get; private set; }

            public void OnMapReady(Android.Gms.Maps.GoogleMap googleMap) => Map = googleMap;
        }

        [Fact]
        public void TeeTimesFilteredToFriends()
        {
            var phone = Clubs("alice");
            TeeTimes(phone, "Cardiff Bay Golf Club", 2);
            Assert.Contains("\"08:00\"", phone.Screen());

            // With the friends filter on, the 08:00 slot must disappear and a slot listing the two
            // named friends must remain.
            var screen = phone.Execute("tap filterFriends");
            Assert.DoesNotContain("\"08:00\"", screen);
            Assert.Contains("\"Alice Morgan, Bryn Davies\"", screen);
        }

        [Fact]
        public void NewBookingFromTheCalendarOpensTheDaysTeeTimes()
        {
            // The England manifest gives the dashboard with a bookings segment and a "New booking"
            // row, which the Wales manifest used by Clubs does not open here.
            var phone = AppFixture.SignIn("bryn", manifestPath: AppFixture.ManifestFor("England"));
            phone.Execute("tap button_segment_bookings");
            phone.Execute($"row dashboard_recycler_view {Row(phone, "dashboard_recycler_view", "New booking")}");

            var day = DateTime.Today.AddDays(4);
            // Date rows are labelled "d MMM", so the row for today plus 4 days is found by that
            // label. The tee times then open on that day, with the "All" filter checked.
            var screen = phone.Execute($"row booking_dates_recyclerView {Row(phone, "booking_dates_recyclerView", day.ToString("d MMM"))}");
            Assert.Contains($"\"{day:ddd d}\" [selected]", screen);
            Assert.Contains("filterAll (RadioButton) \"All\" [checked]", screen);
        }

        [Fact]
        public void AutoBookingForADayBeforeTheTeeSheetOpensIsListedOnTheDashboard()
        {
            var id = NewClubMember("Auto", "Booker");
            var phone = AppFixture.SignIn(AppFixture.UserName(id), manifestPath: AppFixture.ManifestFor("England"));
            phone.Execute("tap button_segment_bookings");
            phone.Execute($"row dashboard_recycler_view {Row(phone, "dashboard_recycler_view", "New booking")}");

            // The day is 20 days ahead, and the test expects the app to save an auto-booking for
            // it rather than showing a tee sheet.
            var day = DateTime.Today.AddDays(20);
            phone.Execute($"row booking_dates_recyclerView {Row(phone, "booking_dates_recyclerView", day.ToString("d MMM"))}");
            phone.Execute("tap saveButton");

            // Assert.Single with a predicate fails unless exactly one auto-booking belongs to the
            // new member. The window is traced from the day: today+20 at 00:00, plus 8 hours is
            // the 08:00 start, plus 10 hours is the 10:00 end.
            var saved = Assert.Single(Store.All("AutoBookings"), a => a.I("OwnerPassportId") == id);
            Assert.Equal(day.AddHours(8), saved.D("StartTime"));
            Assert.Equal(day.AddHours(10), saved.D("EndTime"));
            // Back on the dashboard's bookings segment: the auto-booking, then the suggestions.
            var screen = phone.Screen();
            // The dashboard line shows the same 08:00–10:00 window, joined with an en dash,
            // followed by the club and course.
            Assert.Contains($"\"{day:d MMM yyyy} 08:00–10:00 Cardiff Bay Golf Club Bay Course\"", screen);
            Assert.Contains("\"Tee time: ", screen);
            Assert.Contains("\"Auto-booking: ", screen);
        }

        /// <summary>Alice adds Dylan, who pays his own fee, so she pays nothing.</summary>
        [Fact]
        public void MemberBookingWithAPlayerWhoPaysHisOwnFee()
        {
            var phone = Clubs("alice");
            TeeTimes(phone, "Cardiff Bay Golf Club", 3);
            phone.Execute($"row timeslotRecyclerView {Row(phone, "timeslotRecyclerView", "12:00")}");
            phone.Execute("row recyclerView 4");
            phone.Execute("type remarks_edit dylan");
            phone.Execute("dialog positive");
            // Before a payee is chosen the total is £35.00; choosing the added player as his own
            // payee must bring it to £0.00.
            Assert.Contains("total_value (TextView) \"£35.00\"", phone.Execute("dialog Dylan Hughes"));

            phone.Execute("row recyclerView 5");
            Assert.IsType<AddBookingEntryPayeeActivity>(phone.Activity);
            Assert.Contains("total_value (TextView) \"£0.00\"", phone.Execute($"row recyclerView {Row(phone, "recyclerView", "Dylan Hughes")}"));
            phone.Execute("tap book_button");

            // Order() sorts the passport ids, so the check does not depend on the order in which
            // the server stored the two entries.
            Assert.Equal(new[] { 1001, 1004 }, Entries(1, DateTime.Today.AddDays(3).AddHours(12)).Select(e => e.I("PassportId")).Order());
        }

        /// <summary>A member with no stored card pays in the payment page; a card the gateway refuses pays nothing.</summary>
        [Fact]
        public void CardPaymentInThePaymentPage()
        {
            var id = AppFixture.NewMember("Card", "Payer");
            var phone = Clubs(AppFixture.UserName(id));
            phone.Execute("menu itemSearch");
            phone.Execute("type searchEditText cardiff");
            phone.Execute("row recyclerView 1");
            phone.Execute("row dayRecyclerView 5");
            // The one-player filter with a new member who has no stored card makes booking lead to
            // the card payment page for one £50.00 place.
            phone.Execute("tap filterOnePlayer");
            phone.Execute($"row timeslotRecyclerView {Row(phone, "timeslotRecyclerView", "11:00")}");
            phone.Execute("tap book_button");
            Assert.Contains("\"Card payment Pay £50.00 Pay\"", phone.Screen());

            // A card number the gateway refuses must leave an error on the page and no entry in
            // the slot.
            Assert.Contains("The card number is not valid.", Pay(phone, GoodCard.Replace("4242424242424242", "4242424242424241")));
            Assert.Empty(Entries(1, DateTime.Today.AddDays(5).AddHours(11)));

            Pay(phone, GoodCard);
            Assert.IsType<MainActivity>(phone.Activity);
            // After the accepted card the app returns to the main screen, and the slot holds
            // exactly one entry, for the new member.
            Assert.Equal(id, Assert.Single(Entries(1, DateTime.Today.AddDays(5).AddHours(11))).I("PassportId"));
        }

        /// <summary>A guest (signed out: the app keeps the name and profile) opens the tee times the clubs tab sends, books and pays.</summary>
        [Fact]
        public void GuestBooksAndPays()
        {
            var phone = GuestTeeTimes(4);
            phone.Execute($"row timeslotRecyclerView {Row(phone, "timeslotRecyclerView", "13:00")}");
            phone.Execute("type name_editText Gwen");
            phone.Execute("type email_editText gwen@example.com");
            phone.Execute("tap pay_button");
            // Paying is reached only after a name and a valid email are entered; the page asks for
            // £200.00.
            Assert.Contains("Pay £200.00", phone.Screen());

            Pay(phone, GoodCard);
            // The guest flow started signed out, so after paying the app goes back to the login
            // screen. The slot then holds four entries, each under the guest's first name.
            Assert.IsType<UI.Login.LoginActivity>(phone.Activity);
            Assert.Equal(new[] { "Gwen", "Gwen", "Gwen", "Gwen" }, Entries(1, DateTime.Today.AddDays(4).AddHours(13)).Select(e => e.S("FirstName")));
        }

        /// <summary>The guest's name and email are checked before anything is booked.</summary>
        [Fact]
        public void GuestBookingNeedsANameAndAValidEmail()
        {
            var phone = GuestTeeTimes(6);
            phone.Execute($"row timeslotRecyclerView {Row(phone, "timeslotRecyclerView", "13:00")}");
            phone.Execute("type email_editText not-an-address");
            phone.Execute("tap pay_button");

            // The failed check keeps the user on SecondaryActivity. The first tap is checked only
            // for the name error; the email error is checked once a name is given.
            Assert.IsType<SecondaryActivity>(phone.Activity);
            Host.Run(() =>
            {
                Assert.Equal("Please enter your name.", phone.Activity.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.name_layout).Error);
            });
            phone.Execute("type name_editText Gwen");
            phone.Execute("tap pay_button");
            Host.Run(() => Assert.Equal("Please enter a valid email address.", phone.Activity.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.email_layout).Error));
            // Neither failed tap may book anything, so the slot stays empty.
            Assert.Empty(Entries(1, DateTime.Today.AddDays(6).AddHours(13)));
        }

        private static Phone GuestTeeTimes(int days)
        {
            // Signs in and then out, so the app is signed out but, as the test summary notes,
            // still holds a name and profile.
            var phone = AppFixture.SignIn("carys");
            phone.Execute("menu nav_logout");
            // Starts SecondaryActivity directly with the extras the clubs tab would send: club 1
            // as JSON, the day as DateTime ticks, and the tee times fragment named by its full
            // type name.
            Host.Run(() => phone.Activity.StartActivity(new Android.Content.Intent(phone.Activity, typeof(SecondaryActivity))
                .PutExtra("solsavia.club", "{\"ClubId\": 1, \"Name\": \"Cardiff Bay Golf Club\"}")
                .PutExtra("solsavia.date", DateTime.Today.AddDays(days).Ticks)
                .PutExtra("ContentFragment", typeof(TimeslotsFragment).FullName)));
            // "wait" lets the started activity come up before the caller reads its rows.
            phone.Execute("wait");
            return phone;
        }

        [Fact]
        public void GreenFeePaidByCardAndItsReceipts()
        {
            var id = AppFixture.NewMember("Green", "Fee");
            var phone = Clubs(AppFixture.UserName(id));
            phone.Execute($"row recyclerView {Row(phone, "recyclerView", "Pembroke Links")}");
            // Fee rows are matched by their whole text, so the fee name and price must read
            // exactly "Visitor 9 holes £35.00".
            phone.Execute($"row fee_list {Row(phone, "fee_list", "Visitor 9 holes £35.00")}");
            phone.Execute("tap pay_button");

            // The text after paying is the receipt, which lists the fee line and the course's
            // scorecard activation code.
            var receipt = Pay(phone, GoodCard);
            Assert.Contains("1 × Visitor 9 holes £35.00", receipt);
            Assert.Contains("Scorecard activation code: LINKS9", receipt);

            phone.Execute("back");
            // The regex accepts any text between the club name and the amount, as long as it
            // contains no quote.
            Assert.Matches("\"Pembroke Links, [^\"]+: £35.00\"", phone.Execute("menu nav_receipts"));
        }

        [Fact]
        public void CheckInFromTheNotice()
        {
            var phone = AppFixture.SignIn("fionn");
            phone.Execute("menu navigation_bookings");
            // The first save is on the check-in notice, and the second saves the form once the
            // phone number is typed.
            phone.Execute("tap saveButton");
            phone.Execute("type phone_editText 07700 900999");
            phone.Execute("tap saveButton");
            Assert.IsType<MainActivity>(phone.Activity);

            // Last() takes the newest check-in in the Store; its keys are read in camelCase,
            // unlike the PascalCase keys used for members and slots.
            var checkIn = Store.All("CheckIns").Last();
            Assert.Equal("07700 900999", checkIn.S("phoneNumber"));
            Assert.Equal(1, checkIn.I("clubId"));
        }

        [Fact]
        public void CourseMarkersWithThePlayingHandicap()
        {
            var phone = AppFixture.SignIn("alice");
            phone.Execute("menu nav_courseSearch");
            phone.Execute("type searchField bay");
            phone.Execute("key searchField");
            var screen = phone.Execute("row list 0");
            Assert.Contains("\"Red (Female)\"", screen);
            // The markers screen for this member shows the Red (Female) tees with a playing
            // handicap of 16.0.
            Assert.Contains("playingHandicapText (TextView) \"16.0\"", screen);

            phone.Execute("tap holesFilterPlayerNineFilterMarkersActivity");
            // Switching to nine holes and typing a handicap index of 20.0 must give a playing
            // handicap of 12.0.
            Assert.Contains("playingHandicapText (TextView) \"12.0\"", phone.Execute("type handicapIndex 20.0"));
        }

        /// <summary>Another union's app (England) has member accounts; a top-up with a new card can save the card.</summary>
        [Fact]
        public void TopUpWithANewCard()
        {
            var id = NewClubMember("Top", "Up");
            var account = Store.Add("Accounts", new System.Text.Json.Nodes.JsonObject
            {
                ["AccountUID"] = $"a{id}-bar", ["PassportId"] = id, ["ClubId"] = 1, ["DisplayName"] = "Bar card", ["AccountBalance"] = 5, ["MinimumTopupAmount"] = 10, ["Transactions"] = new System.Text.Json.Nodes.JsonArray(),
            });
            var phone = AppFixture.SignIn(AppFixture.UserName(id), manifestPath: AppFixture.ManifestFor("England"));
            phone.Execute("menu nav_membershipContribs");
            phone.Execute("row list 0");
            phone.Execute("type amount_editText 30");
            // tap-row taps the rules checkbox inside row 0, which must be ticked before row 0
            // starts the top-up.
            phone.Execute("tap-row recyclerView 0 cbAcceptRules");
            phone.Execute("row recyclerView 0");

            Assert.Contains("£30.00 was added to Bar card.", Pay(phone, GoodCard.Replace("4242424242424242", "5555555555554444")));
            // The old balance of 5 plus the 30 topped up gives 35.
            Assert.Equal(35m, account.M("AccountBalance"));
            // The saved card is stored with every group but the last four digits masked, so
            // 5555555555554444 is kept as "**** **** **** 4444".
            Assert.Equal("**** **** **** 4444", Store.Member(id)["Card"].S("CardNumber"));
        }

        [Fact]
        public void TermsAndConditionsInAWebView()
        {
            var phone = AppFixture.SignIn(AppFixture.UserName(NewClubMember("Terms", "Reader")));
            phone.Execute("menu navigation_scorecards");
            phone.Execute("tap manage_scorecard_button");
            // The terms link is on the manage scorecard screen; tapping it must open
            // ViewTermsConditionsActivity showing the refund rule text.
            var screen = phone.Execute("tap termsText");

            Assert.IsType<ViewTermsConditionsActivity>(phone.Activity);
            Assert.Contains("A booking cancelled 24 hours or more before the tee time is refunded in full.", screen);
        }
    }
}
