using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Manage native MidiEvent object on memory.
    /// </summary>
    public class MidiEventBase
    {
        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_MidiEventBase_type
        /// </summary>
        /// <param name="midiEvent">pointer to native MidiEvent instance</param>
        /// <returns>event type</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern VMMMidiControllerType VIS_VMM_MidiEventBase_type(IntPtr midiEvent);

        /// <summary>
        /// Marshalling VIS_VMM_MidiEventBase_pos
        /// </summary>
        /// <param name="midiEvent">poinster to native MidiEvent instance</param>
        /// <param name="pos">position.</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MidiEventBase_pos(IntPtr midiEvent, out Int32 pos);

        /// <summary>
        /// Marshalling VIS_VMM_MidiEventBase_value
        /// </summary>
        /// <param name="midiEvent">pointer to native MidiEvent instance</param>
        /// <returns>value</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 VIS_VMM_MidiEventBase_value(IntPtr midiEvent);

        /// <summary>
        /// Marshalling VIS_VMM_MidiEventBase_minValue
        /// </summary>
        /// <param name="midiEvent">pointer to native MidiEvent instance</param>
        /// <returns>min value</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_MidiEventBase_minValue(IntPtr midiEvent);

        /// <summary>
        /// Marshalling VIS_VMM_MidiEventBase_maxValue
        /// </summary>
        /// <param name="midiEvent">pointer to native MidiEvent instance</param>
        /// <returns>max value</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_MidiEventBase_maxValue(IntPtr midiEvent);

        #endregion

        /// <summary>
        /// IntPtr holds pointer to native MidiEvent instance on memory.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero; // _cppObjPtr

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal MidiEventBase(IntPtr pMidiEvent)
        {
            // A null native handle is rejected here, so every instance built from a pointer holds
            // a non-zero handle and later native calls never receive IntPtr.Zero from this path.
            if (pMidiEvent == IntPtr.Zero)
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pMidiEvent;
        }

        /// <summary>
        /// The copy shares the same native handle rather than duplicating the native event, so both
        /// wrappers see the same underlying data and neither owns it.
        /// </summary>
        protected MidiEventBase(MidiEventBase midiEvent)
        {
            // The message text is passed as the parameter name argument of ArgumentNullException,
            // so it shows up in the exception as the parameter name.
            if (midiEvent == null)
                throw new System.ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = midiEvent._cppObjPtr;
        }

        /// <summary>
        /// Get event type.
        /// </summary>
        public VMMMidiControllerType Type
        {
            get { return VIS_VMM_MidiEventBase_type(_cppObjPtr); }
        }

        /// <summary>
        /// Get position.
        /// </summary>
        public Int32 Position
        {
            get
            {
                Int32 pos = 0;
                // A failed native read is reported as position 0, so callers cannot tell a failure
                // from an event that really sits at position 0.
                if(!VIS_VMM_MidiEventBase_pos(_cppObjPtr, out pos))
                    return 0;
                return pos;
            }
        }

        /// <summary>
        /// Get value.
        /// </summary>
        public Int32 Value
        {
            get { return VIS_VMM_MidiEventBase_value(_cppObjPtr); }
        }

        /// <summary>
        /// Get minimum Value.
        /// </summary>
        public Int32 MinValue
        {
            get { return VIS_VMM_MidiEventBase_minValue(_cppObjPtr); }
        }

        /// <summary>
        /// Get maximum Value.
        /// </summary>
        public Int32 MaxValue
        {
            get { return VIS_VMM_MidiEventBase_maxValue(_cppObjPtr); }
        }

        // Operators

        static public explicit operator IntPtr(MidiEventBase obj)
        {
            // Casting a null wrapper throws NullReferenceException here rather than yielding
            // IntPtr.Zero.
            return obj._cppObjPtr;
        }

    }
}
