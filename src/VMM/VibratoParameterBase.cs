/*
 * Base wrapper that holds a native vibrato parameter pointer and reads its editability, parameter
 * type, position and value, each through a direct native call with no caching. VibratoParameter
 * and MutableVibratoParameter reuse the pointer. The explicit IntPtr operator lets
 * Vibrato.HasVibratoParameter and MutableVibrato.HasParameter pass a point back to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class VibratoParameterBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_VibratoParameterBase_isMutable(
            IntPtr vibratoParameter);

        /// <summary>
        /// The native enum result is marshalled straight into VMMVibratoParameterType, so both
        /// sides need the same underlying values.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern VMMVibratoParameterType VIS_VMM_VibratoParameterBase_type(
            IntPtr vibratoParameter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_VibratoParameterBase_pos(
            IntPtr vibratoParameter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_VibratoParameterBase_value(
            IntPtr vibratoParameter);

        /// <summary>
        /// Hands out the raw pointer for native calls; a null obj throws NullReferenceException
        /// here.
        /// </summary>
        public static explicit operator IntPtr(VibratoParameterBase obj)
        {
            return obj._cppObjPtr;
        }

        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Zero pointers throw ArgumentException, so the derived lookups return null on a zero
        /// result before ever constructing a wrapper.
        /// </summary>
        internal VibratoParameterBase(IntPtr pVibratoParameter)
        {
            if (pVibratoParameter == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pVibratoParameter;
        }

        /// <summary>
        /// The copy shares the source's native address, and both wrappers act on the same point.
        /// </summary>
        protected VibratoParameterBase(VibratoParameterBase vibratoParameter)
        {
            if (vibratoParameter == null)
                throw new ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = vibratoParameter._cppObjPtr;
        }

        public bool IsMutable
        {
            get
            {
                return VIS_VMM_VibratoParameterBase_isMutable(_cppObjPtr);
            }
        }

        public VMMVibratoParameterType Type
        {
            get
            {
                return VIS_VMM_VibratoParameterBase_type(_cppObjPtr);
            }
        }

        public int Position
        {
            get
            {
                return VIS_VMM_VibratoParameterBase_pos(_cppObjPtr);
            }
        }

        public int Value
        {
            get
            {
                return VIS_VMM_VibratoParameterBase_value(_cppObjPtr);
            }
        }
    }    
}
