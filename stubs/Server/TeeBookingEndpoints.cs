// Stand-in for the union's REST back end: tee times, locks, bookings, auto-bookings and green fees (teebooking/).
using System.Globalization;
using System.Text.Json.Nodes;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class TeeBookingEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        var g = api.MapGroup("teebooking");
        g.On("GET", "clubs", r => new { Clubs = All("Clubs").Where(c => c.B("HasTBP")).Select(c => ClubView(c)) });
        g.On("POST", "club-name-match", r => new { Clubs = All("Clubs").Where(c => (c.B("HasTBP") || c.B("HasUFP")) && c.S("Name").Contains(r.Body.S("Name") ?? "", StringComparison.OrdinalIgnoreCase)).Select(c => ClubView(c)) });
        g.On("GET", "regions", r => new { Regions = Regions(c => c.B("HasTBP")) });
        g.On("GET", "regions/all", r => new { Regions = Regions(c => true) });
        g.On("GET", "courses/{clubId}", r =>
        {
            var club = Club(r.R("clubId"));
            return new { Courses = club.Objects("Courses").Select(c => CourseView(c)), IsCourseSelectionAllowedForAutoBookings = club.Objects("Courses").Count() > 1 };
        });
        g.On("POST", "club-address-distance", r =>
        {
            var club = Club(r.Body.I("ClubId"));
            return new { AddressLines = club["AddressLines"], Club = ClubView(club, r.Body["UserLocation"]), DistanceKM = DistanceKm(r.Body["UserLocation"], club) };
        });
        g.On("POST", "search-location", r =>
        {
            var date = r.Body.D("Date").Date;
            var mode = r.Body.S("SearchMode");
            var clubs = All("Clubs").Where(c => c.B("HasTBP") && c.S("CountryCode") == Db.S("CountryCode")
                && (mode != "HomeClub" || (r.User != null && IsMemberAt(r.User, c.I("ClubId")))) && (mode != "Region" || c.I("RegionId") == r.Body.I("RegionId")));
            return new { Results = Availability(r, clubs, date, c => FindSlots(r, c, c.Objects("Courses").First(), date, 1, false, false).Count > 0) };
        });
        g.On("POST", "search-greenfeepaymentclubs", r => new { Results = Availability(r, All("Clubs").Where(c => c.B("HasUFP")), r.Body.D("Date").Date, c => true) });
        g.On("POST", "list-future-and-suggested-dates", r =>
        {
            var club = Club(r.Body.I("ClubId"));
            var course = r.Body.In("CourseId") is { } id ? Course(id) : club.Objects("Courses").First();
            // Days whose tee sheet is open list tee times (Normal); later days take auto-bookings (Open).
            var last = DateTime.Today.AddDays(club["TeeTimes"].I("DaysAhead"));
            var from = new[] { r.Body.Dn("FromDate")?.Date ?? DateTime.Today, DateTime.Today }.Max();
            var to = r.Body.Dn("ToDate")?.Date ?? last;
            var dates = Enumerable.Range(0, Math.Max(0, (to - from).Days + 1)).Select(d => from.AddDays(d))
                .Select(d => new { Day = d, Date = Date(d), Open = d > last }).ToList();
            return new
            {
                BookingDates = dates.Select(d => new { d.Date, Status = d.Open ? "Open" : "Normal" }),
                SuggestedDates = dates.Where(d => !d.Open && FindSlots(r, club, course, d.Day, 1, false, false).Count > 0).Take(r.Body.In("RequiredSuggestionCount") ?? 3).Select(d => new { d.Date, Type = "Booking" }),
            };
        });
        g.On("POST", "search-slots", r =>
        {
            var club = Club(r.Body.I("ClubId"));
            var course = r.Body.In("CourseId") is { } id ? Course(id) : club.Objects("Courses").First();
            return SlotsResponse(r, club, course, r.Body.D("Date").Date, Math.Max(1, r.Body.I("NoOfPlayers")), r.Body.B("SpecialsOnly"), r.Body.B("OnlyShowMemberSlots"));
        });
        g.On("POST", "load-slot-for-editing", r => SlotView(SlotById(r.Body.I("SlotId")), r.User));
        g.On("POST", "lock-timeslots", r =>
        {
            var owner = LockOwner(r, r.Body.In("LockId"));
            var slots = r.Body.Ints("SlotIds").Select(SlotById).ToList();
            foreach (var s in slots)
            {
                if (LockedByOther(s, owner)) throw new ApiError(409, "This tee time is being booked by someone else. Please choose another.");
                if (Free(s) == 0) throw new ApiError(400, "This tee time is fully booked.");
            }
            foreach (var s in slots) { s["LockOwner"] = owner; s["LockedUntil"] = Date(DateTime.Now.AddMinutes(Math.Clamp(r.Body.In("LockDuration") ?? 5, 1, 15))); }
            return null;
        });
        g.On("POST", "release-all-timeslot-locks", r => { Unlock(LockOwner(r, r.Body.In("LockId")), r.Body.I("ClubId")); return null; });
        g.On("GET", "friends-eligibility", r =>
        {
            var slot = SlotById(r.QI("timeSlotId") ?? 0);
            return new { Friends = FriendIds(r.MyId).Select(Member).OrderBy(Name).Select(m => PlayerView(m, r.MyId, slot)) };
        });
        g.On("POST", "search-friends-and-members", r => new { Results = SearchPlayers(r, SlotById(r.Body.I("SlotId"))) });
        g.On("POST", "search-friends-and-members-autobooking", r => new { Results = SearchPlayers(r, null) });
        g.On("POST", "autobooking-friends", r => new { Friends = FriendIds(r.MyId).Select(Member).OrderBy(Name).Select(m => PlayerView(m, r.MyId, null)) });
        g.On("POST", "calculate-charges", r =>
        {
            var slot = SlotById(r.Body.I("SlotId"));
            var (lines, total, previous) = Charges(r, slot);
            return new
            {
                Entries = lines, BookingFee = 0m, PreviousPayments = previous, TicketId = r.Body.In("TicketId"), AllowMultiplePayees = r.User != null && Club(slot.I("ClubId"))["TeeTimes"].B("AllowMultiplePayees"),
                // The booker ("ME"), or a member playing in the booking (keyed by their place), may pay a player's fee.
                EligiblePayees = r.User == null ? [] : Players(r.Body).Where(p => p.S("Name") != "Cancel" && p.B("PlayerChecked") && MemberOrNull(p.In("ChargePlayerId")) is { } m && m != r.User)
                    .Select(p => (key: p.I("PlayerNum").ToString(), no: p.I("PlayerNum"), m: Member(p.I("ChargePlayerId")))).Prepend((key: "ME", no: 0, m: r.Me))
                    .Select(x => new { PlayerNo = x.no, PayeeKey = x.key, PassportId = x.m.I("PassportId"), MemberId = x.key == "ME" ? (int?)null : x.m.I("PassportId"), CentralMemberCode = x.m.S("CentralMemberCode"), PlayerName = Name(x.m), Email = x.m.S("Email") }),
            };
        });
        g.On("POST", "save-booking-changes", r =>
        {
            var slot = SlotById(r.Body.I("SlotId"));
            var owner = LockOwner(r, r.Body.In("LockId"));
            if (LockedByOther(slot, owner)) throw new ApiError(409, "This tee time is being booked by someone else. Please choose another.");
            var (_, total, previous) = Charges(r, slot);
            var due = total - previous;
            CheckBooking(r, slot);
            if (due > 0 && r.Body.B("DoRedirect"))
            {
                var pay = StartPayment(r, "booking", due, r.Body.Copy());
                return BookingState(slot, r, false, true, "Payment is required to complete this booking.", pay);
            }
            if (due > 0 && Card(r) == null) return BookingState(slot, r, false, true, "Payment is required to complete this booking.", null);
            Apply(slot, r.Body, r.User, owner);
            return BookingState(slot, r, true, false, due > 0 ? $"£{due:0.00} was charged to your card." : "Your booking is confirmed.", null);
        });
        g.On("POST", "save-booking-changes-confirm", r =>
        {
            var pay = ConfirmPayment(r, "booking");
            var slot = SlotById(pay["Order"].I("SlotId"));
            Apply(slot, pay["Order"].AsObject(), r.User, LockOwner(r, r.Body.In("LockId")));
            return BookingState(slot, r, true, false, $"£{pay.M("Amount"):0.00} was paid. Your booking is confirmed.", null);
        });
        g.On("POST", "user-bookings-and-suggestions", r => BookingsAndSuggestions(r, r.Body.In("ClubId"), r.Body.In("RequiredSuggestionCount")));

        // auto-bookings: standing requests the club fills when its sheet opens
        g.On("GET", "autobookings/{id}", r => new { AutoBooking = MyAutoBooking(r) });
        g.On("DELETE", "autobookings/{id}", r => { A("AutoBookings").Remove(MyAutoBooking(r)); return null; });
        g.On("POST", "autobookings", r => new { Booking = SaveAutoBooking(r, new JsonObject { ["BookingId"] = NextId(All("AutoBookings"), "BookingId"), ["OwnerPassportId"] = r.MyId }) });
        g.On("POST", "autobookings/{id}", r => new { Booking = SaveAutoBooking(r, MyAutoBooking(r)) });

        // green fees paid without a booking (unattended clubs)
        g.On("POST", "list-greenfees", r =>
        {
            var club = Club(r.Body.I("ClubId"));
            var group = FeeGroup(club, MemberOrNull(r.Body.In("memberId")) ?? (r.Body.In("nonAffiliateId") == null ? r.User : null));
            return new { Results = club.Objects("Fees").Where(f => r.Body.B("showallfee") || f.S("Group") == group).Select(FeeView) };
        });
        g.On("POST", "calculate-playergreenfees", r =>
        {
            var (lines, total) = GreenFees(r);
            return new { Entries = lines, BookingFee = total, PreviousPayments = 0 };
        });
        g.On("POST", "greenfee-payments", r =>
        {
            var (lines, total) = GreenFees(r);
            if (total <= 0) throw new ApiError(400, "Please choose at least one green fee.");
            if (r.Body.B("DoRedirect"))
            {
                var pay = StartPayment(r, "greenfee", total, r.Body.Copy());
                return GreenFeeState(r, lines, total, null, pay);
            }
            if (Card(r) == null) return GreenFeeState(r, lines, total, null, null);
            return GreenFeeState(r, lines, total, Receipt(r, r.Body, total), null);
        });
        g.On("POST", "greenfee-payments-confirm", r =>
        {
            var pay = ConfirmPayment(r, "greenfee");
            var order = pay["Order"].AsObject();
            var (lines, total) = GreenFees(r, order);
            return GreenFeeState(r, lines, total, Receipt(r, order, total), null);
        });
        g.On("POST", "list-greenfee-payments", r => new { Results = MyReceipts(r).Where(p => p.D("PaidDate").Date == r.Body.D("ByDate").Date) });
        g.On("GET", "greenfee-payments", r =>
        {
            var (page, more) = Page(MyReceipts(r), "UnattendedFeePaymentId", r.QI("rangeFromPaymentId"), r.QI("pageSize") ?? 20);
            return new { Results = page, HasMore = more };
        });
        g.On("POST", "greenfee-payments-details", r => MyReceipts(r).Find("UnattendedFeePaymentId", r.Body.I("PaymentId"), "Payment"));
    }

    // ---- tee sheet: each club's rules make the day's slots the first time a day is asked for ----
    static IEnumerable<JsonObject> Day(JsonObject course, DateTime date)
    {
        var slots = All("Slots").Where(s => s.I("CourseId") == course.I("CourseId") && s.D("SlotDateTime").Date == date.Date).ToList();
        if (slots.Count > 0) return slots;
        var club = ClubOfCourse(course.I("CourseId"));
        var rules = club["TeeTimes"];
        for (var t = TimeSpan.Parse(rules.S("First")); t <= TimeSpan.Parse(rules.S("Last")); t += TimeSpan.FromMinutes(rules.I("IntervalMinutes")))
            slots.Add(Add("Slots", new JsonObject
            {
                ["TimeSlotId"] = NextId(All("Slots"), "TimeSlotId", 100001), ["ClubId"] = club.I("ClubId"), ["CourseId"] = course.I("CourseId"), ["SlotDateTime"] = Date(date.Date + t),
                ["NumberOfTimeSlots"] = rules.I("Players"), ["Entries"] = new JsonArray(),
            }));
        return slots;
    }

    public static JsonObject Slot(int courseId, DateTime time) => Day(Course(courseId), time).FirstOrDefault(s => s.D("SlotDateTime") == time) ?? throw new ApiError(404, "There is no tee time then.");
    public static JsonObject SlotById(int id) => All("Slots").Find("TimeSlotId", id, "Tee time");
    static int Free(JsonObject slot) => slot.I("NumberOfTimeSlots") - slot.Objects("Entries").Count();
    static bool MemberOnly(JsonObject slot) => slot.D("SlotDateTime").TimeOfDay < TimeSpan.Parse(Club(slot.I("ClubId"))["TeeTimes"].S("MemberOnlyBefore") ?? "00:00");
    static bool Twilight(JsonObject slot) => slot.D("SlotDateTime").TimeOfDay >= TimeSpan.Parse(Club(slot.I("ClubId"))["TeeTimes"].S("TwilightFrom") ?? "23:59");
    /// <summary>A signed-in member holds locks as themself, whatever lock id the app sends; a guest by the lock id.</summary>
    static string LockOwner(Req r, int? lockId) => r.User != null ? $"u{r.MyId}" : $"g{lockId}";
    static bool LockedByOther(JsonObject slot, string owner) => slot.S("LockOwner") is { } o && o != owner && slot.D("LockedUntil") > DateTime.Now;

    static void Unlock(string owner, int clubId)
    {
        foreach (var s in All("Slots").Where(s => s.S("LockOwner") == owner && (clubId == 0 || s.I("ClubId") == clubId))) { s.Remove("LockOwner"); s.Remove("LockedUntil"); }
    }

    /// <summary>Bookable slots: in the future, inside the booking window, with room, not locked by another, member-only times for members only.</summary>
    public static List<JsonObject> FindSlots(Req r, JsonObject club, JsonObject course, DateTime date, int players, bool specialsOnly, bool friendsOnly)
    {
        if (date > DateTime.Today.AddDays(club["TeeTimes"].I("DaysAhead"))) return [];
        var member = r.User != null && IsMemberAt(r.User, club.I("ClubId"));
        return Day(course, date).Where(s => s.D("SlotDateTime") > DateTime.Now && Free(s) >= players && !LockedByOther(s, LockOwner(r, 0)) && (member || !MemberOnly(s))
                && (!specialsOnly || Twilight(s)) && (!friendsOnly || s.Objects("Entries").Any(e => r.User != null && AreFriends(e.I("PassportId"), r.MyId)))).ToList();
    }

    public static object SlotsResponse(Req r, JsonObject club, JsonObject course, DateTime date, int players, bool specialsOnly, bool friendsOnly)
    {
        var rules = club["TeeTimes"];
        var open = date <= DateTime.Today.AddDays(rules.I("DaysAhead"));
        var slots = FindSlots(r, club, course, date, players, specialsOnly, friendsOnly);
        return new
        {
            Slots = slots.Select(s => SlotView(s, r.User)), AllowBookingsForToday = true, CanCreateAutoBooking = r.User != null && IsMemberAt(r.User, club.I("ClubId")),
            OpensToday = false, NextDayOpensAt = open ? null : Date(date.AddDays(-rules.I("DaysAhead"))),
            NoAvailableTimeSlotsMessage = slots.Count > 0 ? null : open ? "There are no tee times available on this day." : $"Tee times open {rules.I("DaysAhead")} days ahead.",
        };
    }

    public static JsonObject SlotView(JsonObject slot, JsonObject viewer)
    {
        var (fee, _) = Fee(Club(slot.I("ClubId")), viewer, false, slot);
        return new JsonObject
        {
            ["TimeSlotId"] = slot.I("TimeSlotId"), ["SlotDateTime"] = slot.S("SlotDateTime"), ["FriendlySlotAlias"] = $"Tee 1 {slot.D("SlotDateTime"):HH:mm}", ["IsDiscount"] = Twilight(slot),
            ["MinGreenFee"] = fee, ["NumberOfTimeSlots"] = slot.I("NumberOfTimeSlots"), ["AffiliatedMembersOnly"] = MemberOnly(slot), ["NineHoleSlot"] = false, ["StartTee"] = 1,
            ["Entries"] = Arr(slot.Objects("Entries").Select(e => EntryView(e, viewer))),
        };
    }

    static object EntryView(JsonObject e, JsonObject viewer)
    {
        int? me = viewer?.I("PassportId");
        var visible = me != null && (e.In("PassportId") == me || e.In("BookedBy") == me || AreFriends(e.I("PassportId"), me.Value));
        return new
        {
            IsBooked = true, TimeSlotEntryId = e.I("TimeSlotEntryId"), PlayerNum = e.I("PlayerNum"), IsAffiliate = e.In("PassportId") != null, MemberCanEdit = me != null && (e.In("BookedBy") == me || e.In("PassportId") == me),
            NineHoleBooking = e.B("NineHoleBooking"), MemberCanSeeName = visible, PassportId = e.In("PassportId"), Name = visible ? $"{e.S("FirstName")} {e.S("LastName")}" : "Booked",
            FirstName = visible ? e.S("FirstName") : null, LastName = visible ? e.S("LastName") : null, Gender = e.S("Gender") ?? "Unknown", HandicapIndex = e.Mn("HandicapIndex"), HandicapText = HandicapText(e.Mn("HandicapIndex")),
            Email = visible ? e.S("Email") : null, ContactPhone = visible ? e.S("ContactPhone") : null, ChargePlayerNum = e.In("PlayerNum"),
        };
    }

    /// <summary>Adds a player (member or guest fields) to a slot; seed bookings use it too.</summary>
    public static JsonObject AddEntry(JsonObject slot, JsonObject player, int? bookedBy, bool nine = false, decimal fee = 0)
    {
        var e = new JsonObject
        {
            ["TimeSlotEntryId"] = NextId(All("Slots").SelectMany(s => s.Objects("Entries")), "TimeSlotEntryId", 500001), ["PassportId"] = player.In("PassportId"),
            ["FirstName"] = player.S("FirstName"), ["LastName"] = player.S("LastName"), ["Gender"] = player.S("Gender"), ["HandicapIndex"] = player.Mn("HandicapIndex"),
            ["Email"] = player.S("Email"), ["ContactPhone"] = player.S("PhoneNumber"), ["BookedBy"] = bookedBy ?? player.In("PassportId"), ["NineHoleBooking"] = nine, ["Fee"] = fee,
            ["PlayerNum"] = Enumerable.Range(1, slot.I("NumberOfTimeSlots")).First(n => slot.Objects("Entries").All(x => x.I("PlayerNum") != n)),
        };
        slot["Entries"].AsArray().Add(e);
        return e;
    }

    // ---- fees: the club's table by group (member here, union member elsewhere, visitor) and holes; twilight slots at a discount ----
    static string FeeGroup(JsonObject club, JsonObject player) => player == null ? "Visitor" : IsMemberAt(player, club.I("ClubId")) ? "Member" : HomeMembership(player) != null ? "Affiliated" : "Visitor";

    static (decimal amount, JsonObject row) Fee(JsonObject club, JsonObject player, bool nine, JsonObject slot)
    {
        var row = club.Objects("Fees").First(f => f.S("Group") == FeeGroup(club, player) && f.B("IsEighteenHoles") == !nine);
        var discount = slot != null && Twilight(slot) ? club["TeeTimes"].M("TwilightDiscountPercent") : 0;
        return (Math.Round(row.M("Amount") * (100 - discount) / 100, 2), row);
    }

    static object FeeView(JsonObject f) => new
    {
        ClubFeeDetailId = f.I("ClubFeeDetailId"), Amount = f.M("Amount"), IsDiscount = false, IsEighteenHoles = f.B("IsEighteenHoles"), Name = f.S("Name"), Group = f.S("Group"),
        IsCalculated = false, IsJuniorRate = false, IsAffiliatedRate = f.S("Group") == "Affiliated",
    };

    static IEnumerable<JsonObject> Players(JsonObject body) => body.Objects("Players").Concat(body.Objects("GuestPlayers"));

    static JsonObject PlayerOf(JsonObject entry) => MemberOrNull(entry.In("ChargePlayerId")) ?? new JsonObject
    {
        ["FirstName"] = entry.S("ChargePlayerFirstName"), ["LastName"] = entry.S("ChargePlayerLastName"), ["Gender"] = entry.S("ChargePlayerGender"),
        ["HandicapIndex"] = entry.Mn("ChargePlayerHandicapIndex"), ["Email"] = entry.S("ChargePlayerEmail"), ["PhoneNumber"] = entry.S("ChargePlayerPhoneNumber"),
    };

    /// <summary>The charge lines of a booking request: each kept player at their group's fee, charged to its payee; the total and the fees already paid on kept entries (previous payments) count the booker's ("ME") share.</summary>
    static (List<object> lines, decimal total, decimal previous) Charges(Req r, JsonObject slot)
    {
        var club = Club(slot.I("ClubId"));
        var lines = new List<object>();
        decimal total = 0, previous = 0;
        foreach (var p in Players(r.Body).Where(p => p.S("Name") != "Cancel" && p.B("PlayerChecked")))
        {
            var player = PlayerOf(p);
            var (amount, row) = Fee(club, player.In("PassportId") == null ? null : player, p.B("IsNineHole"), slot);
            var payee = p.In("ChargePlayerNumber")?.ToString() ?? "ME";
            if (payee == "ME")
            {
                total += amount;
                previous += slot.Objects("Entries").FirstOrDefault(e => e.I("TimeSlotEntryId") == p.I("OccupiedSlotId"))?.M("Fee") ?? 0;
            }
            lines.Add(new
            {
                PlayerNo = p.I("PlayerNum"), LineNo = lines.Count + 1, ClubFeeDetailId_GreenFee = row.I("ClubFeeDetailId"), Amount = amount, Description = $"{row.S("Name")} - {player.S("FirstName")} {player.S("LastName")}", Quantity = 1,
                Charge = new { PayeeKey = payee, Type = player.In("PassportId") == null ? 2 : 1, MemberId = player.In("PassportId"), Paid = false },
            });
        }
        return (lines, total, previous);
    }

    /// <summary>Refuses a booking the club's rules do not allow: too many players, a player twice, or past the member's limit of future bookings.</summary>
    static void CheckBooking(Req r, JsonObject slot)
    {
        var adds = Players(r.Body).Where(p => p.S("Name") == "Book" && p.B("PlayerChecked")).ToList();
        var cancels = Players(r.Body).Count(p => p.S("Name") == "Cancel");
        if (adds.Count > Free(slot) + cancels) throw new ApiError(400, $"Only {Free(slot)} places are left in this tee time.");
        foreach (var p in adds.Where(p => p.In("ChargePlayerId") != null))
            if (slot.Objects("Entries").Any(e => e.In("PassportId") == p.In("ChargePlayerId"))) throw new ApiError(400, $"{Name(Member(p.I("ChargePlayerId")))} is already booked in this tee time.", "PlayerNotAllowedException");
        var limit = Club(slot.I("ClubId"))["TeeTimes"].In("MaxBookingsPerMember");
        if (r.User != null && adds.Count > 0 && limit != null && !slot.Objects("Entries").Any(e => e.In("BookedBy") == r.MyId)
            && All("Slots").Count(s => s.I("ClubId") == slot.I("ClubId") && s.D("SlotDateTime") > DateTime.Now && s.Objects("Entries").Any(e => e.In("BookedBy") == r.MyId)) >= limit)
            throw new ApiError(400, $"You already have {limit} future bookings at this club, which is the most allowed.", "BookingLimitExceededException");
    }

    static void Apply(JsonObject slot, JsonObject body, JsonObject booker, string lockOwner)
    {
        var club = Club(slot.I("ClubId"));
        foreach (var p in Players(body))
        {
            var existing = slot.Objects("Entries").FirstOrDefault(e => e.I("TimeSlotEntryId") == p.I("OccupiedSlotId"));
            if (p.S("Name") == "Cancel" || (existing != null && !p.B("PlayerChecked"))) { if (existing != null) slot["Entries"].AsArray().Remove(existing); continue; }
            var player = PlayerOf(p);
            var fee = Fee(club, player.In("PassportId") == null ? null : player, p.B("IsNineHole"), slot).amount;
            if (existing != null) { existing["NineHoleBooking"] = p.B("IsNineHole"); existing["Fee"] = fee; }
            else if (p.B("PlayerChecked")) AddEntry(slot, player, booker?.I("PassportId"), p.B("IsNineHole"), fee);
        }
        Unlock(lockOwner, slot.I("ClubId"));
    }

    static object BookingState(JsonObject slot, Req r, bool done, bool payment, string message, JsonObject pay)
    {
        var state = BookingView(slot, r.User);
        state["IsSuccessful"] = done;
        state["PaymentRequired"] = payment;
        state["PaymentResponseMessage"] = message;
        state["Card"] = Card(r);
        state["RedirectToPaymentGatewayURL"] = pay?.S("Url");
        state["SignatureText"] = pay?.S("Signature");
        return state;
    }

    static JsonObject BookingView(JsonObject slot, JsonObject viewer)
    {
        var view = SlotView(slot, viewer);
        view["ClubId"] = slot.I("ClubId");
        view["CourseName"] = Course(slot.I("CourseId")).S("CourseName");
        view["NumberOfPlayersAllowed"] = slot.I("NumberOfTimeSlots");
        return view;
    }

    public static object BookingsAndSuggestions(Req r, int? clubId, int? count, object registrations = null)
    {
        var mine = All("Slots").Where(s => s.D("SlotDateTime") > DateTime.Now && (clubId is null or 0 || s.I("ClubId") == clubId)
                                         && s.Objects("Entries").Any(e => e.In("PassportId") == r.MyId || e.In("BookedBy") == r.MyId)).OrderBy(s => s.D("SlotDateTime"));
        var club = clubId is > 0 ? Club(clubId.Value) : HomeMembership(r.Me) is { } h ? Club(h.I("ClubId")) : null;
        var suggestions = club == null || !club.B("HasTBP") ? [] : Enumerable.Range(1, 7)
            .SelectMany(d => FindSlots(r, club, club.Objects("Courses").First(), DateTime.Today.AddDays(d), 2, false, false).Take(1)).Take(count ?? 3)
            .Select(s => new { Club = ClubView(club), Course = CourseView(Course(s.I("CourseId"))), SlotDateTime = s.S("SlotDateTime"), NumberOfPlayersAllowed = Free(s), TimeSlotId = s.I("TimeSlotId"), StartTee = 1, ConfidenceFactor = 0.5 });
        // The days just past the tee sheet's window take auto-bookings, from the club's members (as CanCreateAutoBooking): each day's window of tee times.
        var rules = club?["TeeTimes"];
        var autoSuggestions = club == null || !club.B("HasTBP") || !IsMemberAt(r.Me, club.I("ClubId")) ? [] : Enumerable.Range(rules.I("DaysAhead") + 1, count ?? 3).Select(d => DateTime.Today.AddDays(d))
            .Select(d => new { Club = ClubView(club), Course = CourseView(club.Objects("Courses").First()), MinimumDateTime = Date(d + TimeSpan.Parse(rules.S("First"))), MaximumDateTime = Date(d + TimeSpan.Parse(rules.S("Last"))), NumberOfPlayersAllowed = rules.I("Players") });
        return new
        {
            Bookings = mine.Select(s => BookingView(s, r.User)), AutoBookings = All("AutoBookings").Where(a => a.I("OwnerPassportId") == r.MyId),
            BookingSuggestions = suggestions, AutoBookingSuggestions = autoSuggestions, EventRegistrations = registrations,
        };
    }

    static IEnumerable<object> Availability(Req r, IEnumerable<JsonObject> clubs, DateTime date, Func<JsonObject, bool> open) => clubs.Where(open)
        .OrderBy(c => DistanceKm(r.Body["UserLocation"], c) ?? 0).ThenBy(c => c.S("Name")).Select(c =>
        {
            var fees = c.Objects("Fees").Where(f => f.S("Group") == FeeGroup(c, r.User)).Select(f => f.M("Amount")).DefaultIfEmpty(0).ToList();
            var day = Day(c.Objects("Courses").First(), date).Select(s => s.D("SlotDateTime")).ToList();
            return new
            {
                Club = ClubView(c, r.Body["UserLocation"], r.User), CourseId = c.Objects("Courses").First().I("CourseId"), DistanceKM = DistanceKm(r.Body["UserLocation"], c),
                HighlightPrice = c["TeeTimes"]?.S("TwilightFrom") != null, Holes = string.Join("/", c.Objects("Courses").Select(x => x.Ints("Pars").Count()).Distinct()),
                Price = fees.Min() == fees.Max() ? $"£{fees.Min():0.00}" : $"£{fees.Min():0.00} - £{fees.Max():0.00}", PriceAnnotation = "per player",
                TimeRangeText = $"{day.Min():HH:mm} - {day.Max():HH:mm}", DefaultFilterNineHole = false, DefaultFilterSpecialsOnly = false,
            };
        });

    static IEnumerable<object> Regions(Func<JsonObject, bool> which) => All("Regions").Select(g => new
    {
        RegionId = g.I("RegionId"), Region = g.S("Region"), MapCenterLatitude = g.Mn("MapCenterLatitude"), MapCenterLongitude = g.Mn("MapCenterLongitude"),
        Clubs = All("Clubs").Where(c => c.I("RegionId") == g.I("RegionId") && which(c)).Select(c => ClubView(c)),
    });

    static object PlayerView(JsonObject m, int viewer, JsonObject slot)
    {
        var booked = slot != null && slot.Objects("Entries").Any(e => e.In("PassportId") == m.I("PassportId"));
        var club = slot == null ? null : Club(slot.I("ClubId"));
        var memberOnly = slot != null && MemberOnly(slot) && !IsMemberAt(m, club.I("ClubId"));
        return new
        {
            PassportId = m.I("PassportId"), FirstName = m.S("FirstName"), LastName = m.S("LastName"), Name = Name(m), Gender = m.S("Gender"), HandicapIndex = m.Mn("HandicapIndex"),
            Club = HomeMembership(m) is { } h ? ClubView(Club(h.I("ClubId"))) : null, IsFriendOfUser = AreFriends(viewer, m.I("PassportId")),
            IsMemberAtClub = club != null && IsMemberAt(m, club.I("ClubId")), CanBook = !booked && !memberOnly, MemberOrNonAffiliateId = m.I("PassportId"),
            Reason = booked ? "Already booked in this tee time." : memberOnly ? "This tee time is for club members only." : null,
        };
    }

    static IEnumerable<object> SearchPlayers(Req r, JsonObject slot)
    {
        var name = r.Body.S("Name") ?? "";
        return All("Members").Where(m => m.I("PassportId") != r.User?.I("PassportId") && !m.B("Deactivated") && Name(m).Contains(name, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(m => r.User != null && AreFriends(r.MyId, m.I("PassportId"))).ThenBy(Name).Take(r.Body.In("ResultCount") ?? 20)
            .Select(m => PlayerView(m, r.User?.I("PassportId") ?? 0, slot));
    }

    static JsonObject MyAutoBooking(Req r) => All("AutoBookings").Where(a => a.I("OwnerPassportId") == r.MyId).Find("BookingId", r.R("id"), "Auto-booking");

    static JsonObject SaveAutoBooking(Req r, JsonObject stored)
    {
        var a = r.Body["AutoBooking"] ?? throw new ApiError(400, "The auto-booking is missing.");
        if (a.D("StartTime") >= a.D("EndTime") || a.D("EndTime") < DateTime.Now) throw new ApiError(400, "The auto-booking needs a future time range.");
        var entries = a.Objects("Entries").Where(e => !e.B("IsDeleted")).Select(e => (JsonObject)e.Copy()).ToList();
        if (entries.Count > 4) throw new ApiError(400, "An auto-booking is for at most 4 players.");
        var next = NextId(All("AutoBookings").SelectMany(x => x.Objects("Entries")), "EntryId");
        foreach (var e in entries.Where(e => e.In("EntryId") is null or 0)) e["EntryId"] = next++;
        foreach (var key in new[] { "Club", "Course", "StartTime", "EndTime", "PreferredTime", "IsNineHole", "Token" }) stored[key] = a[key].Copy();
        stored["Entries"] = new JsonArray(entries.ToArray<JsonNode>());
        if (!A("AutoBookings").Contains(stored)) Add("AutoBookings", stored);
        return stored;
    }

    static (List<object> lines, decimal total) GreenFees(Req r, JsonObject body = null)
    {
        body ??= r.Body;
        var club = Club(body.I("ClubId"));
        var lines = new List<object>();
        decimal total = 0;
        foreach (var p in body.Objects("GuestPlayers").Where(p => p.B("PlayerChecked")))
        {
            var fee = club.Objects("Fees").Find("ClubFeeDetailId", p.I("ChargePlayerFeeId"), "Green fee");
            var quantity = Math.Max(1, p.I("Quantity"));
            total += fee.M("Amount") * quantity;
            lines.Add(new { PlayerNo = p.I("PlayerNum"), LineNo = lines.Count + 1, ClubFeeDetailId_GreenFee = fee.I("ClubFeeDetailId"), Amount = fee.M("Amount") * quantity, Description = fee.S("Name"), Quantity = quantity, Group = fee.S("Group") });
        }
        return (lines, total);
    }

    static JsonObject Receipt(Req r, JsonObject order, decimal total)
    {
        var club = Club(order.I("ClubId"));
        return Add("FeePayments", new JsonObject
        {
            ["UnattendedFeePaymentId"] = NextId(All("FeePayments"), "UnattendedFeePaymentId", 8001), ["PassportId"] = r.User?.I("PassportId"), ["ClubId"] = club.I("ClubId"), ["ClubName"] = club.S("Name"),
            ["CardType"] = r.User?["Card"]?.S("CardType") ?? "Visa", ["PaidDate"] = Date(DateTime.Now), ["Status"] = "Paid", ["Amount"] = total, ["TransactionFee"] = 0,
            ["DigitalScorecardActivationCode"] = club.S("ActivationCode"),
            ["Fees"] = Arr(GreenFees(r, order).lines.Select(l => Node(l)).Select(l => new { ClubFeeDetailId_GreenFee = l.I("ClubFeeDetailId_GreenFee"), ClubFeeGroupName = l.S("Group"), Description = l.S("Description"), Amount = l.M("Amount"), Quantity = l.I("Quantity") })),
        });
    }

    static object GreenFeeState(Req r, List<object> lines, decimal total, JsonObject receipt, JsonObject pay) => new
    {
        ClubId = r.Body.I("ClubId"), PaymentId = receipt?.I("UnattendedFeePaymentId"), Entries = lines, Fee = total, IsSuccessful = receipt != null, PaymentRequired = receipt == null,
        PaymentResponseMessage = receipt != null ? $"£{total:0.00} was paid. Your activation code is {receipt.S("DigitalScorecardActivationCode")}." : "Payment is required.",
        Card = Card(r), RedirectToPaymentGatewayURL = pay?.S("Url"), SignatureText = pay?.S("Signature"),
    };

    static IEnumerable<JsonObject> MyReceipts(Req r) => All("FeePayments").Where(p => p.I("PassportId") == r.MyId).OrderByDescending(p => p.I("UnattendedFeePaymentId"));
}
