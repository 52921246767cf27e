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
        string listDir = Path.Combine(dataDir, "game_lists");
        if (Directory.Exists(listDir))
        {
            foreach (string file in Directory.GetFiles(listDir, "*.json"))
            {
                JsonNode list = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
                seed.GameLists[Path.GetFileNameWithoutExtension(file)] = list.ToJsonString();
            }
        }
        return seed;
    }

    public TournamentSeed TournamentOf(CompetitionSeed c) => Tournaments.First(t => t.Id == c.TournamentId);

    /// <summary>The competition's current period: today / this ISO week / this month (UTC) of its tournament.</summary>
    public (DateTime Start, DateTime End, string Key) PeriodOf(CompetitionSeed c, DateTime nowUtc)
    {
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
