using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// How a "Manage games" tree row shows a stored entry: folder, single game or game list
    /// (the stored text is classic JSON or a <c>?g=</c> share URL).
    /// </summary>
    public static class UserGamesEntryDisplay
    {
        /// <summary>Game-list rows are drawn slightly larger than folders and single games.</summary>
        private const float GameListFontScale = 1.1f;

        public static UserGamesEntryKind Classify(bool isFolder, string payload)
        {
            if (isFolder)
                return UserGamesEntryKind.Folder;
            return ReadListGames(payload) != null ? UserGamesEntryKind.GameList : UserGamesEntryKind.Game;
        }

        /// <summary>Number of games in a stored list, or 0 when the text is not a list.</summary>
        public static int TryCountGamesInList(string payload)
        {
            List<object> games = ReadListGames(payload);
            return games != null ? games.Count : 0;
        }

        public static float FontSizeForKind(float baseSize, UserGamesEntryKind kind)
        {
            return kind == UserGamesEntryKind.GameList ? baseSize * GameListFontScale : baseSize;
        }

        /// <summary>Row text: the entry name; a game list adds its game count, e.g. "Weekend (12)".</summary>
        public static string FormatRowLabel(string name, UserGamesEntryKind kind, int gameCount)
        {
            if (kind == UserGamesEntryKind.GameList && gameCount > 0)
                return name + " (" + gameCount + ")";
            return name;
        }

        public static bool IsFolderBold(UserGamesEntryKind kind)
        {
            return kind == UserGamesEntryKind.Folder;
        }

        /// <summary>
        /// The games array of a stored list, else null. A list is a bare JSON array or an object with a
        /// "games" array and no single "game" (the list shapes GameList reads).
        /// </summary>
        private static List<object> ReadListGames(string payload)
        {
            if (!GameShareCodec.TryDecodeToJson(payload, out string json, out _))
                return null;
            string trimmed = json.TrimStart();
            if (trimmed.StartsWith("[", StringComparison.Ordinal))
                return MyJsonUtil.Json2Lst(trimmed);
            Dictionary<string, object> dict = MyJsonUtil.FromJson(trimmed);
            if (dict == null || dict.ContainsKey("game"))
                return null;
            return dict.TryGetValue("games", out object games) ? games as List<object> : null;
        }
    }
}
