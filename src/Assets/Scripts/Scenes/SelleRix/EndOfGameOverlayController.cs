/*
 * Builds and drives a full-screen overlay holding one bottom bar with a single New Game button,
 * whose click runs the callback given to Init. Init builds the UI and hides it at once. Show
 * rebuilds if needed, enables the canvas, lays the bar out for the current screen and activates
 * the input scope. Hide deactivates the scope and disables the canvas but leaves the GameObject
 * active. While open, Update re-runs the layout whenever the screen size differs from the last
 * laid-out size. Sizes come from DialogLayoutMetrics, computed from the user's minimal Y/X ratio
 * setting or the standard settings when none are loaded.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// New Game bar on the AR UGUI overlay.
    /// </summary>
    public class EndOfGameOverlayController : MonoBehaviour
    {
        private const string ContentRootName = "VirtualScreenEndOfGameContent";
        /// <summary>
        /// When this differs from builtUiVersion, BuildUiIfNeeded destroys any existing content
        /// tree and rebuilds it.
        /// </summary>
        private const int UiBuildVersion = 3;

        private Canvas overlayCanvas;
        private RectTransform contentRoot;
        private RectTransform bottomBar;
        private Button newGameButton;
        private bool uiBuilt;
        private int builtUiVersion;
        private bool isOpen;
        private int lastScreenWidth;
        private int lastScreenHeight;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;

        /// <summary>
        /// Read through a lambda at click time, so a later Init call still takes effect on an
        /// already built button.
        /// </summary>
        private System.Action onNewGameClicked;

        public void Init(System.Action newGameAction)
        {
            onNewGameClicked = newGameAction;
            BuildUiIfNeeded();
            // Hiding right after building means the overlay stays disabled until Show is called.
            Hide();
        }

        public bool IsVisible => isOpen;

        public void Show()
        {
            BuildUiIfNeeded();
            isOpen = true;
            if (overlayCanvas != null)
            {
                overlayCanvas.enabled = true;
            }

            // Hide only disables the canvas, so this makes the object active again if it was
            // inactive, which Update also needs in order to run.
            gameObject.SetActive(true);
            // Recomputing on each Show picks up screen changes made while hidden and stores the
            // size that Update compares against.
            ApplyVirtualScreenLayout();
            RefreshLocalizedLabels();
            if (inputScope != null)
            {
                inputScope.Activate();
            }
        }

        public void RefreshLocalizedLabels()
        {
            if (newGameButton != null)
            {
                SelleRixUgUiDialogScaffold.SetButtonLabel(newGameButton, HexLocalization.Get("overlay.new_game"));
            }
        }

        public void Hide()
        {
            isOpen = false;
            if (inputScope != null)
            {
                inputScope.Deactivate();
            }

            if (overlayCanvas != null)
            {
                overlayCanvas.enabled = false;
            }
        }

        /// <summary>Hides the overlay nested under the given dispatcher root when it is visible.</summary>
        public static void HideHostedUnder(Transform dispatcherRoot)
        {
            if (dispatcherRoot == null)
            {
                return;
            }

            // Only a direct child with exactly this name is found.
            Transform child = dispatcherRoot.Find("EndOfGameOverlay");
            if (child == null)
            {
                return;
            }

            var controller = child.GetComponent<EndOfGameOverlayController>();
            if (controller != null && controller.IsVisible)
            {
                controller.Hide();
            }
        }

        private void BuildUiIfNeeded()
        {
            if (uiBuilt && builtUiVersion == UiBuildVersion)
            {
                return;
            }

            // On a rebuild the old tree is destroyed immediately and the scope reference is
            // dropped, because that scope was created on the destroyed content root.
            if (contentRoot != null)
            {
                DestroyImmediate(contentRoot.gameObject);
                contentRoot = null;
                inputScope = null;
            }

            SelleRixUgUiDialogScaffold.EnsureOverlayCanvas(this, sortingOrder: 50);
            // Fetched after EnsureOverlayCanvas; Show and Hide still null-check it.
            overlayCanvas = GetComponent<Canvas>();

            GameObject contentGo = new GameObject(ContentRootName, typeof(RectTransform));
            contentRoot = contentGo.GetComponent<RectTransform>();
            contentRoot.SetParent(transform, false);
            contentRoot.anchorMin = Vector2.zero;
            contentRoot.anchorMax = Vector2.one;
            contentRoot.offsetMin = Vector2.zero;
            contentRoot.offsetMax = Vector2.zero;

            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(contentRoot);
            // An empty cancel action means cancel input leaves the overlay open.
            inputScope.SetCancelAction(() => { });

            dialogMetrics = DialogLayoutMetrics.Compute(GetMinimalYXRatioPercent());

            GameObject barGo = new GameObject("BottomBar", typeof(RectTransform));
            bottomBar = barGo.GetComponent<RectTransform>();
            bottomBar.SetParent(contentRoot, false);
            EndOfGameOverlayLayout.ApplyBarRect(bottomBar, dialogMetrics);

            Image barImage = barGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(barImage, SelleRixUiTheme.PanelBackgroundSemiTransparent);

            newGameButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                bottomBar,
                "NewGame",
                HexLocalization.Get("overlay.new_game"),
                () => onNewGameClicked?.Invoke(),
                dialogMetrics,
                inputScope);
            EndOfGameOverlayLayout.ApplyButtonRect(
                newGameButton.GetComponent<RectTransform>(), dialogMetrics);

            inputScope.SetFirstFocus(newGameButton);

            RefreshLocalizedLabels();

            uiBuilt = true;
            builtUiVersion = UiBuildVersion;
        }

        /// <summary>
        /// Uses GameSettings.Standard() when there is no UserConf instance or it has no game
        /// settings.
        /// </summary>
        private float GetMinimalYXRatioPercent()
        {
            if (UserConf.Instance?.MyGameSettings != null)
            {
                return UserConf.Instance.MyGameSettings.MinimalYXRatioPercent;
            }

            return GameSettings.Standard().MinimalYXRatioPercent;
        }

        private void ApplyVirtualScreenLayout()
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            float minimalYXRatioPercent = GetMinimalYXRatioPercent();
            dialogMetrics = DialogLayoutMetrics.Compute(minimalYXRatioPercent);

            if (contentRoot != null)
            {
                // The content root is bounded horizontally across the full 0 to 1 range, adjusted
                // by the ratio setting.
                VirtualScreenUiLayout.ApplyHorizontalBounds(contentRoot, 0f, 1f, minimalYXRatioPercent);
            }

            if (bottomBar != null)
            {
                EndOfGameOverlayLayout.ApplyBarRect(bottomBar, dialogMetrics);
            }

            if (newGameButton != null)
            {
                EndOfGameOverlayLayout.ApplyButtonRect(
                    newGameButton.GetComponent<RectTransform>(), dialogMetrics);
                MobileUiFontScale.ApplyMenuActionButton(newGameButton, dialogMetrics);
            }
        }

        private void Update()
        {
            if (!isOpen)
            {
                return;
            }

            // Example: rotating from 1080x1920 to 1920x1080 changes the width, so the layout runs
            // once and stores the new size, and later frames skip it.
            if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                ApplyVirtualScreenLayout();
            }
        }
    }
}
