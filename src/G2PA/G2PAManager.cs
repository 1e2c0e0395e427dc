/*
 * Wraps the native grapheme-to-phoneme manager. The lyrics, phoneme and syllable setters,
 * ResetPhonemes and DeleteNote pass the manager handle with a caller's note or part handle
 * straight to the g2pa library and return its success flag. CandidatePhonemes asks the native side
 * for a candidates object, copies every candidate's syllable and phoneme strings into managed
 * lists, then destroys that object. Instances are built by G2PAManagerIF.CreateManager through the
 * internal constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// Owns one native G2PA manager handle. Dispose or the finalizer destroys it once.
    /// Notes and parts are passed as their native handles.
    /// </summary>
    public sealed class G2PAManager : IDisposable
    {
        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_G2PA_DestroyManager(IntPtr pG2PAManager);

        /// <summary>
        /// U1 reads the return as a single byte, matching a one-byte native bool rather than the
        /// four-byte Win32 BOOL default. The lyrics go out as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_G2PA_SetLyrics(IntPtr pG2PAManager, IntPtr pNote,
            [In, MarshalAs(UnmanagedType.LPWStr)] string lyrics);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_G2PA_SetPhonemes(IntPtr pG2PAManager, IntPtr pNote,
            [In, MarshalAs(UnmanagedType.LPWStr)] string phonemes);

        /// <summary>
        /// The array is marshalled as sequential structs of two UTF-16 string pointers. The size is
        /// passed separately and is not checked against the array length here.
        /// </summary>
        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_G2PA_SetSyllables(IntPtr pG2PAManager, IntPtr pNote,
            [In] SyllableData[] syllables, int size);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_G2PA_ResetPhonemes(IntPtr pG2PAManager, IntPtr pPart);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_G2PA_DeleteNote(IntPtr pG2PAManager, IntPtr pNote);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_G2PA_CreateCandidates(IntPtr pG2PAManager, IntPtr pNote,
            [In, MarshalAs(UnmanagedType.LPWStr)] string lyrics);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_G2PA_DestroyCandidates(IntPtr pCandidates);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_G2PA_GetNumCandidates(IntPtr pCandidates);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_G2PA_GetNumCandidateSyllables(IntPtr pCandidates, int index);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_G2PA_GetCandidateSyllable(IntPtr pCandidates, int index, int syllableIndex);

        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_G2PA_GetCandidatePhoneme(IntPtr pCandidates, int index, int syllableIndex);

        /// <summary>
        /// This handle becomes zero after Dispose or finalization. The native functions receive it
        /// as it stands, because no member checks it first.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        internal G2PAManager(IntPtr pG2PAManager)
        {
            _cppObjPtr = pG2PAManager;
        }

        public static explicit operator IntPtr(G2PAManager obj)
        {
            return obj._cppObjPtr;
        }

        public void Dispose()
        {
            // Both Dispose and the finalizer call the native destroy. SuppressFinalize keeps the
            // finalizer from running a second destroy after Dispose. A second Dispose call would
            // pass the zeroed handle to destroy.
            VIS_G2PA_DestroyManager(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        ~G2PAManager()
        {
            VIS_G2PA_DestroyManager(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        public bool SetLyrics(IntPtr note, string lyrics)
        {
            return VIS_G2PA_SetLyrics(_cppObjPtr, note, lyrics);
        }

        public bool SetPhonemes(IntPtr note, string phonemes)
        {
            return VIS_G2PA_SetPhonemes(_cppObjPtr, note, phonemes);
        }

        /// <summary>
        /// The internal array is passed directly, so size is the count the native side reads. For
        /// example, initializeData(3) with size 3 sends three entries. Without a prior
        /// initializeData the array is null.
        /// </summary>
        public bool SetSyllables(IntPtr note, SyllablesData syllables, int size)
        {
            return VIS_G2PA_SetSyllables(_cppObjPtr, note, syllables._data, size);
        }

        public bool ResetPhonemes(IntPtr part)
        {
            return VIS_G2PA_ResetPhonemes(_cppObjPtr, part);
        }

        public bool DeleteNote(IntPtr note)
        {
            return VIS_G2PA_DeleteNote(_cppObjPtr, note);
        }

        /// <summary>
        /// Candidate readings of the lyrics for the note, each a list of syllables; null when the
        /// engine gives none.
        /// </summary>
        public List<List<SyllableArgs>> CandidatePhonemes(IntPtr note, string lyrics)
        {
            IntPtr pCandidates = VIS_G2PA_CreateCandidates(_cppObjPtr, note, lyrics);
            // A zero candidates pointer returns null instead of an empty list, and there is then
            // no candidates object to destroy.
            if (pCandidates == IntPtr.Zero) return null;
            List<List<SyllableArgs>> list = new List<List<SyllableArgs>>();
            int num = VIS_G2PA_GetNumCandidates(pCandidates);
            for (int i = 0; i < num; i++)
            {
                List<SyllableArgs> syllables = new List<SyllableArgs>();
                // Each candidate has its own syllable count. Two candidate readings of three
                // syllables each give two lists of three SyllableArgs.
                int numSyllables = VIS_G2PA_GetNumCandidateSyllables(pCandidates, i);
                for (int j = 0; j < numSyllables; j++)
                {
                    // Both strings are copied into managed memory here, before the candidates
                    // object is destroyed below, so the returned lists do not refer to native
                    // memory.
                    syllables.Add(new SyllableArgs
                    {
                        syllable = Marshal.PtrToStringUni(VIS_G2PA_GetCandidateSyllable(pCandidates, i, j)),
                        phoneme = Marshal.PtrToStringUni(VIS_G2PA_GetCandidatePhoneme(pCandidates, i, j)),
                    });
                }
                list.Add(syllables);
            }
            VIS_G2PA_DestroyCandidates(pCandidates);
            return list;
        }
    }
}
