// Plain stand-in for the game's g-server, not the real server: the seed data it starts from
// (tournaments and competitions with their tasks, the collectibles catalogue, hosted game lists).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GServer;

public sealed class TournamentSeed
{
    public int Id;
    public string Code;
    public string Name;
    public string PeriodKind;
}

public sealed class CompetitionSeed
{
    public int Id;
    public int TournamentId;
    public int ComplexityLevel;
    public string PrizeCollectibleCode;
    public int PrizeQuantity = 1;
    // Optional fixed period; without it the period is the current day/week/month of the tournament.
    public string PeriodKey;
    public DateTime? StartsAt;
    public DateTime? EndsAt;
    public List<CompetitionGameSeed> Games = new();
}

public sealed class CompetitionGameSeed
{
    public string GameId;
    public TaskSeed Task;
}

public sealed class TaskSeed
{
    public int[][] T;
    public int[][] S;
}

public sealed class CollectibleSeed
{
    public int Id;
    public string Code;
    public string Name;
    public int Rating;
    public string ImageUrl;
}

public sealed class SeedData
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        IncludeFields = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    public string DataDir;
    public List<TournamentSeed> Tournaments = new();
    public List<CompetitionSeed> Competitions = new();
    public List<CollectibleSeed> Collectibles = new();
    /// <summary>Hosted game lists: list id (file name) → the list in the classic game-list JSON.</summary>
    public Dictionary<string, string> GameLists = new();

    public string TutorialsDir => Path.Combine(DataDir, "tutorials");

    public static SeedData Load(string dataDir)
    {
        var seed = new SeedData { DataDir = dataDir };
        var comps = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(Path.Combine(dataDir, "competitions.json")), Json);
        seed.Tournaments = comps.Tournaments;
        seed.Competitions = comps.Competitions;
        seed.Collectibles = JsonSerializer.Deserialize<List<CollectibleSeed>>(File.ReadAllText(Path.Combine(dataDir, "collectibles.json")), Json);
        foreach (var c in seed.Competitions)
        {
            if (seed.Tournaments.All(t => t.Id != c.TournamentId) || c.Games.Count == 0 || c.Games.Any(g => !ValidTask(g.Task.T, g.Task.S)))
                throw new InvalidDataException("competitions.json: competition " + c.Id + " is not valid");
        }
        string listDir = Path.Combine(dataDir, "game_lists");
        if (Directory.Exists(listDir))
        {
            foreach (string file in Directory.GetFiles(listDir, "*.json"))
            {
                JsonNode list = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
                if (!ValidGameList(list))
                    throw new InvalidDataException("game list " + file + " is not a classic game list of 1-30 games");
                seed.GameLists[Path.GetFileNameWithoutExtension(file)] = list.ToJsonString();
            }
        }
        return seed;
    }

    // Rows are [x, y, v] on a board of 10 columns.
    private static bool ValidTask(int[][] t, int[][] s)
    {
        bool Row(int[] r) => r != null && r.Length == 3 && r[0] >= 0 && r[0] < 10 && r[1] >= 0;
        return t != null && t.Length > 0 && t.All(Row) && s != null && s.Length > 0 && s.All(Row);
    }

    private static bool ValidGameList(JsonNode root)
    {
        if (root is not JsonObject o || (string)o["schema"] != "arcoring.gamelist" || o["games"] is not JsonArray games)
            return false;
        return games.Count >= 1 && games.Count <= 30
            && games.All(g => g?["t"] is JsonArray t && t.Count > 0 && g["s"] is JsonArray);
    }

    public TournamentSeed TournamentOf(CompetitionSeed c) => Tournaments.First(t => t.Id == c.TournamentId);

    /// <summary>The competition's current period: fixed in the seed, else today / this ISO week / this month (UTC).</summary>
    public (DateTime Start, DateTime End, string Key) PeriodOf(CompetitionSeed c, DateTime nowUtc)
    {
        if (c.StartsAt.HasValue && c.EndsAt.HasValue)
            return (c.StartsAt.Value.ToUniversalTime(), c.EndsAt.Value.ToUniversalTime(), c.PeriodKey ?? "");
        DateTime today = nowUtc.Date;
        switch (TournamentOf(c).PeriodKind)
        {
            case "day":
                return (today, today.AddDays(1), today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            case "month":
                var first = new DateTime(today.Year, today.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                return (first, first.AddMonths(1), first.ToString("yyyy-MM", CultureInfo.InvariantCulture));
            default:
                DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                string key = ISOWeek.GetYear(today) + "-W" + ISOWeek.GetWeekOfYear(today).ToString("00", CultureInfo.InvariantCulture);
                return (monday, monday.AddDays(7), key);
        }
    }
}
