/*
 * Read-only wrapper of one native vibrato parameter point whose Parent returns the owning Vibrato,
 * or null when native code yields a zero pointer. Reads of type, position and value come from
 * VibratoParameterBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class VibratoParameter : VibratoParameterBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_VibratoParameter_parent(
            IntPtr vibratoParameter);

        internal VibratoParameter(IntPtr pVibratoParameter)
            : base(pVibratoParameter)
        {
        }

        public VibratoParameter(VibratoParameter vibratoParameter)
            : base(vibratoParameter)
        {
        }

        public Vibrato Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_VibratoParameter_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new Vibrato(wrapped);
            }
        }
    }
}
