/*
 * Two effect types, Audio 0 and Midi 1; a zero-initialized value reads as Audio.
 */
namespace Ralleria.VOCALOID.VSStyle
{
    public enum VSStyleEffectType
    {
        Audio = 0, // オーディオ出力段に対するエフェクト
        Midi, // 発音時に対するエフェクト
    }
}
