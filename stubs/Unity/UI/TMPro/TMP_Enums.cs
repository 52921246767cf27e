// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        Left,
        Center,
        Right,
        MidlineLeft,
        Midline
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikethrough = 8
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }
}
