/*
 * Explicit values 0, 1 and 2 name the singing skill parameter slots.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMSingingSkillParameterType
    {
        Name = 0,
        Skill = 1,
        Amount = 2,
    }
}
