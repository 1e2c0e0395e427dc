/*
 * Wraps one note object held by the native "vsm" library and exposes its timing, pitch, lyric,
 * phonemes, expression, vibrato, weighting and DVQM data as managed properties and methods. Each
 * instance holds only a native pointer, and nearly every member passes that pointer to a matching
 * Cdecl export and returns the result. Returned object pointers become new managed wrappers, or
 * null when the pointer is zero. Absolute positions are computed here by adding the note's
 * relative tick to its parent part's absolute tick. Two wrappers are equal when they hold the same
 * pointer, so wrappers obtained from separate calls for one note compare equal.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	/// <summary>
	/// ˜A‘±‚µ‚½‰¹•„Žó‚¯“n‚µ.
	/// MIDIˆ—“à‚ÆVocaloidˆ—“à‚ÅŽg—p‚³‚ê‚é.
	/// </summary>
	public class WIVSMNote
	{
		/// <summary>
		/// Every import below takes the note's native pointer first. Bool results and arguments are
		/// marshaled as a single byte (U1) instead of the default four-byte Win32 BOOL, so that
		/// width has to agree with the native signatures.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_lastError", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMResult VIS_VSM_WIVSMNote_lastError(IntPtr cppobjptr);

		/// <summary>
		/// The sequence, parent, next and prev exports return raw object pointers, and the
		/// properties below treat a zero pointer as absent and return null.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_sequence", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_sequence(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_parent", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_parent(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_next", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_next(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_prev", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_prev(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_isSelected", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_isSelected(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_select", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMNote_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_isProtected", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_isProtected(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_protect", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_protect(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool enabled);

		/// <summary>
		/// Positions and durations come back as plain int tick counts. The absolute positions
		/// derived from them below pass int.MinValue through as a marker instead of offsetting it.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_posTick", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_posTick(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_duration", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_duration(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setDuration", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setDuration(IntPtr cppobjptr, int relPosition);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_noteNumber", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_noteNumber(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setNoteNumber", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setNoteNumber(IntPtr cppobjptr, int noteNumber);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_minPosTickResizable", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_minPosTickResizable(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_maxPosTickResizable", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_maxPosTickResizable(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_resizeLeft", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_resizeLeft(IntPtr cppobjptr, int tick);

		/// <summary>
		/// The lyric and phoneme getters return a pointer to a native UTF-16 string, which is
		/// copied with Marshal.PtrToStringUni. The setters send managed strings as null-terminated
		/// UTF-16 (LPWStr) for the length of the call.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_lyric", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_lyric(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setLyric", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setLyric(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string lyric);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_phonemes", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_phonemes(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setPhonemes", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setPhonemes(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string phonemes, [MarshalAs(UnmanagedType.U1)] bool isValidPhonemes);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_isValidPhonemes", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_isValidPhonemes(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_noteVelocity", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_noteVelocity(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setNoteVelocity", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setNoteVelocity(IntPtr cppobjptr, int noteVelocity);

		/// <summary>
		/// The native side fills the expression struct through an out parameter. setExpression
		/// receives the struct by reference marked [In], so any change the native code makes to it
		/// is not copied back.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_expression", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMNote_expression(IntPtr cppobjptr, out VSMNoteExpression noteExpression);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setExpression", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setExpression(IntPtr cppobjptr, [In] ref VSMNoteExpression noteExpression);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_vibratoType", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMVibratoType VIS_VSM_WIVSMNote_vibratoType(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setVibratoType", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setVibratoType(IntPtr cppobjptr, VSMVibratoType type);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_vibratoDuration", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_vibratoDuration(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setVibratoDuration", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setVibratoDuration(IntPtr cppobjptr, int duration);

		/// <summary>
		/// The event count is a native size_t, declared as UIntPtr so its width follows the process
		/// bitness; vibratoEvent takes its index the same way.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_numVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern UIntPtr VIS_VSM_WIVSMNote_numVibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_vibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_vibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type, UIntPtr size_t_index);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_hasVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_hasVibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type, IntPtr vibratoEvent);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_minVibratoEventValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_minVibratoEventValue(IntPtr cppobjptr, VSMVibratoEventType type);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_maxVibratoEventValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_maxVibratoEventValue(IntPtr cppobjptr, VSMVibratoEventType type);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_defaultVibratoEventValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_defaultVibratoEventValue(IntPtr cppobjptr, VSMVibratoEventType type);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_insertVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_insertVibratoEvent(IntPtr cppobjptr, int tick, VSMVibratoEventType type, int value);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_duplicateVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_duplicateVibratoEvent(IntPtr cppobjptr, int tick, VSMVibratoEventType type, IntPtr vibratoEvent);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_removeVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_removeVibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type, IntPtr vibratoEvent);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_moveVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_moveVibratoEvent(IntPtr cppobjptr, int tick, VSMVibratoEventType type, IntPtr vibratoEvent);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_accent", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_accent(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_hmmWeightDuration", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_hmmWeightDuration(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setHmmWeightDuration", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setHmmWeightDuration(IntPtr cppobjptr, int duration);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_preHmmWeight", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_preHmmWeight(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_postHmmWeight", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_postHmmWeight(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setHmmWeight", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setHmmWeight(IntPtr cppobjptr, int pre, int post);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_consonantOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMNote_consonantOffset(IntPtr cppobjptr);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_setConsonantOffset", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_setConsonantOffset(IntPtr cppobjptr, int offset);

		/// <summary>
		/// The bool selects which of the note's two DVQM slots is returned; the managed wrapper
		/// names it isAttack.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_dvqm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMNote_dvqm(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool attack);

		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMNote_hasDvqm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMNote_hasDvqm(IntPtr cppobjptr, IntPtr dvqm);

		/// <summary>
		/// Exposes the held pointer so that native calls made through other wrappers can take this
		/// note. The operator has no null check, so a null argument throws NullReferenceException;
		/// callers must test for null before casting.
		/// </summary>
		public static explicit operator IntPtr(WIVSMNote obj)
		{
			return obj._cppObjPtr;
		}

		/// <summary>
		/// Identity is the native pointer alone. Two separately created wrappers are equal whenever
		/// both point at the same native note, while null and objects that are not notes give
		/// false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var other = obj as WIVSMNote;
			if (other == null)
			{
				return false;
			}

			return _cppObjPtr == other._cppObjPtr;
		}

		/// <summary>
		/// Truncates the 64-bit address to its low 32 bits. Equal pointers therefore always hash
		/// alike, consistent with Equals, although distinct notes may share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)_cppObjPtr.ToInt64();
		}

		/// <summary>
		/// This is the native note every member forwards to. The constructors shown only ever store
		/// a nonzero pointer, and no member here releases it.
		/// </summary>
		protected IntPtr _cppObjPtr = (IntPtr)0;

		/// <summary>
		/// Turns a pointer returned from native code into a note. A zero pointer throws
		/// ArgumentException instead of producing a wrapper whose every call would pass zero to the
		/// library.
		/// </summary>
		internal WIVSMNote(IntPtr pNote)
		{
			if (pNote == IntPtr.Zero)
			{
				throw new ArgumentException("アンマネージオブジェクトではない");
			}

			_cppObjPtr = pNote;
		}

		// ƒRƒs[ƒRƒ“ƒXƒgƒ‰ƒNƒ^.
		public WIVSMNote(WIVSMNote note)
		{
			// The copy shares the source's native pointer instead of duplicating the native note.
			// Changes made through either wrapper reach the same note, and the two compare equal.
			if (note == null)
			{
				throw new ArgumentNullException("オブジェクトがnull");
			}

			_cppObjPtr = note._cppObjPtr;
		}

		public VSMResult LastError
		{
			// The result code is queried from the native note on each read; the wrapper caches
			// nothing.
			get { return VIS_VSM_WIVSMNote_lastError(_cppObjPtr); }
		}

		public WIVSMSequence Sequence
		{
			get
			{
				// The sequence wrapper is built with a second argument of false, unlike the other
				// wrappers here, which take the pointer alone. A zero pointer yields null.
				IntPtr pVal = VIS_VSM_WIVSMNote_sequence(_cppObjPtr);
				if (pVal != System.IntPtr.Zero)
				{
					var val = new WIVSMSequence(pVal, false);
					return val;
				}

				return null;
			}
		}

		/// <summary> 
		/// e.
		/// </summary>
		public WIVSMMidiPart Parent
		{
			get
			{
				// A zero pointer from native code yields null. AbsPosition and AbsEnd then report
				// int.MinValue because no part offset can be added.
				IntPtr pVal = VIS_VSM_WIVSMNote_parent(_cppObjPtr);
				if (pVal != System.IntPtr.Zero)
				{
					var val = new WIVSMMidiPart(pVal);
					return val;
				}

				return null;
			}
		}

		/// <summary> 
		/// ŽŸ‚Ì‰¹•„.
		/// </summary>
		public WIVSMNote Next
		{
			get
			{
				// Each read allocates a fresh wrapper, so walking with Next until null visits the
				// notes in native order. Compare the results with Equals, because reference
				// equality fails between wrappers for the same note.
				IntPtr pVal = VIS_VSM_WIVSMNote_next(_cppObjPtr);
				if (pVal != System.IntPtr.Zero)
				{
					var val = new WIVSMNote(pVal);
					return val;
				}

				return null;
			}
		}

		/// <summary> 
		/// ‘O‚Ì‰¹•„.
		/// </summary>
		public WIVSMNote Prev
		{
			get
			{
				// Mirrors Next in the other direction; null marks the first note.
				IntPtr pVal = VIS_VSM_WIVSMNote_prev(_cppObjPtr);
				if (pVal != System.IntPtr.Zero)
				{
					var val = new WIVSMNote(pVal);
					return val;
				}

				return null;
			}
		}

		/// <summary>
		/// ˆÊ’u(‘Š‘Ît—ñ’PˆÊ)
		/// </summary>
		public VSM.VSMRelTick RelPosition
		{
			// The tick is relative to the parent part and is read from native code on every
			// access.
			get { return new VSM.VSMRelTick(VIS_VSM_WIVSMNote_posTick(_cppObjPtr)); }
		}

		/// <summary>
		/// ‰¹•„‚ÌŠJŽnˆÊ’u(‘Ît—ñ’PˆÊ)
		/// </summary>
		public VSM.VSMAbsTick AbsPosition
		{
			get
			{
				// Example: a relative tick of 480 in a part at absolute tick 1920 gives 2400. A
				// relative int.MinValue is returned as it is, so the part offset never shifts it,
				// and a note with no parent also gives int.MinValue.
				var rb = this.RelPosition;
				if (int.MinValue == rb.Tick)
				{
					return new VSM.VSMAbsTick(rb.Tick);
				}

				var mp = this.Parent;
				if (mp == null)
					return new VSM.VSMAbsTick(int.MinValue);
				else
					return new VSM.VSMAbsTick(rb.Tick + mp.AbsPosition.Tick);
			}
		}

		/// <summary>
		/// ‰¹•„‚ÌI—¹ˆÊ’u(‘Ît—ñ’PˆÊ)
		/// </summary>
		public VSM.VSMRelTick RelEnd
		{
			get
			{
				// Example: a position of 480 and a duration of 240 give 720. Each read makes two
				// native calls and no parent lookup.
				return new VSM.VSMRelTick(this.RelPosition.Tick + this.Duration.Tick);
			}
		}

		/// <summary>
		/// ‰¹•„‚ÌI—¹ˆÊ’u(‘Î‘Ît—ñ’PˆÊ)
		/// </summary>
		public VSM.VSMAbsTick AbsEnd
		{
			get
			{
				// Here the sum, not the start position, is compared with int.MinValue. Example:
				// 480 + 240 in a part at 1920 gives 2640, and a missing parent gives int.MinValue.
				var t = this.RelPosition.Tick + this.Duration.Tick;
				if (int.MinValue == t)
				{
					return new VSMAbsTick(t);
				}

				var mp = this.Parent;
				if (mp == null)
					return new VSM.VSMAbsTick(int.MinValue);
				else
					return new VSM.VSMAbsTick(t + mp.AbsPosition.Tick);
			}
		}

		/// <summary>
		/// ‰¹•„‚Ì’·‚³(‘Ît—ñ’PˆÊ)
		/// </summary>
		public VSMRelTick Duration
		{
			get { return new VSMRelTick(VIS_VSM_WIVSMNote_duration(_cppObjPtr)); }
		}

		/// <summary> 
		/// ‰¹Šá”Ô†.
		/// </summary>
		public int NoteNumber
		{
			get { return VIS_VSM_WIVSMNote_noteNumber(_cppObjPtr); }
		}
		
		/// <summary> 
		/// ’·‚³.
		/// </summary>
		public bool SetDuration(int duration)
		{
			// The tick value is passed through unchanged, and the native success flag is returned
			// to the caller.
			return VIS_VSM_WIVSMNote_setDuration(_cppObjPtr, duration);
		}

		/// <summary> 
		/// ‰¹Šá”Ô†.
		/// </summary>
		public bool SetNoteNumber(int number)
		{
			return VIS_VSM_WIVSMNote_setNoteNumber(_cppObjPtr, number);
		}

		public int NoteVelocity
		{
			// This setter ignores the native bool result, as do the setters of IsProtected, Lyric,
			// VibratoType and ConsonantOffset. A rejected value can only be noticed by reading the
			// property back.
			set { VIS_VSM_WIVSMNote_setNoteVelocity(_cppObjPtr, value); }
			get { return VIS_VSM_WIVSMNote_noteVelocity(_cppObjPtr); }
		}
 
		public bool IsProtected
		{
			get { return VIS_VSM_WIVSMNote_isProtected(_cppObjPtr); }
			set { VIS_VSM_WIVSMNote_protect(_cppObjPtr, value); }
		}

		/// <summary> 
		/// ‘I‘ðó‘Ô.
		/// </summary>
		public bool IsSelected
		{
			get { return VIS_VSM_WIVSMNote_isSelected(_cppObjPtr); }
			// The native select export returns nothing, so this setter cannot report whether
			// selection changed.
			set { VIS_VSM_WIVSMNote_select(_cppObjPtr, value); }
		}

		public string Lyric
		{
			set { VIS_VSM_WIVSMNote_setLyric(_cppObjPtr, value); }
			// A zero native pointer gives a null string instead of an empty one.
			get { return Marshal.PtrToStringUni(VIS_VSM_WIVSMNote_lyric(_cppObjPtr)); }
		}

		/// <summary> 
		/// ‰¹‘f.
		/// </summary>
		public string Phonemes
		{
			get { return Marshal.PtrToStringUni(VIS_VSM_WIVSMNote_phonemes(_cppObjPtr)); }
		}

		/// <summary> 
		/// ‰¹‘f‚Ì“K—p.
		/// </summary>
		public bool SetPhonemes(string phonemes, bool isValidPhonemes)
		{
			// The phoneme text and the isValidPhonemes flag are sent together in one native call,
			// and its success flag is returned.
			return VIS_VSM_WIVSMNote_setPhonemes(_cppObjPtr, phonemes, isValidPhonemes);
		}
		
		/// <summary> 
		/// ‰¹‘f‚Ì“K—pó‘Ô.
		/// </summary>
		public bool IsValidPhonemes
		{
			get { return VIS_VSM_WIVSMNote_isValidPhonemes(_cppObjPtr); }
		}

		public VSMNoteExpression GetNoteExpression()
		{
			// The out parameter definitely assigns val. The struct is returned by value, so
			// editing it changes nothing until it is passed to SetNoteExpression.
			VSMNoteExpression val;
			VIS_VSM_WIVSMNote_expression(_cppObjPtr, out val);
			return val;
		}

		public bool SetNoteExpression( VSMNoteExpression noteExpression )
		{
			// noteExpression is a local copy of the caller's struct, passed by reference only for
			// the duration of the native call.
			return VIS_VSM_WIVSMNote_setExpression(_cppObjPtr, ref noteExpression);
		}

		/// <summary> 
		/// ƒrƒuƒ‰[ƒgƒ^ƒCƒv.
		/// </summary>
		public VSMVibratoType VibratoType
		{
			get { return VIS_VSM_WIVSMNote_vibratoType(_cppObjPtr); }
			set { VIS_VSM_WIVSMNote_setVibratoType(_cppObjPtr, value); }
		}

		/// <summary> 
		/// ƒrƒuƒ‰[ƒgŽžŠÔ‚Ì’·‚³.
		/// </summary>
		public int VibratoDuration
		{
			get { return VIS_VSM_WIVSMNote_vibratoDuration(_cppObjPtr); }
		}

		public bool SetVibratoDuration(int duration)
		{
			return VIS_VSM_WIVSMNote_setVibratoDuration(_cppObjPtr, duration);
		}

		public ulong GetNumVibratoEvent(VSMVibratoEventType type)
		{
			// In a 32-bit process UIntPtr.Size is 4, so ToUInt32 is used and widened to ulong;
			// otherwise ToUInt64 reads the full 64-bit count.
			var pVal = VIS_VSM_WIVSMNote_numVibratoEvent(_cppObjPtr, type);
			if (UIntPtr.Size != 4)
			{
				return pVal.ToUInt64();
			}
			else
			{
				return pVal.ToUInt32();
			}
		}

		public WIVSMVibratoEvent GetVibratoEvent(VSMVibratoEventType type, ulong index)
		{
			// Casting the ulong index to UIntPtr in a 32-bit process throws OverflowException
			// before the native call if the index exceeds uint.MaxValue. A zero pointer, for
			// instance from an index past GetNumVibratoEvent, yields null.
			IntPtr pVal = VIS_VSM_WIVSMNote_vibratoEvent(_cppObjPtr, type, (UIntPtr)index);
			if (pVal != System.IntPtr.Zero)
			{
				var val = new WIVSMVibratoEvent(pVal);
				return val;
			}
			else
			{
				return null;
			}
		}

		public bool HasVibratoEvent(VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
		{
			// A null event short-circuits to false without a native call. Otherwise the event's
			// explicit IntPtr conversion supplies its native pointer.
			if (vibratoEvent == null)
			{
				return false;
			}
			return VIS_VSM_WIVSMNote_hasVibratoEvent(_cppObjPtr, type, (IntPtr)vibratoEvent);
		}

		public int GetMinVibratoEventValue(VSMVibratoEventType type)
		{
			// The minimum, maximum and default values are queried separately for each event type
			// and are not cached, so they suit clamping values before InsertVibratoEvent.
			return VIS_VSM_WIVSMNote_minVibratoEventValue(_cppObjPtr, type);
		}

		public int GetMaxVibratoEventValue(VSMVibratoEventType type)
		{
			return VIS_VSM_WIVSMNote_maxVibratoEventValue(_cppObjPtr, type);
		}

		public int GetDefaultVibratoEventValue(VSMVibratoEventType type)
		{
			return VIS_VSM_WIVSMNote_defaultVibratoEventValue(_cppObjPtr, type);
		}

		public WIVSMVibratoEvent InsertVibratoEvent(int tick, VSMVibratoEventType type, int value)
		{
			// A zero pointer from native code becomes null, so null signals that no event was
			// inserted.
			IntPtr pVal = VIS_VSM_WIVSMNote_insertVibratoEvent(_cppObjPtr, tick, type, value);
			if (pVal != System.IntPtr.Zero)
			{
				var val = new WIVSMVibratoEvent(pVal);
				return val;
			}

			return null;
		}

		public WIVSMVibratoEvent DuplicateVibratoEvent(int tick, VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
		{
			// A null source event returns null without calling native code, just as a failed
			// native duplicate does.
			if (vibratoEvent == null)
			{
				return null;
			}
			IntPtr pVal = VIS_VSM_WIVSMNote_duplicateVibratoEvent(_cppObjPtr, tick, type, (IntPtr)vibratoEvent);
			if (pVal != System.IntPtr.Zero)
			{
				var val = new WIVSMVibratoEvent(pVal);
				return val;
			}

			return null;
		}

		public bool RemoveVibratoEvent(VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
		{
			// A null event returns false without a native call.
			if (vibratoEvent == null)
			{
				return false;
			}
			return VIS_VSM_WIVSMNote_removeVibratoEvent(_cppObjPtr, type, (IntPtr)vibratoEvent);
		}

		public WIVSMVibratoEvent MoveVibratoEvent(int tick, VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
		{
			if (vibratoEvent == null)
			{
				return null;
			}
			// The result wraps the pointer the native call hands back, not the argument, so
			// callers should continue with the returned object.
			IntPtr pVal = VIS_VSM_WIVSMNote_moveVibratoEvent(_cppObjPtr, tick, type, (IntPtr)vibratoEvent);
			if (pVal != System.IntPtr.Zero)
			{
				var val = new WIVSMVibratoEvent(pVal);
				return val;
			}

			return null;
		}

		/// <summary> 
		/// HMMƒEƒGƒCƒg.
		/// </summary>
		public int HmmWeightDuration
		{
			// The value is read fresh from native code and has its own setter below.
			get { return VIS_VSM_WIVSMNote_hmmWeightDuration(_cppObjPtr); }
		}

		/// <summary> 
		/// HMMƒEƒGƒCƒg.
		/// </summary>
		public bool SetHmmWeightDuration(int duration)
		{
			// Returns the native success flag, and the value is passed unchanged.
			return VIS_VSM_WIVSMNote_setHmmWeightDuration(_cppObjPtr, duration);
		}

		/// <summary> 
		/// ‘O‚ÌHMMƒEƒGƒCƒg.
		/// </summary>
		public int PreHmmWeight
		{
			get { return VIS_VSM_WIVSMNote_preHmmWeight(_cppObjPtr); }
		}
	
		/// <summary> 
		/// ŒãHMMƒEƒGƒCƒg.
		/// </summary>
		public int PostHmmWeight
		{
			get { return VIS_VSM_WIVSMNote_postHmmWeight(_cppObjPtr); }
		}

		public bool SetHmmWeight(int pre, int post)
		{
			// Pre and post are written together in one call, while they are read separately
			// through PreHmmWeight and PostHmmWeight.
			return VIS_VSM_WIVSMNote_setHmmWeight(_cppObjPtr, pre, post);
		}
		
		/// <summary> 
		/// DVQMŠi”[êŠ‚ðŽæ“¾‚·‚é 
		/// </summary>
		public WIVSMDvqm GetDvqm(bool isAttack)
		{
			// isAttack chooses between the two DVQM slots. Each call creates a new wrapper, and a
			// zero pointer gives null.
			IntPtr pVal = VIS_VSM_WIVSMNote_dvqm(_cppObjPtr, isAttack);
			if (pVal != System.IntPtr.Zero)
			{
				var val = new WIVSMDvqm(pVal);
				return val;
			}

			return null;
		}
		
		public bool HasDvqm(WIVSMDvqm dvqm)
		{
			// A null argument gives false without a native call; otherwise its native pointer is
			// checked against this note.
			if (dvqm == null)
			{
				return false;
			}
			return VIS_VSM_WIVSMNote_hasDvqm(_cppObjPtr, (IntPtr)dvqm);
		}
		
		public int GetMinPosTickResizable()
		{
			// Both bounds are queried from native code on each call and not cached, so read them
			// again after the note changes.
			return VIS_VSM_WIVSMNote_minPosTickResizable(_cppObjPtr);
		}

		public int GetMaxPosTickResizable()
		{
			return VIS_VSM_WIVSMNote_maxPosTickResizable(_cppObjPtr);
		}

		public int ConsonantOffset
		{
			get { return VIS_VSM_WIVSMNote_consonantOffset(_cppObjPtr); }
			set { VIS_VSM_WIVSMNote_setConsonantOffset(_cppObjPtr, value); }
		}

		/// <summary>
		/// ƒŠƒTƒCƒY
		/// </summary>
		public bool ResizeLeft(int tick)
		{
			// The tick is passed unchanged, and the native success flag is returned.
			return VIS_VSM_WIVSMNote_resizeLeft(_cppObjPtr, tick);
		}

		public int GetVibratoDepth()
		{
			// Only the value of the first Depth event (index 0) is used. The method returns 0 when
			// there are none or the lookup gives null, so a real event whose value is 0 looks the
			// same as no event.
			if (0 < GetNumVibratoEvent(VSMVibratoEventType.Depth))
			{
				var depth = GetVibratoEvent(VSMVibratoEventType.Depth, 0);
				if (depth != null)
				{
					return depth.Value;
				}
			}
			return 0;
		}

		public int GetVibratoRate()
		{
			// Same rule as GetVibratoDepth, applied to Rate events: the first event's value, or 0
			// when none is found.
			if (0 < GetNumVibratoEvent(VSMVibratoEventType.Rate))
			{
				var rate = GetVibratoEvent(VSMVibratoEventType.Rate, 0);
				if (rate != null)
				{
					return rate.Value;
				}
			}
			return 0;
		}
	}
}
