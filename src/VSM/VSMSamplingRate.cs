/*
 * Each value equals its rate in hertz, so casting _48000 to int gives 48000.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMSamplingRate
    {
        _44100 = 44100,
        _48000 = 48000,
        _96000 = 96000,
    }
}
