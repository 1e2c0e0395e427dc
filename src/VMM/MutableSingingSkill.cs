/*
 * Wraps a native singing-skill object from the "vmm" library and adds setters for its duration,
 * pre-weight and post-weight on top of the getters inherited from SingingSkillBase. Each call
 * passes the wrapped pointer and argument straight to native code. Nothing is validated or cached
 * on the managed side, so every read after a setter goes back to the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableSingingSkill : SingingSkillBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableSingingSkill_parent(
            IntPtr mutableSingingSkill);

        /// <summary>
        /// The U1 return marshalling reads the native result as a one-byte bool, the same as for
        /// the other setters here; without it the marshaller would expect a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableSingingSkill_setDuration(
            IntPtr mutableSingingSkill, int duration);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableSingingSkill_setPreWeight(
            IntPtr mutableSingingSkill, int preWeight);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableSingingSkill_setPostWeight(
            IntPtr mutableSingingSkill, int postWeight);
            
        internal MutableSingingSkill(IntPtr pMutableSingingSkill)
            : base(pMutableSingingSkill)
        {
        }

        public MutableSingingSkill(MutableSingingSkill mutableSingingSkill)
            : base(mutableSingingSkill)
        {
        }

        public MutableNote Parent
        {
            get
            {
                // A zero pointer from native code means there is no parent, and it becomes null
                // instead of a wrapper.
                IntPtr wrapped = VIS_VMM_MutableSingingSkill_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new MutableNote(wrapped);
            }
        }

        /// <summary>
        /// Returns the native success flag; false is the only failure signal, since nothing is
        /// thrown on the managed side.
        /// </summary>
        public bool SetDuration(int duration)
        {
            return VIS_VMM_MutableSingingSkill_setDuration(_cppObjPtr, duration);
        }

        public bool SetPreWeight(int preWeight)
        {
            return VIS_VMM_MutableSingingSkill_setPreWeight(_cppObjPtr, preWeight);
        }

        public bool SetPostWeight(int postWeight)
        {
            return VIS_VMM_MutableSingingSkill_setPostWeight(_cppObjPtr, postWeight);
        }
    }
}
