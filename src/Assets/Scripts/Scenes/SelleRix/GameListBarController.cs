/*
 * Builds and drives an on-screen bar in create mode for editing the dispatcher's working game
 * list: a status label plus append, previous, next, remove and play buttons. EnsureOn reuses a
 * controller already under the upper menu object, or creates one under a Canvas found there,
 * builds its children in code and refreshes it. While the dispatcher is in Hexcreator mode, Update
 * refreshes the label text and button states every frame. The button handlers change
 * disp.GameListWorking and then reload the selected entry into the field by requesting a NewGame
 * state in Hexcreator mode. Play instead builds a saveable list and passes it, with the buffer's
 * source path, to the menu controller.
 */
using Assets.Scripts.Conf;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// GameList-Leiste im Create-Mode: Hinzufügen, Vor/Zurück, Entfernen, Spielen.
    /// </summary>
    public class GameListBarController : MonoBehaviour
    {
        /// <summary>
        /// Gives access to the working buffer, game logic and mode. Only EnsureOn sets it, and
        /// Update and Refresh do nothing while it is null.
        /// </summary>
        private DispatcherScript disp;
        private RectTransform barRect;
        private Image barBackground;
        private TextMeshProUGUI statusLabel;
        private Button appendButton;
        private Button prevButton;
        private Button nextButton;
        private Button removeButton;
        private Button playButton;
        /// <summary>
        /// Makes Build run once, so the Image, the layout group and the child objects are added
        /// only one time.
        /// </summary>
        private bool built;

        /// <summary>
        /// Returns null when the dispatcher, its upper menu object or a Canvas below that object is
        /// missing. A controller that already exists is bound to the given dispatcher and refreshed
        /// instead of being created again.
        /// </summary>
        public static GameListBarController EnsureOn(DispatcherScript dispatcher)
        {
            // Checks the dispatcher for null before reading its member; Unity's == also treats a
            // destroyed object as null here.
            if ((dispatcher != null ? dispatcher.UpperMenuControllerGO : null) == null)
            {
                return null;
            }

            // includeInactive is true because Update may have deactivated the bar; otherwise a
            // hidden bar would not be found and a second one would be created.
            GameListBarController existing =
                dispatcher.UpperMenuControllerGO.GetComponentInChildren<GameListBarController>(true);
            if (existing != null)
            {
                existing.disp = dispatcher;
                existing.Refresh();
                return existing;
            }

            Canvas canvas =
                dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (canvas == null)
            {
                return null;
            }

            GameObject host = new GameObject("GameListBar", typeof(RectTransform));
            // Layer 5 is Unity's built-in UI layer.
            host.layer = 5;
            RectTransform rect = host.GetComponent<RectTransform>();
            // worldPositionStays false keeps the local values as set, instead of adjusting them to
            // preserve a world position.
            rect.SetParent(canvas.transform, false);

            GameListBarController controller = host.AddComponent<GameListBarController>();
            controller.disp = dispatcher;
            // Build must run before Refresh, because Refresh returns early while statusLabel is
            // still null.
            controller.Build(rect);
            controller.Refresh();
            return controller;
        }

        /// <summary>
        /// The anchors stretch the bar over 96% of the canvas width and 6% of its height near the
        /// bottom edge, and the zero offsets make it fill that box exactly. On a canvas 1000 units
        /// tall, for example, it spans y 20 to 80.
        /// </summary>
        private void Build(RectTransform root)
        {
            if (built)
            {
                return;
            }

            built = true;
            barRect = root;
            barRect.anchorMin = new Vector2(0.02f, 0.02f);
            barRect.anchorMax = new Vector2(0.98f, 0.08f);
            barRect.offsetMin = Vector2.zero;
            barRect.offsetMax = Vector2.zero;

            barBackground = root.gameObject.AddComponent<Image>();
            barBackground.color = new Color(0.92f, 0.95f, 0.88f, 0.95f);

            // Height is forced to fill the bar and width is not, so the label's flexibleWidth of 1
            // takes the leftover space while each button keeps its preferred width of 72.
            HorizontalLayoutGroup layout = root.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.spacing = 6f;
            layout.padding = new RectOffset(8, 8, 4, 4);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = true;

            // Starts empty; Refresh fills in the text.
            statusLabel = CreateLabel(root, "Status", "");
            LayoutElement statusLayout = statusLabel.gameObject.AddComponent<LayoutElement>();
            statusLayout.flexibleWidth = 1f;
            statusLayout.minWidth = 80f;

            appendButton = CreateButton(root, "Append",
                HexLocalization.Get("gamelist.append"), OnAppend);
            // The arrow captions are literal characters rather than localized strings.
            prevButton = CreateButton(root, "Prev", "◀", OnPrev);
            nextButton = CreateButton(root, "Next", "▶", OnNext);
            removeButton = CreateButton(root, "Remove",
                HexLocalization.Get("gamelist.remove"), OnRemove);
            playButton = CreateButton(root, "Play",
                HexLocalization.Get("gamelist.play"), OnPlay);
        }

        private static TextMeshProUGUI CreateLabel(Transform parent, string name, string text)
        {
            GameObject obj = new GameObject(name, typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            TextMeshProUGUI label = obj.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = 16f;
            label.color = new Color(0.15f, 0.15f, 0.15f, 1f);
            label.alignment = TextAlignmentOptions.Left;
            return label;
        }

        /// <summary>
        /// The Image is the button's target graphic, so it shows the button's state tints. The
        /// LayoutElement asks for 72 units of width and never less than 56.
        /// </summary>
        private static Button CreateButton(Transform parent, string name, string caption,
            UnityAction onClick)
        {
            GameObject obj = new GameObject(name, typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            Image image = obj.AddComponent<Image>();
            image.color = new Color(0.78f, 0.88f, 0.55f, 1f);
            Button button = obj.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(onClick);

            LayoutElement layout = obj.AddComponent<LayoutElement>();
            layout.minWidth = 56f;
            layout.preferredWidth = 72f;

            // The caption sits on a child whose anchors run from 0 to 1 with zero offsets, so the
            // text area covers the whole button.
            GameObject textHost = new GameObject("Label", typeof(RectTransform));
            textHost.transform.SetParent(obj.transform, false);
            RectTransform textRect = textHost.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;
            TextMeshProUGUI text = textHost.AddComponent<TextMeshProUGUI>();
            text.text = caption;
            text.fontSize = 14f;
            text.alignment = TextAlignmentOptions.Center;
            text.color = new Color(0.1f, 0.1f, 0.1f, 1f);
            return button;
        }

        /// <summary>
        /// Shows the bar only in Hexcreator mode and refreshes it every frame while it is shown.
        /// Activation changes only when the state differs from the wanted one.
        /// </summary>
        private void Update()
        {
            if (disp == null)
            {
                return;
            }

            bool shouldShow = disp.GameMode == GameModeType.Hexcreator;
            if (gameObject.activeSelf != shouldShow)
            {
                gameObject.SetActive(shouldShow);
            }

            if (shouldShow)
            {
                Refresh();
            }
        }

        /// <summary>
        /// A missing buffer counts as empty with index -1. With 3 entries, for example: at index 0
        /// the label shows 1 of 3, Prev is off and Next is on; at index 2 Prev is on and Next is
        /// off. Remove and Play stay on in both cases.
        /// </summary>
        public void Refresh()
        {
            if (statusLabel == null || disp == null)
            {
                return;
            }

            GameListWorkingBuffer buffer = disp.GameListWorking;
            int total = buffer != null ? buffer.Count : 0;
            int current = buffer != null ? buffer.SelectedIndex : -1;
            if (total == 0)
            {
                statusLabel.text = HexLocalization.Get("gamelist.working_empty");
            }
            else
            {
                statusLabel.text = HexLocalization.Format("gamelist.working_status",
                    "sel", (current + 1).ToString(), "total", total.ToString());
            }

            if (prevButton != null)
            {
                // Prev needs an entry before the current one.
                prevButton.interactable = total > 1 && current > 0;
            }

            if (nextButton != null)
            {
                // current >= 0 keeps Next disabled while nothing is selected.
                nextButton.interactable = total > 1 && current >= 0 && current < total - 1;
            }

            if (removeButton != null)
            {
                removeButton.interactable = total > 0 && current >= 0;
            }

            if (playButton != null)
            {
                // Play needs only entries to exist. If no entry has a board, BuildForSave returns
                // null, and OnPlay handles that case.
                playButton.interactable = total > 0;
            }
        }

        /// <summary>
        /// Copies the play field into the current game first, so the appended entry matches what is
        /// on screen. The buffer is created on first use. If TryAppend rejects the game (empty
        /// board or list full), the handler returns and the bar is left unchanged.
        /// </summary>
        private void OnAppend()
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            if (gl == null)
            {
                return;
            }

            gl.SyncGameFromPlayField();
            Game current = gl.CurrentGame;
            if (disp.GameListWorking == null)
            {
                disp.GameListWorking = new GameListWorkingBuffer();
            }

            string error;
            if (!disp.GameListWorking.TryAppend(current, out error))
            {
                return;
            }

            Refresh();
        }

        /// <summary>
        /// At index 0 the selection stays where it is, but the selected entry is still reloaded
        /// into the field.
        /// </summary>
        private void OnPrev()
        {
            if (disp?.GameListWorking == null)
            {
                return;
            }

            int current = disp.GameListWorking.SelectedIndex;
            if (current > 0)
            {
                disp.GameListWorking.Select(current - 1);
            }

            LoadSelectedToField();
            Refresh();
        }

        /// <summary>
        /// With no selection (-1) and entries present, -1 is less than Count - 1, so Next selects
        /// the first entry.
        /// </summary>
        private void OnNext()
        {
            if (disp?.GameListWorking == null)
            {
                return;
            }

            int current = disp.GameListWorking.SelectedIndex;
            if (current < disp.GameListWorking.Count - 1)
            {
                disp.GameListWorking.Select(current + 1);
            }

            LoadSelectedToField();
            Refresh();
        }

        /// <summary>
        /// RemoveSelected leaves a valid selection behind: the next entry, the new last entry, or a
        /// blank game when only one entry was left. That selection is then loaded into the field.
        /// </summary>
        private void OnRemove()
        {
            if (disp?.GameListWorking == null)
            {
                return;
            }

            disp.GameListWorking.RemoveSelected();
            LoadSelectedToField();
            Refresh();
        }

        /// <summary>
        /// null is passed as the board, so the selected entry is not replaced. The buffer list's
        /// own message is passed through. BuildForSave drops entries without a board and returns
        /// null when none remain.
        /// </summary>
        private void OnPlay()
        {
            if (disp?.GameListWorking == null || !disp.GameListWorking.HasGames)
            {
                return;
            }

            GameList list = disp.GameListWorking.BuildForSave(
                null,
                disp.GameListWorking.List?.msg);
            if (list == null)
            {
                return;
            }

            disp.MenuControllerSCR?.StartGameListPlay(list, disp.GameListWorking.SourcePath);
        }

        /// <summary>
        /// The preset is a new Game built from the entry, not the entry itself. The show-solution
        /// flag is cleared before the NewGame state is requested in Hexcreator mode.
        /// </summary>
        private void LoadSelectedToField()
        {
            Game selected = disp?.GameListWorking?.GetSelected();
            if (selected == null || disp == null)
            {
                return;
            }

            disp.PendingPresetGame = new Game(selected);
            disp.PendingEnterShowSolutionMode = false;
            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexcreator);
        }
    }
}
