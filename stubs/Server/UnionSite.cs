// Stand-in for the union's web site: the about, forgot-password, sign-up, feedback and scorecard payments pages, a competition's leaderboard, the member benefits page, which greets the member whose token the app sends with it, and the member's clubs page with its sign-out.
using System.Net;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class UnionSite
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/about", () => Results.Content("<html><body><h1>About the union</h1><p>The union looks after golf and its clubs.</p></body></html>", "text/html"));
        foreach (var (path, title, text) in new[]
        {
            ("/p/app-mygolf/forgot-password", "Forgot password", "Enter your email address and we will send you a link to set a new password."),
            ("/p/app-mygolf/register", "Sign up", "Join a club of the union to become a member."),
            ("/feedback", "Feedback", "Tell us what you think of the app."),
            ("/clubs/signout", "Signed out", "You have left your clubs' pages."),
            ("/p/app/payments", "Digital scorecards", "Members keep a digital scorecard at their clubs; visitors pay their green fee in the app or enter the club's activation code."),
        })
            app.MapGet(path, () => Results.Content($"<html><body><h1>{title}</h1><p>{text}</p></body></html>", "text/html"));
        app.MapGet("/leaderboard/{id}", (int id) =>
        {
            var c = All("Competitions").Find("CompetitionId", id, "Competition");
            var rounds = c.Objects("Rounds").Select(x => x.I("CompetitionRoundId")).ToList();
            var rows = c.Objects("Registrations").SelectMany(x => x.Objects("Entries")).DistinctBy(e => $"{e.In("PassportId")} {e.S("FirstName")} {e.S("LastName")}").Select(e =>
            {
                var cards = All("Scorecards").Where(s => s.S("Status") == "Submitted" && s.I("PassportId") == e.I("PassportId") && s.Ints("CompetitionRoundIds").Any(rounds.Contains)).ToList();
                var score = cards.Count == 0 ? "not yet in" : cards.Sum(s => s.Objects("Entries").First(x => x.B("IsPrimary")).Ints("Scores").Sum()).ToString();
                return $"<li>{WebUtility.HtmlEncode($"{e.S("FirstName")} {e.S("LastName")}")}: {score}</li>";
            });
            return Results.Content($"<html><body><h1>{WebUtility.HtmlEncode(c.S("Name"))}</h1><ul>{string.Join("", rows)}</ul></body></html>", "text/html");
        });
        app.MapGet("/benefits", (HttpRequest request) =>
        {
            var member = Member(request);
            var greeting = member == null ? "Sign in to see your benefits." : $"Benefits for {WebUtility.HtmlEncode(member.S("FirstName"))}: 10% off in the club shops.";
            return Results.Content($"<html><body><h1>Member benefits</h1><p>{greeting}</p></body></html>", "text/html");
        });
        app.MapGet("/clubs", (HttpRequest request) =>
        {
            var clubs = Member(request)?.Objects("Clubs").Select(c => WebUtility.HtmlEncode(Club(c.I("ClubId")).S("Name"))).ToList();
            var text = clubs == null ? "Sign in to see your clubs." : clubs.Count == 0 ? "You are not a member of a club." : string.Join(", ", clubs);
            return Results.Content($"<html><body><h1>My clubs</h1><p>{text}</p></body></html>", "text/html");
        });
    }

    private static System.Text.Json.Nodes.JsonObject Member(HttpRequest request) =>
        request.Headers.Authorization.ToString() is { Length: > 7 } header ? Authorize(header) : null;
}
