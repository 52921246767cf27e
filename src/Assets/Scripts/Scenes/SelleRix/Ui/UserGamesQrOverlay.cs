/*
 * Shows a texture fullscreen on a white backdrop above the rest of the UI, with a one-line caption
 * under it, and hides it again on any tap. The overlay hierarchy is built lazily on the first Show
 * and reused after that. Sizes and offsets come from UserGamesQrOverlayLayout and are recomputed
 * from the current Screen size on every Show. The overlay takes ownership of the texture passed to
 * Show: it destroys it on Hide, or when Show is called again with a different texture. The nested
 * QrOverlayClickBridge on the backdrop routes clicks back to Hide.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Fullscreen in-canvas QR display with a caption below the code. Tap anywhere to hide it and return to the user-games UI.
    /// The overlay is built once and reused; hiding releases the shown texture.
    /// </summary>
    public sealed class UserGamesQrOverlay
    {
        /// <summary>
        /// Transform that the overlay root is parented under. It is fixed at construction and first
        /// used when EnsureBuilt runs.
        /// </summary>
        private readonly Transform parent;
        private GameObject rootGo;
        private RawImage qrImage;
        private TextMeshProUGUI urlLabel;
        /// <summary>
        /// The texture currently on screen. The overlay destroys it on Hide, or when Show is given
        /// a different texture.
        /// </summary>
        private Texture2D ownedTexture;
        private bool built;

        public UserGamesQrOverlay(Transform parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// False before the first Show, because rootGo is still null then.
        /// </summary>
        public bool IsVisible => rootGo != null && rootGo.activeSelf;

        public void Show(Texture2D texture, string url = null)
        {
            EnsureBuilt();
            // Passing the same texture again keeps it alive; only a different texture causes the
            // previous one to be destroyed.
            if (ownedTexture != null && ownedTexture != texture)
            {
                Object.Destroy(ownedTexture);
                ownedTexture = null;
            }
            ownedTexture = texture;
            if (qrImage != null)
            {
                qrImage.texture = texture;
                // Recomputed on each Show so the layout follows the current Screen size, not the
                // size at build time. Example at 1080x1920: display 1080*0.96 = 1036.8, image
                // 808.704 square, centre lifted by 228.096*0.35 = 79.8336.
                float displaySize = UserGamesQrOverlayLayout.QrDisplaySize(Screen.width, Screen.height);
                float qrImageSize = displaySize * UserGamesQrOverlayLayout.QrImageFractionOfDisplay;
                var rt = qrImage.rectTransform;
                rt.sizeDelta = new Vector2(qrImageSize, qrImageSize);
                rt.anchoredPosition = new Vector2(0f, UserGamesQrOverlayLayout.QrVerticalOffset(displaySize));
            }
            if (urlLabel != null)
            {
                QrCaptionImageBuilder.ConfigureSingleLineCaption(
                    urlLabel,
                    url,
                    UserGamesQrOverlayLayout.CaptionFontSize,
                    UserGamesQrOverlayLayout.CaptionMinFontSize);
                float displaySize = UserGamesQrOverlayLayout.QrDisplaySize(Screen.width, Screen.height);
                // Show sets the caption width to 1.5 times the display size, for example 1555.2 at
                // a 1080-pixel short side. This replaces the build-time width.
                float lblW = displaySize * UserGamesQrOverlayLayout.CaptionWidthFactor;
                float lblH = UserGamesQrOverlayLayout.CaptionHeight(displaySize);
                var rt = urlLabel.rectTransform;
                rt.sizeDelta = new Vector2(lblW, lblH);
                // At 1080x1920 the caption top sits at 79.8336 - 404.352 - 8 = -332.5184, which is
                // 8 units below the QR image's bottom edge.
                rt.anchoredPosition = new Vector2(0f, UserGamesQrOverlayLayout.CaptionVerticalOffset(displaySize));
            }
            // Activated only after the texture, caption and geometry are set.
            rootGo.SetActive(true);
        }

        /// <summary>
        /// Every step is null-checked, so calling Hide before the first Show does nothing.
        /// </summary>
        public void Hide()
        {
            if (rootGo != null)
                rootGo.SetActive(false);
            if (ownedTexture != null)
            {
                // Destroys the texture that the caller passed to Show, so the caller must not use
                // it after hiding.
                Object.Destroy(ownedTexture);
                ownedTexture = null;
            }
            if (qrImage != null)
                qrImage.texture = null;
            if (urlLabel != null)
                urlLabel.text = "";
        }

        private void EnsureBuilt()
        {
            if (built)
                return;
            // Set before building, so later calls return early even if construction is reentered.
            built = true;
            rootGo = new GameObject("UserGamesQrOverlay", typeof(RectTransform));
            // worldPositionStays is false, so the new RectTransform takes its layout from the
            // local values set below.
            rootGo.transform.SetParent(parent, false);
            var rootRt = rootGo.GetComponent<RectTransform>();
            // Zero offsets with full anchors stretch the root over the whole parent rect.
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;
            // Own nested canvas with override sorting so the overlay draws above the surrounding UI.
            var nestedCanvas = rootGo.AddComponent<Canvas>();
            nestedCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            nestedCanvas.overrideSorting = true;
            nestedCanvas.sortingOrder = UserGamesQrOverlayLayout.OverlaySortingOrder;
            var scaler = rootGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Portrait reference resolution. Match 0.5 weighs width and height equally when the
            // canvas scales.
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;
            // Without a raycaster on this nested canvas, the backdrop would receive no pointer
            // clicks.
            rootGo.AddComponent<GraphicRaycaster>();
            // White, opaque, raycast-blocking backdrop: hides everything under it
            // and dismisses (Hide) on tap anywhere.
            var panelImage = rootGo.AddComponent<Image>();
            panelImage.color = Color.white;
            // The backdrop catches every tap. This blocks the UI beneath it and delivers the click
            // to the bridge.
            panelImage.raycastTarget = true;
            rootGo.AddComponent<QrOverlayClickBridge>().Owner = this;
            var qrGo = new GameObject("QrImage", typeof(RectTransform));
            qrGo.transform.SetParent(rootGo.transform, false);
            var qrRt = qrGo.GetComponent<RectTransform>();
            qrRt.anchorMin = new Vector2(0.5f, 0.5f);
            qrRt.anchorMax = new Vector2(0.5f, 0.5f);
            qrRt.pivot = new Vector2(0.5f, 0.5f);
            float displaySize = UserGamesQrOverlayLayout.QrDisplaySize(Screen.width, Screen.height);
            float qrImageSize = displaySize * UserGamesQrOverlayLayout.QrImageFractionOfDisplay;
            qrRt.sizeDelta = new Vector2(qrImageSize, qrImageSize);
            qrRt.anchoredPosition = new Vector2(0f, UserGamesQrOverlayLayout.QrVerticalOffset(displaySize));
            qrImage = qrGo.AddComponent<RawImage>();
            // Taps on the QR image fall through to the backdrop, so they still dismiss the
            // overlay.
            qrImage.raycastTarget = false;
            qrImage.color = Color.white;
            var labelGo = new GameObject("UrlLabel", typeof(RectTransform));
            labelGo.transform.SetParent(rootGo.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = new Vector2(0.5f, 0.5f);
            labelRt.anchorMax = new Vector2(0.5f, 0.5f);
            // A top-centre pivot makes anchoredPosition.y set the caption's top edge.
            labelRt.pivot = new Vector2(0.5f, 1f);
            float lblWidth = displaySize;
            float lblHeight = UserGamesQrOverlayLayout.CaptionHeight(displaySize);
            labelRt.sizeDelta = new Vector2(lblWidth, lblHeight);
            labelRt.anchoredPosition = new Vector2(0f, UserGamesQrOverlayLayout.CaptionVerticalOffset(displaySize));
            urlLabel = labelGo.AddComponent<TextMeshProUGUI>();
            QrCaptionImageBuilder.ConfigureSingleLineCaption(
                urlLabel,
                "",
                UserGamesQrOverlayLayout.CaptionFontSize,
                UserGamesQrOverlayLayout.CaptionMinFontSize);
            // Starts hidden; only Show activates it.
            rootGo.SetActive(false);
        }

        private sealed class QrOverlayClickBridge : MonoBehaviour, IPointerClickHandler
        {
            public UserGamesQrOverlay Owner;

            public void OnPointerClick(PointerEventData eventData)
            {
                // Null-conditional, so a bridge with no Owner ignores the click.
                Owner?.Hide();
            }
        }
    }
}
