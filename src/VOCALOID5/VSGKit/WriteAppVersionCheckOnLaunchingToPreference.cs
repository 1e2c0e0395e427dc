/*
 * Internal callback that takes one boolean and returns nothing.
 */
namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    internal delegate void WriteAppVersionCheckOnLaunchingToPreference(bool value);
}
