// Stand-in for the union's REST back end: profiles, scores, friends and course look-ups (mygolf/, interop/), surveys (cust-satisfaction/), visitor check-in (check-in/).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class MyGolfEndpoints
{
    const int FriendsMessageType = 1, ScoresMessageType = 2;

    public static void Map(RouteGroupBuilder api)
    {
        var g = api.MapGroup("mygolf");
        g.On("GET", "profile", r => Profile(r.Me, r.Me));
        g.On("GET", "profile/{id}", r => Profile(Member(r.R("id")), r.Me));
        g.On("PUT", "profile", r =>
        {
            foreach (var field in (r.Q("fields") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                r.Me[field == "DOB" ? "Dob" : field == "PhoneMobile" ? "PhoneNumber" : field] = r.Body[field].Copy();
            return null;
        });
        g.On("POST", "profile/image", r =>
        {
            var file = r.Http.Request.ReadFormAsync().GetAwaiter().GetResult().Files.FirstOrDefault() ?? throw new ApiError(400, "No image was sent.");
            using var bytes = new MemoryStream();
            file.CopyTo(bytes);
            r.Me["ThumbnailUrl"] = $"data:{file.ContentType ?? "image/jpeg"};base64,{Convert.ToBase64String(bytes.ToArray())}";
            return null;
        });
        g.On("DELETE", "profile/image", r => { r.Me.Remove("ThumbnailUrl"); return null; });
        g.On("GET", "advertising", r => new
        {
            Advertisements = All("Ads").Select(a => { var ad = (JsonObject)a.Copy(); ad["BannerImageURL"] = a.S("BannerImageURL").Replace("{width}", r.Q("screenWidth")); return ad; }),
            ValidUntil = Date(DateTime.Now.AddHours(1)),
        });

        // scores and comments
        g.On("GET", "score/{id}", r =>
        {
            var score = VisibleScore(r, r.R("id"));
            return new { Score = ScoreView(score, r.MyId), ParentScore = score.In("ParentScoreId") is { } p ? ScoreView(All("Scores").Find("ScoreId", p, "Score"), r.MyId) : null };
        });
        g.On("POST", "score/{id}/comment", r =>
        {
            var score = VisibleScore(r, r.R("id"));
            var text = Comment(r);
            score["Comments"] ??= new JsonArray();
            score["Comments"].AsArray().Add(new JsonObject { ["MessageId"] = NextId(All("Scores").SelectMany(s => s.Objects("Comments")), "MessageId"), ["SenderPassportId"] = r.MyId, ["CreateDate"] = Date(DateTime.Now), ["MessageText"] = text });
            if (score.I("PassportId") != r.MyId)
                AccountEndpoints.Notify(score.I("PassportId"), r.MyId, ScoresMessageType, $"{Name(r.Me)} commented on your score: {text}", "score", score.S("ScoreId"));
            return null;
        });
        g.On("POST", "score/{id}/comment/{commentId}", r =>
        {
            var c = OwnComment(r, canOwnerAct: false);
            c["MessageText"] = Comment(r);
            return null;
        });
        g.On("DELETE", "score/{id}/comment/{commentId}", r => { var c = OwnComment(r, canOwnerAct: true); c.Parent.AsArray().Remove(c); return null; });
        g.On("POST", "whs/list-scores", r =>
        {
            var pid = Viewable(r, r.Body.I("PlayerId"));
            var list = Scores(pid, r.Body.In("FacilityTypeId"), r.Body.In("NumberOfHoles"), r.Body.B("CasualScoresOnly")).ToList();
            var size = Math.Max(1, r.Body.In("PageSize") ?? 20);
            return new
            {
                Scores = list.Skip((Math.Max(1, r.Body.I("PageIndex")) - 1) * size).Take(size).Select(s => ScoreView(s, r.MyId)),
                TotalScoreCount = list.Count,
                HolesFilter = Scores(pid, null, null, false).Select(s => s.Ints("Gross").Count()).Distinct().Order(),
            };
        });
        foreach (var verb in new[] { "GET", "POST" })
            g.On(verb, "whs/list-counted-period-scores/{**filter}", r =>
            {
                var path = r.Http.Request.Path.Value;
                int? Part(string name) => Regex.Match(path, name + @"/(\d+)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : null;
                var pid = Viewable(r, Regex.Match(path, @"scores/(\d+)") is { Success: true } u ? int.Parse(u.Groups[1].Value) : r.Body.I("PlayerId"));
                var scores = Scores(pid, Part("facilityType") ?? r.Body.In("FilterByFacilityTypeUID") ?? r.Body.In("FacilityTypeId"), Part("holes") ?? r.Body.In("NumberOfHoles"), r.Body.B("CasualScoresOnly"))
                    .Take(20).Select(s => ScoreView(s, r.MyId)).ToList();
                var counters = scores.Where(s => !s.B("IsCasualScore")).OrderBy(s => s.M("HandicapDifferential")).Take(8).ToList();
                foreach (var s in counters) s["IsCounter"] = true;
                return new { Scores = scores, AverageScore = counters.Count == 0 ? (int?)null : (int)Math.Round(counters.Average(s => s.I("AdjustedGross"))) };
            });
        g.On("GET", "score-filters", r => new { Holes = new[] { 9, 18 }, FacilityTypes = FacilityTypes() });

        // friends
        g.On("POST", "list-friends", r =>
        {
            var friends = FriendIds(r.MyId).Select(Member).OrderBy(Name).ToList();
            var size = Math.Max(1, r.Body.In("PageSize") ?? 20);
            return new { Friends = friends.Skip((Math.Max(1, r.Body.I("PageIndex")) - 1) * size).Take(size).Select(f => FriendView(f, r.MyId)), TotalFriendCount = friends.Count };
        });
        g.On("POST", "search-for-friends", r => FindPlayers(r, r.Body.S("SearchKeyword"), r.Body.In("ClubId"), r.Body.B("SearchByMembershipNumber"), r.Body.B("IsCasualGolfer"), r.Body.S("CountryCode")));
        g.On("PUT", "friends/{id}", r =>
        {
            var other = Member(r.R("id")).I("PassportId");
            if (other == r.MyId || AreFriends(other, r.MyId)) throw new ApiError(400, "You are already friends.");
            if (Request(other, r.MyId) is { } incoming) return Answer(r, incoming, "accept");
            if (Request(r.MyId, other) != null) throw new ApiError(400, "A friend request has already been sent.");
            Add("FriendRequests", new JsonObject { ["FriendRequestId"] = NextId(All("FriendRequests"), "FriendRequestId"), ["From"] = r.MyId, ["To"] = other, ["CreateDate"] = Date(DateTime.Now) });
            AccountEndpoints.Notify(other, r.MyId, FriendsMessageType, $"{Name(r.Me)} sent you a friend request.", "friend", r.MyId.ToString());
            return null;
        });
        g.On("DELETE", "friends/{id}", r =>
        {
            var pair = A("Friendships").FirstOrDefault(f => f.AsArray().Select(x => (int)x).Order().SequenceEqual(new[] { r.MyId, r.R("id") }.Order()))
                ?? throw new ApiError(404, "You are not friends with this player.");
            A("Friendships").Remove(pair);
            return null;
        });
        g.On("GET", "friend-requests", r =>
        {
            var (page, more) = Page(FriendRequests(r.MyId).Select(x => x.AsObject()), "FriendRequestId", r.QI("rangeFromRequestId"), r.QI("pageSize") ?? 20);
            return new { FriendRequests = page, HaveMoreMessages = more };
        });
        g.On("PUT", "friends/{id}/{action}", r => Answer(r, All("FriendRequests").Find("FriendRequestId", r.R("id"), "Friend request"), ((string)r.Http.Request.RouteValues["action"]).ToLowerInvariant()));

        // clubs, courses, markers, competitions
        g.On("POST", "search-for-courses", r => new { Results = FindCourses(r.Body), FacilityTypes = FacilityTypes(), HasMoreResults = false });
        g.On("POST", "search-for-clubs", r => new { Results = FindClubs(r.Body) });
        g.On("GET", "club-by-course/{courseId}", r => new { ClubId = Courses.Any(c => c.I("CourseId") == r.R("courseId")) ? ClubOfCourse(r.R("courseId")).I("ClubId") : (int?)null });
        g.On("POST", "list-markers", r =>
        {
            var course = r.Body.In("CourseId") is > 0 ? Course(r.Body.I("CourseId")) : Courses.FirstOrDefault(c => Uid(c.I("CourseId")) == r.Body.S("CourseUID")) ?? throw new ApiError(404, "The course was not found.");
            var hi = r.Body.Mn("HandicapIndex") ?? r.Me.M("HandicapIndex");
            var nine = r.Body.B("NineHole") && course.Ints("Pars").Count() == 18;
            return new
            {
                Results = course.Objects("Markers").Where(m => r.Body.S("Gender") is not ("Male" or "Female") || m.S("Gender") == r.Body.S("Gender"))
                    .SelectMany(m => (nine ? new[] { false, true } : [false]).Select(back => new
                    {
                        NZCRDataId = m.I("MarkerId"), MarkerId = m.I("MarkerId"), Name = m.S("Name"), MarkerFriendlyName = $"{m.S("Name")} ({m.S("Gender")})", Gender = m.S("Gender"),
                        NineHole = nine ? (back ? "Back 9" : "Front 9") : null, IsBackNine = back,
                        CourseRating = nine ? m.M("CourseRating") / 2 : m.M("CourseRating"), SlopeRating = m.M("SlopeRating"),
                        TotalPar = course.Ints("Pars").Skip(back ? 9 : 0).Take(nine ? 9 : 18).Sum(), PlayingHandicap = CourseHandicap(hi, m, nine, back),
                        CourseId = course.I("CourseId"), CourseName = course.S("CourseName"), IsEligibleForHandicapping = course.B("IsWHSRated"), IsCourseWHSRated = course.B("IsWHSRated"),
                    })),
            };
        });
        g.On("POST", "list-competitions", r =>
        {
            var home = HomeMembership(r.Me)?.I("ClubId");
            var list = All("Competitions").Where(c => !r.Body.B("FilterByPlayedAtHomeClub") || c.I("ClubId") == home)
                .Where(c => r.Body.Dn("FromDate") is not { } from || FirstRound(c).D("RoundDate") >= from.Date)
                .Where(c => !r.Body.B("MemberCompetitionsOnly") || c.Objects("Registrations").Any(x => x.Objects("Entries").Any(e => e.I("PassportId") == r.MyId)));
            list = r.Body.B("SortAscending") ? list.OrderBy(c => FirstRound(c).D("RoundDate")) : list.OrderByDescending(c => FirstRound(c).D("RoundDate"));
            var all = list.ToList();
            var size = Math.Max(1, r.Body.In("PageSize") ?? 20);
            var page = all.Skip((Math.Max(1, r.Body.I("PageNumber")) - 1) * size).Take(size).ToList();
            return new
            {
                Results = page.Select(c => new
                {
                    CompetitionId = c.I("CompetitionId"), Name = c.S("Name"), ClubId = c.I("ClubId"), ClubName = Club(c.I("ClubId")).S("Name"), CompetitionType = c.S("CompetitionType"),
                    RoundDate = FirstRound(c).S("RoundDate"), RoundNo = FirstRound(c).I("RoundNo"), NumberOfHoles = Course(FirstRound(c).I("CourseId")).Ints("Pars").Count(), Gender = c.S("Gender") ?? "Mixed", NumberOfEntries = c.Objects("Registrations").Sum(x => x.Objects("Entries").Count()), LeaderboardURL = $"{r.BaseUrl}leaderboard/{c.I("CompetitionId")}",
                }),
                HasMore = all.Count > page.Count + (Math.Max(1, r.Body.I("PageNumber")) - 1) * size, TotalCount = all.Count,
            };
        });

        var survey = api.MapGroup("cust-satisfaction");
        survey.On("GET", "get-questions", r => new { ClubId = r.QI("clubId"), ScoreId = r.QI("scoreId"), Questions = A("SurveyQuestions") });
        survey.On("POST", "log-answer", r =>
        {
            var q = All("SurveyQuestions").Find("SVQuestionId", r.Body.I("QuestionId"), "Question");
            if (r.Body.In("StokedPercentage") is < 0 or > 100) throw new ApiError(400, "The answer must be between 0 and 100.");
            Interaction(r, create: true)["Answers"].AsArray().Add(new JsonObject { ["QuestionId"] = q.I("SVQuestionId"), ["StokedPercentage"] = r.Body.In("StokedPercentage"), ["PresentedAtUTC"] = r.Body.S("PresentedAtUTC") });
            return new { Answer = new { Success = true, QuestionId = q.I("SVQuestionId") } };
        });
        survey.On("POST", "complete-survey", r => { Interaction(r)["Completed"] = true; return null; });

        var checkIn = api.MapGroup("check-in");
        checkIn.On("POST", "", r =>
        {
            var club = Club(r.Body.I("ClubId"));
            if (string.IsNullOrWhiteSpace(r.Body.S("Name"))) throw new ApiError(400, "Please enter your name.");
            if (string.IsNullOrWhiteSpace(r.Body.S("PhoneNumber")) && string.IsNullOrWhiteSpace(r.Body.S("Email"))) throw new ApiError(400, "Please enter a phone number or an email address.");
            var entry = (JsonObject)r.Body.Copy();
            entry["ClubName"] = club.S("Name");
            entry["CheckInTime"] = Date(DateTime.Now);
            Add("CheckIns", entry);
            return null;
        });
        checkIn.On("POST", "status", r =>
        {
            var last = All("CheckIns").LastOrDefault(c => c.S("UniqueId") == r.Body.S("UniqueId") && c.D("CheckInTime").Date == DateTime.Today);
            return new { IsCheckedIn = last != null, ClubId = last?.In("ClubId"), ClubName = last?.S("ClubName"), CourseId = last?.In("CourseId"), Name = last?.S("Name"), CheckInTime = last?.S("CheckInTime") };
        });

        var interop = api.MapGroup("interop");
        interop.On("GET", "countries-for-score-return", r => new { Countries = All("Countries").Where(c => c.B("ScoreReturn")) });
        interop.On("GET", "countries-for-golfer-lookup", r => new { Countries = All("Countries").Where(c => c.B("GolferLookup")) });
        interop.On("POST", "markers-by-course-uid", r =>
        {
            var course = Courses.FirstOrDefault(c => Uid(c.I("CourseId")) == r.Body.S("CourseUID") && ClubOfCourse(c.I("CourseId")).S("CountryCode") == r.Body.S("CountryCode"));
            return course == null ? (object)new { ErrorMessage = $"No markers were found for {r.Body.S("CourseName")}." } : ScorecardEndpoints.Markers(r.User, [course]);
        });
        interop.On("POST", "course-marker-by-location", r =>
        {
            var course = Courses.FirstOrDefault(c => Uid(c.I("CourseId")) == r.Body["Course"].S("UID")) ?? throw new ApiError(404, "The course is not known to the union.");
            var marker = course.Objects("Markers").FirstOrDefault(m => Uid(m.I("MarkerId")) == r.Body["Marker"].S("UID")) ?? throw new ApiError(404, "The marker is not known to the union.");
            var club = ClubOfCourse(course.I("CourseId"));
            return new { ClubId = club.I("ClubId"), ClubName = club.S("Name"), CourseId = course.I("CourseId"), CourseName = course.S("CourseName"), MarkerId = marker.I("MarkerId"), MarkerName = marker.S("Name") };
        });
        interop.On("POST", "courses-by-location", r => new { Results = FindCourses(r.Body) });
        interop.On("POST", "courses-by-keyword", r => new { Results = FindCourses(r.Body) });
        interop.On("POST", "player-by-location-and-code", r =>
        {
            var found = All("Members").Where(m => m.S("CountryCode") == r.Body.S("CountryCode") && string.Equals(m.S("GolferID"), r.Body.S("GolferCode"), StringComparison.OrdinalIgnoreCase)).ToList();
            return new { SearchHint = found.Count == 0 ? "No golfer has that code." : null, Results = found.Select((m, i) => SearchResult(m, r.MyId, i + 1)) };
        });
        interop.On("POST", "interop-player-info", r =>
        {
            var m = All("Members").FirstOrDefault(x => x.S("CountryCode") == r.Body.S("CountryCode") && (x.S("CentralMemberCode") == r.Body.S("CentralMemberCode") || x.S("GolferID") == r.Body.S("CentralMemberCode")))
                ?? throw new ApiError(404, "The golfer was not found.");
            var marker = Marker(r.Body.I("MarkerId"));
            return new
            {
                Player = new { Name = Name(m), GolferID = m.S("GolferID"), CentralMemberCode = m.S("CentralMemberCode"), HandicapIndex = m.Mn("HandicapIndex"), Gender = m.S("Gender"),
                    IsInternationalGolfer = true, CountryCode = m.S("CountryCode"), MarkerId = marker.I("MarkerId"), CourseHandicap = CourseHandicap(m.M("HandicapIndex"), marker, false) },
            };
        });
        interop.On("POST", "calculate-course-handicap", r =>
        {
            var marker = r.Body.In("MarkerId") is > 0 ? Marker(r.Body.I("MarkerId")) : Courses.SelectMany(c => c.Objects("Markers")).FirstOrDefault(m => Uid(m.I("MarkerId")) == r.Body.S("MarkerUID")) ?? throw new ApiError(404, "The marker was not found.");
            var ch = CourseHandicap(r.Body.M("HandicapIndex"), marker, r.Body.B("NineHole"));
            return new { CourseHandicap = ch, PlayingHandicap = (int)Math.Round(ch * (r.Body.Mn("Allowance") ?? 100) / 100, MidpointRounding.AwayFromZero), MarkerId = marker.I("MarkerId") };
        });
    }

    // ---- scores ----
    static IEnumerable<JsonObject> Scores(int pid, int? facilityTypeId, int? holes, bool casualOnly) => All("Scores")
        .Where(s => s.I("PassportId") == pid && (!casualOnly || s.B("IsCasualScore")) && (holes is null or 0 || s.Ints("Gross").Count() == holes)
                    && (facilityTypeId is null or 0 || CourseOfMarker(s.I("MarkerId")).I("FacilityTypeId") == facilityTypeId))
        .OrderByDescending(s => s.D("PlayDate")).ThenByDescending(s => s.I("ScoreId"));

    /// <summary>A score with its totals worked out from the holes: adjusted gross caps each hole at net double bogey; differential = 113 / slope x (AGS - rating).</summary>
    public static JsonObject ScoreView(JsonObject s, int viewer)
    {
        var marker = Marker(s.I("MarkerId"));
        var course = CourseOfMarker(marker.I("MarkerId"));
        var club = ClubOfCourse(course.I("CourseId"));
        var gross = s.Ints("Gross").ToList();
        var nine = gross.Count == 9;
        var ch = CourseHandicap(s.M("HandicapIndex"), marker, nine);
        var pars = course.Ints("Pars").ToList();
        var si = course.Ints("StrokeIndexes").ToList();
        var holes = gross.Select((g, i) =>
        {
            var strokes = Strokes(ch, nine && pars.Count == 18 ? (si[i] + 1) / 2 : si[i], gross.Count);
            return new { HoleId = course.I("CourseId") * 100 + i + 1, HoleNo = i + 1, HoleAlias = (i + 1).ToString(), Par = pars[i], Distance = course.Ints("Lengths").ElementAt(i) * marker.I("LengthPercent") / 100, ActualGross = g, AdjustedGross = Math.Min(g, pars[i] + 2 + strokes), StrokesAllowed = strokes, StrokeNumber = si[i], Played = true };
        }).ToList();
        var ags = holes.Sum(h => h.AdjustedGross);
        var rating = nine && pars.Count == 18 ? marker.M("CourseRating") / 2 : marker.M("CourseRating");
        var owner = Member(s.I("PassportId"));
        var canComment = viewer == owner.I("PassportId") || AreFriends(viewer, owner.I("PassportId"));
        return new JsonObject
        {
            ["ScoreId"] = s.I("ScoreId"), ["PlayDate"] = s.S("PlayDate"), ["ActualGross"] = gross.Sum(), ["AdjustedGross"] = ags, ["IsAdjustedGrossScore"] = ags != gross.Sum(),
            ["HandicapDifferential"] = Math.Round(113 / marker.M("SlopeRating") * (ags - rating), 1), ["HandicapIndex"] = s.M("HandicapIndex"), ["HandicapIndexText"] = HandicapText(s.M("HandicapIndex")),
            ["CourseHandicapIndex"] = ch, ["CourseRating"] = rating, ["SlopeRating"] = marker.I("SlopeRating"), ["IsNineHole"] = nine, ["TotalHoles"] = gross.Count,
            ["Course"] = new JsonObject { ["CourseId"] = course.I("CourseId"), ["CourseName"] = course.S("CourseName"), ["ClubId"] = club.I("ClubId"), ["ClubName"] = club.S("Name"), ["IsWHSRated"] = course.B("IsWHSRated") },
            ["Marker"] = new JsonObject { ["MarkerId"] = marker.I("MarkerId"), ["Name"] = marker.S("Name"), ["CourseRating"] = marker.M("CourseRating"), ["SlopeRating"] = marker.I("SlopeRating") },
            ["Holes"] = Arr(holes), ["IsCounter"] = false, ["IsCasualScore"] = s.B("IsCasualScore"), ["IsEligibleForHandicapping"] = !s.B("IsCasualScore") && course.B("IsWHSRated"),
            ["IsPlayedAtWHSRatedCourse"] = course.B("IsWHSRated"), ["AllHolesAttempted"] = true, ["EnteredHoleByHole"] = true, ["UserCanAddComment"] = canComment,
            ["PermalinkURL"] = $"https://scores.example/score/{s.I("ScoreId")}",
            ["Comments"] = new JsonArray(s.Objects("Comments").Select(c => (JsonNode)new JsonObject
            {
                ["MessageId"] = c.I("MessageId"), ["CreateDate"] = c.S("CreateDate"), ["MessageText"] = c.S("MessageText"), ["SenderPassportId"] = c.I("SenderPassportId"),
                ["SenderName"] = Name(Member(c.I("SenderPassportId"))), ["SenderProfileImageURL"] = Member(c.I("SenderPassportId")).S("ThumbnailUrl"),
                ["UserCanDelete"] = c.I("SenderPassportId") == viewer || owner.I("PassportId") == viewer, ["UserCanUpdate"] = c.I("SenderPassportId") == viewer,
            }).ToArray()),
        };
    }

    static int Viewable(Req r, int pid) => pid == 0 || pid == r.MyId ? r.MyId : AreFriends(pid, r.MyId) ? pid : throw new ApiError(403, "Only friends can see this player's scores.");
    static JsonObject VisibleScore(Req r, int id) { var s = All("Scores").Find("ScoreId", id, "Score"); Viewable(r, s.I("PassportId")); return s; }
    static string Comment(Req r) => string.IsNullOrWhiteSpace(r.Body.S("Comment")) ? throw new ApiError(400, "A comment cannot be empty.") : r.Body.S("Comment").Trim();

    static JsonObject OwnComment(Req r, bool canOwnerAct)
    {
        var score = VisibleScore(r, r.R("id"));
        var c = score.Objects("Comments").Find("MessageId", r.R("commentId"), "Comment");
        return c.I("SenderPassportId") == r.MyId || (canOwnerAct && score.I("PassportId") == r.MyId) ? c : throw new ApiError(403, "You cannot change this comment.");
    }

    // ---- players and friends ----
    public static JsonObject Profile(JsonObject m, JsonObject viewer)
    {
        int pid = m.I("PassportId"), me = viewer.I("PassportId");
        var home = HomeMembership(m);
        var request = Request(me, pid) ?? Request(pid, me);
        var self = pid == me;
        var p = new JsonObject
        {
            ["FullName"] = Name(m), ["CurrentHandicapText"] = HandicapText(m.Mn("HandicapIndex")), ["NewHandicapIndexValue"] = HandicapText(m.Mn("HandicapIndex")),
            ["HomeClubName"] = home == null ? null : Club(home.I("ClubId")).S("Name"), ["HomeClubMemberNo"] = self ? home?.S("MemberCode") : null,
            ["ClubNames"] = Arr(m.Objects("Clubs").Select(c => Club(c.I("ClubId")).S("Name"))), ["IsCasualGolfer"] = home == null, ["IsAffiliatedMember"] = home != null,
            ["ThumbnailUrl"] = m.S("ThumbnailUrl"), ["MemberBenefitsPageUrl"] = Db.S("BenefitsLink"),
            ["FriendshipStatus"] = new JsonObject
            {
                ["StatusCode"] = AreFriends(pid, me) ? 0 : request == null || self ? 1 : request.I("From") == me ? 2 : 3, ["FriendRequestId"] = request?.I("FriendRequestId"),
            },
            ["ScoreFilters"] = new JsonObject { ["Holes"] = new JsonArray(9, 18), ["FacilityTypes"] = FacilityTypes(), ["DefaultFacilityTypeUID"] = null },
        };
        if (self || AreFriends(pid, me))
            p["LatestScores"] = Arr(Scores(pid, null, null, false).Take(5).Select(s => ScoreView(s, me)));
        if (self)
        {
            foreach (var k in new[] { "Address1", "Address2", "City", "PostalCode", "Email" }) p[k] = m.S(k);
            p["DOB"] = m.S("Dob");
            p["PhoneMobile"] = m.S("PhoneNumber");
            p["Clubs"] = Arr(m.Objects("Clubs").Select(c => new { ClubId = c.I("ClubId"), ClubName = Club(c.I("ClubId")).S("Name"), CategoryId = c.I("CategoryId"), Category = c.S("Category"), IsHomeClub = c.B("IsHomeClub"), MemberNumber = c.S("MemberCode"), DisplayQRCode = false }));
        }
        return p;
    }

    static object FriendView(JsonObject f, int viewer)
    {
        var last = Scores(f.I("PassportId"), null, null, false).FirstOrDefault();
        return new
        {
            Gender = f.S("Gender"), HandicapIndexText = HandicapText(f.Mn("HandicapIndex")), ProjectedHandicapIndexText = HandicapText(f.Mn("HandicapIndex")), PassportId = f.I("PassportId"), Name = Name(f),
            ThumbnailUrl = f.S("ThumbnailUrl"), HomeClub = HomeMembership(f) is { } h ? ClubView(Club(h.I("ClubId"))) : null, LastScore = last == null ? null : ScoreView(last, viewer), IsNineHole = false,
        };
    }

    public static JsonObject SearchResult(JsonObject m, int viewer, int rank)
    {
        int pid = m.I("PassportId");
        var home = HomeMembership(m);
        var request = Request(viewer, pid) ?? Request(pid, viewer);
        return new JsonObject
        {
            ["PassportId"] = pid, ["PassportUID"] = Uid(pid), ["Name"] = Name(m), ["Gender"] = m.S("Gender"), ["HandicapIndex"] = m.Mn("HandicapIndex"), ["HandicapIndexText"] = HandicapText(m.Mn("HandicapIndex")),
            ["HomeClubName"] = home == null ? null : Club(home.I("ClubId")).S("Name"), ["IsFriend"] = AreFriends(pid, viewer), ["Rank"] = rank, ["MemberOrNonAffiliateId"] = pid,
            ["FriendRequestId"] = request?.I("FriendRequestId"), ["FriendRequestSent"] = request?.I("From") == viewer, ["AllowProfileView"] = AreFriends(pid, viewer),
            ["GolferID"] = m.S("GolferID"), ["IsInternationalGolfer"] = m.S("CountryCode") is { } cc && cc != Db.S("CountryCode"), ["WhsMemberId"] = m.S("CentralMemberCode"),
        };
    }

    /// <summary>Player search: by every word of the name, or by membership number (club or union), within a club, a country or the casual golfers.</summary>
    public static object FindPlayers(Req r, string keyword, int? clubId, bool byNumber, bool casualOnly, string countryCode)
    {
        keyword = keyword?.Trim() ?? "";
        if (keyword.Length < 2) return new { SearchHint = "Enter at least 2 characters to search.", Results = new JsonArray() };
        var words = keyword.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var found = All("Members").Where(m => m.I("PassportId") != r.User?.I("PassportId") && !m.B("Deactivated"))
            .Where(m => string.IsNullOrEmpty(countryCode) || (m.S("CountryCode") ?? Db.S("CountryCode")) == countryCode)
            .Where(m => (!casualOnly || HomeMembership(m) == null) && (clubId is null or 0 || IsMemberAt(m, clubId.Value)))
            .Where(m => byNumber
                ? string.Equals(m.S("CentralMemberCode"), keyword, StringComparison.OrdinalIgnoreCase) || m.Objects("Clubs").Any(c => string.Equals(c.S("MemberCode"), keyword, StringComparison.OrdinalIgnoreCase))
                : words.All(w => Name(m).Contains(w, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(Name).ToList();
        return new { SearchHint = found.Count == 0 ? $"No players were found for \"{keyword}\"." : null, Results = found.Select((m, i) => SearchResult(m, r.User?.I("PassportId") ?? 0, i + 1)) };
    }

    static JsonObject Request(int from, int to) => All("FriendRequests").FirstOrDefault(x => x.I("From") == from && x.I("To") == to);

    public static JsonArray FriendRequests(int pid) => Arr(All("FriendRequests").Where(x => x.I("To") == pid).OrderByDescending(x => x.I("FriendRequestId")).Select(x =>
    {
        var m = Member(x.I("From"));
        return new { FriendRequestId = x.I("FriendRequestId"), FirstName = m.S("FirstName"), LastName = m.S("LastName"), Gender = m.S("Gender"), ThumbnailUrl = m.S("ThumbnailUrl"), SenderOrRecipientPassportId = m.I("PassportId") };
    }));

    static object Answer(Req r, JsonObject request, string action)
    {
        var mine = action == "cancel" ? request.I("From") : request.I("To");
        if (mine != r.MyId) throw new ApiError(403, "This friend request is not yours to answer.");
        if (action is "accept" or "add")
        {
            A("Friendships").Add(new JsonArray(request.I("From"), request.I("To")));
            AccountEndpoints.Notify(request.I("From"), r.MyId, FriendsMessageType, $"{Name(r.Me)} accepted your friend request.", "friend", r.MyId.ToString());
        }
        else if (action is not ("ignore" or "cancel")) throw new ApiError(400, $"Unknown friend request action '{action}'.");
        A("FriendRequests").Remove(request);
        return null;
    }

    // ---- clubs and courses ----
    static JsonArray FacilityTypes() => Arr(All("FacilityTypes").Select(f => new { FacilityTypeId = f.I("FacilityTypeId"), UID = Uid(f.I("FacilityTypeId")), FacilityTypeUID = Uid(f.I("FacilityTypeId")), Name = f.S("Name"), IsWHSRated = f.B("IsWHSRated") }));

    public static IEnumerable<JsonObject> FindCourses(JsonObject q)
    {
        var keyword = q.S("SearchKeyword") ?? "";
        var facility = All("FacilityTypes").FirstOrDefault(f => Uid(f.I("FacilityTypeId")) == q.S("FilterByFacilityTypeUID"));
        return Courses.Where(c =>
            {
                var club = ClubOfCourse(c.I("CourseId"));
                var type = All("FacilityTypes").First(f => f.I("FacilityTypeId") == c.I("FacilityTypeId"));
                return (string.IsNullOrEmpty(q.S("CountryCode")) || club.S("CountryCode") == q.S("CountryCode")) && (q.In("RegionId") is null || club.I("RegionId") == q.I("RegionId"))
                    && (c.S("CourseName") + " " + club.S("Name")).Contains(keyword, StringComparison.OrdinalIgnoreCase)
                    && (q.B("IncludeOffCourseFacilities") || !type.B("OffCourse")) && (!q.B("IsWHSRated") || c.B("IsWHSRated")) && (facility == null || type == facility);
            })
            .Select(c => CourseView(c, q["UserLocation"])).OrderBy(c => c.M("DistKM")).ThenBy(c => c.S("CourseName"));
    }

    public static IEnumerable<JsonObject> FindClubs(JsonObject q) => All("Clubs").Where(c => c.S("Name").Contains(q.S("SearchKeyword") ?? "", StringComparison.OrdinalIgnoreCase))
        .Select(c => ClubView(c, q["UserLocation"])).OrderBy(c => c.Mn("DistKM") ?? 0).ThenBy(c => c.S("Name"));

    public static JsonObject FirstRound(JsonObject competition) => competition.Objects("Rounds").First();

    /// <summary>The app names each survey it shows with a new InteractionUid; answers gather under it until it is completed.</summary>
    static JsonObject Interaction(Req r, bool create = false)
    {
        var uid = r.Body.S("InteractionUid") is { Length: > 0 } u ? u : throw new ApiError(400, "The survey has no interaction id.");
        var i = All("SurveyInteractions").FirstOrDefault(x => x.S("InteractionUid") == uid && x.I("PassportId") == r.MyId)
            ?? (create ? Add("SurveyInteractions", new JsonObject { ["InteractionUid"] = uid, ["PassportId"] = r.MyId, ["Answers"] = new JsonArray(), ["Completed"] = false }) : throw new ApiError(404, "The survey was not found."));
        return i.B("Completed") ? throw new ApiError(400, "This survey has already been completed.") : i;
    }
}
