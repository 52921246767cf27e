/*
 * Holds the list edited in create mode, together with its selected index and source path. Once
 * started, operations keep the selection inside the list. EnsureStarted, Load and RemoveSelected
 * never leave the list empty; they put a blank Game in its place. Appending selects the new entry.
 * BuildForSave copies only entries with a non-empty t array into a new list. Static helpers build
 * a list from games and format 1-based progress text.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Editierbare GameList im Create-Mode: Vor/Zurück, Hinzufügen, Entfernen.
    /// </summary>
    public sealed class GameListWorkingBuffer
    {
        public GameList List { get; private set; } = new GameList();
        /// <summary>
        /// -1 means nothing is selected. That holds for a new buffer and after Clear, until
        /// EnsureStarted, Load, Append or Select sets an index.
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;
        /// <summary>Dateipfad des zuletzt geöffneten Buffer-Inhalts.</summary>
        public string SourcePath { get; set; }

        public int Count => List?.Count ?? 0;
        public bool HasGames => Count > 0;

        public void Clear()
        {
            List = new GameList();
            SelectedIndex = -1;
            SourcePath = null;
        }

        /// <summary>
        /// An empty or null list becomes one blank game selected at 0. An index out of range is
        /// reset to 0.
        /// </summary>
        public void EnsureStarted()
        {
            if (List == null)
            {
                List = new GameList();
            }

            if (List.Count == 0)
            {
                List.Append(new Game());
                SelectedIndex = 0;
                return;
            }

            if (SelectedIndex < 0 || SelectedIndex >= List.Count)
            {
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Stores a clone of the given list and selects the first entry. A null or empty list gets
        /// one blank game.
        /// </summary>
        public void Load(GameList list, string path = null)
        {
            List = list != null ? list.Clone() : new GameList();
            SourcePath = path;
            if (List.Count == 0)
            {
                List.Append(new Game());
                SelectedIndex = 0;
                return;
            }

            SelectedIndex = 0;
        }

        /// <summary>
        /// Null throws an exception. The new entry becomes the selection, e.g. index 3 after
        /// appending to 3 entries.
        /// </summary>
        public void Append(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            if (List == null)
            {
                List = new GameList();
            }

            List.Append(game);
            SelectedIndex = List.Count - 1;
        }

        /// <summary>
        /// „New Game“: aktuelles Board in den Puzzle-Vorrat übernehmen und ein leeres Board anhängen.
        /// </summary>
        public bool TryAddNewGame(Game currentBoard, out string errorKey)
        {
            // The current board replaces the selected slot, then a blank game is appended and
            // selected. This is refused when the board's t is empty or Count has already reached
            // MaxGames. Error keys are localization keys.
            errorKey = null;
            EnsureStarted();
            if (currentBoard == null || currentBoard.t == null || currentBoard.t.Length == 0)
            {
                errorKey = "gamelist.append_needs_target";
                return false;
            }

            if (Count >= GameList.MaxGames)
            {
                errorKey = "gamelist.too_many";
                return false;
            }

            ReplaceSelected(currentBoard);
            Append(new Game());
            return true;
        }

        /// <summary>
        /// Same checks as TryAddNewGame, without EnsureStarted and without replacing the selected
        /// slot.
        /// </summary>
        public bool TryAppend(Game game, out string errorKey)
        {
            errorKey = null;
            if (game == null || game.t == null || game.t.Length == 0)
            {
                errorKey = "gamelist.append_needs_target";
                return false;
            }

            if (Count >= GameList.MaxGames)
            {
                errorKey = "gamelist.too_many";
                return false;
            }

            Append(game);
            return true;
        }

        /// <summary>
        /// When only one entry is left, it is replaced by a blank game instead of being removed.
        /// Removing from the middle leaves the index on the following entry. Removing the last
        /// entry moves it back by one: with 3 entries, removing index 2 selects index 1.
        /// </summary>
        public bool RemoveSelected()
        {
            EnsureStarted();
            if (List == null || SelectedIndex < 0 || SelectedIndex >= List.Count)
            {
                return false;
            }

            if (List.Count <= 1)
            {
                List.ReplaceAt(0, new Game());
                SelectedIndex = 0;
                return true;
            }

            int removed = SelectedIndex;
            List.RemoveAt(removed);
            if (removed >= List.Count)
            {
                SelectedIndex = List.Count - 1;
            }

            return true;
        }

        /// <summary>
        /// An invalid index returns false and leaves the selection unchanged.
        /// </summary>
        public bool Select(int index)
        {
            if (List == null || index < 0 || index >= List.Count)
            {
                return false;
            }

            SelectedIndex = index;
            return true;
        }

        public Game GetSelected()
        {
            if (List == null || SelectedIndex < 0)
            {
                return null;
            }

            return List.GetGameAt(SelectedIndex);
        }

        public void ReplaceSelected(Game game)
        {
            if (game == null || List == null || SelectedIndex < 0)
            {
                return;
            }

            List.ReplaceAt(SelectedIndex, game);
        }

        /// <summary>
        /// The selection follows the moved game. With index 2 and delta -1, for example, the entry
        /// goes to 1 and is selected there.
        /// </summary>
        public bool MoveSelected(int delta)
        {
            if (List == null || SelectedIndex < 0)
            {
                return false;
            }

            int target = SelectedIndex + delta;
            if (target < 0 || target >= List.Count)
            {
                return false;
            }

            if (!List.Move(SelectedIndex, target))
            {
                return false;
            }

            SelectedIndex = target;
            return true;
        }

        /// <summary>Puzzle-Vorrat als GameList zum Speichern; Boards ohne Inhalt entfallen.</summary>
        public GameList BuildForSave(Game currentBoard = null, string msg = null)
        {
            // A given board replaces the selected slot before filtering. The returned list holds
            // only entries with a non-empty t and is null when none remain. The message argument
            // wins over the buffer list's message, and both are clamped.
            EnsureStarted();
            if (currentBoard != null && SelectedIndex >= 0)
            {
                ReplaceSelected(currentBoard);
            }

            GameList list = new GameList();
            if (List != null)
            {
                for (int i = 0; i < List.Count; i++)
                {
                    Game g = List.GetGameAt(i);
                    if (g != null && g.t != null && g.t.Length > 0)
                    {
                        list.Append(g);
                    }
                }
            }

            if (list.Count == 0)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(msg))
            {
                list.msg = GameMessage.Clamp(msg);
            }
            else if (List != null && !string.IsNullOrEmpty(List.msg))
            {
                list.msg = GameMessage.Clamp(List.msg);
            }

            return list;
        }

        public GameList BuildForSave(string msg)
        {
            return BuildForSave(null, msg);
        }

        /// <summary>
        /// Null entries are skipped, and the result is null when no game remains.
        /// </summary>
        public static GameList CreateFromGames(IList<Game> games, string msg = null)
        {
            if (games == null || games.Count == 0)
            {
                return null;
            }

            GameList list = new GameList();
            if (!string.IsNullOrEmpty(msg))
            {
                list.msg = GameMessage.Clamp(msg);
            }

            for (int i = 0; i < games.Count; i++)
            {
                if (games[i] != null)
                {
                    list.Append(games[i]);
                }
            }

            return list.Count > 0 ? list : null;
        }

        /// <summary>Index ist 0-basiert, Anzeige 1-basiert (1/4, 2/4 …).</summary>
        public static string FormatProgress(int currentIndex, int total)
        {
            if (total <= 0)
            {
                return "";
            }

            // A negative index shows as 1 and total 0 gives "". For example, (0, 4) and (-1, 4)
            // both give "1/4".
            int n = currentIndex < 0 ? 1 : currentIndex + 1;
            return n.ToString() + "/" + total.ToString();
        }

        /// <param name="zeroBasedIndex">Index im Vorrat (0-basiert).</param>
        public static string FormatProgressOption(int zeroBasedIndex, int total)
        {
            return FormatProgress(zeroBasedIndex, total);
        }

        /// <summary>
        /// Returns a localization key, not display text.
        /// </summary>
        public static string AddGameOptionLabel => "gamelist.add_game";
    }
}
