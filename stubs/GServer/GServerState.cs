// Plain stand-in for the game's g-server, not the real server: its whole state, in memory.
// Accounts (passwords kept as given, expiring access tokens, refresh tokens valid until logout or account
// deletion, e-mail verification tokens printed on the console instead of mailed), anonymous installations,
// per-player competition progress and collectibles, the archive of solved games, short links and stored prefs.
// Every operation runs under Gate; the HTTP side (GServerApp) holds it while calling in.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GServer;

/// <summary>An error answered FastAPI-style: status code and <c>{"detail": ...}</c>.</summary>
public sealed class ApiError : Exception
{
    public readonly int Status;
    public readonly object Detail;

    public ApiError(int status, object detail) : base(detail as string ?? "validation error")
    {
        Status = status;
        Detail = detail;
    }

    /// <summary>422 with FastAPI's validation shape: <c>[{"type","loc","msg"}]</c>.</summary>
    public static ApiError Validation(params (string Type, string[] Loc, string Msg)[] errors)
        => new(422, errors.Select(e => new { type = e.Type, loc = e.Loc, msg = e.Msg }).ToArray());
}

public sealed class User
{
    public int Id;
    public string Username;
    public string Email;
    public string PendingEmail;
    public bool EmailVerified;
    public string Password;
    public string TermsVersion;
    public string TermsAcceptedAt;
    public bool NewsletterOptIn;
    public string GameSettings = "";
    public string UserGames = "";
    public long TotalScore;
    public bool LocalImportDone;
}

public sealed class Installation
{
    public string InstallationId;
    public string ShortName;
    public int Suffix;
    public long TotalScore;
    public DateTime LastActivityAt;
    public string LongName => ShortName + "#" + Suffix;
}

public sealed class AccessToken
{
    public int UserId;
    public string RefreshToken;
    public DateTime ExpiresAt;
}

/// <summary>A "mail" the server would send; it is printed on the console instead.</summary>
public sealed class Mail
{
    public string To;
    public string Token;
    public string Text;
}

public sealed class PendingVerification
{
    public int UserId;
    public string Email;
    public bool EmailChange;
}

public sealed class CompetitionProgress
{
    public DateTime StartedAt;
    public int NextSeq = 1;
    public bool Completed;
    public bool Cancelled;
}

/// <summary>What a player (a user or an anonymous installation) owns: progress, collectibles, left tournaments.</summary>
public sealed class PlayerData
{
    public Dictionary<string, CompetitionProgress> Progress = new(); // "competitionId|periodKey"
    public Dictionary<string, int> Collectibles = new();              // code → quantity
    public HashSet<int> LeftTournaments = new();
}

public sealed class ArchiveEntry
{
    public string GameId;
    public string Task;
    public int GameValue;
    public int PlayCount;
    public long SolutionValueSum;
    public double AvgSolutionValue => PlayCount == 0 ? 0 : (double)SolutionValueSum / PlayCount;
}

public sealed class GServerState
{
    public readonly object Gate = new();
    public readonly SeedData Seed;
    public TimeSpan AccessTokenLifetime = TimeSpan.FromMinutes(15);
    /// <summary>While true every connection is dropped, as if the server were unreachable; the state stays.</summary>
    public volatile bool Offline;

    public readonly Dictionary<int, User> Users = new();
    public readonly Dictionary<string, AccessToken> AccessTokens = new();
    public readonly Dictionary<string, int> RefreshTokens = new();  // refresh token → user id
    public readonly Dictionary<string, PendingVerification> Verifications = new();
    public readonly List<Mail> Mails = new();
    public readonly Dictionary<string, Installation> Installations = new();
    public readonly Dictionary<string, PlayerData> Players = new(); // "user:<id>" or "inst:<installation_id>"
    public readonly Dictionary<string, ArchiveEntry> Archive = new();
    public readonly Dictionary<string, string> ShortLinks = new();  // short id → target
    private int nextUserId = 1;

    public GServerState(SeedData seed)
    {
        Seed = seed;
    }

    // ---------- for tests: what the console shows ----------

    /// <summary>The last verification token "mailed" to this address, or null.</summary>
    public string LastVerificationToken(string email)
    {
        lock (Gate)
            return Mails.LastOrDefault(m => Same(m.To, email))?.Token;
    }

    /// <summary>Lets every access token of the user (username or e-mail) expire now; refresh tokens stay.</summary>
    public int ExpireAccessTokens(string login)
    {
        lock (Gate)
        {
            User u = FindByLogin(login);
            var mine = AccessTokens.Values.Where(t => u != null && t.UserId == u.Id).ToList();
            foreach (var t in mine)
                t.ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
            return mine.Count;
        }
    }

