/*
 * Adds track-volume navigation to the volume wrapper: from one native track volume it reaches its
 * owning track and its neighbours. Each getter returns a new wrapper over the pointer the native
 * call gives back, or null when that pointer is zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	public class WIVSMTrackVolume : WIVSMVolume
	{
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrackVolume_parent(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrackVolume_next(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrackVolume_prev(IntPtr cppobjptr);

		/// <summary>
		/// Exposes the raw native pointer for passing back to native calls; a null wrapper throws
		/// NullReferenceException here.
		/// </summary>
		public static explicit operator IntPtr(WIVSMTrackVolume obj)
		{
			return obj._cppObjPtr;
		}

		/// <summary>
		/// Matches only other WIVSMTrackVolume instances with the same native pointer.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var objAsDerListner = obj as WIVSMTrackVolume;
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
			return (int)_cppObjPtr.ToInt64();
		}

		internal WIVSMTrackVolume(IntPtr pTrackVolume) : base(pTrackVolume)
		{
		}

		public WIVSMTrack Parent
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMTrackVolume_parent(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMTrack(cppObjPtr);
			}
		}

		/// <summary>
		/// Next and Prev walk the native chain of track volumes, and return null past either end.
		/// </summary>
		public WIVSMTrackVolume Next
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMTrackVolume_next(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMTrackVolume(cppObjPtr);
			}
		}

		public WIVSMTrackVolume Prev
		{
			get
			{
				IntPtr cppObjPtr = VIS_VSM_WIVSMTrackVolume_prev(_cppObjPtr);
				return cppObjPtr == IntPtr.Zero ? null : new WIVSMTrackVolume(cppObjPtr);
			}
		}
	}
}
