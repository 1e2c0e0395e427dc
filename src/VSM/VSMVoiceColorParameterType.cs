/*
 * Six voice color parameters with explicit values from Exciter 0 to Character 5.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMVoiceColorParameterType
    {
        Exciter = 0,
        Growl = 1,
        Breathiness = 2,
        Air = 3,
        Mouth = 4,
        Character = 5,
    }
}
