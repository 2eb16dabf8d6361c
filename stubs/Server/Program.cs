// Stand-in for the union's REST back end: the host, the bearer-token gate and the error body the app reads.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SolsaVia.Server;

public static class Program
{
    public static void Main(string[] args) => ServerHost.Start(args.FirstOrDefault() ?? ServerHost.DefaultUrl).WaitForShutdown();
}

/// <summary>An error the app reads from the body: ExceptionMessage and ExceptionType, with the status code.</summary>
public class ApiError(int status, string message, string type = "ApiServiceException") : Exception(message)
{
    public int Status { get; } = status;
    public string Type { get; } = type;
}

/// <summary>One request: its JSON body (keys case-insensitive), the signed-in member if any, route and query values.</summary>
public class Req(HttpContext http)
{
    public HttpContext Http { get; } = http;
    public JsonObject Body { get; set; } = new();
    public JsonObject User { get; set; }
    public JsonObject Me => User ?? throw new ApiError(401, "Authorization has been denied for this request.", "UnauthorizedAccessException");
    public int MyId => Me.I("PassportId");
    public int R(string name) => int.Parse((string)Http.Request.RouteValues[name]);
    public string Q(string name) => Http.Request.Query[name].FirstOrDefault();
    public int? QI(string name) => int.TryParse(Q(name), out var v) ? v : null;
    public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}/";
}

public static class ServerHost
{
    public const string DefaultUrl = "https://localhost:5001";
    static readonly SemaphoreSlim Gate = new(1, 1);
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>Loads seed.json afresh and serves the API on the given URL until the returned host is disposed.</summary>
    public static WebApplication Start(string url = DefaultUrl)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseKestrelHttpsConfiguration().UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        app.Use(async (c, next) =>
        {
            var req = new Req(c);
            c.Items["req"] = req;
            await Gate.WaitAsync();
            try
            {
                // The payment gateway's pages are open to the browser; the API needs a token.
                req.User = c.Request.Path.StartsWithSegments("/api") ? Store.Authorize(c.Request.Headers.Authorization.FirstOrDefault()) : null;
                if (c.Request.HasJsonContentType())
                {
                    using var reader = new StreamReader(c.Request.Body);
                    var text = await reader.ReadToEndAsync();
                    if (JsonNode.Parse(text.Length == 0 ? "{}" : text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) is JsonObject o)
                        req.Body = o;
                }
                await next();
                if (c.Response.StatusCode is 404 or 405 && !c.Response.HasStarted)
                    throw new ApiError(c.Response.StatusCode, $"No such resource: {c.Request.Method} {c.Request.Path}");
            }
            catch (Exception e)
            {
                var error = e as ApiError ?? new ApiError(500, e.Message, e.GetType().Name);
                c.Response.Clear();
                c.Response.StatusCode = error.Status;
                await c.Response.WriteAsJsonAsync(new { ExceptionMessage = error.Message, ExceptionType = error.Type }, Json);
            }
            finally { Gate.Release(); }
        });

        var api = app.MapGroup("/api/v1");
        AccountEndpoints.Map(api);
        MyGolfEndpoints.Map(api);
        TeeBookingEndpoints.Map(api);
        EventEndpoints.Map(api);
        ScorecardEndpoints.Map(api);
        PaymentGateway.Map(app);
        UnionSite.Map(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>Maps one endpoint whose handler gets the request and returns the reply body (null gives {}).</summary>
    public static void On(this RouteGroupBuilder group, string verb, string path, Func<Req, object> handler) =>
        group.MapMethods(path, [verb], (HttpContext c) => Results.Json(handler((Req)c.Items["req"]) ?? new JsonObject(), Json));
}
