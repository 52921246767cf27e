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
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        internal const float CharWidthFactor = 0.5f;
        internal const float LineHeightFactor = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected Vector4 m_margin = Vector4.zero;
        [SerializeField] protected bool m_enableExtraPadding;

        [System.NonSerialized] private TMP_TextInfo m_textInfo;
        [System.NonSerialized] private string m_parsedText;
        [System.NonSerialized] private bool m_parsedRich;

        protected override void Awake()
        {
            base.Awake();
            if (m_fontAsset == null)
                m_fontAsset = TMP_Settings.defaultFontAsset;
        }

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public float fontSizeMin
        {
            get { return m_fontSizeMin; }
            set { m_fontSizeMin = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public Color32 faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public TextWrappingModes textWrappingMode
        {
            get { return m_TextWrappingMode; }
            set { m_TextWrappingMode = value; }
        }

        /// <summary>Left, top, right, bottom.</summary>
        public Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public bool extraPadding
        {
            get { return m_enableExtraPadding; }
            set { m_enableExtraPadding = value; }
        }

        /// <summary>Parsed characters and links of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    m_textInfo = new TMP_TextInfo(this);
                if (m_parsedText != m_text || m_parsedRich != m_isRichText)
                {
                    m_textInfo.Parse(m_text, m_isRichText);
                    m_parsedText = m_text;
                    m_parsedRich = m_isRichText;
                }
                return m_textInfo;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            TMP_TextInfo info = textInfo;
        }

        public virtual void UpdateVertexData()
        {
        }

        // ---------- size estimate ----------

        private string VisibleText(string source)
        {
            var info = new TMP_TextInfo(this);
            info.Parse(source, m_isRichText);
            return info.visibleText;
        }

        internal float CharWidth => Mathf.Max(0f, m_fontSize) * CharWidthFactor;

        internal float LineHeight => Mathf.Max(0f, m_fontSize) * LineHeightFactor;

        /// <summary>Lines of the visible text; wrapped at width (characters per line) when wrapping is on and width &gt; 0.</summary>
        internal List<string> LayoutLines(string visible, float width)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(visible))
                return lines;
            int perLine = int.MaxValue;
            if (m_TextWrappingMode != TextWrappingModes.NoWrap && width > 0f && CharWidth > 0f)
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
            float innerWidth = width > 0f ? Mathf.Max(0f, width - m_margin.x - m_margin.z) : 0f;
            List<string> lines = LayoutLines(VisibleText(source), innerWidth);
            float longest = 0f;
            foreach (string line in lines)
                longest = Mathf.Max(longest, line.Length * CharWidth);
            float w = lines.Count == 0 ? 0f : longest + m_margin.x + m_margin.z;
            float h = lines.Count == 0 ? 0f : lines.Count * LineHeight + m_margin.y + m_margin.w;
            return new Vector2(w, h);
        }

        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return GetPreferredValues(m_text, width, height);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return GetPreferredValues(text, 0f, 0f);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            Vector2 unwrapped = Measure(text, 0f);
            Vector2 wrapped = Measure(text, width);
            return new Vector2(unwrapped.x, wrapped.y);
        }

        public virtual float preferredWidth => Measure(m_text, 0f).x;

        public virtual float preferredHeight
        {
            get
            {
                RectTransform rt = rectTransform;
                return Measure(m_text, rt != null ? rt.rect.width : 0f).y;
            }
        }

        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>World-space text (board cells): a renderer sorting order besides the text settings.</summary>
    public class TextMeshPro : TMP_Text
    {
        [SerializeField] private int m_SortingOrder;

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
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

            int horizontal = (int)text.alignment & 0xFF;
            float lineWidth = lines[row].Length * text.CharWidth;
            float start = horizontal == 0x02 ? left + (innerWidth - lineWidth) * 0.5f
                : horizontal == 0x04 ? right - lineWidth : left;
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
