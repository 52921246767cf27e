// Plain stand-in for the game's FastAPI "g-server", not the real server. It answers the paths the game's
// clients call, under /api/v1 (plus /health and /static), from its in-memory state (GServerState) and the
// seed files in data/. Errors come FastAPI-style as {"detail": ...}. Listens on http://127.0.0.1:5080
// unless --urls says otherwise; --AccessTokenSeconds N sets the access-token lifetime (default 900).
// Typing "offline" on its console drops every connection (as an unreachable server would) while the state
// stays; "online" answers again.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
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

    public static GServerState StateOf(WebApplication app) => app.Services.GetRequiredService<GServerState>();

    private static void Map(WebApplication app, GServerState s)
    {
        app.MapGet("/health", () => Results.Json(new { status = "ok" }));
        app.MapGet("/static/collectibles/{file}", (string file) =>
        {
            string code = file.EndsWith(".png") ? file[..^4] : null;
            CollectibleSeed c = s.Seed.Collectibles.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
            return c == null ? Results.Json(new { detail = "Not Found" }, statusCode: 404) : Results.Bytes(BlankPng(c.Code), "image/png");
        });

        RouteGroupBuilder api = app.MapGroup("/api/v1");

        // E2-E10: accounts (no app= here, as the client sends none)
        On(api, "POST", "/auth/register", s, c => c.S.Register(c.Str("username"), c.Str("email"), c.Str("password")), 201);
        On(api, "POST", "/auth/login", s, c => c.S.Login(c.Str("login"), c.Str("password")));
        On(api, "POST", "/auth/refresh", s, c => c.S.Refresh(c.Str("refresh_token")));
        On(api, "POST", "/auth/logout", s, c => c.S.Logout(c.Str("refresh_token", required: false)));
        On(api, "POST", "/auth/verify-email", s, c => c.S.VerifyEmail(c.Str("token")));
        On(api, "POST", "/auth/resend-verification", s, c => c.S.ResendVerification(c.Str("email")));
        On(api, "GET", "/users/me", s, c => c.S.Profile(c.User()));
        On(api, "PATCH", "/users/me", s, c => c.S.UpdateProfile(c.User(), c.Str("username", required: false), c.Str("email", required: false)));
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
            return c.S.SolveCompetitionGame(c.Player(), c.IntRoute("competition_id"), c.IntRoute("seq"), c.Body["solution"]);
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
            return c.S.ArchiveSolve(c.Str("game_id"), c.Body["task"] as JsonObject, (int)c.Long("solution_value"));
        });

        // E §2a: tutorial programs from data/tutorials/<name>.json (a <name>.<lang>.json is preferred when present)
        On(api, "GET", "/tutorials/{name}", s, c =>
        {
            c.App();
            string name = c.Route("name");
            string lang = c.Http.Request.Query["lang"].ToString().ToLowerInvariant();
            if (!Regex.IsMatch(name, "^[A-Za-z0-9_-]+$"))
                throw new ApiError(404, "Tutorial not found");
            string file = Path.Combine(c.S.Seed.TutorialsDir, name + "." + lang + ".json");
            if (!Regex.IsMatch(lang, "^[a-z-]+$") || !File.Exists(file))
                file = Path.Combine(c.S.Seed.TutorialsDir, name + ".json");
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
        if (string.IsNullOrWhiteSpace(text))
            return new JsonObject();
        JsonNode node;
        try
        {
            node = JsonNode.Parse(text);
        }
        catch (System.Text.Json.JsonException)
        {
            throw ApiError.Validation(("json_invalid", new[] { "body" }, "JSON decode error"));
        }
        return node as JsonObject
            ?? throw ApiError.Validation(("model_attributes_type", new[] { "body" }, "Input should be a valid dictionary or object"));
    }

    /// <summary>One request: its body, route and query values, and who calls.</summary>
    private sealed class Call
    {
        public HttpContext Http;
        public GServerState S;
        public JsonObject Body;

        public string Route(string name) => Http.Request.RouteValues[name]?.ToString() ?? "";

        public int IntRoute(string name) => int.TryParse(Route(name), out int v)
            ? v
            : throw ApiError.Validation(("int_parsing", new[] { "path", name }, "Input should be a valid integer, unable to parse string as an integer"));

        public string Query(string name)
        {
            string v = Http.Request.Query[name].ToString();
            return string.IsNullOrEmpty(v) ? throw Missing("query", name) : v;
        }

        /// <summary>Every game path carries ?app=arcoring.</summary>
        public void App()
        {
            if (Query("app") != AppCode)
                throw new ApiError(404, "Unknown app");
        }

        public string Str(string name, bool required = true)
        {
            JsonNode n = Body[name];
            if (n == null)
                return required ? throw Missing("body", name) : null;
            if (n is JsonValue v && v.TryGetValue(out string str))
                return str;
            throw ApiError.Validation(("string_type", new[] { "body", name }, "Input should be a valid string"));
        }

        public long Long(string name)
        {
            JsonNode n = Body[name] ?? throw Missing("body", name);
            if (n is JsonValue v && v.TryGetValue(out long l))
                return l;
            throw ApiError.Validation(("int_type", new[] { "body", name }, "Input should be a valid integer"));
        }

        public bool Bool(string name)
            => Body[name] is JsonValue v && v.TryGetValue(out bool b)
                ? b
                : throw ApiError.Validation(("bool_type", new[] { "body", name }, "Input should be a valid boolean"));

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
            string inst = Http.Request.Query["installation_id"].ToString();
            if (string.IsNullOrEmpty(inst))
                throw new ApiError(401, "Not authenticated");
            return "inst:" + S.InstallationById(inst).InstallationId;
        }

        private static ApiError Missing(string where, string name)
            => ApiError.Validation(("missing", new[] { where, name }, "Field required"));
    }

    /// <summary>A 64x64 PNG in one plain colour taken from the code (no image files in the repository).</summary>
    private static byte[] BlankPng(string code)
    {
        const int size = 64;
        int hash = 0;
        foreach (char ch in code)
            hash = hash * 31 + ch;
        byte r = (byte)(96 + (hash & 0x7F)), g = (byte)(96 + ((hash >> 7) & 0x7F)), b = (byte)(96 + ((hash >> 14) & 0x7F));
        var raw = new MemoryStream();
        for (int y = 0; y < size; y++)
        {
            raw.WriteByte(0); // filter: none
            for (int x = 0; x < size; x++)
                raw.Write(new[] { r, g, b });
        }
        var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, leaveOpen: true))
            z.Write(raw.ToArray());

        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        byte[] header = new byte[13];
        header[3] = size; header[7] = size; header[8] = 8; header[9] = 2; // 8-bit RGB
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", zipped.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        png.Write(BigEndian((uint)data.Length));
        png.Write(typeAndData);
        png.Write(BigEndian(Crc32(typeAndData)));
    }

    private static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

    private static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte d in data)
        {
            crc ^= d;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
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
