/*
 * Wave editor view update kinds 0 to 8, followed by aliases: Active and ActiveChange both equal
 * ActivePart at 3, Selection equals PartSelection, Property equals Model and Updated equals
 * ForceDrawWave. Aliased names arrive as one value, so a switch may list only one of them.
 */
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    public enum UpdateViewTypeFlag : ulong{
        Null               = 0,
        Sequence           = 1,
        HorizontalZoomed   = 2,
        ActivePart         = 3,
        Model              = 4,
        ForceDrawWave      = 5,
        PartSelection      = 6,
        TimeScaleLength    = 7,
        InitializeAfterLoaded = 8,
        None               = Null,
        Active             = ActivePart,
        ActiveChange       = ActivePart,
        Selection          = PartSelection,
        Property           = Model,
        Updated            = ForceDrawWave,
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);

}
