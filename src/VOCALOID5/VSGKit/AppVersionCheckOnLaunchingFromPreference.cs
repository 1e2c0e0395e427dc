/*
 * Internal callback that takes no arguments and returns a boolean.
 */
namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    internal delegate bool AppVersionCheckOnLaunchingFromPreference();
}
