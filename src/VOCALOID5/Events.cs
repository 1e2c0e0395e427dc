/*
 * Declares a parameterless callback for audio device change notifications.
 */
namespace Ralleria.VOCALOID.VOCALOID5 {
  public delegate void AudioDeviceChangedEventHandler();
}
