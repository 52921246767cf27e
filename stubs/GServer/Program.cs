// Plain stand-in for the game's FastAPI "g-server", not the real server. It answers the paths the game's
// clients call, under /api/v1 (plus /health and /static), from its in-memory state (GServerState) and the
// seed files in data/. Errors come FastAPI-style as {"detail": ...}. Listens on http://127.0.0.1:5080
// unless --urls says otherwise; --AccessTokenSeconds N sets the access-token lifetime (default 900).
// Typing "offline" on its console drops every connection (as an unreachable server would) while the state
// stays; "online" answers again.
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Json;

namespace GServer;

public static class GServerApp
{
    public const string AppCode = "arcoring";
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>Builds the stand-in (not started). Tests: <c>Build(new[] { "--urls", "http://127.0.0.1:0" })</c>,
    /// <c>StartAsync()</c>, then <c>app.Urls</c> holds the bound address and <see cref="StateOf"/> the state.</summary>
    public static WebApplication Build(string[] args, string dataDir = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.Configure<JsonOptions>(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = SeedData.Json.PropertyNamingPolicy;
            o.SerializerOptions.IncludeFields = true;
        });

        dataDir ??= builder.Configuration["DataDir"] ?? Path.Combine(AppContext.BaseDirectory, "data");
        var state = new GServerState(SeedData.Load(dataDir));
        if (int.TryParse(builder.Configuration["AccessTokenSeconds"], out int seconds) && seconds > 0)
            state.AccessTokenLifetime = TimeSpan.FromSeconds(seconds);
        builder.Services.AddSingleton(state);

