// Stand-in for the union's REST back end: digital scorecards, round setup, teams, score submission and verification (scorecard/), hole statistics (stats/).
using System.Text.Json.Nodes;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class ScorecardEndpoints
{
    const int ScoresMessageType = 2;

    public static void Map(RouteGroupBuilder api)
    {
        var g = api.MapGroup("scorecard");
        g.On("POST", "load-active-scorecards", r => Active(r, false));
        g.On("POST", "load-dashboard-activecards", r => Active(r, true));
        g.On("POST", "load-course-info", r =>
        {
            var marker = Marker(r.Body.I("MarkerId"));
            var course = CourseOfMarker(marker.I("MarkerId"));
            var holes = Holes(course, marker).Where(h => r.Body.I("HoleNo") == 0 || h.I("HoleIndex") == r.Body.I("HoleNo"));
            return new
            {
                Course = new
                {
                    CourseId = course.I("CourseId"), CourseName = course.S("CourseName"), MarkerId = marker.I("MarkerId"), MarkerName = marker.S("Name"),
                    Holes = holes.Select(h => new { HoleNo = h.I("HoleIndex"), Name = h.S("HoleName"), Par = h.I("Par"), DistanceToPinMeters = h.I("DistanceToPin"), PlayTimeMinutes = h.In("PlayTimeMinutes"), ImageUrl = (string)null }),
                    LocalRules = new { RulesHtml = ClubOfCourse(course.I("CourseId")).S("LocalRules") },
                },
            };
        });
        g.On("POST", "list-eligible-players", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"));
            var on = card.Objects("Entries").Select(e => e.In("PassportId")).ToHashSet();
            return new
            {
                Results = All("Members").Where(m => !on.Contains(m.I("PassportId")) && !m.B("Deactivated") && (AreFriends(m.I("PassportId"), r.MyId) || IsMemberAt(m, card.I("ClubId"))))
                    .OrderBy(Name).Select(m => new
                    {
                        ScorecardId = TodaysCard(m.I("PassportId"), card.I("CourseId"))?.I("Id") ?? 0, PassportId = m.I("PassportId"), MemberOrNonAffiliateId = m.I("PassportId"), Name = Name(m),
                        Gender = m.S("Gender"), HandicapIndex = m.Mn("HandicapIndex"), IsGuest = false, IsInternationalGolfer = m.S("CountryCode") is { } cc && cc != Db.S("CountryCode"), GolferID = m.S("GolferID"),
                    }),
            };
        });
        g.On("POST", "load-scorecard", r => Loaded(Visible(r, Card(r, r.Body.I("ScorecardId"), mine: false)), r.BaseUrl));
        g.On("POST", "load-player-scorecard", r => new { Scorecard = All("Scorecards").FirstOrDefault(c => c.S("Status") == "Active" && c.I("ClubId") == r.Body.I("ClubId") && c.I("PassportId") == r.Body.I("MemOrNonAffId") && c.D("DatePlayed").Date == DateTime.Today) is { } c ? View(Visible(r, c), r.BaseUrl) : null });
        g.On("POST", "round-setup-apply-changes", r =>
        {
            var card = Card(r, r.Body.I("PlayerScorecardId"), active: true);
            var course = Course(r.Body.In("CourseId") ?? card.I("CourseId"));
            var marker = course.Objects("Markers").FirstOrDefault(m => m.I("MarkerId") == (r.Body.In("MarkerId") ?? card.I("MarkerId"))) ?? throw new ApiError(400, "That marker is not on this course.");
            card["CourseId"] = course.I("CourseId");
            card["MarkerId"] = marker.I("MarkerId");
            card["StartTeeId"] = r.Body.In("StartTeeId");
            card["IsSideMatchOn"] = r.Body.B("SideMatchOn");
            card["PlayingPartnerScorecardId"] = r.Body.In("PlayingPartnerScorecardId");
            var entries = card["Entries"].AsArray();
            foreach (var p in r.Body.Objects("Players"))
            {
                var existing = card.Objects("Entries").FirstOrDefault(e => p.In("ScoreEntryStageId") is > 0 && e.I("ScoreEntryStageId") == p.I("ScoreEntryStageId"));
                if (p.B("Delete")) { if (existing != null) entries.Remove(existing); continue; }
                var member = p.B("IsGuest") ? null : MemberOrNull(p.In("MemberOrNonAffiliateId"));
                if (!p.B("IsGuest") && (member == null || member.B("Deactivated"))) throw new ApiError(400, $"{p.S("PlayerName") ?? "This player"} cannot be added to the scorecard.", "PlayerNotAllowedException");
                if (existing == null && card.Objects("Entries").Count() > Settings(card).I("MaxPlayingPartners")) throw new ApiError(400, $"At most {Settings(card).I("MaxPlayingPartners")} playing partners can be added.", "PlayerNotAllowedException");
                if (existing == null && member != null && card.Objects("Entries").Any(e => e.In("PassportId") == member.I("PassportId"))) throw new ApiError(400, $"{Name(member)} is already on this scorecard.", "PlayerNotAllowedException");
                var e = existing ?? NewEntry(card, member, p);
                e["MarkerId"] = course.Objects("Markers").Any(m => m.I("MarkerId") == p.In("MarkerId")) ? p.I("MarkerId") : marker.I("MarkerId");
                if (member == null) e["HandicapIndex"] = p.Mn("HandicapIndex");
                if (existing == null) entries.Add(e);
            }
            foreach (var e in card.Objects("Entries").Where(e => e.B("IsPrimary") || !course.Objects("Markers").Any(m => m.I("MarkerId") == e.I("MarkerId")))) e["MarkerId"] = marker.I("MarkerId");
            if (r.Body.B("RestartRound")) foreach (var e in card.Objects("Entries")) e["Scores"] = Blank(card);
            return Loaded(card, r.BaseUrl);
        });
        g.On("POST", "save-score", r =>
        {
            var card = Card(r, r.Body.I("PlayerScorecardId"), active: true);
            SaveScores(card, r.Body);
            card["AtHoleNo"] = r.Body.In("AtHoleNo");
            return new { Success = true, ScoreDiscrepancies = Discrepancies(card) };
        });
        g.On("POST", "submit-scores", r =>
        {
            var card = Card(r, r.Body.I("PlayerScorecardId"), active: true);
            SaveScores(card, r.Body);
            var primary = card.Objects("Entries").First(e => e.B("IsPrimary"));
            var missing = Scores(primary).Select((s, i) => (s, i)).Where(x => x.s == null).Select(x => x.i + 1).ToList();
            var attester = MemberOrNull(r.Body.In("AttesterMemberOrNonAffiliateId") ?? r.Body.In("AttesterPassportId"));
            var attesterName = attester != null ? Name(attester) : r.Body.S("AttesterMembershipNumberOrFullName");
            var failed = missing.Count > 0 ? $"Please enter a score for hole {string.Join(", ", missing)}."
                : string.IsNullOrEmpty(r.Body.S("PlayerSignature")) ? "Please sign the scorecard."
                : string.IsNullOrWhiteSpace(attesterName) ? "Please choose who attests this scorecard."
                : attester?.I("PassportId") == r.MyId ? "You cannot attest your own scorecard." : null;
            if (failed != null) return new { Success = false, FailedReason = failed, ScoreUID = (string)null };
            card["Status"] = "Submitted";
            card["PlayerSignature"] = r.Body.S("PlayerSignature");
            card["PlayingPartnerSignature"] = r.Body.S("PlayingPartnerSignature");
            card["AttesterName"] = attesterName;
            card["AttesterPassportId"] = attester?.I("PassportId");
            var score = Add("Scores", new JsonObject
            {
                ["ScoreId"] = NextId(All("Scores"), "ScoreId"), ["PassportId"] = r.MyId, ["PlayDate"] = card.S("DatePlayed"), ["MarkerId"] = primary.I("MarkerId"),
                ["Gross"] = Arr(Scores(primary).Cast<object>()), ["HandicapIndex"] = r.Me.Mn("HandicapIndex"), ["ScorecardId"] = card.I("Id"), ["Comments"] = new JsonArray(),
            });
            if (attester != null)
                AccountEndpoints.Notify(attester.I("PassportId"), r.MyId, ScoresMessageType, $"{Name(r.Me)} asks you to verify a score.", "verifyScoreRequest", card.S("Id"));
            return new { Success = true, FailedReason = (string)null, ScoreUID = Uid(score.I("ScoreId")) };
        });
        g.On("POST", "get-player-info", r =>
        {
            var marker = Marker(r.Body.I("MarkerId"));
            var member = r.Body.B("IsGuest") ? null : MemberOrNull(r.Body.In("MemberOrNonAffiliateId")) ?? All("Members").FirstOrDefault(m => m.S("GolferID") == r.Body.S("GolferID") && r.Body.S("GolferID") != null);
            if (member == null && !r.Body.B("IsGuest")) throw new ApiError(404, "The player was not found.");
            var hi = member?.Mn("HandicapIndex") ?? r.Body.Mn("HandicapIndex") ?? 54;
            var ch = CourseHandicap(hi, marker, false);
            return new
            {
                Player = new
                {
                    Name = member != null ? Name(member) : "Guest", MemberOrNonAffiliateId = member?.In("PassportId"), CourseHandicap = ch, CourseHandicapText = ch.ToString(), HandicapIndex = hi, Gender = member?.S("Gender") ?? r.Body.S("Gender"),
                    MarkerId = marker.I("MarkerId"), MarkerName = marker.S("Name"), IsGuest = member == null, CentralMemberCode = member?.S("CentralMemberCode"), GolferID = member?.S("GolferID"),
                    IsInternationalGolfer = member?.S("CountryCode") is { } cc && cc != Db.S("CountryCode"),
                },
            };
        });
        g.On("GET", "markers", r => HomeMembership(r.Me) is { } h ? Markers(r.Me, Club(h.I("ClubId")).Objects("Courses")) : new { ErrorMessage = "You are not a member of a club." });
        g.On("POST", "list-markers", r =>
        {
            // Courses lists the club's courses whatever course the markers are filtered by: the app's course picker indexes it.
            var courses = Club(r.Body.I("ClubId")).Objects("Courses").Where(c => r.Body.B("IncludeOffCourseFacilities") || !All("FacilityTypes").First(f => f.I("FacilityTypeId") == c.I("FacilityTypeId")).B("OffCourse")).ToList();
            return Markers(r.Me, courses.Where(c => r.Body.In("CourseId") is not > 0 || c.I("CourseId") == r.Body.I("CourseId")), courses);
        });
        g.On("POST", "create", r => Create(r, r.Body.I("CourseId"), r.Body.In("ClubId"), r.Body.Ints("CompetitionRoundIDs").ToArray(), r.Body.I("MarkerId"), r.Body.S("ActivationCode")));
        g.On("GET", "list-submitted-scorecards", r =>
        {
            var mine = All("Scorecards").Where(c => c.I("PassportId") == r.MyId && c.S("Status") == "Submitted").OrderByDescending(c => c.D("DatePlayed")).ThenByDescending(c => c.I("Id"));
            var (page, more) = Page(mine, "Id", r.QI("rangeFromScorecardId"), r.QI("pageSize") ?? 20);
            return new
            {
                Scorecards = page.Select(c =>
                {
                    var score = All("Scores").FirstOrDefault(s => s.I("ScorecardId") == c.I("Id"));
                    return new
                    {
                        Id = c.I("Id"), DatePlayed = c.S("DatePlayed"), CourseName = Course(c.I("CourseId")).S("CourseName"), Marker = Marker(c.I("MarkerId")).S("Name"),
                        AdjustedGross = score == null ? (int?)null : MyGolfEndpoints.ScoreView(score, r.MyId).I("AdjustedGross"), AttesterName = c.S("AttesterName"), NineHole = c.B("NineHole"),
                        PlayerCanEdit = c.In("AttesterPassportId") != null && c["Verified"] == null, ScoreIntentFulfilled = c.B("Verified"), Verified = c.B("Verified"),
                    };
                }),
                HasMore = more,
            };
        });
        g.On("POST", "search-for-clubs", r => new { Results = MyGolfEndpoints.FindClubs(r.Body) });
        g.On("POST", "process-score-verification", r =>
        {
            var card = All("Scorecards").Find("Id", r.Body.I("ScorecardId"), "Scorecard");
            if (card.In("AttesterPassportId") != r.MyId) throw new ApiError(403, "You are not the attester of this scorecard.");
            if (card["Verified"] != null) return new { Processed = false, Message = "This score has already been answered." };
            card["Verified"] = r.Body.B("Verified");
            AccountEndpoints.Notify(card.I("PassportId"), r.MyId, ScoresMessageType,
                r.Body.B("Verified") ? $"{Name(r.Me)} verified your score." : $"{Name(r.Me)} disputed your score: {r.Body.S("Reason")}", "score", All("Scores").FirstOrDefault(s => s.I("ScorecardId") == card.I("Id"))?.S("ScoreId"));
            return new { Processed = true, Message = r.Body.B("Verified") ? "Thank you, the score is verified." : "Thank you, the player has been told." };
        });
        g.On("PUT", "delete-scorecard", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"));
            if (card.S("Status") != "Active") return new { Successful = false, ResultMessage = "A submitted scorecard cannot be deleted." };
            card["Status"] = "Deleted";
            card["DeleteReason"] = r.Body.S("Reason");
            return new { Successful = true, ResultMessage = "The scorecard was deleted." };
        });
        g.On("POST", "verify-activation-code", r =>
        {
            var club = All("Clubs").FirstOrDefault(c => string.Equals(c.S("ActivationCode"), r.Body.S("ActivationCode")?.Trim(), StringComparison.OrdinalIgnoreCase));
            return new { Valid = club != null, Club = club == null ? null : new { ClubId = club.I("ClubId"), ClubName = club.S("Name") } };
        });
        g.On("POST", "score-verification-notification", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"));
            if (card.S("Status") != "Submitted" || card.In("AttesterPassportId") == null) throw new ApiError(400, "This scorecard has no attester to remind.");
            if (r.Body.B("SendPushNotification") || r.Body.B("SendEmail"))
                AccountEndpoints.Notify(card.I("AttesterPassportId"), r.MyId, ScoresMessageType, $"Reminder: {Name(r.Me)} asks you to verify a score.", "verifyScoreRequest", card.S("Id"));
            return null;
        });
        g.On("POST", "search-players", r => MyGolfEndpoints.FindPlayers(r, r.Body.S("Search"), r.Body.In("ClubID"), r.Body.B("SearchByMembershipNumber"), r.Body.B("IsCasualGolferSearch"), r.Body.S("CountryCode")));
        g.On("POST", "check-eligibility", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"));
            var competitions = Competitions(card).Where(c => r.Body.In("CompetitionId") is not { } id || c.I("CompetitionId") == id).ToList();
            return new
            {
                Results = r.Body.Ints("MemberIds").Select(id => new
                {
                    MemberOrNonAffiliateId = id,
                    Competitions = competitions.Select(c => new
                    {
                        CompetitionId = c.I("CompetitionId"), IsEligible = Registered(c, id), IsSameTeam = card.Objects("Teams").Any(t => t.I("CompetitionId") == c.I("CompetitionId") && t.Ints("Players").Contains(id)),
                        Reason = Registered(c, id) ? null : "Not registered for this competition.",
                    }),
                }),
            };
        });
        g.On("POST", "team-players", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"), active: true);
            var c = Competitions(card).Find("CompetitionId", r.Body.I("CompetitionId"), "Competition");
            var ids = r.Body.Ints("MemberIds").ToList();
            if (!ids.Contains(r.MyId)) ids.Insert(0, r.MyId);
            if (ids.Count > c.I("MaxNumberOfPlayers")) throw new ApiError(400, $"A team has at most {c.I("MaxNumberOfPlayers")} players.", "PlayerNotAllowedException");
            if (ids.FirstOrDefault(id => !Registered(c, id)) is var bad and not 0) throw new ApiError(400, $"{Name(Member(bad))} is not registered for {c.S("Name")}.", "PlayerNotAllowedException");
            card["Teams"] ??= new JsonArray();
            var team = card.Objects("Teams").FirstOrDefault(t => t.I("CompetitionId") == c.I("CompetitionId"));
            if (team == null)
            {
                team = new JsonObject { ["TeamRSEntryId"] = NextId(All("Scorecards").SelectMany(x => x.Objects("Teams")), "TeamRSEntryId", 4001), ["CompetitionId"] = c.I("CompetitionId") };
                card["Teams"].AsArray().Add(team);
            }
            team["TeamName"] = string.IsNullOrWhiteSpace(r.Body.S("TeamName")) ? string.Join(" & ", ids.Select(id => Member(id).S("LastName"))) : r.Body.S("TeamName");
            team["Players"] = Arr(ids.Cast<object>());
            return new { CompetitionId = c.I("CompetitionId"), TeamName = team.S("TeamName"), Players = ids.Select(id => new { MemberOrNonAffiliateId = id, Name = Name(Member(id)) }), TeamRSEntryId = team.I("TeamRSEntryId") };
        });
        g.On("POST", "disband-team", r =>
        {
            var card = Card(r, r.Body.I("ScorecardId"), active: true);
            var team = card.Objects("Teams").FirstOrDefault(t => t.I("TeamRSEntryId") == r.Body.I("TeamEntryId") && t.I("CompetitionId") == r.Body.I("CompetitionId")) ?? throw new ApiError(404, "The team was not found.");
            card["Teams"].AsArray().Remove(team);
            return null;
        });
        g.On("GET", "local-rules/{clubId}", r => new { RulesHtml = Club(r.R("clubId")).S("LocalRules") });

        var stats = api.MapGroup("stats");
        stats.On("GET", "equipment/golfbag", r => new { EquipmentList = A("Equipment") });
        stats.On("GET", "scorecard/{id}", r => RoundStats(Visible(r, Card(r, r.R("id"), mine: false)), r.BaseUrl));
        stats.On("GET", "scorecard/{id}/{hole}", r => new { HoleStat = Visible(r, Card(r, r.R("id"), mine: false)).Objects("HoleStats").FirstOrDefault(s => s.I("HoleIndex") == r.R("hole")) });
        stats.On("POST", "scorecard/{id}", r => SaveStat(r, null));
        stats.On("POST", "scorecard/{id}/{statId}", r => SaveStat(r, r.R("statId")));
    }

    // ---- scorecards ----
    static JsonObject Card(Req r, int id, bool mine = true, bool active = false)
    {
        var card = All("Scorecards").Where(c => c.S("Status") != "Deleted").Find("Id", id, "Scorecard");
        if (mine && card.I("PassportId") != r.MyId) throw new ApiError(403, "This is not your scorecard.");
        return active && card.S("Status") != "Active" ? throw new ApiError(400, "This scorecard has already been submitted.") : card;
    }

    static JsonObject Visible(Req r, JsonObject card) =>
        card.I("PassportId") == r.MyId || card.In("AttesterPassportId") == r.MyId || card.Objects("Entries").Any(e => e.In("PassportId") == r.MyId) || AreFriends(card.I("PassportId"), r.MyId)
            ? card : throw new ApiError(403, "You cannot see this scorecard.");

    static JsonObject TodaysCard(int pid, int courseId) => All("Scorecards").FirstOrDefault(c => c.I("PassportId") == pid && c.I("CourseId") == courseId && c.S("Status") == "Active" && c.D("DatePlayed").Date == DateTime.Today);
    static int HoleCount(JsonObject card) => card.B("NineHole") ? 9 : Course(card.I("CourseId")).Ints("Pars").Count();
    static JsonArray Blank(JsonObject card) => new(Enumerable.Range(0, HoleCount(card)).Select(_ => (JsonNode)null).ToArray());
    static List<int?> Scores(JsonObject entry) => entry["Scores"].AsArray().Select(s => s == null ? (int?)null : (int)s).ToList();

    static JsonObject NewEntry(JsonObject card, JsonObject member, JsonObject sent) => new()
    {
        ["ScoreEntryStageId"] = NextId(All("Scorecards").SelectMany(c => c.Objects("Entries")), "ScoreEntryStageId", 9001), ["PassportId"] = member?.I("PassportId"),
        ["PlayerName"] = member != null ? Name(member) : sent?.S("PlayerName") ?? "Guest", ["FirstName"] = member?.S("FirstName"), ["LastName"] = member?.S("LastName"),
        ["IsGuest"] = member == null, ["HandicapIndex"] = member?.Mn("HandicapIndex") ?? sent?.Mn("HandicapIndex"), ["Gender"] = member?.S("Gender") ?? sent?.S("Gender"),
        ["PlayerNum"] = sent?.In("PlayerNum") ?? card.Objects("Entries").Select(e => e.I("PlayerNum")).DefaultIfEmpty(-1).Max() + 1, ["IsPrimary"] = card.Objects("Entries").All(e => !e.B("IsPrimary")) && sent == null,
        ["GolferID"] = member?.S("GolferID") ?? sent?.S("GolferID"), ["GolferCountryCode"] = member?.S("CountryCode") ?? sent?.S("GolferCountryCode"), ["IsInternationalGolfer"] = sent?.B("IsInternationalGolfer") ?? false,
        ["Scores"] = Blank(card),
    };

    /// <summary>Opens a digital scorecard: members of the club, or visitors with the club's activation code or a green fee paid there today.</summary>
    public static object Create(Req r, int courseId, int? clubId, int[] roundIds, int markerId, string activationCode = null)
    {
        var course = Course(courseId);
        var club = ClubOfCourse(courseId);
        string error = clubId is > 0 && clubId != club.I("ClubId") ? "That course is not at this club."
            : !course.Objects("Markers").Any(m => m.I("MarkerId") == markerId) ? "That marker is not on this course."
            : TodaysCard(r.MyId, courseId) != null ? "You already have an active scorecard for this course today."
            : !IsMemberAt(r.Me, club.I("ClubId")) && !string.Equals(activationCode, club.S("ActivationCode"), StringComparison.OrdinalIgnoreCase)
              && !All("FeePayments").Any(p => p.I("PassportId") == r.MyId && p.I("ClubId") == club.I("ClubId") && p.D("PaidDate").Date == DateTime.Today) ? "Please enter the club's activation code."
            : roundIds.Any(id => !All("Competitions").Any(c => c.Objects("Rounds").Any(x => x.I("CompetitionRoundId") == id && x.D("RoundDate").Date == DateTime.Today) && Registered(c, r.MyId)))
              ? "You are not registered for that competition round today." : null;
        if (error != null) return new { ScoreCardId = 0, ErrorMessage = error };
        var card = new JsonObject
        {
            ["Id"] = NextId(All("Scorecards"), "Id", 7001), ["PassportId"] = r.MyId, ["ClubId"] = club.I("ClubId"), ["CourseId"] = courseId, ["MarkerId"] = markerId, ["DatePlayed"] = Date(DateTime.Now),
            ["NineHole"] = course.Ints("Pars").Count() == 9, ["Status"] = "Active", ["CompetitionRoundIds"] = Arr(roundIds.Cast<object>()), ["Entries"] = new JsonArray(), ["HoleStats"] = new JsonArray(),
        };
        var primary = NewEntry(card, r.Me, null);
        primary["MarkerId"] = markerId;
        card["Entries"].AsArray().Add(primary);
        Add("Scorecards", card);
        return new { ScoreCardId = card.I("Id") };
    }

    static void SaveScores(JsonObject card, JsonObject body)
    {
        foreach (var p in body.Objects("Players"))
        {
            var e = card.Objects("Entries").FirstOrDefault(x => x.I("ScoreEntryStageId") == p.I("ScoreEntryStageId")) ?? throw new ApiError(400, "A player on the scorecard was not found.");
            var course = Course(card.I("CourseId"));
            e["Scores"] = new JsonArray(Enumerable.Range(1, HoleCount(card)).Select(i => p.In($"Hole{i}") is { } s
                ? s < 1 || s > course.Ints("Pars").ElementAt(i - 1) + 10 ? throw new ApiError(400, $"{s} is not a valid score for hole {i}.") : (JsonNode)s : null).ToArray());
            if (p.S("SideMatchJSON") != null) card["SideMatchJSON"] = p.S("SideMatchJSON");
        }
    }

    /// <summary>Holes where a player's own card and this card (kept by their marker) disagree.</summary>
    static IEnumerable<object> Discrepancies(JsonObject card) => card.Objects("Entries").Where(e => !e.B("IsPrimary") && e.In("PassportId") != null).SelectMany(e =>
    {
        var own = TodaysCard(e.I("PassportId"), card.I("CourseId"))?.Objects("Entries").First(x => x.B("IsPrimary"));
        return own == null ? [] : Scores(e).Zip(Scores(own), (marker, player) => (marker, player)).Select((x, i) => (x.marker, x.player, hole: i + 1))
            .Where(x => x.marker != null && x.player != null && x.marker != x.player)
            .Select(x => (object)new { HoleIndex = x.hole, MemberOrNonAffiliateId = e.I("PassportId"), PlayerName = e.S("PlayerName"), ScoreByMarker = x.marker, ScoreByPlayer = x.player });
    });

    static JsonObject Settings(JsonObject card) => new()
    {
        ["MaxPlayingPartners"] = 3, ["AllowSelectTeamPartner"] = true, ["ScoreVerificationWorkflowEnabled"] = true, ["EnableEnterAttesterInfoOption"] = true,
        ["MessageOfTheDay"] = Club(card.I("ClubId")).S("MessageOfTheDay"), ["AddPlayingPartnersOptionDisabledReason"] = null,
    };

    static JsonArray StartTees(JsonObject card) => HoleCount(card) == 18 ? [new JsonObject { ["Id"] = 1, ["TeeNo"] = 1 }, new JsonObject { ["Id"] = 10, ["TeeNo"] = 10 }] : [new JsonObject { ["Id"] = 1, ["TeeNo"] = 1 }];
    static object Loaded(JsonObject card, string baseUrl) => new { Scorecard = View(card, baseUrl), StartTees = StartTees(card), ScorecardSettings = Settings(card) };

    static IEnumerable<JsonObject> Holes(JsonObject course, JsonObject marker, int courseHandicap = 0, int count = 0)
    {
        var pars = course.Ints("Pars").ToList();
        var si = course.Ints("StrokeIndexes").ToList();
        count = count == 0 ? pars.Count : count;
        return Enumerable.Range(0, count).Select(i => new JsonObject
        {
            ["HoleIndex"] = i + 1, ["HoleName"] = $"Hole {i + 1}", ["Alias"] = (i + 1).ToString(), ["Par"] = pars[i], ["StrokeIndex"] = si[i],
            ["StrokeAllocation"] = Strokes(courseHandicap, count < pars.Count ? (si[i] + 1) / 2 : si[i], count),
            ["DistanceToPin"] = course.Ints("Lengths").ElementAt(i) * marker.I("LengthPercent") / 100, ["DistanceUnit"] = 0, ["PlayTimeMinutes"] = 4 * pars[i] - 2, ["IsPickup"] = false,
        });
    }

    /// <summary>The whole Scorecard as the app reads it: hole details, each player's course handicap and strokes, competitions and teams.</summary>
    static JsonObject View(JsonObject card, string baseUrl)
    {
        var course = Course(card.I("CourseId"));
        var marker = Marker(card.I("MarkerId"));
        var club = Club(card.I("ClubId"));
        var entries = card.Objects("Entries").OrderBy(e => e.I("PlayerNum")).Select(e =>
        {
            var m = Marker(e.I("MarkerId"));
            var ch = CourseHandicap(e.Mn("HandicapIndex") ?? 54, m, card.B("NineHole"));
            var holes = Holes(course, m, ch, HoleCount(card)).ToList();
            foreach (var (h, s) in holes.Zip(Scores(e))) h["HoleScore"] = s;
            var view = (JsonObject)e.Copy();
            view.Remove("Scores");
            view["MemberOrNonAffiliateId"] = e.In("PassportId") ?? 0;
            view["CourseHandicap"] = ch;
            view["CourseHandicapText"] = ch.ToString();
            view["MarkerName"] = m.S("Name");
            view["Holes"] = new JsonArray(holes.ToArray<JsonNode>());
            return view;
        }).ToList();
        JsonObject Player(JsonObject e) => e == null ? null : new JsonObject
        {
            ["Name"] = e.S("PlayerName"), ["MemberOrNonAffiliateId"] = e.In("MemberOrNonAffiliateId"), ["CourseHandicap"] = e.I("CourseHandicap"), ["CourseHandicapText"] = e.S("CourseHandicapText"),
            ["HandicapIndex"] = e.Mn("HandicapIndex"), ["Gender"] = e.S("Gender"), ["MarkerId"] = e.I("MarkerId"), ["MarkerName"] = e.S("MarkerName"), ["IsGuest"] = e.B("IsGuest"),
            ["GolferID"] = e.S("GolferID"), ["IsInternationalGolfer"] = e.B("IsInternationalGolfer"), ["CentralMemberCode"] = MemberOrNull(e.In("PassportId"))?.S("CentralMemberCode"),
        };
        var primary = entries.First(e => e.B("IsPrimary"));
        return new JsonObject
        {
            ["Id"] = card.I("Id"), ["CardNo"] = card.I("Id"), ["DatePlayed"] = card.S("DatePlayed"), ["NineHole"] = card.B("NineHole"), ["IsSideMatchOn"] = card.B("IsSideMatchOn"),
            ["SideMatchJSON"] = card.S("SideMatchJSON"), ["StartTeeId"] = card.In("StartTeeId"), ["PlayingPartnerScorecardId"] = card.In("PlayingPartnerScorecardId"),
            ["PlayerSignature"] = card.S("PlayerSignature"), ["PlayingPartnerSignature"] = card.S("PlayingPartnerSignature"), ["AttesterName"] = card.S("AttesterName"),
            ["IsWHSRatedCourse"] = course.B("IsWHSRated"), ["ScorecardEligibleForHandicapping"] = course.B("IsWHSRated"), ["RequireAttester"] = true,
            ["PrintedHandicapIndex"] = primary.Mn("HandicapIndex"), ["NumberOfHolesNotAttempted"] = primary["Holes"].AsArray().Count(h => h["HoleScore"] == null),
            ["Club"] = new JsonObject
            {
                ["ClubId"] = club.I("ClubId"), ["ClubName"] = club.S("Name"),
                ["Course"] = new JsonObject { ["CourseId"] = course.I("CourseId"), ["CourseName"] = course.S("CourseName"), ["Marker"] = new JsonObject { ["MarkerId"] = marker.I("MarkerId"), ["MarkerName"] = marker.S("Name"), ["IsBack9Course"] = false } },
            },
            ["Player"] = Player(primary), ["PlayingPartner"] = Player(entries.FirstOrDefault(e => !e.B("IsPrimary"))),
            ["Entries"] = new JsonArray(entries.ToArray<JsonNode>()),
            ["RegisteredCompetitions"] = Arr(Competitions(card).Select(c =>
            {
                var round = c.Objects("Rounds").First(x => card.Ints("CompetitionRoundIds").Contains(x.I("CompetitionRoundId")));
                var team = card.Objects("Teams").FirstOrDefault(t => t.I("CompetitionId") == c.I("CompetitionId"));
                return new
                {
                    CompetitionId = c.I("CompetitionId"), CompetitionRoundId = round.I("CompetitionRoundId"), Name = c.S("Name"), RoundNo = round.I("RoundNo"), RoundDate = round.S("RoundDate"),
                    IsMultiRound = c.Objects("Rounds").Count() > 1, LeaderboardURL = $"{baseUrl}leaderboard/{c.I("CompetitionId")}", CompetitionTypes = new[] { new { NoOfPlayers = c.I("MaxNumberOfPlayers") } },
                    AllowEditTeam = c.I("MaxNumberOfPlayers") > 1, AllowEditTeamName = c.I("MaxNumberOfPlayers") > 1, TeamSetupReadonlyReason = (string)null,
                    Team = team == null ? null : new { TeamName = team.S("TeamName"), TeamRSEntryId = team.I("TeamRSEntryId"), Players = team.Ints("Players").Select(id => new { MemberOrNonAffiliateId = id }) },
                };
            })),
            ["ScorecardSettings"] = Settings(card), ["StartTees"] = StartTees(card), ["Stats"] = Node(RoundStats(card, "")),
        };
    }

    public static object Markers(JsonObject member, IEnumerable<JsonObject> courses, IEnumerable<JsonObject> listed = null) => new
    {
        ErrorMessage = (string)null,
        Markers = courses.SelectMany(c => c.Objects("Markers").Select(m => new
        {
            ClubId = ClubOfCourse(c.I("CourseId")).I("ClubId"), CourseId = c.I("CourseId"), CourseName = c.S("CourseName"), TotalPar = c.Ints("Pars").Sum(), MarkerId = m.I("MarkerId"), MarkerUID = Uid(m.I("MarkerId")), MarkerWHSUID = Uid(m.I("MarkerId")), Name = m.S("Name"),
            Gender = m.S("Gender"), CourseRating = m.M("CourseRating"), SlopeRating = m.I("SlopeRating"), Holes = c.Ints("Pars").Count(), IsNineHole = c.Ints("Pars").Count() == 9,
            PlayerCourseHandicap = member?.Mn("HandicapIndex") is { } hi ? CourseHandicap(hi, m, false) : (int?)null,
            IsCourseWHSRated = c.B("IsWHSRated"), InEligibleForHandicappingReason = c.B("IsWHSRated") ? null : "This course is not rated.", LengthUnit = 0,
        })),
        Courses = (listed ?? courses).Select(c => new { CourseId = c.I("CourseId"), Name = c.S("CourseName") }),
    };

    static IEnumerable<JsonObject> Competitions(JsonObject card) => All("Competitions").Where(c => c.Objects("Rounds").Any(x => card.Ints("CompetitionRoundIds").Contains(x.I("CompetitionRoundId"))));
    static bool Registered(JsonObject competition, int pid) => competition.Objects("Registrations").Any(x => x.Objects("Entries").Any(e => e.In("PassportId") == pid));

    static object Active(Req r, bool dashboard)
    {
        var near = All("Clubs").Select(c => (c, d: DistanceKm(r.Body["UserLocation"], c))).Where(x => x.d < 2).OrderBy(x => x.d).Select(x => x.c).FirstOrDefault();
        var at = r.Body.In("ClubId") is > 0 ? Club(r.Body.I("ClubId")) : near;
        object CheckIn(JsonObject c) => c == null ? null : new
        {
            ClubId = c.I("ClubId"), ClubName = c.S("Name"), CanCreateScorecard = IsMemberAt(r.Me, c.I("ClubId")), AppGreenFeePaymentEnabled = c.B("HasUFP"), UseMyGolfAppForScoring = true,
            Prompt = IsMemberAt(r.Me, c.I("ClubId")) ? $"Start a scorecard at {c.S("Name")}?" : $"Pay your green fee at {c.S("Name")} to start a scorecard.", InfoMessage = c.S("MessageOfTheDay"),
        };
        var result = Node(new
        {
            Results = All("Scorecards").Where(c => c.S("Status") == "Active" && (c.I("PassportId") == r.MyId) && (r.Body.In("ClubId") is null or 0 || c.I("ClubId") == r.Body.I("ClubId"))).Select(c => View(c, r.BaseUrl)),
            CheckedInAtClub = CheckIn(at), ScoreIntentConfirmationMessage = "I intend to return this score for handicap purposes.",
            ClubNearMe = near == null ? null : new { Club = ClubView(near, r.Body["UserLocation"]), DistanceKM = DistanceKm(r.Body["UserLocation"], near) },
            AllowEnterScoresFromAwayCourse = true, AllowHomeClubMembersCreateDigitalScorecard = true, AllowAffiliatedVisitorsCreateDigitalScorecard = true, EnableMultipleOptionsForCreatingDigitalScorecard = true,
        });
        if (dashboard) result["Clubs"] = Arr(r.Me.Objects("Clubs").Select(c => CheckIn(Club(c.I("ClubId")))));
        return result;
    }

    // ---- hole statistics ----
    static object SaveStat(Req r, int? statId)
    {
        var card = Card(r, r.R("id"));
        var hole = r.Body.I("HoleIndex");
        if (hole < 1 || hole > HoleCount(card)) throw new ApiError(400, $"Hole {hole} is not on this scorecard.");
        var score = Scores(card.Objects("Entries").First(e => e.B("IsPrimary")))[hole - 1];
        if (r.Body.In("Putts") is { } putts && (putts < 0 || putts >= (score ?? int.MaxValue))) throw new ApiError(400, "Putts must be fewer than the strokes taken on the hole.");
        card["HoleStats"] ??= new JsonArray();
        var stat = card.Objects("HoleStats").FirstOrDefault(s => statId is > 0 ? s.I("ScoreHoleStatId") == statId : s.I("HoleIndex") == hole);
        if (stat == null)
        {
            stat = new JsonObject { ["ScoreHoleStatId"] = NextId(All("Scorecards").SelectMany(c => c.Objects("HoleStats")), "ScoreHoleStatId"), ["CreateDateUTC"] = Date(DateTime.UtcNow) };
            card["HoleStats"].AsArray().Add(stat);
        }
        foreach (var key in new[] { "BunkerShots", "FairwayClub", "FairwayGolferEquipmentUID", "FairwayHit", "FairwayLie", "GreenClub", "GreenGolferEquipmentUID", "GreenHit", "GreenX", "GreenY", "Notes", "Penalties", "Putts" })
            stat[key] = r.Body[key].Copy();
        stat["HoleIndex"] = hole;
        stat["ScorecardId"] = card.I("Id");
        stat["GreenInRegulation"] = score is { } s && r.Body.In("Putts") is { } p ? s - p <= Course(card.I("CourseId")).Ints("Pars").ElementAt(hole - 1) - 2 : null;
        stat["ChangeDateUTC"] = Date(DateTime.UtcNow);
        return stat;
    }

    static object RoundStats(JsonObject card, string baseUrl)
    {
        var stats = card.Objects("HoleStats").OrderBy(s => s.I("HoleIndex")).ToList();
        // Accuracies are fractions (0.5 is half the holes), as the app formats them with "P0".
        decimal Pct(int hit, int miss) => hit + miss == 0 ? 0 : Math.Round((decimal)hit / (hit + miss), 3);
        int fwHit = stats.Count(s => s.S("FairwayHit") == "true"), fwMiss = stats.Count(s => s.S("FairwayHit") == "false");
        int girHit = stats.Count(s => s.S("GreenInRegulation") == "true"), girMiss = stats.Count(s => s.S("GreenInRegulation") == "false");
        var putts = stats.Where(s => s.In("Putts") != null).ToList();
        return new
        {
            PuttsCount = putts.Sum(s => s.I("Putts")), AveratePutting = putts.Count == 0 ? 0 : Math.Round((decimal)putts.Average(s => s.I("Putts")), 2),
            FairwayHitCount = fwHit, FairwayMissCount = fwMiss, FairwayAccuracy = Pct(fwHit, fwMiss), GreenInRegulationHitCount = girHit, GreenInRegulationMissCount = girMiss, GreenInRegulationAccuracy = Pct(girHit, girMiss),
            FairwayLieTendency = stats.Where(s => s.S("FairwayHit") == "false" && s.S("FairwayLie") != null).GroupBy(s => s.S("FairwayLie")).OrderByDescending(x => x.Count()).FirstOrDefault()?.Key,
            ScoreHoleStats = stats, ClubTypes = All("Equipment").Select(e => new { Id = e.S("Id"), Name = e.S("Name"), ShortName = e.S("ShortName"), Type = e.S("Type") }),
            OverallStatsURL = $"{baseUrl}stats/{card.I("PassportId")}",
        };
    }
}
