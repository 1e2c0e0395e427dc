/*
 * Wraps one editable native vibrato parameter point, which can be moved to another position, given
 * a new value or removed from its vibrato. Parent leads back to the owning MutableVibrato, or is
 * null when native code reports none. Reads of type, position and value come from
 * VibratoParameterBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableVibratoParameter : VibratoParameterBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableVibratoParameter_parent(
            IntPtr mutableVibratoParameter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibratoParameter_remove(
            IntPtr mutableVibratoParameter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibratoParameter_move(
            IntPtr mutableVibratoParameter, int pos);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableVibratoParameter_setValue(
            IntPtr mutableVibratoParameter, int value);
        
        internal MutableVibratoParameter(IntPtr pMutableVibratoParameter)
            : base(pMutableVibratoParameter)
        {
        }

        public MutableVibratoParameter(MutableVibratoParameter mutableVibratoParameter)
            : base(mutableVibratoParameter)
        {
        }

        public MutableVibrato Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_MutableVibratoParameter_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new MutableVibrato(wrapped);
            }
        }

        /// <summary>
        /// Reading this property is what performs the native remove, and the result is that call's
        /// success flag. Merely evaluating it, for example in a debugger watch, removes the point.
        /// </summary>
        public bool Remove
        {
            get
            {
                return VIS_VMM_MutableVibratoParameter_remove(_cppObjPtr);
            }
        }

        /// <summary>
        /// pos is passed without any check, and the returned bool is the only sign of failure.
        /// </summary>
        public bool Move(int pos)
        {
            return VIS_VMM_MutableVibratoParameter_move(_cppObjPtr, pos);
        }

        public bool SetValue(int value)
        {
            return VIS_VMM_MutableVibratoParameter_setValue(_cppObjPtr, value);
        }
    }
}
