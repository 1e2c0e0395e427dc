/*
 * Wraps a native vibrato event that belongs to a note, exposing its position, value, selection
 * state and links to its sequence, parent note and neighbouring events. The class stores only the
 * native pointer, and each getter calls into vsm. The navigation getters build a new wrapper on
 * every call, so wrappers must be compared with Equals, which compares pointers, and not by
 * reference. The events form a chain that Next and Prev walk until they return null.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	public class WIVSMVibratoEvent
	{
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMResult VIS_VSM_WIVSMVibratoEvent_lastError(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_sequence(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_parent(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_next(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_prev(IntPtr cppobjptr);

		/// <summary>
		/// Both bool imports marshal as one byte (U1), to match a one-byte native bool.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMVibratoEvent_isSelected(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMVibratoEvent_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMVibratoEvent_posTick(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMVibratoEvent_value(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMVibratoEvent_setValue(IntPtr cppobjptr, int value);

		/// <summary>
		/// Gives back the wrapped pointer so it can be handed to other native calls; it throws
		/// NullReferenceException if obj is null.
		/// </summary>
		public static explicit operator IntPtr(WIVSMVibratoEvent obj)
		{
			return obj._cppObjPtr;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var objAsDerListner = obj as WIVSMVibratoEvent;
			if (objAsDerListner == null)
			{
				return false;
			}
			else
			{
				return _cppObjPtr == objAsDerListner._cppObjPtr;
			}
		}

		/// <summary>
		/// Derived from the same pointer that Equals compares, so equal wrappers produce equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)_cppObjPtr.ToInt64();
		}

		protected IntPtr _cppObjPtr = IntPtr.Zero;

		/// <summary>
		/// Rejects a zero pointer, so a wrapper is never built around no native object.
		/// </summary>
		internal WIVSMVibratoEvent(IntPtr pVibratoEvent)
		{
			if (pVibratoEvent == IntPtr.Zero)
				throw new ArgumentException("アンマネージオブジェクトではない");
			_cppObjPtr = pVibratoEvent;
		}

		/// <summary>
		/// The new wrapper shares the source's native pointer and owns nothing of its own. Changes
		/// made through either wrapper show through both, and the two compare equal.
		/// </summary>
		public WIVSMVibratoEvent(WIVSMVibratoEvent vibratoEvent)
		{
			// コンストラクタでwrapper自体のコピーが生成される。
			if (vibratoEvent == null)
			{
				throw new ArgumentNullException("オブジェクトがnull");
			}
			_cppObjPtr = vibratoEvent._cppObjPtr;
		}

		public VSMResult LastError
		{
			get { return VIS_VSM_WIVSMVibratoEvent_lastError(_cppObjPtr); }
		}

		public WIVSMSequence Sequence
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMVibratoEvent_sequence(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMSequence(cppObjPtr, false);
			}
		}

		public WIVSMNote Parent
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMVibratoEvent_parent(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMNote(cppObjPtr);
			}
		}

		public bool Selected
		{
			get { return VIS_VSM_WIVSMVibratoEvent_isSelected(_cppObjPtr); }
			set { VIS_VSM_WIVSMVibratoEvent_select(_cppObjPtr, value); }
		}

		/// <summary>
		/// A zero pointer marks the end of the chain, so a loop over Next stops when it returns
		/// null.
		/// </summary>
		public WIVSMVibratoEvent Next
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMVibratoEvent_next(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMVibratoEvent(cppObjPtr);
			}
		}

		public WIVSMVibratoEvent Prev
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMVibratoEvent_prev(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMVibratoEvent(cppObjPtr);
			}
		}

		/// <summary>
		/// Wraps the native tick position in VSMRelTick.
		/// </summary>
		public VSMRelTick RelPosition
		{
			get
			{
				var tick = VIS_VSM_WIVSMVibratoEvent_posTick(_cppObjPtr);
				return new VSMRelTick(tick);
			}
		}

		/// <summary>
		/// Unlike the breakpoint base class, this setter is implemented: it writes the value
		/// straight through to the native event.
		/// </summary>
		public int Value
		{
			get { return VIS_VSM_WIVSMVibratoEvent_value(_cppObjPtr); }
			set { VIS_VSM_WIVSMVibratoEvent_setValue(_cppObjPtr, value); }
		}
	}
}
