using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief 編集可能なフィルタ
    public class MutableFilter : Filter
    {
        /// <summary>
        /// Each string below goes out as a null-terminated UTF-16 copy valid only during the call;
        /// a null string goes as a null pointer. U1 reads the native one-byte bool.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableFilter_addSingerGroup(IntPtr mutableFilter,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string singerGroup);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableFilter_addLanguage(IntPtr mutableFilter, int language);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableFilter_addSingerID(IntPtr mutableFilter,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string singerID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableFilter_addType(IntPtr mutableFilter,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string type);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableFilter_addGenre(IntPtr mutableFilter,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string genre);

        /// <summary>
        /// The pointer is handed to the Filter base, which holds it as _cppObjPtr for the calls
        /// below.
        /// </summary>
        internal MutableFilter(IntPtr pMutableFilter) : base(pMutableFilter) { }
        public MutableFilter(MutableFilter mutableFilter) : base(mutableFilter) { }

        //! @brief シンガーグループの追加
        public bool AddSingerGroup(string singerGroup)
        {
            // Every Add method returns the native result unchanged; nothing is recorded on the
            // managed side.
            return VIS_VMM_MutableFilter_addSingerGroup(this._cppObjPtr, singerGroup);
        }
        //! @brief 言語の追加
        public bool AddLanguage(int language)
        {
            // The language number is passed as is, without a range check.
            return VIS_VMM_MutableFilter_addLanguage(this._cppObjPtr, language);
        }
        //! @brief シンガーIDの追加
        public bool AddSingerID(string singerID)
        {
            return VIS_VMM_MutableFilter_addSingerID(this._cppObjPtr, singerID);
        }
        //! @brief タイプの追加
        public bool AddType(string type)
        {
            return VIS_VMM_MutableFilter_addType(this._cppObjPtr, type);
        }
        //! @brief ジャンルの追加
        public bool AddGenre(string genre)
        {
            return VIS_VMM_MutableFilter_addGenre(this._cppObjPtr, genre);
        }
    }
}
