/*
 * Wraps a native audio engine, reached through the static VEC functions, and links it to the
 * application's current sequence. The constructor builds the audio placement and device managers
 * and then starts the engine. During startup it hands the engine a set of managed callbacks, which
 * the engine thread calls back into: PrepareAudio for automation and level meters, GuideAudio for
 * guide sounds, tick and time conversion, and ReWire and device notifications. A lock-guarded
 * observing flag controls whether those callbacks touch mixer state, and meter and position
 * results are posted to the WPF dispatcher at most about every 33 ms. Mixdowns switch a mode that
 * reroutes external buses and bypasses effects. Completion callbacks then chain follow-up renders
 * and restore mixer and effect state, and Dispose or the finalizer shuts the engine down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.AudioEngine;
using static Ralleria.VOCALOID.AudioEngine.VEC;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
	/// <summary>
	/// オーディオエンジンのインスタンスを生成するクラス
	/// </summary>
	public sealed class AudioEngine : IDisposable
	{
		/// <summary>
		/// Bus layout read from the engine at startup. SetupAudioBus, UpdateAudioBus,
		/// SettingExternalBus and GuideAudio change it in place and push it back with
		/// VECSetBusInfo. busbits holds four 32-bit words, one bit per bus.
		/// </summary>
		VEBusInfo _veBusInfo;
		/// <summary>
		/// Filled only when the engine reports a connect mode other than StandAlone; in StandAlone
		/// it stays null.
		/// </summary>
		string[] _externalBusNames;
		/// <summary> マスターのExternalBus番号 </summary>
		public uint MasterExternalBusNo { get { return _masterExternalBusNo; } }
		/// <summary>
		/// During any mixdown, SettingExternalBus routes every track to this bus.
		/// </summary>
		const uint _masterExternalBusNo = 0;
		/// <summary>
		/// 現在の状況がMixdownモードかどうか
		/// </summary>
		public bool IsMixdownMode
		{
			// True for Master, MultiTrack and Part mixdowns, which are set through
			// SetMixdownModeKind.
			get { return _mixdownModeKind != MixdownModeKind.NotMixdownMode; }
		}
		/// <summary>
		/// ミックスダウンの出力進行状況
		/// 0～1
		/// </summary>
		public double MixdownProgress { get; private set; }
		/// <summary> オートメーション演算器 </summary>
		public AutomationCalculator Automation { get; } = new AutomationCalculator();

		/// <summary> Guide再生同期オブジェクト </summary>
		public object GuideSync { get; private set; } = new object();

		/// <summary> エンジンの接続モード </summary>
		public eVEAudioEngineConnectMode ConnectMode;

		internal VST.FuncReceiveEventInfo ReceiveEventInfo;

		/// <summary>
		/// Written by Begin/EndAudioPlayObserving on the caller's thread and read by engine-thread
		/// callbacks, so every access goes through _isAudioPlayObservingLock.
		/// </summary>
		bool _isAudioPlayObserving = false;
		object _isAudioPlayObservingLock = new object();
		/// <summary>
		/// Scratch values refilled by LevelMeterObservingIdle on each engine block and published by
		/// PostLevelMeter.
		/// </summary>
		MixerLevelMeterInfo _meterInfo;
		MixerLevelMeterInfo _masterMeterInfo;

		bool _IsPlaying;
		public bool IsPlaying
		{
			get
			{
				// Outside VST mode the engine is asked directly; a missing native library is
				// reported as not playing instead of throwing.
				if (ConnectMode != eVEAudioEngineConnectMode.VST)
				{
					int playing = 0;
					try
					{
						playing = VECIsPlaying();
					}
					catch (DllNotFoundException)
					{
						return false;
					}
					return playing != 0;
				}
				// In VST mode the state is only the cached flag, which the VST side sets through
				// the setter below.
				return _IsPlaying;
			}
			// Writes are ignored outside VST mode, because there the getter always asks the
			// engine.
			set { if (ConnectMode == eVEAudioEngineConnectMode.VST) { _IsPlaying = value; } }
		}

		/// <summary>シーケンスサンプル時間の取得・設定</summary>
		public double CurrentTime
		{
			get { return VECGetCurrentTime(); }
			set
			{
				// Setting the current position again is a no-op, so the automation cache survives
				// redundant seeks.
				if (CurrentTime == value) return;
				// Automation state is cleared before the engine jumps, so values computed for the
				// old position are not reused.
				Automation.Clear();
				VECSetCurrentTime(value);
			}
		}
		/// <summary>
		/// Rebuilt from scratch on every meter poll, keyed by track, and handed as-is to
		/// TrackStereoLevelChanged.
		/// </summary>
		Dictionary<WIVSMTrack, MixerLevelMeterInfo> _trackMeterInfos = new Dictionary<WIVSMTrack, MixerLevelMeterInfo>();
		/// <summary>
		/// Both stopwatches throttle dispatcher posts: PostLevelMeter and PostSongPosition post
		/// only after 33 ms or more have passed, which is roughly 30 updates per second.
		/// </summary>
		Stopwatch _postTimeLevelMeter = new Stopwatch();
		Stopwatch _postTimeSongPositon = new Stopwatch();

		/// <summary>
		/// Created only for ReWire-related connect modes so that VECInitialize gets a real window
		/// handle; closed in TerminateAudioEngine.
		/// </summary>
		HiddenWindow _hiddenWindow;

		VSMLoopRange? LoopRangeFromTimeRange(VETimeRange timeRange, WIVSMSequence sequence)
		{
			// With no sequence there is no tempo map to convert with, so the result is null
			// instead of a range.
			if (sequence == null) return null;
			// Engine ranges are a start and a length in seconds. Both ends are converted to
			// milliseconds and then to ticks from zero; for example, pos 2.0 and len 1.5 give 2000
			// ms and 3500 ms before the tick lookup.
			int b = sequence.GetTickFromMillisec(VSMAbsTick.Zero, MsecFromSec(timeRange.pos));
			int g = sequence.GetTickFromMillisec(VSMAbsTick.Zero, MsecFromSec(timeRange.pos + timeRange.len));
			return new VSMLoopRange(b, g);
		}

		/// <summary>ループ区間を取得・設定（テンポトラック時間としてtick単位）</summary>
		public VSMLoopRange? LoopRange(WIVSMSequence sequence)
		{
			// The engine stores the loop in seconds; conversion to ticks depends on the sequence's
			// current tempo map.
			VETimeRange timeRange = VECGetLoopRange();
			return LoopRangeFromTimeRange(timeRange, sequence);
		}

		/// <summary>ミリ秒を秒に変換</summary>
		public static double SecFromMsec(double msec)
		{
			return msec / 1000.0;
		}

		/// <summary>秒をミリ秒に変換</summary>
		public static double MsecFromSec(double time)
		{
			return time * 1000.0;
		}

		/// <summary>ループ再生フラグを取得・設定</summary>
		public bool LoopEnabled
		{
			// The engine uses an int flag, nonzero for enabled; the setter writes 1 or 0.
			get { return VECGetLoopEnabled() != 0; }
			set { VECSetLoopEnabled(value ? 1 : 0); }
		}

		/// <summary>パフォーマンスレベルを取得</summary>
		public int PerformanceLevel
		{
			// Only the realtime peak-hold value of the engine's performance report is exposed.
			get { return VECGetPerformanceLevel().realtimePeakHold; }
		}

		//------------------------------------------------------------
		// WIVSMSequenceの取得
		//------------------------------------------------------------

		WIVSMSequence GetSequence()
		{
			// May be null when no sequence is open, so every caller in this class checks the
			// result.
			return App.Shared().Sequence;
		}

		//------------------------------------------------------------
		// Audio Bus 情報取得
		//------------------------------------------------------------

		/// <summary>
		/// 自分自身のオーディオバス情報を取得
		/// </summary>
		public string[] GetExternalBusNames
		{
			// Null in StandAlone mode, because InitializeAudioEngine only reads names for other
			// modes.
			get { return _externalBusNames; }
		}

		/// <summary>
		/// オーディオ配置管理オブジェクトを取得
		/// </summary>
		public AudioPlacementManager GetAudioPlacementManager()
		{
			return _apm;
		}

		public event SongPositionProceedEventHandler SongPositionProceeded;
		public event MasterStereoLevelChangedEventHandler MasterStereoLevelChanged;
		public event TrackStereoLevelChangedEventHandler TrackStereoLevelChanged;

		/// <summary>
		/// Asioオーディオデバイスが変更したときのイベント
		/// サンプリングレートの変化
		/// </summary>
		public event AsioAudioDeviceUpdatedEventHandler AsioAudioDeviceUpdated;

		/// <summary>オーディオ音声再生観測開始</summary>
		public void BeginAudioPlayObserving()
		{
			// Restarting both stopwatches here makes the first meter and position posts wait a
			// full 33 ms after observing begins.
			lock (_isAudioPlayObservingLock)
			{
				_isAudioPlayObserving = true;
				_postTimeLevelMeter.Restart();
				_postTimeSongPositon.Restart();
			}
		}

		/// <summary>オーディオ音声再生観測終了</summary>
		public void EndAudioPlayObserving()
		{
			// Once the flag is cleared, PrepareAudio stops updating meters and automation at the
			// next engine block.
			lock (_isAudioPlayObservingLock)
			{
				_isAudioPlayObserving = false;
				_postTimeLevelMeter.Stop();
				_postTimeSongPositon.Stop();
			}
		}
		#region Control paly
		/// <summary>
		/// 演奏開始
		/// </summary>
		public void StartPlay()
		{
			if (!IsPlaying)
			{
				// Level-over indicators for the master and every track are cleared before
				// playback, so stale clip marks from the last run do not carry over.
				ResetMixerOutputLevelOver();
				var sequence = GetSequence();
				if(sequence != null)
				{
					for (var i = 0uL; i < sequence.NumTrack; ++i)
						ResetMixerInputLevelOver(i);
				}
				// In VST mode playback is started by the host. StopPlay sends the same key, and
				// IsPlaying changes only when the VST side sets it.
				if (ConnectMode == eVEAudioEngineConnectMode.VST)
				{
					App.AudioPlayer?.SendKeyDownToHost();
					// 再生状態は、VstThreadで、VSTホストからData受信したら真偽が変わるイベント呼ぶ
				}
				else
				{
					VECPlayStart();
				}
			}
		}

		/// <summary>
		/// 演奏終了
		/// </summary>
		public void StopPlay()
		{
			// Does nothing unless IsPlaying reports true, so a stop in VST mode is sent only while
			// the cached flag says playing.
			if (IsPlaying)
			{
				if (ConnectMode == eVEAudioEngineConnectMode.VST)
				{
					App.AudioPlayer?.SendKeyDownToHost();
					// 再生状態は、VstThreadで、VSTホストからData受信したら真偽が変わるイベント呼ぶ
				}
				else
				{
					VECPlayStop();
				}
			}
		}
		#endregion

		#region Audio Device
		/// <summary>
		/// Public and replaced with null in Dispose, so it must not be used after disposal.
		/// </summary>
		public AudioDeviceManager adm;
		#endregion
		#region Audio Placement

		//------------------------------------------------------------
		// オーディオプロジェクト全体の配置を管理するオブジェクト
		//------------------------------------------------------------

		AudioPlacementManager _apm;

		//------------------------------------------------------------
		// オーディオ全体の構成を登録する
		//------------------------------------------------------------
		public bool SetupAudioBus(WIVSMSequence sequence)
		{
			// Every placement is dropped first and rebuilt by SetupAllAudioPlacement at the end.
			// An early false return therefore leaves no placements and does not update the
			// engine's bus info.
			_apm.RemoveAllAudioPlacement();

			// A fresh mask clears all previously set bus bits, including any bit GuideAudio set
			// for a guide bus.
			_veBusInfo.busbits = new uint[4];

			_veBusInfo.extbuscount = 0;

			if (sequence != null)
			{
				int n_tracks = (int)sequence.NumTrack;
				for (int busno = 0; busno < n_tracks; ++busno)
				{
					// Track buses are capped below 127: a sequence with 127 or more tracks makes
					// the method fail at the 128th track.
					if (busno >= 127) return false;
					WIVSMTrack track = sequence.GetTrack((ulong)busno);
					if(track == null) return false;

					//bitマスク
					const int mask_addr = 0xE0; // 11100000
					const int mask_bit = 0x1F; // 00011111
					// The bus number is split into a word index from bits 5 to 7 and a bit from
					// bits 0 to 4; for example, busno 37 gives addr 1 and bit 5, so busbits[1]
					// gets bit 5 set.
					int addr = (busno & mask_addr) >> 5;
					int bit = (busno & mask_bit);
					_veBusInfo.busbits[addr] |= (((uint)0x1) << bit);

					// External routing is recorded only when the engine runs as a slave or
					// plug-in; StandAlone keeps extbuscount at 0.
					if (ConnectMode != eVEAudioEngineConnectMode.StandAlone)
					{
						_veBusInfo.extbus[busno].busno = (uint)busno;
						_veBusInfo.extbus[busno].extbusno = track.GetBusNo();
					}
				}
				_veBusInfo.extbuscount = (uint)(ConnectMode != eVEAudioEngineConnectMode.StandAlone ? n_tracks : 0);
			}
			VECSetBusInfo(_veBusInfo);

			_apm.SetupAllAudioPlacement(sequence);
			return true;
		}

		/// <summary>
		/// オーディオ全体の構成を更新する
		/// </summary>
		public bool UpdateAudioBus(WIVSMSequence sequence)
		{
			// Unlike SetupAudioBus, the busbits mask is left untouched; only the
			// track-to-external-bus mapping is refreshed.
			if (sequence == null) return false;

			// In StandAlone mode nothing is sent to the engine, but placements are still rebuilt
			// below.
			if (ConnectMode != eVEAudioEngineConnectMode.StandAlone)
			{
				ulong n_tracks = sequence.NumTrack;
				for (ulong busno = 0; busno < n_tracks; ++busno)
				{
					// Same 127-track cap as SetupAudioBus; on failure the engine keeps its
					// previous bus info.
					if (busno >= 127) return false;
					WIVSMTrack track = sequence.GetTrack(busno);
					if(track == null) return false;

					_veBusInfo.extbus[busno].busno = (uint)busno;
					_veBusInfo.extbus[busno].extbusno = track.GetBusNo();
				}
				_veBusInfo.extbuscount = (uint)n_tracks;
				VECSetBusInfo(_veBusInfo);
			}

			_apm.SetupAllAudioPlacement(sequence);
			return true;
		}

		public void RemoveAllAudioPlacement()
		{
			_apm.RemoveAllAudioPlacement();
		}

		public void RendererDidCompleteBlock(WIVSMSequence sequence, WIVSMMidiPart midiPart)
		{
			// A null sequence is silently ignored, but a null part is treated as an error and
			// throws.
			if (sequence == null) return;
			if(midiPart == null) throw new ApplicationException("midiPart is null");
			// Parts whose track is not in this sequence are ignored, so stale render notifications
			// cannot add placements.
			if (!sequence.Contains(midiPart.Parent))
				return; // sequence に midiPart が含まれてない場合は何もしない
			// A non-empty rendered file path means audio exists. An empty one means any existing
			// placement is removed in the else branch.
			if (!string.IsNullOrEmpty(midiPart.GetRenderedFilePath()))
			{
				// int.MinValue is the placement manager's marker for a part that has no placement
				// yet.
				var key = _apm.UserKeyFrom(midiPart);
				if (key == int.MinValue)
				{
					if (!_apm.AddAudioPlacement(sequence, midiPart))
						throw new ApplicationException("AddAudioPlacementに失敗");
				}
				else
				{
					var info = _apm.AudioPlacementPartInfoFrom(key);
					if(info == null)
						throw new ApplicationException("パート情報の取得に失敗");
					// A moved or resized part needs a full remove-and-add, while an unchanged span
					// only swaps the audio in place. Any failing manager call throws.
					if (!info.PartPosEquals(midiPart))
					{
						// パートの位置か長さが違う場合はオーディオ配置再構成
						if (!_apm.RemoveAudioPlacement(key))
							throw new ApplicationException("RemoveAudioPlacementに失敗");
						if (!_apm.AddAudioPlacement(sequence, midiPart))
							throw new ApplicationException("AddAudioPlacementに失敗");
					}
					else
					{
						// パートの位置か長さが同一の場合は配置を置き換える
						if (!_apm.ReplaceAudioPlacement(sequence, midiPart))
							throw new ApplicationException("ReplaceAudioPlacementに失敗");
					}
				}
			}
			else
			{
				var key = _apm.UserKeyFrom(midiPart);
				if(key != int.MinValue)
				{
					if (!_apm.RemoveAudioPlacement(key))
						throw new ApplicationException("RemoveAudioPlacementに失敗");
				}
			}
		}

		/// <summary>
		/// Only parts with a part file get a placement, and a part that already has one is left
		/// alone, so repeated insert notifications do not duplicate it.
		/// </summary>
		public void PartDidInsertBlock(WIVSMSequence sequence, WIVSMPart part)
		{
			if (sequence == null) return;
			if (part == null) return;
			if (!string.IsNullOrEmpty(part.PartFilePath))
			{
				if (!_apm.HasUserKey(part) && !_apm.AddAudioPlacement(sequence, part))
					throw new ApplicationException("AddAudioPlacementに失敗");
			}
		}

		/// <summary>
		/// Parts without a placement are ignored, and a failed removal throws.
		/// </summary>
		public void PartDidRemoveBlock(WIVSMPart part)
		{
			if (part == null) return;
			var key = _apm.UserKeyFrom(part);
			if (key != int.MinValue)
			{
				if (!_apm.RemoveAudioPlacement(key))
					throw new ApplicationException("RemoveAudioPlacementに失敗");
			}
		}

		/// <summary>
		/// Only parts that already have a placement are rebuilt at their new position; unplaced
		/// parts stay unplaced.
		/// </summary>
		public void PartUpdatePosBlock(WIVSMSequence sequence, WIVSMPart part)
		{
			if (sequence == null) return;
			if (part == null) return;
			var key = _apm.UserKeyFrom(part);
			if(key != int.MinValue)
			{
				if (!_apm.RemoveAudioPlacement(key))
					throw new ApplicationException("RemoveAudioPlacementに失敗");
				if (!_apm.AddAudioPlacement(sequence, part))
					throw new ApplicationException("AddAudioPlacementに失敗");
			}
		}

		/// <summary>
		/// The old placement is always removed. Only audio parts with a wave file are placed again
		/// here, so other part types are left without a placement.
		/// </summary>
		public void PartUpdateDurationBlock(WIVSMSequence sequence, WIVSMPart part)
		{
			if (sequence == null) return;
			if (part == null) return;
			var key = _apm.UserKeyFrom(part);
			if(key != int.MinValue)
			{
				if (!_apm.RemoveAudioPlacement(key))
					throw new ApplicationException("RemoveAudioPlacementに失敗");
				if(part.Type == VSMPartType.Audio)
				{
					if (string.IsNullOrEmpty((part as WIVSMAudioPart)?.GetWaveFilePath()))
						return; // wave path is invalid
					if (!_apm.AddAudioPlacement(sequence, part))
						throw new ApplicationException("AddAudioPlacementに失敗");
				}
			}
		}

		/// <summary>
		/// The old placement is removed by part rather than by key. A new one is added only when a
		/// wave path is set, so clearing the path leaves the part unplaced.
		/// </summary>
		public void PartUpdateWaveFile(WIVSMSequence sequence, WIVSMAudioPart audioPart)
		{
			if (sequence == null) return;
			if (audioPart == null) return;
			if (_apm.HasUserKey(audioPart))
			{
				if (!_apm.RemoveAudioPlacement(audioPart))
					throw new ApplicationException("RemoveAudioPlacementに失敗");
			}
			if (!string.IsNullOrEmpty(audioPart.GetWaveFilePath()))
			{
				if (!_apm.AddAudioPlacement(sequence, audioPart))
					throw new ApplicationException("AddAudioPlacementに失敗");
			}
		}

		/// <summary>
		/// A tempo change moves parts in milliseconds even though their ticks stay the same, so
		/// every part is compared with its stored placement. The first failure returns false and
		/// leaves later parts unprocessed.
		/// </summary>
		public bool TempoChangePartBlock(WIVSMSequence sequence)
		{
			if (sequence == null) return false;

			// Sequence上のパート全走査
			foreach (var track in sequence.Tracks)
			{
				foreach (var part in track.Parts)
				{
					var info = _apm.AudioPlacementPartInfoFrom(part);
					if (info != null && !info.PartPosEquals(part))
					{
						// パートの位置か長さが違う場合はオーディオ配置再構成
						if (!_apm.RemoveAudioPlacement(part))
							return false;
						// Parts without a file path are removed but not placed again.
						if (!string.IsNullOrEmpty(part.PartFilePath))
							if (!_apm.AddAudioPlacement(sequence, part))
								return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false without changes when there is no effect engine. Tracks and parts without
		/// an effect block are skipped.
		/// </summary>
		public bool TempoChangePartEffectBlock(WIVSMSequence sequence)
		{
			if (App.EffectEngine == null) return false;
			if (sequence == null) return false;

			// Sequence上のパート全走査
			foreach (var track in sequence.Tracks)
			{
				// Track and part objects are turned into pointers to look up their effect blocks.
				var trackEffectBlock = App.EffectEngine.TrackBlock((IntPtr)track);
				if (trackEffectBlock == null) continue;
				foreach (var part in track.Parts)
				{
					var partEffectBlock = trackEffectBlock.PartBlock((IntPtr)part);
					if (partEffectBlock == null) continue;
					if (!PartInfo.PartPosEquals(part, partEffectBlock))
					{
						// パートの位置か長さが違う場合はエフェクトの時間範囲を再設定
						var range = PartInfo.PartPosMsec(part);
						// PartPosMsec gives milliseconds, and the effect block expects seconds;
						// for example, (1500, 4000) becomes 1.5 and 4.0.
						partEffectBlock.SetTimeRange(range.Item1 / 1000.0, range.Item2 / 1000.0);
					}
				}
			}
			return true;
		}

		#endregion
		#region Audio Bus / AudioEffect Control
		/// <summary>
		/// 指定したループ区間を設定
		/// </summary>
		public void VESetLoopRange(WIVSMSequence sequence, VSMLoopRange range)
		{
			if (sequence == null) return;
			// The range is normalized before conversion, so the engine receives the normalized
			// order.
			range.Normalize();
			double pbeg = sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(range.TickBegin));
			double pend = sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(range.TickEnd));
			double beg = SecFromMsec(pbeg);
			double end = SecFromMsec(pend);

			// 設定済みの値とは比較
			VETimeRange timeRange = VECGetLoopRange();
			VETimeRange newRange;
			newRange.pos = beg;
			// The engine range is a start plus a length; for example, loop ticks that map to 1000
			// ms and 3000 ms give pos 1.0 and len 2.0.
			newRange.len = end - beg;

			// 現在設定している区間と違う場合のみ設定
			if (newRange.pos != timeRange.pos || newRange.len != timeRange.len)
			{
				VECSetLoopRange(newRange);
			}
		}
		/// <summary>
		/// マスター音量を設定
		/// </summary>
		public void SetMasterVolume(int volume)
		{
			// Volume is in tenths of a dB, clamped to -89.8 dB through +6.0 dB, then turned into
			// linear gain; for example, -60 gives -6.0 dB and a gain of about 0.501, 0 gives 1.0,
			// and 60 gives about 1.995.
			volume = Math.Min(60, Math.Max(-898, volume));
			var db = volume / 10.0;
			VECSetMixerOutputGain((float)Math.Pow(10.0, db / 20.0));
		}

		/// <summary>
		/// 指定したトラックの音量を設定
		/// </summary>
		public void SetTrackVolume(uint busNo, int volume)
		{
			// Same tenth-of-dB clamp and dB-to-gain conversion as SetMasterVolume, applied to one
			// input bus.
			volume = Math.Min(60, Math.Max( -898, volume ));
			var db = volume / 10.0;
			float gain = (float)Math.Pow(10.0, db / 20.0);
			VECSetMixerInputGain(busNo, gain);
		}

		/// <summary>
		/// 指定したトラックのパンポットを設定
		/// </summary>
		public void SetPanpot(uint busNo, float panpot)
		{
			// Pan is clamped to plus or minus 63 before it reaches the engine;
			// AutomationObservingIdle passes values it has already scaled.
			panpot = Math.Min(63, Math.Max(-63, panpot));
			VECSetMixerInputPan(busNo, panpot);

		}

		/// <summary>
		/// 指定したトラックの有効フラグを設定
		/// \param busNo トラックのバス番号
		/// \param enabled 真で有効、偽で無効の指定する
		/// </summary>
		public void SetMixerInputEnabled(uint busNo, bool enabled)
		{	
			// Used during mixdown to solo one bus and afterwards to restore mute and solo state.
			VECSetMixerInputEnabled(busNo, enabled ? 1 : 0);
		}

		/// <summary>
		/// マスタートラックのレベルオーバー表示を初期化する
		/// </summary>
		public void ResetMixerOutputLevelOver()
		{
			VECResetMixerOutputLevelOver();
		}

		/// <summary>
		/// 指定したトラックのレベルオーバー表示を初期化する
		/// </summary>
		public void ResetMixerInputLevelOver(WIVSMTrack track)
		{
			var sequence = GetSequence();
			if (sequence == null) return;
			// The track's position in the sequence is used as its mixer input bus number.
			ulong trackNo = sequence.IndexOf(track);
			ResetMixerInputLevelOver(trackNo);
		}

		/// <summary>
		/// 指定したトラックのレベルオーバー表示を初期化する
		/// </summary>
		public void ResetMixerInputLevelOver(ulong busNo)
		{
			// The bus number is narrowed from ulong to uint for the native call.
			VECResetMixerInputLevelOver((uint)busNo);
		}

		#endregion

		#region NoteGuide

		/// <summary>
		/// ノートガイドを再生する
		/// </summary>
		public void NoteGuideAudio(WIVSMMidiPart part, int noteNumber, string phoneme)
		{
			// Notes outside the MIDI range 0 to 127, a missing part or an empty phoneme produce no
			// guide.
			if (noteNumber < 0 || noteNumber > 127) return;
			if (part == null) return;
			if (string.IsNullOrEmpty(phoneme)) return;

			WIVSMSequence sequence = GetSequence();
			if (sequence == null) return;
			// The guide plays on the mixer bus of the part's track, matching the track-index bus
			// numbering used elsewhere.
			uint busno = (uint)sequence.IndexOf(part.Parent);

			// 音高情報生成
			const int cGuideMillisec = 500;
			// The guide note is 500 ms long, converted to ticks at the sequence's tempo from tick
			// zero.
			int tick = sequence.GetTickFromMillisec(VSMAbsTick.Zero, cGuideMillisec);
			VSMNoteEvent note = new VSMNoteEvent(tick, noteNumber, 64);

			// ガイド音再生
			if (!part.RenderGuideSound(note, phoneme)) return;

			ulong n_waveData = part.NumPartialRenderedData;
			List<WaveData> waveData = new List<WaveData>();
			for (ulong i = 0; i < n_waveData; i++)
			{
				VSMRenderedWaveData wave;
				VSMRenderedScoreData score;
				// If any partial buffer cannot be read, the whole guide is dropped and nothing is
				// queued.
				if (!part.GetPartialRenderedData(i, out wave, out score)) return;

				int n_waves = wave.WaveSamples.Length;

				var waves = new WaveData(n_waves);
				for (int waveIndex = 0; waveIndex < n_waves; waveIndex++)
				{
					// Samples are scaled by 32767 into floats (for example, 16384 becomes about
					// 0.5), and the single voice channel is copied to both left and right.
					float val = wave.WaveSamples[waveIndex] / 32767f;
					waves.left[waveIndex] = val;
					waves.right[waveIndex] = val;
				}
				waveData.Add(waves);
			}

			GuideWave guide = new GuideWave(busno,waveData);

			// ガイド管理リストに追加
			lock (GuideSync)
			{
				GuideWaveList.Add(guide);
			}
		}

		/// <summary>
		/// MediaGuideを再生する
		/// </summary>
		public void MediaGuideAudio(string path)
		{
			if (string.IsNullOrEmpty(path)) return;
			WaveReader reader = new WaveReader();
			if (null == reader) return;
			// Any nonzero result from ReadWave abandons playback without reporting an error.
			int ret = (int)reader.ReadWave(path, false);
			if (ret != 0) return;
			// Length comes from the first channel's buffer, and an empty file produces no guide.
			int n_waves = reader.WaveDatas[0].Length;
			int n_channels = reader.GetChannel();
			if (n_waves <= 0) return;
			List<WaveData> waveData = new List<WaveData>();
			var waves = new WaveData(n_waves);
			for (int waveIndex = 0; waveIndex < n_waves; waveIndex++)
			{
				// Channel 0 goes left and any later channel goes right, so with more than two
				// channels the last one wins. A mono file is copied to both sides.
				for (int chIndex = 0; chIndex < n_channels; chIndex++)
				{
					float val = reader.WaveDatas[chIndex][waveIndex] / 32767f;
					if (0 == chIndex) waves.left[waveIndex] = val;
					else waves.right[waveIndex] = val;
					if(n_channels == 1) waves.right[waveIndex] = val;
				}
			}
			// The whole file becomes a single buffer in the guide's list.
			waveData.Add(waves);
			// Track buses stop below 127 because SetupAudioBus rejects more tracks, so media
			// guides get a bus of their own.
			uint busno = 127; //  バス番号127は未使用

			GuideWave guide = new GuideWave(busno, waveData);
			// 同じバス番号で流れているガイド音はすべて削除
			lock (GuideSync)
			{
				List<GuideWave> removeList = new List<GuideWave>();
				foreach (GuideWave g in GuideWaveList)
				{
					if (g.BusNo == busno)
					{
						removeList.Add(g);
					}
				}
				foreach (GuideWave g in removeList)
				{
					GuideWaveList.Remove(g);
				}
				GuideWaveList.Add(guide);
			}
		}
		/// <summary>
		/// ガイドを止める
		/// </summary>
		public void StopGuideAudio()
		{
			// Clears every queued guide, note and media alike. GuideAudio sees an empty list on
			// its next block.
			lock (GuideSync)
			{
				GuideWaveList.Clear();
			}
		}

		/// <summary>
		/// ソフトシンセサウンド
		/// \param note ノート情報
		/// \param onoff プレビューのオン、オフ
		/// </summary>
		public void SoftSynthSound(int note, int onoff)
		{
			VECSoftSynthSound(note, onoff);
		}

		/// <summary>
		/// 現在の演奏位置を通知する
		/// </summary>
		public void UpdateSongPosition()
		{
			SongPositionProceeded?.Invoke(CurrentTime);
		}

		/// <summary>
		/// レンダリングの進行状況を取得する
		/// </summary>
		public void GetRenderProgress(ref int done)
		{
			// Always reports 1 in done.
			done = 1;
		}

		/// <summary>
		/// ガイド管理リスト
		/// </summary>
		List<GuideWave> GuideWaveList = new List<GuideWave>();

		#endregion

		#region private method
		/// <summary>
		/// エンジンを初期化
		/// </summary>
		void InitializeAudioEngine(eVEAudioEngineConnectMode connectMode, Window window)
		{
			// The device manager is initialized before anything else because the StandAlone
			// branches below configure devices through it.
			adm.Init();

			if ((connectMode & eVEAudioEngineConnectMode.ReWireSlave) != 0 || (connectMode & eVEAudioEngineConnectMode.VSTWithReWire) != 0)
			{
				// The window is shown and immediately hidden so that it gets a native handle,
				// which WindowInteropHelper reads below.
				_hiddenWindow = new HiddenWindow();
				_hiddenWindow.Show();
				_hiddenWindow.Hide();
			}
			if ((connectMode & eVEAudioEngineConnectMode.VSTWithReWire) != 0)
			{
				// Only in VSTWithReWire mode is MainWindow cleared. NTReWireLoopDidChange returns
				// early when MainWindow is null.
				System.Windows.Application.Current.MainWindow = null;
			}
			if ((connectMode & eVEAudioEngineConnectMode.ReWireSlave) != 0 || (connectMode & eVEAudioEngineConnectMode.VSTWithReWire) != 0)
			{
				var helper = new WindowInteropHelper(_hiddenWindow);
				VECInitialize(helper.Handle);
			}
			else
			{
				VECInitialize(IntPtr.Zero);
			}

			// エンジンスレッドからオーディオ側コールバック関数
			_vecTickToTime = TickToTime;
			_vecTimeToTick = TimeToTick;
			_vecPrepareAudio = PrepareAudio;
			_vecGuideAudio = GuideAudio;
			_vecNTAudioDeviceDidStopAuto = NTAudioDidStopAuto;
			_vecNTAudioDeviceDidDeactive = NTAudioDeviceDidDeactive;
			_vecNTAudioDeviceNeedReload = NTAudioDeviceNeedReload;
			_vecNTReWireLoopDidChange = NTReWireLoopDidChange;
			_vecNTReWireSampleRateDidChange = NTReWireSampleRateDidChange;
			_vecNTReWireCurrentPositionDidChange = NTReWireCurrentPositionDidChange;
			_vecNTReWireNeedRequestSampleRate = NTReWireNeedRequestSampleRate;

			VEAudioEngineContext engineContext = default(VEAudioEngineContext);
			engineContext.ptr = IntPtr.Zero;
			engineContext.engineTickToTime = _vecTickToTime;
			engineContext.engineTimeToTick = _vecTimeToTick;
			engineContext.engineRenderPrepareAudio = _vecPrepareAudio;
			engineContext.engineRenderGuideAudio = _vecGuideAudio;
			engineContext.engineNTAudioDidStopAuto = _vecNTAudioDeviceDidStopAuto;
			engineContext.engineNTAudioDeviceDidDeactive = _vecNTAudioDeviceDidDeactive;
			engineContext.engineNTAudioDeviceNeedReload = _vecNTAudioDeviceNeedReload;
			engineContext.engineNTReWireLoopDidChange = _vecNTReWireLoopDidChange;
			engineContext.engineNTReWireSampleRateDidChange = _vecNTReWireSampleRateDidChange;
			engineContext.engineNTReWireCurrentPositionDidChange = _vecNTReWireCurrentPositionDidChange;
			engineContext.engineNTReWireNeedRequestSampleRate = _vecNTReWireNeedRequestSampleRate;
			VECSetAudioEngineContext(ref engineContext);

			// The requested mode is passed as flags. The engine reports the mode it actually used
			// in nCon, which then replaces ConnectMode and may differ from the request.
			short cons;
			cons = (short)connectMode;

			// エンジン起動
			short ret;
			short nCon = 0;
			VEDeviceConfig setting = new VEDeviceConfig();
			setting.init();
			VEDeviceConfig audiodevset;

			ret = VECStartEngine(ref setting, out audiodevset, cons, out nCon);
			ConnectMode = (eVEAudioEngineConnectMode)nCon;
			// A zero return means the engine opened a device. In StandAlone the returned
			// configuration, the one saved from the previous session, is handed to the device
			// manager.
			if (ret == 0)
			{
				if (ConnectMode == eVEAudioEngineConnectMode.StandAlone)
				{
					// 起動時は **前回終了時の設定情報** を使用してデバイスの設定を行う
					adm.AudioDeviceConfig = audiodevset;
					adm.SetupDevice(window);
				}
			}
			else
			{
				if (ConnectMode == eVEAudioEngineConnectMode.StandAlone)
				{
					// 起動時のデバイス設定が異常になる場合は1つ目のデバイスを選択する
					adm.AutoSelectDevice(window, true);
					// 起動時はエンジン内部でデバイスが開かれるため、マニュアルでドライバを手動設定を行う
					// ドライバ設定ウィンドウのManualイベントは排除されるため
					// ここで手動設定を行う
					adm.AcceptComboBoxIndexChange = true;
				}
			}

			// エフェクトマネージャを設定
			VECSetEffectManager(App.EffectEngine == null ? IntPtr.Zero : (IntPtr)App.EffectEngine);

			//ソフトシンセデフォルト設定
			VECSetSoftSynthProgram(0x7f, 0);

			// バス情報取得
			VECGetBusInfo(out _veBusInfo);

			// 外部バス名取得
			if (ConnectMode != eVEAudioEngineConnectMode.StandAlone)
			{
				// Seventeen external bus names are read, each into a pinned 64-byte buffer that
				// the engine writes as an ANSI string.
				_externalBusNames = new string[17];
				for (uint i = 0; i < 17; i++)
				{
					byte[] data = new byte[256 / 4];
					GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr arrayPointer = pinnedArray.AddrOfPinnedObject();
					if (VECGetExtBusName(arrayPointer, (uint)data.Length, i) == 0)
					{
						_externalBusNames[i] = Marshal.PtrToStringAnsi(arrayPointer);
					}
					else
					{
						// A failed read leaves a placeholder with the bus index, so every slot in
						// the array holds a string.
						_externalBusNames[i] = string.Format("-- error: {0}", i);
					}
					// The pin is released on each pass, so no buffer stays pinned after its name
					// is copied.
					pinnedArray.Free();
				}
			}
		}

		/// <summary>
		/// エンジンを削除
		/// </summary>
		void TerminateAudioEngine()
		{
			// Observing stops first so that engine callbacks still running during shutdown stop
			// updating meters and automation.
			EndAudioPlayObserving();
			try
			{
				if (IsPlaying)
				{
					VECPlayStop();
				}
				VECTerminate();
			}
			catch (DllNotFoundException) { }

			if (_hiddenWindow != null)
			{
				// The window must be closed on its own dispatcher thread. When called from another
				// thread, such as the finalizer, the close is queued instead.
				if (_hiddenWindow.Dispatcher.CheckAccess())
					_hiddenWindow.Close();
				else
					_hiddenWindow.Dispatcher.BeginInvoke((Action)_hiddenWindow.Close);
			}
		}

		//------------------------------------------------------------
		// エンジンスレッドからオーディオ側コールバック関数
		//------------------------------------------------------------

		FuncEngineTickToTime _vecTickToTime;
		FuncEngineTimeToTick _vecTimeToTick;
		FuncEngineRenderPrepareAudio _vecPrepareAudio;
		FuncEngineRenderGuideAudio _vecGuideAudio;
		FuncEngineNTAudioDidStopAuto _vecNTAudioDeviceDidStopAuto;
		FuncEngineNTAudioDeviceDidDeactive _vecNTAudioDeviceDidDeactive;
		FuncEngineNTAudioDeviceNeedReload _vecNTAudioDeviceNeedReload;
		FuncEngineNTReWireLoopDidChange _vecNTReWireLoopDidChange;
		FuncEngineNTReWireSampleRateDidChange _vecNTReWireSampleRateDidChange;
		FuncEngineNTReWireCurrentPositionDidChange _vecNTReWireCurrentPositionDidChange;
		FuncEngineNTReWireNeedRequestSampleRate _vecNTReWireNeedRequestSampleRate;

		//------------------------------------------------------------
		// エンジン内部のオートメーションやレベルメーターの観測処理
		//------------------------------------------------------------

		VSMAbsTick _tick_to_time_abstick;

		/// <summary>
		/// Runs on the engine thread for each block (and once from SetMixdownModeKind) and does
		/// nothing unless observing is on.
		/// </summary>
		void AutomationObservingIdle(VSMAbsTick tick)
		{
			lock (_isAudioPlayObservingLock)
			{
				if (!_isAudioPlayObserving) return;

				WIVSMSequence sequence = GetSequence();
				if (sequence == null) return;

				// マスターFader設定
				bool isMixdownPartMode = _mixdownModeKind == MixdownModeKind.MultiTrack || _mixdownModeKind == MixdownModeKind.Part;
				// In MultiTrack and Part mixdowns the master fader uses the sequence default
				// instead of automation, so the exported level does not follow the master volume
				// curve.
				int master_volume = isMixdownPartMode ? sequence.GetDefaultVolumeValue() : Automation.Volume(sequence, tick);
				SetMasterVolume(master_volume);

				// TrackのFader設定
				isMixdownPartMode = _mixdownModeKind == MixdownModeKind.Part;
				uint numTrack = (uint)sequence.NumTrack;
				for (uint trackIndex = 0; trackIndex < numTrack; trackIndex++)
				{
					WIVSMTrack track = sequence.GetTrack(trackIndex);
					// A missing track stops the loop, leaving later tracks with their previous pan
					// and volume.
					if (track == null) return;

					// TrackのPanpot設定
					int panpot_value = isMixdownPartMode ? track.GetDefaultPanpotValue() : Automation.Panpot(track, tick);
					// Maps the track's pan range onto -1 to 1; for example, with min 0 and max
					// 128, a value of 64 gives 64*2/128 - 1 = 0 and 128 gives 1.
					float panpot = ((float)(panpot_value - track.GetMinPanpotValue()) * 2.0f) / ((float)track.GetMaxPanpotValue() - (float)track.GetMinPanpotValue()) - 1.0f;
					SetPanpot(trackIndex, panpot);

					int volume = isMixdownPartMode ? track.GetDefaultVolumeValue() : Automation.Volume(track, tick);
					SetTrackVolume(trackIndex, volume);
				}
			}
		}

		/// <summary>
		/// dB float型をlevel float型に変換する処理
		/// </summary>
		/// <param name="inputDB"></param>
		/// <returns></returns>
		public static float DBtoLevel(float inputDB)
		{
			// dBをレベルメーターの値に変換
			var m_level_table_norm = -6.0f / (-36.0f * (float)Math.Pow(10, -1.5));
			// Above -30 dB the level is linear in dB, 1 + dB/36; below it, amplitude times about
			// 5.27. The two pieces meet at -30 dB, where both give about 0.1667. For example, 0 dB
			// gives 1.0, -18 dB gives 0.5, and +6 dB gives about 1.17.
			float level = 0.0f;
			if (inputDB < -30.0f)
			{
				level = (float)(Math.Pow(10, inputDB / 20.0f)) * m_level_table_norm;
			}
			else
			{
				level = (-36.0f - (inputDB)) / (-36.0f);
			}
			return level;
		}
		/// <summary>
		/// Runs on the engine thread under the observing lock, so the UI-side handler in
		/// PostLevelMeter never sees a half-built dictionary.
		/// </summary>
		void LevelMeterObservingIdle()
		{
			lock (_isAudioPlayObservingLock)
			{
				WIVSMSequence sequence = GetSequence();
				if (_isAudioPlayObserving && sequence != null)
				{
					// Tracks that were removed drop out of the dictionary because it is cleared
					// each poll.
					_trackMeterInfos.Clear();
					// Trackのレベルメーター取得
					uint numTrack = (uint)(sequence.NumTrack);
					for (uint trackIndex = 0; trackIndex < numTrack; trackIndex++)
					{
						WIVSMTrack track = sequence.GetTrack(trackIndex);
						// A missing track ends the poll early, leaving the dictionary partly
						// filled and the master values from the previous poll.
						if (track == null) return;
						// Input 0 is the left channel and input 1 the right; the peak-hold dB is
						// kept as-is and also converted with DBtoLevel.
						VELevelMeterValue track_meter = VECGetMixerInputLevel(trackIndex, 0);
						_meterInfo.LdB = track_meter.peakHold;
						_meterInfo.Llevel = DBtoLevel(track_meter.peakHold);
						_meterInfo.LlevelOver = track_meter.levelOver;

						track_meter = VECGetMixerInputLevel(trackIndex, 1);
						_meterInfo.RdB = track_meter.peakHold;
						_meterInfo.Rlevel = DBtoLevel(track_meter.peakHold);
						_meterInfo.RlevelOver = track_meter.levelOver;

						// The per-track values are copied into the dictionary before the same
						// scratch fields are refilled for the next track.
						_trackMeterInfos.Add(track, _meterInfo);
					}
					// マスターのレベルメーター取得
					VELevelMeterValue master_meter = VECGetMixerOutputLevel(0);
					_masterMeterInfo.LdB = master_meter.peakHold;
					_masterMeterInfo.Llevel = DBtoLevel(master_meter.peakHold);
					_masterMeterInfo.LlevelOver = master_meter.levelOver;

					master_meter = VECGetMixerOutputLevel(1);
					_masterMeterInfo.RdB = master_meter.peakHold;
					_masterMeterInfo.Rlevel = DBtoLevel(master_meter.peakHold);
					_masterMeterInfo.RlevelOver = master_meter.levelOver;
				}
			}
		}

		//------------------------------------------------------------
		// オートメーション観測結果を通知
		//------------------------------------------------------------

		void PostLevelMeter()
		{
			// Stopping first gives a stable elapsed reading. When under 33 ms, the watch resumes
			// without resetting, so time keeps adding up until a post is due.
			_postTimeLevelMeter.Stop();
			if (_postTimeLevelMeter.ElapsedMilliseconds < 33)
			{
				_postTimeLevelMeter.Start();
				return;
			}
			// Events are raised on the UI dispatcher. The handler takes the observing lock so that
			// it does not read the dictionary while the engine thread is rebuilding it.
			System.Windows.Application.Current?.Dispatcher?.BeginInvoke((Action)(() =>
			{
				lock (_isAudioPlayObservingLock)
				{
					TrackStereoLevelChanged?.Invoke(_trackMeterInfos);
					MasterStereoLevelChanged?.Invoke(_masterMeterInfo);
				}
			}));
			// Restarting after a post starts the next 33 ms window.
			_postTimeLevelMeter.Restart();
		}

		void PostSongPosition()
		{
			// Same 33 ms throttle as PostLevelMeter; CurrentTime is read on the UI thread when the
			// queued action runs, not when it was queued.
			_postTimeSongPositon.Stop();
			if (_postTimeSongPositon.ElapsedMilliseconds < 33)
			{
				_postTimeSongPositon.Start();
				return;
			}
			System.Windows.Application.Current?.Dispatcher?.BeginInvoke((Action)(() =>
			{
				SongPositionProceeded?.Invoke(CurrentTime);
			}));
			_postTimeSongPositon.Restart();
		}

		void UpdateAsioAudioDevice()
		{
			// Raised without arguments; subscribers read the new device state themselves.
			if (AsioAudioDeviceUpdated != null)
			{
				AsioAudioDeviceUpdated();
			}
		}

		//------------------------------------------------------------
		// エンジン内部のオートメーションの観測処理
		//------------------------------------------------------------
		void PrepareAudio(IntPtr ptr, long frameIndex, uint frameCount)
		{
			bool isAudioPlayObserving = false;
			// The flag is copied under the lock and the lock released, because the observing
			// methods called below take the same lock themselves.
			lock (_isAudioPlayObservingLock)
			{
				isAudioPlayObserving = _isAudioPlayObserving;
			}
			if (isAudioPlayObserving)
			{
				WIVSMSequence sequence = GetSequence();
				if (sequence == null) return;
				
				// The block's first frame is converted to milliseconds at the engine's file sample
				// rate and then to a tick, so automation is looked up at the block's position.
				double offset_msec = sequence.GetMillisecFromSample(frameIndex, (VSMSamplingRate)VECGetFileSampleRate());
				VSMAbsTick time_tick = new VSMAbsTick(sequence.GetTickFromMillisec(VSMAbsTick.Zero, offset_msec));

				// 演奏時はAudioEngineで行う
				if(_mixdownModeKind == MixdownModeKind.NotMixdownMode)
				{
					LevelMeterObservingIdle();
					PostLevelMeter();
				}
				// PartMixdownはダミーデータなのでここで終了
				if (_mixdownModeKind != MixdownModeKind.Part)
				{
					AutomationObservingIdle(time_tick);
				}
			}
		}

		//------------------------------------------------------------
		// 拍子とテンポと時間と位置の変換のコールバック関数
		//------------------------------------------------------------

		internal double TickToTime(IntPtr ptr, int ppq)
		{
			// エンジン時間単位からエンジン時間[sec]を求める
			WIVSMSequence sequence = GetSequence();
			if (sequence != null)
			{
				// Engine units are 32 per sequence tick, truncated by integer division; for
				// example, 15360 units give tick 480. The signed conversion lets positions before
				// zero produce negative seconds.
				_tick_to_time_abstick.Tick = ppq / 32;
				return SecFromMsec(WIVSMSequenceExtension.GetSignedMillisecFromTick(sequence, _tick_to_time_abstick));
			}

			// legacyコード
			double tempo = 120.0;
			// Without a sequence, 30720 units equal one second at a fixed tempo of 120, so 15360
			// gives 0.5 s.
			return ((double)ppq / 30720.0) * 120.0 / tempo;
		}

		int TimeToTick(IntPtr ptr, double time)
		{
			// エンジン時間[sec]からエンジン時間単位を求める
			WIVSMSequence sequence = GetSequence();
			if (sequence != null)
			{
				// The inverse of TickToTime: seconds become milliseconds, then ticks, then engine
				// units times 32.
				return (int)sequence.GetTickFromMillisec(VSMAbsTick.Zero, MsecFromSec(time)) * 32;
			}

			// legacyコード
			double tempo = 120.0;
			// Fallback that matches TickToTime's: 0.5 s gives round(0.5 * 30720) = 15360.
			return (int)Math.Round(time * tempo / 120.0 * 15360 * 2);
		}

		//------------------------------------------------------------
		// ReWireスレーブモード時、MIDIホスト側のLoopやTempoの変更
		//------------------------------------------------------------

		void NTAudioDidStopAuto(IntPtr ptr) { }

		/// <summary>
		/// The engine's deactivation notice needs no handling here.
		/// </summary>
		void NTAudioDeviceDidDeactive(IntPtr ptr) { }

		void NTAudioDeviceNeedReload(IntPtr ptr, uint sampleRate)
		{
			// Device handling runs on the UI dispatcher because it may show a message box and
			// change device settings.
			Application.Current.Dispatcher.BeginInvoke((Action)(() => 
			{ 
				// If reloading at the new rate fails, the first device is chosen automatically,
				// and a notice is shown only when that choice succeeds. Subscribers are told about
				// the device change either way.
				if (!adm.ReloadDevice(sampleRate))
				{
					if (adm.AutoSelectDevice(null, false))
					{
						MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_AudioDevice_DeviceChanged);
					}
				}
				UpdateAsioAudioDevice();
			}));
        }

		internal void NTReWireLoopDidChange(IntPtr ptr, int enabled, VETimeRange timeRange)
		{
			// The range is copied to a local so that the queued UI action uses the value delivered
			// with this notification.
			var l_timeRange = timeRange;
			System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				var mainWindow = (MainWindow)Application.Current.MainWindow;
				if (mainWindow == null) return;
				var vm = mainWindow._vm;
				if (vm == null) return;

				var sequence = GetSequence();
				if (sequence == null) return;

				// Both the sequence and the view model take the host's loop on/off state before
				// the range is converted and normalized.
				sequence.IsLoopOn = enabled != 0;
				vm.IsRepeatPlayback = enabled != 0;
				VSMLoopRange? vsmLoopRange = LoopRangeFromTimeRange(l_timeRange, sequence);
				if (vsmLoopRange == null) return;
				var loopRange = vsmLoopRange.Value;
				loopRange.Normalize();
				vm.SetLoopRange(loopRange);
			}));
		}

		internal void NTReWireSampleRateDidChange(IntPtr ptr, uint sampleRate)
		{
			// Applied immediately on the calling thread, unlike the other ReWire notifications,
			// which are queued to the UI.
			adm.SetAudioDeviceConfigSampleRate(sampleRate);
		}

		static int vsmTempoFromVRWPTempo(uint tempo)
		{
			// The host tempo is divided by ten with integer division; for example, 12000 becomes
			// 1200.
			return (int)tempo / 10;
		}

		internal void NTReWireCurrentPositionDidChange(IntPtr ptr, int ppq, uint tempo)
		{
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				WIVSMSequence sequence = GetSequence();
				if (sequence != null)
				{
					int tempo2 = vsmTempoFromVRWPTempo(tempo);
					// Host tempos outside the sequence's allowed tempo range are ignored, but the
					// position notice below is still raised.
					if (WIVSMTempo.MinValue <= tempo2 && tempo2 <= WIVSMTempo.MaxValue)
					{
						// テンポの値が異なる場合は、Globalのテンポの値を変更して反映する。
						if (sequence.GlobalTempo.Value != tempo2)
						{
							sequence.GlobalTempo.Value = tempo2;
							sequence.Commit(true);
						}
					}
				}
				SongPositionProceeded?.Invoke(CurrentTime);
			}));
		}

		void NTReWireNeedRequestSampleRate(IntPtr ptr)
		{
			App.AudioPlayer?.RequestSampleRate();
		}

		#endregion

		#region AudioMixdown

		/// <summary>
		/// ミックスダウンのモードの種類
		/// </summary>
		enum MixdownModeKind : int
		{
			/// <summary> ミックスダウンでない </summary>
			NotMixdownMode = 0,
			/// <summary> マスター単位のミックスダウンモード </summary>
			Master,
			/// <summary> トラック単位のミックスダウンモード </summary>
			MultiTrack,
			/// <summary> パート単位のミックスダウンモード </summary>
			Part,
		}

		/// <summary>
		/// 外部トラック情報
		/// </summary>
		public class ExternalBusInfo
		{
			private uint _extBusNo;
			/// <summary> 外部バス番号 </summary>
			public uint ExtBusNo
			{
				get { return _extBusNo; }
				set { _extBusNo = value; }
			}

			private IntPtr _connectBusPtr;
			/// <summary> 接続外部バスのポインタ </summary>
			public IntPtr ConnectBusPtr
			{
				get { return _connectBusPtr; }
				set { _connectBusPtr = value; }
			}

			/// <summary>
			/// 外部トラックバス情報を生成
			/// </summary>
			public ExternalBusInfo(uint extBusNo, WIVSMTrack track)
			{
				_extBusNo = extBusNo;
				// A null track gives a zero pointer; otherwise the track is converted to a
				// pointer.
				_connectBusPtr = track != null ? (IntPtr)track : IntPtr.Zero;
			}
		}

		/// <summary>
		/// Held across the chained per-track renders so that ExecuteAudioMixdownTrack can hook each
		/// render's callbacks to the same dialog.
		/// </summary>
		AudioMixdownProgressDlg _audioMixdownProgressTracks; // Slave時トラックミックスダウン用

		//--------------------------------------------------------------------
		// ミックスダウン
		//--------------------------------------------------------------------

		VECMixdownProgress _vecMixdownProgress;
		/// <summary>
		/// The mixdown delegates are held in fields for the same reason as the engine callbacks:
		/// the native engine calls them after VECMixdownToFile returns.
		/// </summary>
		VECMixdownCompletion _vecMixdownCompletion;
		// ミックスダウン中に出力した時に操作したパラメータを保存する用の一時保存変数たち
		MixdownModeKind _mixdownModeKind;
		AudioMixdownOutputInfo _audioMixdownOutputInfo;
		List<AudioMixdownTrackInfo> _audioMixdownTrackInfo;
		string _audioMixdownTitle;
		string _audioMixdownDirectory;

		/// <summary>
		/// マスタートラックのミックスダウン
		/// </summary>
		public void ExecuteAudioMixdown(string mixdownFilePath, AudioMixdownOutputInfo output)
		{
			// The dialog is built first because its callback methods are handed to the engine
			// below.
			var progressDlg = new AudioMixdownProgressDlg(1)
			{
				Owner = System.Windows.Application.Current?.MainWindow,
				DataContext = this,
				MixdownProgress = ProgressAudioMixdown,
				MixdownCompletion = CompleteAudioMixdown,
			};

			short err = 0;
			// Entering Master mode routes every track to external bus 0 and puts the engine into
			// mixdown before rendering starts.
			err = SetMixdownModeKind(MixdownModeKind.Master);
			if (err == 0)
			{
				_audioMixdownOutputInfo = output;

				// Effects are bypassed only when the output info asks for it;
				// SetAudioEffectBypassAll checks that flag itself.
				SetAudioEffectBypassAll(true);

				// ミックスダウン開始
				_vecMixdownProgress = progressDlg.CallbackMixdownProgress;
				_vecMixdownCompletion = progressDlg.CallbackMixdownCompletion;
				// -1 is passed where part mixdowns pass a placement key.
				err = VECMixdownToFile(mixdownFilePath, -1, IntPtr.Zero, _vecMixdownProgress, _vecMixdownCompletion);
			}

			// 何かしらの理由でミックスダウンできなかった時
			if (err != 0)
			{
				SetMixdownModeKind(MixdownModeKind.NotMixdownMode);
				SetAudioEffectBypassAll(false);
				var mes = Resources.MsgBox_AudioMixdown_FailedMixdown + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
				return;
			}

			// The render may already have completed by this point; the dialog is shown modally
			// only if it has not.
			if(progressDlg != null && !progressDlg.Iscompleted)
			{
				progressDlg.ShowDialog(); 
			}

			// Bypass is undone after the modal dialog closes; CompleteAudioMixdown has already
			// reset the mixdown mode.
			SetAudioEffectBypassAll(false);
		}

		/// <summary>
		/// ミックスダウンが完了したとき
		/// </summary>
		private void CompleteAudioMixdown(bool success)
		{
			// The success flag is not checked: the mode is reset after both finished and failed
			// renders.
			var err = SetMixdownModeKind(MixdownModeKind.NotMixdownMode);

			if (err != 0)
			{
				var mes = Resources.MsgBox_AudioMixdown_FailedMixdown + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
				return;
			}
		}

		/// <summary>ミックスダウンの進行状況</summary>
		private void ProgressAudioMixdown(float progress)
		{
			// Stores the engine's 0 to 1 progress value for the MixdownProgress property.
			MixdownProgress = progress;
			return;
		}

		/// <summary>
		/// 全トラックのミックスダウン
		/// </summary>
		public void ExecuteAudioMixdown(List<AudioMixdownTrackInfo> trackInfo, string title, string mixdownFileDirectory, AudioMixdownOutputInfo output)
		{
			_audioMixdownTrackInfo = trackInfo;
			_audioMixdownTitle = title;
			_audioMixdownDirectory = mixdownFileDirectory;

			// マスターのエフェクトをバイパスしてトラックごとに出力する
			SetBypassAudioEffectBlock(App.EffectEngine.MasterBlock);
			short err = 0;
			err = SetMixdownModeKind(MixdownModeKind.MultiTrack);
			if (err != 0)
			{
				_audioMixdownTrackInfo.Clear();
				// With the list cleared, the completion call goes straight to cleanup: it resets
				// the mode and restores bypass and bus states.
				CompleteAudioMixdownTrack(false);
				var mes = Resources.MsgBox_AudioMixdown_FailedMixdownMulti + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
				return;
			}

			_audioMixdownOutputInfo = output;

			SetAudioEffectBypassAll(true);

			// The dialog counts one step per queued track and receives each render's completion,
			// which starts the next track.
			_audioMixdownProgressTracks = new AudioMixdownProgressDlg(_audioMixdownTrackInfo.Count)
			{
				Owner = System.Windows.Application.Current.MainWindow,
				DataContext = this,
				MixdownProgress = ProgressAudioMixdown,
				MixdownCompletion = CompleteAudioMixdownTrack,
			};

			// Starts only the first render; the rest run from CompleteAudioMixdownTrack as each
			// one finishes.
			ExecuteAudioMixdownTrack();
			if(_audioMixdownProgressTracks != null)
			{
				if (!_audioMixdownProgressTracks.Iscompleted)
				{
					_audioMixdownProgressTracks.ShowDialog();
				}
				// The field may already be null when the first render failed to start, since
				// ExecuteAudioMixdownTrack clears it on error.
				_audioMixdownProgressTracks = null;
			}
			SetAudioEffectBypassAll(false);
		}

		/// <summary>
		/// 指定したトラック数分のミックスダウンを実行する
		/// </summary>
		private void ExecuteAudioMixdownTrack()
		{
			// Expects at least one queued entry; the entry is taken off the list before rendering,
			// so the count left equals the renders still to start.
			AudioMixdownTrackInfo track = _audioMixdownTrackInfo[0];
			_audioMixdownTrackInfo.RemoveAt(0);

			WIVSMSequence sequence = GetSequence();
			if (sequence == null) return;
			uint busno = (uint)sequence.IndexOf(track.Track);
			// Only the chosen track's mixer input stays enabled, so each file holds one track.
			SelectMixerInputEnabled(busno);

			_vecMixdownProgress = _audioMixdownProgressTracks.CallbackMixdownProgress;
			_vecMixdownCompletion = _audioMixdownProgressTracks.CallbackMixdownCompletion;
			short err = VECMixdownToFile(track.FullPath, -1, IntPtr.Zero, _vecMixdownProgress, _vecMixdownCompletion);

			// 何かしらの理由でミックスダウンできなかった時
			if (err != 0)
			{
				// A failed start abandons the remaining tracks: the queue is emptied and the
				// dialog closed, then the completion path restores the mixer.
				_audioMixdownTrackInfo.Clear();
				_audioMixdownProgressTracks.ForceClose();
				_audioMixdownProgressTracks = null;
				CompleteAudioMixdownTrack(false);

				var mes = Resources.MsgBox_AudioMixdown_FailedMixdownMulti + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
			}
		}

		/// <summary>
		/// 指定したトラック数のミックスダウンが完了したとき
		/// </summary>
		private void CompleteAudioMixdownTrack(bool success)
		{
			// Chained completion: while entries remain, the next track is started from inside the
			// engine's completion callback.
			if (_audioMixdownTrackInfo.Count > 0)
			{
				ExecuteAudioMixdownTrack();
			}
			else
			{
				var err = SetMixdownModeKind(MixdownModeKind.NotMixdownMode);

				if (err != 0)
				{
					var mes = Resources.MsgBox_AudioMixdown_FailedMixdownMulti + string.Format("[{0}]", err);
					MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
					return;
				}

				var sequence = GetSequence();
				if (sequence == null) return;
				// After the last track, master effect bypass states are taken from the sequence's
				// effect manager and mute and solo decide which buses are enabled.
				RestoreBypassAudioEffectBlock(sequence.EffectManager, App.EffectEngine.MasterBlock);
				RestoreMixerInputEnabled();
			}

		}
		bool IsMute(WIVSMTrack track)
		{
			var sequence = track?.Parent;
			if (sequence == null) return false;
			// Solo wins over mute, and an explicit mute wins over everything else.
			if (track.IsSolo) return false;
			if (track.IsMute) return true;
			bool anySolo = false;
			for (ulong i = 0; i < sequence.NumTrack; ++i)
			{
				var tr = sequence.GetTrack(i);
				if(tr != null && !tr.Equals(track))
				{
					if (tr.IsSolo)
					{
						anySolo = true;
						break;
					}
				}
			}
			// A track that is neither solo nor muted is silenced when any other track is soloed.
			return anySolo;
		}

		/// <summary>
		/// 指定したパートのミックスダウン
		/// </summary>
		public void ExecuteAudioMixdownPart(WIVSMPart part, string mixdownFilePath, AudioMixdownOutputInfo output)
		{
			var sequence = GetSequence();
			if (sequence == null) return;
			if (!sequence.Contains(part.Parent)) return; // シーケンスにTrackやPartがないものだった場合
			// Only parts with an audio placement can be mixed down, because the render is chosen
			// by placement key.
			var key = _apm.UserKeyFrom(part);
			if (key == int.MinValue) return;

			// 全トラック全パートのエフェクトを無効
			// 指定したパート関連の音声のみミックスダウン
			SetBypassAudioEffectBlock(App.EffectEngine.MasterBlock);
			ulong num_track_block = App.EffectEngine.NumTrackBlock;
			for (ulong trackIndex = 0; trackIndex < num_track_block; ++trackIndex)
				SetBypassAudioEffectBlock(App.EffectEngine.TrackBlockFrom(trackIndex));

			// 音声バスの指定
			uint busno = (uint)sequence.IndexOf(part.Parent);
			// Only the part's track bus stays enabled.
			SelectMixerInputEnabled(busno);

			AudioMixdownProgressDlg progressDlg = new AudioMixdownProgressDlg(1)
			{
				Owner = System.Windows.Application.Current.MainWindow,
				DataContext = this,
				MixdownProgress = ProgressAudioMixdown,
				MixdownCompletion = CompleteAudioMixdownPart,
			};

			short err = 0;
			// Entering Part mode immediately applies default volume and pan, provided observing is
			// on, and PrepareAudio skips automation for the rest of the render.
			err = SetMixdownModeKind(MixdownModeKind.Part);
			if (err == 0)
			{
				_audioMixdownOutputInfo = output;

				// 出力情報でバイパスが指定されている場合は全エフェクトをバイパスする
				SetAudioEffectBypassAll(true);

				_vecMixdownProgress = progressDlg.CallbackMixdownProgress;
				_vecMixdownCompletion = progressDlg.CallbackMixdownCompletion;
				// The placement key limits the render to this part's audio.
				err = VECMixdownToFile(mixdownFilePath, key, IntPtr.Zero, _vecMixdownProgress, _vecMixdownCompletion);
			}

			// 何かしらの理由でミックスダウンできなかった時
			if (err != 0)
			{
				SetAudioEffectBypassAll(false);
				// The completion handler is reused on failure because it undoes the mode,
				// per-effect bypass and bus enables.
				CompleteAudioMixdownPart(false);
				var mes = Resources.MsgBox_AudioMixdown_FailedMixdownPart + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
				return;
			}

			if (progressDlg != null && !progressDlg.Iscompleted)
			{
				progressDlg.ShowDialog();
			}

			SetAudioEffectBypassAll(false);
		}

		/// <summary>
		/// パートのミックスダウンが完了したとき
		/// </summary>
		private void CompleteAudioMixdownPart(bool success)
		{
			// As in CompleteAudioMixdown, the success flag is ignored and the mode is reset either
			// way.
			var err = SetMixdownModeKind(MixdownModeKind.NotMixdownMode);

			if (err != 0)
			{
				var mes = Resources.MsgBox_AudioMixdown_FailedMixdownPart + string.Format("[{0}]", err);
				MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, mes);
				return;
			}

			var sequence = GetSequence();
			if (sequence == null) return;
			RestoreBypassAudioEffectBlock(sequence.EffectManager, App.EffectEngine.MasterBlock);
			// Effect track blocks are matched to sequence tracks by index, and each track's bypass
			// states come from its own effect manager.
			ulong num_track = App.EffectEngine.NumTrackBlock;
			for (ulong trackIndex = 0; trackIndex < num_track; ++trackIndex)
			{
				var track = sequence.GetTrack(trackIndex);
				RestoreBypassAudioEffectBlock(track.EffectManager, App.EffectEngine.TrackBlockFrom(trackIndex));

				// Bus enables are rebuilt from mute and solo, undoing the single-bus selection.
				SetMixerInputEnabled((uint)trackIndex, !IsMute(track));
			}
		}

		/// <summary>
		/// ミックスダウンモードのタイプを設定する
		/// </summary>
		private short SetMixdownModeKind(MixdownModeKind kind)
		{
			// The kind is stored first because SettingExternalBus reads it through IsMixdownMode.
			_mixdownModeKind = kind;
			// Clearing effect processing memory keeps audio from a previous pass from leaking into
			// the next render.
			App.EffectEngine.ClearProcessMemory();
			if(_mixdownModeKind == MixdownModeKind.Part)
			{
				// In Part mode, faders and pans are forced to defaults at tick zero, provided
				// observing is on.
				AutomationObservingIdle(VSMAbsTick.Zero);
			}
			SettingExternalBus();
			var mode = _mixdownModeKind != MixdownModeKind.NotMixdownMode ? 1 : 0;
			// The engine only knows mixdown on or off (1 or 0); the kind itself is tracked here.
			// The engine's status code is returned.
			return VECSetMixdownMode((short)mode);
		}

		private void SettingExternalBus()
		{
			var sequence = GetSequence();
			if (sequence == null) return;

			ulong n_tracks = sequence.NumTrack;
			for (ulong busno = 0; busno < n_tracks; ++busno)
			{
				// Same 127-bus cap as SetupAudioBus; stopping here skips the engine update for an
				// oversized sequence.
				if (busno >= 127) return;
				WIVSMTrack track = sequence.GetTrack(busno);
				if (track == null) return;

				_veBusInfo.extbus[busno].busno = (uint)busno;
				// During any mixdown every track is routed to external bus 0; otherwise each goes
				// back to its own bus.
				_veBusInfo.extbus[busno].extbusno = IsMixdownMode ? _masterExternalBusNo : track.GetBusNo();
			}

			_veBusInfo.extbuscount = (uint)n_tracks;
			VECSetBusInfo(_veBusInfo);
		}

		/// <summary>ミックスダウン出力情報でバイパスが指定されている場合に全エフェクトのバイパスを切り替える</summary>
		private void SetAudioEffectBypassAll(bool bypass)
		{
			// Acts only when the current output info requests bypass and the engine state differs,
			// so a null output info changes nothing.
			if ((_audioMixdownOutputInfo?.IsAudioEffectBypass ?? false) && App.EffectEngine.IsBypassAll != bypass)
			{
				App.EffectEngine.SetBypassAll(bypass);
			}
		}

		/// <summary>エフェクトにバイパス設定</summary>
		private void SetBypassAudioEffectBlock(WEffectBlock block)
		{
			if (block == null) return;
			ulong n_effect = block.NumEffect;
			for (ulong effectIndex = 0; effectIndex < n_effect; ++effectIndex)
			{
				var controller = block.EffectControllerAt(effectIndex);
				if (controller == null) continue;
				var guid = controller.EffectGUID;
				if (guid == null) continue;
				// Each effect is bypassed by its GUID; effects without a controller or GUID are
				// skipped.
				block.SetBypass(guid, true);
			}
		}

		/// <summary>バイパスした設定を元に戻す用</summary>
		private void RestoreBypassAudioEffectBlock(WIVSMEffectManager manager, WEffectBlock block)
		{
			if(manager == null || block == null)
				return;

			ulong n_effect = manager.NumAudioEffect;
			for (ulong effectIndex = 0; effectIndex < n_effect; ++effectIndex)
			{
				var controller = manager.GetAudioEffect(effectIndex);
				if (controller == null) continue;
				var guid = controller.Id;
				if (guid == null) continue;
				// Bypass flags are restored from the effect manager's saved state, matched by
				// effect id, so effects the user had bypassed stay bypassed.
				block.SetBypass(guid, controller.IsBypassed);
			}
		}

		/// <summary>指定したバス番以外のバス使用を無効</summary>
		private void SelectMixerInputEnabled(uint busNo)
		{
			WIVSMSequence sequence = GetSequence();
			if (sequence == null) return;

			// 指定トラック番以外の音声を無音にする
			ulong n_tracks = sequence.NumTrack;
			for (ulong i = 0; i < n_tracks; ++i)
			{
				// Enables exactly one input bus; for example, busNo 2 with four tracks leaves only
				// input 2 enabled.
				bool enable = (uint)i == busNo;
				SetMixerInputEnabled((uint)i, enable);
			}
		}

		/// <summary>各トラックのミュート状態に合わせてバス使用を元に戻す</summary>
		private void RestoreMixerInputEnabled()
		{
			WIVSMSequence sequence = GetSequence();
			if (sequence == null) return;

			ulong n_tracks = sequence.NumTrack;
			for (ulong i = 0; i < n_tracks; ++i)
			{
				var track = sequence.GetTrack(i);
				// Each bus is enabled unless mute or solo rules silence its track.
				SetMixerInputEnabled((uint)i, !IsMute(track));
			}
		}
		
		public bool MakeAuditionAndClipAudioFile(WIVSMPart part, string pathEffect, string pathNoEffect = null)
		{
			var sequence = GetSequence();
			if (sequence == null) return false;
			if (!sequence.Contains(part.Parent)) return false; // シーケンスにTrackやPartがないものだった場合
			if (string.IsNullOrEmpty(pathEffect)) return false;

			var key = _apm.UserKeyFrom(part);
			if (key == int.MinValue) return false;

			// 全トラック全パートのエフェクトを無効
			// 指定したパート関連の音声のみミックスダウン
			SetBypassAudioEffectBlock(App.EffectEngine.MasterBlock);
			ulong num_track_block = App.EffectEngine.NumTrackBlock;
			for (ulong trackIndex = 0; trackIndex < num_track_block; ++trackIndex)
				SetBypassAudioEffectBlock(App.EffectEngine.TrackBlockFrom(trackIndex));

			// One render entry is always queued, with effects on. A second entry with global
			// bypass on is added only when pathNoEffect is given.
			_auditionInfos = new List<VEPartMixdownInfo>();

			// 指定のあるパスをエフェクト付きにする
			_auditionInfos.Add(new VEPartMixdownInfo(part, key, false, pathEffect));
			// 指定のあるパスをエフェクトなしにする場合
			if (pathNoEffect != null)
				_auditionInfos.Add(new VEPartMixdownInfo(part, key, true, pathNoEffect));

			// No progress callback is given, so MixdownProgress is not updated during audition
			// renders.
			_auditionMixdownProgressDlg = new AudioMixdownProgressDlg(_auditionInfos.Count)
			{
				Owner = System.Windows.Application.Current.MainWindow,
				DataContext = this,
				// プログレスバーが動かないようにダミー
				MixdownProgress = null,
				MixdownCompletion = CompleteAuditionAndClipAudioFile
			};

			// Returns false before the bus selection and render when the engine refuses mixdown
			// mode.
			if (SetMixdownModeKind(MixdownModeKind.Part) != 0)
				return false;

			{
				uint busno = 0;
				// If the track index lookup throws, bus 0 is used.
				try { busno = (uint)sequence.IndexOf(part.Parent); } catch (Exception) { }
				SelectMixerInputEnabled(busno);
			}
			// ミックスダウンを実行
			bool ret = ExecuteMakeAuditionAndClipAudioFile();

			// When the first render cannot start, the completion handler restores mode, bypass and
			// buses before false is returned.
			if (ret == false)
			{
				CompleteAuditionAndClipAudioFile(false);
				return false;
			}

			ret = false;
			if (_auditionMixdownProgressDlg != null)
			{
				if (!_auditionMixdownProgressDlg.Iscompleted)
				{
					try
					{
						// The dialog result becomes the return value; an InvalidOperationException
						// from ShowDialog counts as failure.
						ret = (bool)_auditionMixdownProgressDlg.ShowDialog();
					}
					catch (InvalidOperationException)
					{
						ret = false;
					}
				}
				else
				{
					// A render that finished before the dialog could be shown counts as success.
					ret = true;
				}
			}
			return ret;
		}

		AudioMixdownProgressDlg _auditionMixdownProgressDlg;
		private List<VEPartMixdownInfo> _auditionInfos;

		bool ExecuteMakeAuditionAndClipAudioFile()
		{
			if (_auditionInfos == null) return false;
			var info = _auditionInfos.FirstOrDefault();
			if (info == null) return false;
			// Global effect bypass is switched to match the entry, so the with-effects and
			// without-effects files differ only in effect processing.
			if (App.EffectEngine.IsBypassAll != info.bypassEffect)
			{
				App.EffectEngine.SetBypassAll(info.bypassEffect);
			}
			_vecMixdownProgress = _auditionMixdownProgressDlg.CallbackMixdownProgress;
			_vecMixdownCompletion = _auditionMixdownProgressDlg.CallbackMixdownCompletion;
			// True means only that the engine accepted the render; the outcome comes later through
			// the completion callback.
			var ret = VECMixdownToFile(info.path, info.userkey, IntPtr.Zero, _vecMixdownProgress, _vecMixdownCompletion) == 0;
			return ret;
		}

		private void CompleteAuditionAndClipAudioFile(bool success)
		{
			if (_auditionInfos == null) return;
			var firstInfo = _auditionInfos.FirstOrDefault();
			if (firstInfo == null) return;
			// The finished entry is removed first, so the next call to
			// ExecuteMakeAuditionAndClipAudioFile picks up the following one.
			_auditionInfos.RemoveAt(0);
			if (success == false)
			{
				_auditionMixdownProgressDlg?.ForceClose();
			}
			// 他のMixdownファイルがあるなら次の処理を行う
			else if (_auditionInfos.Count > 0)
			{
				// When the next render starts, cleanup is put off until its completion. If it
				// fails to start, the dialog is closed and cleanup runs now.
				if (ExecuteMakeAuditionAndClipAudioFile()) return;
				_auditionMixdownProgressDlg?.ForceClose();
			}

			// Cleanup turns off global bypass, leaves mixdown mode, restores per-effect bypass
			// from the effect managers and re-enables buses by mute and solo.
			App.EffectEngine.SetBypassAll(false);
			SetMixdownModeKind(MixdownModeKind.NotMixdownMode);
			var sequence = GetSequence();
			if (sequence != null)
			{
				RestoreBypassAudioEffectBlock(sequence.EffectManager, App.EffectEngine.MasterBlock);
				ulong n_track = App.EffectEngine.NumTrackBlock;
				for (ulong trackIndex = 0; trackIndex < n_track; ++trackIndex)
				{
					var track = sequence.GetTrack(trackIndex);
					RestoreBypassAudioEffectBlock(track.EffectManager, App.EffectEngine.TrackBlockFrom(trackIndex));

					SetMixerInputEnabled((uint)trackIndex, !IsMute(track));
				}
			}

			// Fields and delegate references are cleared so that a later audition starts from
			// empty state.
			_auditionMixdownProgressDlg = null;
			_auditionInfos = null;
			_vecMixdownProgress = null;
			_vecMixdownCompletion = null;
		}
		#endregion

		/// <summary>
		/// オーディオエンジンを生成して初期化する
		/// </summary>
		public AudioEngine(eVEAudioEngineConnectMode connectMode, Window window)
		{
			// Both managers must exist before InitializeAudioEngine, which uses the device manager
			// and expects the placement manager for later bus setup.
			_apm = new AudioPlacementManager();
			adm = new AudioDeviceManager();
			InitializeAudioEngine(connectMode, window);
		}
		~AudioEngine()
		{
			// A safety net for instances that were never disposed; it runs on the finalizer
			// thread, so the hidden window close is queued to its dispatcher.
			this.TerminateAudioEngine();
		}
		public void Dispose()
		{
			// The managers are released first; later calls to methods that use them will fail.
			adm = null;
			_apm = null;
			TerminateAudioEngine();
			// Suppressing finalization stops the engine from being terminated a second time by the
			// finalizer.
			System.GC.SuppressFinalize(this);
		}
		#region GuideAudio
		/// <summary>
		/// エンジンが演奏状態を見る
		/// </summary>
		void GuideAudio(IntPtr ptr, long frameIndex, uint frameCount)
		{
			// Engine-thread callback for each block. GuideSync is held for the whole pass, so
			// queueing and stopping guides wait until the block is done.
			lock (GuideSync)
			{
				if ((GuideWaveList != null) && (GuideWaveList.Count > 0))
				{
					List<GuideWave> byeGuideWaveList = new List<GuideWave>();

					foreach (var guide in GuideWaveList)
					{
						// The frame where a guide first plays is kept in PreservedframeIndex, and
						// render positions are offset from it.
						if (guide.IsStartedPlay == false)
						{
							guide.PreservedframeIndex = frameIndex;// 後でファイルに書き込みに使用する際に、ガイド音の先頭位置を知っておきたい
							guide.IsStartedPlay = true;  // 再生開始を表す
						}
						// The nested lock on the guide is safe because .NET monitors are
						// reentrant, so taking it again below does not deadlock.
						lock (guide.GuideSync)
						{
							// 初回はフレーム時間を取得しておく
							if (guide.FrameIndex == -1)
							{
								guide.FrameIndex = frameIndex;
							}
							// idx is the guide's offset relative to this block; each loop pass
							// moves to the next buffer and advances by frameCount frames.
							long idx = guide.FrameIndex - frameIndex;
							ulong waveNo = 0;
							for (; idx < frameCount; ++waveNo)
							{
								// A guide counts as finished once its buffer index passes its
								// ChannelsCount, and the break leaves the loop for this block.
								if (waveNo >= (ulong)guide.Waves.ChannelsCount)
								{
									lock (guide.GuideSync)
									{
										// 演奏終了
										guide.IsEndedPlay = true;
										break;
									}
								}
								else if (idx > 0)
								{
									// 演奏開始
									// VST演奏なしの場合、指定したバスに出力する
									if ((bool)(ConnectMode == eVEAudioEngineConnectMode.StandAlone)
										|| (bool)(ConnectMode == eVEAudioEngineConnectMode.ReWireSlave)
										|| (bool)(ConnectMode == eVEAudioEngineConnectMode.VSTWithReWire))
									{
										if (guide.Waves.ChannelsCount > (int)waveNo && guide.Waves.ElementsCount > (int)idx)
										{
											// The guide's bus bit is set in the shared mask and
											// sent to the engine before rendering, so the engine
											// mixes that bus.
											if (guide.BusNo < VEBusInfo.maxBus) 
											{
												_veBusInfo.busbits[guide.BusNo >> 5] |= (1u << ((int)(guide.BusNo & 31)));
											}
											VECSetBusInfo(_veBusInfo);

											// 波形を入れる
											VECRenderExtBusFloat((float[])guide.Waves.left[waveNo], (long)guide.PreservedframeIndex + idx, (uint)((idx >= frameCount) ? frameCount : idx), (uint)guide.BusNo);
											// Array != compares references, so the right channel
											// is sent separately only when it is a different array
											// object from the left.
											if (guide.Waves.left[waveNo] != guide.Waves.right[waveNo])
											{
												VECRenderExtBusFloat((float[])guide.Waves.right[waveNo], (long)guide.PreservedframeIndex + idx, (uint)((idx >= frameCount) ? frameCount : idx), (uint)guide.BusNo);
											}
										}
									}
								}

								// 再生フレームを進める
								idx += frameCount;
							}
							// PrepareAudioで演奏フレームを取得して初期化しておく
							guide.FrameIndex = 1;
						}
					}
					// 演奏終わったガイドはリストから消しておく
					foreach (var guide in GuideWaveList)
					{
						if (guide.IsEndedPlay == false)
						{
							byeGuideWaveList.Add(guide);
						}
					}
					GuideWaveList = byeGuideWaveList;
				}
			}
		}
		#endregion
	}
}