    // ---------- accounts ----------

    public object Register(string username, string email, string password)
    {
        var errors = new List<(string, string[], string)>();
        if (username.Length < 3)
            errors.Add(("string_too_short", new[] { "body", "username" }, "String should have at least 3 characters"));
        if (!LooksLikeEmail(email))
            errors.Add(("value_error", new[] { "body", "email" }, "value is not a valid email address: An email address must have an @-sign."));
        if (password.Length < 8)
            errors.Add(("string_too_short", new[] { "body", "password" }, "String should have at least 8 characters"));
        if (errors.Count > 0)
            throw ApiError.Validation(errors.ToArray());
        if (Users.Values.Any(u => Same(u.Username, username)))
            throw new ApiError(400, "Username already taken");
        if (Users.Values.Any(u => Same(u.Email, email) || Same(u.PendingEmail, email)))
            throw new ApiError(400, "Email already registered");

        var user = new User { Id = nextUserId++, Username = username, Email = email, Password = password };
        Users[user.Id] = user;
        SendVerification(user, email, false);
        return new { message = "Registered. Check your e-mail for the verification token." };
    }

    public object Login(string login, string password)
    {
        User u = FindByLogin(login);
        if (u == null || u.Password != password)
            throw new ApiError(401, "Invalid login or password");
        if (!u.EmailVerified)
            throw new ApiError(403, "EMAIL_NOT_VERIFIED");
        return Issue(u.Id, Token());
    }

    /// <summary>A new access token; the refresh token stays valid until logout or account deletion.</summary>
    public object Refresh(string refreshToken)
    {
        if (!RefreshTokens.TryGetValue(refreshToken, out int userId))
            throw new ApiError(401, "Invalid refresh token");
        return Issue(userId, refreshToken);
    }

    public object Logout(string refreshToken)
    {
        RefreshTokens.Remove(refreshToken);
        foreach (var key in AccessTokens.Where(t => t.Value.RefreshToken == refreshToken).Select(t => t.Key).ToList())
            AccessTokens.Remove(key);
        return new { message = "Logged out" };
    }

    public object VerifyEmail(string token)
    {
        if (!Verifications.Remove(token, out PendingVerification v) || !Users.TryGetValue(v.UserId, out User u))
            throw new ApiError(400, "Invalid or expired verification token");
        if (v.EmailChange)
        {
            if (!Same(u.PendingEmail, v.Email))
                throw new ApiError(400, "Invalid or expired verification token");
            u.Email = u.PendingEmail;
            u.PendingEmail = null;
        }
        u.EmailVerified = true;
        return new { message = "Email verified" };
    }

    public object ResendVerification(string email)
    {
        User pending = Users.Values.FirstOrDefault(u => Same(u.PendingEmail, email));
        if (pending != null)
        {
            SendVerification(pending, pending.PendingEmail, true);
            return new { message = "Verification e-mail sent" };
        }
        User user = Users.Values.FirstOrDefault(u => Same(u.Email, email));
        if (user == null)
            throw new ApiError(404, "Email not found");
        if (user.EmailVerified)
            throw new ApiError(400, "Email already verified");
        SendVerification(user, user.Email, false);
        return new { message = "Verification e-mail sent" };
    }

    /// <summary>The user behind a Bearer access token; 401 when unknown or expired.</summary>
    public User UserByAccessToken(string token)
    {
        if (string.IsNullOrEmpty(token) || !AccessTokens.TryGetValue(token, out AccessToken t) || !Users.TryGetValue(t.UserId, out User u))
            throw new ApiError(401, "Could not validate credentials");
        if (t.ExpiresAt <= DateTime.UtcNow)
        {
            AccessTokens.Remove(token);
            throw new ApiError(401, "Token expired");
        }
        return u;
    }

    public object Profile(User u) => new
    {
        id = u.Id,
        username = u.Username,
        email = u.Email,
        pending_email = u.PendingEmail,
        email_verified = u.EmailVerified,
        auth_provider = "local",
        terms_version = u.TermsVersion,
        terms_accepted_at = u.TermsAcceptedAt,
        newsletter_opt_in = u.NewsletterOptIn,
    };

    /// <summary>The client sends both fields. A new e-mail waits as pending_email until its token is verified.</summary>
    public object UpdateProfile(User u, string username, string email)
    {
        if (!LooksLikeEmail(email))
            throw ApiError.Validation(("value_error", new[] { "body", "email" }, "value is not a valid email address: An email address must have an @-sign."));
        if (Users.Values.Any(o => o.Id != u.Id && Same(o.Username, username)))
            throw new ApiError(400, "Username already taken");
        bool emailChange = !Same(email, u.Email);
        if (emailChange && Users.Values.Any(o => o.Id != u.Id && (Same(o.Email, email) || Same(o.PendingEmail, email))))
            throw new ApiError(400, "Email already registered");

