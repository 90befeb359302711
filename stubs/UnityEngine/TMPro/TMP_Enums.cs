// Stand-in for TextMeshPro's text enums (TMPro): FontStyles, TextAlignmentOptions, TextOverflowModes, TextWrappingModes.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10,
        SmallCaps = 0x20, Strikethrough = 0x40,
    }

    // TMP values: horizontal (Left 0x1, Center 0x2, Right 0x4) | vertical (Top 0x100, Middle 0x200, Midline 0x1000).
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104,
        Left = 0x201, Center = 0x202, Right = 0x204,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004,
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
}
