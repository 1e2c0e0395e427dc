/*
 * Defines the value types passed between the managed wrappers and the native sequencer: sequence
 * settings, note and expression data, time and loop ranges, phoneme and language records, and two
 * tick types. VSMAbsTick marks a position and VSMRelTick a length, and their operators keep that
 * split: subtracting two positions yields a length, and adding a length to a position yields a
 * position. All of these are plain structs with public fields, so copies are independent, and
 * default instances hold zero ticks, zero numbers and null strings.
 */
using System;

namespace Ralleria.VOCALOID.VSM
{
	/// <summary>シーケンスの各種設定</summary>
	public struct VSMSequenceData
	{
		/// <summary>
		/// <para xml:lang="ja">サンプリングレート</para>
		/// </summary>
		public VSMSamplingRate SamplingRate;
		/// <summary>
		/// <para xml:lang="ja">トラックの最大数</para>
		/// </summary>
		public System.UInt64 MaxNumTracks;
		/// <summary>
		/// <para xml:lang="ja">アンドゥ時のシーケンスの最大保持数</para>
		/// </summary>
		public System.UInt64 MaxUndoCount;

		/// <summary>コンストラクタ</summary>
		/// <param name="samplingrate">サンプリングレート</param>
		/// <param name="maxnumtracks">トラックの最大数</param>
		/// <param name="maxundocount">アンドゥ時のシーケンスの最大保持数</param>
		public VSMSequenceData(VSMSamplingRate samplingrate, System.UInt64 maxnumtracks, System.UInt64 maxundocount)
		{
			this.SamplingRate = samplingrate;
			this.MaxNumTracks = maxnumtracks;
			this.MaxUndoCount = maxundocount;
		}
	} // struct VSMSequenceData

	/// <summary>
	/// <para xml:lang="ja">絶対(With respect to the sequence start time)大小比較付きのユーザー定義型(UDT)座標ティック構造体</para>
	/// </summary>
	/// <remarks>
	/// <para xml:lang="ja">VSM/VSMStruct.hで宣言されたC++構造体リテラルはC#構造体として再定義</para>
	/// <para xml:lang="ja">WIVSMPlayer.h内にてVSMAbsTick型としてC++構造体へのアクセスを許可</para>
	/// </remarks>
	public struct VSMAbsTick
	{
		/// <summary>
		/// This count is the whole state of a position; every comparison, hash and operator below
		/// reads only this value, and arithmetic on it is plain int arithmetic, so in an unchecked
		/// context int.MaxValue + 1 wraps to int.MinValue.
		/// </summary>
		public int Tick;

		/// <summary>
		/// Wraps the count as is; the explicit conversion from int below does the same, so
		/// (VSMAbsTick)960 and new VSMAbsTick(960) are equal.
		/// </summary>
		public VSMAbsTick(int tick) { this.Tick = tick; }

		//////////////////////////////////////////////////////////////////////////
		// 深い比較を定義する
		public override bool Equals(object obj)
		{
			// GetType is compared exactly, so a boxed int or a boxed VSMRelTick with the same
			// count is not equal: new VSMAbsTick(5).Equals(5) is false even though the == overload
			// taking an int gives true.
			if (obj == null || GetType() != obj.GetType())
				return false;
			VSMAbsTick d = (VSMAbsTick)obj;
			return (Tick == d.Tick);
		}


		/// <summary>
		/// Hashes the same int that Equals compares, so equal ticks always share a hash code and
		/// the struct can serve as a dictionary key.
		/// </summary>
		public override int GetHashCode() { return Tick.GetHashCode(); }
		//////////////////////////////////////////////////////////////////////////


		public static explicit operator VSMAbsTick(int value) { return new VSMAbsTick(value); }
		// ユーザー定義型(UDT)変数からint値をoutする型変換
		public static explicit operator int(VSMAbsTick obj) { return (obj.Tick); }


		/// <summary>
		/// Shared start position; new VSMAbsTick() and default(VSMAbsTick) hold the same zero
		/// count.
		/// </summary>
		public static VSMAbsTick Zero = new VSMAbsTick(0);

