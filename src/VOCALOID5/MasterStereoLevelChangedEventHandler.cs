/*
 * Holds left and right meter readings, each given as decibels, a double level and an int over
 * value, and passes them to master level change handlers.
 */
using Newtonsoft.Json;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public struct MixerLevelMeterInfo
    {
        public float LdB;
        public double Llevel;
        public int LlevelOver;
        public float RdB;
        public double Rlevel;
        public int RlevelOver;
    }

    public delegate void MasterStereoLevelChangedEventHandler(
        MixerLevelMeterInfo masterStereoLevel);
}
