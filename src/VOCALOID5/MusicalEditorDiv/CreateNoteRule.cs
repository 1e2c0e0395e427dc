/*
 * Note creation rules; NotCreate is zero and is therefore the default value.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public enum CreateNoteRule
    {
        NotCreate = 0,
        ExtendNearbyPart,
        ExtendPreviousPart,
    }
}
