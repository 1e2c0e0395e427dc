/*
 * Breath voice type: Female at zero and Male at one.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMBreathTypeType : int
    {
        Female,
        Male,
    }
}
