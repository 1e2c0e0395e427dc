/*
 * Wraps one native media manager from the vmm library in a disposable .NET object, holding its
 * pointer in a single field that every member passes to a native call. An instance is built only
 * from a non-zero pointer. Dispose or the finalizer hands that pointer back to the native destroy
 * call. Callers load clip files with ReadAllClipFiles or ReadUserClipFiles, then read counts and
 * fetch clips by index, each returned as a new wrapper around a native pointer. AllClipEnumerator
 * walks the system clips and then the user clips through those same count and index members.
 */
namespace Ralleria.VOCALOID.VMM
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Collections.Generic;

    public sealed class MediaManager : IDisposable
    {
        // extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_destroy(IntPtr manager);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_appID(IntPtr manager);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_systemClipDirPath(IntPtr manager);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VMMError VIS_VMM_Manager_readAllClipFiles(IntPtr manager);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VMMError VIS_VMM_Manager_readUserClipFiles(IntPtr manager);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_numSystemClips(IntPtr manager, out UIntPtr numSystemClips);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_systemClip(IntPtr manager, UIntPtr index);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_hasSystemClip(IntPtr manager, IntPtr systemClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_userClipDirPath(IntPtr manager);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_numUserClips(IntPtr manager, out UIntPtr numUserClips);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_userClip(IntPtr manager, UIntPtr index);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_hasUserClip(IntPtr manager, IntPtr userClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_Manager_createMutableClip(IntPtr manager);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_Manager_hasMutableClip(IntPtr manager, IntPtr mutableClip);

        /// <summary>
        /// Exposes the raw native pointer so other code, such as MediaManagerIF.HasMediaManager,
        /// can pass this manager to native calls. After Dispose it yields IntPtr.Zero.
        /// </summary>
        public static explicit operator IntPtr(MediaManager obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Native manager pointer. It is non-zero from construction until Dispose or finalization
        /// sets it back to zero.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        internal MediaManager(IntPtr pMediaManager)
        {
            // A zero pointer is refused here, so every wrapper starts with a real native object.
            // CreateMediaManager catches this exception and returns null instead.
            if (pMediaManager == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pMediaManager;
        }

        public void Dispose()
        {
            // Destroys the native manager first, then clears the pointer so the field no longer
            // refers to the destroyed object.
            VIS_VMM_Manager_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            // Tells the runtime not to run the finalizer, which would otherwise call destroy a
            // second time on the same object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, so a manager dropped without disposal still has
        /// its native object destroyed during garbage collection.
        /// </summary>
        ~MediaManager()
        {
            VIS_VMM_Manager_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// 本インスタンスからVSQファイルを操作する使用アプリケーションを識別するID
        /// </summary>
        public String AppID
        {
            get
            {
                // PtrToStringUni reads a null-terminated UTF-16 string at the native pointer and
                // returns null when that pointer is zero.
                return Marshal.PtrToStringUni(VIS_VMM_Manager_appID(_cppObjPtr));
            }
        }
        /// <summary>
        /// 本インスタンスが使用するシステムクリップファイルディレクトリのパス
        /// </summary>
        public String SystemClipDirPath
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_Manager_systemClipDirPath(_cppObjPtr));
            }
        }
        /// <summary>
        /// 本インスタンスが使用するユーザクリップファイルディレクトリのパス
        /// </summary>
        public String UserClipDirPath
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_Manager_userClipDirPath(_cppObjPtr));
            }
        }
        /// <summary>
        /// システムクリップ数
        /// </summary>
        public ulong NumSystemClips
        {
            get
            {
                UIntPtr numSystemClips = UIntPtr.Zero;
                // A failed native count is reported as 0, which makes the system-clip loop in
                // AllClipEnumerator yield nothing.
                if (!VIS_VMM_Manager_numSystemClips(_cppObjPtr, out numSystemClips))
                {
                    return 0;
                }
                // UIntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the read width
                // follows the process. A native count of 5 comes back as 5 either way.
                if (UIntPtr.Size != 4)
                {
                    return numSystemClips.ToUInt64();
                }
                return numSystemClips.ToUInt32();
            }
        }
        /// <summary>
        /// ユーザクリップ数
        /// </summary>
        public ulong NumUserClips
        {
            get
            {
                UIntPtr numUserClips = UIntPtr.Zero;
                // Same pattern as NumSystemClips: a failure reads as 0, otherwise the
                // pointer-width count is widened to ulong.
                if (!VIS_VMM_Manager_numUserClips(_cppObjPtr, out numUserClips))
                {
                    return 0;
                }
                if (UIntPtr.Size != 4)
                {
                    return numUserClips.ToUInt64();
                }
                return numUserClips.ToUInt32();
            }
        }

        /// <summary>
        /// すべてのクリップファイルを読み込む
        /// </summary>
        /// <returns>エラーの結果</returns>
        public VMMError ReadAllClipFiles()
        {
            // Returns the native status code unchanged and never throws on a bad status, so the
            // caller must inspect the returned value.
            return VIS_VMM_Manager_readAllClipFiles(_cppObjPtr);
        }
        /// <summary>
        /// ユーザクリップファイルを読みこむ
        /// </summary>
        /// <returns>エラーの結果</returns>
        public VMMError ReadUserClipFiles()
        {
            // Like ReadAllClipFiles, the native status is passed straight back for the caller to
            // check.
            return VIS_VMM_Manager_readUserClipFiles(_cppObjPtr);
        }

        /// <summary>
        /// SystemClipの取得
        /// </summary>
        /// <param name="index">indexで指定した位置のSystemClip</param>
        /// <returns></returns>
        public SystemClip SystemClip(ulong index)
        {
            // The ulong index is narrowed to UIntPtr, and in a 32-bit process an index above
            // uint.MaxValue makes this conversion throw OverflowException. Each call builds a new
            // SystemClip wrapper, so two calls with the same index give two different objects.
            return new SystemClip(VIS_VMM_Manager_systemClip(_cppObjPtr, (UIntPtr)index));
        }
        /// <summary>
        /// SystemClipを保持しているかどうか
        /// </summary>
        /// <param name="systemClip">システムクリップ</param>
        /// <returns></returns>
        public bool HasSystemClip(SystemClip systemClip)
        {
            // Passes the clip's native pointer through its explicit IntPtr conversion, then asks
            // the native manager whether it holds that clip.
            return VIS_VMM_Manager_hasSystemClip(_cppObjPtr, (IntPtr)systemClip);
        }
        /// <summary>
        /// UserClipの取得
        /// </summary>
        /// <param name="index">indexで指定した位置のUserClip</param>
        /// <returns></returns>
        public UserClip UserClip(ulong index)
        {
            // Same narrowing and fresh-wrapper behaviour as SystemClip, applied to the user-clip
            // list.
            return new UserClip(VIS_VMM_Manager_userClip(_cppObjPtr, (UIntPtr)index));
        }
        /// <summary>
        /// UserClipを保持しているかどうか
        /// </summary>
        /// <param name="userClip">ユーザクリップ</param>
        /// <returns></returns>
        public bool HasUserClip(UserClip userClip)
        {
            return VIS_VMM_Manager_hasUserClip(_cppObjPtr, (IntPtr)userClip);
        }
        /// <summary>
        /// 新しいMutableClipを生成する
        /// </summary>
        /// <returns>MutableClip</returns>
        public MutableClip CreateMutableClip()
        {
            // A zero pointer means the native side made no clip, so null is returned rather than a
            // wrapper.
            IntPtr pMutableClip = VIS_VMM_Manager_createMutableClip(_cppObjPtr);
            if (IntPtr.Zero == pMutableClip)
            {
                return null;
            }
            return new MutableClip(pMutableClip);
        }
        /// <summary>
        /// MutableClipを保持しているかどうか
        /// </summary>
        /// <param name="mutableClip">クリップ編集オブジェクト</param>
        /// <returns></returns>
        public bool HasMutableClip(MutableClip mutableClip)
        {
            return VIS_VMM_Manager_hasMutableClip(_cppObjPtr, (IntPtr)mutableClip);
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration starts. System clips come first, then user
        /// clips. Each loop condition reads the count property again, so every step costs one
        /// native count call plus one fetch.
        /// </summary>
        public IEnumerable<Clip> AllClipEnumerator()
        {
            for (ulong i = 0; i < this.NumSystemClips; i++)
            {
                var clip = this.SystemClip(i);
                if (null != clip)
                {
                    yield return clip;
                }
            }
            // User clips start only after every system index has been visited. With 2 system and 3
            // user clips, system indices 0 to 1 and then user indices 0 to 2 are fetched.
            for (ulong i = 0; i < this.NumUserClips; i++)
            {
                var clip = this.UserClip(i);
                if (null != clip)
                {
                    yield return clip;
                }
            }
        }
    }
}
