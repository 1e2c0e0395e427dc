/*
 * Wraps a native volume break point, adding a setter and static range queries that call the vsm
 * library on every access. Equality and hashing go by the native pointer, so two wrappers around
 * the same native point compare equal.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	/// <summary>
	/// キャラクター・ボーカリスト・エフェクトにある 変化代表点 クラスに相当
	/// </summary>
	/// <remarks>
	/// <para xml:lang="ja">VSM/WIVSMVariationBreakPoint.h</para>
	/// <para xml:lang="ja">VSM/WIVSMVariationBreakPoint.cs</para>
	/// </remarks>
	public class WIVSMVolume : WIVSMBreakPoint
	{
		// VSM/WIVSMVolume.h

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMVolume_setValue(IntPtr cppobjptr, int value);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMVolume_minValue();

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMVolume_maxValue();

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMVolume_defaultValue();

		/// <summary>
		/// オブジェクトⒶ(this)とonや、もしくは他の何かのオブジェクトⒷ(obj)と等しいかどうか判定する（等値性比較）
		/// https://www.atmarkit.co.jp/ait/articles/0202/17/news002.html
		/// </summary>
		/// <param name="obj">比較対象 オブジェクトⒷ</param>
		/// <returns>isEquals等値性比較 結果</returns>
		public override bool Equals(object obj)
		{
			if (obj == null) return false; // 比較対象 オブジェクトⒷがnull（何も無い）なら比較不能なので、比較失敗

			WIVSMVolume b = obj as WIVSMVolume; // Bにとっての親クラス型からの型変換を試みて、NotnullにするとＯＫで、Nullを生成したらＮＧと判定
			if (b == null) return false;

			// Compares pointer identity, not the current values: two distinct native points
			// holding the same volume are unequal.
			return this._cppObjPtr == b._cppObjPtr;
		}

		/// <summary>
		/// Casting the 64-bit pointer value to int keeps its low 32 bits in an unchecked context,
		/// so equal pointers always hash alike while different ones may collide.
		/// </summary>
		public override int GetHashCode() { return (int)this._cppObjPtr.ToInt64(); }

		internal WIVSMVolume(IntPtr pVolume) : base(pVolume) { }


		public override int Value
		{
			set
			{
				VIS_VSM_WIVSMVolume_setValue(_cppObjPtr, value);
			}
		}

		/// <summary>
		/// Min, max and default are fetched from native code on each get, not cached.
		/// </summary>
		public static int MinValue { get { return VIS_VSM_WIVSMVolume_minValue(); } } 

		public static int MaxValue { get { return VIS_VSM_WIVSMVolume_maxValue(); } }

		public static int DefaultValue { get { return VIS_VSM_WIVSMVolume_defaultValue(); } }

	} // class WIVSMVolume

} // namespace Ralleria.VOCALOID.VSM