        u.Username = username;
        if (!emailChange)
            u.PendingEmail = null; // back to the current address: the pending change is dropped
        else if (!Same(email, u.PendingEmail))
        {
            u.PendingEmail = email;
            SendVerification(u, email, true);
        }
        return Profile(u);
    }

    public object DeleteUser(User u)
    {
        Users.Remove(u.Id);
        foreach (var key in AccessTokens.Where(t => t.Value.UserId == u.Id).Select(t => t.Key).ToList())
            AccessTokens.Remove(key);
        foreach (var key in RefreshTokens.Where(t => t.Value == u.Id).Select(t => t.Key).ToList())
            RefreshTokens.Remove(key);
        foreach (var key in Verifications.Where(t => t.Value.UserId == u.Id).Select(t => t.Key).ToList())
            Verifications.Remove(key);
        Players.Remove("user:" + u.Id);
        return new { message = "Account deleted" };
    }

    public object AcceptTerms(User u, string termsVersion, bool newsletterOptIn)
    {
        u.TermsVersion = termsVersion;
        u.TermsAcceptedAt = Iso(DateTime.UtcNow);
        u.NewsletterOptIn = newsletterOptIn;
        return Profile(u);
    }

    // ---------- prefs ----------

    public object Prefs(User u) => new
    {
        game_settings = u.GameSettings,
        user_games = u.UserGames,
        total_score = u.TotalScore,
        local_import_done = u.LocalImportDone,
    };

    public object PutPrefs(User u, string gameSettings, string userGames, long totalScore)
    {
        u.GameSettings = gameSettings ?? "";
        u.UserGames = userGames ?? "";
        u.TotalScore = Math.Max(0, totalScore);
        return Prefs(u);
    }

    /// <summary>Takes the device's local prefs once per account; later calls leave the stored prefs as they are.</summary>
    public object ImportLocalPrefs(User u, string gameSettings, string userGames, long totalScore)
    {
        if (!u.LocalImportDone)
        {
            PutPrefs(u, gameSettings, userGames, totalScore);
            u.LocalImportDone = true;
        }
        return Prefs(u);
    }

    // ---------- anonymous installations ----------

    public object AnonymousResponse(Installation i) => new
    {
        installation_id = i.InstallationId,
        short_name = i.ShortName,
        long_name = i.LongName,
        total_score = i.TotalScore,
        last_activity_at = Iso(i.LastActivityAt),
    };

    /// <summary>Registers an installation or renames it (the client checks the name; it sends it untrimmed).
    /// The long name is "short#NNNN" with a 4-digit suffix drawn once per installation.</summary>
    public object RegisterAnonymous(string installationId, string shortName)
    {
        if (!Installations.TryGetValue(installationId, out Installation inst))
        {
            inst = new Installation { InstallationId = installationId, Suffix = RandomNumberGenerator.GetInt32(1000, 10000) };
            Installations[installationId] = inst;
        }
        inst.ShortName = shortName.Trim();
        inst.LastActivityAt = DateTime.UtcNow;
        return AnonymousResponse(inst);
    }

    public Installation InstallationById(string installationId)
    {
        if (string.IsNullOrEmpty(installationId) || !Installations.TryGetValue(installationId, out Installation inst))
            throw new ApiError(404, "Anonymous user not found");
        return inst;
    }

    public object PutAnonymousScore(string installationId, long totalScore)
    {
        Installation inst = InstallationById(installationId);
        inst.TotalScore = Math.Max(0, totalScore);
        inst.LastActivityAt = DateTime.UtcNow;
        return AnonymousResponse(inst);
    }

    /// <summary>Moves an installation into the account: score added, collectibles added, competition progress
    /// kept where the account has none; the installation is gone afterwards.</summary>
    public object MergeAnonymous(User u, string installationId)
    {
        Installation inst = InstallationById(installationId);
        u.TotalScore += inst.TotalScore;
        PlayerData from = PlayerOf("inst:" + inst.InstallationId);
        PlayerData to = PlayerOf("user:" + u.Id);
        foreach (var kv in from.Collectibles)
            to.Collectibles[kv.Key] = to.Collectibles.GetValueOrDefault(kv.Key) + kv.Value;
        foreach (var kv in from.Progress)
            to.Progress.TryAdd(kv.Key, kv.Value);
        to.LeftTournaments.UnionWith(from.LeftTournaments);
        Players.Remove("inst:" + inst.InstallationId);
        Installations.Remove(inst.InstallationId);
        return Prefs(u);
    }