		/// <summary>
		/// Position plus length gives a position, e.g. tick 1920 plus a length of 480 is tick 2400.
		/// </summary>
		public static VSMAbsTick operator +(VSMAbsTick left, VSMRelTick right) { return new VSMAbsTick(left.Tick + right.Tick); }
		public static VSMAbsTick operator +(VSMAbsTick left, int right) { return new VSMAbsTick(left.Tick + right); }
		/// <summary>
		/// Adding two positions also yields a position, with the counts simply summed.
		/// </summary>
		public static VSMAbsTick operator +(VSMAbsTick left, VSMAbsTick right) { return new VSMAbsTick(left.Tick + right.Tick); }

		public static VSMAbsTick operator -(VSMAbsTick left, VSMRelTick right) { return new VSMAbsTick(left.Tick - right.Tick); }
		public static VSMAbsTick operator -(VSMAbsTick left, int right) { return new VSMAbsTick(left.Tick - right); }
		/// <summary>
		/// Subtracting a position from an int gives a position: 1920 - tick 480 is tick 1440.
		/// </summary>
		public static VSMAbsTick operator -(int left, VSMAbsTick right) { return new VSMAbsTick(left - right.Tick); }
		/// <summary>
		/// The only subtraction that returns a length: tick 1920 minus tick 480 is a VSMRelTick of
		/// 1440, and the result is negative when the right operand is later.
		/// </summary>
		public static VSMRelTick operator -(VSMAbsTick left, VSMAbsTick right) { return new VSMRelTick(left.Tick - right.Tick); }

		public static VSMAbsTick operator *(VSMAbsTick left, int right) { return new VSMAbsTick(left.Tick * right); }
		/// <summary>
		/// Integer division truncates toward zero, so tick 7 / 2 is tick 3 and tick -7 / 2 is tick
		/// -3; a zero divisor throws DivideByZeroException, as it does for % below.
		/// </summary>
		public static VSMAbsTick operator /(VSMAbsTick left, int right) { return new VSMAbsTick(left.Tick / right); }
		/// <summary>
		/// The remainder keeps the sign of the left count: tick -7 % 480 is tick -7.
		/// </summary>
		public static VSMAbsTick operator %(VSMAbsTick left, int right) { return new VSMAbsTick(left.Tick % right); }

		public static bool operator ==(VSMAbsTick left, VSMAbsTick right) { return left.Tick == right.Tick; }
		public static bool operator !=(VSMAbsTick left, VSMAbsTick right) { return !(left == right); }
		/// <summary>
		/// The int overloads compare against the raw count, so tick == 0 works without a cast; this
		/// type has no comparison forms with the int on the left.
		/// </summary>
		public static bool operator ==(VSMAbsTick left, int right) { return left.Tick == right; }
		public static bool operator !=(VSMAbsTick left, int right) { return !(left == right); }

		public static bool operator <(VSMAbsTick left, VSMAbsTick right) { return left.Tick < right.Tick; }
		public static bool operator >(VSMAbsTick left, VSMAbsTick right) { return left.Tick > right.Tick; }
		public static bool operator <(VSMAbsTick left, int right) { return left.Tick < right; }
		public static bool operator >(VSMAbsTick left, int right) { return left.Tick > right; }

		public static bool operator <=(VSMAbsTick left, VSMAbsTick right) { return left.Tick <= right.Tick; }
		public static bool operator >=(VSMAbsTick left, VSMAbsTick right) { return left.Tick >= right.Tick; }
		public static bool operator <=(VSMAbsTick left, int right) { return left.Tick <= right; }
		public static bool operator >=(VSMAbsTick left, int right) { return left.Tick >= right; }

	} // struct VSMAbsTick

