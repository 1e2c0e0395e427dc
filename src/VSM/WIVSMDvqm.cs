/*
 * Wraps a native Dvqm object whose parent is a note, exposing its database ID, name ID, speed and
 * top factor through native getters and setters. Each value setter first clears the native protect
 * flag. SetSpeed, SetTopFactor, SetDBIDByCompID and SetNameIDByLevelNames put the previous flag
 * back afterwards. SetDBID and SetNameID instead switch protection on whenever the new ID is zero
 * or more. Equality and hashing use the native pointer, so separate wrappers of one object compare
 * equal. Reset runs the setters in a fixed order to reach the empty state that IsEmpty checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMDvqm
    {
        #region インポートC API

        /// <summary>
        /// Returns the native result code directly as the VSMResult enum.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMDvqm_lastError(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMDvqm_sequence(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMDvqm_parent(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_isProtected(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMDvqm_dbID(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMDvqm_nameID(IntPtr cppobjptr);

        /// <summary>
        /// The level names travel as a pointer taken from a VSMDvqmLevelNamesData through its
        /// explicit cast.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setNameIDByLevelNames(IntPtr cppobjptr,
                                                                           [In, MarshalAs(UnmanagedType.LPWStr)]
                                                                       string compID, IntPtr pLevelNamesData);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMDvqm_speed(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_WIVSMDvqm_topFactor(IntPtr cppobjptr);

        /// <summary>
        /// The flag is marshalled as a single byte (U1).
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMDvqm_protect(IntPtr cppobjptr,
                                                             [MarshalAs(UnmanagedType.U1)] bool isProtect);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setDBID(IntPtr cppobjptr, int dbID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setDBIDByCompID(IntPtr cppobjptr,
                                                                     [In, MarshalAs(UnmanagedType.LPWStr)]
                                                                       string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setNameID(IntPtr cppobjptr, int nameID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setSpeed(IntPtr cppobjptr, int speed);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMDvqm_setTopFactor(IntPtr cppobjptr, float topFactor);

        #endregion


        #region キャスト演算子のオーバーロード
        /// <summary>
        /// Exposes the raw pointer for passing this object back to native calls.
        /// </summary>
        public static explicit operator IntPtr(WIVSMDvqm obj){
            return obj._cppObjPtr;
        }
        #endregion


        #region 非公開メンバ, コンストラクタ

        /// <summary>
        /// Zero by default. The internal constructor replaces it with a non-zero pointer and
        /// rejects zero.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Two wrappers are equal when they hold the same native pointer, even if they are
        /// different instances. Null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }
            
            WIVSMDvqm item = obj as WIVSMDvqm;
            if (item == null) {
                return false;
            }  

            return _cppObjPtr == item._cppObjPtr;
        }

        /// <summary>
        /// Truncates the pointer to 32 bits. Equal pointers still give equal hashes, which keeps
        /// this consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_cppObjPtr.ToInt64();
        }

        //  非公開でのみ呼び出されることを想定したコンストラクタ
        internal WIVSMDvqm(IntPtr pDvqm)
        {
            // Rejecting zero here means every instance built by this constructor refers to a
            // native object.
            if (pDvqm == IntPtr.Zero) {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pDvqm;
        }
        #endregion

        #region ラップしたC\C++の関数

        /// <summary>
        /// Returns a new wrapper on each read, or null when native code returns a zero pointer.
        /// </summary>
        public WIVSMSequence Sequence{
            get{
                IntPtr ptr = VIS_VSM_WIVSMDvqm_sequence(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMSequence(ptr, false);
            }
        }

        public WIVSMNote Parent{
            get{
                IntPtr ptr = VIS_VSM_WIVSMDvqm_parent(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMNote(ptr);
            }
        }

        public int DBID{
            get{
                return VIS_VSM_WIVSMDvqm_dbID(_cppObjPtr);            
            }
        }
        
        public int NameID{
            get{
                return VIS_VSM_WIVSMDvqm_nameID(_cppObjPtr);            
            }
        }

        public int Speed{
            get{
                return VIS_VSM_WIVSMDvqm_speed(_cppObjPtr);            
            }
        }

        public float TopFactor{
            get{
                return VIS_VSM_WIVSMDvqm_topFactor(_cppObjPtr);            
            }
        }

        /// <summary>
        /// Reads the native protect flag that the setters below clear and set.
        /// </summary>
        public bool IsProtect{
            get{
                return VIS_VSM_WIVSMDvqm_isProtected(_cppObjPtr);            
            }
        }
        
        /// <summary>
        /// 最終エラーを取得する
        /// </summary>
        /// <returns>エラー</returns>
        public VSMResult LastError()
        {
            return VIS_VSM_WIVSMDvqm_lastError(_cppObjPtr);
        }

        /// <summary>
        /// The previous protect state is not restored. Protection is switched on for any dbID of
        /// zero or more, even when the native call failed, and is left off for negative IDs. So
        /// SetDBID(-1) leaves the object unprotected.
        /// </summary>
        public bool SetDBID(int dbID){
            SetProtect(false);
            var ret_ = VIS_VSM_WIVSMDvqm_setDBID(_cppObjPtr, dbID);
            if (0 <= dbID)
                SetProtect(true);
            return ret_;
        }

        /// <summary>
        /// 歌唱データベースを設定する
        /// </summary>
        /// <param name="compID">コンポーネントID</param>
        /// <returns>成功すればtrue</returns>
        public bool SetDBIDByCompID(string compID){
            // Saves the current flag so it can be restored whatever the native call returns.
            var prot_ = IsProtect;
            SetProtect(false);
            bool ret_ = VIS_VSM_WIVSMDvqm_setDBIDByCompID(_cppObjPtr, compID);
            SetProtect(prot_);
            
            return ret_;
        }

        /// <summary>
        /// Follows the same protect rule as SetDBID: on for nameID of zero or more, off for
        /// negative values.
        /// </summary>
        public bool SetNameID(int nameID){
            SetProtect(false);
            var ret_ = VIS_VSM_WIVSMDvqm_setNameID(_cppObjPtr, nameID);
            if (0 <= nameID)
                SetProtect(true);
            return ret_;
        }

        /// <summary>
        /// Restores the protect flag that was in place before the call, whether or not the speed
        /// was accepted.
        /// </summary>
        public bool SetSpeed(int speed){
            var prot_ = IsProtect;
            SetProtect(false);
            bool ret_ = VIS_VSM_WIVSMDvqm_setSpeed(_cppObjPtr, speed);
            SetProtect(prot_);
            
            return ret_;
        }

        /// <summary>
        /// Same save, clear and restore pattern as SetSpeed.
        /// </summary>
        public bool SetTopFactor(float topFactor){
            var prot_ = IsProtect;
            SetProtect(false);
            bool ret_ = VIS_VSM_WIVSMDvqm_setTopFactor(_cppObjPtr, topFactor);
            SetProtect(prot_);
            
            return ret_;
        }
        
        /// <summary>
        /// Sets the native flag directly, with no save or restore.
        /// </summary>
        public void SetProtect(bool isProtect)
        {
            VIS_VSM_WIVSMDvqm_protect(_cppObjPtr, isProtect);
        }

        /// <summary>
        /// レベル名群にて指示
        /// </summary>
        public bool SetNameIDByLevelNames(string compID, List<string> levelNames){
            // The null checks run before protection is touched, so a null argument leaves the flag
            // unchanged. Every later early return restores the saved flag first.
            if(compID == null)
                return false;
            if (levelNames == null)
                return false;
            var prot_ = IsProtect;
            SetProtect(false);
            VSMDvqmLevelNamesData data = new VSMDvqmLevelNamesData();
            if (data == null) {
                SetProtect(prot_);
                return false;
            }
            // Names are added in list order. The first null or empty name, or the first one
            // AddLevelName rejects, aborts the call with false and nothing is sent to native code.
            for (int i = 0; i < levelNames.Count; ++i) {
                var lvName = levelNames[i];
                if (string.IsNullOrEmpty(lvName)) {
                    SetProtect(prot_);
                    return false;
                }
                if (!data.AddLevelName(lvName)){
                    SetProtect(prot_);
                    return false;
                }
            }

            // An empty list still reaches native code, as an empty level-names set.
            var ret_ = VIS_VSM_WIVSMDvqm_setNameIDByLevelNames(_cppObjPtr, compID, (IntPtr)data);
            SetProtect(prot_);

            return ret_;
        }

        #region 追加
        
        /// <summary>
        /// True only when both IDs are -1. For example, DBID -1 with NameID 3 is not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (DBID != -1 || NameID != -1) ? false : true;
            }
        }
        
        /// <summary>
        /// Stops at the first failing setter, and the values already set stay set. After a full
        /// success the object is unprotected: the -1 IDs leave protection off, and SetSpeed and
        /// SetTopFactor restore that off state.
        /// </summary>
        public bool Reset(){
            if (!SetDBID(-1))
                return false;
            if (!SetNameID(-1))
                return false;
            if (!SetSpeed(50))
                return false;
            if (!SetTopFactor(1.0f))
                return false;
            return true;
        }
        #endregion
        #endregion
    }
}
