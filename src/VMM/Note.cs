/*
 * Read-only wrapper of a native note that navigates to its owning MidiPart and to the Vibrato,
 * SingingSkill and Dvqm objects attached to it. Each accessor asks native code for a pointer and
 * returns null when it is zero, otherwise a new wrapper. Two reads therefore never return the same
 * managed object, so compare by the raw pointer rather than by reference. Field reads such as
 * lyric, position and velocity come from NoteBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class Note : NoteBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Note_parent(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Note_vibrato(
            IntPtr note);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Note_dvqm(
            IntPtr note, [MarshalAs(UnmanagedType.U1)]bool isAttack);
    
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Note_singingSkill(
            IntPtr note);

        internal Note(IntPtr pNote)
            : base(pNote)
        {
        }

        public Note(Note note)
            : base(note)
        {
        }

        public MidiPart Parent
        {
            get
            {
                IntPtr wrapped = VIS_VMM_Note_parent(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new MidiPart(wrapped);
            }
        }

        public Vibrato Vibrato
        {
            get
            {
                IntPtr wrapped = VIS_VMM_Note_vibrato(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new Vibrato(wrapped);
            }
        }

        public SingingSkill SingingSkill
        {
            get
            {
                IntPtr wrapped = VIS_VMM_Note_singingSkill(_cppObjPtr);
                if (wrapped == IntPtr.Zero) return null;
                return new SingingSkill(wrapped);
            }
        }

        public Dvqm Dvqm(bool isAttack)
        {
            // isAttack is marshalled as a one-byte bool to match the native signature and selects
            // which of the note's Dvqm objects is returned; null means native code gave no object
            // for that choice.
            IntPtr wrapped = VIS_VMM_Note_dvqm(_cppObjPtr, isAttack);
            if (wrapped == IntPtr.Zero) return null;
            return new Dvqm(wrapped);
        }
    }
}
