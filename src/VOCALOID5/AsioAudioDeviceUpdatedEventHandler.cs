namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// No arguments are passed, so handlers must read the new device state by other means.
    /// </summary>
    public delegate void AsioAudioDeviceUpdatedEventHandler();
}
