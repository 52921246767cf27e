// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Top = 0x102,
        Left = 0x201,
        Center = 0x202,
        Right = 0x204,
        MidlineLeft = 0x2001,
        Midline = 0x2002
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        Strikethrough = 0x40
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }
}
