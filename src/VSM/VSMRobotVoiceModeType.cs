/*
 * Three robot voice modes, Hard 0, Normal 1 and Soft 2; an unset value reads as Hard.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMRobotVoiceModeType
    {
        Hard = 0,
        Normal,
        Soft,
    }
}
