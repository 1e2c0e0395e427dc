/*
 * Exposes the MIDI part operations of one native track: looking parts up by index, inserting,
 * duplicating, removing, moving, dividing and joining them, plus recording state and duration
 * limits. Each method null-checks its managed arguments and converts wrappers to raw pointers with
 * the IntPtr casts. It then calls a Cdecl vsm export with the inherited _cppObjPtr. Any non-zero
 * returned pointer is wrapped in a new WIVSMMidiPart, and zero becomes null. The Parts override
 * rebuilds its list on every read by calling GetPart for each index below NumParts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace Ralleria.VOCALOID.VSM
{
	public class WIVSMMidiTrack : WIVSMTrack
	{
		/** ****************************************************************************/
		#region DllImport
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiTrack_isEnabledMidiRecording(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_VSM_WIVSMMidiTrack_setMidiRecording(IntPtr cppobjptr, [MarshalAs(UnmanagedType.I1)]bool isEnabled);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiTrack_part(IntPtr cppobjptr, UIntPtr size_t_index);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiTrack_hasPart(IntPtr cppobjptr, IntPtr part);

		/// <summary>
		/// The name is marshaled in-only as a null-terminated UTF-16 string.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiTrack_insertPart(IntPtr cppobjptr, int absPosition, int duration, [MarshalAs(UnmanagedType.LPWStr), In]string name);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiTrack_duplicatePart(IntPtr cppobjptr, int absPosition, IntPtr part);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiTrack_removePart(IntPtr cppobjptr, IntPtr part);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool VIS_VSM_WIVSMMidiTrack_movePart(IntPtr cppobjptr, int absPosition, IntPtr toTrack, IntPtr midiPart);
		
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiTrack_dividePart(IntPtr cppobjptr, int relPosition, IntPtr part);

		/// <summary>
		/// The array is passed as a pointer to its IntPtr elements together with its count, so the
		/// native side receives exactly size entries.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMMidiTrack_joinParts(IntPtr cppobjptr, IntPtr[] parts, UInt64 size);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiTrack_minPartDuration(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern int VIS_VSM_WIVSMMidiTrack_maxPartDuration(IntPtr cppobjptr, int tickStart);
		#endregion // DllImport
		/** ****************************************************************************/

			internal WIVSMMidiTrack(IntPtr pTrack) : base(pTrack) { }
			/// <summary>
			/// Lets a generic WIVSMTrack be used as a MIDI track by handing it to the base
			/// constructor.
			/// </summary>
			public WIVSMMidiTrack(WIVSMTrack track) : base(track) { }

			public bool IsEnabledMidiRecording
			{
			get
			{
				return VIS_VSM_WIVSMMidiTrack_isEnabledMidiRecording(_cppObjPtr);
			}
			set
			{
				VIS_VSM_WIVSMMidiTrack_setMidiRecording(_cppObjPtr, value);
			}
		}
			public WIVSMMidiPart GetPart(UInt64 index)
		{
			// On a 32-bit process the explicit UInt64 to UIntPtr conversion throws
			// OverflowException for an index above UInt32.MaxValue, before any native call.
			IntPtr pMidiPart = VIS_VSM_WIVSMMidiTrack_part(_cppObjPtr, (UIntPtr)index);
			if (pMidiPart != IntPtr.Zero)
			{
				return new WIVSMMidiPart(pMidiPart);
			}
			else
			{
				return null;
			}
		}

			public bool HasPart(WIVSMMidiPart midiPart)
		{
			// A null part is answered false without calling native, since the IntPtr cast would
			// dereference it.
			if (midiPart == null) { return false; }
			return VIS_VSM_WIVSMMidiTrack_hasPart(_cppObjPtr, (IntPtr)midiPart);
		}
		
			public WIVSMMidiPart InsertPart(VSMAbsTick absPosition, VSMRelTick duration, String name)
		{
			// A null name returns null before any native call, so a null result means either a
			// null argument or a zero pointer from native.
			if (name == null) return null;
			IntPtr pMidiPart = VIS_VSM_WIVSMMidiTrack_insertPart(_cppObjPtr, 
																 absPosition.Tick, 
																 duration.Tick, 
																 name);
			if (pMidiPart != IntPtr.Zero)
			{
				return new WIVSMMidiPart(pMidiPart);
			}
			else
			{
				return null;
			}
		}
		

			public bool RemovePart(WIVSMMidiPart midiPart)
		{
			if (midiPart == null) { return false; }
			return VIS_VSM_WIVSMMidiTrack_removePart(_cppObjPtr, (IntPtr)midiPart);
		}

			public bool MovePart(VSMAbsTick absPosition, WIVSMMidiTrack toMidiTrack, WIVSMMidiPart midiPart)
		{
			// toMidiTrack is cast to WIVSMTrack first to reach the IntPtr conversion through that
			// type, since this class declares none of its own.
			if (toMidiTrack == null || midiPart == null) { return false; }
			return VIS_VSM_WIVSMMidiTrack_movePart(_cppObjPtr, absPosition.Tick, (IntPtr)(WIVSMTrack)toMidiTrack, (IntPtr)midiPart);
		}

			public WIVSMMidiPart DuplicatePart(VSMAbsTick absPosition, WIVSMMidiPart midiPart)
		{
			if (midiPart == null) return null;
			// absPosition is an absolute tick, unlike DividePart below, which is given a relative
			// tick.
			IntPtr pMidiPart = VIS_VSM_WIVSMMidiTrack_duplicatePart(_cppObjPtr,
																 absPosition.Tick,
																 (IntPtr)midiPart);
			if (pMidiPart != IntPtr.Zero)
			{
				return new WIVSMMidiPart(pMidiPart);
			}
			else
			{
				return null;
			}
		}

			public WIVSMMidiPart DividePart(VSMRelTick relPosition, WIVSMMidiPart midiPart)
		{
			if (midiPart == null) { return null; }
			// The split point is passed as a relative tick, unlike the absolute ticks of
			// InsertPart, DuplicatePart and MovePart.
			IntPtr pMidiPart = VIS_VSM_WIVSMMidiTrack_dividePart(_cppObjPtr, relPosition.Tick, (IntPtr)midiPart);
			if (pMidiPart != IntPtr.Zero)
			{
				return new WIVSMMidiPart(pMidiPart);
			}
			else
			{
				return null;
			}
		}

			public WIVSMMidiPart JoinParts(WIVSMMidiPart[] parts)
		{
			if (parts == null) { return null; }
			// An empty array returns null without a native call, so the native join is only called
			// with at least one entry.
			if (parts.Length == 0)
			{
				return null;
			}
			/* 上記の処理により、n == WIVSMPart[].Length != 0 */
			IntPtr[] idParts = new IntPtr[parts.Length];
			for (int i = 0; i < parts.Length; ++i)
			{
				// Null entries are not skipped but sent as zero pointers, keeping positions
				// aligned, e.g. [a, null, b] becomes [pa, 0, pb] with size 3.
				idParts[i] = (parts[i] == null) ? IntPtr.Zero : (IntPtr)parts[i];
			}

			IntPtr pMidiPart = VIS_VSM_WIVSMMidiTrack_joinParts(_cppObjPtr, idParts, (UInt64) idParts.Length);
			if (pMidiPart != IntPtr.Zero)
			{
				return new WIVSMMidiPart(pMidiPart);
			}
			else
			{
				return null;
			}
		}
		
		/// <returns>midi 分割する際の最小長さ(tick)</returns>
			public int GetMinPartDuration() { return VIS_VSM_WIVSMMidiTrack_minPartDuration(_cppObjPtr); }

			/// <summary>
			/// ある小節のtickで指定し、その場所から取り得る最大のpart長(tick)を返します。
		/// </summary>
		/// <param name="tickStart">tick のある小節の開始位置(tick)</param>
		/// <returns>midi 分割する際の最大の長さ(tick)</returns>
			public int GetMaxPartDuration(int tickStart) 
		{ 
			return VIS_VSM_WIVSMMidiTrack_maxPartDuration(_cppObjPtr, tickStart); 
		}

			/// <summary>
			/// Gets the parts that belongs to the track.
			/// </summary>
			public override List<WIVSMPart> Parts
		{
			get
			{
				// A new list and new wrappers are built on every read, so changing the returned
				// list does not change the track.
				List<WIVSMPart> parts = new List<WIVSMPart>();

				// NumParts is re-read on each loop test, and a null from GetPart is added as a
				// null entry, so the list can hold nulls and its count equals the number of
				// indices tried.
				for (ulong i = 0; i < NumParts; ++i)
				{
					parts.Add((WIVSMPart)GetPart(i));
				}

				return parts;
			}
		}
	}
}
