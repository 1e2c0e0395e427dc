/*
 * Kinds of edited object, from TimeSig at zero to ControlParameter at 8.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum UpdateEventType
    {
        TimeSig,
        Tempo,
        MasterVolume,
        Track,
        TrackVolume,
        Panpot,
        Part,
        Note,
        ControlParameter
    }
}
