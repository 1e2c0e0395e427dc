/*
 * MIDI effect timing: Undefined at zero, then before committing, then before rendering.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMMidiEffectTiming : int
    {
        Undefined,
        BeforeCommitting,
        BeforeRendering,
    }
}