	/// <summary>編集する際に便利な、相対比較の出来る構造体のユーザー定義型(UDT)・指定座標まで時間長ティック</summary>
	/// <remarks>
	/// <para xml:lang="ja">VSM/VSMStruct.hで宣言されたC++構造体リテラルはC#構造体として再定義</para>
	/// <para xml:lang="ja">WIVSMSinger.h内にてVSMRelTick型としてC++構造体へのアクセスを許可</para>
	/// </remarks>
	public struct VSMRelTick
	{
		/// <summary>
		/// Holds a length in ticks, which may be negative, as produced by subtracting a later
		/// VSMAbsTick from an earlier one.
		/// </summary>
		public int Tick;

		public VSMRelTick(int tick) { this.Tick = tick; }

		//////////////////////////////////////////////////////////////////////////
		// 深い比較を定義する
		public override bool Equals(object obj)
		{
			// Same exact-type check as in VSMAbsTick, so a VSMRelTick never equals a VSMAbsTick or
			// a boxed int with the same count.
			if (obj == null || GetType() != obj.GetType())
				return false;
			VSMRelTick d = (VSMRelTick)obj;
			return (Tick == d.Tick);
		}

		// https://www.atmarkit.co.jp/ait/articles/0202/17/news002.html
		public override int GetHashCode() { return Tick.GetHashCode(); }
		//////////////////////////////////////////////////////////////////////////


		public static explicit operator VSMRelTick(int value) { return new VSMRelTick(value); }
		// ユーザー定義型(UDT)変数からint値をoutする型変換
		public static explicit operator int(VSMRelTick obj) { return (obj.Tick); }


		/// <summary>
		/// Zero length, the same value that default(VSMRelTick) holds.
		/// </summary>
		public static VSMRelTick Zero = new VSMRelTick(0);

		/// <summary>
		/// Length plus position gives a position, mirroring VSMAbsTick's position plus length.
		/// </summary>
		public static VSMAbsTick operator +(VSMRelTick left, VSMAbsTick right) { return new VSMAbsTick(left.Tick + right.Tick); }
		public static VSMRelTick operator +(VSMRelTick left, VSMRelTick right) { return new VSMRelTick(left.Tick + right.Tick); }
		/// <summary>
		/// A bare int is treated as a tick count, so length 480 + 240 is length 720.
		/// </summary>
		public static VSMRelTick operator +(VSMRelTick left, int right) { return new VSMRelTick(left.Tick + right); }

		public static VSMRelTick operator -(VSMRelTick left, VSMRelTick right) { return new VSMRelTick(left.Tick - right.Tick); }
		public static VSMRelTick operator -(VSMRelTick left, int right) { return new VSMRelTick(left.Tick - right); }

		public static VSMRelTick operator *(VSMRelTick left, int right) { return new VSMRelTick(left.Tick * right); }
		/// <summary>
		/// Scales by a double and casts back with (int), which truncates toward zero: length 100 *
		/// 0.255 is 25.5, stored as 25, and -25.5 becomes -25; a product outside the int range has
		/// no defined int result in an unchecked cast.
		/// </summary>
		public static VSMRelTick operator *(VSMRelTick left, double right) { return new VSMRelTick((int)(left.Tick * right)); }
		public static VSMRelTick operator /(VSMRelTick left, int right) { return new VSMRelTick(left.Tick / right); }

		public static bool operator ==(VSMRelTick left, VSMRelTick right) { return left.Tick == right.Tick; }
		public static bool operator !=(VSMRelTick left, VSMRelTick right) { return !(left == right); }
		public static bool operator ==(VSMRelTick left, int right) { return left.Tick == right; }
		public static bool operator !=(VSMRelTick left, int right) { return !(left == right); }

		public static bool operator <(VSMRelTick left, VSMRelTick right) { return left.Tick < right.Tick; }
		public static bool operator >(VSMRelTick left, VSMRelTick right) { return left.Tick > right.Tick; }
		public static bool operator <(VSMRelTick left, int right) { return left.Tick < right; }
		public static bool operator >(VSMRelTick left, int right) { return left.Tick > right; }
		/// <summary>
		/// Unlike VSMAbsTick, lengths also compare with an int on the left, so 0 &lt; length
		/// compiles.
		/// </summary>
		public static bool operator <(int left, VSMRelTick right) { return left < right.Tick; }
		public static bool operator >(int left, VSMRelTick right) { return left > right.Tick; }

