/*
 * Merges two games or game lists into a new game list. ExpandToGames adds copies of every non-null
 * game of a non-empty list, and uses the single game only when that list is null or empty.
 * TryUnite expands the target before the source, so target games come first: a target list of 3
 * plus a source game gives 4 entries, with the source last. An empty result or more than
 * GameList.MaxGames entries gives a localized error and null.
 */
using System.Collections.Generic;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Zwei Spiele oder GameLists → neue GameList.
    /// </summary>
    public static class GameListUnite
    {
        /// <summary>
        /// A null destination makes this do nothing.
        /// </summary>
        public static void ExpandToGames(Game game, GameList list, List<Game> dest)
        {
            if (dest == null)
            {
                return;
            }

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Game g = list.GetGameAt(i);
                    if (g != null)
                    {
                        dest.Add(new Game(g));
                    }
                }

                return;
            }

            if (game != null)
            {
                dest.Add(new Game(game));
            }
        }

        public static GameList TryUnite(
            Game sourceGame,
            GameList sourceList,
            Game targetGame,
            GameList targetList,
            string msg,
            out string error)
        {
            error = null;
            List<Game> merged = new List<Game>();
            ExpandToGames(targetGame, targetList, merged);
            ExpandToGames(sourceGame, sourceList, merged);

            if (merged.Count == 0)
            {
                error = HexLocalization.Get("gamelist.unite_failed");
                return null;
            }

            if (merged.Count > GameList.MaxGames)
            {
                error = HexLocalization.Format("gamelist.unite_too_many",
                    "max", GameList.MaxGames.ToString());
                return null;
            }

            return GameListWorkingBuffer.CreateFromGames(merged, msg);
        }
    }
}
