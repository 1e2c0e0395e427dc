/*
 * Read-only view of a native filter's five lists: singer groups, languages, singer IDs, types and
 * genres. Each list has a count property and an index accessor; counts turn a failed native call
 * into 0, and accessors convert the returned UTF-16 pointers to strings, except languages, which
 * come back as plain ints. The enumerator methods join the two, walking indices from 0 while
 * re-reading the count on every step and, for string lists, skipping null or empty entries. Copies
 * made with the protected constructor share the same native pointer, and nothing here frees it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief フィルタ
    //! フィルタ情報使用時に自動で作成されるフィルタ情報
    //! フィルタ情報使用後は不要なため、このクラスに対しては
    //! Destroyメソッドを提供しない
    public class Filter
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Filter_numSingerGroups(IntPtr filter,
                                                        out UIntPtr numSingerGroup);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Filter_singerGroup(IntPtr filter,
                                                        UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Filter_numLanguages(IntPtr filter,
                                                out UIntPtr numLanguage);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_Filter_language(IntPtr filter,
                                                UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Filter_numSingerIDs(IntPtr filter,
                                                out UIntPtr numSignerIDs);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Filter_singerID(IntPtr filter,
                                                    UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Filter_numTypes(IntPtr filter,
                                                out UIntPtr numTypes);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Filter_type(IntPtr filter,
                                                UIntPtr index);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Filter_numGenres(IntPtr filter,
                                                out UIntPtr numGenres);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Filter_genre(IntPtr filter,
                                                UIntPtr index);

        /// <summary>
        /// Lets callers pass this filter's native pointer to other interop calls that take a
        /// filter.
        /// </summary>
        public static explicit operator IntPtr(Filter obj) => obj._cppObjPtr;
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        /// <summary>
        /// Rejects a zero pointer, so a native lookup that returned nothing cannot become a live
        /// wrapper; callers must check for zero first.
        /// </summary>
        internal Filter(IntPtr pFilter)
        {
            if(pFilter == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            this._cppObjPtr = pFilter;
        }
        /// <summary>
        /// Copies only the pointer, not the native filter, so the new wrapper and the source refer
        /// to the same native object.
        /// </summary>
        protected Filter(Filter filter)
        {
            if(filter == null)
                throw new ArgumentNullException("オブジェクトがnull");
            this._cppObjPtr = filter._cppObjPtr;
        }

        //! @brief フィルタに含まれているシンガーグループの総数
        //! @date    2015/07/02
        public ulong NumSingerGroups
        {
            get
            {
                var numSingerGroup = UIntPtr.Zero;
                var ret = VIS_VMM_Filter_numSingerGroups(
                    this._cppObjPtr,
                    out numSingerGroup);
                // A false return means the count could not be read; it is reported as 0, the same
                // as an empty list, so enumeration then yields nothing.
                if(!ret)
                    return 0;
                // In a 64-bit process the value is read with ToUInt64, in a 32-bit one with
                // ToUInt32, and both are widened to ulong; the other four counts below follow the
                // same steps.
                return (UIntPtr.Size==4)
                    ? (ulong)numSingerGroup.ToUInt32()
                    : (ulong)numSingerGroup.ToUInt64();
            }
        }
        //! @brief フィルタに含まれている言語の総数
        //! @date    2015/07/02
        public ulong NumLanguages
        {
            get
            {
                var numLanguage = UIntPtr.Zero;
                var ret = VIS_VMM_Filter_numLanguages(
                    this._cppObjPtr,
                    out numLanguage);
                // As with singer groups, a failed read and an empty language list both give 0.
                if(!ret)
                    return 0;
                return (UIntPtr.Size==4)
                    ? (ulong)numLanguage.ToUInt32()
                    : (ulong)numLanguage.ToUInt64();
            }
        }
        //! @brief フィルタに含まれるシンガーIDのの総数
        //! @date    2015/07/02
        public ulong NumSingerIDs
        {
            get
            {
                var numSingerIDs = UIntPtr.Zero;
                var ret = VIS_VMM_Filter_numSingerIDs(
                    this._cppObjPtr,
                    out numSingerIDs);
                if(!ret)
                    return 0;
                return (UIntPtr.Size==4)
                    ? (ulong)numSingerIDs.ToUInt32()
                    : (ulong)numSingerIDs.ToUInt64();
            }
        }
        //! @brief フィルタに含まれるタイプの総数
        //! @date    2015/07/02
        public ulong NumTypes
        {
            get
            {
                var numTypes = UIntPtr.Zero;
                var ret = VIS_VMM_Filter_numTypes(
                    this._cppObjPtr,
                    out numTypes);
                if(!ret)
                    return 0;
                return (UIntPtr.Size==4)
                    ? (ulong)numTypes.ToUInt32()
                    : (ulong)numTypes.ToUInt64();
            }
        }
        //! @brief フィルタに含まれているジャンルの総数
        //! @date    2015/07/02
        public ulong NumGenres
        {
            get
            {
                var numGenres = UIntPtr.Zero;
                var ret = VIS_VMM_Filter_numGenres(
                    this._cppObjPtr,
                    out numGenres);
                if(!ret)
                    return 0;
                return (UIntPtr.Size==4)
                    ? (ulong)numGenres.ToUInt32()
                    : (ulong)numGenres.ToUInt64();
            }
        }

        //! @brief インデックスで指定したシンガーグループ名
        //! @date    2015/07/02
        public string SignerGroup(ulong index)
        {
            var pStr = VIS_VMM_Filter_singerGroup(
                    this._cppObjPtr, 
                    (UIntPtr)index);
            // A zero pointer from the native side becomes null through PtrToStringUni;
            // SingerGroupEnumerator drops such entries.
            return Marshal.PtrToStringUni(pStr);
        }
        //! @brief インデックスで指定した言語
        //! @date    2015/07/02
        public int Language(ulong index)
        {
            // The native call returns the language as an int value directly, so no string
            // conversion or null handling applies.
            var pStr = VIS_VMM_Filter_language(
                    this._cppObjPtr, 
                    (UIntPtr)index);
            return pStr;
        }
        //! @brief インデックスで指定したシンガーID
        //! @date    2015/07/02
        public string SingerID(ulong index)
        {
            var pStr = VIS_VMM_Filter_singerID(
                    this._cppObjPtr, 
                    (UIntPtr)index);
            // Returns null when the native side yields a zero pointer; callers looping up to
            // NumSingerIDs have to handle that themselves.
            return Marshal.PtrToStringUni(pStr);
        }
        //! @brief インデックスで指定したタイプ名
        //! @date    2015/07/02
        public string Type(ulong index)
        {
            var pStr = VIS_VMM_Filter_type(
                    this._cppObjPtr, 
                    (UIntPtr)index);
            // Null for a zero pointer; TypeEnumerator filters these out.
            return Marshal.PtrToStringUni(pStr);
        }
        //! @brief インデックスで指定したジャンル名
        //! @date    2015/07/02
        public string Genre(ulong index)
        {
            var pStr = VIS_VMM_Filter_genre(
                    this._cppObjPtr, 
                    (UIntPtr)index);
            // Null for a zero pointer; GenreEnumerator filters these out.
            return Marshal.PtrToStringUni(pStr);
        }

        //! @brief シンガーグループの要素を列挙するRangedなforで使う列挙子を返す
        //! @date    2015/08/19
        public IEnumerable<string> SingerGroupEnumerator()
        {
            // The loop condition calls NumSingerGroups, and so the native count function, before
            // every element, so the bound follows any change in the native list during
            // enumeration.
            for(ulong i=0; i<this.NumSingerGroups; ++i)
            {
                // Example: with three groups where index 1 returns a zero pointer, indices 0 and 2
                // are yielded and the sequence has two items, one fewer than NumSingerGroups.
                var singerfile = this.SignerGroup(i);
                if(!string.IsNullOrEmpty(singerfile))
                    yield return singerfile;
            }
        }
        //! @brief 言語の要素を列挙するRangedなforで使う列挙子を返す
        //! @date    2015/08/19
        public IEnumerable<int> LanguageEnumerator()
        {
            // Enumeration is lazy: no native call happens until iteration starts, and a failed
            // count read ends the sequence at once because NumLanguages then returns 0.
            for(ulong i=0; i<this.NumLanguages; ++i)
            {
                var language = this.Language(i);
                // Every language value is yielded, including 0 or negative ones, since ints get no
                // empty check.
                yield return language;
            }
        }
        //! @brief タイプの要素を列挙するRangedなforで使う列挙子を返す
        //! @date    2015/08/19
        public IEnumerable<string> TypeEnumerator()
        {
            for(ulong i=0; i<this.NumTypes; ++i)
            {
                var type = this.Type(i);
                // Empty strings are dropped as well as null, so a type named "" never appears in
                // the sequence.
                if(!string.IsNullOrEmpty(type))
                    yield return type;
            }
        }
        //! @brief ジャンルの要素を列挙するRangedなforで使う列挙子を返す
        //! @date    2015/08/19
        public IEnumerable<string> GenreEnumerator()
        {
            for(ulong i=0; i<this.NumGenres; ++i)
            {
                var genre = this.Genre(i);
                // Same filtering as types: null and empty genre names are skipped, so the count
                // yielded can be below NumGenres.
                if(!string.IsNullOrEmpty(genre))
                    yield return genre;
            }
        }
    }
}
