/*
 * Style view update kinds numbered 0 to 12, followed by names the views use, most of them aliases
 * of those values. NewDocument, SaveStylePreset, SaveStyle, DeleteStylePreset and DeleteStyle map
 * onto the select view and customize view members, and UpdateEditorModeAll maps to PartSelection
 * at 11. The handler's observer and addition arguments default to null.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public enum UpdateViewTypeFlag : ulong
    {
        Null                                = 0,
        Sequence                            = 1,
        ActivePart                          = 2,
        Singer                              = 3,
        Style                               = 4,
        InitializeStyleSelectView           = 5,
        InitializeStyleCustomizeView        = 6,
        SaveStylePresetStyleSelectView      = 7,
        SaveStylePresetStyleCustomizeView   = 8,
        DeleteStylePresetStyleSelectView    = 9,
        DeleteStylePresetStyleCustomizeView = 10,
        PartSelection                       = 11,
        Model                           = 12,

        // Names the views read, joined to the values the view model raises.
        None                                = Null,
        NewDocument                         = InitializeStyleSelectView,
        SaveStylePreset                     = SaveStylePresetStyleSelectView,
        SaveStyle                           = SaveStylePresetStyleCustomizeView,
        DeleteStylePreset                   = DeleteStylePresetStyleSelectView,
        DeleteStyle                         = DeleteStylePresetStyleCustomizeView,
        UpdateEditorModeAll                 = PartSelection,
        MidiPartChangeProperties            = Model,
        /// <summary>
        /// MidiPartChangeProperties and ObserveNotifyEvent both equal Model at 12, so a handler
        /// receives a single value for both and cannot tell them apart.
        /// </summary>
        ObserveNotifyEvent                  = Model,
        /// <summary>
        /// The last three names take new values 13, 14 and 15, beyond the view model members, so a
        /// new member must start at 16 to stay distinct.
        /// </summary>
        UpdateView                          = 13,
        UpdateDocWindowTitle                = 14,
        UpdateEditorModeArticulation        = 15,
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);

}
