// Stand-in for the union's web site: the about page, and the member benefits page, which greets the member whose token the app sends with it.
using System.Net;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class UnionSite
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/about", () => Results.Content("<html><body><h1>About the union</h1><p>The union looks after golf and its clubs.</p></body></html>", "text/html"));
        app.MapGet("/benefits", (HttpRequest request) =>
        {
            var member = request.Headers.Authorization.ToString() is { Length: > 7 } header ? Authorize(header) : null;
            var greeting = member == null ? "Sign in to see your benefits." : $"Benefits for {WebUtility.HtmlEncode(member.S("FirstName"))}: 10% off in the club shops.";
            return Results.Content($"<html><body><h1>Member benefits</h1><p>{greeting}</p></body></html>", "text/html");
        });
    }
}
