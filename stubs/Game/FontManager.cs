// Stand-in for the game's FontManager: gives texts the game's font (one stored font asset, no glyphs).
using TMPro;

public class FontManager
{
    private static TMP_FontAsset gameFont;

    public static void ApplyGameFontToCurrent(params TMP_Text[] texts)
    {
        if (gameFont == null) gameFont = new TMP_FontAsset { name = "GameFont" };
        foreach (var text in texts)
            if (text != null) text.font = gameFont;
    }
}
