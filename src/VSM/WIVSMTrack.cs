/*
 * Wraps a native track object from the "vsm" library in a managed class. Each property and method
 * passes the stored native pointer to a Cdecl export, and wraps any returned pointer in a new
 * object, or returns null when the pointer is zero. The wrapper keeps no state besides that
 * pointer. Two wrappers built from the same pointer therefore compare equal and see the same
 * native data, and every read calls into native code again. Name, color and lane-height setters
 * throw when the native call reports failure, while the volume, panpot, part and bus operations
 * return the native bool or a null result. Part operations go through a MIDI or audio track
 * wrapper chosen from the track type, and the selection and collection helpers build a fresh list
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID.VSM
{
	/// <summary>
	/// トラッククラス
	/// </summary>
	public class WIVSMTrack
	{
		#region P/Invokeメソッド

		/// <summary>
		/// Reads the error state held by the native object; LastError exposes it with no caching,
		/// so the value always reflects the most recent native state.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern VSMResult VIS_VSM_WIVSMTrack_lastError(IntPtr cppobjptr);

		/// <summary>
		/// Returns a pointer that Sequence wraps as a WIVSMSequence, or zero when there is no
		/// sequence.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_sequence(IntPtr cppobjptr);

		/// <summary>
		/// Returns a pointer that Parent wraps the same way as Sequence, zero meaning there is
		/// none.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_parent(IntPtr cppobjptr);

		/// <summary>
		/// The returned track type drives every MIDI/audio branch in this class, including
		/// GetBusNo, SetBusNo and IsEqualType.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern VSMTrackType VIS_VSM_WIVSMTrack_type(IntPtr cppobjptr);

		/// <summary>
		/// Returns a pointer to a UTF-16 string that Name reads with Marshal.PtrToStringUni;
		/// nothing in this class frees it.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_name(IntPtr cppobjptr);

		/// <summary>
		/// The name is marshalled as a null-terminated UTF-16 string, and the one-byte return is
		/// marshalled as a bool success flag.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_setName(IntPtr cppobjptr, [MarshalAs(UnmanagedType.LPWStr), In] string name);

		/// <summary>
		/// 敷居子でトラックが連結したオブジェクトを取得したい場合は使用する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_next(IntPtr cppobjptr);

		/// <summary>
		/// 同上
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_prev(IntPtr cppobjptr);

		/// <summary>
		/// トラック選択状態に関してのメソッドはシーケンスの偶数番目に属するトラックは有効で
		/// 奇数番目に属するトラックは無効(使われない)
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_isSelected(IntPtr cppobjptr);

		/// <summary>
		/// 同上
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

		/// <summary>
		/// The color is carried as a plain int in both directions, with no conversion on the
		/// managed side.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VSM_WIVSMTrack_color(IntPtr cppobjptr);

        /// <summary>
        /// The returned flag is used two ways: the Color setter throws on false, while SetColor
        /// hands it back to the caller.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMTrack_setColor(IntPtr cppobjptr, int color);

        /// <summary>
        /// The solo getter and setter come as a pair; the setter returns nothing, so IsSolo cannot
        /// report a failed write.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_solo(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_setSolo(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool solo);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_mute(IntPtr cppobjptr);

		/// <summary>
		/// Like setSolo, this returns void, so IsMute assignments never fail visibly.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_setMute(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool mute);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_isFolded(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_fold(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

		/// <summary>
		/// A stored height of zero or less is treated by HeightTrackLane as unset and replaced with
		/// the default.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern double VIS_VSM_WIVSMTrack_height(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_setHeight(IntPtr cppobjptr, double height);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_isVolumeLaneFolded(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_foldVolumeLane(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern double VIS_VSM_WIVSMTrack_heightVolumeLane(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_setHeightVolumeLane(IntPtr cppobjptr, double height);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_isPanpotLaneFolded(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern void VIS_VSM_WIVSMTrack_foldPanpotLane(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern double VIS_VSM_WIVSMTrack_heightPanpotLane(IntPtr cppobjptr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_setHeightPanpotLane(IntPtr cppobjptr, double height);

		/// <summary>
		/// size_t is marshalled as UIntPtr, so the width of the count follows the process bitness;
		/// NumParts widens it to ulong.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern UIntPtr VIS_VSM_WIVSMTrack_numPart(IntPtr cppobjptr);

		/// <summary>
		/// 音量容器のパート数を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern UIntPtr VIS_VSM_WIVSMTrack_numVolume(IntPtr cppobjptr);

		/// <summary>
		/// 音量容器中のパートを取得する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_volume(IntPtr cppobjptr, UIntPtr size_t_index);

		/// <summary>
		/// 音量容器内にパートが存在するか
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_hasVolume(IntPtr cppobjptr, IntPtr trackVolume);

		/// <summary>
		/// 音量可変範囲の最小値を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_minVolumeValue(IntPtr cppobjptr);

		/// <summary>
		/// 音量可変範囲の最大値を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_maxVolumeValue(IntPtr cppobjptr);

		/// <summary>
		/// デフォルトの音量を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_defaultVolumeValue(IntPtr cppobjptr);

		/// <summary>
		/// 音量を挿入する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_insertVolume(IntPtr cppobjptr, int relPosition, int value);

		/// <summary>
		/// 音量を複製する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_duplicateVolume(IntPtr cppobjptr, int relPosition, IntPtr trackVolume);

		/// <summary>
		/// 音量を削除する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_removeVolume(IntPtr cppobjptr, IntPtr trackVolume);

		/// <summary>
		/// 音量を移動する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_moveVolume(IntPtr cppobjptr, int relPosition, IntPtr trackVolume);

		/// <summary>
		/// パンポットパート数を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern UIntPtr VIS_VSM_WIVSMTrack_numPanpot(IntPtr cppobjptr);

		/// <summary>
		/// パンポット容器中のパートを取得する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_panpot(IntPtr cppobjptr, UIntPtr size_t_index);

		/// <summary>
		/// パンポット容器内にパートが存在するか
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_hasPanpot(IntPtr cppobjptr, IntPtr panpot);

		/// <summary>
		/// パンポット可変範囲の最小値を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_minPanpotValue(IntPtr cppobjptr);

		/// <summary>
		/// パンポット可変範囲の最大値を返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_maxPanpotValue(IntPtr cppobjptr);

		/// <summary>
		/// デフォルトのパンポットを返す
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern int VIS_VSM_WIVSMTrack_defaultPanpotValue(IntPtr cppobjptr);

		/// <summary>
		/// パンポットを挿入する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_insertPanpot(IntPtr cppobjptr, int relPosition, int value);

		/// <summary>
		/// パンポットを複製する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_duplicatePanpot(IntPtr cppobjptr, int relPosition, IntPtr panpot);

		/// <summary>
		/// パンポットを削除する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_removePanpot(IntPtr cppobjptr, IntPtr panpot);

		/// <summary>
		/// パンポットを移動する
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_movePanpot(IntPtr cppobjptr, int relPosition, IntPtr panpot);

		/// <summary>
		/// Returns the native effect manager pointer, wrapped anew on each EffectManager read.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr VIS_VSM_WIVSMTrack_effectManager(IntPtr cppobjptr);

		/// <summary>
		/// Takes the track type as well as the track; the wrapper methods always pass this track's
		/// own Type.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		static extern UInt32 VIS_VSM_WIVSMTrack_getBusNo(IntPtr cppobjptr, VSMTrackType type);

		/// <summary>
		/// Same pattern as getBusNo, with the bus number as a 32-bit unsigned value.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool VIS_VSM_WIVSMTrack_setBusNo(IntPtr cppobjptr, VSMTrackType type, UInt32 busNo);
		#endregion //P/Invoke


		#region 型変換

		/// <summary>
		/// トラックが保持する実体オブジェクトが一致するかを判定する
		/// </summary>
		/// <param name="obj">トラックオブジェクト</param>
		/// <returns>同一か</returns>
		public override bool Equals(object obj)
		{
			// A null argument never equals a track.
			if(obj == null)
			{
				return false;
			}
			else
			{
				// The as-cast gives null for any object that is not a WIVSMTrack, so such objects
				// compare unequal instead of throwing.
				WIVSMTrack other = obj as WIVSMTrack;
				if(other == null)
				{
					return false;
				}
				else
				{
					// Identity is the native pointer, not the managed reference, so two separate
					// Next reads that land on the same track give wrappers that are equal.
					return (this._cppObjPtr == other._cppObjPtr);
				}
			}
		}		

		/// <summary>
		/// 同一判定で実体オブジェクトのポインタをキャストする
		/// </summary>
		public static explicit operator IntPtr(WIVSMTrack obj) { return obj._cppObjPtr; }

		/// <summary>
		/// Casting the 64-bit value to int keeps only its low 32 bits in the default unchecked
		/// context, so equal pointers still give equal hashes, as Equals requires.
		/// </summary>
		public override int GetHashCode() { return (int)this._cppObjPtr.ToInt64(); }

		#endregion //型変換


		#region デフォルト値
		/// <summary>
		/// 標準状態のトラックレーンの高さ
		/// </summary>
		public static readonly double DefaultHeightTrackLane = 80;
		/// <summary>
		/// 標準状態のボリュームレーンの高さ
		/// </summary>
		public static readonly double DefaultHeightVolumeLane = 40;
		/// <summary>
		/// 標準状態のパンポットレーンの高さ
		/// </summary>
		public static readonly double DefaultHeightPanpotLane = 40;

		/// <summary>
		/// Backs MinHeightTrackLane. The volume and panpot minimums are literal 15s in their
		/// getters, and none of the height setters here check values against any of these minimums.
		/// </summary>
		private const double _minHeightTrackLane = 30;
		/// <summary>
		/// 最小の高さのトラックレーン
		/// </summary>
		public static double MinHeightTrackLane { get { return _minHeightTrackLane; } }
		/// <summary>
		/// 最小の高さのボリュームレーン
		/// </summary>
		public static double MinHeightVolumeLane { get { return 15; } }
		/// <summary>
		/// 最小の高さのパンポットレーン
		/// </summary>
		public static double MinHeightPanpotLane { get { return 15; } }
		#endregion //デフォルト値
		
		#region インスタンス変数

		///<summary>
		///C++ 生オブジェクト
		///</summary>
		protected IntPtr _cppObjPtr = IntPtr.Zero;

		#endregion //インスタンス変数


		#region 初期化
		/// <summary>
		/// コンストラクタ（アンマネージドオブジェクト呼びだし用）
		/// </summary>
		/// <param name="pTrack">トラックアンマネージオブジェクトのポインタ</param>
		internal WIVSMTrack(IntPtr pTrack)
		{
			// Rejecting zero here, and copying from an existing instance in the copy constructor,
			// keeps _cppObjPtr nonzero for every instance these constructors build.
			if(pTrack == IntPtr.Zero) throw new ArgumentException("アンマネージオブジェクトではない");
			this._cppObjPtr = pTrack;
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="track">コピー元</param>
		protected WIVSMTrack(WIVSMTrack track)
		{
			// The copy shares the same native object rather than duplicating it, so changes made
			// through either wrapper are seen by both.
			if(track == null) throw new ArgumentNullException("オブジェクトがnull");
			this._cppObjPtr = track._cppObjPtr;
		}
		#endregion //初期化

		#region プロパティ

		/// <summary>
		/// トラックオブジェクトの内部エラー状態を返す
		/// </summary>
		public VSMResult LastError { get { return VIS_VSM_WIVSMTrack_lastError(this._cppObjPtr); } }

		/// <summary>
		/// トラックの親のシーケンスを得る
		/// </summary>
		public WIVSMSequence Sequence
		{
			get
			{
				// Each read calls native code and builds a new wrapper, so repeated reads return
				// distinct but equal-pointer objects.
				IntPtr ptr = VIS_VSM_WIVSMTrack_sequence(this._cppObjPtr);
				// A zero pointer yields null here rather than reaching a constructor with an
				// invalid pointer.
				if(ptr != IntPtr.Zero) return new WIVSMSequence(ptr, false);
				return null;
			}
		}

		/// <summary>
		/// 敷居子でトラックが連結している場合に親となっているオブジェクトを返す
		/// </summary>
		public WIVSMSequence Parent
		{
			get
			{
				// Handled like Sequence: a nonzero pointer is wrapped, and zero gives null.
				IntPtr ptr = VIS_VSM_WIVSMTrack_parent(this._cppObjPtr);
				if(ptr != IntPtr.Zero) return new WIVSMSequence(ptr, false);
				return null;
			}
		}

		/// <summary>
		/// トラックの種類を得る
		/// </summary>
		public VSMTrackType Type { get { return VIS_VSM_WIVSMTrack_type(this._cppObjPtr); } }

		/// <summary>
		/// トラック名の取得／設定
		/// </summary>
		public String Name
		{
			// PtrToStringUni reads up to the first null character and returns null if the native
			// call gives a zero pointer.
			get { return Marshal.PtrToStringUni(VIS_VSM_WIVSMTrack_name(this._cppObjPtr)); }
			// A null value throws before any native call, and a false result throws the same
			// exception, so callers cannot tell the two cases apart.
			set { if(value == null || !VIS_VSM_WIVSMTrack_setName(this._cppObjPtr, value)) throw new System.ApplicationException("トラック名設定に失敗した"); }
		}

		/// <summary>
		/// 次のトラックを返す。敷居子でトラックが連結した次となるオブジェクトが取得可能。無ければ null
		/// </summary>
		public WIVSMTrack Next
		{
			get
			{
				// A zero pointer at the end of the chain returns null instead of hitting the
				// constructor's ArgumentException; the result is a base WIVSMTrack, not a MIDI or
				// audio wrapper.
				IntPtr ptr = VIS_VSM_WIVSMTrack_next(this._cppObjPtr);
				if(ptr != IntPtr.Zero) return new WIVSMTrack(ptr);
				return null;
			}
		}

		/// <summary>
		/// 前のトラックを返す。敷居子でトラックが連結した前となるオブジェクトが取得可能。無ければ null
		/// </summary>
		public WIVSMTrack Prev
		{
			get
			{
				// Mirrors Next: zero gives null, anything else gets a new base wrapper.
				IntPtr ptr = VIS_VSM_WIVSMTrack_prev(this._cppObjPtr);
				if(ptr != IntPtr.Zero) return new WIVSMTrack(ptr);
				return null;
			}
		}

		/// <summary>
		/// 選択状態の取得／設定
		/// </summary>
		public bool IsSelected 
		{
			get { return VIS_VSM_WIVSMTrack_isSelected(this._cppObjPtr);}
			set { VIS_VSM_WIVSMTrack_select(this._cppObjPtr, value);}
		}

		/// <summary>
		/// トラックの色を指定するプロパティ
		/// </summary>
        public int Color
		{
            get { return VIS_VSM_WIVSMTrack_color(this._cppObjPtr); }
            // The setter throws on a false native result, unlike SetColor below.
            set { if(!VIS_VSM_WIVSMTrack_setColor(this._cppObjPtr, value))
                    throw new System.ApplicationException("トラック色設定に失敗した");
            }
		}
        /// <summary>
        /// Performs the same write as the Color setter but returns the native flag instead of
        /// throwing, for callers that want to test the result.
        /// </summary>
        public bool SetColor(int color)
        {
            return VIS_VSM_WIVSMTrack_setColor(this._cppObjPtr, color);
        }

        /// <summary>
		/// ソロ操作の取得／設定
		/// </summary>
		public bool IsSolo 
		{
			// Both accessors pass straight through, and the setter's outcome is not checked.
			get { return VIS_VSM_WIVSMTrack_solo(this._cppObjPtr);	}
			set { VIS_VSM_WIVSMTrack_setSolo(this._cppObjPtr, value); }
		}

		/// <summary>
		/// ミュート操作の取得／設定
		/// </summary>
		public bool IsMute 
		{
			get { return VIS_VSM_WIVSMTrack_mute(this._cppObjPtr);	}
			set { VIS_VSM_WIVSMTrack_setMute(this._cppObjPtr, value); }
		}

		/// <summary>
		/// トラックレーンの折りたたみ状態の取得／設定
		/// </summary>
		public bool IsFoldedTrackLane 
		{
			// Folding is a separate native flag; HeightTrackLane keeps returning the unfolded
			// height while the lane is folded.
			get { return VIS_VSM_WIVSMTrack_isFolded(this._cppObjPtr); }
			set { VIS_VSM_WIVSMTrack_fold(this._cppObjPtr, value); }
		}

		/// <summary>
		/// 折りたたんでいないトラックレーンの高さの取得／設定
		/// </summary>
		public double HeightTrackLane
		{
			get
			{
				// Example: a native height of 0 or -1 reads as DefaultHeightTrackLane, which is
				// 80, while 120 reads as 120. A read-then-write round trip can therefore store 80
				// where the native side held 0.
				double height = VIS_VSM_WIVSMTrack_height(this._cppObjPtr);
				return (height <= 0) ? DefaultHeightTrackLane : height;
			}
			set
			{
				// Any value, including one below MinHeightTrackLane, goes to native code, and only
				// a false return throws.
				if(!VIS_VSM_WIVSMTrack_setHeight(this._cppObjPtr, value)) throw new System.ApplicationException("トラックレーンの高さ設定に失敗した");
			}
		}

		/// <summary>
		/// ボリュームレーンの折りたたみ状態の取得／設定
		/// </summary>
		public bool IsFoldedVolumeLane
		{
			get { return VIS_VSM_WIVSMTrack_isVolumeLaneFolded(this._cppObjPtr); }
			set { VIS_VSM_WIVSMTrack_foldVolumeLane(this._cppObjPtr, value); }
		}

		/// <summary>
		/// 折りたたんでいないボリュームの高さの取得／設定
		/// </summary>
		public double HeightVolumeLane
		{
			get
			{
				// Same rule as the track lane, but a nonpositive native height reads as
				// DefaultHeightVolumeLane, which is 40.
				double height = VIS_VSM_WIVSMTrack_heightVolumeLane(this._cppObjPtr);
				return (height <= 0) ? DefaultHeightVolumeLane : height;
			}
			set
			{
				if(!VIS_VSM_WIVSMTrack_setHeightVolumeLane(this._cppObjPtr, value)) throw new System.ApplicationException("ボリュームレーンの高さ設定に失敗した");
			}
		}

		/// <summary>
		/// パンポットレーンの折りたたみ状態の取得／設定
		/// </summary>
		public bool IsFoldedPanpotLane
		{
			get { return VIS_VSM_WIVSMTrack_isPanpotLaneFolded(this._cppObjPtr); }
			set { VIS_VSM_WIVSMTrack_foldPanpotLane(this._cppObjPtr, value); }
		}

		/// <summary>
		/// 折りたたんでいないパンポットの高さの取得／設定
		/// </summary>
		public double HeightPanpotLane
		{
			get
			{
				// Same rule again, falling back to DefaultHeightPanpotLane, which is 40.
				double height = VIS_VSM_WIVSMTrack_heightPanpotLane(this._cppObjPtr);
				return (height <= 0) ? DefaultHeightPanpotLane : height;
			}
			set
			{
				if(!VIS_VSM_WIVSMTrack_setHeightPanpotLane(this._cppObjPtr, value)) throw new System.ApplicationException("パンポットレーンの高さ設定に失敗した");
			}
		}

		/// <summary>
		/// パート数を取得する
		/// </summary>
		public ulong NumParts
		{
			get
			{
				UIntPtr numPart = VIS_VSM_WIVSMTrack_numPart(this._cppObjPtr);
				// On a 32-bit process UIntPtr.Size is 4, so ToUInt32 is used; otherwise ToUInt64
				// is used. Either way the count widens to ulong, so a count of 3 gives 3UL.
				return (System.UIntPtr.Size == 4) ? numPart.ToUInt32() : numPart.ToUInt64();
			}
		}

		/// <summary>
		/// 音量表現の編集が可能かどうか
		/// </summary>
		public bool IsEditableVolume { get { return ((this.NumVolumes == 0) || (this.NumVolumes == 1 && this.GetVolume(0).RelPosition.Tick == 0)); }}

		/// <summary>
		/// 音量容器数を取得する
		/// </summary>
		public ulong NumVolumes
		{
			// IsEditableVolume reads this count twice and is true when there are no volumes, or
			// exactly one whose relative tick is 0. For example, one volume at tick 0 gives true,
			// one at tick 480 gives false, and two volumes give false.
			get
			{
				UIntPtr numVol = VIS_VSM_WIVSMTrack_numVolume(this._cppObjPtr);
				return (System.UIntPtr.Size == 4) ? numVol.ToUInt32() : numVol.ToUInt64();
			}
		}

		/// <summary>
		/// 音量容器を取得する
		/// </summary>
		/// <param name="index">index番目の音量容器</param>
		/// <returns>音量容器オブジェクト</returns>
		public WIVSMTrackVolume GetVolume(ulong index)
		{
			// The ulong index is narrowed to UIntPtr for the native size_t parameter, and a zero
			// result becomes null rather than an exception.
			IntPtr ptr = VIS_VSM_WIVSMTrack_volume(this._cppObjPtr, (UIntPtr)index);
			if(ptr != IntPtr.Zero) return new WIVSMTrackVolume(ptr);
			return null;
		}

		/// <summary>
		/// パンポットの編集が可能かどうか
		/// </summary>
		public bool IsEditablePanpot { get { return ((this.NumPanpots == 0) || (this.NumPanpots == 1 && this.GetPanpot(0).RelPosition.Tick == 0)); } }

		/// <summary>
		/// パンの数を取得する
		/// </summary>
		public ulong NumPanpots
		{
			get
			{
				// IsEditablePanpot applies the same rule to this count and the first panpot's tick
				// as IsEditableVolume applies to volumes.
				UIntPtr numPan = VIS_VSM_WIVSMTrack_numPanpot(this._cppObjPtr);
				return (System.UIntPtr.Size == 4) ? numPan.ToUInt32() : numPan.ToUInt64();
			}
		}

		/// <summary>
		/// パンポット容器を取得する
		/// </summary>
		/// <param name="index">index番目のパン容器</param>
		/// <returns>パン容器オブジェクト</returns>
		public WIVSMPanpot GetPanpot(ulong index)
		{
			// Same conversion and null rule as GetVolume, producing a WIVSMPanpot.
			IntPtr ptr = VIS_VSM_WIVSMTrack_panpot(this._cppObjPtr, (UIntPtr)index);
			if(ptr != IntPtr.Zero) return new WIVSMPanpot(ptr);
			return null;
		}

		/// <summary>
		/// エフェクトマネージャーを取得する
		/// </summary>
		public WIVSMEffectManager EffectManager
		{
			get
			{
				// Each read builds a new WIVSMEffectManager around the native pointer, or returns
				// null when the pointer is zero.
				IntPtr ptr = VIS_VSM_WIVSMTrack_effectManager(this._cppObjPtr);
				if(ptr != IntPtr.Zero) return new WIVSMEffectManager(ptr);
				return null;
			}
		}

		#endregion //プロパティ

		#region メソッド
		/// <summary>
		/// 音量オブジェクトが同一トラック内に属しているか
		/// </summary>
		/// <param name="trackVolume">音量オブジェクト</param>
		/// <returns>属していればtrue</returns>
		public bool HasVolume(WIVSMTrackVolume trackVolume)
		{
			// The null check prevents the explicit IntPtr conversion on a null wrapper and returns
			// false without a native call.
			if(trackVolume == null) return false;
			return VIS_VSM_WIVSMTrack_hasVolume(this._cppObjPtr, (IntPtr)trackVolume);
		}

		/// <summary>
		/// 音量の最小値を取得する
		/// </summary>
		public int GetMinVolumeValue() { return VIS_VSM_WIVSMTrack_minVolumeValue(this._cppObjPtr); }

		/// <summary>
		/// 音量の最大値を取得する
		/// </summary>
		public int GetMaxVolumeValue() { return VIS_VSM_WIVSMTrack_maxVolumeValue(this._cppObjPtr); }

		/// <summary>
		/// デフォルトの音量値を取得する
		/// </summary>
		public int GetDefaultVolumeValue() { return VIS_VSM_WIVSMTrack_defaultVolumeValue(this._cppObjPtr); }

		/// <summary>
		/// 音量を挿入する
		/// </summary>
		public WIVSMTrackVolume InsertVolume(VSMRelTick relPosition, int value)
		{
			// Only the tick value of the relative position crosses to native code; a zero pointer
			// result gives null.
			IntPtr ptr = VIS_VSM_WIVSMTrack_insertVolume(this._cppObjPtr, relPosition.Tick, value);
			if(ptr != IntPtr.Zero) return new WIVSMTrackVolume(ptr);
			return null;
		}

		/// <summary>
		/// 音量を複製する
		/// </summary>
		public WIVSMTrackVolume DuplicateVolume(VSMRelTick relPosition, WIVSMTrackVolume trackVolume)
		{
			// A null source returns null before any native call, so a null here does not always
			// mean the native insertion failed.
			if(trackVolume == null) return null;
			IntPtr ptr = VIS_VSM_WIVSMTrack_duplicateVolume(this._cppObjPtr, relPosition.Tick, (IntPtr)trackVolume);
			if(ptr != IntPtr.Zero) return new WIVSMTrackVolume(ptr);
			return null;
		}

		/// <summary>
		/// 音量を削除する
		/// </summary>
		public bool RemoveVolume(WIVSMTrackVolume trackVolume)
		{
			// A null volume gives false with no native call, the same result as a native failure.
			if(trackVolume == null) return false;
			return VIS_VSM_WIVSMTrack_removeVolume(this._cppObjPtr, (IntPtr)trackVolume);
		}

		/// <summary>
		/// 音量を移動する
		/// </summary>
		public bool MoveVolume(VSMRelTick relPosition, WIVSMTrackVolume trackVolume)
		{
			// Same null rule as RemoveVolume; the target position goes across as its tick.
			if(trackVolume == null) return false;
			return VIS_VSM_WIVSMTrack_moveVolume(this._cppObjPtr, relPosition.Tick, (IntPtr)trackVolume);
		}

		/// <summary>
		/// パンポットオブジェクトが同一トラック内に属しているか
		/// </summary>
		/// <param name="panpot">パンポットオブジェクト</param>
		/// <returns>属していればtrue</returns>
		public bool HasPanpot(WIVSMPanpot panpot)
		{
			// Panpot membership follows the same null-to-false rule as HasVolume.
			if(panpot == null) return false;
			return VIS_VSM_WIVSMTrack_hasPanpot(this._cppObjPtr, (IntPtr)panpot);
		}
		
		/// <summary>
		/// パンポットの最小値を取得する
		/// </summary>
		public int GetMinPanpotValue() { return VIS_VSM_WIVSMTrack_minPanpotValue(this._cppObjPtr); }

		/// <summary>
		/// パンポットの最大値を取得する
		/// </summary>
		public int GetMaxPanpotValue() { return VIS_VSM_WIVSMTrack_maxPanpotValue(this._cppObjPtr); }

		/// <summary>
		/// デフォルトのパンポット値を取得する
		/// </summary>
		public int GetDefaultPanpotValue() { return VIS_VSM_WIVSMTrack_defaultPanpotValue(this._cppObjPtr); }

		/// <summary>
		/// パンポットを挿入する
		/// </summary>
		public WIVSMPanpot InsertPanpot(VSMRelTick relPosition, int value)
		{
			// Mirrors InsertVolume for panpots.
			IntPtr ptr = VIS_VSM_WIVSMTrack_insertPanpot(this._cppObjPtr, relPosition.Tick, value);
			if(ptr != IntPtr.Zero) return new WIVSMPanpot(ptr);
			return null;
		}

		/// <summary>
		/// パンポットを複製する
		/// </summary>
		public WIVSMPanpot DuplicatePanpot(VSMRelTick relPosition, WIVSMPanpot panpot)
		{
			// Mirrors DuplicateVolume: a null source returns null before any native call.
			if(panpot == null) return null;
			IntPtr ptr = VIS_VSM_WIVSMTrack_duplicatePanpot(this._cppObjPtr, relPosition.Tick, (IntPtr)panpot);
			if(ptr != IntPtr.Zero) return new WIVSMPanpot(ptr);
			return null;
		}

		/// <summary>
		/// パンポットを削除する
		/// </summary>
		public bool RemovePanpot(WIVSMPanpot panpot)
		{
			// Mirrors RemoveVolume: null gives false with no native call.
			if(panpot == null) return false;
			return VIS_VSM_WIVSMTrack_removePanpot(this._cppObjPtr, (IntPtr)panpot);
		}

		/// <summary>
		/// パンポットを移動する
		/// </summary>
		public bool MovePanpot(VSMRelTick relPosition, WIVSMPanpot panpot)
		{
			// Mirrors MoveVolume for panpots.
			if(panpot == null) return false;
			return VIS_VSM_WIVSMTrack_movePanpot(this._cppObjPtr, relPosition.Tick, (IntPtr)panpot);
		}
		
		/// <summary>
		/// バスを取得する
		/// </summary>
		public UInt32 GetBusNo() { return VIS_VSM_WIVSMTrack_getBusNo(this._cppObjPtr, this.Type); }

		/// <summary>
		/// バスを設定する
		/// </summary>
		public bool SetBusNo(UInt32 busNo) { return VIS_VSM_WIVSMTrack_setBusNo(this._cppObjPtr, this.Type, busNo); }

		/// <summary>
		/// パートの種類がトラックの種類と一致するか
		/// </summary>
		/// <param name="type">パートの種類</param>
		/// <returns>一致すればtrue</returns>
		public bool IsEqualType(VMMPartType type)
		{
			// Each call reads Type from native code, and the switch maps a Midi track to
			// VMMPartType.Midi and an Audio track to VMMPartType.Audio. Any other track type
			// matches nothing, and an Audio track given VMMPartType.Midi returns false.
			switch(this.Type)
			{
				case VSMTrackType.Midi:
					return (type == VMMPartType.Midi);
				case VSMTrackType.Audio:
					return (type == VMMPartType.Audio);
				default:
					return false;
			}
		}
		#endregion //メソッド

		#region 派生クラス実装
		/// <summary>
		/// パート集合
		/// </summary>
		public virtual List<WIVSMPart> Parts
		{
            get
            {
                // Every type other than Midi takes the audio path. The part list comes from a
                // newly built derived wrapper on each read, so each access makes a new list.
                if (this.Type == VSMTrackType.Midi) return new WIVSMMidiTrack(this).Parts;
                return new WIVSMAudioTrack(this).Parts;
            }
		}

		/// <summary>
		/// 選択パートが存在するか
		/// </summary>
		public bool HasSelectedPart
		{
			get
			{
				// The whole Parts list is built first, then the loop stops at the first selected
				// part; an empty track gives false.
				foreach(WIVSMPart part in this.Parts)
				{
					if(part.IsSelected) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 選択パート集合を取得する
		/// </summary>
		public List<WIVSMPart> SelectedParts
		{
			get
			{
				// The list is new on every call, so changing it does not change which parts are
				// selected.
				List<WIVSMPart> selectedParts = new List<WIVSMPart>();
				foreach(WIVSMPart part in this.Parts)
				{
					if(part.IsSelected) selectedParts.Add(part);
				}
				return selectedParts;
			}
		}

		/// <summary>
		/// 選択されているMIDIパート
		/// </summary>
		public List<WIVSMMidiPart> SelectedMidiParts
		{
			get
            {
                List<WIVSMMidiPart> ret = new List<WIVSMMidiPart>();
                // Filters the selected parts again by their own part type, so audio parts are
                // dropped even if they are selected.
                foreach (WIVSMPart part in this.SelectedParts)
                {
                    if (part.Type == VSMPartType.Midi) ret.Add(part as WIVSMMidiPart);
                }
                return ret;
			}
		}

		/// <summary>
		/// 音量集合を取得する
		/// </summary>
		public List<WIVSMTrackVolume> Volumes
		{
			get
			{
				List<WIVSMTrackVolume> volumes = new List<WIVSMTrackVolume>();
				// The loop re-reads NumVolumes, a native call, on every test, and GetVolume makes
				// another native call per index.
				for(ulong iVolumes = 0; iVolumes < this.NumVolumes; iVolumes++)
				{
					volumes.Add(this.GetVolume(iVolumes));
				}
				return volumes;
			}
		}

		/// <summary>
		/// 選択音量が存在するか
		/// </summary>
		public bool HasSelectedVolume
		{
			get
			{
				// Builds the full Volumes list before scanning, and returns at the first selected
				// volume.
				foreach(WIVSMTrackVolume trackVolume in this.Volumes)
				{
					if(trackVolume.IsSelected) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 選択音量集合を取得する
		/// </summary>
		public List<WIVSMTrackVolume> SelectedVolumes
		{
			get
			{
				List<WIVSMTrackVolume> selectedVolumes = new List<WIVSMTrackVolume>();
				// A fresh list each call, in index order.
				foreach(WIVSMTrackVolume trackVolume in this.Volumes)
				{
					if(trackVolume.IsSelected) selectedVolumes.Add(trackVolume);
				}
				return selectedVolumes;
			}
		}

		/// <summary>
		/// パンポットの集合を取得する
		/// </summary>
		public List<WIVSMPanpot> Panpots
		{
			get
			{
				List<WIVSMPanpot> panpots = new List<WIVSMPanpot>();
				// Same per-iteration count read and per-index native call as Volumes.
				for(ulong iPanpots = 0; iPanpots < this.NumPanpots; iPanpots++)
				{
					panpots.Add(this.GetPanpot(iPanpots));
				}
				return panpots;
			}
		}

		/// <summary>
		/// 選択パンポットが存在するか
		/// </summary>
		public bool HasSelectedPanpot
		{
			get
			{
				// Builds the full Panpots list before scanning, and returns at the first selected
				// panpot.
				foreach(WIVSMPanpot panpot in this.Panpots)
				{
					if(panpot.IsSelected) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 選択パンポット集合を取得する
		/// </summary>
		public List<WIVSMPanpot> SelectedPanpots
		{
			get
			{
				// A fresh list each call, in index order.
				List<WIVSMPanpot> selectedPanpots = new List<WIVSMPanpot>();
				foreach(WIVSMPanpot panpot in this.Panpots)
				{
					if(panpot.IsSelected) selectedPanpots.Add(panpot);
				}
				return selectedPanpots;
			}
		}

		/// <summary>
		/// パートインデックス番目のパートを取得する
		/// </summary>
		public WIVSMPart GetPart(ulong index)
		{
			//派生クラスへキャストして保持するため、ここで定義する
			if(this.Type == VSMTrackType.Midi) return new WIVSMMidiTrack(this).GetPart(index);
			// Every type other than Midi is handled by the audio wrapper, as in Parts.
			return new WIVSMAudioTrack(this).GetPart(index);
		}

		/// <summary>
		/// すべてのパート選択状態の設定
		/// </summary>
		public void SetSelectedAllParts(bool isSelected, WIVSMPart excludedPart = null)
		{
			// Parts equal to excludedPart keep their current state. For example, passing false
			// with the part to keep deselects every other part.
			foreach(WIVSMPart part in this.Parts)
			{
				if(!part.Equals(excludedPart)) part.IsSelected = isSelected;
			}
		}

		/// <summary>
		/// すべての音量選択状態の設定
		/// </summary>
		public void SetSelectedAllVolumes(bool isSelected, WIVSMTrackVolume excludedVolume = null)
		{
			// Same pattern for volumes: every volume except one equal to excludedVolume gets
			// isSelected.
			foreach(WIVSMTrackVolume volume in this.Volumes)
			{
				if(!volume.Equals(excludedVolume)) volume.IsSelected = isSelected;
			}
		}

		/// <summary>
		/// すべてのパンポット選択状態の設定
		/// </summary>
		public void SetSelectedAllPanpots(bool isSelected, WIVSMPanpot excludedPanpot = null)
		{
			// Same pattern for panpots, with excludedPanpot left unchanged.
			foreach(WIVSMPanpot panpot in this.Panpots)
			{
				if(!panpot.Equals(excludedPanpot)) panpot.IsSelected = isSelected;
			}
		}

		/// <summary>
		/// パートオブジェクトのインデックスを取得する
		/// </summary>
		public ulong IndexOf(WIVSMPart part)
		{
			// A null part throws before any native call, unlike HasVolume and HasPanpot, which
			// return false.
			if(part == null) throw new ArgumentNullException("パートオブジェクト引数がnull");
			// Linear search that re-reads NumParts and calls GetPart each iteration and returns
			// the first match. A part at index 2 of 5 returns 2 after three comparisons, and no
			// match throws ApplicationException.
			for(ulong iPart = 0; iPart < this.NumParts; iPart++)
			{
				if(part.Equals(this.GetPart(iPart))) return iPart;
			}
			throw new System.ApplicationException("トラックに指定パートオブジェクトが存在しない");
		}

		/// <summary>
		/// パートを複製する
		/// </summary>
		public WIVSMPart DuplicatePart(VSMAbsTick absPosition, WIVSMPart part)
		{
            // Both the track and the part are wrapped according to this track's type, not the
            // part's own type, before the derived wrapper performs the copy.
            if (this.Type == VSMTrackType.Midi) return new WIVSMMidiTrack(this).DuplicatePart(absPosition, new WIVSMMidiPart(part));
            return new WIVSMAudioTrack(this).DuplicatePart(absPosition, new WIVSMAudioPart(part));
		}

		/// <summary>
		/// パートを削除する
		/// </summary>
		public bool RemovePart(WIVSMPart part)
		{
            // Removal follows the same type dispatch as DuplicatePart.
            if (this.Type == VSMTrackType.Midi) return new WIVSMMidiTrack(this).RemovePart(new WIVSMMidiPart(part));
            return new WIVSMAudioTrack(this).RemovePart(new WIVSMAudioPart(part));
		}

		/// <summary>
		/// パートを移動する
		/// </summary>
		public bool MovePart(VSMAbsTick absPosition, WIVSMTrack toTrack, WIVSMPart part)
		{
            // The destination track is wrapped using the source track's type, so the move is
            // carried out as if both tracks were of the same kind.
            if (this.Type == VSMTrackType.Midi) return new WIVSMMidiTrack(this).MovePart(absPosition, new WIVSMMidiTrack(toTrack), new WIVSMMidiPart(part));
            return new WIVSMAudioTrack(this).MovePart(absPosition, new WIVSMAudioTrack(toTrack), new WIVSMAudioPart(part));
		}

		#endregion //派生クラス実装
    }
}
