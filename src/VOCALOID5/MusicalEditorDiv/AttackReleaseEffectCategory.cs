/*
 * Four attack and release effect categories, from Pitch at zero to Ornamentation at 3.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public enum AttackReleaseEffectCategory : int
    {
        Pitch,
        Dynamic,
        Tone,
        Ornamentation,
    }
}
