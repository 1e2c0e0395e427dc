/*
 * Wraps one native MIDI controller object from the vsm library behind an IntPtr, and each property
 * forwards to a Cdecl export that takes that pointer first. Two instances holding the same pointer
 * compare equal and hash alike. The copy constructor just shares the pointer, and no member frees
 * the native object. Next, Prev, Parent and Sequence build fresh wrappers on each read and return
 * null when the native side hands back a zero pointer, so a walk over controllers ends at null.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	public class WIVSMMidiController
	{
		/** ****************************************************************************/
		#region DllImport

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMResult VIS_VSM_WIVSMMidiController_lastError(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiController_sequence(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiController_parent(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiController_next(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiController_prev(IntPtr cppobjptr);

		/// <summary>
		/// I1 marshaling reads the native return as a single byte, matching a one-byte C++ bool
		/// rather than the default four-byte Win32 BOOL.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiController_isSelected(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMMidiController_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.I1)] bool select);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiController_posTick(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiController_value(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiController_setValue(IntPtr cppobjptr, int value);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiController_minValue(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiController_maxValue(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiController_defaultValue(IntPtr cppobjptr);
		
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMControllerType VIS_VSM_WIVSMMidiController_type(IntPtr cppobjptr);

		#endregion // DllImport
		/** ****************************************************************************/

		protected IntPtr _cppObjPtr = IntPtr.Zero;

		/// <summary>
		/// Exposes the raw pointer so other wrappers can pass this controller to native calls; obj
		/// is dereferenced without a null check, so callers test for null before casting.
		/// </summary>
		public static explicit operator IntPtr(WIVSMMidiController obj)
		{
			return obj._cppObjPtr;
		}

		public override bool Equals(Object obj)
		{
			if(obj == null)
			{
				return false;
			}
			WIVSMMidiController otherMidiCont = obj as WIVSMMidiController;
			if(otherMidiCont == null)
			{
				return false;
			}

			// Identity is the native address alone, so two wrappers created separately for the
			// same controller, for example one from Next and one from Prev, are Equal.
			return (this._cppObjPtr == otherMidiCont._cppObjPtr);
		}

		public override int GetHashCode()
		{
			// Under the default unchecked context this keeps the low 32 bits of the address, e.g.
			// 0x1_0000_0010 hashes to 0x10; equal pointers still give equal hashes, matching
			// Equals.
			return (int)this._cppObjPtr.ToInt64();
		}

		internal WIVSMMidiController(IntPtr pMidiController)
		{
			// A zero pointer is rejected here, which is why the navigation getters test for zero
			// first and return null instead of constructing.
			if (pMidiController == IntPtr.Zero)
			{
				// ポインタが不正
				throw new System.ArgumentException("アンマネージオブジェクトではない");
			}
			this._cppObjPtr = pMidiController;
		}

		public WIVSMMidiController(WIVSMMidiController midiController)
		{
			if(midiController == null)
			{
				throw new System.ArgumentNullException("オブジェクトがnull");
			}
			// Shares the same native pointer rather than creating a second native object, so
			// changes through either wrapper affect the same controller.
			this._cppObjPtr = midiController._cppObjPtr;
		}

		public VSMResult LastError
		{
			get
			{
				// Forwards to the native call on every read; nothing is cached on the managed
				// side.
				return VIS_VSM_WIVSMMidiController_lastError(_cppObjPtr);
			}
		}

		public WIVSMSequence Sequence
		{
			get
			{
				IntPtr pSequence = VIS_VSM_WIVSMMidiController_sequence(_cppObjPtr);
				if (pSequence != IntPtr.Zero)
				{
					return new WIVSMSequence(pSequence, false);
				}
				else
				{
					return null;
				}
			}
		}

		public WIVSMMidiPart Parent
		{
			get
			{
				IntPtr pMidiPart = VIS_VSM_WIVSMMidiController_parent(_cppObjPtr);
				if (pMidiPart != IntPtr.Zero)
				{
					return new WIVSMMidiPart(pMidiPart);
				}
				else
				{
					return null;
				}
			}
		}

		public bool Selected
		{
			get
			{
				return VIS_VSM_WIVSMMidiController_isSelected(_cppObjPtr);
			}
			set
			{
				VIS_VSM_WIVSMMidiController_select(_cppObjPtr, value);
			}
		}

		public WIVSMMidiController Next
		{
			get
			{
				// A new wrapper is made on each read, so compare results with Equals; == is not
				// overloaded here and still compares references.
				IntPtr pMidiController = VIS_VSM_WIVSMMidiController_next(_cppObjPtr);
				if (pMidiController != IntPtr.Zero)
				{
					return new WIVSMMidiController(pMidiController);
				}
				else
				{
					return null;
				}
			}
		}
		
		public WIVSMMidiController Prev
		{
			get
			{
				IntPtr pMidiController = VIS_VSM_WIVSMMidiController_prev(_cppObjPtr);
				if (pMidiController != IntPtr.Zero)
				{
					return new WIVSMMidiController(pMidiController);
				}
				else
				{
					return null;
				}
			}
		}

		public VSMControllerType Type
		{
			get
			{
				return VIS_VSM_WIVSMMidiController_type(_cppObjPtr);
			}
		}
		
		public VSMRelTick RelPosition
		{
			get
			{
				// The raw tick count is returned as a VSMRelTick, a type distinct from the
				// VSMAbsTick that WIVSMMidiTrack uses for positions on a track.
				return new VSMRelTick(VIS_VSM_WIVSMMidiController_posTick(_cppObjPtr));
			}
		}

		public int Value
		{
			get
			{
				return VIS_VSM_WIVSMMidiController_value(_cppObjPtr);
			}
			set
			{
				// The native setter's bool result is dropped, so the only check available through
				// this property is to read Value back afterwards.
				VIS_VSM_WIVSMMidiController_setValue(_cppObjPtr, value);
			}
		}

		/// <summary>
		/// The limits are fetched from native on each call, so a value can be checked before
		/// assigning Value, e.g. with a max of 127, clamp 200 to 127 first.
		/// </summary>
		public int GetMinValue() { return VIS_VSM_WIVSMMidiController_minValue(_cppObjPtr); }
		public int GetMaxValue() { return VIS_VSM_WIVSMMidiController_maxValue(_cppObjPtr); }
		public int GetDefaultValue() { return VIS_VSM_WIVSMMidiController_defaultValue(_cppObjPtr); }
	}
}
