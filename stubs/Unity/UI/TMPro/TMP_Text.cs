// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text and its settings; nothing is drawn. Sizes are a deterministic estimate: each visible character
    /// is 0.5 x fontSize wide, each line 1.2 x fontSize high; wrapping (when on) breaks lines at the rect width.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharWidthFactor = 0.5f;
        internal const float LineHeightFactor = 1.2f;

        [System.NonSerialized] private TMP_TextInfo m_textInfo;
        [System.NonSerialized] private string m_parsedText;
        [System.NonSerialized] private bool m_parsedRich;
        private Material m_sharedMaterial;

        protected override void Awake()
        {
            base.Awake();
            if (font == null)
                font = TMP_Settings.defaultFontAsset;
        }

        public virtual string text { get; set; } = string.Empty;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public bool richText { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        /// <summary>Left, top, right, bottom.</summary>
        public Vector4 margin { get; set; }
        public bool extraPadding { get; set; }

        /// <summary>Its own material if set, else the font's.</summary>
        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (font != null ? font.material : null); }
            set { m_sharedMaterial = value; }
        }

        /// <summary>Parsed characters and links of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    m_textInfo = new TMP_TextInfo(this);
                if (m_parsedText != text || m_parsedRich != richText)
                {
                    m_textInfo.Parse(text, richText);
                    m_parsedText = text;
                    m_parsedRich = richText;
                }
                return m_textInfo;
            }
        }

        /// <summary>
        /// Empty, unlike TextMeshPro, where this rebuilds the mesh and refreshes textInfo; here
        /// both arguments are ignored, and textInfo reparses by itself once text or richText has
        /// changed.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>
        /// Empty, unlike TextMeshPro, where this pushes edited vertex data to the mesh; the stub
        /// has no mesh.
        /// </summary>
        public virtual void UpdateVertexData()
        {
        }

        // ---------- size estimate ----------

        private string VisibleText(string source)
        {
            var info = new TMP_TextInfo(this);
            info.Parse(source, richText);
            return info.visibleText;
        }

        /// <summary>
        /// The estimate always uses fontSize, unlike TextMeshPro, where enableAutoSizing picks a
        /// size between fontSizeMin and fontSizeMax; font style and the font's own glyph widths
        /// play no part here.
        /// </summary>
        internal float CharWidth => Mathf.Max(0f, fontSize) * CharWidthFactor;

        internal float LineHeight => Mathf.Max(0f, fontSize) * LineHeightFactor;

        /// <summary>Lines of the visible text; wrapped at width (characters per line) when wrapping is on and width &gt; 0.</summary>
        internal List<string> LayoutLines(string visible, float width)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(visible))
                return lines;
            int perLine = int.MaxValue;
            if (textWrappingMode != TextWrappingModes.NoWrap && width > 0f && CharWidth > 0f)
                perLine = Mathf.Max(1, Mathf.FloorToInt(width / CharWidth + 0.0001f));
            foreach (string paragraph in visible.Split('\n'))
            {
                string rest = paragraph;
                while (rest.Length > perLine)
                {
                    lines.Add(rest.Substring(0, perLine));
                    rest = rest.Substring(perLine);
                }
                lines.Add(rest);
            }
            return lines;
        }

        private Vector2 Measure(string source, float width)
        {
            float innerWidth = width > 0f ? Mathf.Max(0f, width - margin.x - margin.z) : 0f;
            List<string> lines = LayoutLines(VisibleText(source), innerWidth);
            float longest = 0f;
            foreach (string line in lines)
                longest = Mathf.Max(longest, line.Length * CharWidth);
            float w = lines.Count == 0 ? 0f : longest + margin.x + margin.z;
            float h = lines.Count == 0 ? 0f : lines.Count * LineHeight + margin.y + margin.w;
            return new Vector2(w, h);
        }

        /// <summary>Width unwrapped, height wrapped at the given width.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            Vector2 unwrapped = Measure(text, 0f);
            Vector2 wrapped = Measure(text, width);
            return new Vector2(unwrapped.x, wrapped.y);
        }

        public virtual float preferredWidth => Measure(text, 0f).x;

        public virtual float preferredHeight
        {
            get
            {
                RectTransform rt = rectTransform;
                return Measure(text, rt != null ? rt.rect.width : 0f).y;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>World-space text (board cells): a renderer sorting order besides the text settings.</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// Index of the link under a screen point, or -1, using the same estimate as the sizes: lines from
        /// the top of the rect (inside the margins), characters from the left, right or centre per alignment.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null)
                return -1;
            TMP_TextInfo info = text.textInfo;
            if (info.linkCount == 0 || text.CharWidth <= 0f || text.LineHeight <= 0f)
                return -1;
            RectTransform rt = text.rectTransform;
            Vector2 local;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out local))
                return -1;
            Rect r = rt.rect;
            Vector4 m = text.margin;
            float left = r.xMin + m.x;
            float right = r.xMax - m.z;
            float top = r.yMax - m.y;
            float innerWidth = Mathf.Max(0f, right - left);
            List<string> lines = text.LayoutLines(info.visibleText, innerWidth);

            int row = Mathf.FloorToInt((top - local.y) / text.LineHeight);
            if (row < 0 || row >= lines.Count)
                return -1;

            TextAlignmentOptions a = text.alignment;
            float lineWidth = lines[row].Length * text.CharWidth;
            float start = a == TextAlignmentOptions.Top || a == TextAlignmentOptions.Center || a == TextAlignmentOptions.Midline
                ? left + (innerWidth - lineWidth) * 0.5f
                : a == TextAlignmentOptions.Right ? right - lineWidth : left;
            int column = Mathf.FloorToInt((local.x - start) / text.CharWidth);
            if (column < 0 || column >= lines[row].Length)
                return -1;

            int index = column;
            int paragraphIndex = 0;
            for (int i = 0; i < row; i++)
            {
                index += lines[i].Length;
                // A wrapped line continues its paragraph; a paragraph end consumes the '\n'.
                if (IsParagraphEnd(lines, i, info.visibleText, ref paragraphIndex))
                    index += 1;
            }

            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (index >= link.linkTextfirstCharacterIndex && index < link.linkTextfirstCharacterIndex + link.linkTextLength)
                    return i;
            }
            return -1;
        }

        private static bool IsParagraphEnd(List<string> lines, int lineIndex, string visible, ref int position)
        {
            position += lines[lineIndex].Length;
            if (position < visible.Length && visible[position] == '\n')
            {
                position += 1;
                return true;
            }
            return false;
        }
    }
}
