using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{

    /// <summary>
    /// Manage native MutableMidiEvent instance on memory.
    /// </summary>
    public class MutableMidiEvent : MidiEventBase
    {

        #region MarshalDLL

        /// <summary>
        /// Handling managed VIS_VMM_MutableMidiEvent_parent
        /// </summary>
        /// <param name="mutableMidiEvent">pointer to native MutableMidiEvent instance</param>
        /// <returns>pointer to native MutableMidiController instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableMidiEvent_parent(IntPtr mutableMidiEvent);

        /// <summary>
        /// Handling managed VIS_VMM_MutableMidiEvent_remove
        /// </summary>
        /// <param name="mutableMidiEvent">pointer to native MutableMidiEvent instance</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableMidiEvent_remove(IntPtr mutableMidiEvent);

        /// <summary>
        /// Handling managed VIS_VMM_MutableMidiEvent_move
        /// </summary>
        /// <param name="mutableMidiEvent">pointer to native MutableMidiEvent instance</param>
        /// <param name="pos">position</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableMidiEvent_move(IntPtr mutableMidiEvent, Int32 pos);

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiEvent_setValue
        /// </summary>
        /// <param name="mutableMidiEvent">pointer to native MutableMidiEvent instance</param>
        /// <param name="vakue">value</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableMidiEvent_setValue(IntPtr mutableMidiEvent, Int32 vakue);

        #endregion

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal MutableMidiEvent(IntPtr pMutableMidiEvent)
            : base(pMutableMidiEvent)
        {
        }

        /// <summary>
        /// Shares the source event's native handle, so edits through either wrapper reach the same
        /// native event.
        /// </summary>
        public MutableMidiEvent(MutableMidiEvent mutableMidiEvent)
            : base(mutableMidiEvent)
        {
        }

        /// <summary>
        /// Get parent MutableMidiController instance.
        /// </summary>
        public MutableMidiController Parent
        {
            get
            {
                // A zero handle means no parent controller and yields null.
                IntPtr cpppoipoi = VIS_VMM_MutableMidiEvent_parent(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableMidiController(cpppoipoi);
                else
                    return null;
            } 
        }

        /// <summary>
        /// Remove MutableMidiEvent from parent.
        /// </summary>
        public bool Remove
        {
            // Reading this property removes the event natively; afterwards this wrapper still
            // holds the old handle.
            get { return VIS_VMM_MutableMidiEvent_remove(_cppObjPtr); }
        }

        /// <summary>
        /// Move event ti specified position.
        /// </summary>
        /// <param name="pos">position</param>
        /// <returns>Succeeded</returns>
        public bool Move(Int32 pos)
        {
            // The bool result is the native success flag; this wrapper applies no range check to
            // pos before passing it on.
            return VIS_VMM_MutableMidiEvent_move(_cppObjPtr, pos);
        }

        /// <summary>
        /// Set value.
        /// </summary>
        /// <param name="value">value</param>
        public bool SetValue(Int32 value)
        {
            // The value is passed through unchanged; MinValue and MaxValue expose the limits the
            // native side reports, but they are not checked here.
            return VIS_VMM_MutableMidiEvent_setValue(_cppObjPtr, value);
        }


    }
}
