/*
 * Checks that UIUtils.ParseColor reads six-digit hex with or without a leading hash, and what it
 * returns for text it cannot parse.
 */
using UnityEngine;
using WELLEBEX.Core;
using Xunit;

namespace WELLEBEX.Tests
{
    public class UIUtilsTests
    {
        [Fact]
        public void ParseColor_ReadsHexWithAndWithoutHash_AndFallsBackOnBadText()
        {
            Color blue = UIUtils.ParseColor("#64B5F6", Color.black);
            // Each channel is its hex byte over 255, compared to three decimal places.
            Assert.Equal(0x64 / 255f, blue.r, 3);
            Assert.Equal(0xB5 / 255f, blue.g, 3);
            Assert.Equal(0xF6 / 255f, blue.b, 3);

            Color orange = UIUtils.ParseColor("FF8A65", Color.black);
            Assert.Equal(1f, orange.r, 3);
            Assert.Equal(0x8A / 255f, orange.g, 3);

            Assert.Equal(Color.white, UIUtils.ParseColor("not a colour", Color.white));
            // Without a fallback argument, bad text yields null.
            Assert.Null(UIUtils.ParseColor("zz"));
        }
    }
}
