/*
 * Clip subclass for saved user clips, such as the one MutableClip.Save returns, adding a Remove
 * call that passes the stored pointer to the native remove entry point.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief 作成済みのクリップ(ユーザーが作成したクリップ)
    //! このオブジェクトは管理されたDLL側からは作成/破棄できない
    //! Destroyメソッドも提供しない
    public class UserClip : Clip
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_UserClip_remove(IntPtr userClip);

        internal UserClip(IntPtr pUserClip) : base(pUserClip) { }
        public UserClip(UserClip userClip) : base(userClip) { }

        //! @brief クリップをsystemフォルダから削除
        //! @date    2015/07/02
        public bool Remove()
        {
            // Returns the native result; unlike MutableClip.Destroy it leaves the stored pointer
            // unchanged after a successful remove.
            return VIS_VMM_UserClip_remove(this._cppObjPtr);
        }
    }
}
