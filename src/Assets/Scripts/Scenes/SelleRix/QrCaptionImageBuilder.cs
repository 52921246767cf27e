/*
 * Builds one texture with a QR code on top and its URL drawn as a single line beneath it. The URL
 * is drawn off-screen by a throwaway camera and canvas, read back to CPU pixels, then copied into
 * a white buffer under the QR. All sizes are multiplied by SuperSample before layout. If the
 * caption step throws, the plain QR texture is returned instead. Every temporary object is
 * destroyed before returning, and the caller owns the texture that is returned.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Util.Qr;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Single <see cref="Texture2D"/> for the pressable QR: the QR modules and the URL on one line below the code.
    /// Caption is rendered with a <see cref="TextMeshProUGUI"/> via a temporary <see cref="Canvas"/> + orthographic <see cref="Camera"/>,
    /// then composited on CPU.
    /// </summary>
    public static class QrCaptionImageBuilder
    {
        /// <summary>
        /// Passed to QrCodeTextureFactory as the pixel size of one QR module.
        /// </summary>
        public const int DefaultPixelsPerModule = 12;

        /// <summary>Caption type size.</summary>
        public const int CaptionFontSize = 34;

        /// <summary>Floor size when auto-sizing so the URL stays on one line.</summary>
        public const int CaptionMinFontSize = 14;

        /// <summary>Caption strip height.</summary>
        public const int CaptionAreaHeight = 52;

        /// <summary>Inset from X edges for caption <see cref="RectTransform"/>.</summary>
        public const int SidePad = 24;

        /// <summary>
        /// Vertical space between the bottom of the QR and the top of the caption strip.
        /// </summary>
        public const int Gap = 12;

        /// <summary>Render scale applied to the caption and layout sizes.</summary>
        public const int SuperSample = 2;

        /// <summary>Caption strip width cap = this × encoded QR pixel width.</summary>
        public const float MaxCaptionWidthFactor = 1.5f;

        /// <summary>
        /// A blank or whitespace URL skips the caption. On success the QR-only texture is destroyed
        /// because the composite replaces it. On an exception it is kept and returned.
        /// </summary>
        public static Texture2D Create(QrMatrix matrix, string url, int pixelsPerModule = DefaultPixelsPerModule)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            Texture2D qr = QrCodeTextureFactory.Create(matrix, pixelsPerModule);
            if (string.IsNullOrWhiteSpace(url))
            {
                return qr;
            }

            Texture2D composite = null;
            try
            {
                composite = Composite(qr, url.Trim());
            }
            catch (Exception ex)
            {
                Debug.LogWarning("QR caption compose failed; using QR only. " + ex.Message);
            }

            if (composite != null)
            {
                UnityEngine.Object.DestroyImmediate(qr);
                return composite;
            }

            return qr;
        }

        /// <summary>Stacks QR over a TMPro caption strip rendered off-screen.</summary>
        private static Texture2D Composite(Texture2D qr, string url)
        {
            int ss = SuperSample;
            int sidePad = SidePad * ss;
            int gap = Gap * ss;
            int capH = CaptionAreaHeight * ss;
            int fontSize = CaptionFontSize * ss;
            int minFontSize = CaptionMinFontSize * ss;

            int qrW = qr.width;
            // For a 300 px QR, maxCapW is 450. Taking the Max and then the Min with maxCapW sets
            // cw to 450, and the check after that raises it to qrW if the factor leaves it
            // narrower.
            int maxCapW = Mathf.CeilToInt(qrW * MaxCaptionWidthFactor);
            int cw = Mathf.Max(qrW + sidePad * 2, maxCapW);
            cw = Mathf.Min(cw, maxCapW);
            if (cw < qrW)
            {
                cw = qrW;
            }

            // Top pad, QR, gap, caption and bottom pad. With SuperSample 2 and a 300 px QR:
            // 48+300+24+104+48 = 524.
            int ch = sidePad + qrW + gap + capH + sidePad;
            Color32 white = new Color32(255, 255, 255, 255);
            // Row-major buffer with row 0 at the bottom, matching Texture2D pixel order. It is
            // pre-filled white so padding and skipped caption pixels stay white.
            Color32[] comp = new Color32[cw * ch];
            for (int i = 0; i < comp.Length; i++)
            {
                comp[i] = white;
            }

            int qrX = (cw - qrW) / 2;
            // Places the QR under the top pad. In the 524 px example it starts at row 176, and qrX
            // centres it at (450−300)/2 = 75. The copy loops treat the QR as square, using qrW for
            // both sides.
            int qrYFromBottom = ch - sidePad - qrW;
            Color32[] qrPx = qr.GetPixels32();
            for (int y = 0; y < qrW; y++)
            {
                int dst = (qrYFromBottom + y) * cw;
                int src = y * qrW;
                for (int x = 0; x < qrW; x++)
                {
                    comp[dst + qrX + x] = qrPx[src + x];
                }
            }

            Texture2D cap = RenderCaptionStrip(url, cw, capH, sidePad, fontSize, minFontSize);
            try
            {
                Color32[] capPx = cap.GetPixels32();
                // Resolves to sidePad, for example 176−24−104 = 48, so the caption sits just above
                // the bottom pad.
                int capBottomY = qrYFromBottom - gap - capH;
                for (int y2 = 0; y2 < capH; y2++)
                {
                    int dst2 = (capBottomY + y2) * cw;
                    int src2 = y2 * cw;
                    for (int x2 = 0; x2 < cw; x2++)
                    {
                        Color32 c = capPx[src2 + x2];
                        // Near-white pixels are left out, so only the text and its antialiased
                        // edges overwrite the white buffer.
                        if (c.r >= 250 && c.g >= 250 && c.b >= 250)
                        {
                            continue;
                        }

                        comp[dst2 + x2] = c;
                    }
                }
            }
            finally
            {
                // Runs even if the copy throws, so the temporary caption texture is never left
                // behind.
                UnityEngine.Object.DestroyImmediate(cap);
            }

            Texture2D tex = new Texture2D(cw, ch, TextureFormat.RGB24, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "QrCodeWithCaption";
            tex.SetPixels32(comp);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Renders string caption to a small RGB texture via Canvas + TMPro.
        /// The temporary camera and canvas objects are destroyed after readback.
        /// </summary>
        private static Texture2D RenderCaptionStrip(string url, int width, int height, int sidePad, int fontSize, int minFontSize)
        {
            // The canvas root and the camera are separate objects so the finally block can destroy
            // both.
            GameObject root = new GameObject("QrCaptionStrip");
            GameObject camGo = new GameObject("QrCaptionStripCam");
            RenderTexture rt = null;
            try
            {
                Camera cam = camGo.AddComponent<Camera>();
                cam.orthographic = true;
                // With the height halved as the orthographic size and the aspect matching the
                // strip, the camera view covers exactly width×height of the render target.
                cam.orthographicSize = height * 0.5f;
                cam.aspect = (float)width / height;
                cam.nearClipPlane = 0.01f;
                cam.farClipPlane = 100f;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = Color.white;
                cam.allowHDR = false;
                cam.allowMSAA = true;
                // Disabled so the camera draws only through the explicit Render call below, not in
                // the normal frame loop.
                cam.enabled = false;
                cam.transform.position = new Vector3(0f, 0f, -10f);

                // A 24-bit depth buffer and 4× MSAA give smoother glyph edges before the readback.
                rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                rt.antiAliasing = 4;
                rt.filterMode = FilterMode.Bilinear;
                rt.Create();
                cam.targetTexture = rt;

                Canvas canvas = root.AddComponent<Canvas>();
                // The canvas is drawn by the private camera, so its pixel size follows the render
                // target. ConstantPixelSize at factor 1 keeps the font sizes in target pixels.
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = cam;
                canvas.planeDistance = 1f;
                canvas.pixelPerfect = true;

                CanvasScaler scaler = root.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                scaler.scaleFactor = 1f;

                RectTransform rootRt = root.GetComponent<RectTransform>();
                rootRt.sizeDelta = new Vector2(width, height);

                // A white background image stretched over the whole strip, so the cleared area and
                // the text backdrop read as white.
                Image bg = CreateUiChild<Image>(root.transform, "Bg");
                Stretch(bg.rectTransform);
                bg.color = Color.white;

                TextMeshProUGUI label = CreateUiChild<TextMeshProUGUI>(root.transform, "Url");
                RectTransform textRt = label.rectTransform;
                Stretch(textRt);
                // Indents the text from both sides by the scaled pad. Auto-sizing fits the URL
                // into the width that is left.
                textRt.offsetMin = new Vector2(sidePad, 0f);
                textRt.offsetMax = new Vector2(-sidePad, 0f);

                ConfigureSingleLineCaption(label, url, fontSize, minFontSize);
                // Replaces the Center alignment set in ConfigureSingleLineCaption, keeping the
                // text centred horizontally while centring it vertically on the midline.
                label.alignment = TextAlignmentOptions.Midline;

                // Layout and the TMPro mesh are built now, so the manual render in this frame
                // draws current text.
                Canvas.ForceUpdateCanvases();
                label.ForceMeshUpdate();
                cam.Render();

                // ReadPixels reads from the active render target, so the previous target is saved
                // and restored afterwards.
                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = rt;
                Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
                tex.Apply(false, false);
                RenderTexture.active = prev;
                return tex;
            }
            finally
            {
                // Releases the render target and destroys the camera and canvas objects on every
                // exit path, including exceptions. Only the read-back texture survives.
                if (rt != null)
                {
                    rt.Release();
                    UnityEngine.Object.DestroyImmediate(rt);
                }

                UnityEngine.Object.DestroyImmediate(camGo);
                UnityEngine.Object.DestroyImmediate(root);
            }
        }

        /// <summary>
        /// One-line black caption that shrinks (auto) to stay on one line.
        /// </summary>
        public static void ConfigureSingleLineCaption(TextMeshProUGUI label, string url, float fontSize, float minFontSize)
        {
            // A null label is ignored, and a null URL becomes empty text.
            if (label == null)
            {
                return;
            }

            label.text = url ?? "";
            label.color = Color.black;
            label.alignment = TextAlignmentOptions.Center;
            // No wrapping and auto-size between minFontSize and fontSize shrink a long URL rather
            // than breaking it. With Overflow mode, text that still doesn't fit at the minimum
            // size spills past the rect.
            label.overflowMode = TextOverflowModes.Overflow;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.raycastTarget = false;
            label.enableAutoSizing = true;
            label.fontSizeMin = minFontSize;
            label.fontSizeMax = fontSize;
            label.fontSize = fontSize;
        }

        private static T CreateUiChild<T>(Transform parent, string name) where T : Component
        {
            // RectTransform and CanvasRenderer are present from creation so the UI graphic added
            // next renders. Passing false to SetParent keeps local layout values.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        private static void Stretch(RectTransform rt)
        {
            // Anchors span the whole parent and the offsets are zero, so the element fills its
            // parent exactly. Callers then inset the offsets as needed.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
