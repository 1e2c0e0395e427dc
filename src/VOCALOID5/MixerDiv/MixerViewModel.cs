/*
 * Sits between the main view model, the sequence model and the two audio engines for the mixer
 * view. Mute, solo and record clicks change track flags, raise change events and push per-track
 * input enables to the audio engine. The main view model's notifications arrive through
 * UpdateViewModelChanged and are re-raised on UpdateViewEvent, which the constructor wires to
 * UpdateView. UpdateView in turn rebuilds or adjusts the audio bus, the effect blocks and a locked
 * table of MIDI parts with their render progress. ConnectUpdateViewModel must be called before any
 * of this flows, and a Sequence notification must arrive before song-position changes are acted
 * on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.AudioEngine.VEC;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    //
    // ViewModel
    //
    public class MixerViewModel : DependencyObject
    {


        # region DependencyProperties

        /// <summary>
        /// Shares the main view model's song-position property through AddOwner, with -1 as this
        /// owner's default value; every change calls OnSongPositionPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(
                typeof(MixerViewModel),
                new PropertyMetadata(
                    (VSMAbsTick)(-1),
                    (d, e) => (d as MixerViewModel).OnSongPositionPropertyChanged(e)
                    )
                );

        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        # endregion


        # region Events

        // MixerView
        public AudioEffect.UpdateAudioEffectDelegate UpdateAudioEffect;
        /// <summary>
        /// Set from the main view model's delegate in ConnectUpdateViewModel.
        /// </summary>
        public UpdateViewModelDelegate UpdateViewModel;
        /// <summary>
        /// Raised once for each track whose mute or solo flag is set here, and for every track by
        /// RefreshMuteSolo after the track list changes.
        /// </summary>
        public event TrackMuteSoloDidChangedEventHandler TrackMuteSoloDidChangedEvent;
        public event TrackRecordingDidChangedEventHandler TrackRecordingDidChangedEvent;

        // MixerViewViewModel
        public event AudioEffectTrackSelectedEventHandler AudioEffectTrackSelectedEvent;
        /// <summary>
        /// UpdateView is subscribed in the constructor, so every notification raised here is also
        /// processed by this class itself.
        /// </summary>
        public event UpdateViewEventHandler UpdateViewEvent;

        # endregion


        //_____________________________________________________________________________________________________________Common
        public MixerViewModel()
        {
            // UpdateView系
            UpdateViewEvent += new UpdateViewEventHandler(this.UpdateView);
        }

        /// <summary>
        /// Links this instance to the main view model so that its notifications reach
        /// UpdateViewModelChanged from here on; a null argument leaves both links unset.
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel mainVM)
        {
            if (mainVM == null) return;

            // The main view model's delegate is taken as it is at the time of this call.
            UpdateViewModel = mainVM.UpdateViewModel;
            mainVM.UpdateViewModelEvent += new UpdateViewModelDelegate(this.UpdateViewModelChanged);
        }


        //_____________________________________________________________________________________________________________MixersViewModel

        public WIVSMSequence Sequence
        {
            // Looked up on every access from the main window's data context, so it follows
            // whichever sequence the main view model currently holds. It is null while there is no
            // main window or the context is not a MainViewModel. Many methods below read it
            // repeatedly inside loops.
            get { return (Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel ? ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence : null; }
        }

        /// <summary>
        /// Same lookup as Sequence, through the main window's data context; null when that context
        /// is not a MainViewModel.
        /// </summary>
        public AutomationCalculator AutomationUI
        {
            get { return (Application.Current?.MainWindow?.DataContext as MainViewModel)?.AutomationUI; }
        }

        /// <summary>
        /// Map guarded by one lock from a MIDI part, keyed by its IntPtr conversion, to its render
        /// progress. A part only gets an entry through Add, which starts it at 0. SetValue ignores
        /// parts that were never added and GetValue reports 0 for them, so renderer callbacks for
        /// unregistered parts have no effect.
        /// </summary>
        private class RenderMidiPartsInfo
        {
            private object _lock = new object();
            /// <summary>
            /// Values are render progress; OnRendererCompleted stores 100, which the part-move
            /// handling reads as fully rendered.
            /// </summary>
            private Dictionary<IntPtr, int> _partsMap = new Dictionary<IntPtr, int>();

            /// <summary>
            /// Adding a part that is already present keeps its current progress rather than
            /// resetting it to 0.
            /// </summary>
            public void Add(WIVSMMidiPart part)
            {
                if (part == null) return;
                lock (_lock)
                {
                    if (!_partsMap.ContainsKey((IntPtr)part))
                    {
                        _partsMap.Add((IntPtr)part, 0);
                    }
                }
            }

            public void Remove(WIVSMMidiPart part)
            {
                if (part == null) return;
                lock (_lock)
                {
                    _partsMap.Remove((IntPtr)part);
                }
            }

            public bool HasPart(WIVSMMidiPart part)
            {
                if (part == null) return false;
                lock (_lock)
                {
                    return _partsMap.ContainsKey((IntPtr)part);
                }
            }

            /// <summary>
            /// Returns 0 both for parts never added and for registered parts that have not
            /// progressed yet.
            /// </summary>
            public int GetValue(WIVSMMidiPart part)
            {
                if (part == null) return 0;
                lock (_lock)
                {
                    if (!_partsMap.ContainsKey((IntPtr)part)) return 0;
                    return _partsMap[(IntPtr)part];
                }
            }

            /// <summary>
            /// Never creates an entry; only Add does.
            /// </summary>
            public void SetValue(WIVSMMidiPart part, int value)
            {
                if (part == null) return;
                lock (_lock)
                {
                    if (_partsMap.ContainsKey((IntPtr)part))
                    {
                        _partsMap[(IntPtr)part] = value;
                    }
                }
            }

            public void RemoveAll()
            {
                lock (_lock)
                {
                    _partsMap.Clear();
                }
            }
        }

        /// <summary>
        /// Filled from the sequence in UpdateView and kept in step with track and part insert and
        /// remove notifications in _UpdateModelView; the renderer callbacks write progress into it.
        /// </summary>
        private RenderMidiPartsInfo _renderMidiParts = new RenderMidiPartsInfo();

        /// <summary>
        /// Toggles the track's effective mute as computed by IsMute, which also counts the muting
        /// caused by another track's solo.
        /// </summary>
        public void MuteButton_Click(WIVSMTrack track)
        {
            if (track == null || Sequence == null) return;

            // Example: tracks A, B, C with B soloed and no flags on A. Clicking mute on A finds A
            // effectively muted and sees B's solo, so it solos A to make it audible alongside B;
            // clearing A's own mute flag would not unmute it.
            if (IsMute(track))
            {
                bool exists_solo_track = false;
                for (ulong i = 0; i < Sequence.NumTrack; ++i)
                {
                    WIVSMTrack t = Sequence.GetTrack(i);
                    if ((t.Equals(track) == false) &&
                        (t.IsSolo == true))
                    {
                        exists_solo_track = true;
                        break;
                    }
                }

                if (exists_solo_track == true)
                {
                    SetSolo(true, track);
                }
                else
                {
                    SetMute(false, track);
                }
            }
            else
            {
                // Muting also clears solo, because IsMute returns false for any soloed track and
                // the mute would otherwise not take effect.
                SetMute(true, track);
                SetSolo(false, track);
            }

            // Track flags alone silence nothing; the mixer inputs are re-sent for every track
            // because one change can alter the effective mute of all the others.
            AudioSendMixerInputEnabled();
        }

        /// <summary>
        /// Only toggles the solo flag; the effective mute of the other tracks follows from IsMute
        /// when the inputs are re-sent.
        /// </summary>
        public void SoloButton_Click(WIVSMTrack track)
        {
            if (track == null) return;

            if (IsSolo(track))
            {
                SetSolo(false, track);
            }
            else
            {
                SetSolo(true, track);
            }

            AudioSendMixerInputEnabled();
        }

        /// <summary>
        /// Toggles MIDI recording on the track, then asks the track editor view model to redraw
        /// that track's recording state; the mixer side is told through
        /// TrackRecordingDidChangedEvent in SetRecording.
        /// </summary>
        public void RecButton_Click(WIVSMTrack track)
        {
            // The track is wrapped as a MIDI track so that its MIDI recording flag can be read and
            // set.
            WIVSMMidiTrack track2 = new WIVSMMidiTrack(track);
            if (track2 == null) return;

            if (IsRecording(track2))
            {
                SetRecording(false, track2);
            }
            else
            {
                SetRecording(true, track2);
            }

            // Reached through the main window's track-editor element; when the window, the element
            // or its view model is missing, the redraw is skipped.
            TrackEditorDiv.TrackEditorViewModel trackEditorVM = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorDiv.TrackEditorViewModel;
            trackEditorVM?.DoUpdateView(this, TrackEditorDiv.UpdateViewTypeFlag.TrackRecordingState, null, track2);
        }


        /// <summary>
        /// Effective mute: a soloed track is never muted, a track with its own mute flag is muted,
        /// and otherwise a track is muted exactly when some other track is soloed. Example: with B
        /// soloed and A carrying no flags, A is muted and B is not. Returns false with no sequence
        /// before touching track; otherwise track must be non-null.
        /// </summary>
        public bool IsMute(WIVSMTrack track)
        {
            if (Sequence == null)
                return false;

            // Solo wins over a set mute flag, so a track that is both soloed and muted counts as
            // audible.
            if (track.IsSolo == true) return false;
            if (track.IsMute == true) return true;

            // Linear scan that stops at the first other soloed track.
            bool exists_solo_track = false;
            for (ulong i = 0; i < Sequence.NumTrack; ++i)
            {
                WIVSMTrack t = Sequence.GetTrack(i);
                if ((t.Equals(track) == false) &&
                    (t.IsSolo == true))
                {
                    exists_solo_track = true;
                    break;
                }
            }

            return (exists_solo_track);
        }

        public bool IsSolo(WIVSMTrack track)
        {
            return (track.IsSolo);
        }

        public bool IsRecording(WIVSMMidiTrack track)
        {
            return (track.IsEnabledMidiRecording);
        }

        /// <summary>
        /// Each setter writes the flag first and then raises its event, so handlers see the new
        /// value.
        /// </summary>
        private void SetMute(bool isMute, WIVSMTrack track)
        {
            track.IsMute = isMute;
            TrackMuteSoloDidChangedEvent?.Invoke(track);
        }

        private void SetSolo(bool isSolo, WIVSMTrack track)
        {
            track.IsSolo = isSolo;
            TrackMuteSoloDidChangedEvent?.Invoke(track);
        }

        private void SetRecording(bool isRecording, WIVSMMidiTrack track)
        {
            track.IsEnabledMidiRecording = isRecording;
            TrackRecordingDidChangedEvent?.Invoke(track);
        }


        /// <summary>
        /// Dispatches the main view model's notifications by kind. UpdateObserver and
        /// RendererObserver hook this class's handlers onto the observer passed as addition, while
        /// the sequence-level kinds re-raise on UpdateViewEvent or forward to the audio-effect
        /// delegate. Unlisted kinds are ignored.
        /// </summary>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserver:
                    WIVSMUpdateObserver observer = addition as WIVSMUpdateObserver;
                    // A missing or wrongly typed update observer is skipped without subscribing.
                    if (observer == null) break;
                    observer.Notified += new UpdateObserverNotifyEventHandler(OnUpdateObserverNotified);

                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UpdateObserver, observer);

                    break;

                case UpdateViewModelKind.RendererObserver:
                    WIVSMRendererObserver rendererObserver = Convenient.CastWithNullCheck<WIVSMRendererObserver>(addition, "更新付加情報が間違っている");
                    // Progress and completion of each rendered MIDI part flow into
                    // _renderMidiParts through these two handlers.
                    rendererObserver.Progressed += new RendererObserverProgressEventHandler(OnRendererProgressed);
                    rendererObserver.Completed += new RendererObserverCompleteEventHandler(OnRendererCompleted);
                    break;

                // A newly loaded sequence re-enables song-position handling, points the
                // audio-effect side at it and triggers the full engine rebuild in UpdateView.
                case UpdateViewModelKind.Sequence:
                    _isClosingSequence = false;

                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.Sequence, Sequence);

                    this.UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence, null, null);
                    break;

                case UpdateViewModelKind.EditedTrackControl:
                    // The addition is passed on as the observer arguments, so _UpdateModelView
                    // handles it exactly like an observer notification.
                    this.UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, addition as UpdateObserverNotifyEventArgs, null);
                    break;

                // While a sequence is closing, song-position changes are ignored and the
                // audio-effect side is given no target effect manager.
                case UpdateViewModelKind.ClosingSequence:
                    _isClosingSequence = true;

                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, null);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Model change notifications are funnelled to UpdateView under the Model flag, where
        /// _UpdateModelView sorts them by object type.
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            this.UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args, null);
        }

        /// <summary>
        /// Progress for parts not registered through Add is dropped by SetValue.
        /// </summary>
        private void OnRendererProgressed(RendererObserverProgressEventArgs args)
        {
            if (args.MidiPart != null)
            {
                _renderMidiParts.SetValue(args.MidiPart, args.Progress);
            }
        }

        /// <summary>
        /// Only registered parts are reported to the audio engine as completed; marking them 100
        /// lets a later move of the part re-place its rendered audio.
        /// </summary>
        private void OnRendererCompleted(RendererObserverCompleteEventArgs args)
        {
            if (args.MidiPart != null && _renderMidiParts.HasPart(args.MidiPart))
            {
                App.AudioEngine.RendererDidCompleteBlock(Sequence, args.MidiPart);

                _renderMidiParts.SetValue(args.MidiPart, 100);
            }
        }

        /// <summary>
        /// Starts true, so song-position changes are ignored until the first Sequence notification
        /// clears it.
        /// </summary>
        private bool _isClosingSequence = true;
        /// <summary>
        /// On each position change while a sequence is open, the automation display is cleared and
        /// the new tick is passed on as the addition of a SongPositon update; UpdateView in this
        /// class has no case for that flag.
        /// </summary>
        private void OnSongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (Sequence == null) return;
            if (_isClosingSequence) return;

            AutomationUI.Clear();

            VSMAbsTick value = (VSMAbsTick)args.NewValue;

            this.UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SongPositon, null, value);
        }

        public object AudioEffectTrackSelector
        {
            get { return GetValue(AudioEffectTrackSelectorProperty); }
            set { SetValue(AudioEffectTrackSelectorProperty, value); }
        }

        /// <summary>
        /// Set to either the sequence or a track to choose whose effect chain the effect UI shows.
        /// </summary>
        public static readonly DependencyProperty AudioEffectTrackSelectorProperty =
            DependencyProperty.Register("AudioEffectTrackSelector", typeof(object), typeof(MixerViewModel),
                new PropertyMetadata(null, (d, e) => (d as MixerViewModel).OnAudioEffectTrackSelectorPropertyChanged(e)));

        /// <summary>
        /// A sequence selects the master effect manager and announces no selected track with null;
        /// a track selects its own effect manager and announces itself. Any other value, including
        /// null, changes nothing.
        /// </summary>
        private void OnAudioEffectTrackSelectorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue is WIVSMSequence)
            {
                WIVSMSequence seq = (WIVSMSequence)(args.NewValue);

                AudioEffectTrackSelectedEvent?.Invoke(null);
                UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, seq.EffectManager);
            }
            else if (args.NewValue is WIVSMTrack)
            {
                WIVSMTrack track = (WIVSMTrack)(args.NewValue);

                AudioEffectTrackSelectedEvent?.Invoke(track);
                UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, track.EffectManager);
            }
        }

        /// <summary>
        /// Handles everything raised on UpdateViewEvent: Sequence rebuilds the engines from
        /// scratch, Model hands off to _UpdateModelView and any other value is ignored.
        /// </summary>
        private void UpdateView(object sender,
                                UpdateViewTypeFlag typeFlags,
                                UpdateObserverNotifyEventArgs observer = null,
                                object addition = null)
        {
            // 更新フラグが空なら何もしない
            if (typeFlags == 0) return;

            // Cases compare the whole value, so a value combining several flags matches none of
            // them.
            switch (typeFlags)
            {
                // Full rebuild for a loaded sequence, in order: clear the render-progress map,
                // build the audio bus, add the master effect block, then for each track its track
                // block and for each of its parts a part block, registering every MIDI part at
                // progress 0. The first failing step throws ApplicationException, and the blocks
                // after it are not created.
                case UpdateViewTypeFlag.Sequence:
                    // オーディオエンジンのオーディオバス情報の作成
                    _renderMidiParts.RemoveAll();
                    if (!App.AudioEngine.SetupAudioBus(Sequence))
                    {
                        throw new System.ApplicationException("オーディオバス情報の作成に失敗");
                    }

                    // オーディオエフェクトエンジンのマスターエフェクトブロックの追加
                    if (!App.EffectEngine.SynchronizeAudioEffect(Sequence))
                    {
                        throw new System.ApplicationException("マスターエフェクトブロックの追加に失敗");
                    }

                    // オーディオエフェクトエンジンのトラックエフェクトブロックの追加
                    for (ulong i = 0, iTrackMax = Sequence.NumTrack; i < iTrackMax; ++i)
                    {
                        WIVSMTrack track = Sequence.GetTrack(i);

                        // オーディオエフェクトエンジンのトラックエフェクトブロックの追加
                        if (!App.EffectEngine.SynchronizeAudioEffect(track))
                        {
                            throw new System.ApplicationException("トラックエフェクトブロックの追加に失敗");
                        }

                        for (ulong j = 0, jPartMax = track.NumParts; j < jPartMax; ++j)
                        {
                            WIVSMPart part = track.GetPart(j);

                            // オーディオエフェクトエンジンのパートエフェクトブロックの追加
                            if (!App.EffectEngine.SynchronizeAudioEffect(part))
                            {
                                throw new System.ApplicationException("パートエフェクトブロックの追加に失敗");
                            }
                            // Only MIDI parts are tracked for render progress; audio parts have no
                            // entry.
                            if (part is WIVSMMidiPart)
                            {
                                _renderMidiParts.Add(part as WIVSMMidiPart);
                            }
                        }
                    }

                    break;

                case UpdateViewTypeFlag.Model:
                    _UpdateModelView(observer, addition);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sorts a model notification by the exact type of the changed objects, then by notify
        /// type, and updates the audio engine and effect engine to match. Every failing engine step
        /// throws ApplicationException and abandons the rest of the notification. observer must be
        /// non-null.
        /// </summary>
        private void _UpdateModelView(UpdateObserverNotifyEventArgs observer, object addition)
        {
            Type type = observer.ObjectsType;


            // シーケンスのテンポモードが変更された
            // シーケンスのグローバルテンポが変更された
            if (type == typeof(WIVSMSequence))
            {
                switch (observer.NotifyType)
                {
                    case VSMNotifyType.DidUpdateTempoMode:
                        TempoChange();
                        break;
                    case VSMNotifyType.DidUpdateGlobalTempo:
                        // A global tempo change only matters while the global tempo is enabled;
                        // otherwise the engines keep their current tempo data.
                        if (Sequence.GlobalTempo.IsEnabled)
                        {
                            TempoChange();
                        }
                        break;
                    default:
                        break;
                }
            }

            // テンポ情報が挿入された
            // テンポ情報が削除された
            // テンポ情報の位置が変更された
            // テンポ情報の値が変更された
            else if (type == typeof(WIVSMTempo))
            {
                // Any insert, removal, move or value edit of a tempo point rebuilds the
                // tempo-dependent blocks.
                switch (observer.NotifyType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUpdatePos:
                    case VSMNotifyType.DidUpdateValue:
                        TempoChange();
                        break;
                    default:
                        break;
                }
            }

            // トラックが追加された
            // トラックが削除された
            // トラックの順番が移動した
            else if (type == typeof(WIVSMMidiTrack) || type == typeof(WIVSMAudioTrack))
            {
                switch (observer.NotifyType)
                {
                    // Inserted tracks first get their track and part effect blocks and have their
                    // MIDI parts registered. The track blocks are then reordered only when the
                    // effect engine holds exactly as many track blocks as the sequence has tracks.
                    // After that the audio bus is rebuilt, and mixer inputs and recording states
                    // are re-sent because track indices have shifted.
                    case VSMNotifyType.DidInsert:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMTrack track = item as WIVSMTrack;
                            if (track != null)
                            {
                                // オーディオエフェクトエンジンのトラックエフェクトブロックの追加
                                if (!App.EffectEngine.SynchronizeAudioEffect(track))
                                {
                                    throw new System.ApplicationException("トラックエフェクトブロックの追加に失敗");
                                }
                                for (ulong j = 0, jPartMax = track.NumParts; j < jPartMax; ++j)
                                {
                                    WIVSMPart part = track.GetPart(j);
                                    // オーディオエフェクトエンジンのパートエフェクトブロックの追加
                                    if (!App.EffectEngine.SynchronizeAudioEffect(part))
                                    {
                                        throw new System.ApplicationException("パートエフェクトブロックの追加に失敗");
                                    }
                                    if (part is WIVSMMidiPart)
                                    {
                                        _renderMidiParts.Add(part as WIVSMMidiPart);
                                    }
                                }
                            }
                        }

                        // オーディオエフェクトエンジンのトラックエフェクトブロックの移動
                        if (App.EffectEngine.NumTrackBlock == Sequence.NumTrack && !App.EffectEngine.MoveTrackBlock(this.Sequence))
                        {
                            throw new System.ApplicationException("トラックエフェクトブロックの移動に失敗");
                        }

                        // オーディオエンジンのオーディオバス情報の作成
                        if (!App.AudioEngine.SetupAudioBus(Sequence))
                        {
                            throw new System.ApplicationException("オーディオバス情報の作成に失敗");
                        }

                        RefreshMuteSolo();
                        RefreshRecording();
                        break;
                    // A track reorder updates the existing bus rather than rebuilding it, moves
                    // the effect blocks into the new order and re-sends the index-based mixer
                    // inputs.
                    case VSMNotifyType.DidUpdatePos:
                        // オーディオエンジンのオーディオバス情報の更新
                        if (!App.AudioEngine.UpdateAudioBus(Sequence))
                        {
                            throw new System.ApplicationException("オーディオバス情報の更新に失敗");
                        }

                        // オーディオエフェクトエンジンのトラックエフェクトブロックの移動
                        if (!App.EffectEngine.MoveTrackBlock(this.Sequence))
                        {
                            throw new System.ApplicationException("トラックエフェクトブロックの移動に失敗");
                        }

                        RefreshMuteSolo();
                        RefreshRecording();
                        break;
                    // Removed tracks lose their track effect block and their MIDI parts leave the
                    // render map before the bus is rebuilt from the remaining tracks.
                    case VSMNotifyType.DidRemove:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMTrack track = item as WIVSMTrack;
                            if (track != null)
                            {
                                // オーディオエフェクトエンジンのトラックエフェクトブロックの削除
                                if (!App.EffectEngine.RemoveTrackBlock(track))
                                {
                                    throw new System.ApplicationException("トラックエフェクトブロックの削除に失敗");
                                }
                                // Only MIDI tracks have parts registered in the render map.
                                if (track is WIVSMMidiTrack)
                                {
                                    WIVSMMidiTrack midiTrack = track as WIVSMMidiTrack;
                                    for (ulong j = 0, jPartMax = midiTrack.NumParts; j < jPartMax; ++j)
                                    {
                                        var part = midiTrack.GetPart(j);
                                        _renderMidiParts.Remove(part);
                                    }
                                }
                            }
                        }

                        // オーディオエンジンのオーディオバス情報の作成
                        if (!App.AudioEngine.SetupAudioBus(Sequence))
                        {
                            throw new System.ApplicationException("オーディオバス情報の作成に失敗");
                        }

                        RefreshMuteSolo();
                        RefreshRecording();
                        break;
                    default:
                        break;
                }
            }
            // パートが追加された
            // パートが削除された
            // パートの位置が変更された
            // パートの長さが変更された
            // パートの波形ファイルが変更された
            // パートの値が変更された
            // パートの名前が変更された
            // パートの色が変更された
            else if (type == typeof(WIVSMMidiPart) || type == typeof(WIVSMAudioPart))
            {
                switch (observer.NotifyType)
                {
                    // Value, name and colour changes need no engine update.
                    case VSMNotifyType.DidUpdateValue:
                    case VSMNotifyType.DidUpdateName:
                    case VSMNotifyType.DidUpdateColor:
                        break;
                    // Inserted MIDI parts are registered at progress 0 and audio parts get an
                    // audio block, each before its part effect block is added.
                    case VSMNotifyType.DidInsert:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMPart part = item as WIVSMPart;
                            if (part != null)
                            {
                                switch (part.Type)
                                {
                                    case VSMPartType.Midi:
                                        _renderMidiParts.Add(part as WIVSMMidiPart);
                                        break;
                                    case VSMPartType.Audio:
                                        App.AudioEngine.PartDidInsertBlock(Sequence, part);
                                        break;
                                    default:
                                        // Skips to the next object, so part types other than MIDI
                                        // and audio get no effect block.
                                        continue;
                                }
                                // オーディオエフェクトエンジンのパートエフェクトブロックの追加
                                if (!App.EffectEngine.SynchronizeAudioEffect(part))
                                {
                                    throw new System.ApplicationException("パートエフェクトブロックの追加に失敗");
                                }
                            }
                        }
                        break;
                    // Removal from the audio engine is attempted for every part type, after which
                    // the part effect block is removed.
                    case VSMNotifyType.DidRemove:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMPart part = item as WIVSMPart;
                            if (part != null)
                            {
                                if (part is WIVSMMidiPart)
                                {
                                    _renderMidiParts.Remove(part as WIVSMMidiPart);
                                }

                                App.AudioEngine.PartDidRemoveBlock(part);
                                // オーディオエフェクトエンジンのパートエフェクトブロックの削除
                                if (!App.EffectEngine.RemovePartBlock(part))
                                {
                                    throw new System.ApplicationException("パートエフェクトブロックの削除に失敗");
                                }
                            }
                        }
                        break;
                    // Moving a registered MIDI part re-places its audio: the old placement is
                    // removed and, only if rendering had reached 100, added again at the part's
                    // new position, so a part still rendering gets no placement here. Audio parts
                    // are moved by the audio engine directly. The part effect block then follows
                    // the move.
                    case VSMNotifyType.DidUpdatePos:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMPart part = item as WIVSMPart;
                            if (part != null)
                            {
                                switch (part.Type)
                                {
                                    case VSMPartType.Midi:
                                        WIVSMMidiPart midiPart = part as WIVSMMidiPart;
                                        if (midiPart == null) continue;
                                        AudioPlacementManager mngr = App.AudioEngine.GetAudioPlacementManager();
                                        if (mngr == null) continue;

                                        if (_renderMidiParts.HasPart(midiPart))
                                        {
                                            int key = mngr.UserKeyFrom(part);
                                            // int.MinValue means the placement manager has no
                                            // entry for this part, so nothing is removed or
                                            // re-added.
                                            if (key != int.MinValue)
                                            {
                                                if (!mngr.RemoveAudioPlacement(key))
                                                {
                                                    // These continue statements also skip MovePartBlock
                                                    // for this part.
                                                    continue;
                                                }

                                                if (_renderMidiParts.GetValue(midiPart) == 100)
                                                {
                                                    if (!mngr.AddAudioPlacement(this.Sequence, part))
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                    case VSMPartType.Audio:
                                        App.AudioEngine.PartUpdatePosBlock(Sequence, part);
                                        break;
                                    default:
                                        continue;
                                }
                                // オーディオエフェクトエンジンのパートエフェクトブロックの移動
                                if (!App.EffectEngine.MovePartBlock(part))
                                {
                                    throw new System.ApplicationException("パートエフェクトブロックの移動に失敗");
                                }
                            }
                        }
                        break;
                    // Length changes resize both the audio block and the part effect block.
                    case VSMNotifyType.DidUpdateDuration:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMPart part = item as WIVSMPart;
                            if (part != null)
                            {
                                App.AudioEngine.PartUpdateDurationBlock(Sequence, part);
                                // オーディオエフェクトエンジンのパートエフェクトブロックの長さ変更
                                if (!App.EffectEngine.ResizePartBlock(part))
                                {
                                    throw new System.ApplicationException("パートエフェクトブロックの長さ変更に失敗");
                                }
                            }
                        }
                        break;
                    // Only audio parts carry a wave file; other objects are skipped.
                    case VSMNotifyType.DidUpdateWaveFile:
                        foreach (var item in observer.Objects)
                        {
                            WIVSMAudioPart part = item as WIVSMAudioPart;
                            if (part != null)
                            {
                                App.AudioEngine.PartUpdateWaveFile(Sequence, part);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Enables each mixer input whose track is not effectively muted. Mixer input numbers are
        /// track indices, so this has to run again whenever the track order changes. Example:
        /// tracks A, B, C with B soloed give input 0 off, 1 on and 2 off.
        /// </summary>
        private void AudioSendMixerInputEnabled()
        {
            if (Sequence == null) return;

            for (ulong i = 0, max = Sequence.NumTrack; i < max; ++i)
            {
                WIVSMTrack track = Sequence.GetTrack(i);

                if (track != null)
                {
                    int idx = (int)i;
                    App.AudioEngine.SetMixerInputEnabled((uint)idx, !IsMute(track));
                }
            }
        }

        /// <summary>
        /// Re-sends the mixer inputs and then raises the mute/solo event for every track, so views
        /// redraw all of them after the track list changes.
        /// </summary>
        private void RefreshMuteSolo()
        {
            if (Sequence != null)
            {
                //ミュート・ソロの状態に応じて一括入出力設定を行う
                AudioSendMixerInputEnabled();
                foreach (var item in Sequence.Tracks)
                {
                    if (item != null)
                    {
                        TrackMuteSoloDidChangedEvent?.Invoke(item);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the recording event for every track, each wrapped as a MIDI track as in
        /// RecButton_Click.
        /// </summary>
        private void RefreshRecording()
        {
            if (Sequence != null)
            {
                foreach (var item in Sequence.Tracks)
                {
                    var track = new WIVSMMidiTrack(item);
                    if (track != null)
                    {
                        TrackRecordingDidChangedEvent?.Invoke(track);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds everything that depends on tempo, in order: the audio engine's part blocks, its
        /// part effect blocks, the effect engine's tempo info and finally the loop range. Each
        /// failure throws ApplicationException.
        /// </summary>
        private void TempoChange()
        {
            if (App.AudioEngine == null) throw new System.ApplicationException("AudioEngine is null.");
            if (!App.AudioEngine.TempoChangePartBlock(Sequence))
            {
                throw new System.ApplicationException("TempoChangePartBlockに失敗");
            }
            if (!App.AudioEngine.TempoChangePartEffectBlock(Sequence))
            {
                throw new System.ApplicationException("TempoChangePartEffectBlockに失敗");
            }

            if (App.EffectEngine == null) throw new System.ApplicationException("EffectEngine is null.");
            // テンポが変わったときはエフェクトエンジンのテンポ情報も変更
            if (!App.EffectEngine.RecreateTempoInfo(this.Sequence))
            {
                throw new System.ApplicationException("エフェクトエンジンのテンポ情報の更新に失敗した");
            }
            var audioEngine = App.AudioEngine;
            // The loop range is re-sent on a tempo change except when the engine is connected in
            // VST mode.
            if (audioEngine != null && audioEngine.ConnectMode != eVEAudioEngineConnectMode.VST)
            {
                audioEngine.VESetLoopRange(Sequence, Sequence.LoopRange);
            }
        }

    }
}
