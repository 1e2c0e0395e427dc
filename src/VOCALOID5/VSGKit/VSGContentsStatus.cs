/*
 * Content operation outcome: success at zero, then error, then cancelByUser.
 */
namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    public enum VSGContentsStatus
    {
        success,
        error,
        cancelByUser, // 自発的にキャンセルした
    }
}
