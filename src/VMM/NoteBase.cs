/*
 * Base wrapper that holds the raw pointer of a native note and reads its fields through one native
 * getter each. Those fields include the lyric, phoneme, position, duration, number, velocity,
 * accent, bend, decay, portamento flags and opening. Note and other derived wrappers reuse the
 * pointer field for their own native calls. Nothing here frees the native object. No getter caches
 * its value, so each property read crosses into native code and reflects the note's current state.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class NoteBase
    {
        /// <summary>
        /// One-byte bool marshalling is used for every bool result in this class, to match the
        /// native bool size.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_NoteBase_isMutable(
            IntPtr note);

        /// <summary>
        /// Returns a pointer to the lyric text, which Lyric decodes; Phoneme follows the same
        /// pattern.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_NoteBase_lyric(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_NoteBase_phoneme(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_NoteBase_isProtected(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_pos(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_duration(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_number(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_velocity(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_accent(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_bendDepth(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_bendLength(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_decay(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_NoteBase_fallPort(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_NoteBase_risePort(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VMM_NoteBase_opening(
            IntPtr note);

        /// <summary>
        /// Exposes the raw pointer so a wrapper can be handed back to native calls. A null obj
        /// makes this throw NullReferenceException.
        /// </summary>
        public static explicit operator IntPtr(NoteBase obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Native address of the wrapped note, set once by a constructor to a non-zero value. Copy
        /// construction shares it rather than duplicating the native note.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Rejects a zero pointer with ArgumentException, so every instance holds a non-zero
        /// address. The Parent getters elsewhere test for zero first and return null instead of
        /// reaching this throw.
        /// </summary>
        internal NoteBase(IntPtr pNote)
        {
            if (pNote == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pNote;
        }

        /// <summary>
        /// The new wrapper takes the same native address, so both see the same note and any later
        /// edits to it.
        /// </summary>
        protected NoteBase(NoteBase note)
        {
            if (note == null)
                throw new ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = note._cppObjPtr;
        }

        public bool IsMutable
        {
            get
            {
                return VIS_VMM_NoteBase_isMutable(_cppObjPtr);
            }
        }

        public string Lyric
        {
            get
            {
                // PtrToStringUni reads a null-terminated UTF-16 string from the returned pointer
                // into a new managed string, and gives null when the pointer is zero.
                return Marshal.PtrToStringUni(VIS_VMM_NoteBase_lyric(_cppObjPtr));
            }
        }

        public string Phoneme
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_NoteBase_phoneme(_cppObjPtr));
            }
        }

        public bool IsProtected
        {
            get
            {
                return VIS_VMM_NoteBase_isProtected(_cppObjPtr);
            }
        }

        public int Position
        {
            get
            {
                return VIS_VMM_NoteBase_pos(_cppObjPtr);
            }
        }

        public int Duration
        {
            get
            {
                return VIS_VMM_NoteBase_duration(_cppObjPtr);
            }
        }

        public int Number
        {
            get
            {
                return VIS_VMM_NoteBase_number(_cppObjPtr);
            }
        }

        public int Velocity
        {
            get
            {
                return VIS_VMM_NoteBase_velocity(_cppObjPtr);
            }
        }

        public int Accent
        {
            get
            {
                return VIS_VMM_NoteBase_accent(_cppObjPtr);
            }
        }

        public int BendDepth
        {
            get
            {
                return VIS_VMM_NoteBase_bendDepth(_cppObjPtr);
            }
        }
            
        public int BendLength
        {
            get
            {
                return VIS_VMM_NoteBase_bendLength(_cppObjPtr);
            }
        }

        public int Decay
        {
            get
            {
                return VIS_VMM_NoteBase_decay(_cppObjPtr);
            }
        }

        public bool IsFallPort
        {
            get
            {
                return VIS_VMM_NoteBase_fallPort(_cppObjPtr);
            }
        }

        public bool IsRisePort
        {
            get
            {
                return VIS_VMM_NoteBase_risePort(_cppObjPtr);
            }
        }

        public int Opening
        {
            get
            {
                return VIS_VMM_NoteBase_opening(_cppObjPtr);
            }
        }
    }
}
