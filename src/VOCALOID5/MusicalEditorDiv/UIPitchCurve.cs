namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIPitchCurve : UIControl
    {
    }
}
