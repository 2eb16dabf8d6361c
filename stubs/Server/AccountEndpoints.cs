// Stand-in for the union's REST back end: sign-in (auth/), the signed-in user (user/), the inbox and push (messages/), member accounts (account/).
using System.Globalization;
using System.Text.Json.Nodes;
using static SolsaVia.Server.Store;

namespace SolsaVia.Server;

public static class AccountEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        var auth = api.MapGroup("auth");
        auth.On("POST", "authenticate", r =>
        {
            var name = r.Body.S("UserName")?.Trim();
            var m = All("Members").FirstOrDefault(x => string.Equals(x.S("UserName"), name, StringComparison.OrdinalIgnoreCase) || x.S("CentralMemberCode") == name);
            if (m == null || m.S("Password") != r.Body.S("Password"))
                throw new ApiError(401, "The user name or password is incorrect.", "UnauthorizedAccessException");
            if (m.B("Deactivated")) throw new ApiError(403, "This account has been deactivated.", "ForbiddenException");
            return new { AccessToken = IssueToken(m) };
        });
        auth.On("POST", "renew-access-token", r =>
        {
            var old = r.Body.S("AccessToken");
            var m = ReadToken(old, allowExpired: true) is { } p && p.S("iss") == "union" ? MemberOrNull(p.In("passportId")) : null;
            if (m == null || m.B("Deactivated")) throw new ApiError(401, "The access token cannot be renewed.", "UnauthorizedAccessException");
            Revoke(old);
            return new { AccessToken = IssueToken(m) };
        });
        auth.On("POST", "revoke-access-token", r => { _ = r.Me; Revoke(r.Http.Request.Headers.Authorization.ToString()[7..]); return null; });
        auth.On("POST", "change-password", r =>
        {
            if (r.Me.S("Password") != r.Body.S("CurrentPassword")) throw new ApiError(400, "The current password is incorrect.");
            if ((r.Body.S("NewPassword") ?? "").Length < 8) throw new ApiError(400, "The new password must be at least 8 characters long.");
            r.Me["Password"] = r.Body.S("NewPassword");
            return null;
        });
        auth.On("POST", "deactivate-account", r => { r.Me["Deactivated"] = true; return null; });

        api.MapGroup("user").On("GET", "profile", r => UserProfile(r.Me));

        var msg = api.MapGroup("messages");
        msg.On("GET", "message-categories", r => new
        {
            MessageCategories = All("MessageTypes").Select(t => new { MessageType = t, Enabled = !r.Me.Ints("DisabledMessageTypes").Contains(t.I("MessageTypeId")) })
        });
        msg.On("GET", "list-messages", r =>
        {
            var (page, more) = Page(Inbox(r).OrderByDescending(m => m.D("CreateDate")).ThenByDescending(m => m.I("MessageId")), "MessageId", r.QI("rangeFromMessageId"), r.QI("pageSize") ?? 20);
            return new { Messages = page.Select(MessageView), FriendRequests = MyGolfEndpoints.FriendRequests(r.MyId), HaveMoreMessages = more };
        });
        msg.On("GET", "unread-message-count", r => new { UnreadMessageCount = Inbox(r).Count(m => !m.B("Read")) });
        msg.On("PUT", "mark-as-read", r => { foreach (var m in Inbox(r)) m["Read"] = true; return null; });
        msg.On("PUT", "mark-as-read/{id}", r => { Message(r)["Read"] = true; return null; });
        msg.On("PUT", "mark-as-unread/{id}", r => { Message(r)["Read"] = false; return null; });
        msg.On("DELETE", "mark-as-deleted/{id}", r => { Message(r)["Deleted"] = true; return null; });
        msg.On("PUT", "undo-mark-as-deleted/{id}", r => { Message(r, deleted: true)["Deleted"] = false; return null; });
        msg.On("GET", "message-details/{id}", r => Detail(Message(r)));
        msg.On("GET", "email-view-details/{emailId}/{emailCode}", r => Detail(Mine(r, false).FirstOrDefault(m => m.I("MessageId") == r.R("emailId") && m.I("EmailCode") == r.R("emailCode"))
            ?? throw new ApiError(404, "The email was not found.")));
        msg.On("PUT", "message-category-enabled", r =>
        {
            var id = All("MessageTypes").Find("MessageTypeId", r.Body.I("CategoryId"), "Message category").I("MessageTypeId");
            var off = r.Me.Ints("DisabledMessageTypes").Where(x => x != id).ToList();
            if (!r.Body.B("Enabled")) off.Add(id);
            r.Me["DisabledMessageTypes"] = Arr(off.Cast<object>());
            return null;
        });
        msg.On("POST", "register", r =>
        {
            if (string.IsNullOrEmpty(r.Body.S("DeviceToken"))) throw new ApiError(400, "A device token is required.");
            Unregister(r);
            return Add("Devices", new JsonObject { ["PassportId"] = r.MyId, ["DeviceToken"] = r.Body.S("DeviceToken"), ["Platform"] = r.Body.S("Platform"), ["UniqueId"] = r.Body.S("UniqueId") }).Copy();
        });
        msg.On("POST", "unregister", r => { Unregister(r); return null; });

        var acc = api.MapGroup("account");
        acc.On("GET", "accounts", r => new { Accounts = Accounts(r).Where(a => r.QI("clubId") is not { } c || a.I("ClubId") == c).Select(AccountView) });
        acc.On("GET", "transaction/{id}", r =>
        {
            var a = Accounts(r).FirstOrDefault(x => x.Objects("Transactions").Any(t => t.I("Id") == r.R("id"))) ?? throw new ApiError(404, "The transaction was not found.");
            return TransactionView(a, a.Objects("Transactions").First(t => t.I("Id") == r.R("id")));
        });
        acc.On("POST", "account-transaction", r =>
        {
            var a = Account(r);
            var day = r.Body.D("Date").Date;
            return new
            {
                AccountUID = a.S("AccountUID"), Club = Club(a.I("ClubId")).S("Name"), DisplayName = a.S("DisplayName"), Date = Date(day),
                Transactions = a.Objects("Transactions").Where(t => t.D("TranDate").Date == day).Select(t => TransactionView(a, t)),
                Balance = a.M("AccountBalance"),
            };
        });
        acc.On("POST", "apply-account-topup", r =>
        {
            var a = Account(r);
            var price = r.Body.S("TopupPriceId") is { Length: > 0 } pid ? a.Objects("TopupPrices").FirstOrDefault(p => p.S("TopupPriceId") == pid) ?? throw new ApiError(400, "That top-up price is not offered.") : null;
            var amount = price?.M("Amount") ?? r.Body.Mn("Amount") ?? 0;
            if (amount < a.M("MinimumTopupAmount") || amount <= 0) throw new ApiError(400, $"The top-up must be at least {Money(a.M("MinimumTopupAmount"))}.");
            var pay = StartPayment(r, "topup", amount, new JsonObject { ["AccountUID"] = a.S("AccountUID"), ["SaveNewCard"] = r.Body.B("SaveNewCard") });
            return new
            {
                AccountUID = a.S("AccountUID"), Amount = amount, TopupPriceId = price?.S("TopupPriceId"), UseStoredCard = r.Body.B("UseStoredCard"), SaveNewCard = r.Body.B("SaveNewCard"),
                RedirectToPaymentGatewayURL = pay.S("Url"), SignatureText = pay.S("Signature"), Card = Card(r),
            };
        });
        acc.On("POST", "complete-account-topup", r =>
        {
            var a = Account(r);
            var pay = ConfirmPayment(r, "topup");
            if (pay["Order"].S("AccountUID") != a.S("AccountUID")) throw new ApiError(400, "The payment was made for another account.");
            a["AccountBalance"] = a.M("AccountBalance") + pay.M("Amount");
            var t = new JsonObject { ["Id"] = NextId(All("Accounts").SelectMany(x => x.Objects("Transactions")), "Id"), ["TranDate"] = Date(DateTime.Now), ["Description"] = "Top-up by card", ["Amount"] = pay.M("Amount"), ["Balance"] = a.M("AccountBalance") };
            a["Transactions"].AsArray().Insert(0, t);
            return new { Successful = true, Message = $"{Money(pay.M("Amount"))} was added to {a.S("DisplayName")}.", AccountUID = a.S("AccountUID"), AccountBalance = a.M("AccountBalance"), TransactionId = t.I("Id") };
        });
    }

    public static JsonObject UserProfile(JsonObject m) => new()
    {
        ["Dob"] = m.S("Dob"), ["Gender"] = m.S("Gender"), ["Name"] = Name(m), ["FirstName"] = m.S("FirstName"), ["LastName"] = m.S("LastName"),
        ["Email"] = m.S("Email"), ["Address"] = string.Join(", ", new[] { m.S("Address1"), m.S("Address2"), m.S("City"), m.S("PostalCode") }.Where(x => !string.IsNullOrEmpty(x))),
        ["PhoneNumber"] = m.S("PhoneNumber"), ["HandicapIndex"] = m.Mn("HandicapIndex"), ["CentralMemberCode"] = m.S("CentralMemberCode"),
        ["Settings"] = new JsonObject { ["RequestDelayMillisecond"] = Db.I("RequestDelayMillisecond") },
        ["BenefitsLink"] = Db.S("BenefitsLink"), ["RulesOfGolfLink"] = Db.S("RulesOfGolfLink"), ["DeleteAccountNarration"] = Db.S("DeleteAccountNarration"),
        ["AppUITheme"] = "Default",
        ["Clubs"] = new JsonArray(m.Objects("Clubs").Select(c => (JsonNode)new JsonObject
        {
            ["ClubId"] = c.I("ClubId"), ["Name"] = Club(c.I("ClubId")).S("Name"), ["IsHomeClub"] = c.B("IsHomeClub"), ["MemberCode"] = c.S("MemberCode"),
            ["MembershipCategory"] = new JsonObject { ["CategoryId"] = c.I("CategoryId"), ["Name"] = c.S("Category") }, ["DisplayQRCode"] = false,
            ["MemberCodeImageBase64"] = Db.S("MemberCodeImage"),
        }).ToArray()),
    };

    public static JsonObject MessageView(JsonObject m) => new()
    {
        ["MessageId"] = m.I("MessageId"), ["CreateDate"] = m.S("CreateDate"), ["MessageText"] = m.S("MessageText"), ["Read"] = m.B("Read"),
        ["SenderPassportId"] = m.In("SenderPassportId"), ["SenderName"] = MemberOrNull(m.In("SenderPassportId")) is { } s ? Name(s) : m.S("SenderName"),
        ["LinkType"] = m.S("LinkType"), ["LinkValue"] = m.S("LinkValue"), ["MessageTypeId"] = m.In("MessageTypeId"),
        ["MessageTypeCode"] = All("MessageTypes").FirstOrDefault(t => t.I("MessageTypeId") == m.I("MessageTypeId"))?.S("Code"),
    };

    /// <summary>Adds a message to a member's inbox (friend requests, comments, score verification).</summary>
    public static void Notify(int passportId, int? sender, int typeId, string text, string linkType, string linkValue) =>
        Add("Messages", new JsonObject
        {
            ["MessageId"] = NextId(All("Messages"), "MessageId"), ["PassportId"] = passportId, ["SenderPassportId"] = sender, ["CreateDate"] = Date(DateTime.Now),
            ["MessageText"] = text, ["MessageTypeId"] = typeId, ["LinkType"] = linkType, ["LinkValue"] = linkValue, ["Read"] = false,
        });

    static IEnumerable<JsonObject> Mine(Req r, bool deleted) => All("Messages").Where(m => m.I("PassportId") == r.MyId && m.B("Deleted") == deleted);
    static IEnumerable<JsonObject> Inbox(Req r) => Mine(r, false).Where(m => !r.Me.Ints("DisabledMessageTypes").Contains(m.I("MessageTypeId")));
    static JsonObject Message(Req r, bool deleted = false) => Mine(r, deleted).Find("MessageId", r.R("id"), "Message");

    static object Detail(JsonObject m)
    {
        var url = m.S("Url");
        var view = new JsonObject { ["Message"] = MessageView(m), ["Title"] = m.S("Title"), ["Url"] = url, ["RequiresAuthorizationToken"] = m.B("RequiresAuthorizationToken") };
        view["ViewAction"] = url == null ? "None" : "Webpage";
        view["BaseUrl"] = url == null ? null : new Uri(url).GetLeftPart(UriPartial.Authority);
        return view;
    }

    static void Unregister(Req r)
    {
        foreach (var d in All("Devices").Where(d => d.I("PassportId") == r.MyId && d.S("UniqueId") == r.Body.S("UniqueId")).ToList()) A("Devices").Remove(d);
    }

    static IEnumerable<JsonObject> Accounts(Req r) => All("Accounts").Where(a => a.I("PassportId") == r.MyId);
    static JsonObject Account(Req r) => Accounts(r).FirstOrDefault(a => a.S("AccountUID") == r.Body.S("AccountUID")) ?? throw new ApiError(404, "The account was not found.");
    static string Money(decimal amount) => "£" + amount.ToString("0.00", CultureInfo.InvariantCulture);

    static object AccountView(JsonObject a) => new
    {
        AccountUID = a.S("AccountUID"), ClubId = a.I("ClubId"), ClubName = Club(a.I("ClubId")).S("Name"), AccountTypeDescription = a.S("AccountTypeDescription"),
        DisplayName = a.S("DisplayName"), AccountBalance = a.M("AccountBalance"), AccountBalanceText = Money(a.M("AccountBalance")),
        MinimumTopupAmount = a.M("MinimumTopupAmount"), TopupPrices = a["TopupPrices"], Card = Member(a.I("PassportId"))["Card"].Copy(),
    };

    static object TransactionView(JsonObject a, JsonObject t) => new
    {
        Id = t.I("Id"), Club = Club(a.I("ClubId")).S("Name"), TranDate = t.S("TranDate"), Description = t.S("Description"), Amount = t.M("Amount"), AmountText = Money(t.M("Amount")),
        Balance = t.M("Balance"), BalanceText = Money(t.M("Balance")), BalanceAsAtUtc = Date(DateTime.UtcNow), LoyaltyPoints = t["LoyaltyPoints"],
    };
}
