using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Handle native MutableMidiController object on memory
    /// </summary>
    public class MutableMidiController : MidiControllerBase
    {

        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiController_parent
        /// </summary>
        /// <param name="mutableMidiController">pointer to native MutableMidiController instance</param>
        /// <returns>pointer to native MutableMidiPart instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableMidiController_parent(IntPtr mutableMidiController);

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiController_remove
        /// </summary>
        /// <param name="mutableMidiController">pointer to native MutableMidiController instance</param>
        /// <returns>remove</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableMidiController_remove(IntPtr mutableMidiController);

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiController_event
        /// </summary>
        /// <param name="mutableMidiController">pointer to native MutableMidiController instance</param>
        /// <param name="index">index</param>
        /// <returns>pointer to native MutableMidiEvent instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableMidiController_event(IntPtr mutableMidiController, UIntPtr index);

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiController_hasEvent
        /// </summary>
        /// <param name="mutableMidiController">pointer to native MutableMidiController instance</param>
        /// <param name="mutableMidiEvent">pointer to native MutableMidiEvent instance</param>
        /// <returns>whether it has event</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableMidiController_hasEvent(IntPtr mutableMidiController, IntPtr mutableMidiEvent);

        /// <summary>
        /// Marshalling VIS_VMM_MutableMidiController_insertEvent
        /// </summary>
        /// <param name="mutableMidiController">pointer to native MutableMidiController instance</param>
        /// <param name="pos">position</param>
        /// <param name="value">value</param>
        /// <returns>pointer to native MutableMidiEvent instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableMidiController_insertEvent(IntPtr mutableMidiController, Int32 pos, Int32 value);

        #endregion

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal MutableMidiController(IntPtr pMutableMidiController)
            : base(pMutableMidiController)
        {
        }

        /// <summary>
        /// The copy shares the handle of another MutableMidiController; both objects then refer to
        /// the same native controller.
        /// </summary>
        public MutableMidiController(MutableMidiController mutableMidiController)
            : base(mutableMidiController)
        {
        }

        /// <summary>
        /// Get parent MutableMidiPart instance.
        /// </summary>
        public MutableMidiPart Parent
        {
            get
            {
                // A zero handle from the native side means there is no parent, and it is mapped to
                // null because the wrapper constructors reject IntPtr.Zero.
                IntPtr cpppoipoi = VIS_VMM_MutableMidiController_parent(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableMidiPart(cpppoipoi);
                else
                    return null;
            } 
        }

        /// <summary>
        /// Remove MutableMidiController from parent
        /// </summary>
        public bool Remove
        {
            // Reading this property removes the controller on the native side, so merely
            // evaluating it, for example in a debugger watch, changes the data.
            get { return VIS_VMM_MutableMidiController_remove(_cppObjPtr); }
        }

        /// <summary>
        /// Get MutableMidiEvent instance by specified index.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>MutableMidiEvent instance</returns>
        public MutableMidiEvent GetEvent(UInt64 index)
        {
            // On a 32-bit process the UIntPtr conversion of an index above UInt32.MaxValue throws
            // OverflowException because the cast is checked there; on 64-bit it passes through
            // unchanged.
            IntPtr cpppoipoi = VIS_VMM_MutableMidiController_event(_cppObjPtr, (UIntPtr)index);
            // An index the native side cannot resolve comes back as zero and is returned as null,
            // not as an exception.
            if (cpppoipoi != IntPtr.Zero)
                return new MutableMidiEvent(cpppoipoi);
            else
                return null;
        }

        /// <summary>
        /// Specifies whether the MutableMidiController has specified MutableMidiEvent or not.
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEvent</param>
        /// <returns>Whether it has specified MutableMidiEvent or not.</returns>
        public bool HasEvent(MutableMidiEvent mutableMidiEvent)
        {
            // The explicit cast reads the handle directly, so passing a null event throws
            // NullReferenceException before the native call is made.
            return VIS_VMM_MutableMidiController_hasEvent(_cppObjPtr, (IntPtr)mutableMidiEvent);
        }

        /// <summary>
        /// Insert new MutableMidiEvent.
        /// </summary>
        /// <param name="pos">position</param>
        /// <param name="value">value</param>
        /// <returns> new MutableMidiEvent instance</returns>
        public MutableMidiEvent InsertEvent(Int32 pos, Int32 value)
        {
            // A zero return signals that the insert did not happen, and it is surfaced to the
            // caller as null.
            IntPtr cpppoipoi = VIS_VMM_MutableMidiController_insertEvent(_cppObjPtr, pos, value);
            if (cpppoipoi != IntPtr.Zero)
                return new MutableMidiEvent(cpppoipoi);
            else
                return null;
        }
    }
}
