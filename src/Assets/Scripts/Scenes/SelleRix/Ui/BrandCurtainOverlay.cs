/*
 * Builds and animates a full-screen overlay that covers the scene with a solid background, a logo
 * and an optional start button, then slides away to reveal what is underneath. EnsureBuilt must
 * run first. It creates the overlay's own canvas and a child panel holding every visual, and the
 * show and routine methods move only that panel by changing its vertical offset. The coroutine
 * methods let a caller hold the curtain, wait for a click through WaitUntilRoutine and
 * WasStartButtonClicked, raise it, and bring it back down with FallRoutine. Timing uses unscaled
 * time, so a zero time scale does not stall the animations.
 */
using System.Collections;
using Assets.Scripts.Conf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>White full-screen overlay with the brand logo; rises (translateY) to reveal the scene.</summary>
    public class BrandCurtainOverlay : MonoBehaviour
    {
        /// <summary>
        /// High enough to draw above overlay canvases that have a lower sorting order.
        /// </summary>
        private const int CurtainSortingOrder = 10000;
        /// <summary>
        /// Anchors are fractions of the curtain: the button spans 31% to 69% of its width and 14%
        /// to 28% of its height.
        /// </summary>
        public static readonly Vector2 StartButtonAnchorMin = new Vector2(0.31f, 0.14f);
        public static readonly Vector2 StartButtonAnchorMax = new Vector2(0.69f, 0.28f);

        /// <summary>True on a WebGL player whose audio context is not running yet.</summary>
        public static bool ShouldWaitForWebGlStartGesture(bool isWebGlPlayer, bool audioContextRunning)
        {
            // Takes both facts as arguments, so it reads neither the platform nor the audio state
            // itself.
            return isWebGlPlayer && !audioContextRunning;
        }

        public static bool IsWebGlRuntime()
        {
            return Application.platform == RuntimePlatform.WebGLPlayer;
        }

        private Canvas canvas;
        private RectTransform curtainRt;
        private Button startGameButton;
        private TextMeshProUGUI startGameLabel;
        /// <summary>
        /// Distance in canvas units between covering (offset 0) and fully risen; set to the
        /// reference height of 1920.
        /// </summary>
        private float travelDistance;
        /// <summary>
        /// Makes repeated EnsureBuilt calls return early instead of creating a second panel, and
        /// gates ShowCovering.
        /// </summary>
        private bool built;
        private bool startButtonClicked;

        /// <summary>
        /// Both the root and the moving panel must be active.
        /// </summary>
        public bool IsVisible => curtainRt != null && gameObject.activeSelf && curtainRt.gameObject.activeSelf;
        public bool WasStartButtonClicked => startButtonClicked;
        public Button StartGameButton => startGameButton;

        /// <summary>
        /// Parents the overlay under the given transform, then adds a canvas, scaler and raycaster
        /// only where they are missing, so existing components are reused. The background image is
        /// a raycast target, so the covering curtain blocks clicks to UI beneath it. The overlay
        /// ends hidden, with the button inactive, until ShowCovering or a routine activates it.
        /// </summary>
        public void EnsureBuilt(Transform parent)
        {
            if (built)
            {
                return;
            }

            var rt = GetComponent<RectTransform>();
            if (rt == null)
            {
                rt = gameObject.AddComponent<RectTransform>();
            }

            transform.SetParent(parent, false);
            StretchFullScreen(rt);

            canvas = gameObject.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<Canvas>();
            }

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = CurtainSortingOrder;
            var scaler = gameObject.GetComponent<CanvasScaler>();
            if (scaler == null)
            {
                scaler = gameObject.AddComponent<CanvasScaler>();
            }

            // Scales against a 1080x1920 portrait layout, weighting width and height equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;

            if (gameObject.GetComponent<GraphicRaycaster>() == null)
            {
                gameObject.AddComponent<GraphicRaycaster>();
            }

            // Moving container (keeps CanvasScaler + overlay on the parent canvas).
            var panel = new GameObject("CurtainPanel", typeof(RectTransform));
            curtainRt = panel.GetComponent<RectTransform>();
            curtainRt.SetParent(rt, false);
            StretchFullScreen(curtainRt);

            var bgGo = new GameObject("CurtainBackground", typeof(RectTransform));
            var bgRt = bgGo.GetComponent<RectTransform>();
            bgRt.SetParent(curtainRt, false);
            StretchFullScreen(bgRt);
            var bg = bgGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiTheme.BrandCurtainBackground);
            bg.raycastTarget = true;

            var logoGo = new GameObject("Logo", typeof(RectTransform));
            var logoRt = logoGo.GetComponent<RectTransform>();
            logoRt.SetParent(curtainRt, false);
            logoRt.anchorMin = new Vector2(0.5f, 0.55f);
            logoRt.anchorMax = new Vector2(0.5f, 0.55f);
            logoRt.sizeDelta = new Vector2(420f, 420f);
            var logoImg = logoGo.AddComponent<Image>();
            logoImg.preserveAspect = true;
            logoImg.raycastTarget = false;
            // If the sprite cannot be loaded, the logo image is left without a sprite.
            var logoSprite = Resources.Load<Sprite>("Branding/IxretroGamesLogo");
            if (logoSprite != null)
            {
                logoImg.sprite = logoSprite;
            }

            var buttonGo = new GameObject("StartGameButton", typeof(RectTransform));
            var buttonRt = buttonGo.GetComponent<RectTransform>();
            buttonRt.SetParent(curtainRt, false);
            buttonRt.anchorMin = StartButtonAnchorMin;
            buttonRt.anchorMax = StartButtonAnchorMax;
            buttonRt.offsetMin = Vector2.zero;
            buttonRt.offsetMax = Vector2.zero;
            var buttonImg = buttonGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(buttonImg, Color.white);
            buttonImg.raycastTarget = true;
            startGameButton = buttonGo.AddComponent<Button>();
            startGameButton.targetGraphic = buttonImg;
            startGameButton.onClick.AddListener(OnStartGameClicked);

            var labelGo = new GameObject("Label", typeof(RectTransform));
            var labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.SetParent(buttonRt, false);
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = Vector2.zero;
            labelRt.offsetMax = Vector2.zero;
            startGameLabel = labelGo.AddComponent<TextMeshProUGUI>();
            startGameLabel.alignment = TextAlignmentOptions.Center;
            startGameLabel.raycastTarget = false;
            MobileUiFontScale.ApplyMenuActionButton(startGameButton);
            SelleRixSelectableFocusRing.Ensure(startGameButton);

            // The button stays hidden until SetStartGameButtonVisible(true) is called.
            buttonGo.SetActive(false);

            travelDistance = scaler.referenceResolution.y;
            built = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing before EnsureBuilt; otherwise snaps the panel back to fully covering.
        /// </summary>
        public void ShowCovering()
        {
            if (!built)
            {
                return;
            }

            gameObject.SetActive(true);
            SetCurtainOffsetY(0f);
        }

        /// <summary>
        /// Reactivates the panel in case it was turned off, so that showing again only needs the
        /// root activated.
        /// </summary>
        public void Hide()
        {
            if (curtainRt != null)
            {
                curtainRt.gameObject.SetActive(true);
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Polls once per frame; a null condition ends the wait at once.
        /// </summary>
        public IEnumerator WaitUntilRoutine(System.Func<bool> condition)
        {
            while (condition != null && !condition())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Showing resets the click flag so an earlier click does not count, and refreshes the
        /// localized label and font. It also selects the button so keyboard or gamepad input can
        /// press it.
        /// </summary>
        public void SetStartGameButtonVisible(bool visible)
        {
            if (startGameButton == null)
            {
                return;
            }

            if (visible)
            {
                startButtonClicked = false;
                MobileUiFontScale.ApplyMenuActionButton(startGameButton);
                if (startGameLabel != null)
                {
                    startGameLabel.text = HexLocalization.Get("splash.start_game");
                }

                SelleRixSelectableFocusRing.Ensure(startGameButton);
                if (UnityEngine.EventSystems.EventSystem.current != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(startGameButton.gameObject);
                }
            }

            startGameButton.gameObject.SetActive(visible);
        }

        private void OnStartGameClicked()
        {
            startButtonClicked = true;
        }

        public IEnumerator HoldRoutine(float seconds)
        {
            ShowCovering();
            // Unscaled time keeps the hold running when Time.timeScale is zero.
            var end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Moves the panel from 0 up to travelDistance over the given seconds, then deactivates the
        /// overlay. Example: with 0.5 seconds, after 0.25 seconds t is 0.5 and the offset is 960. A
        /// zero or negative duration skips the loop and jumps straight to the end.
        /// </summary>
        public IEnumerator RiseRoutine(float seconds)
        {
            ShowCovering();
            var start = Time.unscaledTime;
            while (Time.unscaledTime < start + seconds)
            {
                var t = (Time.unscaledTime - start) / seconds;
                SetCurtainOffsetY(Mathf.Lerp(0f, travelDistance, t));
                yield return null;
            }

            // The loop exits before t reaches 1, so the final position is set exactly here.
            SetCurtainOffsetY(travelDistance);
            gameObject.SetActive(false);
        }

        public IEnumerator FallRoutine(float seconds)
        {
            // Activates the root directly rather than calling ShowCovering, which would snap to 0,
            // so the panel starts fully raised and slides down.
            gameObject.SetActive(true);
            SetCurtainOffsetY(travelDistance);
            var start = Time.unscaledTime;
            while (Time.unscaledTime < start + seconds)
            {
                var t = (Time.unscaledTime - start) / seconds;
                SetCurtainOffsetY(Mathf.Lerp(travelDistance, 0f, t));
                yield return null;
            }

            SetCurtainOffsetY(0f);
        }

        /// <summary>Waits for the given time while the curtain stays where it is.</summary>
        public IEnumerator HoldAfterFallRoutine(float seconds)
        {
            var end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end)
            {
                yield return null;
            }
        }

        private static void StretchFullScreen(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.localScale = Vector3.one;
        }

        /// <summary>
        /// With stretched anchors, equal offsets on both corners shift the panel without resizing
        /// it; a positive y moves it up.
        /// </summary>
        private void SetCurtainOffsetY(float y)
        {
            if (curtainRt == null)
            {
                return;
            }

            curtainRt.offsetMin = new Vector2(0f, y);
            curtainRt.offsetMax = new Vector2(0f, y);
        }
    }
}
