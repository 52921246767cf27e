// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
using System.Collections.Generic;
using System.Text;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }
    }

    /// <summary>What the text holds after parsing: visible characters and links (no glyph geometry).</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        /// <summary>The visible characters (tags removed when rich text is on, &lt;br&gt; as a line break).</summary>
        internal string visibleText = string.Empty;

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        internal void Parse(string text, bool richText)
        {
            text = text ?? string.Empty;
            var visible = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (richText && ch == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tag = text.Substring(i + 1, close - i - 1).Trim();
                        string lower = tag.ToLowerInvariant();
                        if (lower.StartsWith("link="))
                        {
                            var info = new TMP_LinkInfo();
                            info.textComponent = textComponent;
                            info.linkId = tag.Substring(5).Trim().Trim('"', '\'');
                            info.linkTextfirstCharacterIndex = visible.Length;
                            links.Add(info);
                            openLink = links.Count - 1;
                        }
                        else if (lower == "/link")
                        {
                            CloseLink(links, openLink, visible);
                            openLink = -1;
                        }
                        else if (lower == "br")
                        {
                            visible.Append('\n');
                        }
                        // Any tag between angle brackets is dropped from the visible text, known
                        // or not, unlike TextMeshPro, which shows a tag it does not recognise as
                        // plain text; only link, /link and br have an effect here.
                        i = close;
                        continue;
                    }
                }
                visible.Append(ch);
            }
            CloseLink(links, openLink, visible);
            visibleText = visible.ToString();
            characterCount = visibleText.Length;
            linkInfo = links.ToArray();
            linkCount = linkInfo.Length;
        }

        private static void CloseLink(List<TMP_LinkInfo> links, int index, StringBuilder visible)
        {
            if (index < 0)
                return;
            TMP_LinkInfo info = links[index];
            info.linkTextLength = visible.Length - info.linkTextfirstCharacterIndex;
            info.linkText = visible.ToString(info.linkTextfirstCharacterIndex, info.linkTextLength);
            links[index] = info;
        }
    }
}
