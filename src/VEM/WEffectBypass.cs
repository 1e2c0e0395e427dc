/*
 * Holds the Bypass pseudo-parameter: index -1, name "Bypass", and conversion between bool and a
 * normalized float.
 */
namespace Ralleria.VOCALOID.VEM
{
    //バイパスの定数はVost側でも使用するのとVost経由でのエフェクト定義も作りたかったのでWEffect依存しないように必要最小限のみ
    public class WEffectBypass
    {
        public static int Index { get { return -1; } }
        public static string Name { get { return "Bypass"; } }
        public static float ToNormalized(bool isBypass)
        {
            if (isBypass)
            {
                return 1.0f;
            }
            return 0.0f;
        }
        public static bool ToBool(float value)
        {
            // The cutoff is inclusive: 0.5 means bypassed and 0.49 does not.
            return value >= 0.5f;
        }
    }
}
