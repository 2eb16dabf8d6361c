// Stand-in for the union's REST back end: the in-memory state loaded from seed.json, tokens, payments and the golf rules.
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.IdentityModel.Tokens;

namespace SolsaVia.Server;

public static class Store
{
    public static JsonObject Db { get; private set; }
    static byte[] _tokenKey;
    static readonly HashSet<string> Revoked = new();

    public static void Load(string path)
    {
        Db = JsonNode.Parse(File.ReadAllText(path), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsObject();
        ResolveDates(Db);
        _tokenKey = RandomNumberGenerator.GetBytes(32);
        Revoked.Clear();
        foreach (var b in All("Bookings").ToList())
            foreach (var pid in b["Players"].AsArray())
                TeeBookingEndpoints.AddEntry(TeeBookingEndpoints.Slot(b.I("CourseId"), b.D("Date")), Member((int)pid), b.In("BookedBy"));
    }

    // Seed dates are written relative to today ("+3", "-10T09:30"), so the seed never goes stale.
    static void ResolveDates(JsonNode node)
    {
        if (node is JsonArray a)
            for (var i = 0; i < a.Count; i++) { if (Relative(a[i]) is { } v) a[i] = v; else ResolveDates(a[i]); }
        else if (node is JsonObject o)
            foreach (var key in o.Select(p => p.Key).ToList()) { if (Relative(o[key]) is { } v) o[key] = v; else ResolveDates(o[key]); }
    }

    static JsonNode Relative(JsonNode n)
    {
        var m = n is JsonValue v && v.GetValueKind() == JsonValueKind.String ? Regex.Match(v.GetValue<string>(), @"^([+-]\d+)(?:T(\d\d:\d\d))?$") : null;
        return m is { Success: true } ? Date(DateTime.Today.AddDays(int.Parse(m.Groups[1].Value)) + (m.Groups[2].Success ? TimeSpan.Parse(m.Groups[2].Value) : TimeSpan.Zero)) : null;
    }

    // ---- JSON access (keys are case-insensitive in the seed and in request bodies) ----
    public static string S(this JsonNode n, string k) => n?[k] is JsonValue v ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : null;
    public static decimal? Mn(this JsonNode n, string k) => decimal.TryParse(n.S(k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    public static decimal M(this JsonNode n, string k) => n.Mn(k) ?? 0;
    public static int? In(this JsonNode n, string k) => (int?)n.Mn(k);
    public static int I(this JsonNode n, string k) => n.In(k) ?? 0;
    public static bool B(this JsonNode n, string k) => n.S(k) is "true" or "True";
    public static DateTime? Dn(this JsonNode n, string k) => DateTime.TryParse(n.S(k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public static DateTime D(this JsonNode n, string k) => n.Dn(k) ?? DateTime.Today;
    public static IEnumerable<JsonObject> Objects(this JsonNode n, string k) => n?[k] is JsonArray a ? a.OfType<JsonObject>() : [];
    public static IEnumerable<int> Ints(this JsonNode n, string k) => n?[k] is JsonArray a ? a.Select(x => (int)decimal.Parse(x.ToJsonString(), CultureInfo.InvariantCulture)) : [];
    public static JsonNode Node(object value) => JsonSerializer.SerializeToNode(value);
    public static JsonArray Arr(IEnumerable<object> items) => new(items.Select(Node).ToArray());
    public static JsonNode Copy(this JsonNode n) => n?.DeepClone();
    public static string Uid(int id) => new Guid(id, 0, 0, new byte[8]).ToString();
    public static string Date(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    // ---- collections ----
    public static JsonArray A(string name) => (JsonArray)(Db[name] ??= new JsonArray());
    public static IEnumerable<JsonObject> All(string name) => A(name).OfType<JsonObject>();
    public static JsonObject Find(this IEnumerable<JsonObject> items, string key, int id, string what) =>
        items.FirstOrDefault(x => x.I(key) == id) ?? throw new ApiError(404, $"{what} {id} was not found.");
    public static int NextId(IEnumerable<JsonObject> items, string key, int first = 1) => Math.Max(first, items.Select(x => x.I(key)).DefaultIfEmpty(0).Max() + 1);
    public static JsonObject Add(string name, JsonObject item) { A(name).Add(item); return item; }

    /// <summary>Newest-first paging: items after the one whose id is <paramref name="from"/>, and whether more follow.</summary>
    public static (List<JsonObject> page, bool more) Page(IEnumerable<JsonObject> ordered, string key, int? from, int size)
    {
        var rest = from.HasValue ? ordered.SkipWhile(x => x.I(key) != from).Skip(1) : ordered;
        var list = rest.Take(size + 1).ToList();
        return (list.Take(size).ToList(), list.Count > size);
    }

    // ---- members, clubs, courses ----
    public static JsonObject Member(int passportId) => All("Members").Find("PassportId", passportId, "Player");
    public static JsonObject MemberOrNull(int? passportId) => All("Members").FirstOrDefault(m => m.I("PassportId") == passportId);
    public static string Name(JsonObject m) => $"{m.S("FirstName")} {m.S("LastName")}";
    public static JsonObject Club(int clubId) => All("Clubs").Find("ClubId", clubId, "Club");
    public static JsonObject HomeMembership(JsonObject m) => m.Objects("Clubs").FirstOrDefault(c => c.B("IsHomeClub"));
    public static bool IsMemberAt(JsonObject m, int clubId) => m.Objects("Clubs").Any(c => c.I("ClubId") == clubId);
    public static IEnumerable<JsonObject> Courses => All("Clubs").SelectMany(c => c.Objects("Courses"));
    public static JsonObject Course(int courseId) => Courses.Find("CourseId", courseId, "Course");
    public static JsonObject ClubOfCourse(int courseId) => All("Clubs").First(c => c.Objects("Courses").Any(x => x.I("CourseId") == courseId));
    public static JsonObject Marker(int markerId) => Courses.SelectMany(c => c.Objects("Markers")).Find("MarkerId", markerId, "Marker");
    public static JsonObject CourseOfMarker(int markerId) => Courses.First(c => c.Objects("Markers").Any(m => m.I("MarkerId") == markerId));
    public static string HandicapText(decimal? hi) => hi is null ? "" : hi < 0 ? "+" + (-hi.Value).ToString("0.0", CultureInfo.InvariantCulture) : hi.Value.ToString("0.0", CultureInfo.InvariantCulture);

    public static IEnumerable<int> FriendIds(int a) => A("Friendships").Select(f => f.AsArray().Select(x => (int)x).ToList()).Where(f => f.Contains(a)).Select(f => f.First(x => x != a));
    public static bool AreFriends(int a, int b) => FriendIds(a).Contains(b);

    /// <summary>Great-circle distance in km, or null without a location.</summary>
    public static decimal? DistanceKm(JsonNode location, JsonNode club)
    {
        if (location == null || club.Mn("Latitude") == null) return null;
        double R(double deg) => deg * Math.PI / 180;
        double lat1 = (double)location.M("Latitude"), lon1 = (double)location.M("Longitude"), lat2 = (double)club.M("Latitude"), lon2 = (double)club.M("Longitude");
        var h = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
        return Math.Round((decimal)(6371 * 2 * Math.Asin(Math.Sqrt(h))), 1);
    }

    public static JsonObject ClubView(JsonObject club, JsonNode location = null, JsonObject member = null) => new()
    {
        ["ClubId"] = club.I("ClubId"), ["Name"] = club.S("Name"), ["Latitude"] = club.Mn("Latitude"), ["Longitude"] = club.Mn("Longitude"),
        ["TimeZoneId"] = club.S("TimeZoneId"), ["DistKM"] = DistanceKm(location, club), ["HasTBP"] = club.B("HasTBP"), ["HasUFP"] = club.B("HasUFP"),
        ["CourseId"] = club.Objects("Courses").First().I("CourseId"), ["IsCategoryNineHole"] = club.Objects("Courses").First().Ints("Pars").Count() == 9,
        ["IsHomeClub"] = member == null ? null : HomeMembership(member)?.I("ClubId") == club.I("ClubId"),
    };

    public static JsonObject CourseView(JsonObject course, JsonNode location = null)
    {
        var club = ClubOfCourse(course.I("CourseId"));
        return new()
        {
            ["CourseId"] = course.I("CourseId"), ["CourseName"] = course.S("CourseName"), ["ClubId"] = club.I("ClubId"), ["ClubName"] = club.S("Name"),
            ["CourseUID"] = Uid(course.I("CourseId")), ["ClubUID"] = Uid(club.I("ClubId")), ["WHSUID"] = Uid(course.I("CourseId")), ["IsWHSRated"] = course.B("IsWHSRated"),
            ["DistKM"] = DistanceKm(location, club) ?? 0, ["Club"] = new JsonObject { ["UID"] = Uid(club.I("ClubId")), ["Name"] = club.S("Name"), ["CountryCode"] = club.S("CountryCode") },
        };
    }

    // ---- handicaps (WHS): course handicap = HI x Slope / 113 + (CR - Par), nine holes with half the index ----
    public static int CourseHandicap(decimal handicapIndex, JsonObject marker, bool nineHole, bool backNine = false)
    {
        var pars = CourseOfMarker(marker.I("MarkerId")).Ints("Pars").ToList();
        var nine = nineHole || pars.Count == 9;
        var par = pars.Skip(backNine ? 9 : 0).Take(nine ? 9 : 18).Sum();
        var rating = nine && pars.Count == 18 ? marker.M("CourseRating") / 2 : marker.M("CourseRating");
        return (int)Math.Round((nine ? handicapIndex / 2 : handicapIndex) * marker.M("SlopeRating") / 113 + rating - par, MidpointRounding.AwayFromZero);
    }

    /// <summary>Strokes a player with this course handicap receives on the hole with this stroke index.</summary>
    public static int Strokes(int courseHandicap, int strokeIndex, int holes) =>
        courseHandicap <= 0 ? 0 : courseHandicap / holes + (strokeIndex <= courseHandicap % holes ? 1 : 0);

    // ---- tokens: members get a JWT signed by this server; the app signs its own with its client key ----
    public static string IssueToken(JsonObject member)
    {
        var key = new SymmetricSecurityKey(_tokenKey);
        var claims = new[] { new Claim("passportId", member.S("PassportId")), new Claim("unique_name", member.S("UserName")), new Claim("name", Name(member)), new Claim("jti", Guid.NewGuid().ToString("N")) };
        var token = new JwtSecurityToken("union", "mygolf", claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(Db.I("TokenMinutes")), new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>Checks an HS256 token's signature (this server's key for its own tokens, the client's API keys for the app's) and lifetime, and that it is not revoked.</summary>
    public static JsonObject ReadToken(string token, bool allowExpired = false)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        JsonObject payload;
        try { payload = JsonNode.Parse(Base64UrlEncoder.Decode(parts[1])).AsObject(); } catch (Exception) { return null; }
        var keys = payload.S("iss") == "union" ? [_tokenKey] : All("ApiClients").Where(c => c.S("ClientId") == payload.S("iss")).SelectMany(c => c["ApiKeys"].AsArray().Select(k => Encoding.UTF8.GetBytes((string)k)));
        var signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
        if (!keys.Any(k => Base64UrlEncoder.Encode(HMACSHA256.HashData(k, signed)) == parts[2])) return null;
        if (!allowExpired && DateTimeOffset.FromUnixTimeSeconds(payload.I("exp")) < DateTimeOffset.UtcNow) return null;
        return Revoked.Contains(payload.S("jti") ?? "") ? null : payload;
    }

    /// <summary>The member a bearer token names; null for the app's own token; 401 for anything else.</summary>
    public static JsonObject Authorize(string header)
    {
        var payload = header?.StartsWith("Bearer ") == true ? ReadToken(header[7..]) : null;
        if (payload == null) throw new ApiError(401, "Authorization has been denied for this request.", "UnauthorizedAccessException");
        if (payload.S("iss") != "union") return null;
        var member = MemberOrNull(payload.In("passportId"));
        return member != null && !member.B("Deactivated") ? member : throw new ApiError(401, "The account is no longer active.", "UnauthorizedAccessException");
    }

    public static void Revoke(string token) { if (ReadToken(token, true) is { } p) Revoked.Add(p.S("jti")); }

    // ---- payments: a save that needs a card hands back a gateway address on this server and a signature for the confirm step ----
    public static JsonObject StartPayment(Req r, string kind, decimal amount, JsonNode order)
    {
        var id = Guid.NewGuid().ToString("N");
        var signature = Convert.ToHexString(HMACSHA256.HashData(_tokenKey, Encoding.UTF8.GetBytes(id)));
        return Add("Payments", new JsonObject
        {
            ["Id"] = id, ["Kind"] = kind, ["Amount"] = amount, ["PassportId"] = r.User?.I("PassportId"), ["Signature"] = signature, ["Url"] = PaymentGateway.Url(r, id),
            ["ReturnUrl"] = $"{r.BaseUrl}payment-return/{id}", ["Order"] = order, ["Paid"] = false, ["Authorised"] = false,
        });
    }

    /// <summary>The confirm step: the gateway's return address (or else the signature) names the pending payment; it is paid if the gateway took the card, or with no address by the stored card.</summary>
    public static JsonObject ConfirmPayment(Req r, string kind)
    {
        var uri = r.Body.S("PaymentUri");
        var signature = r.Body.S("Signature");
        var p = All("Payments").FirstOrDefault(x => x.S("Kind") == kind && (string.IsNullOrEmpty(uri) ? x.S("Signature") == signature : uri.Contains(x.S("Id"))))
            ?? throw new ApiError(400, "The payment could not be matched to an order.");
        if (p.B("Paid")) throw new ApiError(400, "This order has already been paid.");
        if (!string.IsNullOrEmpty(signature) && signature != p.S("Signature")) throw new ApiError(400, "The payment signature does not match the order.");
        if (string.IsNullOrEmpty(uri) && r.User?["Card"] == null) throw new ApiError(402, "There is no stored card to pay with.", "PaymentFailedException");
        if (!string.IsNullOrEmpty(uri) && !p.B("Authorised")) throw new ApiError(402, "The card payment was not made.", "PaymentFailedException");
        p["Paid"] = true;
        return p;
    }

    public static JsonNode Card(Req r) => r.User?["Card"].Copy();
}
