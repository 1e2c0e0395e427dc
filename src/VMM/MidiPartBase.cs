/*
 * Supplies the read-only data shared by MIDI parts: duration, style name, voice bank ID, language
 * ID, and the counts of audio effects, MIDI effects and notes. Each getter passes the inherited
 * _cppObjPtr to one native function. Strings arrive as UTF-16 pointers and are copied into managed
 * strings. Counts arrive as size_t values and are widened to UInt64 for use with the indexed
 * getters of MidiPart.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MidiPartBase : PartBase
    {
        #region native interface

        /// <summary>
        /// The Int32 exports return their value directly with no failure flag. The Num exports
        /// below differ: they return a success flag and write the count through an out parameter.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 VIS_VMM_MidiPartBase_duration(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPartBase_styleName(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPartBase_voiceBankID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 VIS_VMM_MidiPartBase_langID(IntPtr part);

        /// <summary>
        /// U1 reads the success flag as a one-byte native bool. The count itself comes back through
        /// the out UIntPtr, which is size_t wide.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPartBase_numAudioEffects(IntPtr part, out UIntPtr numAudioEffects);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPartBase_numMidiEffects(IntPtr part, out UIntPtr numMidiEffects);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPartBase_numNotes(IntPtr part, out UIntPtr numNotes);

        #endregion

        internal MidiPartBase(IntPtr pPart)
            : base(pPart)
        {
        }

        public MidiPartBase(MidiPartBase part)
            : base(part)
        {
        }

        /// <summary>
        /// MidiPartの演奏時間を取得します。単位：PPQ
        /// </summary>
        public Int32 Duration
        {
            get
            {
                return VIS_VMM_MidiPartBase_duration(_cppObjPtr);
            }
        }

        /// <summary>
        /// スタイル名を取得する。
        /// </summary>
        /// <returns>スタイル名</returns>
        public String StyleName
        {
            get
            {
                // PtrToStringUni copies the text up to its UTF-16 terminator, and a zero pointer
                // gives null rather than an empty string. The same holds for VoiceBankID.
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_styleName(_cppObjPtr));
            }
        }

        /// <summary>
        /// ボイスバンクIDを取得する。
        /// </summary>
        /// <returns>ボイスバンクID</returns>
        public String VoiceBankID
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_voiceBankID(_cppObjPtr));
            }
        }

        /// <summary>
        /// 言語IDを取得する。
        /// </summary>
        /// <returns>言語ID</returns>
        public Int32 LangID
        {
            get
            {
                return VIS_VMM_MidiPartBase_langID(_cppObjPtr);
            }
        }

        /// <summary>
        /// MidiPartが含むオーディオエフェクトの総数を取得します。
        /// </summary>
        public UInt64 NumAudioEffects
        {
            get
            {
                UIntPtr size = UIntPtr.Zero;
                // A failed native call returns 0, so it looks the same as a part with no audio
                // effects.
                if (!VIS_VMM_MidiPartBase_numAudioEffects(_cppObjPtr, out size))
                {
                    return 0;
                }

                // Reading with the accessor that matches the pointer width keeps the full native
                // value. The ternary's type is UInt64, so a count of 5 in a 32-bit process becomes
                // 5UL.
                return (UIntPtr.Size == 4) ? size.ToUInt32() : size.ToUInt64();
            }
        }

        /// <summary>
        /// MidiPartが含むミディエフェクトの総数を取得します。
        /// </summary>
        public UInt64 NumMidiEffects
        {
            get
            {
                UIntPtr size = UIntPtr.Zero;
                // Uses the same failure and width handling as NumAudioEffects: 0 when the native
                // call fails, otherwise the size_t count widened to UInt64.
                if (!VIS_VMM_MidiPartBase_numMidiEffects(_cppObjPtr, out size))
                {
                    return 0;
                }

                return (UIntPtr.Size == 4) ? size.ToUInt32() : size.ToUInt64();
            }
        }

        /// <summary>
        /// MidiPartが含むノートの総数を取得する。
        /// </summary>
        public UInt64 NumNotes
        {
            get
            {
                UIntPtr size = UIntPtr.Zero;
                // A failure also reads as 0 here, which cannot be told apart from a part with no
                // notes.
                if (!VIS_VMM_MidiPartBase_numNotes(_cppObjPtr, out size))
                {
                    return 0;
                }

                return (UIntPtr.Size == 4) ? size.ToUInt32() : size.ToUInt64();
            }
        }
    }
}