		public static bool operator <=(VSMRelTick left, VSMRelTick right) { return left.Tick <= right.Tick; }
		public static bool operator >=(VSMRelTick left, VSMRelTick right) { return left.Tick >= right.Tick; }
		public static bool operator <=(VSMRelTick left, int right) { return left.Tick <= right; }
		public static bool operator >=(VSMRelTick left, int right) { return left.Tick >= right; }
		public static bool operator <=(int left, VSMRelTick right) { return left <= right.Tick; }
		public static bool operator >=(int left, VSMRelTick right) { return left >= right.Tick; }

	}  // struct VSMRelTick

	/// <summary>ノートイベント</summary>
	public struct VSMNoteEvent
	{
	  /// <summary>デュレーション</summary>
	  public int Duration;
	  /// <summary>ノート番号</summary>
	  public int Number;
	  /// <summary>ベロシティ</summary>
	  public int Velocity;

	  /// <summary>コンストラクタ</summary>
	  /// <param name="duration">デュレーション</param>
	  /// <param name="number">ノート番号</param>
	  /// <param name="velocity">ベロシティ</param>
	  public VSMNoteEvent(int duration, int number, int velocity)
	  {
		Duration = duration;
		Number = number;
		Velocity = velocity;
	  }
	}

	/// <summary>ノート表情</summary>
	public struct VSMNoteExpression
	{
	  /// <summary>アクセント</summary>
	  public int Accent;
	  /// <summary>ディケイ</summary>
	  public int Decay;
	  /// <summary>ベンドデプス</summary>
	  public int BendDepth;
	  /// <summary>ベンドレングス</summary>
	  public int BendLength;
	  /// <summary>オープニング</summary>
	  public int Opening;

	  /// <summary>ライズポート（ポルタメント）</summary>
	  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	  public bool RisePort;
	  /// <summary>フォールポート（ポルタメント）</summary>
	  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	  public bool FallPort;

	  /// <summary>コンストラクタ</summary>
	  /// <param name="accent">アクセント</param>
	  /// <param name="decay">ディケイ</param>
	  /// <param name="bendDepth">ベンドデプス</param>
	  /// <param name="bendLength">ベンドレングス</param>
	  /// <param name="opening">オープニング</param>
	  /// <param name="risePort">ライズポート（ポルタメント）</param>
	  /// <param name="fallPort">フォールポート（ポルタメント）</param>
	  public VSMNoteExpression(int accent, int decay, int bendDepth, int bendLength, int opening, bool risePort, bool fallPort)
	  {
		Accent = accent;
		Decay = decay;
		BendDepth = bendDepth;
		BendLength = bendLength;
		Opening = opening;
		// Both port flags carry MarshalAs U1, so when this struct is marshalled each flag takes
		// one byte instead of the four-byte default for bool.
		RisePort = risePort;
		FallPort = fallPort;
	  }
	}

	/// <summary>シーケンス時間ステイタス構造体</summary>
	public struct VSMSequenceTime
	{
		/// <summary>小節</summary>
		public int Bar;
		/// <summary>拍</summary>
		public int Beat;
		/// <summary>クロック</summary>
		public int Clock;

		/// <summary>コンストラクタ</summary>
		/// <param name="bar">小節</param>
		/// <param name="beat">拍</param>
		/// <param name="clock">クロック</param>
		public VSMSequenceTime(int bar, int beat, int clock)
		{
		  Bar = bar;
		  Beat = beat;
		  Clock = clock;
		}
	}

	/// <summary>拍子イベント</summary>
	public struct VSMTimeSigEvent
	{
	  /// <summary>拍子分子</summary>
	  public int Numer;
	  /// <summary>拍子分母</summary>
	  public int Denom;

