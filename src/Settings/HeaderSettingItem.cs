using TMPro;
using UnityEngine;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    /// <summary>
    /// A TextSettingItem pre-styled as a section header
    /// (gold/amber color by default, centered, taller row).
    /// </summary>
    public class HeaderSettingItem : TextSettingItem
    {
        /// <summary>Default gold/amber color for section headers, used when the hex color cannot be parsed.</summary>
        public static readonly Color DefaultHeaderColor = new Color(0.95f, 0.85f, 0.45f, 1f);

        /// <summary>
        /// An unparsable hex string falls back to DefaultHeaderColor. Fixed choices: normal weight,
        /// centered text and a 52-unit row instead of the text default of 38.
        /// </summary>
        public HeaderSettingItem(string id, string title, string hexColor)
            : base(
                id,
                title,
                UIUtils.ParseColor(hexColor, DefaultHeaderColor),
                null,
                null,
                FontStyles.Normal,
                TextAlignmentOptions.Center,
                52f
            )
        {
        }

        /// <summary>
        /// The full form behind SettingContainer.AddHeader and AddCategory. A null color, style or
        /// height takes the header's own default (DefaultHeaderColor, normal weight, 52 units); the
        /// text is always centered.
        /// </summary>
        public HeaderSettingItem(string id, string title, Color? color, TMP_FontAsset font, float? fontSize, FontStyles? fontStyle, float? height)
            : base(id, title, color ?? DefaultHeaderColor, font, fontSize, fontStyle, TextAlignmentOptions.Center, height ?? 52f)
        {
        }
    }
}
