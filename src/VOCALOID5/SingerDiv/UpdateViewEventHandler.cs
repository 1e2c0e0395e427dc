/*
 * Singer view update kinds 0 to 5, followed by aliases that share those values, so Update equals
 * Singer at 2 and LoadedReconstruct equals PartSelection at 5. Because an alias is the same
 * number, a handler cannot tell which name was raised, and a switch may list only one name per
 * value.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.SingerDiv
{
    public enum UpdateViewTypeFlag : ulong
    {
        Null                     = 0,
        ActivePart               = 1,
        Singer                   = 2,
        Style                    = 3,
        Model                    = 4,
        PartSelection            = 5,

        // Names the views read, joined to the values the view model raises.
        None                     = Null,
        Reconstruct              = ActivePart,
        LoadedReconstruct        = PartSelection,
        Update                   = Singer,
        UpdateStyle              = Style,
        UpdateTarget             = Model,
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);

}
