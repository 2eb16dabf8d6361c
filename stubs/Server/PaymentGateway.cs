// Stand-in for the union's card payment gateway (the page the app shows in a web view: it takes a card only when its form is posted, then sends the browser to the return address) and its terms and conditions page.
using System.Net;
using System.Text.Json.Nodes;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class PaymentGateway
{
    /// <summary>The gateway's own address: the same server under the host that seed.json names, so its pages are not taken for the app's return address.</summary>
    public static string Url(Req r, string id) => $"{r.Http.Request.Scheme}://{Db.S("PaymentGatewayHost")}:{r.Http.Request.Host.Port}/gateway/{id}";

    public static void Map(WebApplication app)
    {
        app.MapGet("/gateway/{id}", (string id) => Page(Payment(id), null));
        app.MapPost("/gateway/{id}", async (string id, HttpRequest request) =>
        {
            var p = Payment(id);
            var form = await request.ReadFormAsync();
            var number = new string(form["CardNumber"].ToString().Where(char.IsDigit).ToArray());
            // A real card gateway asks the card's issuer to authorise a payment. This stub only
            // checks that the number passes the Luhn check, that the expiry month has not passed
            // and that the security code has three or four digits. It then marks the payment
            // authorised without charging anything.
            var error = p.B("Authorised") ? "This order has already been paid."
                : !Luhn(number) ? "The card number is not valid."
                : !DateTime.TryParseExact(form["Expiry"], "MM/yy", null, System.Globalization.DateTimeStyles.None, out var expiry) || expiry.AddMonths(1) <= DateTime.Today ? "The card has expired or the date is not valid."
                : form["Cvc"].ToString() is not { Length: 3 or 4 } cvc || !cvc.All(char.IsDigit) ? "The security code is not valid."
                : null;
            if (error != null)
                return Page(p, error);

            p["Authorised"] = true;
            var card = new JsonObject { ["CardHolderName"] = form["Holder"].ToString(), ["CardNumber"] = "**** **** **** " + number[^4..], ["CardType"] = number[0] == '4' ? "Visa" : number[0] == '5' ? "MasterCard" : number[0] == '3' ? "AmericanExpress" : "EPS" };
            if (p["Order"].B("SaveNewCard") && MemberOrNull(p.In("PassportId")) is { } member)
                member["Card"] = card;
            return Results.Redirect($"{p.S("ReturnUrl")}?result=authorised&order={id}");
        });
        app.MapGet("/terms-and-conditions", () => Results.Content($"<html><head><title>Terms and conditions</title></head><body>{WebUtility.HtmlEncode(Db.S("TermsAndConditions"))}</body></html>", "text/html"));
        app.MapGet("/payment-return/{id}", (string id) => Results.Content("<html><body>Payment complete. You can return to the app.</body></html>", "text/html"));
    }

    static JsonObject Payment(string id) => All("Payments").FirstOrDefault(p => p.S("Id") == id) ?? throw new ApiError(404, "There is no such payment.");

    static IResult Page(JsonObject p, string error) => Results.Content($"""
        <html><head><title>Card payment</title></head><body>
        <h1>Pay £{p.M("Amount"):0.00}</h1>
        {(error == null ? "" : $"<p class=\"error\">{WebUtility.HtmlEncode(error)}</p>")}
        <form method="post" action="/gateway/{p.S("Id")}">
        <input name="Holder" placeholder="Name on card"><input name="CardNumber" placeholder="Card number">
        <input name="Expiry" placeholder="MM/YY"><input name="Cvc" placeholder="CVC"><button type="submit">Pay</button>
        </form></body></html>
        """, "text/html");

    static bool Luhn(string digits) => digits.Length is >= 13 and <= 19 &&
        digits.Reverse().Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(d => d > 9 ? d - 9 : d) % 10 == 0;
}
