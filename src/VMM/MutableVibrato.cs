/*
 * Wraps a native vibrato that can be edited: it changes the type and duration, and it looks up,
 * tests and inserts parameter points, handing them back as MutableVibratoParameter wrappers whose
 * Parent leads back here. Lookups and inserts that get a zero pointer from native code return null
 * instead of a wrapper, so callers check for null rather than catch exceptions. Reads such as
 * type, duration and the per-type parameter count come from VibratoBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableVibrato : VibratoBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableVibrato_parent(
            IntPtr mutableVibrato);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibrato_setType(
            IntPtr mutableVibrato, VMMVibratoType type);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibrato_setDuration(
            IntPtr mutableVibrato, int duration);

        /// <summary>
        /// The index is declared as UIntPtr so it matches a pointer-sized native argument in both
        /// 32-bit and 64-bit processes.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableVibrato_parameter(
            IntPtr mutableVibrato, VMMVibratoParameterType type, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibrato_hasParameter(
            IntPtr mutableVibrato, VMMVibratoParameterType type, IntPtr mutableVibratoParameter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableVibrato_insertParameter(
            IntPtr mutableVibrato, VMMVibratoParameterType type, int pos, int value);
            
        internal MutableVibrato(IntPtr pMutableVibrato)
            : base(pMutableVibrato)
        {
        }

        public MutableVibrato(MutableVibrato mutableVibrato)
            : base(mutableVibrato)
        {
        }

        public MutableNote Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_MutableVibrato_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new MutableNote(wrapped);
            }
        }

        public bool SetType(VMMVibratoType type)
        {
            return VIS_VMM_MutableVibrato_setType(_cppObjPtr, type);
        }

        public bool SetDuration(int duration)
        {
            return VIS_VMM_MutableVibrato_setDuration(_cppObjPtr, duration);
        }

        public MutableVibratoParameter GetParameter(VMMVibratoParameterType type, ulong index)
        {
            // The ulong index is narrowed to UIntPtr. A zero result, for any index the native side
            // does not resolve, gives null instead of a wrapper.
            IntPtr wrapped = VIS_VMM_MutableVibrato_parameter(_cppObjPtr, type, (UIntPtr)index);
            if (wrapped == IntPtr.Zero) return null;
            return new MutableVibratoParameter(wrapped);
        }

        public bool HasParameter(VMMVibratoParameterType type, MutableVibratoParameter mutableVibratoParameter)
        {
            // The explicit IntPtr conversion reads the parameter's native pointer. Passing null
            // throws NullReferenceException inside that operator before native code is reached.
            return VIS_VMM_MutableVibrato_hasParameter(_cppObjPtr, type, (IntPtr)mutableVibratoParameter);
        }

        public MutableVibratoParameter InsertParameter(VMMVibratoParameterType type, int pos, int value)
        {
            // pos and value go straight to native code. A zero pointer back means nothing was
            // inserted and yields null; otherwise the new point is wrapped in a fresh
            // MutableVibratoParameter.
            IntPtr wrapped = VIS_VMM_MutableVibrato_insertParameter(_cppObjPtr, type, pos, value);
            if (wrapped == IntPtr.Zero) return null;
            return new MutableVibratoParameter(wrapped);
        }
    }
}
