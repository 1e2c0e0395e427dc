/*
 * Supplies track colors by index from two parallel 16-entry tables: an opaque base color, and an
 * overlay color returned at reduced opacity. Both lookups take the same index, so entry n of each
 * table belongs to the same track, and an index outside 0–15 throws IndexOutOfRangeException.
 */
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// トラックの色を保持するテーブル
    /// templateでは文字列から色を生成できないため
    /// </summary>
    public static class TrackColorTable
    {
        /// <summary>
        /// トラックの通常時の色を返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Color GetTrackColor(int index)
        {
            // No wrap-around is applied, so index 16 throws rather than reusing the first color.
            return _colors[index];
        }

        /// <summary>
        /// トラックのオーバーレイ用の色を返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Color GetTrackOverlayColor(int index)
        {
            // Only the R, G and B of the overlay entry are kept; its opaque alpha from FromRgb is
            // replaced on the next line.
            Color rgb = _overlayColors[index];
            // Alpha 0x4C is 76 of 255, about 30% opacity; for example, entry 0 becomes ARGB 4C 71
            // D7 FF.
            return Color.FromArgb(0x4C, rgb.R, rgb.G, rgb.B);
        }


        /// <summary>
        /// 色のテーブル
        /// </summary>
        private static readonly Color[] _colors =
        {
            Color.FromRgb(0x00, 0x97, 0xF6),
            Color.FromRgb(0x00, 0xB1, 0x46),
            Color.FromRgb(0xA5, 0x17, 0x2F),
            Color.FromRgb(0xFF, 0x16, 0x65),
            Color.FromRgb(0xCE, 0x5F, 0x8D),
            Color.FromRgb(0xB6, 0x21, 0xB5),
            Color.FromRgb(0x32, 0x50, 0xb9),
            Color.FromRgb(0x00, 0x97, 0x88),
            Color.FromRgb(0x00, 0x5b, 0x2b),
            Color.FromRgb(0x9d, 0xc1, 0x1a),
            Color.FromRgb(0xd8, 0xc2, 0x23),
            Color.FromRgb(0xFF, 0x9a, 0x00),
            Color.FromRgb(0xFF, 0x5a, 0x1c),
            Color.FromRgb(0x85, 0x54, 0x46),
            Color.FromRgb(0xc0, 0x46, 0xe1),
            Color.FromRgb(0x91, 0x91, 0x91)
        };

        /// <summary>
        /// オーバーレイ用の色のテーブル
        /// </summary>
        private static readonly Color[] _overlayColors =
        {
            Color.FromRgb(0x71, 0xD7, 0xFF),
            Color.FromRgb(0x00, 0xFF, 0x5B),
            Color.FromRgb(0xFF, 0x29, 0x61),
            Color.FromRgb(0xFF, 0x7B, 0xB1),
            Color.FromRgb(0xFF, 0xAB, 0xD5),
            Color.FromRgb(0xF6, 0x57, 0xFF),
            Color.FromRgb(0x5F, 0x91, 0xFF),
            Color.FromRgb(0x00, 0xF2, 0xCF),
            Color.FromRgb(0x00, 0x96, 0x40),
            Color.FromRgb(0xE6, 0xFF, 0x50),
            Color.FromRgb(0xFF, 0xF6, 0xc0),
            Color.FromRgb(0xFF, 0xce, 0x94),
            Color.FromRgb(0xFF, 0x94, 0x7b),
            Color.FromRgb(0xE0, 0x8b, 0x77),
            Color.FromRgb(0xDE, 0x8F, 0xFF),
            Color.FromRgb(0xce, 0xce, 0xce)
        };
    }
}
