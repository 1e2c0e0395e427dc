/*
 * Wraps one native tempo event by pointer and exposes its value, position, selection, neighbouring
 * events and sequence, with every read going straight to the native library. The constructor
 * rejects a zero pointer. Navigation properties return a new wrapper per call, or null when the
 * native side returns zero, so wrappers compare by pointer through Equals. Default, minimum and
 * maximum values are static and fetched from the library on each read.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System;
    using System.Runtime.InteropServices;

    public class WIVSMTempo
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTempo_defaultValue();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTempo_isSelected(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMTempo_lastError(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTempo_maxValue();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTempo_minValue();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTempo_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTempo_parent(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTempo_posTick(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTempo_prev(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMTempo_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTempo_sequence(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTempo_setValue(IntPtr cppobjptr, int value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTempo_value(IntPtr cppobjptr);
        /// <summary>
        /// The native pointer is set once by the constructor, and every property passes it as the
        /// first argument of its native call.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        public static explicit operator IntPtr(WIVSMTempo obj)
        {
            return obj._cppObjPtr;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            WIVSMTempo tempo = obj as WIVSMTempo;
            // Two wrappers are equal when they hold the same native pointer, which is how results
            // of Next, Prev or repeated reads should be compared.
            return ((tempo != null) && (_cppObjPtr == tempo._cppObjPtr));
        }

        public override int GetHashCode()
        {
            // Derived from the pointer only, keeping it consistent with Equals.
            return (int) _cppObjPtr.ToInt64();
        }

        internal WIVSMTempo(IntPtr pTempo)
        {
            // A zero pointer is rejected with ArgumentException, so every constructed wrapper
            // holds a non-zero pointer; this is why the navigation properties test for zero before
            // constructing.
            if (pTempo == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pTempo;
        }

        public static int DefaultValue
        {
            get
            {
                return VIS_VSM_WIVSMTempo_defaultValue();
            }
        }

        /// <summary>
        /// Each read asks the native side again, and writing forwards the flag to the native select
        /// call.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return VIS_VSM_WIVSMTempo_isSelected(_cppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMTempo_select(_cppObjPtr, value);
            }
        }

        public VSMResult LastError
        {
            get
            {
                // The result code is read from the native object on each access.
                return VIS_VSM_WIVSMTempo_lastError(_cppObjPtr);
            }
        }

        public static int MaxValue
        {
            get
            {
                return VIS_VSM_WIVSMTempo_maxValue();
            }
        }

        public static int MinValue
        {
            get
            {
                return VIS_VSM_WIVSMTempo_minValue();
            }
        }

        public WIVSMTempo Next
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTempo_next(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMTempo(a) : null;
            }
        }

        public WIVSMSequence Parent
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTempo_parent(_cppObjPtr);
                // Parent and Sequence call different native functions, and each wraps a non-zero
                // result as a WIVSMSequence with false as the second argument.
                return (a != IntPtr.Zero) ? new WIVSMSequence(a, false) : null;
            }
        }

        public VSMRelTick RelPosition
        {
            get
            {
                // The native tick position is wrapped in a VSMRelTick that is built anew on each
                // read.
                return new VSMRelTick(VIS_VSM_WIVSMTempo_posTick(_cppObjPtr));
            }
        }

        public WIVSMTempo Prev
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTempo_prev(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMTempo(a) : null;
            }
        }

        public WIVSMSequence Sequence
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTempo_sequence(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMSequence(a, false) : null;
            }
        }

        public int Value
        {
            get
            {
                return VIS_VSM_WIVSMTempo_value(_cppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMTempo_setValue(_cppObjPtr, value);
            }
        }
    }
}
