/*
 * Wraps one native time-signature event by pointer: numerator, denominator, bar position,
 * selection, neighbouring events and sequence. Changes go through the native setTimeSig call,
 * which SetTimeSig exposes as a bool result and the Value setter turns into an exception on
 * failure. Navigation properties return a new wrapper per call, or null for a zero pointer, and
 * Equals compares pointers.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System;
    using System.Runtime.InteropServices;

    public class WIVSMTimeSig
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTimeSig_denom(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTimeSig_isSelected(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMTimeSig_lastError(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTimeSig_numer(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTimeSig_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTimeSig_parent(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMTimeSig_posBar(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTimeSig_prev(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMTimeSig_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMTimeSig_sequence(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTimeSig_setTimeSig(IntPtr cppobjptr, int numer, int denom);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMTimeSig_value(IntPtr cppobjptr, out VSMTimeSigEvent pVSMTimeSig);
        /// <summary>
        /// Holds the non-zero native pointer from the constructor; the explicit IntPtr conversion
        /// hands it back out.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        public static explicit operator IntPtr(WIVSMTimeSig obj)
        {
            return obj._cppObjPtr;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            WIVSMTimeSig sig = obj as WIVSMTimeSig;
            // Equal only to another WIVSMTimeSig holding the same native pointer.
            return ((sig != null) && (_cppObjPtr == sig._cppObjPtr));
        }

        public override int GetHashCode()
        {
            return (int) _cppObjPtr.ToInt64();
        }

        internal WIVSMTimeSig(IntPtr pIVSMTimeSig)
        {
            // Zero pointers are refused with ArgumentException, so the navigation properties check
            // for zero before wrapping.
            if (pIVSMTimeSig == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pIVSMTimeSig;
        }

        /// <summary>
        /// Passes both values without checking them here and returns the native result, so false is
        /// this method's only failure signal.
        /// </summary>
        public bool SetTimeSig(int numer, int denom)
        {
            return VIS_VSM_WIVSMTimeSig_setTimeSig(_cppObjPtr, numer, denom);
        }

        /// <summary>
        /// Denom and Numer are separate native reads; to change either, use SetTimeSig or Value,
        /// which both take the pair together.
        /// </summary>
        public int Denom
        {
            get
            {
                return VIS_VSM_WIVSMTimeSig_denom(_cppObjPtr);
            }
        }

        /// <summary>
        /// Reads and writes both go to the native side; the setter forwards the flag to the native
        /// select call.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return VIS_VSM_WIVSMTimeSig_isSelected(_cppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMTimeSig_select(_cppObjPtr, value);
            }
        }

        public VSMResult LastError
        {
            get
            {
                return VIS_VSM_WIVSMTimeSig_lastError(_cppObjPtr);
            }
        }

        public int Numer
        {
            get
            {
                return VIS_VSM_WIVSMTimeSig_numer(_cppObjPtr);
            }
        }

        public WIVSMTimeSig Next
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTimeSig_next(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMTimeSig(a) : null;
            }
        }

        public WIVSMSequence Parent
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTimeSig_parent(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMSequence(a, false) : null;
            }
        }

        public int PosBar
        {
            get
            {
                return VIS_VSM_WIVSMTimeSig_posBar(_cppObjPtr);
            }
        }

        public WIVSMTimeSig Prev
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTimeSig_prev(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMTimeSig(a) : null;
            }
        }

        public WIVSMSequence Sequence
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMTimeSig_sequence(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMSequence(a, false) : null;
            }
        }

        public VSMTimeSigEvent Value
        {
            get
            {
                VSMTimeSigEvent event2;
                // event2 is filled by the native call through the out parameter and returned, so
                // changing the returned event does not change the native one until it is assigned
                // back to Value.
                VIS_VSM_WIVSMTimeSig_value(_cppObjPtr, out event2);
                return event2;
            }
            set
            {
                // Only Numer and Denom of the given event are passed, and any other field it
                // carries is ignored. On a false result this setter throws ApplicationException,
                // whereas SetTimeSig just returns false.
                if (!VIS_VSM_WIVSMTimeSig_setTimeSig(_cppObjPtr, value.Numer, value.Denom))
                {
                    throw new ApplicationException("拍子イベント値設定に失敗した");
                }
            }
        }
    }
}
