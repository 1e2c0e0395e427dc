/*
 * Read-only wrapper of a native singing skill whose Parent returns the owning Note, or null when
 * native code gives a zero pointer. Duration and the weights are inherited from SingingSkillBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class SingingSkill : SingingSkillBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_SingingSkill_parent(
            IntPtr singingSkill);
    
        internal SingingSkill(IntPtr pSingingSkill)
            : base(pSingingSkill)
        {
        }

        public SingingSkill(SingingSkill singingSkill)
            : base(singingSkill)
        {
        }

        public Note Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_SingingSkill_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new Note(wrapped);
            }
        }   
    }
}
