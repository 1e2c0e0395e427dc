/*
 * Mixer view update kinds. None, Tracks and Position reuse the values of Null, Model and
 * SongPositon, so Tracks and Model arrive as the same value, 2.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    public enum UpdateViewTypeFlag : ulong
    {
        Null = 0,
        Sequence = 1,
        Model = 2,
        SongPositon = 3,
        AudioEffect = 4,
        None = Null,
        Tracks = Model,
        Position = SongPositon
    }

    public delegate void UpdateViewEventHandler(
        object sender, 
        UpdateViewTypeFlag typeFlags, 
        UpdateObserverNotifyEventArgs observer = null, 
        object addition = null);
}