	  /// <summary>コンストラクタ</summary>
	  /// <param name="numer">拍子分子</param>
	  /// <param name="denom">拍子分母</param>
	  public VSMTimeSigEvent(int numer, int denom)
	  {
		Numer = numer;
		Denom = denom;
	  }
	}

	/// <summary>オーディオパートの再生区間</summary>
	public struct VSMAudioPartRegion
	{
	  /// <summary>再生開始</summary>
	  public int TickBegin;
	  /// <summary>再生終了</summary>
	  public int TickEnd;

	  /// <summary>コンストラクタ</summary>
	  /// <param name="begin">再生開始</param>
	  /// <param name="end">再生終了</param>
	  public VSMAudioPartRegion(int begin, int end)
	  {
		// No order between begin and end is enforced here, whereas VSMLoopRange offers Normalize
		// for that.
		TickBegin = begin;
		TickEnd = end;
	  }
	}

	/// <summary>ループレンジ</summary>
	public struct VSMLoopRange
	{
	  /// <summary>ループ範囲の開始位置</summary>
	  public int TickBegin;
	  /// <summary>ループ範囲の終了位置</summary>
	  public int TickEnd;

	  /// <summary>コンストラクタ</summary>
	  public VSMLoopRange(int begin, int end)
	  {
		TickBegin = begin;
		TickEnd = end;
	  }

	  /// <summary>Normalize関数で開始位置と終了位置を正規化する</summary>
	  public void Normalize()
	  {
		// Swaps only when begin lies after end, so (1920, 480) becomes (480, 1920); equal ends or
		// an already ordered range are left unchanged, and the struct is changed in place, so
		// calling this on a copy leaves the original as it was.
		if (TickBegin > TickEnd)
		{
		  int swap = TickBegin;
		  TickBegin = TickEnd;
		  TickEnd = swap;
		}
	  }
	}

	/// <summary>レンダリングフォネーム</summary>
	public struct VSMRenderedPhonemeData
	{
	  /// <summary>解析済みのフォネームデータ配列の先頭から数えたインデックス</summary>
	  public int FwIndex;
	  /// <summary>解析済みのフォネームデータ配列の末尾から数えたインデックス</summary>
	  public int BwIndex;
	  /// <summary>左隣のフォネームの持続時間</summary>
	  public int LeftDur;
	  /// <summary>右隣のフォネームの持続時間</summary>
	  public int RightDur;
	  /// <summary>フォネームの終り</summary>
	  /// <remarks> type -> System.String </remarks>
	  public string ToPhU;
	  /// <summary>フォネームの始り</summary>
	  /// <remarks> type -> System.String </remarks>
	  public string FromPhU;

	  /// <summary>コンストラクタ</summary>
	  public VSMRenderedPhonemeData(int fwIndex, int bwIndex, int leftDur, int rightDur, string toPhU, string fromPhU)
	  {
		FwIndex = fwIndex;
		BwIndex = bwIndex;
		LeftDur = leftDur;
		RightDur = rightDur;
		ToPhU = toPhU;
		FromPhU = fromPhU;
	  }
	}

	/// <summary>言語情報</summary>
	public struct LanguageInfo
	{
	  /// <summary>言語ID</summary>
	  public VSMLanguageID ID;
	  /// <summary>言語の省略形</summary>
	  public string Abbreviation;
	  /// <summary>言語の表示文字列</summary>
	  public string String;

	  /// <summary>コンストラクタ</summary>
	  public LanguageInfo(VSMLanguageID id, string abb, string str)
	  {
		ID = id;
		Abbreviation = abb;
		String = str;
	  }
	}

	/// <summary>デフォルトの歌詞</summary>
	public struct DefaultLyrics
	{
	  /// <summary>歌詞</summary>
	  public string Lyric;
	  /// <summary>歌詞に対応するフォネーム</summary>
	  public string Phoneme;

	  /// <summary>コンストラクタ</summary>
	  public DefaultLyrics(string lyric, string phoneme)
	  {
		Lyric = lyric;
		Phoneme = phoneme;
	  }
	}

}// namespace Ralleria.VOCALOID.VSM
