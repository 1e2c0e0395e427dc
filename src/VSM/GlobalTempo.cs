/*
 * Exposes a sequence's global tempo switch and tempo value as properties that forward to the
 * native vsm library through the sequence pointer captured at construction. Each accessor calls
 * the native function directly and turns its failure signal into an exception, so no value is kept
 * on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	/// <summary>
	/// <para xml:lang="ja">グローバルテンポ ラッパークラス</para>
	/// </summary>
	public class GlobalTempo
	{
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMSequence_isGlobalTempoEnabled(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMSequence_enableGlobalTempo(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool enable);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMSequence_globalTempo(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMSequence_setGlobalTempo(IntPtr cppobjptr, int value);

		IntPtr _sequence = IntPtr.Zero;

		internal GlobalTempo(IntPtr sequence)
		{
			// A zero pointer is rejected here, so later native calls always receive the pointer
			// the caller supplied.
			if (sequence == IntPtr.Zero) throw new ArgumentNullException("sequence");
			_sequence = sequence;
		} 

		/// <summary>
		/// <para xml:lang="ja">グローバルテンポが有効かどうか取得、設定</para>
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return VIS_VSM_WIVSMSequence_isGlobalTempoEnabled(_sequence);
			}
			set
			{
				if (!VIS_VSM_WIVSMSequence_enableGlobalTempo(_sequence, value))
				{
					throw new System.ArgumentException("null or invalid", "_sequence");
				}
			}
		}

		/// <summary>
		/// <para xml:lang="ja">グローバルテンポのテンポ値、取得、設定</para>
		/// </summary>
		public int Value
		{
			get
			{
				int returned = VIS_VSM_WIVSMSequence_globalTempo(_sequence);
				// The native getter reports failure by returning Int32.MinValue, so that value is
				// never returned as a real tempo.
				if (returned == System.Int32.MinValue)
				{
					throw new System.ArgumentException("null or invalid", "_sequence");
				}
				return returned;
			}
			set
			{
				if (!VIS_VSM_WIVSMSequence_setGlobalTempo(_sequence, value))
				{
					// When the native setter fails, this range test against the WIVSMTempo limits
					// picks the exception: a value below MinValue or above MaxValue gives
					// ArgumentOutOfRangeException, and anything else is blamed on the sequence
					// pointer.
					if (value < WIVSMTempo.MinValue || WIVSMTempo.MaxValue < value)
					{
						throw new System.ArgumentOutOfRangeException("value");
					}
					throw new System.ArgumentException("null or invalid", "_sequence");
				}
			}
		}
	}
}
