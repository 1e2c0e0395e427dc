/*
 * Mode, the single member, is 0, so a default value equals Mode.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMRobotVoiceParameterType
    {
        Mode = 0,
    }
}
