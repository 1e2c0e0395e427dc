/*
 * Base wrapper that holds a native vibrato pointer and reads its editability, type, duration and
 * per-type parameter count. Vibrato and MutableVibrato build their parameter access on it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class VibratoBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_VibratoBase_isMutable(
            IntPtr vibrato);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern VMMVibratoType VIS_VMM_VibratoBase_type(
            IntPtr vibrato);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_VibratoBase_duration(
            IntPtr vibrato);

        /// <summary>
        /// The count comes back through a pointer-sized out value, while the bool result reports
        /// whether the native call succeeded.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_VibratoBase_numParameters(
            IntPtr vibrato, VMMVibratoParameterType type, out UIntPtr numParameters);

        public static explicit operator IntPtr(VibratoBase obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Native vibrato address, non-zero once construction succeeds and shared by
        /// copy-constructed wrappers.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        internal VibratoBase(IntPtr pVibrato)
        {
            if (pVibrato == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pVibrato;
        }

        protected VibratoBase(VibratoBase vibrato)
        {
            if (vibrato == null)
                throw new ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = vibrato._cppObjPtr;
        }

        public bool IsMutable
        {
            get
            {
                return VIS_VMM_VibratoBase_isMutable(_cppObjPtr);
            }
        }

        public VMMVibratoType Type
        {
            get
            {
                return VIS_VMM_VibratoBase_type(_cppObjPtr);
            }
        }

        public int Duration
        {
            get
            {
                return VIS_VMM_VibratoBase_duration(_cppObjPtr);
            }
        }

        /// <summary>
        /// Returns 0 both when the native call reports failure and when there are simply no
        /// parameters of that type, so the result alone cannot tell the two apart.
        /// </summary>
        public ulong GetNumParameters(VMMVibratoParameterType type)
        {
            UIntPtr numParameters = UIntPtr.Zero;
            if (!VIS_VMM_VibratoBase_numParameters(_cppObjPtr, type, out numParameters)) return 0;
            // A 4-byte UIntPtr means a 32-bit process, where ToUInt32 reads the value. Either
            // width is widened to ulong, so a native count of 3 returns 3 in both cases.
            if (UIntPtr.Size == 4) return numParameters.ToUInt32(); // x86
            else return numParameters.ToUInt64(); // x64
        }
    }    
}
