/*
 * Transport snapshot: sample rate, tempo, time signature as numerator and denominator, int flags
 * for playing and cycle state, position in samples, and musical positions for the playhead and the
 * cycle bounds.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(true)]
    public struct VocVstiProcessInfo
    {
        public int   SampleRate;
        public float Tempo;         
        public int   SigNum;        
        public int   SigDen;        
        public int   Playing;       
        public int   CycleActive;   
        public int   CycleValid;    
        public long  TimeSamples;   
        public double TimeMusic;     
        public double CycleStartMusic; 
        public double CycleEndMusic; 
    }
}
