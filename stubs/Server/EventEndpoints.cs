// Stand-in for the union's REST back end: club events, registration, entry fees and event tee times (events/).
using System.Text.Json.Nodes;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class EventEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        var g = api.MapGroup("events");
        g.On("POST", "search", r =>
        {
            var clubs = r.Body.In("ClubId") is > 0 ? [r.Body.I("ClubId")] : r.Me.Objects("Clubs").Select(c => c.I("ClubId")).ToList();
            var filter = r.Body.S("RelativeDateFilter") ?? "Upcoming";
            var events = All("Competitions").Where(c => clubs.Contains(c.I("ClubId")) && (r.Body.S("EventType") is null or "" or "0" || c.S("EventType") == r.Body.S("EventType")))
                .SelectMany(c => c.Objects("Rounds").Select(round => (c, round)))
                .Where(x => filter == "All" || (filter == "Past") == (x.round.D("RoundDate").Date < DateTime.Today))
                .Where(x => (r.Body.Dn("FromDate") is not { } from || x.round.D("RoundDate") >= from.Date) && (r.Body.Dn("ToDate") is not { } to || x.round.D("RoundDate").Date <= to.Date))
                .OrderBy(x => x.round.D("RoundDate")).ThenBy(x => x.c.I("CompetitionId")).ToList();
            var size = Math.Max(1, r.Body.In("PageSize") ?? 20);
            var rest = r.Body.In("LastCompetitionId") is > 0 ? events.SkipWhile(x => x.c.I("CompetitionId") != r.Body.I("LastCompetitionId")).Skip(1).ToList() : events.Skip((Math.Max(1, r.Body.I("PageNumber")) - 1) * size).ToList();
            return new
            {
                ClubEvents = rest.Take(size).Select(x => new
                {
                    Id = x.c.I("CompetitionId"), CompetitionRoundId = x.round.I("CompetitionRoundId"), Name = x.c.S("Name"), ClubId = x.c.I("ClubId"), ClubName = Club(x.c.I("ClubId")).S("Name"),
                    CompetitionType = x.c.S("CompetitionType"), RoundDate = x.round.S("RoundDate"), EntryFee = x.c.M("EntryFee"), AllowRegistration = Open(x.c, x.round), AutoEntry = x.c.B("AutoEntry"),
                    DisableSelect = !Open(x.c, x.round) && MyRegistration(r, x.c) == null,
                }),
                AvailableCompetitionTypes = All("Competitions").Select(c => c.S("EventType")).Distinct().Select(t => new { DisplayText = t, Value = t }),
                RelativeDateFilters = new[] { "Upcoming", "Past", "All" }.Select(f => new { DisplayText = f, Value = f }),
                HasMore = rest.Count > size, TotalCount = events.Count,
            };
        });
        g.On("GET", "competition/{id}", r => Detail(r, Competition(r.R("id")), null));
        g.On("GET", "competition/{id}/round/{roundId}", r => Detail(r, Competition(r.R("id")), r.R("roundId")));
        g.On("GET", "competition/{id}/zones", r => new { Results = Competition(r.R("id"))["Zones"] ?? new JsonArray() });
        g.On("POST", "competition/{id}/register", r =>
        {
            var c = Competition(r.R("id"));
            if (string.IsNullOrWhiteSpace(r.Body.S("Name")) || string.IsNullOrWhiteSpace(r.Body.S("Email"))) throw new ApiError(400, "Please enter your name and email address.");
            var pre = Add("PreRegistrations", new JsonObject { ["PreRegistrationId"] = NextId(All("PreRegistrations"), "PreRegistrationId"), ["CompetitionId"] = c.I("CompetitionId"), ["CompetitionRoundId"] = r.Body.In("CompetitionRoundId"), ["Name"] = r.Body.S("Name"), ["Email"] = r.Body.S("Email"), ["HandicapIndex"] = r.Body.Mn("HandicapIndex") });
            return new { Success = true, PreRegistrationId = pre.I("PreRegistrationId"), Message = $"Thank you. {c.S("Name")} will contact {pre.S("Email")} to confirm your entry." };
        });
        g.On("POST", "registration/apply-changes", ApplyChanges);
        g.On("POST", "registration/apply-changes-confirm", Confirm);
        g.On("GET", "eligible-competitions/club/{clubId}/{**rest}", r =>
        {
            var club = Club(r.R("clubId"));
            var path = r.Http.Request.Path.Value;
            int? Part(string name) => System.Text.RegularExpressions.Regex.Match(path, name + @"/(\d+)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : null;
            var rounds = All("Competitions").Where(c => c.I("ClubId") == club.I("ClubId")).SelectMany(c => c.Objects("Rounds").Select(round => (c, round, reg: MyRegistration(r, c))))
                .Where(x => x.round.D("RoundDate").Date == DateTime.Today && x.reg != null && (Part("registration") is not { } id || x.reg.I("RegistrationId") == id) && (Part("course") is not { } course || x.round.I("CourseId") == course));
            var courses = club.Objects("Courses").Where(c => Part("course") is not { } id || c.I("CourseId") == id);
            return new
            {
                IsMultiCourseClub = club.Objects("Courses").Count() > 1,
                Markers = courses.SelectMany(c => c.Objects("Markers").Select(m => new { MarkerId = m.I("MarkerId"), Name = m.S("Name"), Gender = m.S("Gender"), CourseId = c.I("CourseId"), CourseName = c.S("CourseName") })),
                // A round is listed once for each marker it can be played from.
                EligibleCompetitionRounds = rounds.SelectMany(x => Course(x.round.I("CourseId")).Objects("Markers").Select(m => new { CompetitionId = x.c.I("CompetitionId"), CompetitionRoundId = x.round.I("CompetitionRoundId"), MarkerId = m.I("MarkerId"), Name = x.c.S("Name"), RoundNo = x.round.I("RoundNo"), RoundDate = x.round.S("RoundDate"), CourseId = x.round.I("CourseId"), RegistrationId = x.reg.I("RegistrationId"), PlayerEntryFee = x.c.M("EntryFee") })),
            };
        });
        g.On("POST", "search-slots", r =>
        {
            var c = Competition(r.Body.I("CompetitionId"));
            var round = Round(c, r.Body.In("CompetitionRoundId"));
            return TeeBookingEndpoints.SlotsResponse(r, Club(c.I("ClubId")), Course(round.I("CourseId")), round.D("RoundDate").Date, Math.Max(1, r.Body.I("PlayerCount")), false, false);
        });
        g.On("POST", "list-eligible-players", r =>
        {
            var c = Competition(r.Body.I("CompetitionId"));
            var taken = c.Objects("Registrations").SelectMany(x => x.Objects("Entries")).Select(e => e.In("PassportId")).ToHashSet();
            return new { Players = All("Members").Where(m => IsMemberAt(m, c.I("ClubId")) && m.I("PassportId") != r.MyId && !taken.Contains(m.I("PassportId"))).Select(m => new { PassportId = m.I("PassportId"), MemberId = m.I("PassportId"), Name = Name(m), Gender = m.S("Gender"), HandicapIndex = m.Mn("HandicapIndex") }) };
        });
        g.On("POST", "user-event-registrations-and-bookings", r =>
        {
            var registrations = All("Competitions").SelectMany(c => c.Objects("Registrations").Where(x => x.Objects("Entries").Any(e => e.In("PassportId") == r.MyId)).Select(x => (c, x)))
                .Where(t => r.Body.In("ClubId") is null or 0 || t.c.I("ClubId") == r.Body.I("ClubId"))
                .Select(t => (t.c, t.x, round: Round(t.c, t.x.In("CompetitionRoundId")))).Where(t => t.round.D("RoundDate").Date >= DateTime.Today)
                .Select(t => new { RegistrationId = t.x.I("RegistrationId"), CompetitionId = t.c.I("CompetitionId"), CompetitionRoundId = t.round.I("CompetitionRoundId"), Name = t.c.S("Name"), ClubId = t.c.I("ClubId"), ClubName = Club(t.c.I("ClubId")).S("Name"), RoundDate = t.round.S("RoundDate"), AllowCreateScorecard = t.round.D("RoundDate").Date == DateTime.Today });
            var result = Node(TeeBookingEndpoints.BookingsAndSuggestions(r, r.Body.In("ClubId"), r.Body.In("SuggestionCount"), registrations));
            if (r.Body["IncludeBookings"] != null && !r.Body.B("IncludeBookings")) result["Bookings"] = new JsonArray();
            return result;
        });
        g.On("POST", "generate-scorecard", r =>
        {
            var (c, reg) = All("Competitions").SelectMany(c => c.Objects("Registrations").Select(x => (c, x))).FirstOrDefault(t => t.x.I("RegistrationId") == r.Body.I("RegistrationId") && t.x.Objects("Entries").Any(e => e.In("PassportId") == r.MyId));
            if (reg == null) return new { ScoreCardId = 0, ErrorMessage = "The registration was not found." };
            var round = Round(c, reg.In("CompetitionRoundId"));
            var markers = Course(round.I("CourseId")).Objects("Markers").ToList();
            var marker = markers.FirstOrDefault(m => m.S("Gender") == r.Me.S("Gender")) ?? markers[0];
            return ScorecardEndpoints.Create(r, round.I("CourseId"), c.I("ClubId"), [round.I("CompetitionRoundId")], marker.I("MarkerId"));
        });
    }

    static JsonObject Competition(int id) => All("Competitions").Find("CompetitionId", id, "Competition");
    static JsonObject Round(JsonObject c, int? roundId) => roundId is > 0 ? c.Objects("Rounds").Find("CompetitionRoundId", roundId.Value, "Round") : c.Objects("Rounds").First();
    static bool Open(JsonObject c, JsonObject round) => c.B("AllowRegistration") && round.D("RoundDate").Date >= DateTime.Today;
    /// <summary>The member's registration for the round given, or for any round of the event when none is (the dashboard's path).</summary>
    static JsonObject MyRegistration(Req r, JsonObject c, int? roundId = null) => r.User == null ? null : c.Objects("Registrations").FirstOrDefault(x => (roundId is not > 0 || x.I("CompetitionRoundId") == roundId) && x.Objects("Entries").Any(e => e.In("PassportId") == r.MyId));

    static object Detail(Req r, JsonObject c, int? roundId)
    {
        var round = Round(c, roundId);
        var reg = MyRegistration(r, c, roundId);
        var me = r.Me;
        var main = reg?.Objects("Entries").FirstOrDefault(e => e.In("PassportId") == r.MyId);
        object Rec(JsonObject e) => new
        {
            PassportId = e.I("PassportId"), Name = $"{e.S("FirstName")} {e.S("LastName")}", Email = e.S("Email") ?? MemberOrNull(e.In("PassportId"))?.S("Email"), Gender = e.S("Gender") ?? "Unknown", HandicapIndex = e.Mn("HandicapIndex"),
            MemberCode = MemberOrNull(e.In("PassportId")) is { } m ? m.S("CentralMemberCode") : null, RegistrationId = reg?.I("RegistrationId"), IsBooked = e.In("TimeSlotEntryId") != null,
        };
        return new
        {
            ClubEvent = new
            {
                CompetitionId = c.I("CompetitionId"), CompetitionRoundId = round.I("CompetitionRoundId"), Name = c.S("Name"), ClubId = c.I("ClubId"), ClubName = Club(c.I("ClubId")).S("Name"),
                CompetitionType = c.S("CompetitionType"), RoundDate = round.S("RoundDate"), AllowRegistration = Open(c, round), AutoEntry = c.B("AutoEntry"), Registered = reg != null && Due(reg) == 0,
                RegistrationClosed = !Open(c, round), EntryFee = c.M("EntryFee"),
            },
            MainPlayer = Rec(main ?? Entry(me, null)), AdditionalPlayers = reg?.Objects("Entries").Where(e => e != main).Select(Rec) ?? [],
            MaxNumberOfPlayers = c.I("MaxNumberOfPlayers"), RegistrationId = reg?.In("RegistrationId"), TermsAndServicesUrl = c.S("TermsAndServicesUrl"),
            TimeSlot = reg?.In("TimeSlotId") is { } slot ? TeeBookingEndpoints.SlotView(TeeBookingEndpoints.SlotById(slot), r.User) : null,
            TimeSlotRequiredToRegister = c.B("TimeSlotRequiredToRegister"), CompetitionZoneRequiredToRegister = c.B("CompetitionZoneRequiredToRegister"),
            CompetitionZone = c.Objects("Zones").FirstOrDefault(z => z.I("CompetitionZoneId") == reg?.I("CompetitionZoneId")),
        };
    }

    static JsonObject Entry(JsonObject m, JsonObject sent) => new()
    {
        ["PassportId"] = m?.I("PassportId") ?? sent.In("PassportId"), ["FirstName"] = m?.S("FirstName") ?? sent.S("FirstName"), ["LastName"] = m?.S("LastName") ?? sent.S("LastName"),
        ["Gender"] = m?.S("Gender") ?? sent.S("Gender"), ["HandicapIndex"] = m?.Mn("HandicapIndex") ?? sent.Mn("HandicapIndex"), ["Email"] = m?.S("Email"), ["Paid"] = false,
    };

    /// <summary>Creates or changes one registration; returns an error message instead when the event's rules refuse it.</summary>
    static (JsonObject reg, string error) Register(Req r, JsonObject c, int? roundId, int? registrationId, IEnumerable<JsonObject> entries, int? zoneId, int? timeSlotId, int? masterId)
    {
        var round = Round(c, roundId);
        if (!Open(c, round)) return (null, "Registration for this event has closed.");
        var reg = registrationId is > 0 ? c.Objects("Registrations").FirstOrDefault(x => x.I("RegistrationId") == registrationId && x.I("PassportId") == r.MyId) : MyRegistration(r, c, roundId);
        var list = reg?.Objects("Entries").Select(e => (JsonObject)e.Copy()).ToList() ?? [];
        foreach (var e in entries)
        {
            var existing = list.FirstOrDefault(x => e.In("PassportId") is > 0 ? x.In("PassportId") == e.In("PassportId") : x.S("FirstName") == e.S("FirstName") && x.S("LastName") == e.S("LastName"));
            if (e.S("Operation") is "Delete" or "1") { if (existing != null) list.Remove(existing); }
            else if (existing == null)
            {
                if (e.In("PassportId") is > 0 and var pid && c.Objects("Registrations").Any(x => x != reg && x.I("CompetitionRoundId") == round.I("CompetitionRoundId") && x.Objects("Entries").Any(y => y.In("PassportId") == pid)))
                    return (null, $"{Name(Member(pid))} is already registered for this event.");
                list.Add(Entry(MemberOrNull(e.In("PassportId")), e));
            }
        }
        if (list.Count == 0 && reg != null)
        {
            // Every entry deleted: the registration is cancelled and its tee-time places freed.
            foreach (var e in reg.Objects("Entries").Where(e => e.In("TimeSlotEntryId") != null))
                foreach (var s in All("Slots")) if (s.Objects("Entries").FirstOrDefault(x => x.I("TimeSlotEntryId") == e.I("TimeSlotEntryId")) is { } old) s["Entries"].AsArray().Remove(old);
            c["Registrations"].AsArray().Remove(reg);
            return (null, null);
        }
        if (list.Count == 0) return (null, "Please add at least one player.");
        if (list.Count > c.I("MaxNumberOfPlayers")) return (null, $"At most {c.I("MaxNumberOfPlayers")} players can be registered together.");
        zoneId ??= reg?.In("CompetitionZoneId");
        if (c.B("CompetitionZoneRequiredToRegister") && !c.Objects("Zones").Any(z => z.I("CompetitionZoneId") == zoneId)) return (null, "Please choose a zone.");
        timeSlotId ??= reg?.In("TimeSlotId");
        if (c.B("TimeSlotRequiredToRegister") && timeSlotId == null) return (null, "Please choose a tee time.");
        var slot = timeSlotId is { } ts ? TeeBookingEndpoints.SlotById(ts) : null;
        foreach (var e in list.Where(e => e.In("TimeSlotEntryId") is { } id && (slot == null || slot.Objects("Entries").All(x => x.I("TimeSlotEntryId") != id))).ToList())
        {
            foreach (var s in All("Slots")) if (s.Objects("Entries").FirstOrDefault(x => x.I("TimeSlotEntryId") == e.I("TimeSlotEntryId")) is { } old) s["Entries"].AsArray().Remove(old);
            e.Remove("TimeSlotEntryId");
        }
        if (slot != null && list.Count(e => e.In("TimeSlotEntryId") == null) > slot.I("NumberOfTimeSlots") - slot.Objects("Entries").Count()) return (null, "There is not enough room in that tee time.");
        foreach (var e in list.Where(e => e.In("TimeSlotEntryId") == null && slot != null))
            e["TimeSlotEntryId"] = TeeBookingEndpoints.AddEntry(slot, e, r.MyId).I("TimeSlotEntryId");
        if (reg == null)
        {
            reg = new JsonObject { ["RegistrationId"] = NextId(All("Competitions").SelectMany(x => x.Objects("Registrations")), "RegistrationId", 3001), ["PassportId"] = r.MyId, ["Paid"] = false };
            ((JsonArray)(c["Registrations"] ??= new JsonArray())).Add(reg);
        }
        reg["CompetitionRoundId"] = round.I("CompetitionRoundId");
        reg["CompetitionZoneId"] = zoneId;
        reg["TimeSlotId"] = timeSlotId;
        reg["MasterRegistrationId"] = masterId;
        foreach (var e in list) { e["Amount"] = e.B("Paid") ? 0 : c.M("EntryFee"); e["RegistrationId"] = reg.I("RegistrationId"); e["TimeSlotId"] = timeSlotId; }
        reg["Entries"] = new JsonArray(list.ToArray<JsonNode>());
        return (reg, null);
    }

    static IEnumerable<(JsonObject c, JsonObject reg)> Group(JsonObject reg) => All("Competitions").SelectMany(c => c.Objects("Registrations").Select(x => (c, x)))
        .Where(t => t.x == reg || t.x.In("MasterRegistrationId") == reg.I("RegistrationId"));

    static decimal Due(JsonObject reg) => Group(reg).Sum(t => t.reg.Objects("Entries").Where(e => !e.B("Paid")).Sum(e => e.M("Amount")));

    static object ApplyChanges(Req r)
    {
        var c = Competition(r.Body.I("CompetitionId"));
        var extra = r.Body.Objects("CompetitionRegistrations").ToList();
        var (reg, error) = Register(r, c, r.Body.In("CompetitionRoundId"), r.Body.In("RegistrationId"), r.Body.Objects("Entries"),
            extra.FirstOrDefault(x => x.I("CompetitionId") == c.I("CompetitionId"))?.In("CompetitionZoneId"), r.Body.In("TimeSlotId"), null);
        foreach (var x in extra.Where(x => error == null && x.I("CompetitionId") != c.I("CompetitionId")))
            error = Register(r, Competition(x.I("CompetitionId")), x.In("CompetitionRoundId"), null, x.Objects("Entries"), x.In("CompetitionZoneId"), null, reg?.I("RegistrationId")).error;
        if (error != null) return State(r, c, null, false, error);
        if (reg == null) return State(r, c, null, true, "Your registration is cancelled.");
        var due = Due(reg);
        var pay = due > 0 ? StartPayment(r, "event", due, new JsonObject { ["RegistrationId"] = reg.I("RegistrationId") }) : null;
        return State(r, c, reg, true, due > 0 ? $"An entry fee of £{due:0.00} is due." : "You are registered.", pay);
    }

    static object Confirm(Req r)
    {
        var c = Competition(r.Body.I("CompetitionId"));
        var reg = c.Objects("Registrations").FirstOrDefault(x => x.I("RegistrationId") == r.Body.I("RegistrationId") && x.I("PassportId") == r.MyId) ?? throw new ApiError(404, "The registration was not found.");
        var due = Due(reg);
        if (due > 0 && r.Body.B("PayOnAccount"))
        {
            var account = All("Accounts").FirstOrDefault(a => a.I("PassportId") == r.MyId && a.I("ClubId") == c.I("ClubId"));
            if (account == null || account.M("AccountBalance") < due) return State(r, c, reg, false, "There is not enough money in your account.");
            account["AccountBalance"] = account.M("AccountBalance") - due;
            account["Transactions"].AsArray().Insert(0, new JsonObject { ["Id"] = NextId(All("Accounts").SelectMany(a => a.Objects("Transactions")), "Id"), ["TranDate"] = Date(DateTime.Now), ["Description"] = $"Entry: {c.S("Name")}", ["Amount"] = -due, ["Balance"] = account.M("AccountBalance") });
        }
        else if (due > 0 && ConfirmPayment(r, "event")["Order"].I("RegistrationId") != reg.I("RegistrationId"))
            throw new ApiError(400, "The payment was made for another registration.");
        foreach (var (_, x) in Group(reg)) { x["Paid"] = true; foreach (var e in x.Objects("Entries")) e["Paid"] = true; }
        return State(r, c, reg, true, due > 0 ? $"£{due:0.00} was paid. Your registration is confirmed." : "Your registration is confirmed.");
    }

    static JsonObject State(Req r, JsonObject c, JsonObject reg, bool ok, string message, JsonObject pay = null)
    {
        var due = reg == null ? 0 : Due(reg);
        var account = All("Accounts").FirstOrDefault(a => a.I("PassportId") == r.MyId && a.I("ClubId") == c.I("ClubId"));
        JsonArray Entries(JsonObject x) => Arr(x.Objects("Entries").Select(e => new
        {
            PassportId = e.I("PassportId"), FirstName = e.S("FirstName"), LastName = e.S("LastName"), Name = $"{e.S("FirstName")} {e.S("LastName")}", Gender = e.S("Gender"), HandicapIndex = e.Mn("HandicapIndex"),
            RegistrationId = e.In("RegistrationId"), TimeSlotId = e.In("TimeSlotId"), TimeSlotEntryId = e.In("TimeSlotEntryId"), Amount = e.M("Amount"), GreenFee = (object)null, IsBooked = e.In("TimeSlotEntryId") != null,
        }));
        return new JsonObject
        {
            ["CompetitionId"] = c.I("CompetitionId"), ["CompetitionRoundId"] = reg?.I("CompetitionRoundId") ?? Round(c, r.Body.In("CompetitionRoundId")).I("CompetitionRoundId"), ["RegistrationId"] = reg?.In("RegistrationId"), ["TimeSlotId"] = reg?.In("TimeSlotId"),
            ["Entries"] = reg == null ? new JsonArray() : Entries(reg),
            ["CompetitionRegistrations"] = reg == null ? null : Arr(Group(reg).Select(t => new { CompetitionId = t.c.I("CompetitionId"), CompetitionRoundId = t.reg.In("CompetitionRoundId"), MasterRegistrationId = reg.I("RegistrationId"), CompetitionZoneId = t.reg.In("CompetitionZoneId"), Entries = Entries(t.reg) })),
            ["IsSuccessful"] = ok, ["RegistrationMessage"] = message, ["Message"] = message, ["PaymentRequired"] = ok && due > 0, ["TotalCharges"] = due, ["BookingFee"] = 0m,
            ["AllowOnlinePayment"] = true, ["Card"] = Card(r), ["RedirectToPaymentGatewayURL"] = pay?.S("Url"), ["SignatureText"] = pay?.S("Signature"),
            ["Account"] = account == null ? null : new JsonObject { ["AccountUID"] = account.S("AccountUID"), ["DisplayName"] = account.S("DisplayName"), ["AccountTypeDescription"] = account.S("AccountTypeDescription"), ["AccountBalance"] = account.M("AccountBalance") },
        };
    }
}
