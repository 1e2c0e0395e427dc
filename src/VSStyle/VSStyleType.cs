/*
 * Three style types, System 0, User 1 and Mutable 2; an unset value reads as System.
 */
namespace Ralleria.VOCALOID.VSStyle
{
    public enum VSStyleType
    {
        System = 0,
        User,
        Mutable,
    }
}
