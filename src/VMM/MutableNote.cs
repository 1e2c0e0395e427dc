using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Manage native MutableNote instance on memory.
    /// </summary>
    public class MutableNote : NoteBase
    {
        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_remove
        /// </summary>
        /// <param name="mutableNote">pointer to native MutableNote instance</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_remove(IntPtr mutableNote);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_parent
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <returns>pointer to native MutableMidiPart instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableNote_parent(IntPtr mutableNote);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setLyric
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="lyric">lyric</param>
        /// <returns>Succeeded</returns> 
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setLyric(IntPtr mutableNote,
            [In()] [MarshalAs(UnmanagedType.LPWStr)] string lyric);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setPhoneme
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="phoneme">phoneme</param>
        /// <returns>Succeeded</returns> 
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setPhoneme(IntPtr mutableNote,
            [In()] [MarshalAs(UnmanagedType.LPWStr)] string phoneme);


        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setProtected
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="isProtected">Whether to protect opening / falling-port / rising-port</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setProtected(IntPtr mutableNote,
            [MarshalAs(UnmanagedType.I1)] bool isProtected);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_move
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="pos">position</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_move(IntPtr mutableNote, Int32 pos);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setDuration
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="duration">duration</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setDuration(IntPtr mutableNote, Int32 duration);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setNumber
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="number">number</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setNumber(IntPtr mutableNote, Int32 number);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setVelocity
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="velocity">velocity</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setVelocity(IntPtr mutableNote, Int32 velocity);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setAccent
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="accent">accent</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setAccent(IntPtr mutableNote, Int32 accent);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setBendDepth
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="bendDepth">bend depth</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setBendDepth(IntPtr mutableNote, Int32 bendDepth);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setBendLength
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="bendLength">bend length</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setBendLength(IntPtr mutableNote, Int32 bendLength);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setDecay
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="decay">decay</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setDecay(IntPtr mutableNote, Int32 decay);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setOpening
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="opening">opening</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setOpening(IntPtr mutableNote, Int32 opening);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setFallPort
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="fallPort">fall port</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setFallPort(IntPtr mutableNote, [MarshalAs(UnmanagedType.I1)] bool fallPort);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_setRisePort
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <param name="risePort">rise port</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableNote_setRisePort(IntPtr mutableNote, [MarshalAs(UnmanagedType.I1)] bool risePort);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_vibrato
        /// </summary>
        /// <param name="mutableNote">pointer to MutableNote instance</param>
        /// <returns>pointer to native MutableVibrato</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableNote_vibrato(IntPtr mutableNote);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_dvqm
        /// </summary>
        /// <param name="mutableNote">pointer to native MutableNote instance</param>
        /// <param name="isAttack">whether it is attack or not</param>
        /// <returns>pointer to native MutableDvqm</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableNote_dvqm(IntPtr mutableNote,
            [MarshalAs(UnmanagedType.I1)] bool isAttack);

        /// <summary>
        /// Marshalling VIS_VMM_MutableNote_singingSkill
        /// </summary>
        /// <param name="mutableNote">pointer to mutableNote instance</param>
        /// <returns>pointer to native MutableSingingSkill</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableNote_singingSkill(IntPtr mutableNote);

        #endregion

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal MutableNote(IntPtr pMutableNote)
            : base(pMutableNote)
        {
        }

        /// <summary>
        /// Shares the source's native handle; no new native note is created.
        /// </summary>
        public MutableNote(MutableNote mutableNote)
            : base(mutableNote)
        {
        }

        /// <summary>
        /// Remove this MutableNote.
        /// </summary>
        public bool Remove
        {
            get
            {
                // Reading this property removes the note natively, so it must not be evaluated
                // just for inspection; this wrapper keeps the old handle afterwards.
                return VIS_VMM_MutableNote_remove(_cppObjPtr);
            }
        }

        /// <summary>
        /// Get parent MutableMidiPart instance.
        /// </summary>
        public MutableMidiPart Parent
        {
            get
            {
                // Zero means the note has no owning part and maps to null.
                IntPtr cpppoipoi = VIS_VMM_MutableNote_parent(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableMidiPart(cpppoipoi);
                else
                    return null;
            }
        }

        /// <summary>
        /// Get MutableVibrato instance.
        /// </summary>
        public MutableVibrato Vibrato
        {
            get
            {
                // The native note may return no vibrato; that zero result is turned into null
                // instead of throwing from the wrapper constructor.
                IntPtr cpppoipoi = VIS_VMM_MutableNote_vibrato(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableVibrato(cpppoipoi);
                else
                    return null;
            }
        }

        /// <summary>
        /// Get MutableSingingSkill.
        /// </summary>
        public MutableSingingSkill SingingSkill
        {
            get
            {
                // A zero handle means no singing skill object and is returned as null.
                IntPtr cpppoipoi = VIS_VMM_MutableNote_singingSkill(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableSingingSkill(cpppoipoi);
                else
                    return null;
            }
        }

        /// <summary>
        /// Set lyric
        /// </summary>
        /// <param name="lyric">lyric</param>
        /// <returns>Succeeded</returns>
        public bool SetLyric(string lyric)
        {
            // The lyric is marshalled as a UTF-16 copy for the duration of the call, and the
            // result says whether the native side accepted it.
            return VIS_VMM_MutableNote_setLyric(_cppObjPtr, lyric);
        }

        /// <summary>
        /// Set phoneme
        /// </summary>
        /// <param name="phoneme">phoneme</param>
        /// <returns>Succeeded</returns>
        public bool SetPhoneme(string phoneme)
        {
            // Same string marshalling as SetLyric; the bool reports native acceptance.
            return VIS_VMM_MutableNote_setPhoneme(_cppObjPtr, phoneme);
        }

        /// <summary>
        /// Set protected.
        /// </summary>
        /// <param name="isProtected">Whether to protect opening / falling-port / rising-port</param>
        /// <returns>Succeeded</returns>
        public bool SetProtected(bool isProtected)
        {
            // Per the native parameter, this flag covers opening, falling port and rising port
            // together.
            return VIS_VMM_MutableNote_setProtected(_cppObjPtr, isProtected);
        }

        /// <summary>
        /// Move event ti specified position.
        /// </summary>
        /// <param name="pos">position</param>
        /// <returns>Succeeded</returns>
        public bool Move(Int32 pos)
        {
            // Position is passed through unchanged; the wrapper does no range or overlap check.
            return VIS_VMM_MutableNote_move(_cppObjPtr, pos);
        }

        /// <summary>
        /// Set duration.
        /// </summary>
        /// <param name="duration">duration</param>
        /// <returns>Succeeded</returns>
        public bool SetDuration(Int32 duration)
        {
            // Duration is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setDuration(_cppObjPtr, duration);
        }

        /// <summary>
        /// Set number.
        /// </summary>
        /// <param name="number">number</param>
        /// <returns>Succeeded</returns>
        public bool SetNumber(Int32 number)
        {
            // Number is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setNumber(_cppObjPtr, number);
        }

        /// <summary>
        /// Set velocity.
        /// </summary>
        /// <param name="velocity">velocity</param>
        /// <returns>Succeeded</returns>
        public bool SetVelocity(Int32 velocity)
        {
            // Velocity is forwarded without clamping; the native result decides validity.
            return VIS_VMM_MutableNote_setVelocity(_cppObjPtr, velocity);
        }

        /// <summary>
        /// Set accent.
        /// </summary>
        /// <param name="accent">accent</param>
        /// <returns>Succeeded</returns>
        public bool SetAccent(Int32 accent)
        {
            // Accent is forwarded without clamping; the native result decides validity.
            return VIS_VMM_MutableNote_setAccent(_cppObjPtr, accent);
        }

        /// <summary>
        /// Set bendDepth.
        /// </summary>
        /// <param name="bendDepth">bendDepth</param>
        /// <returns>Succeeded</returns>
        public bool SetBendDepth(Int32 bendDepth)
        {
            // Bend depth is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setBendDepth(_cppObjPtr, bendDepth);
        }

        /// <summary>
        /// Set bendLength.
        /// </summary>
        /// <param name="bendLength">bendLength</param>
        /// <returns>Succeeded</returns>
        public bool SetBendLength(Int32 bendLength)
        {
            // Bend length is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setBendLength(_cppObjPtr, bendLength);
        }

        /// <summary>
        /// Set bendDecay.
        /// </summary>
        /// <param name="decay">bendDecay</param>
        /// <returns>Succeeded</returns>
        public bool SetDecay(Int32 decay)
        {
            // Decay is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setDecay(_cppObjPtr, decay);
        }

        /// <summary>
        /// Set opening.
        /// </summary>
        /// <param name="opening">opening</param>
        /// <returns>Succeeded</returns>
        public bool SetOpening(Int32 opening)
        {
            // Opening is forwarded unchanged and the bool reports native acceptance.
            return VIS_VMM_MutableNote_setOpening(_cppObjPtr, opening);
        }

        /// <summary>
        /// Set fallPort.
        /// </summary>
        /// <param name="fallPort">fallPort</param>
        /// <returns>Succeeded</returns>
        public bool SetFallPort(bool fallPort)
        {
            // The bool is marshalled as a single byte to match the native I1 parameter.
            return VIS_VMM_MutableNote_setFallPort(_cppObjPtr, fallPort);
        }

        /// <summary>
        /// Set risePort.
        /// </summary>
        /// <param name="risePort">risePort</param>
        /// <returns>Succeeded</returns>
        public bool SetRisePort(bool risePort)
        {
            // The bool is marshalled as a single byte to match the native I1 parameter.
            return VIS_VMM_MutableNote_setRisePort(_cppObjPtr, risePort);
        }

        /// <summary>
        /// Get MutableDvqm instance.
        /// </summary>
        /// <param name="isAttack">Whether it is attack or not</param>
        /// <returns>MutableDvqn instance</returns>
        public MutableDvqm GetDvqm(bool isAttack)
        {
            // isAttack selects between the note's two Dvqm slots; a slot with no object gives
            // zero, which is returned as null.
            IntPtr cpppoipoi = VIS_VMM_MutableNote_dvqm(_cppObjPtr, isAttack);
            if (cpppoipoi != IntPtr.Zero)
                return new MutableDvqm(cpppoipoi);
            else
                return null;
        }
    }
}
