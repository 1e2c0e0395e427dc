/*
 * Read-only wrapper of a native vibrato that returns its parent Note and looks up or tests
 * parameter points by type and index. MutableVibrato offers the same calls with editing added. Any
 * lookup whose native result is zero returns null.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class Vibrato : VibratoBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Vibrato_parent(
            IntPtr vibrato);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Vibrato_parameter(
            IntPtr vibrato, VMMVibratoParameterType type, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Vibrato_hasParameter(
            IntPtr vibrato, VMMVibratoParameterType type, IntPtr parameter);

        internal Vibrato(IntPtr pVibrato)
            : base(pVibrato)
        {
        }

        public Vibrato(Vibrato vibrato)
            : base(vibrato)
        {
        }

        public Note Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_Vibrato_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new Note(wrapped);
            }
        }

        public VibratoParameter GetVibratoParameter(VMMVibratoParameterType type, ulong index)
        {
            // The index is narrowed to a pointer-sized UIntPtr to match the native argument, and
            // each call wraps the result in a new VibratoParameter.
            IntPtr wrapped = VIS_VMM_Vibrato_parameter(_cppObjPtr, type, (UIntPtr)index);
            if (wrapped == IntPtr.Zero) return null;
            return new VibratoParameter(wrapped);
        }

        public bool HasVibratoParameter(VMMVibratoParameterType type, VibratoParameter parameter)
        {
            // The parameter's raw pointer is taken through the explicit operator, so a null
            // parameter throws NullReferenceException before native code is reached.
            return VIS_VMM_Vibrato_hasParameter(_cppObjPtr, type, (IntPtr)parameter);
        }
    }
}
