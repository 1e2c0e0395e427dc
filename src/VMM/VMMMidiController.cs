/*
 * Wraps MIDI controllers and their events from the vmm library, each wrapper holding one native
 * pointer that its members pass to native calls. MidiControllerBase reads the controller type,
 * value range and event count. MidiController adds its parent part and indexed events, and
 * MidiEvent links back up to its controller. Navigation goes down through GetEvent and up through
 * Parent. Each step builds a new wrapper, or returns null when the native side hands back a zero
 * pointer.
 */
namespace Ralleria.VOCALOID.VMM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// MIDIコントローラ基底クラス
    /// </summary>
    public class MidiControllerBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VMMMidiControllerType VIS_VMM_MidiControllerBase_type(IntPtr controller);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VMM_MidiControllerBase_minEventValue(IntPtr controller);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VMM_MidiControllerBase_maxEventValue(IntPtr controller);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MidiControllerBase_numEvents(IntPtr controller, out UIntPtr numEvents);
        #endregion

        public static explicit operator IntPtr(MidiControllerBase obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Set once by a constructor and not changed afterward. The class has no finalizer or
        /// Dispose, so the native object's lifetime is not tied to this wrapper.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        internal MidiControllerBase(IntPtr pMidiController)
        {
            // A zero pointer is refused here, which is why GetEvent and the Parent properties
            // check for zero and return null before constructing a wrapper.
            if (pMidiController == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pMidiController;
        }

        /// <summary>
        /// Shares the source's pointer, making a second wrapper over the same native controller
        /// rather than a copy of it.
        /// </summary>
        protected MidiControllerBase(MidiControllerBase midiController)
        {
            if (midiController == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }
            this._cppObjPtr = midiController._cppObjPtr;
        }

        // MidiController種別
        public VMMMidiControllerType Type
        {
            get
            {
                return VIS_VMM_MidiControllerBase_type(_cppObjPtr);
            }
        }
        // 値の最小値
        public int MinEventValue
        {
            get
            {
                // Both bounds are fetched from the native side on every read and are not cached in
                // the wrapper.
                return VIS_VMM_MidiControllerBase_minEventValue(_cppObjPtr);
            }
        }
        // 値の最大値
        public int MaxEventValue
        {
            get
            {
                return VIS_VMM_MidiControllerBase_maxEventValue(_cppObjPtr);
            }
        }
        // MidiEvent数
        public ulong NumEvents
        {
            get
            {
                UIntPtr numEvents = UIntPtr.Zero;
                // A failure reads as 0, so a loop from 0 to NumEvents calling GetEvent runs no
                // iterations when the count cannot be read.
                if (!VIS_VMM_MidiControllerBase_numEvents(_cppObjPtr, out numEvents))
                {
                    return 0;
                }
                // Widens the pointer-sized count to ulong in both 32-bit and 64-bit processes; a
                // native count of 12 returns 12 either way.
                if (UIntPtr.Size != 4)
                {
                    return numEvents.ToUInt64();
                }
                return numEvents.ToUInt32();
            }
        }
    }

    /// <summary>
    /// MIDIコントローラ
    /// </summary>
    public class MidiController : MidiControllerBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiController_parent(IntPtr midiController);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiController_event(IntPtr midiController, UIntPtr index);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MidiController_hasEvent(IntPtr midiController, IntPtr midiEvent);
        #endregion

        internal MidiController(IntPtr pMidiController)
            : base(pMidiController)
        {
        }

        public MidiController(MidiController midiController)
            : base(midiController)
        {
        }

        public MidiPart Parent
        {
            get
            {
                IntPtr pMidiPart = VIS_VMM_MidiController_parent(_cppObjPtr);
                if (IntPtr.Zero == pMidiPart)
                {
                    return null;
                }
                return new MidiPart(pMidiPart);
            }
        }
        // MidiEvent
        public MidiEvent GetEvent(ulong index)
        {
            // Narrowing the index to UIntPtr throws OverflowException in a 32-bit process above
            // uint.MaxValue. A zero native result gives null.
            IntPtr pMidiEvent = VIS_VMM_MidiController_event(_cppObjPtr, (UIntPtr)index);
            if (IntPtr.Zero == pMidiEvent)
            {
                return null;
            }
            return new MidiEvent(pMidiEvent);
        }
        // MidiEventを保持しているかどうか
        public bool HasEvent(MidiEvent midiEvent)
        {
            // Passes the event's pointer through its IntPtr conversion to the native membership
            // test.
            return VIS_VMM_MidiController_hasEvent(_cppObjPtr, (IntPtr)midiEvent);
        }
    }

    /// <summary>
    /// MIDIイベント
    /// </summary>
    public class MidiEvent : MidiEventBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiEvent_parent(IntPtr midiEvent);
        #endregion

        internal MidiEvent(IntPtr pMidiEvent)
            : base(pMidiEvent)
        {
        }

        public MidiEvent(MidiEvent midiEvent)
            : base(midiEvent)
        {
        }

        public MidiController Parent
        {
            get
            {
                // Each read wraps the returned pointer in a new MidiController, giving null when
                // the native side reports no parent.
                IntPtr pMidiController = VIS_VMM_MidiEvent_parent(_cppObjPtr);
                if (IntPtr.Zero == pMidiController)
                {
                    return null;
                }
                return new MidiController(pMidiController);
            }
        }
    }
}
