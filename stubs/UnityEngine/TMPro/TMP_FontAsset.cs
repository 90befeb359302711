// Stand-in for TextMeshPro's TMP_Asset / TMP_FontAsset (TMPro): a named asset, no glyph data.
namespace TMPro
{
    public abstract class TMP_Asset : UnityEngine.Object
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }
}
