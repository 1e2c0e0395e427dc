/*
 * Media view update kinds. Each alias shares a value with an earlier member, for example
 * LoadVMMFile equals InitializeMediaView at 1, so a switch cannot list both as separate cases. The
 * handler's extra arguments default to null.
 */
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    public enum UpdateViewTypeFlag : ulong{
        Null                = 0,
        InitializeMediaView = 1,
        MediaList           = 2,
        Model               = 3,
        Sequence            = 4,
        SoundFinished       = 5,
        None                = Null,
        LoadVMMFile         = InitializeMediaView,
        DetailSortChanged   = MediaList,
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);

}