    // ---------- competitions ----------

    public PlayerData PlayerOf(string playerKey)
    {
        if (!Players.TryGetValue(playerKey, out PlayerData p))
            Players[playerKey] = p = new PlayerData();
        return p;
    }

    public object ActiveCompetitions(string playerKey)
    {
        DateTime now = DateTime.UtcNow;
        PlayerData player = PlayerOf(playerKey);
        var items = new List<object>();
        foreach (CompetitionSeed c in Seed.Competitions)
        {
            var period = Seed.PeriodOf(c, now);
            TournamentSeed t = Seed.TournamentOf(c);
            player.Progress.TryGetValue(c.Id + "|" + period.Key, out CompetitionProgress p);
            if (player.LeftTournaments.Contains(t.Id) || (p != null && (p.Completed || p.Cancelled)))
                continue;
            items.Add(new
            {
                id = c.Id,
                tournament_id = t.Id,
                tournament_code = t.Code,
                tournament_name = t.Name,
                period_kind = t.PeriodKind,
                period_key = period.Key,
                complexity_level = c.ComplexityLevel,
                prize_collectible_code = c.PrizeCollectibleCode,
                prize_collectible_name = Seed.Collectibles.FirstOrDefault(x => x.Code == c.PrizeCollectibleCode)?.Name,
                next_seq = p?.NextSeq ?? 1,
                games_total = c.Games.Count,
                starts_at = Iso(period.Start),
                ends_at = Iso(period.End),
                started_at = p == null ? null : Iso(p.StartedAt),
            });
        }
        return new { items };
    }

    public object StartCompetition(string playerKey, int competitionId)
    {
        var (c, key, progress) = Playable(playerKey, competitionId);
        if (progress == null)
            PlayerOf(playerKey).Progress[key] = progress = new CompetitionProgress { StartedAt = DateTime.UtcNow };
        TournamentSeed t = Seed.TournamentOf(c);
        return new
        {
            competition_id = c.Id,
            tournament_id = t.Id,
            tournament_name = t.Name,
            period_key = Seed.PeriodOf(c, DateTime.UtcNow).Key,
            games_total = c.Games.Count,
            next_seq = progress.NextSeq,
            game = GameBlock(c, progress.NextSeq),
        };
    }

    /// <summary>Takes the answer to task <paramref name="seq"/> (the next one), advances; after the last task the
    /// competition is completed and its prize is added to the player's collectibles.</summary>
    public object SolveCompetitionGame(string playerKey, int competitionId, int seq)
    {
        var (c, _, progress) = Playable(playerKey, competitionId);
        if (progress == null)
            throw new ApiError(409, "Competition not started");
        if (seq != progress.NextSeq)
            throw new ApiError(409, "Expected solution for game " + progress.NextSeq);

        progress.NextSeq++;
        string awarded = null;
        int quantity = 0;
        if (progress.NextSeq > c.Games.Count)
        {
            progress.Completed = true;
            awarded = c.PrizeCollectibleCode;
            quantity = c.PrizeQuantity;
            PlayerData player = PlayerOf(playerKey);
            player.Collectibles[awarded] = player.Collectibles.GetValueOrDefault(awarded) + quantity;
        }
        TournamentSeed t = Seed.TournamentOf(c);
        return new
        {
            competition_id = c.Id,
            solved_seq = seq,
            next_seq = progress.NextSeq,
            completed = progress.Completed,
            awarded_collectible_code = awarded,
            awarded_quantity = quantity,
            tournament_name = t.Name,
            period_key = Seed.PeriodOf(c, DateTime.UtcNow).Key,
            games_total = c.Games.Count,
            next_game = progress.Completed ? null : GameBlock(c, progress.NextSeq),
        };
    }

    public object CancelCompetition(string playerKey, int competitionId)
    {
        var (_, key, progress) = Playable(playerKey, competitionId);
        if (progress == null)
            PlayerOf(playerKey).Progress[key] = progress = new CompetitionProgress { StartedAt = DateTime.UtcNow };
        progress.Cancelled = true;
        return new { message = "Competition cancelled" };
    }

    public object UnsubscribeTournament(string playerKey, int tournamentId)
    {
        if (Seed.Tournaments.All(t => t.Id != tournamentId))
            throw new ApiError(404, "Tournament not found");
        PlayerOf(playerKey).LeftTournaments.Add(tournamentId);
        return new { message = "Unsubscribed" };
    }

