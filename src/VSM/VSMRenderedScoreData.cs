/*
 * Wraps a native score object for one rendered entry, which holds several float pitch and dynamics
 * values plus phoneme data. The float properties pass straight through to native getters and
 * setters. Phoneme reads use two 32-byte buffers that are decoded as zero-terminated UTF-8.
 * Phoneme writes build a VSMRenderedPhonemeDataCIF struct whose names StringToUTF8ByteArray packs
 * into 8-byte zero-padded arrays. An instance either creates a new native object or wraps an
 * existing pointer, and in both cases it destroys that object on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// 音素データ管理
    /// </summary>
    public class VSMRenderedScoreData : IDisposable
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_VSMRenderedScoreDataWrap_create();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_destroy(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_VSMRenderedScoreDataWrap_notePit(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setNotePit(IntPtr cppobjptr, float notePit);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_VSMRenderedScoreDataWrap_expPit(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setExpPit(IntPtr cppobjptr, float expPit);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_VSMRenderedScoreDataWrap_pbPit(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setPbPit(IntPtr cppobjptr, float pbPit);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_VSMRenderedScoreDataWrap_vibPit(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setVibPit(IntPtr cppobjptr, float vibPit);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VSM_VSMRenderedScoreDataWrap_expDyn(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setExpDyn(IntPtr cppobjptr, float expDyn);
        /// <summary>
        /// Four integers come back through out parameters, and the two phoneme names come back
        /// through byte buffers that the caller supplies.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_phoneme(IntPtr cppobjptr,
            out int fwIndex, out int bwIndex, out int leftDur, out int rightDur,
            [MarshalAs(UnmanagedType.LPArray), Out] byte[] fromPhU,
            [MarshalAs(UnmanagedType.LPArray), Out] byte[] toPhU);
        /// <summary>
        /// The struct is passed by reference for the duration of the call.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedScoreDataWrap_setPhoneme(IntPtr cppobjptr,
            [In] ref VSMRenderedPhonemeDataCIF renderedPhonemeDataCIF);

        /// <summary>
        /// アンマネージオブジェクトへの参照
        /// </summary>
        public static explicit operator IntPtr(VSMRenderedScoreData obj)
        {
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Native handle that both constructors set and that Dispose sets back to zero.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        internal VSMRenderedScoreData()
        {
            _cppObjPtr = VIS_VSM_VSMRenderedScoreDataWrap_create();
        }

        /// <summary>
        /// パラメータ付きコンストラクタ
        /// </summary>
        internal VSMRenderedScoreData(IntPtr pScore)
        {
            // A zero pointer is rejected at once, so this constructor never leaves a wrapper
            // holding a null handle.
            if (pScore == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            // The pointer is taken as it is, so this wrapper destroys it in Dispose or the
            // finalizer just like an object it created itself.
            _cppObjPtr = pScore;
        }

        /// <summary>
        /// デストラクタ(IDisposable実装)
        /// </summary>
        public void Dispose()
        {
            VIS_VSM_VSMRenderedScoreDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            // Keeps the finalizer from destroying the handle a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~VSMRenderedScoreData()
        {
            VIS_VSM_VSMRenderedScoreDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// 音高
        /// </summary>
        public float NotePit
        {
            get
            {
                // Every float property reads and writes the native object directly; there is no
                // managed copy.
                return VIS_VSM_VSMRenderedScoreDataWrap_notePit(_cppObjPtr);
            }
            set
            {
                VIS_VSM_VSMRenderedScoreDataWrap_setNotePit(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// ピッチベンド
        /// </summary>
        public float ExpPit
        {
            get
            {
                return VIS_VSM_VSMRenderedScoreDataWrap_expPit(_cppObjPtr);
            }
            set
            {
                VIS_VSM_VSMRenderedScoreDataWrap_setExpPit(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// ピッチベンド適用後
        /// </summary>
        public float PbPit
        {
            get
            {
                return VIS_VSM_VSMRenderedScoreDataWrap_pbPit(_cppObjPtr);
            }
            set
            {
                VIS_VSM_VSMRenderedScoreDataWrap_setPbPit(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// ビブラート適用時
        /// </summary>
        public float VibPit
        {
            get
            {
                return VIS_VSM_VSMRenderedScoreDataWrap_vibPit(_cppObjPtr);
            }
            set
            {
                VIS_VSM_VSMRenderedScoreDataWrap_setVibPit(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// ディレクション[%]
        /// </summary>
        public float ExpDyn
        {
            get
            {
                return VIS_VSM_VSMRenderedScoreDataWrap_expDyn(_cppObjPtr);
            }
            set
            {
                VIS_VSM_VSMRenderedScoreDataWrap_setExpDyn(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// 音素データ
        /// </summary>
        public VSMRenderedPhonemeData Phoneme
        {
            get
            {
                // Each read fills a new managed phoneme object, so changing that object leaves the
                // native data unchanged until it is assigned back through the setter.
                var phoneme = new VSMRenderedPhonemeData();
                // Each name buffer gives the native side 32 bytes to write into.
                var buffer1 = new byte[32];
                var buffer2 = new byte[32];
                VIS_VSM_VSMRenderedScoreDataWrap_phoneme(_cppObjPtr,
                    out phoneme.FwIndex, out phoneme.BwIndex,
                    out phoneme.LeftDur, out phoneme.RightDur,
                    buffer1, buffer2);
                if (buffer1 != null)
                {
                    // The text is taken up to the first zero byte, so any bytes after it in the
                    // buffer are ignored.
                    phoneme.FromPhU = UTF8ByteArrayToString(buffer1);
                }
                if (buffer2 != null)
                {
                    phoneme.ToPhU = UTF8ByteArrayToString(buffer2);
                }
                return phoneme;
            }
            set
            {
                // The four integer fields are copied as they are, and then the two names are
                // packed.
                var cifStruct = new VSMRenderedPhonemeDataCIF();
                cifStruct.FwIndex = value.FwIndex;
                cifStruct.BwIndex = value.BwIndex;
                cifStruct.LeftDur = value.LeftDur;
                cifStruct.RightDur = value.RightDur;
                // The native struct holds eight bytes per phoneme string, including the terminating
                // zero the native side expects.
                var arysize = 8;
                // A name that needs more than seven UTF-8 bytes gets no buffer, because
                // StringToUTF8ByteArray returns null and that null is stored in the struct field.
                cifStruct.FromPhU = StringToUTF8ByteArray(value.FromPhU, arysize);
                cifStruct.ToPhU = StringToUTF8ByteArray(value.ToPhU, arysize);
                VIS_VSM_VSMRenderedScoreDataWrap_setPhoneme(_cppObjPtr, ref cifStruct);
            }
        }
        /// <summary>
        /// Counts the UTF-8 bytes plus one for the terminator, since code page 65001 is UTF-8. For
        /// "a" the size is 2, which fits in 8, so the result is an 8-byte array holding the letter
        /// and then seven zeros. An eight-letter ASCII name needs 9 bytes and gets null.
        /// </summary>
        private static byte[] StringToUTF8ByteArray(string text, int arraysize)
        {
            var size = Encoding.GetEncoding(65001).GetByteCount(text) + 1;
            if (arraysize < size)
            {
                return null;
            }

            // A new array starts zeroed, so the bytes after the copied text already serve as the
            // terminator and the padding.
            var buffer = new byte[arraysize];
            Encoding.UTF8.GetBytes(text).CopyTo(buffer, 0);
            return buffer;
        }
        private static string UTF8ByteArrayToString(byte[] buffer)
        {
            // The index of the first zero byte is the text length; for the bytes 'k', 'a', 0, ...
            // it is 2, and the result is "ka".
            int size = Array.FindIndex(buffer, b => b == 0);
            return Encoding.UTF8.GetString(buffer, 0, size);
        }
    }
}
