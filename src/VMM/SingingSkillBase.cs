/*
 * Base wrapper that holds a native singing-skill pointer and reads its editability, duration,
 * pre-weight and post-weight through one uncached native getter each. SingingSkill and
 * MutableSingingSkill derive from it and reuse its pointer field for their own native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class SingingSkillBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_SingingSkillBase_isMutable(
            IntPtr singingSkill);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_SingingSkillBase_duration(
            IntPtr singingSkill);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_SingingSkillBase_preWeight(
            IntPtr singingSkill);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_SingingSkillBase_postWeight(
            IntPtr singingSkill);
            
        /// <summary>
        /// Used where a wrapper must be passed back as a raw pointer; a null obj makes it throw
        /// NullReferenceException.
        /// </summary>
        public static explicit operator IntPtr(SingingSkillBase obj)
        {
            return obj._cppObjPtr;
        }

        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Zero pointers are rejected with ArgumentException, which is why the derived Parent
        /// getters test for zero before constructing a wrapper.
        /// </summary>
        internal SingingSkillBase(IntPtr pSingingSkill)
        {
            if (pSingingSkill == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pSingingSkill;
        }

        /// <summary>
        /// Shares the source's native address, and no native copy is made, so both wrappers read
        /// and edit the same skill.
        /// </summary>
        protected SingingSkillBase(SingingSkillBase singingSkill)
        {
            if (singingSkill == null)
                throw new ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = singingSkill._cppObjPtr;
        }

        public bool IsMutable
        {
            get
            {
                return VIS_VMM_SingingSkillBase_isMutable(_cppObjPtr);
            }
        }

        public int Duration
        {
            get
            {
                return VIS_VMM_SingingSkillBase_duration(_cppObjPtr);
            }
        }

        public int PreWeight
        {
            get
            {
                return VIS_VMM_SingingSkillBase_preWeight(_cppObjPtr);
            }
        }
        
        public int PostWeight
        {
            get
            {
                return VIS_VMM_SingingSkillBase_postWeight(_cppObjPtr);
            }
        }
    }
}
