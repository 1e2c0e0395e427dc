/*
 * Wraps a native breakpoint object from the vsm library in a managed class that holds only its
 * pointer. Each property calls a cdecl export with that pointer, so reads show the current native
 * state and nothing is cached here. Identity is the pointer: Equals and GetHashCode compare it, so
 * two wrappers made separately for the same native object are equal even though they are different
 * instances.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	public class WIVSMBreakPoint
	{
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMResult VIS_VSM_WIVSMBreakPoint_lastError(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMBreakPoint_sequence(IntPtr cppobjptr);

		/// <summary>
		/// U1 marshals the bool as a single byte, to match a one-byte native bool rather than the
		/// default four-byte BOOL; the select import below does the same for its argument.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMBreakPoint_isSelected(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMBreakPoint_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMBreakPoint_posTick(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMBreakPoint_value(IntPtr cppobjptr);

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var objAsDerListner = obj as WIVSMBreakPoint;
			if (objAsDerListner == null)
			{
				return false;
			}
			else
			{
				return _cppObjPtr == objAsDerListner._cppObjPtr;
			}
		}

		public override int GetHashCode()
		{
			// Hashes the pointer value, so any two wrappers that Equals treats as equal also hash
			// alike.
			return (int)_cppObjPtr.ToInt64();
		}

		protected IntPtr _cppObjPtr = IntPtr.Zero;

		/// <summary>
		/// A zero pointer is rejected here, so every wrapper made through this constructor refers
		/// to a native object.
		/// </summary>
		internal WIVSMBreakPoint(IntPtr pBreakPoint)
		{
			if (pBreakPoint == IntPtr.Zero)
				throw new ArgumentException("アンマネージオブジェクトではない");
			_cppObjPtr = pBreakPoint;
		}

		public VSMResult LastError
		{
			get { return VIS_VSM_WIVSMBreakPoint_lastError(_cppObjPtr); }
		}

		public WIVSMSequence Sequence
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMBreakPoint_sequence(_cppObjPtr);
				// A zero pointer from the native side means there is no sequence, and it is mapped
				// to null instead of a wrapper.
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMSequence(cppObjPtr, false);
			}
		}

		public bool IsSelected
		{
			get { return VIS_VSM_WIVSMBreakPoint_isSelected(_cppObjPtr); }
			set { VIS_VSM_WIVSMBreakPoint_select(_cppObjPtr, value); }
		}

		public VSMRelTick RelPosition
		{
			get
			{
				var posTic = VIS_VSM_WIVSMBreakPoint_posTick(_cppObjPtr);
				return new VSMRelTick(posTic);
			}
		}

		/// <summary>
		/// Reading goes to the native object, but the base setter always throws; a derived class
		/// must override Value before assignment can work.
		/// </summary>
		public virtual int Value
		{
			get { return VIS_VSM_WIVSMBreakPoint_value(_cppObjPtr); }
			set { throw new NotImplementedException("派生クラスで実装する必要があります"); }
		}
	}
}