        WebApplication app = builder.Build();
        app.Use(async (http, next) =>
        {
            if (state.Offline)
            {
                http.Abort();
                return;
            }
            try
            {
                await next(http);
            }
            catch (ApiError e)
            {
                http.Response.StatusCode = e.Status;
                await http.Response.WriteAsJsonAsync(new { detail = e.Detail });
            }
        });
        Map(app, state);
        app.MapFallback(() => Results.Json(new { detail = "Not Found" }, statusCode: 404));
        return app;
    }

    /// <summary>Every collectible's image: one blank white 64x64 PNG.</summary>
    private static readonly byte[] BlankPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAYElEQVR42u3QAQ0AAAwCIPuX1hzfIQLpcxEgQIAAAQIECBAgQIAAAQIECBAgQIAAAQIECBAgQIAAAQIECBAgQIAAAQIECBAgQIAAAQIECBAgQIAAAQIECBAgQIAAAQLuG0bQw7Ko2TvAAAAAAElFTkSuQmCC");

    public static GServerState StateOf(WebApplication app) => app.Services.GetRequiredService<GServerState>();

    private static void Map(WebApplication app, GServerState s)
    {
        app.MapGet("/health", () => Results.Json(new { status = "ok" }));
        app.MapGet("/static/collectibles/{file}", (string file) =>
            s.Seed.Collectibles.Any(c => c.Code + ".png" == file)
                ? Results.Bytes(BlankPng, "image/png")
                : Results.Json(new { detail = "Not Found" }, statusCode: 404));

        RouteGroupBuilder api = app.MapGroup("/api/v1");

        // E2-E10: accounts (no app= here, as the client sends none)
        On(api, "POST", "/auth/register", s, c => c.S.Register(c.Str("username"), c.Str("email"), c.Str("password")), 201);
        On(api, "POST", "/auth/login", s, c => c.S.Login(c.Str("login"), c.Str("password")));
        On(api, "POST", "/auth/refresh", s, c => c.S.Refresh(c.Str("refresh_token")));
        On(api, "POST", "/auth/logout", s, c => c.S.Logout(c.Str("refresh_token")));
        On(api, "POST", "/auth/verify-email", s, c => c.S.VerifyEmail(c.Str("token")));
        On(api, "POST", "/auth/resend-verification", s, c => c.S.ResendVerification(c.Str("email")));
        On(api, "GET", "/users/me", s, c => c.S.Profile(c.User()));
        On(api, "PATCH", "/users/me", s, c => c.S.UpdateProfile(c.User(), c.Str("username"), c.Str("email")));
        On(api, "DELETE", "/users/me", s, c => c.S.DeleteUser(c.User()));

        // Paths of the clients the first commit lacks (GUIDE): prefs, terms, short links, hosted lists
        On(api, "GET", "/users/me/prefs", s, c => { c.App(); return c.S.Prefs(c.User()); });
        On(api, "PUT", "/users/me/prefs", s, c =>
        {
            c.App();
            return c.S.PutPrefs(c.User(), c.Str("game_settings"), c.Str("user_games"), c.Long("total_score"));
        });
        On(api, "POST", "/users/me/prefs/import-local", s, c =>
        {
            c.App();
            return c.S.ImportLocalPrefs(c.User(), c.Str("game_settings"), c.Str("user_games"), c.Long("total_score"));
        });
        On(api, "POST", "/users/me/accept-terms", s, c =>
        {
            c.App();
            return c.S.AcceptTerms(c.User(), c.Str("terms_version"), c.Bool("newsletter_opt_in"));
        });
        On(api, "POST", "/url-shorts", s, c => { c.App(); return c.S.CreateShortLink(c.Str("target")); }, 201);
        On(api, "GET", "/url-shorts/{short_id}", s, c => { c.App(); return c.S.GetShortLink(c.Route("short_id")); });
        On(api, "GET", "/game-lists/{list_id}", s, c =>
        {
            c.App();
            if (!c.S.Seed.GameLists.TryGetValue(c.Route("list_id"), out string list))
                throw new ApiError(404, "Game list not found");
            return Results.Text(list, "application/json", Encoding.UTF8);
        });

        // E11-E14: anonymous installations
        On(api, "POST", "/anonymous/register", s, c => { c.App(); return c.S.RegisterAnonymous(c.Str("installation_id"), c.Str("short_name")); });
        On(api, "GET", "/anonymous/me", s, c => { c.App(); return c.S.AnonymousResponse(c.S.InstallationById(c.Query("installation_id"))); });
        On(api, "PUT", "/anonymous/me/score", s, c => { c.App(); return c.S.PutAnonymousScore(c.Str("installation_id"), c.Long("total_score")); });
        On(api, "POST", "/anonymous/merge", s, c => { c.App(); return c.S.MergeAnonymous(c.User(), c.Str("installation_id")); });

        // E15-E20: competitions, tournaments, collectibles (player = Bearer user, else ?installation_id=)
        On(api, "GET", "/competitions/active", s, c => { c.App(); return c.S.ActiveCompetitions(c.Player()); });
        On(api, "POST", "/competitions/{competition_id}/start", s, c =>
        {
            c.App();
            return c.S.StartCompetition(c.Player(), c.IntRoute("competition_id"));
        });
        On(api, "POST", "/competitions/{competition_id}/games/{seq}/solve", s, c =>
        {
            c.App();
            return c.S.SolveCompetitionGame(c.Player(), c.IntRoute("competition_id"), c.IntRoute("seq"));
        });
        On(api, "POST", "/competitions/{competition_id}/cancel", s, c =>
        {
            c.App();
            return c.S.CancelCompetition(c.Player(), c.IntRoute("competition_id"));
        });
        On(api, "POST", "/tournaments/{tournament_id}/unsubscribe", s, c =>
        {
            c.App();
            return c.S.UnsubscribeTournament(c.Player(), c.IntRoute("tournament_id"));
        });
        On(api, "GET", "/collectibles", s, c => { c.App(); return c.S.Collectibles(c.Player()); });

        // E22: archive of solved games (Bearer optional)
        On(api, "POST", "/games/archive/solve", s, c =>
        {
            c.App();
            c.OptionalUser();
            return c.S.ArchiveSolve(c.Str("game_id"), c.Body["task"], (int)c.Long("solution_value"));
        });

        // E §2a: tutorial programs from data/tutorials/<name>.json
        On(api, "GET", "/tutorials/{name}", s, c =>
        {
            c.App();
            string file = Path.Combine(c.S.Seed.TutorialsDir, c.Route("name") + ".json");
            if (!File.Exists(file))
                throw new ApiError(404, "Tutorial not found");
            return Results.Text(File.ReadAllText(file), "application/json", Encoding.UTF8);
        });
    }

    /// <summary>Maps one endpoint: the JSON body is read first, then the handler runs under the state's lock.
    /// A plain object is answered as JSON with <paramref name="status"/>; an IResult as it is.</summary>
    private static void On(RouteGroupBuilder api, string method, string pattern, GServerState s, Func<Call, object> handler, int status = 200)
    {
        api.MapMethods(pattern, new[] { method }, async (HttpContext http) =>
        {
            var call = new Call { Http = http, S = s, Body = await ReadBody(http.Request) };
            object result;
            lock (s.Gate)
                result = handler(call);
            return result as IResult ?? Results.Json(result, statusCode: status);
        });
    }

    private static async Task<JsonObject> ReadBody(HttpRequest request)
    {
        string text = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : (JsonObject)JsonNode.Parse(text);
    }

    /// <summary>One request: its body, route and query values, and who calls. The client sends every field it
    /// needs with its type, so the values are read as they come.</summary>
    private sealed class Call
    {
        public HttpContext Http;
        public GServerState S;
        public JsonObject Body;

        public string Route(string name) => Http.Request.RouteValues[name]?.ToString() ?? "";

        public int IntRoute(string name) => int.Parse(Route(name));

        public string Query(string name) => Http.Request.Query[name].ToString();

        /// <summary>Every game path carries ?app=arcoring.</summary>
        public void App()
        {
            if (Query("app") != AppCode)
                throw new ApiError(404, "Unknown app");
        }

        public string Str(string name) => (string)Body[name];

        public long Long(string name) => (long)Body[name];

        public bool Bool(string name) => (bool)Body[name];

        private string Bearer()
        {
            string h = Http.Request.Headers.Authorization.ToString();
            return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        }

        public User User() => S.UserByAccessToken(Bearer() ?? throw new ApiError(401, "Not authenticated"));

        public User OptionalUser() => Bearer() == null ? null : User();

        /// <summary>"user:&lt;id&gt;" for a Bearer caller, else "inst:&lt;installation_id&gt;" of a known installation.</summary>
        public string Player()
        {
            if (Bearer() != null)
                return "user:" + User().Id;
            return "inst:" + S.InstallationById(Query("installation_id")).InstallationId;
        }
    }
}

internal static class Program
{
    private static void Main(string[] args)
    {
        WebApplication app = GServerApp.Build(args);
        GServerState state = GServerApp.StateOf(app);
        app.Start();
        Console.WriteLine("g-server stand-in (not the real server) listening on " + string.Join(", ", app.Urls) + "/api/v1");
        Console.WriteLine("type 'offline' to drop connections (state kept), 'online' to answer again");
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "offline" || line.Trim() == "online")
                {
                    state.Offline = line.Trim() == "offline";
                    Console.WriteLine("g-server stand-in is " + line.Trim());
                }
            }
        }) { IsBackground = true }.Start();
        app.WaitForShutdown();
    }
}
