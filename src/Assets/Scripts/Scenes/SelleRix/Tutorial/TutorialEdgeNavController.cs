/*
 * Builds and reuses an overlay on a menu canvas with two edge buttons that move the tutorial
 * session to the previous or next chapter. EnsureOn finds the overlay among the canvas's
 * descendants or builds it through BuildButton. It then rebinds the session and the showButtons
 * flag, refreshes the labels and leaves the overlay hidden. SetPersistentVisible shows it only
 * when both its argument and showButtons are true, and Hide turns it off regardless. The click
 * handlers read nav.session at click time, so a rebind on reuse redirects the existing buttons.
 */
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Previous/next chapter buttons at the left and right screen edges of the menu canvas.
    /// Shown while the tutorial waits at a chapter break (BLKSEP).
    /// </summary>
    public sealed class TutorialEdgeNavController : MonoBehaviour
    {
        // The labels are glyphs, the same in every language.
        private const string PreviousGlyph = "<";
        private const string NextGlyph = ">";
        private const float GlyphFontSize = 40f;

        private TutorialSessionController session;
        private bool showButtons;
        private TextMeshProUGUI previousLabel;
        private TextMeshProUGUI nextLabel;

        public static TutorialEdgeNavController EnsureOn(
            RectTransform menuCanvas, TutorialSessionController session, bool showButtons)
        {
            if (menuCanvas == null)
                return null;

            // Passing true includes inactive objects. Every call ends by deactivating the overlay,
            // so without it a later call would miss the hidden instance and build a second one.
            TutorialEdgeNavController nav = menuCanvas.GetComponentInChildren<TutorialEdgeNavController>(true);
            if (nav == null)
            {
                // Stretch anchors with zero offsets make the overlay fill the canvas, so the
                // button anchors below are fractions of the whole canvas.
                GameObject go = new GameObject("TutorialEdgeNav", typeof(RectTransform));
                go.transform.SetParent(menuCanvas, false);
                RectTransform rect = go.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                nav = go.AddComponent<TutorialEdgeNavController>();
                // An x range of 0 to 0.12, and of 0.88 to 1 for the next button, gives each button
                // the outer 12 % of the width. The ?. makes a click do nothing while no session is
                // bound.
                nav.previousLabel = nav.BuildButton("Previous", 0f, 0.12f, () => nav.session?.PreviousChapter());
                nav.nextLabel = nav.BuildButton("Next", 0.88f, 1f, () => nav.session?.NextChapter());
            }

            // This also runs for a found overlay, so the latest caller's session and flag replace
            // the earlier ones.
            nav.session = session;
            nav.showButtons = showButtons;
            nav.ApplyLocalizedLabels();
            // The overlay is always hidden on return; a caller must call
            // SetPersistentVisible(true) to show it.
            nav.gameObject.SetActive(false);
            return nav;
        }

        public void SetPersistentVisible(bool visible)
        {
            bool show = visible && showButtons;
            if (gameObject.activeSelf == show)
                return;
            gameObject.SetActive(show);
            // Moving to the last sibling draws the overlay above the canvas's other children and
            // lets it take pointer hits first. Because of the early return above, this happens
            // only when the overlay turns on.
            if (show)
                transform.SetAsLastSibling();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ApplyLocalizedLabels()
        {
            if (previousLabel != null)
            {
                previousLabel.text = PreviousGlyph;
                previousLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(GlyphFontSize);
            }
            if (nextLabel != null)
            {
                nextLabel.text = NextGlyph;
                nextLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(GlyphFontSize);
            }
        }

        private TextMeshProUGUI BuildButton(string name, float fromX, float toX, UnityEngine.Events.UnityAction onClick)
        {
            GameObject buttonGO = new GameObject(name, typeof(RectTransform));
            buttonGO.transform.SetParent(transform, false);
            RectTransform rect = buttonGO.GetComponent<RectTransform>();
            // Between the bottom text bar (to 29 %) and the top text bar (from 79 %).
            rect.anchorMin = new Vector2(fromX, 0.46f);
            rect.anchorMax = new Vector2(toX, 0.54f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image image = buttonGO.AddComponent<Image>();
            // A white base lets the Button's colour-tint transition show the theme colours
            // unchanged, because the tint multiplies the graphic's colour.
            image.color = Color.white;
            Button button = buttonGO.AddComponent<Button>();
            button.targetGraphic = image;
            ColorBlock colors = button.colors;
            colors.normalColor = SelleRixUiTheme.TutorialNavButton;
            colors.highlightedColor = SelleRixUiTheme.TutorialNavButtonHover;
            colors.pressedColor = SelleRixUiTheme.TutorialNavButtonPressed;
            // Selected uses the normal colour, so the button does not keep a highlighted look
            // after a click leaves it selected.
            colors.selectedColor = SelleRixUiTheme.TutorialNavButton;
            colors.disabledColor = SelleRixUiTheme.TutorialNavButtonDisabled;
            button.colors = colors;
            button.onClick.AddListener(onClick);

            GameObject labelGO = new GameObject("Label", typeof(RectTransform));
            labelGO.transform.SetParent(buttonGO.transform, false);
            RectTransform labelRect = labelGO.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = Vector2.zero;
            labelRect.offsetMax = Vector2.zero;
            TextMeshProUGUI label = labelGO.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.fontStyle = FontStyles.Bold;
            label.color = SelleRixUiTheme.ButtonText;
            label.raycastTarget = false;
            return label;
        }
    }
}