    /// <summary>The competition in its current period with the player's progress (null before start);
    /// 404/409 when it is unknown, left, cancelled or completed.</summary>
    private (CompetitionSeed, string, CompetitionProgress) Playable(string playerKey, int competitionId)
    {
        CompetitionSeed c = Seed.Competitions.FirstOrDefault(x => x.Id == competitionId)
            ?? throw new ApiError(404, "Competition not found");
        PlayerData player = PlayerOf(playerKey);
        if (player.LeftTournaments.Contains(c.TournamentId))
            throw new ApiError(409, "You left this tournament");
        string key = c.Id + "|" + Seed.PeriodOf(c, DateTime.UtcNow).Key;
        player.Progress.TryGetValue(key, out CompetitionProgress p);
        if (p != null && p.Cancelled)
            throw new ApiError(409, "Competition cancelled");
        if (p != null && p.Completed)
            throw new ApiError(409, "Competition already completed");
        return (c, key, p);
    }

    private static object GameBlock(CompetitionSeed c, int seq)
    {
        CompetitionGameSeed g = c.Games[seq - 1];
        return new
        {
            seq,
            game_id = g.GameId ?? "competition-" + c.Id + "-" + seq,
            task = new { t = g.Task.T, s = g.Task.S },
        };
    }

    public object Collectibles(string playerKey)
    {
        PlayerData player = PlayerOf(playerKey);
        var items = Seed.Collectibles.Select(c => new
        {
            id = c.Id,
            code = c.Code,
            name = c.Name,
            rating = c.Rating,
            image_url = c.ImageUrl ?? "/static/collectibles/" + c.Code + ".png",
            quantity = player.Collectibles.GetValueOrDefault(c.Code),
        }).ToList();
        return new { items };
    }

    // ---------- archive, short links ----------

    /// <summary>Counts a solve of a game: play count, average solution value, and the best (lowest) value as the game's value.</summary>
    public object ArchiveSolve(string gameId, JsonNode task, int solutionValue)
    {
        bool updated = !Archive.TryGetValue(gameId, out ArchiveEntry e);
        if (updated)
            Archive[gameId] = e = new ArchiveEntry { GameId = gameId, Task = task.ToJsonString(), GameValue = solutionValue };
        else if (solutionValue < e.GameValue)
        {
            e.GameValue = solutionValue;
            updated = true;
        }
        e.PlayCount++;
        e.SolutionValueSum += solutionValue;
        Console.WriteLine("ARCHIVE " + gameId + " play_count=" + e.PlayCount + " avg_solution_value=" + e.AvgSolutionValue.ToString("0.##"));
        return new
        {
            game_id = gameId,
            game_value = e.GameValue,
            play_count = e.PlayCount,
            avg_solution_value = e.AvgSolutionValue,
            updated,
        };
    }

    public object CreateShortLink(string target)
    {
        string id = Token().Substring(0, 8);
        ShortLinks[id] = target;
        return new { short_id = id };
    }

    public object GetShortLink(string shortId)
    {
        if (!ShortLinks.TryGetValue(shortId, out string target))
            throw new ApiError(404, "Short link not found");
        return new { short_id = shortId, target };
    }

    // ---------- helpers ----------

    private object Issue(int userId, string refresh)
    {
        string access = Token();
        AccessTokens[access] = new AccessToken { UserId = userId, RefreshToken = refresh, ExpiresAt = DateTime.UtcNow + AccessTokenLifetime };
        RefreshTokens[refresh] = userId;
        return new { access_token = access, refresh_token = refresh, token_type = "bearer" };
    }

    private void SendVerification(User u, string email, bool emailChange)
    {
        foreach (var key in Verifications.Where(v => v.Value.UserId == u.Id && v.Value.EmailChange == emailChange).Select(v => v.Key).ToList())
            Verifications.Remove(key);
        string token;
        do
            token = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        while (Verifications.ContainsKey(token));
        Verifications[token] = new PendingVerification { UserId = u.Id, Email = email, EmailChange = emailChange };
        var mail = new Mail
        {
            To = email,
            Token = token,
            Text = "MAIL to " + email + ": verification token " + token + (emailChange ? " (confirms the new e-mail of " + u.Username + ")" : ""),
        };
        Mails.Add(mail);
        Console.WriteLine(mail.Text);
    }

    private User FindByLogin(string login)
        => Users.Values.FirstOrDefault(u => Same(u.Username, login) || Same(u.Email, login));

    private static string Token()
        => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static bool LooksLikeEmail(string email)
    {
        int at = email.IndexOf('@');
        return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 && !email.EndsWith('.') && !email.Contains(' ');
    }

    private static bool Same(string a, string b) => a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public static string Iso(DateTime utc) => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
}
