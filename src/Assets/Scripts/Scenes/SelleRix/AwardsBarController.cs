/*
 * Builds and maintains a strip in the upper-menu canvas that shows award chips (an icon plus a
 * count) drawn from a static collectible cache. It can also show a list-message band, which is
 * either a read-only scrolling label or an editable input field. Static entry points find or
 * create the one controller under the dispatcher's upper menu, rebind it, and reorder siblings so
 * that named overlay roots draw above it. RefreshRoutine replaces the shared cache from the API
 * and ApplyGrantedAward changes it locally; RefreshDisplay rebuilds the chips from the cache. List
 * text flows from the list session or the working buffer into SetListMessage, then
 * RefreshListMessage toggles the band's parts and calls ApplyListMessageFit. When layout is not
 * yet measurable, pendingListMessageFit makes LateUpdate retry the fit.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CollectibleEntry = Assets.Scripts.Auth.CollectibleApi.CollectibleEntry;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Between upper options and lower menu: icon awards strip (opens gallery on tap), or list message.</summary>
    public class AwardsBarController : MonoBehaviour
    {
        /// <summary>
        /// Static, so every controller and the static methods share one list, and it outlives any
        /// bar object. RefreshRoutine replaces its contents on a successful fetch and clears it
        /// when nobody is signed in. ApplyGrantedAward edits it in place.
        /// </summary>
        private static readonly List<CollectibleEntry> cachedEntries = new List<CollectibleEntry>();

        /// <summary>Read-only snapshot of collectibles shown in the bar (tests and diagnostics).</summary>
        public static IReadOnlyList<CollectibleEntry> CachedEntries => cachedEntries;

        /// <summary>Test-only: clears collectible cache without hitting the API.</summary>
        internal static void ClearCachedEntriesForTests()
        {
            // Only empties the shared list; no bar is redrawn here.
            cachedEntries.Clear();
        }

        /// <summary>
        /// Source of game mode, user settings, list session and the working list buffer. Build sets
        /// it and Rebind replaces it.
        /// </summary>
        private DispatcherScript disp;
        /// <summary>
        /// The bar's own rect, positioned by ApplyLayout; its height drives padding and chip sizes.
        /// </summary>
        private RectTransform barRect;
        /// <summary>
        /// Row that holds the award chips; it also carries the transparent Button that opens the
        /// gallery.
        /// </summary>
        private RectTransform contentRect;
        private RectTransform listMessageRect;
        private Image listMessageBackground;
        private TextMeshProUGUI listMessageLabel;
        private ScrollRect listMessageScroll;
        /// <summary>
        /// Black at 12% alpha, used behind the two scroll edge zones.
        /// </summary>
        private static readonly Color ListEdgeZoneTint = new Color(0f, 0f, 0f, 0.12f);
        private RectTransform listMessageScrollRt;
        private RectTransform listMessageContent;
        private RectTransform listMessageLabelRt;
        private GameObject listMessageReadOnlyRoot;
        private GameObject listMessageEditorRoot;
        private TMP_InputField listMessageInput;
        private TextMeshProUGUI listMessagePlaceholder;
        private GameObject listScrollLeftZone;
        private GameObject listScrollRightZone;
        /// <summary>
        /// True while a list-message fit still has to be applied, either because
        /// ApplyListMessageFit returned false or because ApplyLayout changed the bar. LateUpdate
        /// keeps retrying until a fit succeeds or the band is inactive in the hierarchy.
        /// </summary>
        private bool pendingListMessageFit;
        /// <summary>
        /// Structure version the current band was built with; EnsureListMessageBand rebuilds the
        /// band when this differs from ListMessageStructureVersion.
        /// </summary>
        private int builtListMessageStructureVersion;
        /// <summary>
        /// Raising this value makes every existing bar discard and rebuild its list-message band on
        /// its next ensure call.
        /// </summary>
        private const int ListMessageStructureVersion = 3;
        private Button barButton;
        private AwardsGalleryOverlayPresenter gallery;
        /// <summary>
        /// Screen size that ApplyLayout last used; Update compares against it to detect a resize.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;
        /// <summary>
        /// Null whenever the message is blank, so the read-only band hides.
        /// </summary>
        private string listMessageText;
        /// <summary>
        /// True selects the input-field editor, false the read-only scrolling label.
        /// </summary>
        private bool listMessageEditable;
        /// <summary>
        /// Set around programmatic text writes so OnListMessageInputChanged ignores them.
        /// </summary>
        private bool suppressListMessageCallback;

        /// <summary>Lazy-create the bar under the upper-menu canvas (sibling of overlays).</summary>
        public static AwardsBarController EnsureOn(DispatcherScript dispatcher)
        {
            // The null-conditional also covers a null dispatcher; both cases yield no bar.
            if (dispatcher?.UpperMenuControllerGO == null)
            {
                return null;
            }

            RectTransform canvasRt = FindMenuCanvasRect(dispatcher);
            if (canvasRt == null)
            {
                return null;
            }

            // The search includes inactive children, so a bar hidden by SetBarVisible(false) is
            // reused instead of being duplicated.
            AwardsBarController existing = dispatcher.UpperMenuControllerGO
                .GetComponentInChildren<AwardsBarController>(true);
            if (existing != null)
            {
                // A bar found deeper in the hierarchy is moved under the canvas; false keeps its
                // local layout values.
                if (existing.transform.parent != canvasRt)
                {
                    existing.transform.SetParent(canvasRt, false);
                }
                // Reused bars get their dispatcher and sub-parts refreshed, which also rebuilds
                // the band if its structure version is stale.
                existing.Rebind(dispatcher);
                PlaceBelowOverlays(existing.transform, canvasRt);
                return existing;
            }

            GameObject barGo = new GameObject("AwardsBar", typeof(RectTransform));
            barGo.layer = 5; // UI
            barGo.transform.SetParent(canvasRt, false);
            AwardsBarController ctrl = barGo.AddComponent<AwardsBarController>();
            // A new bar builds all its children here; ordering against overlays follows.
            ctrl.Build(dispatcher);
            PlaceBelowOverlays(barGo.transform, canvasRt);
            return ctrl;
        }

        private static RectTransform FindMenuCanvasRect(DispatcherScript dispatcher)
        {
            // Takes the first Canvas among children, inactive ones included. Without one it falls
            // back to the upper menu's own RectTransform, which is null if that object has none,
            // making EnsureOn return null.
            Canvas menuCanvas = dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (menuCanvas == null)
            {
                return dispatcher.UpperMenuControllerGO.GetComponent<RectTransform>();
            }
            return menuCanvas.GetComponent<RectTransform>();
        }

        public static void SetBarVisible(DispatcherScript dispatcher, bool visible)
        {
            // Goes through EnsureOn, so even a call to hide the bar creates it when it does not
            // exist yet.
            AwardsBarController ctrl = EnsureOn(dispatcher);
            if (ctrl != null)
            {
                ctrl.gameObject.SetActive(visible);
            }
        }

        public static void HideGallery(DispatcherScript dispatcher)
        {
            // Also creates the bar if missing; the gallery is only hidden if one exists.
            EnsureOn(dispatcher)?.gallery?.Hide();
        }

        /// <summary>Overlay roots (UI overlays, awards gallery, competition mailbox) must draw above the awards bar.</summary>
        public static void PlaceBelowOverlays(Transform bar, RectTransform canvasRt)
        {
            if (bar == null || canvasRt == null)
            {
                return;
            }
            // The bar is moved to the end first and each overlay after it, so the overlays keep
            // their relative order above the bar. Example: [A, UiOverlayRoot, Bar,
            // AwardsGalleryRoot] becomes [A, Bar, UiOverlayRoot, AwardsGalleryRoot].
            bar.SetAsLastSibling();
            // Overlays are collected before moving them, because moving children while iterating
            // by index would shift the indexes.
            List<Transform> overlays = new List<Transform>();
            for (int i = 0; i < canvasRt.childCount; i++)
            {
                Transform child = canvasRt.GetChild(i);
                if (child == null || child == bar)
                {
                    continue;
                }
                string n = child.name;
                // Matching is by exact object name; an overlay under any other name stays below
                // the bar.
                if (n == "UiOverlayRoot" || n == "AwardsGalleryRoot" || n == "CompetitionMailboxRoot")
                {
                    overlays.Add(child);
                }
            }
            foreach (Transform overlay in overlays)
            {
                overlay.SetAsLastSibling();
            }
        }

        private void Build(DispatcherScript dispatcher)
        {
            // ApplyLayout runs before the content row exists, so it only sets the bar's bounds and
            // skips RefreshDisplay.
            disp = dispatcher;
            barRect = GetComponent<RectTransform>();
            ApplyLayout();

            Image bg = gameObject.AddComponent<Image>();
            bg.color = FieldBackgroundConfig.UpperMenuBar;
            // The bar background takes no taps; only the content row, the edge zones and the
            // editable band do.
            bg.raycastTarget = false;

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            contentGo.transform.SetParent(transform, false);
            contentRect = contentGo.GetComponent<RectTransform>();
            // Padding reads ResolveBarHeight, which falls back to a virtual-screen estimate while
            // the rect height is still zero.
            ApplyContentPadding();
            HorizontalLayoutGroup hlg = contentGo.AddComponent<HorizontalLayoutGroup>();
            AwardsBarLayout.ApplyAwardRow(hlg);
            // The band is created after the content row, so it is a later sibling and draws over
            // the chips.
            BuildListMessageBand();

            // The click target is attached to contentRect, so it has to come after the row is
            // created.
            EnsureGalleryClickTarget();
            EnsureContentClip();
            // The gallery presenter is given the dispatcher's transform and the dispatcher itself.
            gallery = new AwardsGalleryOverlayPresenter(disp.transform, disp);
            gallery.EnsureBuilt();
        }

        /// <summary>
        /// Re-applies settings to a bar that already exists. Each ensure step checks for existing
        /// components, so repeated calls do not stack duplicates.
        /// </summary>
        public void Rebind(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            Image bg = GetComponent<Image>();
            if (bg != null)
            {
                bg.raycastTarget = false;
                bg.color = FieldBackgroundConfig.UpperMenuBar;
            }
            // Removes any leftover child named TargetChip from the bar root.
            DestroyLegacyTargetChip();
            if (contentRect != null)
            {
                AwardsBarLayout.ApplyAwardRow(contentRect.GetComponent<HorizontalLayoutGroup>());
            }
            // Rebuilds the band when the structure stamp or any part reference is missing;
            // otherwise it only re-applies anchors and background.
            EnsureListMessageBand();
            EnsureGalleryClickTarget();
            EnsureContentClip();
            if (gallery == null)
            {
                gallery = new AwardsGalleryOverlayPresenter(disp.transform, disp);
            }
            ApplyLayout();
            // Redraws from the stored text and editable flag rather than re-reading the game
            // context.
            RefreshListMessage();
        }

        private void EnsureListMessageBand()
        {
            // Fast path: the structure is current and all parts exist, so only the chrome is
            // refreshed.
            if (builtListMessageStructureVersion == ListMessageStructureVersion
                && listMessageLabel != null
                && listMessageScroll != null
                && listMessageRect != null
                && listMessageBackground != null
                && listMessageInput != null
                && listMessageEditorRoot != null
                && listMessageReadOnlyRoot != null)
            {
                ApplyListMessageChrome();
                return;
            }
            // The old band is renamed and deactivated before Destroy because Destroy runs at the
            // end of the frame. Without this, the old band would still be found by name and stay
            // visible this frame.
            Transform old = transform.Find("ListMessage");
            if (old != null)
            {
                old.name = "ListMessage_Obsolete";
                old.gameObject.SetActive(false);
                Destroy(old.gameObject);
            }
            // Drops references to the doomed band so nothing writes to it before
            // BuildListMessageBand assigns new parts.
            listMessageLabel = null;
            listMessageScroll = null;
            listMessageRect = null;
            listMessageBackground = null;
            listMessageInput = null;
            listMessagePlaceholder = null;
            listMessageEditorRoot = null;
            listMessageReadOnlyRoot = null;
            BuildListMessageBand();
        }

        private void BuildListMessageBand()
        {
            // Builds ListMessage with these children in order: left edge zone, ReadOnlyScroll
            // (Viewport, Content, ReadOnlyLabel), EditorInput (Text Area, Text, Placeholder), then
            // the right edge zone. Later siblings draw on top.
            GameObject bandGo = CreateChildRect("ListMessage", transform);
            listMessageRect = bandGo.GetComponent<RectTransform>();
            AwardsBarLayout.ApplyListMessageAnchors(listMessageRect);
            listMessageBackground = bandGo.AddComponent<Image>();
            listMessageBackground.color = AwardsBarLayout.ListMessageBackground;
            listMessageBackground.raycastTarget = false;

            // Left zone covers the leftmost 10% of the band and scrolls back toward the start; it
            // stays hidden until read-only text overflows.
            listScrollLeftZone = CreateEdgeZone(
                bandGo.transform, "ScrollLeftZone",
                new Vector2(0f, 0f), new Vector2(0.1f, 1f), "‹",
                () => ScrollListMessage(false));

            listMessageReadOnlyRoot = CreateChildRect("ReadOnlyScroll", bandGo.transform);
            listMessageScrollRt = listMessageReadOnlyRoot.GetComponent<RectTransform>();
            // Starts in the layout without edge zones: full band width with 8 px side margins.
            SetListCenterBandAnchors(false);
            listMessageScroll = listMessageReadOnlyRoot.AddComponent<ScrollRect>();
            // Drag on both axes is off. ApplyListMessageFit turns horizontal on only when text
            // overflows, and the edge zones move the content directly.
            listMessageScroll.horizontal = false;
            listMessageScroll.vertical = false;
            listMessageScroll.movementType = ScrollRect.MovementType.Clamped;
            listMessageScroll.scrollSensitivity = 50f;
            listMessageScroll.inertia = false;

            GameObject vp = CreateChildRect("Viewport", listMessageReadOnlyRoot.transform);
            RectTransform vpRt = vp.GetComponent<RectTransform>();
            StretchRect(vpRt, 0f, 0f, 0f, 0f);
            Image vpImg = vp.AddComponent<Image>();
            vpImg.color = Color.clear;
            vpImg.raycastTarget = false;
            // Clips the label to the viewport so overflowing text is cut at the band's inner
            // edges.
            vp.AddComponent<RectMask2D>();

            GameObject contentHost = CreateChildRect("Content", vp.transform);
            listMessageContent = contentHost.GetComponent<RectTransform>();
            // Content is pinned to the left edge at full height with zero width until
            // SetSizedWidth sizes it. The left pivot makes width grow rightward, and
            // anchoredPosition.x of 0 shows the start of the text.
            listMessageContent.anchorMin = new Vector2(0f, 0f);
            listMessageContent.anchorMax = new Vector2(0f, 1f);
            listMessageContent.pivot = new Vector2(0f, 0.5f);
            listMessageContent.anchoredPosition = Vector2.zero;
            listMessageContent.offsetMin = Vector2.zero;
            listMessageContent.offsetMax = Vector2.zero;

            GameObject labelGo = CreateChildRect("ReadOnlyLabel", contentHost.transform);
            listMessageLabelRt = labelGo.GetComponent<RectTransform>();
            listMessageLabelRt.anchorMin = new Vector2(0f, 0f);
            listMessageLabelRt.anchorMax = new Vector2(0f, 1f);
            listMessageLabelRt.pivot = new Vector2(0f, 0.5f);
            listMessageLabelRt.anchoredPosition = Vector2.zero;
            listMessageLabelRt.offsetMin = Vector2.zero;
            listMessageLabelRt.offsetMax = Vector2.zero;
            listMessageLabel = labelGo.AddComponent<TextMeshProUGUI>();
            // The label starts at the largest scaled font size; the fit pass may step it down to
            // the minimum size.
            StyleListMessageLabel(GameMessageBarTextFit.ScaledFontSizeMax());

            listMessageScroll.viewport = vpRt;
            listMessageScroll.content = listMessageContent;
            BuildListMessageEditor(bandGo.transform);

            listScrollRightZone = CreateEdgeZone(
                bandGo.transform, "ScrollRightZone",
                new Vector2(0.9f, 0f), new Vector2(1f, 1f), "›",
                () => ScrollListMessage(true));

            // The band stays hidden until RefreshListMessage decides to show it. The structure
            // version is stamped only after every part exists.
            bandGo.SetActive(false);
            builtListMessageStructureVersion = ListMessageStructureVersion;
        }

        private void BuildListMessageEditor(Transform parent)
        {
            // The editor fills the band minus 8 px on each side, overlapping the read-only scroll
            // area; RefreshListMessage keeps only one of the two active.
            listMessageEditorRoot = CreateChildRect("EditorInput", parent);
            RectTransform editorRt = listMessageEditorRoot.GetComponent<RectTransform>();
            const float edgeInset = 8f;
            editorRt.anchorMin = Vector2.zero;
            editorRt.anchorMax = Vector2.one;
            editorRt.offsetMin = new Vector2(edgeInset, 0f);
            editorRt.offsetMax = new Vector2(-edgeInset, 0f);

            Image editorBg = listMessageEditorRoot.AddComponent<Image>();
            editorBg.color = Color.clear;
            // Clear but raycast-enabled, so a tap anywhere on the editor focuses the input field.
            editorBg.raycastTarget = true;

            GameObject textArea = CreateChildRect("Text Area", listMessageEditorRoot.transform);
            RectTransform textAreaRt = textArea.GetComponent<RectTransform>();
            StretchRect(textAreaRt, 0f, 0f, 0f, 0f);
            // Text Area clips both the typed text and the placeholder to its bounds.
            textArea.AddComponent<RectMask2D>();

            listMessageInput = listMessageEditorRoot.AddComponent<TMP_InputField>();
            // Input is capped at GameMessage.MaxLength characters and kept to a single line.
            listMessageInput.characterLimit = GameMessage.MaxLength;
            listMessageInput.lineType = TMP_InputField.LineType.SingleLine;
            listMessageInput.targetGraphic = editorBg;
            listMessageInput.textViewport = textAreaRt;

            GameObject textGo = CreateChildRect("Text", textArea.transform);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            StretchRect(textRt, 2f, 0f, 2f, 0f);
            TextMeshProUGUI editorLabel = textGo.AddComponent<TextMeshProUGUI>();
            editorLabel.raycastTarget = false;
            StyleListMessageLabelOn(editorLabel, GameMessageBarTextFit.ScaledFontSizeMax());
            listMessageInput.textComponent = editorLabel;
            listMessageInput.customCaretColor = true;
            listMessageInput.caretColor = AwardsBarLayout.ListMessageColor;
            // Works out to the DPI scale rounded to an int, with a floor of 2. For example, a
            // scale of 3.4 gives 3 and a scale of 1.2 gives 2.
            listMessageInput.caretWidth = Mathf.Max(2, Mathf.RoundToInt(2f * MobileUiDpiScale.ComputeScale() / 2f));
            listMessageInput.caretBlinkRate = 0.85f;
            listMessageInput.selectionColor = new Color(0.35f, 0.55f, 0.95f, 0.35f);
            listMessageInput.resetOnDeActivation = false;

            GameObject placeholderGo = CreateChildRect("Placeholder", textArea.transform);
            RectTransform placeholderRt = placeholderGo.GetComponent<RectTransform>();
            StretchRect(placeholderRt, 2f, 0f, 2f, 0f);
            listMessagePlaceholder = placeholderGo.AddComponent<TextMeshProUGUI>();
            listMessagePlaceholder.raycastTarget = false;
            listMessagePlaceholder.fontStyle = FontStyles.Italic;
            listMessagePlaceholder.color = new Color(0.25f, 0.25f, 0.25f, 0.55f);
            listMessagePlaceholder.alignment = TextAlignmentOptions.MidlineLeft;
            StyleListMessageLabelOn(listMessagePlaceholder, GameMessageBarTextFit.ScaledFontSizeMax());
            // Placeholder text is resolved here and again each time RefreshListMessage shows the
            // editable band.
            listMessagePlaceholder.text = GameMessage.ResolveListPlaceholderText();
            listMessageInput.placeholder = listMessagePlaceholder;
            // Fires on user edits. Programmatic writes use SetTextWithoutNotify and the suppress
            // flag as well.
            listMessageInput.onValueChanged.AddListener(OnListMessageInputChanged);

            listMessageEditorRoot.SetActive(false);
        }

        private void ApplyListMessageChrome()
        {
            if (listMessageRect != null)
            {
                AwardsBarLayout.ApplyListMessageAnchors(listMessageRect);
            }
            if (listMessageBackground != null)
            {
                listMessageBackground.color = AwardsBarLayout.ListMessageBackground;
                // The band background only catches taps while the band is editable.
                listMessageBackground.raycastTarget = listMessageEditable;
            }
        }

        private void StyleListMessageLabel(float fontSize)
        {
            StyleListMessageLabelOn(listMessageLabel, fontSize);
        }

        /// <summary>
        /// Fixes the size: autosizing is off and min equals max, so the fit code picks the size
        /// explicitly. Mathf.Max guards against zero or negative sizes.
        /// </summary>
        private void StyleListMessageLabelOn(TextMeshProUGUI label, float fontSize)
        {
            if (label == null)
            {
                return;
            }
            GameMessageBarTextFit.ApplyBaseTextStyle(label);
            float px = Mathf.Max(1f, fontSize);
            label.enableAutoSizing = false;
            label.fontSize = px;
            label.fontSizeMin = px;
            label.fontSizeMax = px;
            label.color = AwardsBarLayout.ListMessageColor;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.raycastTarget = false;
        }

        /// <summary>Pull text from GameMode (active list session or hexcreator working buffer).</summary>
        public static void SyncListMessage(DispatcherScript dispatcher)
        {
            // Creates the bar if needed, then reads the message from the current game context.
            AwardsBarController ctrl = EnsureOn(dispatcher);
            ctrl?.ApplyListMessageFromContext();
        }

        public void ApplyListMessageFromContext()
        {
            EnsureListMessageBand();
            // Precedence: an active list session shows its message read-only. Otherwise Hexcreator
            // mode shows the working draft as editable. In any other case the band is cleared.
            if (disp?.GameListSessionSCR != null && disp.GameListSessionSCR.IsActive)
            {
                SetListMessage(disp.GameListSessionSCR.ListMessageForDisplay(), false);
                return;
            }
            if (disp != null && disp.GameMode == GameModeType.Hexcreator)
            {
                // The working buffer is created and started on demand, so an editable draft always
                // has a buffer behind it.
                if (disp.GameListWorking == null) disp.GameListWorking = new GameListWorkingBuffer();
                disp.GameListWorking.EnsureStarted();
                // With no list the draft is null, which still gives an editable band showing only
                // the placeholder.
                string draft = disp.GameListWorking.List != null ? disp.GameListWorking.List.msg : null;
                SetListMessage(draft, true);
                return;
            }
            SetListMessage(null, false);
        }

        /// <summary>Read-only list message (scoreboard/checkpoint); null or blank hides the band.</summary>
        public void SetListMessage(string messageOrNull)
        {
            SetListMessage(messageOrNull, false);
        }

        private void SetListMessage(string messageOrNull, bool editable)
        {
            listMessageEditable = editable;
            // Whitespace-only input is stored as null; in read-only mode that hides the band.
            listMessageText = string.IsNullOrWhiteSpace(messageOrNull) ? null : messageOrNull;
            RefreshListMessage();
        }

        private void RefreshListMessage()
        {
            EnsureListMessageBand();
            if (listMessageRect == null)
            {
                return;
            }
            // The editable band shows even when empty so the user can type; the read-only band
            // needs text.
            bool showBand = listMessageEditable || !string.IsNullOrEmpty(listMessageText);
            listMessageRect.gameObject.SetActive(showBand);
            if (!showBand)
            {
                // A hidden band needs no fit, so any retry is cancelled.
                pendingListMessageFit = false;
                return;
            }
            if (listMessageReadOnlyRoot != null)
            {
                listMessageReadOnlyRoot.SetActive(!listMessageEditable);
            }
            if (listMessageEditorRoot != null)
            {
                listMessageEditorRoot.SetActive(listMessageEditable);
            }
            // Edge zones start hidden; the read-only fit shows them again only if the text
            // overflows.
            SetListEdgeZonesVisible(false);
            if (listMessageBackground != null)
            {
                listMessageBackground.raycastTarget = listMessageEditable;
            }
            if (listMessageEditable)
            {
                if (listMessagePlaceholder != null)
                {
                    listMessagePlaceholder.text = GameMessage.ResolveListPlaceholderText();
                }
                // The flag is raised alongside SetTextWithoutNotify so no handler run can echo
                // this write back into the working buffer.
                suppressListMessageCallback = true;
                if (listMessageInput != null)
                {
                    listMessageInput.SetTextWithoutNotify(listMessageText ?? "");
                }
                suppressListMessageCallback = false;
                // Both the typed text and the placeholder are restyled at the largest scaled size
                // so the width measurement uses that size.
                StyleListMessageLabelOn(listMessageInput != null ? listMessageInput.textComponent as TextMeshProUGUI : null, GameMessageBarTextFit.ScaledFontSizeMax());
                StyleListMessageLabelOn(listMessagePlaceholder, GameMessageBarTextFit.ScaledFontSizeMax());
            }
            else if (listMessageLabel != null)
            {
                listMessageLabel.text = listMessageText ?? "";
            }
            // Moves the band to the end of the bar's children so it draws above the award row.
            listMessageRect.SetAsLastSibling();
            // If the fit cannot be measured yet, LateUpdate retries it.
            pendingListMessageFit = !ApplyListMessageFit();
        }

        private void OnListMessageInputChanged(string value)
        {
            // Ignores programmatic writes, read-only mode, and a bar without a dispatcher.
            if (suppressListMessageCallback || !listMessageEditable || disp == null)
            {
                return;
            }
            // The clamped value goes to both the local text and the working list's msg, keeping
            // the draft and the bar in step.
            string clamped = GameMessage.ClampIgnoringPlaceholder(value);
            listMessageText = clamped;
            if (disp.GameListWorking == null)
            {
                disp.GameListWorking = new GameListWorkingBuffer();
            }
            disp.GameListWorking.EnsureStarted();
            if (disp.GameListWorking.List != null)
            {
                disp.GameListWorking.List.msg = clamped;
            }
            // The chip width is re-fitted as the text grows or shrinks.
            pendingListMessageFit = !ApplyListMessageFit();
        }

        private void DestroyLegacyTargetChip()
        {
            // Walks backward over the children and destroys every one named TargetChip.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child != null && child.name == "TargetChip")
                {
                    Destroy(child.gameObject);
                }
            }
        }

        private void EnsureGalleryClickTarget()
        {
            // Legacy Button on the bar root — gallery is tap-on-content only.
            Button legacy = GetComponent<Button>();
            if (legacy != null)
            {
                // Unhooks OpenGallery from any Button on the bar root and disables that Button, so
                // only the content row opens the gallery.
                legacy.onClick.RemoveListener(OpenGallery);
                legacy.enabled = false;
            }
            if (contentRect == null)
            {
                return;
            }
            // A transparent Image on the row makes the whole padded row, including gaps between
            // chips, a tap target.
            Image img = contentRect.GetComponent<Image>();
            if (img == null)
            {
                img = contentRect.gameObject.AddComponent<Image>();
            }
            // Transparent raycast target only.
            img.color = Color.clear;
            img.raycastTarget = true;
            // An existing Button is reused as is; OpenGallery is only attached when the Button is
            // created here.
            barButton = contentRect.GetComponent<Button>();
            if (barButton == null)
            {
                barButton = contentRect.gameObject.AddComponent<Button>();
                barButton.onClick.AddListener(OpenGallery);
            }
            barButton.targetGraphic = img;
            // No colour or sprite transition on press.
            barButton.transition = Selectable.Transition.None;
        }

        private void EnsureContentClip()
        {
            // Clipping sits only on the content row: chips that overflow the padded row are cut
            // off, while root-level children such as the band are not clipped by a mask on the
            // bar.
            RectMask2D parentMask = GetComponent<RectMask2D>();
            if (parentMask != null)
            {
                Destroy(parentMask);
            }
            if (contentRect != null && contentRect.GetComponent<RectMask2D>() == null)
            {
                contentRect.gameObject.AddComponent<RectMask2D>();
            }
        }

        private void Update()
        {
            // The gallery gets a layout tick every frame, before any settings check.
            gallery?.TickLayout();

            // Re-layout waits until the user's game settings are available.
            if (barRect == null || disp?.MyUserConf?.MyGameSettings == null)
            {
                return;
            }
            // Layout is re-applied only when the screen size changes.
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
            {
                return;
            }
            ApplyLayout();
        }

        private void LateUpdate()
        {
            // Runs after this frame's Update calls, retrying a pending fit until it succeeds or
            // the band is no longer active in the hierarchy.
            if (!pendingListMessageFit)
            {
                return;
            }
            if (listMessageRect == null || !listMessageRect.gameObject.activeInHierarchy)
            {
                pendingListMessageFit = false;
                return;
            }
            if (ApplyListMessageFit())
            {
                pendingListMessageFit = false;
            }
        }

        private void ApplyLayout()
        {
            if (barRect == null)
            {
                return;
            }
            // Records the screen size first so Update does not repeat this layout for the same
            // size.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            // The settings hold percentages of height; for example, 12 becomes 0.12.
            float fromY = GameSettings.AwardsBarFromYPercent / 100f;
            float toY = GameSettings.AwardsBarToYPercent / 100f;
            // Uses the user's minimal Y/X ratio when loaded, otherwise the standard settings'
            // value.
            float minimalRatio = disp?.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent ?? GameSettings.Standard().MinimalYXRatioPercent;
            VirtualScreenUiLayout.ApplyHorizontalBounds(barRect, fromY, toY, minimalRatio);
            ApplyContentPadding();

            if (contentRect != null)
            {
                RefreshDisplay();
            }
            // A layout change schedules a refit of an active band; this checks activeSelf, and
            // LateUpdate clears the flag if the band is inactive in the hierarchy.
            pendingListMessageFit = listMessageRect != null && listMessageRect.gameObject.activeSelf;
        }

        private void ApplyContentPadding()
        {
            if (contentRect == null)
            {
                return;
            }
            AwardsBarLayout.ApplyAwardsContentAnchors(contentRect);
            // Padding scales with bar height. At a height of 60 the vertical padding is 4.8 and
            // the side padding 7.2. At a height of 20 both hit their floors, 2 and 6.
            float barHeight = ResolveBarHeight();
            float py = Mathf.Max(2f, barHeight * 0.08f);
            float side = Mathf.Max(6f, barHeight * 0.12f);
            contentRect.offsetMin = new Vector2(side, py);
            contentRect.offsetMax = new Vector2(-side, -py);
        }

        private void OpenGallery()
        {
            gallery?.Show();
        }

        /// <summary>Optimistically mirror an API award grant in the bar.</summary>
        public static void ApplyGrantedAward(string collectibleCode, int grantedQuantity)
        {
            // Empty codes and zero or negative quantities are ignored.
            if (string.IsNullOrEmpty(collectibleCode) || grantedQuantity <= 0)
            {
                return;
            }
            CollectibleEntry existing = null;
            // Linear search by code; the first match wins.
            foreach (CollectibleEntry entry in cachedEntries)
            {
                if (entry.code == collectibleCode)
                {
                    existing = entry;
                    break;
                }
            }
            if (existing != null)
            {
                // Adds to the cached entry in place; the bar is not redrawn here.
                existing.quantity += grantedQuantity;
            }
            else
            {
                // Unknown codes get a new entry that uses the code as its name; its other fields
                // keep their defaults.
                cachedEntries.Add(new CollectibleEntry
                {
                    code = collectibleCode,
                    name = collectibleCode,
                    quantity = grantedQuantity
                });
            }
            // Sorts ascending by rating. List.Sort is not stable, so entries with equal ratings
            // may change order.
            cachedEntries.Sort((CollectibleEntry a, CollectibleEntry b) => a.rating.CompareTo(b.rating));
        }

        /// <summary>Reloads the collectibles from the API and redraws the bar.</summary>
        public static IEnumerator RefreshRoutine(DispatcherScript dispatcher)
        {
            // Offline: exits without touching the cache or the display.
            if (!GServerConnectivityService.IsOnline)
            {
                yield break;
            }
            // With neither a signed-in user nor an anonymous user, the cache is emptied and the
            // bar is redrawn with no awards.
            if (!AuthSession.Instance.IsLoggedIn && !AnonymousUserService.IsAnonymousActive())
            {
                cachedEntries.Clear();
                AwardsBarController ctrlOffline = EnsureOn(dispatcher);
                ctrlOffline?.RefreshDisplay();
                yield break;
            }
            ApiResult result = null;
            List<CollectibleEntry> items = null;
            // Waits for the API coroutine; the callback captures the result and list for use after
            // the yield.
            yield return CollectibleApi.GetCollectibles((r, list) =>
            {
                result = r;
                items = list;
            });
            // On failure or a null list the old cache is kept, but the bar is still redrawn below.
            if (result != null && result.Success && items != null)
            {
                cachedEntries.Clear();
                cachedEntries.AddRange(items);
            }
            AwardsBarController ctrl = EnsureOn(dispatcher);
            ctrl?.RefreshDisplay();
        }

        /// <summary>
        /// Destroys every chip on the row and rebuilds the chips from the shared cache.
        /// </summary>
        public void RefreshDisplay()
        {
            if (contentRect == null)
            {
                return;
            }
            for (int i = contentRect.childCount - 1; i >= 0; i--)
            {
                Destroy(contentRect.GetChild(i).gameObject);
            }

            // Score is 0 without user conf. The score and the cache go to AwardsDisplayList.Build,
            // which returns the entries to draw.
            long score = disp?.MyUserConf != null ? disp.MyUserConf.GetTotalScoreValue() : 0L;
            List<CollectibleEntry> display = AwardsDisplayList.Build(cachedEntries, score);
            foreach (CollectibleEntry entry in display)
            {
                CreateAwardChip(entry);
            }
        }

        public void RefreshTargetChip()
        {
            // Delegates to TargetInfoBarController, which is ensured for the same dispatcher.
            TargetInfoBarController.EnsureOn(disp)?.RefreshTargetChip();
        }

        private void CreateAwardChip(CollectibleEntry entry)
        {
            // Every size comes from the bar height, and the count width also depends on the
            // quantity.
            float barHeight = ResolveBarHeight();
            float iconSize = AwardsBarLayout.IconSize(barHeight);
            float countFont = AwardsBarLayout.CountFontSize(barHeight);
            float countWidth = AwardsBarLayout.CountWidth(countFont, entry.quantity);

            GameObject chip = new GameObject("Award_" + entry.code, typeof(RectTransform));
            chip.transform.SetParent(contentRect, false);
            HorizontalLayoutGroup h = chip.AddComponent<HorizontalLayoutGroup>();
            h.spacing = Mathf.Max(4f, iconSize * 0.08f);
            h.childAlignment = TextAnchor.MiddleLeft;
            h.childControlWidth = true;
            h.childControlHeight = true;
            h.childForceExpandWidth = false;
            h.childForceExpandHeight = false;
            LayoutElement chipLe = chip.AddComponent<LayoutElement>();
            // Chip width is the icon plus the count plus the spacing. Example: with an icon of 40
            // and a count width of 24, spacing is max(4, 3.2) = 4, so the chip is 68 wide.
            chipLe.minWidth = iconSize + countWidth + h.spacing;
            chipLe.preferredWidth = iconSize + countWidth + h.spacing;
            chipLe.minHeight = iconSize;
            chipLe.preferredHeight = iconSize;
            chipLe.flexibleHeight = 0f;

            GameObject iconGo = new GameObject("Icon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            iconGo.transform.SetParent(chip.transform, false);
            RectTransform iconRt = iconGo.GetComponent<RectTransform>();
            iconRt.anchorMin = new Vector2(0.5f, 0.5f);
            iconRt.anchorMax = new Vector2(0.5f, 0.5f);
            iconRt.pivot = new Vector2(0.5f, 0.5f);
            iconRt.sizeDelta = new Vector2(iconSize, iconSize);
            LayoutElement iconLe = iconGo.AddComponent<LayoutElement>();
            iconLe.minWidth = iconSize;
            iconLe.minHeight = iconSize;
            iconLe.preferredWidth = iconSize;
            iconLe.preferredHeight = iconSize;
            iconLe.flexibleWidth = 0f;
            iconLe.flexibleHeight = 0f;
            Image icon = iconGo.GetComponent<Image>();
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            icon.color = Color.white;

            // Coin entries use the score sprite; every other entry loads its sprite through the
            // image cache, which can call back later with a replacement.
            if (AwardsDisplayList.IsCoin(entry))
            {
                icon.sprite = LoadCoinSprite(disp);
            }
            else
            {
                icon.sprite = CollectibleImageCache.GetSprite(
                    entry.image_url,
                    entry.code,
                    delegate (Sprite refreshed)
                    {
                        // Unity's null check catches a chip destroyed before the sprite arrived,
                        // such as after a later RefreshDisplay.
                        if (icon == null)
                        {
                            return;
                        }
                        icon.sprite = refreshed;
                        // Re-applies the square size after the sprite swap.
                        iconRt.sizeDelta = new Vector2(iconSize, iconSize);
                    });
            }

            GameObject countGo = new GameObject("Count", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            countGo.transform.SetParent(chip.transform, false);
            LayoutElement countLe = countGo.AddComponent<LayoutElement>();
            countLe.minWidth = countWidth;
            countLe.preferredWidth = countWidth;
            countLe.minHeight = iconSize;
            countLe.preferredHeight = iconSize;
            countLe.flexibleWidth = 0f;
            countLe.flexibleHeight = 0f;
            TextMeshProUGUI count = countGo.GetComponent<TextMeshProUGUI>();
            // Falls back to TMP's default font when the new label has none.
            if (count.font == null && TMP_Settings.defaultFontAsset != null)
            {
                count.font = TMP_Settings.defaultFontAsset;
            }
            count.text = entry.quantity.ToString();
            Image barBg = GetComponent<Image>();
            // The count colour is derived from the bar's current tint, or from the config colour
            // if the bar has no Image.
            Color barTint = barBg != null ? barBg.color : FieldBackgroundConfig.UpperMenuBar;
            count.color = AwardsBarLayout.CountTextColor(barTint);
            count.enableAutoSizing = false;
            // No wrapping and overflow allowed, so a number is never split across lines.
            count.textWrappingMode = TextWrappingModes.NoWrap;
            count.overflowMode = TextOverflowModes.Overflow;
            count.fontSize = countFont;
            count.fontSizeMin = countFont;
            count.fontSizeMax = countFont;
            count.alignment = TextAlignmentOptions.MidlineLeft;
            count.raycastTarget = false;
        }

        internal static Sprite LoadCoinSprite(DispatcherScript dispatcher)
        {
            // Tries the upper menu's score sprite first, then Resources.Load, then the first
            // sprite LoadAll returns at the same path. It returns null if all three find nothing.
            Sprite sprite = dispatcher?.UpperMenuControllerSCR?.ScoreIconSprite;
            if (sprite != null)
            {
                return sprite;
            }
            sprite = Resources.Load<Sprite>("UpperMenu/score_256x256");
            if (sprite != null)
            {
                return sprite;
            }
            Sprite[] all = Resources.LoadAll<Sprite>("UpperMenu/score_256x256");
            return all != null && all.Length > 0 ? all[0] : null;
        }

        private float ResolveBarHeight()
        {
            // Rect height is 0 before the first layout pass; the fallback derives a height from
            // the current virtual screen.
            float h = barRect != null ? barRect.rect.height : 0f;
            if (h >= 1f)
            {
                return h;
            }
            float minimalRatio = disp?.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent ?? GameSettings.Standard().MinimalYXRatioPercent;
            VirtualScreenRect vs = VirtualScreen.ComputeCurrent(minimalRatio);
            return AwardsBarLayout.BarHeightFromVirtualScreen(vs.Height);
        }

        /// <summary>Snug list-message chip width or tap-scroll band. Returns false if layout not ready.</summary>
        private bool ApplyListMessageFit()
        {
            // Returning true means there is nothing to retry.
            if (listMessageRect == null)
            {
                return true;
            }
            float barWidth = barRect != null ? barRect.rect.width : 0f;
            // A bar too narrow to measure returns false so LateUpdate retries.
            if (barWidth <= 1f)
            {
                return false;
            }
            if (listMessageEditable)
            {
                return ApplyEditableListMessageFit(barWidth);
            }
            if (listMessageLabel == null || listMessageScroll == null || listMessageContent == null || listMessageScrollRt == null)
            {
                return true;
            }
            // Read-only path: caps the band at a fixed fraction of the bar width, then measures
            // the text inside that cap.
            float cap = barWidth * AwardsBarLayout.ListMessageWidthPercent;
            AwardsBarLayout.ApplyListMessageWidth(listMessageRect, cap, barWidth);
            SetListEdgeZonesVisible(false);
            SetListCenterBandAnchors(false);
            // Forces a canvas update so the viewport width below reflects the new cap.
            Canvas.ForceUpdateCanvases();
            float viewportWidth = listMessageScroll.viewport != null ? listMessageScroll.viewport.rect.width : 0f;
            if (viewportWidth <= 1f)
            {
                return false;
            }
            SetSizedWidth(listMessageContent, viewportWidth);
            SetSizedWidth(listMessageLabelRt, viewportWidth);
            StyleListMessageLabel(GameMessageBarTextFit.ScaledFontSizeMax());
            // Rebuilds the text mesh so preferredWidth matches the current text and size.
            listMessageLabel.ForceMeshUpdate(true, false);
            float textWidth = listMessageLabel.preferredWidth;
            if (textWidth <= 1f)
            {
                return false;
            }
            // Three outcomes: the text fits at max size, it fits at min size, or it scrolls at min
            // size.
            if (!GameMessageBarTextFit.NeedsHorizontalScroll(textWidth, viewportWidth, 1f))
            {
                ApplySnugListMessage(textWidth, barWidth);
                return true;
            }
            StyleListMessageLabel(GameMessageBarTextFit.ScaledFontSizeMin());
            listMessageLabel.ForceMeshUpdate(true, false);
            textWidth = listMessageLabel.preferredWidth;
            if (!GameMessageBarTextFit.NeedsHorizontalScroll(textWidth, viewportWidth, 1f))
            {
                ApplySnugListMessage(textWidth, barWidth);
                return true;
            }
            // Scroll mode: the label and content are widened to the full text width and reset to
            // the start. The edge zones appear and the scroll area narrows to the middle 80%.
            listMessageScroll.horizontal = true;
            SetSizedWidth(listMessageLabelRt, textWidth);
            SetSizedWidth(listMessageContent, textWidth);
            listMessageContent.anchoredPosition = Vector2.zero;
            listMessageScroll.horizontalNormalizedPosition = 0f;
            SetListEdgeZonesVisible(true);
            SetListCenterBandAnchors(true);
            // Rebuilds layout now so the scroll range is correct before the next tap.
            LayoutRebuilder.ForceRebuildLayoutImmediate(listMessageContent);
            return true;
        }

        private bool ApplyEditableListMessageFit(float barWidth)
        {
            SetListEdgeZonesVisible(false);
            TextMeshProUGUI editorLabel = listMessageInput != null ? listMessageInput.textComponent as TextMeshProUGUI : null;
            // Measures the typed text if there is any, otherwise the placeholder, so an empty
            // editor is sized to its hint.
            TextMeshProUGUI metricLabel = !string.IsNullOrEmpty(listMessageText) ? editorLabel : listMessagePlaceholder;
            if (metricLabel == null)
            {
                return true;
            }
            StyleListMessageLabelOn(editorLabel, GameMessageBarTextFit.ScaledFontSizeMax());
            StyleListMessageLabelOn(listMessagePlaceholder, GameMessageBarTextFit.ScaledFontSizeMax());
            metricLabel.ForceMeshUpdate(true, false);
            float textWidth = metricLabel.preferredWidth;
            // The editor is never narrower than ListMessageMinEditableInnerWidth. This path always
            // reports success.
            float chipWidth = AwardsBarLayout.ListMessageChipWidth(Mathf.Max(AwardsBarLayout.ListMessageMinEditableInnerWidth, textWidth), barWidth);
            AwardsBarLayout.ApplyListMessageWidth(listMessageRect, chipWidth, barWidth);
            return true;
        }

        private void ApplySnugListMessage(float textWidth, float barWidth)
        {
            // Sizes the band to the text, with the content at least 1 wide; scrolling and edge
            // zones are turned off and the position reset.
            float chipWidth = AwardsBarLayout.ListMessageChipWidth(textWidth, barWidth);
            AwardsBarLayout.ApplyListMessageWidth(listMessageRect, chipWidth, barWidth);
            SetListEdgeZonesVisible(false);
            SetListCenterBandAnchors(false);
            float content = Mathf.Max(1f, textWidth);
            SetSizedWidth(listMessageContent, content);
            SetSizedWidth(listMessageLabelRt, content);
            listMessageScroll.horizontal = false;
            listMessageContent.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Each tap moves by a quarter of the viewport, clamped between -maxScroll and 0. Example:
        /// viewport 200 and content 500 give maxScroll 300 and a step of 50. Forward from -280
        /// clamps to -300; back from -20 clamps to 0.
        /// </summary>
        private void ScrollListMessage(bool forward)
        {
            if (listMessageScroll == null || listMessageContent == null || listMessageScroll.viewport == null)
            {
                return;
            }
            if (!listMessageScroll.horizontal)
            {
                return;
            }
            float viewportWidth = listMessageScroll.viewport.rect.width;
            float contentWidth = listMessageContent.rect.width;
            float maxScroll = Mathf.Max(0f, contentWidth - viewportWidth);
            // An overflow of 1 px or less is treated as no overflow.
            if (maxScroll <= 1f)
            {
                return;
            }
            float step = viewportWidth * 0.25f;
            Vector2 pos = listMessageContent.anchoredPosition;
            if (forward)
            {
                pos.x = Mathf.Clamp(pos.x - step, -maxScroll, 0f);
            }
            else
            {
                pos.x = Mathf.Clamp(pos.x + step, -maxScroll, 0f);
            }
            listMessageContent.anchoredPosition = pos;
            // Clears any leftover ScrollRect velocity so only the step moves the content.
            listMessageScroll.velocity = Vector2.zero;
        }

        private void SetListCenterBandAnchors(bool edgeZonesVisible)
        {
            if (listMessageScrollRt == null)
            {
                return;
            }
            // With edge zones shown, the scroll area spans 0.1 to 0.9 with no margin, matching the
            // zones' anchors; without them it spans the full width with 8 px margins.
            float xMin = edgeZonesVisible ? 0.1f : 0f;
            float xMax = 1f - xMin;
            listMessageScrollRt.anchorMin = new Vector2(xMin, 0f);
            listMessageScrollRt.anchorMax = new Vector2(xMax, 1f);
            float sideMargin = edgeZonesVisible ? 0f : 8f;
            listMessageScrollRt.offsetMin = new Vector2(sideMargin, 0f);
            listMessageScrollRt.offsetMax = new Vector2(-sideMargin, 0f);
        }

        private void SetListEdgeZonesVisible(bool visible)
        {
            if (listScrollLeftZone != null)
            {
                listScrollLeftZone.SetActive(visible);
            }
            if (listScrollRightZone != null)
            {
                listScrollRightZone.SetActive(visible);
            }
        }

        private GameObject CreateEdgeZone(
            Transform parent,
            string name,
            Vector2 anchorMin,
            Vector2 anchorMax,
            string glyph,
            UnityEngine.Events.UnityAction onClick)
        {
            // Builds an inactive tinted Button with a centered glyph; the caller's action runs on
            // click.
            GameObject zoneGo = CreateChildRect(name, parent);
            RectTransform zoneRt = zoneGo.GetComponent<RectTransform>();
            zoneRt.anchorMin = anchorMin;
            zoneRt.anchorMax = anchorMax;
            zoneRt.offsetMin = Vector2.zero;
            zoneRt.offsetMax = Vector2.zero;
            Image zoneImg = zoneGo.AddComponent<Image>();
            zoneImg.color = ListEdgeZoneTint;
            zoneImg.raycastTarget = true;
            Button zoneBtn = zoneGo.AddComponent<Button>();
            zoneBtn.targetGraphic = zoneImg;
            zoneBtn.onClick.AddListener(onClick);

            GameObject glyphGo = CreateChildRect("Glyph", zoneGo.transform);
            StretchRect(glyphGo.GetComponent<RectTransform>(), 0f, 0f, 0f, 0f);
            TextMeshProUGUI glyphLabel = glyphGo.AddComponent<TextMeshProUGUI>();
            if (glyphLabel.font == null && TMP_Settings.defaultFontAsset != null)
            {
                glyphLabel.font = TMP_Settings.defaultFontAsset;
            }
            glyphLabel.text = glyph;
            // Glyph size is scaled from a base of 22.
            glyphLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(22f);
            glyphLabel.color = AwardsBarLayout.ListMessageColor;
            glyphLabel.alignment = TextAlignmentOptions.Center;
            glyphLabel.raycastTarget = false;

            zoneGo.SetActive(false);
            return zoneGo;
        }

        private static GameObject CreateChildRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // Layer 5 is Unity's UI layer.
            go.layer = 5;
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Stretches to the parent with insets. Right and top are passed as positive values and
        /// negated into offsetMax.
        /// </summary>
        private static void StretchRect(RectTransform rt, float left, float bottom, float right, float top)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        private static void SetSizedWidth(RectTransform rt, float width)
        {
            if (rt == null)
            {
                return;
            }
            // Width is at least 1 and set relative to the current anchors; on the left-pivoted
            // rects used here it grows to the right.
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(1f, width));
        }
    }
}
