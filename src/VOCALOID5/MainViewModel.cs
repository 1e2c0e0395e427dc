/*
 * Acts as the main window's view model: it keeps the open sequence and its clipboard, update
 * observer and renderer observer, and exposes theme, scrolling, repeat, song-position and
 * track-visibility state as dependency properties together with the file, import, join, mixdown
 * and normalize commands. Change callbacks and helper methods report through the UpdateViewModel
 * delegate, which the constructor routes to UpdateViewModelEvent, whose first handler
 * UpdateViewModelChanged turns some kinds into UpdateViewEvent redraw requests. Initialize must
 * run once before SetupVMSequence, because it creates the observers and attaches the
 * renderer-timer handler that SetupVMSequence registers and starts. TeardownVMSequence undoes the
 * per-sequence setup before another sequence is set up, and Terminate releases what Initialize
 * created. A 50 ms dispatcher timer and a shared flag drain renderer notifications while a
 * sequence is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Ralleria.VOCALOID.AudioEngine.VEC;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;
using System.Windows.Threading;
using Ralleria.VOCALOID.WOR;
using System.IO;
using Microsoft.Win32;
using MetroRadiance.UI;
using System.Windows.Interop;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// MainWindow の View Model
    /// </summary>
    public class MainViewModel : DependencyObject
    {
        // デリゲート
        public UpdateViewModelDelegate UpdateViewModel;

        #region ゲッター/セッター

        /// <summary>
        /// キー数を取得します。
        /// </summary>
        public static int MaxKeyCount { get { return _maxKeyCount; } }
        /// <summary>
        /// Key numbers run from MinKeyNumber 0 to MaxKeyNumber 127 inclusive, which is why the key
        /// count is 128 and not 127.
        /// </summary>
        private const int _maxKeyCount = 128;
        public static int MinKeyNumber { get { return _minKeyNumber; } }
        private const int _minKeyNumber = 0;
        public static int MaxKeyNumber { get { return _maxKeyNumber; } }
        private const int _maxKeyNumber = 127;

        /// <summary>
        /// トラックの最大本数を取得します。
        /// </summary>
        public const int _maxNumTrack = 32;

        /// <summary>
        /// Undo の最大回数を取得します。
        /// </summary>
        public const int _maxUndoCount = 0;

        /// <summary>
        /// アクティブトラック
        /// </summary>
        public static readonly DependencyProperty ActiveTrackProperty =
            DependencyProperty.Register(
                "ActiveTrack", typeof(WIVSMTrack), typeof(MainViewModel),
                new PropertyMetadata(null, (d, e0) =>
                {
                    // The notification carries no payload (addition is null), so listeners must
                    // read ActiveTrack themselves; the as-cast and the null-conditional calls make
                    // the callback a no-op if the delegate was never assigned.
                    MainViewModel vm = d as MainViewModel;
                    vm?.UpdateViewModel?.Invoke(UpdateViewModelKind.ActiveTrack, null);
                })
            );

        /// <summary>
        /// Setting this property fires the callback above, so every assignment, including the
        /// wrapper objects created in SetActivePartAndTrack and ChangeActivePartAndTrack, sends an
        /// ActiveTrack notification.
        /// </summary>
        public WIVSMTrack ActiveTrack
        {
            get { return (WIVSMTrack)GetValue(ActiveTrackProperty); }
            set { SetValue(ActiveTrackProperty, value); }
        }

        /// <summary>
        /// アクティブパート
        /// </summary>
        public static readonly DependencyProperty ActivePartProperty =
            DependencyProperty.Register(
                    "ActivePart", typeof(WIVSMPart), typeof(MainViewModel),
                    new PropertyMetadata(null, (d, e0) =>
                    {
                        // The partial renderer follows the active part: the outgoing MIDI part
                        // releases its renderer before the incoming MIDI part creates one. Audio
                        // parts and null values skip these calls, and two values that compare
                        // equal under object.Equals leave the renderers untouched.
                        WIVSMPart oldValue = e0.OldValue as WIVSMPart;
                        WIVSMPart newValue = e0.NewValue as WIVSMPart;
                        if (!object.Equals(oldValue, newValue))
                        {
                            if (oldValue != null && oldValue.Type == VSMPartType.Midi)
                            {
                                (oldValue as WIVSMMidiPart)?.DestroyPartialRenderer();
                            }
                            if (newValue != null && newValue.Type == VSMPartType.Midi)
                            {
                                (newValue as WIVSMMidiPart)?.CreatePartialRenderer();
                            }
                        }
                        // Unlike the ActiveTrack callback, the notification here passes the new
                        // part, which is null when the active part is cleared, as its payload.
                        MainViewModel vm = d as MainViewModel;
                        vm?.UpdateViewModel?.Invoke(UpdateViewModelKind.ActivePart, newValue);
                    })
                );

        /// <summary>
        /// Assigning null, as ClearActiveTrackAndPart and TeardownVMSequence do, runs the callback
        /// above, so a MIDI part being replaced always passes through DestroyPartialRenderer.
        /// </summary>
        public WIVSMPart ActivePart
        {
            get { return (WIVSMPart)GetValue(ActivePartProperty); }
            set { SetValue(ActivePartProperty, value); }
        }

        /// <summary>
        /// オーディオダイアログで選択されたトラック情報
        /// </summary>
        private List<AudioMixdownTrackInfo> MixdownTracks { get; set; } = new List<AudioMixdownTrackInfo>();

        /// <summary>
        /// UIオートメーション実装クラス
        /// </summary>
        public AutomationCalculator AutomationUI { get; } = new AutomationCalculator();

        #region コマンド

        /// <summary>
        /// Commands are created empty at construction; InitializeCommand, called from the
        /// constructor, attaches the execute and can-execute delegates, so the bindings get working
        /// commands once the view model exists.
        /// </summary>
        public DelegateCommand AddTrackCommand { private set; get; } = new DelegateCommand();
        public DelegateCommand FileNewCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand FileOpenCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand FileSaveCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand FileSaveAsCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand FileImportCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand ImportTempoAndBeatCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand AppCloseCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand JoinMidiPartsCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand AudioMixdownCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand PartAudioMixdownCommand { private set; get; } = new DelegateCommand();

        public DelegateCommand NormalizeWaveCommand { get; private set; } = new DelegateCommand();

        /// <summary>
        /// 下ゾーンを閉じます。
        /// </summary>
        public DelegateCommand CloseLowerZoneCommand { get; private set; } = new CloseLowerZoneCommand();

        #endregion

        #region DPI

        /// <summary>
        /// Both values start at 96, WPF's device-independent baseline of 96 units per inch, and
        /// keep that value until a caller assigns the monitor's actual DPI.
        /// </summary>
        public double DPIx { get; set; } = 96.0;
        public double DPIy { get; set; } = 96.0;

        #endregion

        // View部を更新するイベント
        public event UpdateViewEventHandler UpdateViewEvent;
        /// <summary>
        /// The observer and addition arguments are optional, so a plain redraw request passes only
        /// the sender and the flags, as UpdateViewModelChanged does for the Sequence kind.
        /// </summary>
        public delegate void UpdateViewEventHandler(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);

        /// <summary>
        /// The constructor assigns this event with "=", so UpdateViewModelChanged is its first
        /// handler and later subscribers added with "+=" receive every kind after it.
        /// </summary>
        public event UpdateViewModelDelegate UpdateViewModelEvent;

        /// <summary>
        /// ダーク テーマを適用
        /// </summary>
        public static readonly DependencyProperty IsDarkThemeProperty =
            DependencyProperty.Register(
                "IsDarkTheme", typeof(bool), typeof(MainViewModel),
                new PropertyMetadata(false, (d, e) =>
                {
                    // The theme switch goes through MetroRadiance's ThemeService, and the choice
                    // is mirrored into the application settings; this callback does not call
                    // Settings.Default.Save, so the value is only persisted when something saves
                    // the settings.
                    if ((bool)e.NewValue)
                    {
                        ThemeService.Current.ChangeTheme(Theme.Dark);
                        Settings.Default.Application_UIIsDarkTheme = true;
                    }
                    else
                    {
                        ThemeService.Current.ChangeTheme(Theme.Light);
                        Settings.Default.Application_UIIsDarkTheme = false;
                    }
                })
            );

        public bool IsDarkTheme
        {
            get { return (bool)GetValue(IsDarkThemeProperty); }
            set { SetValue(IsDarkThemeProperty, value); }
        }

        /// <summary>
        /// 自動スクロールモード
        /// </summary>
        public static readonly DependencyProperty AutoScrollModeProperty =
            DependencyProperty.Register(
                "AutoScrollMode", typeof(AutoScrollMode), typeof(MainViewModel),
                new PropertyMetadata(AutoScrollMode.Off, (d, e) =>
                {
                    // The main window and its editor panes are looked up on every change, and each
                    // step uses null-conditional access, so changing the mode before the window or
                    // a pane exists does nothing.
                    MainWindow win = Application.Current?.MainWindow as MainWindow;
                    // Any mode other than TemporaryOff, Off included, turns auto-scroll back on in
                    // the track viewer, piano roll and parameter viewer; TemporaryOff leaves their
                    // flags as they are.
                    if ((AutoScrollMode)e.NewValue != AutoScrollMode.TemporaryOff)
                    {
                        if (win?.xTrackEditorDiv?.xTrackViewer != null) win.xTrackEditorDiv.xTrackViewer.IsEnableAutoScroll = true;
                        if (win?.xMusicalEditorDiv?.xPianorollViewer != null) win.xMusicalEditorDiv.xPianorollViewer.IsEnableAutoScroll = true;
                        if (win?.xMusicalEditorDiv?.xParameterViewer != null) win.xMusicalEditorDiv.xParameterViewer.IsEnableAutoScroll = true;
                    }
                    // Only the On mode also scrolls the musical editor to the current song
                    // position at once, for example when UpdateViewModelChanged forces On after a
                    // new sequence is loaded.
                    if ((AutoScrollMode)e.NewValue == AutoScrollMode.On)
                    {
                        (win?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel)?.HorizontalScrollWithSongPosition();
                    }
                })
            );

        /// <summary>
        /// ResetAutoScrollMode restores On from TemporaryOff, and a newly loaded sequence also
        /// forces On through UpdateViewModelChanged.
        /// </summary>
        public AutoScrollMode AutoScrollMode
        {
            get { return (AutoScrollMode)GetValue(AutoScrollModeProperty); }
            set { SetValue(AutoScrollModeProperty, value); }
        }

        /// <summary>
        /// リピートを有効にする
        /// </summary>
        public static readonly DependencyProperty IsRepeatPlaybackProperty =
            DependencyProperty.Register(
                "IsRepeatPlayback", typeof(bool), typeof(MainViewModel)
            );

        /// <summary>
        /// This property has no metadata, so it starts as false and has no change callback; readers
        /// have to poll its value.
        /// </summary>
        public bool IsRepeatPlayback
        {
            get { return (bool)GetValue(IsRepeatPlaybackProperty); }
            set { SetValue(IsRepeatPlaybackProperty, value); }
        }

        /// <summary>
        /// リピートを制御します
        /// </summary>
        public static readonly DependencyProperty IsRepeatEnabledProperty =
            DependencyProperty.Register(
                "IsRepeatEnabled", typeof(bool), typeof(MainViewModel), new PropertyMetadata(true)
            );

        /// <summary>
        /// This property defaults to true, and Initialize sets it to false when the audio engine
        /// runs in VST connect mode.
        /// </summary>
        public bool IsRepeatEnabled
        {
            get { return (bool)GetValue(IsRepeatEnabledProperty); }
            set { SetValue(IsRepeatEnabledProperty, value); }
        }

        /// <summary>
        /// シーク位置
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            DependencyProperty.Register(
                "SongPosition", typeof(VSMAbsTick), typeof(MainViewModel),
                    new PropertyMetadata((VSMAbsTick)(-1))// ビューモデルの初期化が遅れて undo メニューがグレー表示にならない為、この値とする!!!
            );

        /// <summary>
        /// This value is written by OnSongPositionProceed during playback and reset to zero by
        /// SetupVMSequence in stand-alone mode; the volume and pan handlers use it to read the
        /// current automation value.
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        /// <summary>
        /// Shows the time-signature, tempo and master tracks (View menu). The state is the
        /// sequence's fold flag; a change redraws the track editor.
        /// </summary>
        public static readonly DependencyProperty IsShowTimeSigTrackProperty =
            DependencyProperty.Register(
                "IsShowTimeSigTrack", typeof(bool), typeof(MainViewModel),
                new PropertyMetadata(true, (d, e) => (d as MainViewModel)?.FoldTrack(
                    sequence => sequence.IsTimeSigTrackFolded = !(bool)e.NewValue, TrackEditorDiv.UpdateViewTypeFlag.TimeSigTrackHeight))
            );

        /// <summary>
        /// When no sequence is loaded, FoldTrack returns early, so the flag changes but nothing is
        /// folded; UpdateViewModelChanged later copies the loaded sequence's fold state back into
        /// these flags.
        /// </summary>
        public bool IsShowTimeSigTrack
        {
            get { return (bool)GetValue(IsShowTimeSigTrackProperty); }
            set { SetValue(IsShowTimeSigTrackProperty, value); }
        }

        /// <summary>
        /// This follows the same pattern as the time-signature track: true means shown, so the
        /// sequence's IsTempoTrackFolded flag receives the negated value and the track editor
        /// redraws the tempo track height.
        /// </summary>
        public static readonly DependencyProperty IsShowTempoTrackProperty =
            DependencyProperty.Register(
                "IsShowTempoTrack", typeof(bool), typeof(MainViewModel),
                new PropertyMetadata(true, (d, e) => (d as MainViewModel)?.FoldTrack(
                    sequence => sequence.IsTempoTrackFolded = !(bool)e.NewValue, TrackEditorDiv.UpdateViewTypeFlag.TempoTrackHeight))
            );

        public bool IsShowTempoTrack
        {
            get { return (bool)GetValue(IsShowTempoTrackProperty); }
            set { SetValue(IsShowTempoTrackProperty, value); }
        }

        /// <summary>
        /// This follows the same pattern again and drives the sequence's IsMasterVolumeTrackFolded
        /// flag and the master track height.
        /// </summary>
        public static readonly DependencyProperty IsShowMasterTrackProperty =
            DependencyProperty.Register(
                "IsShowMasterTrack", typeof(bool), typeof(MainViewModel),
                new PropertyMetadata(true, (d, e) => (d as MainViewModel)?.FoldTrack(
                    sequence => sequence.IsMasterVolumeTrackFolded = !(bool)e.NewValue, TrackEditorDiv.UpdateViewTypeFlag.MasterTrackHeight))
            );

        public bool IsShowMasterTrack
        {
            get { return (bool)GetValue(IsShowMasterTrackProperty); }
            set { SetValue(IsShowMasterTrackProperty, value); }
        }

        /// <summary>
        /// 現在のシーケンス (内部使用)
        /// </summary>
        private VocSequence vocSequence { get; set; }

        /// <summary>
        /// 現在のシーケンス(RO)
        /// </summary>
        public WIVSMSequence Sequence { get => vocSequence?.sequence; }

        /// <summary>
        /// クリップボード
        /// </summary>
        public WIVSMClipboard Clipboard { get; private set; }

        /// <summary>
        /// アップデートオブザーバ
        /// </summary>
        public WIVSMUpdateObserver UpdateObserver { get; private set; }

        /// <summary>
        /// レンダラーオブザーバ
        /// </summary>
        public WIVSMRendererObserver RendererObserver { get; private set; }

        /// <summary>
        /// タイトルバーに表示する(パスをのぞいた)ファイル名
        /// </summary>
        public static readonly DependencyProperty SequenceNameProperty =
            DependencyProperty.Register(
                "SequenceName", typeof(string), typeof(MainViewModel)
            );

        /// <summary>
        /// The CLR wrapper has no setter; UpdateSequenceName writes the dependency property
        /// directly with SetValue, so bindings can only read it.
        /// </summary>
        public string SequenceName
        {
            get { return (string)GetValue(SequenceNameProperty); }
        }

        #endregion

        /// <summary>
        /// レンダラ状態確認タイマ
        /// </summary>
        private DispatcherTimer _timerInvokeRendererObserver = new DispatcherTimer(DispatcherPriority.Send);
        /// <summary>
        /// The timer fires every 50 ms at Send priority, the highest dispatcher priority, so
        /// renderer polling is queued ahead of input and rendering work.
        /// </summary>
        private const double _invervalInvokeRendererObserver = 50.0;                 // [ms]
        /// <summary>
        /// The renderer observer handlers set this flag and the timer loop in Initialize clears and
        /// reads it; both run on the UI thread only if the observer raises its events from inside
        /// Sequence.InvokeRendererObserver.
        /// </summary>
        private bool _isReceivedRendererObserverNotification = false;

        /// <summary>
        /// The UpdateViewModel → UpdateViewModelFunc → UpdateViewModelEvent →
        /// UpdateViewModelChanged chain is built here. UpdateViewModel is a public field, so a
        /// caller that replaces it bypasses the event and its handlers.
        /// </summary>
        public MainViewModel()
        {
            UpdateViewModelEvent = UpdateViewModelChanged;
            UpdateViewModel = UpdateViewModelFunc;

            InitializeCommand();
        }

        /// <summary>
        /// This only forwards to the event, so every notification raised through UpdateViewModel
        /// reaches UpdateViewModelChanged first and then any later subscribers.
        /// </summary>
        private void UpdateViewModelFunc(UpdateViewModelKind kind, object addition = null)
        {
            UpdateViewModelEvent?.Invoke(kind, addition);
        }

        /// <summary>
        /// The fold action receives the current sequence, and the track editor view model is then
        /// asked to redraw the matching track height; without a sequence neither step happens.
        /// </summary>
        private void FoldTrack(Action<WIVSMSequence> fold, TrackEditorDiv.UpdateViewTypeFlag trackHeightFlag)
        {
            if (Sequence == null)
            {
                return;
            }
            fold(Sequence);
            (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?._vm?.DoUpdateView(this, trackHeightFlag);
        }

        /// <summary>
        /// View更新
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Public entry point so that other components can raise a redraw through the same
            // UpdateViewEvent that this view model uses.
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        /// <summary>
        /// ViewModel更新
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="addition"></param>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            // Only the Sequence and ActiveTrack kinds are acted on here. Every other kind, such as
            // Clipboard, UpdateObserver, Initialize, RepeatMarker or ClosingSequence, passes
            // through unchanged and matters only to other subscribers of UpdateViewModelEvent.
            switch (kind)
            {
                case UpdateViewModelKind.Sequence:
                    // A newly loaded sequence always starts with auto-scroll On, which also
                    // scrolls the musical editor to the song position through the AutoScrollMode
                    // callback.
                    AutoScrollMode = AutoScrollMode.On;
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence);
                    if (Sequence != null)
                    {
                        // Copying the sequence's fold flags into the Show properties fires their
                        // callbacks, which write the same fold value back through FoldTrack and
                        // redraw each track height, so the menu state and the editor match the
                        // file.
                        IsShowTimeSigTrack = !Sequence.IsTimeSigTrackFolded;
                        IsShowTempoTrack = !Sequence.IsTempoTrackFolded;
                        IsShowMasterTrack = !Sequence.IsMasterVolumeTrackFolded;
                    }
                    break;

                case UpdateViewModelKind.ActiveTrack:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActiveTrack, null, addition);
                    break;
            }
        }

        /// <summary>
        /// シーク位置の更新処理
        /// </summary>
        /// <param name="time"></param>
        private void OnSongPositionProceed(double time)
        {
            // The engine reports time in seconds, which is multiplied by 1000 for
            // GetTickFromMillisec and measured from tick zero; for example 1.5 s becomes 1500 ms.
            // A negative tick result is clamped to zero.
            if (Sequence == null)
            {
                return;
            }

            VSMAbsTick oldPos = SongPosition;
            VSMAbsTick newPos = (VSMAbsTick)Sequence.GetTickFromMillisec(VSMAbsTick.Zero, time * 1000.0);
            if (newPos < 0)
            {
                newPos = VSMAbsTick.Zero;
            }
            SongPosition = newPos;

            // The sequence's CurrentPosition takes the clamped SongPosition, so the model and the
            // view model hold the same tick.
            Sequence.CurrentPosition = SongPosition;

            // ループ再生が有効且つオートスクロールがオンだった場合、ループの先頭に戻った際に
            // 画面をスクロールするよう指示する
            if (App.AudioEngine.LoopEnabled &&
                AutoScrollMode == AutoScrollMode.On &&
                newPos < oldPos)
            {
                // A position that moves backwards while looping and auto-scroll is On means
                // playback wrapped to the loop start, for example from tick 7680 back to 1920, so
                // the musical editor is scrolled to follow it.
                MainWindow win = Application.Current?.MainWindow as MainWindow;
                MusicalEditorViewModel viewModel = win?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                viewModel?.HorizontalScrollWithSongPosition();
            }
        }

        /// <summary>
        /// アクティブパートを設定する
        /// </summary>
        public void SetActivePartAndTrack(WIVSMPart part)
        {
            // The part must not be null, since its Type is read at once. ActiveTrack is replaced
            // only when the part's parent differs from the current track, and it is set before
            // ActivePart, so the ActivePart notification already sees the matching track. Part
            // types other than MIDI and audio change nothing.
            if (part.Type == VSMPartType.Midi)
            {
                if (!part.Parent.Equals(ActiveTrack))
                {
                    ActiveTrack = new WIVSMMidiTrack(part.Parent);
                }
                ActivePart = part as WIVSMMidiPart;
            }
            else if (part.Type == VSMPartType.Audio)
            {
                if (!part.Parent.Equals(ActiveTrack))
                {
                    ActiveTrack = new WIVSMAudioTrack(part.Parent);
                }
                ActivePart = part as WIVSMAudioPart;
            }
        }

        /// <summary>
        /// 要素選択状態に応じて、アクティブパート/トラックを更新する。
        /// アクティブトラック/アクティブパートに基づきトラックエディタ・編集領域が編集対象として実現される為、
        /// この処理はトラックエディタでの処理を反映させるために実施する。
        /// </summary>
        /// <param name="selectedParts">選択されているパート</param>
        public void ChangeActivePartAndTrack(List<WIVSMPart> selectedParts)
        {
            // The method does nothing until an active track and a sequence exist, so the first
            // selection must go through SetActivePartAndTrack. An empty or null selection clears
            // only ActivePart and keeps the track.
            if (ActiveTrack == null || Sequence == null)
            {
                return;
            }

            if (selectedParts == null || selectedParts.Count <= 0)
            {
                ActivePart = null;
                return;
            }

            // 要素が一つならそのパート
            if (selectedParts.Count == 1)
            {
                // A single selected part becomes active directly, and its track replaces
                // ActiveTrack only when it differs.
                SetActivePartAndTrack(selectedParts[0]);
                return;
            }

            // 現在アクティブなパートが含まれていたら、選択を変更しない。
            WIVSMPart activePart = ActiveTrack.Type == VSMTrackType.Midi ? ActivePart : ActivePart;
            // Contains compares parts with Equals, so a selected wrapper that equals the active
            // part keeps the current choice and no notification is raised.
            if (selectedParts.Contains(activePart))
            {
                return;
            }

            // 要素から上のトラックから先頭のパートを調べる
            WIVSMPart target = null;
            // The earliest part by absolute start tick wins, and a tie goes to the part whose
            // track has the lower index in the sequence. For example, parts at tick 1920 on track
            // 2, tick 1920 on track 0 and tick 960 on track 1 give the tick-960 part; without that
            // one, the tick-1920 part on track 0 wins.
            foreach (WIVSMPart part in selectedParts)
            {
                if (target == null)
                {
                    target = part;
                    continue;
                }

                if (part.AbsPosition.Tick < target.AbsPosition.Tick)
                {
                    target = part;
                    continue;
                }

                if (part.AbsPosition.Tick == target.AbsPosition.Tick &&
                    Sequence.IndexOf(part.Parent) < Sequence.IndexOf(target.Parent))
                {
                    target = part;
                }
            }

            // Unlike SetActivePartAndTrack, both track and part are replaced here with new
            // wrappers even when the track is unchanged, so both notifications fire.
            if (target.Type == VSMPartType.Midi)
            {
                ActiveTrack = new WIVSMMidiTrack(target.Parent);
                ActivePart = new WIVSMMidiPart(target);
            }
            else if (target.Type == VSMPartType.Audio)
            {
                ActiveTrack = new WIVSMAudioTrack(target.Parent);
                ActivePart = new WIVSMAudioPart(target);
            }
        }


        #region 初期化処理

        /// <summary>
        /// 初期化処理(VP)
        /// </summary>
        public bool Initialize()
        {
            // VSTモードへの対応
            var ae = App.AudioEngine;
            // In VST connect mode repeat is disabled through IsRepeatEnabled. The setup steps that
            // follow each throw ApplicationException at the first failure, and objects already
            // created by earlier steps stay assigned.
            if (ae != null && ae.ConnectMode == eVEAudioEngineConnectMode.VST)
            {
                IsRepeatEnabled = false;
            }

            // データべースマネージャにデフォルトシンガーを設定する
            VoiceBank voiceBankDev = GetDefaultVoiceBank();
            if (voiceBankDev == null)
            {
                throw new ApplicationException($"デフォルトボイスの取得に失敗した");
            }

            // SetDefault is called even when GetDefaultVoiceBank has just called it for a changed
            // CompID, so the database manager always ends up with this bank set as default.
            if (!(voiceBankDev.SetDefault()))
            {
                throw new ApplicationException($"データベースマネージャへのデフォルトシンガーの設定に失敗した");
            }

            // クリップボードの初期化
            Clipboard = App.SequenceManager.CreateClipboard();
            if (Clipboard == null)
            {
                throw new ApplicationException($"クリップボードの生成に失敗した");
            }
            // Listeners receive each new object as the addition payload as soon as it exists, in
            // the order clipboard, update observer, renderer observer.
            UpdateViewModel?.Invoke(UpdateViewModelKind.Clipboard, Clipboard);

            // アップデートオブザーバーの生成
            UpdateObserver = new WIVSMUpdateObserver();
            if (UpdateObserver == null)
            {
                throw new ApplicationException("アップデートオブザーバーの生成に失敗した");
            }
            UpdateViewModel?.Invoke(UpdateViewModelKind.UpdateObserver, UpdateObserver);

            // レンダラーオブザーバー
            RendererObserver = new WIVSMRendererObserver();
            if (RendererObserver == null)
            {
                throw new ApplicationException("レンダラーオブザーバーの生成に失敗した");
            }

            // ハンドラはここで登録する
            // イベントの解除は WIVSMRendererObserver クラスで処理する
            RendererObserver.Progressed += (e) =>
            {
                // The progress, completion and cancel events share one handler, which only sets
                // the flag that the timer loop below checks; which event fired makes no difference
                // to the loop.
                RendererDidProgressCompleteCancel(e);
            };
            RendererObserver.Completed += (e) =>
            {
                RendererDidProgressCompleteCancel(e);
            };
            RendererObserver.Canceled += (e) =>
            {
                RendererDidProgressCompleteCancel(e);
            };

            UpdateViewModel?.Invoke(UpdateViewModelKind.RendererObserver, RendererObserver);

            // エフェクトエンジン
            if (App.EffectEngine == null)
            {
                throw new ApplicationException($"エフェクトエンジンが生成されていない");
            }

            // オーディオエンジン
            if (App.AudioEngine == null)
            {
                throw new ApplicationException($"オーディオエンジンが生成されていない");
            }

            // 画面上の各 binding 処理
            UpdateViewModel?.Invoke(UpdateViewModelKind.Initialize, null);

            // シーク位置受信処理
            App.AudioEngine.SongPositionProceeded += OnSongPositionProceed;

            // レンダラ状態通知用タイマ
            _timerInvokeRendererObserver.Interval = TimeSpan.FromMilliseconds(_invervalInvokeRendererObserver);
            // The handler is attached here, but the timer is first started in SetupVMSequence.
            // Each tick clears the flag and asks the sequence to invoke the renderer observer, and
            // repeats while a notification arrived during that call, so notifications that arrive
            // together are handled in one tick instead of one per 50 ms.
            _timerInvokeRendererObserver.Tick += (s, e) =>
            {
                if (Sequence != null && RendererObserver != null)
                {
                    do
                    {
                        _isReceivedRendererObserverNotification = false;
                        Sequence.InvokeRendererObserver();
                    } while (_isReceivedRendererObserverNotification);
                }
            };

            // Any failure surfaces as an exception, so the method returns true whenever it returns
            // at all.
            return true;
        }

        #endregion

        /// <summary>
        /// 終了時処理
        /// </summary>
        public void Terminate()
        {
            // Objects are released in the reverse of their creation order in Initialize: timer,
            // renderer observer, update observer, clipboard. After this the timer field is null,
            // which TeardownVMSequence handles through its null-conditional Stop call.
            _timerInvokeRendererObserver.Stop();
            _timerInvokeRendererObserver = null;

            RendererObserver?.Dispose();
            RendererObserver = null;

            UpdateObserver?.Dispose();
            UpdateObserver = null;

            Clipboard?.Destroy();
            Clipboard = null;
        }

        /// <summary>
        /// VocSequence登録(VP)
        /// </summary>
        /// <param name="vocSequence">シーケンスオブジェクト</param>
        public bool SetupVMSequence(VocSequence vocSequence)
        {
            // The sequence is stored first, because every later step reads it through the Sequence
            // property; clearing the active track and part then releases any partial renderer
            // still held by a part of the previous sequence.
            this.vocSequence = vocSequence;

            // VMシーケンスをビューに送信
            ClearActiveTrackAndPart();

            App.AudioEngine.BeginAudioPlayObserving();     // ここで設定するのは、楽器フォルダ変更時のシーケンス再生成の為


            // The Sequence notification resets auto-scroll and copies the fold flags, and it has
            // to run after vocSequence is stored so that UpdateViewModelChanged sees the new
            // Sequence.
            UpdateViewModel?.Invoke(UpdateViewModelKind.Sequence, Sequence);

            // Only sequences loaded as VPR get the CanExecuteSave predicate; for any other file
            // null is passed as the predicate, and SetupFileSave restores CanExecuteSave later.
            if (vocSequence.isVpr)
            {
                FileSaveCommand.SetCanExecute(CanExecuteSave);
            }
            else
            {
                FileSaveCommand.SetCanExecute(null);
            }

            // エフェクトエンジン初期化
            if (!App.EffectEngine.RecreateTempoInfo(Sequence))
            {
                // Tempo information in the effect engine is rebuilt before the observers are added
                // and before the replace-voice dialog, which needs it when effect blocks are
                // added.
                throw new ApplicationException($"エフェクトエンジンのテンポ情報の更新に失敗した");
            }

            // アップデートオブザーバーの登録
            if (!Sequence.AddUpdateObserver(UpdateObserver))
            {
                throw new ApplicationException("アップデートオブザーバーの追加に失敗した");
            }

            // レンダラーオブザーバーの登録
            if (!Sequence.AddRendererObserver(RendererObserver))
            {
                throw new ApplicationException("レンダラーオブザーバーの追加に失敗した");
            }

            // レンダラ状態通知用タイマ起動
            _timerInvokeRendererObserver.Start();

            // In stand-alone mode the song position and the engine clock both restart at zero; in
            // any other connect mode the engine keeps its own position and pushes it back to the
            // view through UpdateSongPosition.
            if (App.AudioEngine != null && App.AudioEngine.ConnectMode == eVEAudioEngineConnectMode.StandAlone)
            {
                // シーク位置初期化
                SongPosition = VSMAbsTick.Zero;
                App.AudioEngine.CurrentTime = 0.0;
            }
            else
            {
                // エンジンの現在位置を取得して、ビュー送信
                App.AudioEngine.UpdateSongPosition();
            }

            // 非同期レンダリング開始
            Sequence.StartAsyncRendering();    // AudioEngine.EndAudioPlayObserving はここでは行わない


            // 当該処理を此処に配置させないと、採譜ダイアログ表示時等に「プレイラインが見えない or ScrollViewer 等が動くラグがある」等の問題が発生する。
            MainWindow win = Application.Current?.MainWindow as MainWindow;
            win?.ShowLowerZone(LowerZoneKindEnum.Media);

            // 読込んだシーケンスにボイスのインストールされていないパートがある場合、デフォルトボイスを適用するか確認するダイアログを表示する 
            // エフェクトエンジンのテンポ情報を更新した後に(エフェクトブロック追加時にテンポ情報が必要な為)ダイアログ表示する。
            vocSequence.replaceVoiceHelper.ShowReplaceVoices(Application.Current?.MainWindow, this);

            // Audioパートで規定外挙動となるファイルの訴求
            AudioPartHelper audioPartHelper = new AudioPartHelper();
            // Check scans the sequence's audio parts first, and ShowMessage then reports what it
            // found to the user against the main window.
            audioPartHelper.Check(Sequence);
            audioPartHelper.ShowMessage(Application.Current?.MainWindow, this);

            return true;
        }

        /// <summary>
        /// Track is cleared before part; setting ActivePart to null runs its callback, which
        /// destroys the old MIDI part's partial renderer.
        /// </summary>
        private void ClearActiveTrackAndPart()
        {
            ActiveTrack = null;
            ActivePart = null;
        }

        /// <summary>
        /// SetupVMSequence withholds this predicate for sequences not loaded as VPR, and calling
        /// this method re-attaches it.
        /// </summary>
        public void SetupFileSave()
        {
            FileSaveCommand.SetCanExecute(CanExecuteSave);
        }

        public void ImportFile(string filePath, bool isImportTempo, bool isImportTrack)
        {
            bool isVpr = false;
            // The loaded file is kept as a separate sequence; a null result ends the import with
            // an error box, and nothing changes in the current sequence.
            var sequence = VocSequence.LoadSequenceFile(filePath, true, out isVpr);
            if (sequence == null)
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_ImportFile_Load_Error);
                return;
            }

            // The ImportedTempoTimeSig notification is only raised when tempo was requested and
            // the whole import reported no error.
            if (ImportTempoAndTrack(sequence, isImportTempo, isImportTrack))
            {
                if (isImportTempo)
                {
                    UpdateViewModel?.Invoke(UpdateViewModelKind.ImportedTempoTimeSig, null);
                }
            }
        }

        /// <summary>
        /// インポート処理(テンポ/拍子)
        /// </summary>
        /// <param name="sequence"></param>
        private bool ImportTempo(WIVSMSequence importSequence, out string errorMessage)
        {
            // The current sequence keeps only the tempo entries at relative tick 0 and the time
            // signatures at bar 0. Every imported entry at a non-negative position is then
            // duplicated into it, so the first failed removal or duplication stops with an error
            // message and leaves any later entries unprocessed.
            errorMessage = null;

            if (Sequence.NumTempos > 0)
            {
                foreach (WIVSMTempo wivsmTempo in Sequence.Tempos)
                {
                    if (wivsmTempo.RelPosition.Tick != 0)
                    {
                        if (!(Sequence.RemoveTempo(wivsmTempo)))
                        {
                            errorMessage = Resources.MsgBox_Add_Tempo_Error;
                            return false;
                            
                        }
                    }
                }
            }

            foreach (WIVSMTempo wivsmTempo in importSequence.Tempos)
            {
                if (wivsmTempo.RelPosition.Tick >= 0)
                {
                   // Imported tempos at tick 0 are also duplicated onto the position of the tempo
                   // kept above; what happens at that shared position depends on DuplicateTempo.
                   if (Sequence.DuplicateTempo(wivsmTempo.RelPosition, wivsmTempo) == null)
                    {
                        errorMessage = Resources.MsgBox_Add_Tempo_Error;
                        return false;
                    }
                }
            }

            if (Sequence.NumTimeSigs > 0)
            {
                foreach (WIVSMTimeSig wivsmTimeSig in Sequence.TimeSigs)
                {
                    if (wivsmTimeSig.PosBar != 0)
                    {
                        if (!Sequence.RemoveTimeSig(wivsmTimeSig))
                        {
                            errorMessage = Resources.MsgBox_Add_TimeSig_Error;
                            return false;
                        }
                    }
                }
            }

            // Time signatures are placed by bar number rather than tick, and bar 0 entries are
            // handled the same way as tick 0 tempos.
            foreach (WIVSMTimeSig wivsmTimeSig in importSequence.TimeSigs)
            {
                if (wivsmTimeSig.PosBar >= 0)
                {
                    if (Sequence.DuplicateTimeSig(wivsmTimeSig.PosBar, wivsmTimeSig) == null)
                    {
                        errorMessage = Resources.MsgBox_Add_TimeSig_Error;
                        return false;
                    }
                }
            }
            return true;
        }
          

        /// <summary>
        /// トラック
        /// </summary>
        /// <param name="sequence">読込んだシーケンス</param>
        private bool ImportTrack(WIVSMSequence importSequence, out string errorMessage)
        {
            // Each imported track is appended after the last existing track. Reaching MaxNumTrack
            // shows a message and stops the loop without failing, so with 30 of 32 tracks,
            // importing 5 adds the first 2. Voices are checked for MIDI parts before duplication,
            // and one replace-voice helper collects them so that a single dialog is shown at the
            // end.
            errorMessage = null;
            var replaceVoiceHelper = new ReplaceVoiceHelper();
            foreach (var track in importSequence.Tracks)
            {
                if (Sequence.NumTrack == Sequence.MaxNumTrack)
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_CannotMoreTrack_Error);
                    break;
                }

                if (track.Type == VSMTrackType.Midi)
                {
                    var midiTrack = new WIVSMMidiTrack(track);
                    foreach (var part in midiTrack.Parts)
                    {
                        if (replaceVoiceHelper.CheckVoice(part as WIVSMMidiPart) == null)
                        {
                            errorMessage = Resources.MsgBox_Add_Track_Error;
                            return false;
                        }
                    }
                }

                // Passing NumTrack as the index inserts the copy at the end, for example at index
                // 4 when the sequence has 4 tracks.
                var dupTrack = Sequence.DuplicateTrack(Sequence.NumTrack, track);
                if (dupTrack == null)
                {
                    errorMessage = Resources.MsgBox_Add_Track_Error;
                    return false;
                }

                // The duplicated track needs its own effect block before its volume, pan and parts
                // are completed.
                if (App.EffectEngine.SetEffectBlock(dupTrack) == null)
                {
                    errorMessage = Resources.MsgBox_Add_Track_Error;
                    return false;
                }

                // BlankTrack対策 
                // importSequenceを取得時、Volume, Panpotが取得できない場合がある(原因不明)。but VocaloMashに取り込んだ際は大きすぎて聴けない為、ここで修正
                if (dupTrack.NumVolumes == 0)
                {
                    if (dupTrack.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
                    {
                        return false;
                    }
                }
                else
                {
                    // A track whose volume list exists but has no point at relative position 0
                    // also gets a default point there, so every imported track starts with a
                    // defined volume; the panpot block below applies the same rule.
                    if (!dupTrack.Volumes.Any(volume => volume.RelPosition == 0))
                    {
                        if (dupTrack.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
                        {
                            return false;
                        }
                    }
                }

                // BlankTrack対策 
                // importSequenceを取得時、Volume, Panpotが取得できない場合がある(原因不明)。but VocaloMashに取り込んだ際は大きすぎて聴けない為、ここで修正
                if (dupTrack.NumPanpots == 0)
                {
                    if (dupTrack.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
                    {
                        return false;
                    }
                }
                else
                {
                    if (!dupTrack.Panpots.Any(panpot => panpot.RelPosition == 0))
                    {
                        if (dupTrack.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
                        {
                            return false;
                        }
                    }
                }

                // Every part of the copy gets its effect block, and MIDI parts also have their
                // parameters completed by the same helper that checked their voices.
                foreach (var part in dupTrack.Parts)
                {
                    if (App.EffectEngine.SetEffectBlock(part) == null)
                    {
                        errorMessage = part is WIVSMMidiPart ? Resources.MsgBox_Add_MIDIPart_Error : Resources.MsgBox_Add_AudioPart_Error;
                        return false;
                    }
                    if (part is WIVSMMidiPart midiPart)
                    {
                        if (!replaceVoiceHelper.ComplementParameters(midiPart))
                        {
                            return false;
                        }
                    }
                }
            }
            // One dialog covers all voices collected from every imported track, and it is shown
            // only when the loop finished or stopped at the track limit.
            replaceVoiceHelper.ShowReplaceVoices(Application.Current?.MainWindow, this);

            return true;
        }

        /// <summary>
        /// インポート処理
        /// </summary>
        /// <param name="sequence">読込んだシーケンス</param>
        /// <param name="isImportTempo">テンポ適用</param>
        /// <param name="isImportTrack">トラック適用</param>
        private bool ImportTempoAndTrack(WIVSMSequence importSequence, bool isImportTempo, bool isImportTrack)
        {
            // Tracks are imported only when tempo import succeeded or was not requested; both
            // operands are plain bools, so the non-short-circuit & gives the same result as &&.
            string errorMessage = null;
            bool result = true;
            if (isImportTempo)
            {
                result = ImportTempo(importSequence, out errorMessage);
            }

            if (isImportTrack & result) 
            {
                ImportTrack(importSequence, out errorMessage);
            }

            // The imported sequence is closed before the transaction closes. A non-null error
            // message sets the transaction result to false and shows the message, and the method
            // reports success only when no message was produced.
            importSequence?.Close();
            using (Transaction transact = new Transaction(Sequence, true))
            {
                if (errorMessage != null)
                {
                    // データの登録を中止する
                    transact.Result = false;
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, errorMessage);
                }
            }

            return (errorMessage == null);
        }

        /// <summary>
        /// Voice Bankを取得処理(DP)
        /// </summary>
        public VoiceBank GetDefaultVoiceBank()
        {
            // A null CompID setting or no database manager returns null at once. An empty setting
            // skips the lookup and goes straight to the fallback, which returns the first bank
            // found at program 0 across the available bank list.
            if (App.DatabaseManager == null)
            {
                return null;
            }

            string compID = Settings.Default.Application_DefaultVoiceCompID;
            if (compID == null)
            {
                return null;
            }

            VoiceBank voiceBank = null;
            if (compID != string.Empty)
            {
                voiceBank = App.DatabaseManager.GetVoiceBankByCompID(compID);
            }

            // 取得できない場合は、BSPC=0/0 のDefaultVoice を探す
            if (voiceBank == null)
            {
                List<int> bsList = App.DatabaseManager.GetAvailableBSList();
                if (bsList == null)
                {
                    return null;
                }

                for (int i = 0; i < bsList.Count; i++)
                {
                    voiceBank = App.DatabaseManager.GetVoiceBankByBSPC(bsList[i], 0);
                    if (voiceBank != null)
                    {
                        break;
                    }
                }
            }

            // A bank is only accepted when its CompID is non-empty, since that CompID is what gets
            // stored in the settings.
            if (voiceBank == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(voiceBank.CompID))
            {
                return null;
            }

            // CompID が異なれば設定保存し、voiceBankのsetDefault呼び出し
            if (Settings.Default.Application_DefaultVoiceCompID != voiceBank.CompID)
            {
                Settings.Default.Application_DefaultVoiceCompID = voiceBank.CompID;
                Settings.Default.Save();
                if (!voiceBank.SetDefault())
                {
                    return null;
                }
            }
            return voiceBank;
        }

        /// <summary>
        /// リピート位置を変更します。
        /// </summary>
        /// <param name="range"></param>
        public void SetLoopRange(VSMLoopRange range)
        {
            // The audio engine's loop range and the RepeatMarker notification follow only a range
            // that the sequence accepted; a rejected range shows an error and leaves the engine
            // untouched.
            if (Sequence == null) return;

            if (Sequence.SetLoopRange(range))
            {
                // ループ始点・終点のサンプル位置を AE にセットする
                App.AudioEngine.VESetLoopRange(Sequence, range);
                UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
            }
            else
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Set_LoopRange_Error);
            }
        }

        /// <summary>
        /// Audio再生を強制的に停止する
        /// </summary>
        private void ForceStopPlay()
        {
            // Observation ends before anything else, even when the engine is not playing. In VST
            // and VST-with-ReWire modes StopPlay is not called, but the realtime recorder is still
            // cleared while playing, and all audio placements are removed in every mode.
            if (App.AudioEngine == null) return;
            App.AudioEngine.EndAudioPlayObserving(); // VE開放前に必ず無効化しているか確認すること
            if (App.AudioEngine.IsPlaying)
            {
                if (App.AudioEngine.ConnectMode != eVEAudioEngineConnectMode.VST && App.AudioEngine.ConnectMode != eVEAudioEngineConnectMode.VSTWithReWire)
                    App.AudioEngine.StopPlay();
                ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel)?.ClearRealtimeRecorder();
            }

            App.AudioEngine.RemoveAllAudioPlacement();
        }

        public void ClearTemporarySettings()
        {
            // Both editors and their editor modes may be missing, so each reset is
            // null-conditional; quantize settings and mode settings are reset separately for the
            // track editor and the musical editor.
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            var trackEditorViewModel = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            var musicalEditorViewModel = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

            trackEditorViewModel?.EditorMode?.ClearTemporarySettings();
            trackEditorViewModel?.ClearTemporaryQuantizeSettings();
            musicalEditorViewModel?.EditorMode?.ClearTemporarySettings();
            musicalEditorViewModel?.ClearTemporaryQuantizeSettings();
        }


        #region Veolum/Pan

        /// <summary>
        /// 正規化されたボリューム[0~1]をVOCALOIDのボリューム[-960~120]に変換
        /// </summary>
        /// <param name="normalized">正規化されたボリューム</param>
        ///  /// <param name="track">対象のトラック、nullはマスター</param>
        int NormalizedToVsmVolume(double normalized, WIVSMTrack track)
        {
            // Without a sequence the result is 0 whatever the input.
            if (Sequence == null)
            {
                return 0;
            }

            // The names are the reverse of their contents: maxValue holds the minimum volume and
            // minValue the maximum, of the track or, for a null track, of the master.
            int maxValue = track == null ? Sequence.GetMinVolumeValue() : track.GetMinVolumeValue();	//トラックにnullが与えられた場合、基準値はマスターかつ負の最大値
            int minValue = track == null ? Sequence.GetMaxVolumeValue() : track.GetMaxVolumeValue();

            // normalized = 正規化したボリューム
            //    volume  = VOCALOIDが持っている実際のボリューム値(dB)
            //
            //  normalized =  1 - dbvalue
            //  volume     = CalcdB(normalized)
            //  [ℹ︎]正規化されるdB値は定数0dB
            double dB = Common.CalcDB(1.0 - normalized);
            // A negative-infinity dB maps to the minimum volume. Any other dB is scaled by 10 and
            // rounded half away from zero, so a dB of -3.25 becomes -32.5 and then -33, and a dB
            // of 2.05 becomes 20.5 and then 21.
            int value = (double.IsNegativeInfinity(dB)) ? maxValue : (int)Math.Round(dB * 10.0, MidpointRounding.AwayFromZero);
            // The result is capped from above at the maximum volume; values below the minimum are
            // not raised, except in the negative-infinity case.
            value = Math.Min(minValue, value);
            return value;
        }

        /// <summary>
        /// ボリューム変更処理
        /// </summary>
        public void VolumeControlValueDidChange(WIVSMTrack track, double volume, bool shouldCommit)
        {
            // A null track means the master volume. While dragging (shouldCommit false) the new
            // value is staged and broadcast as EditedTrackControl without committing, and it is
            // skipped if it equals the automation value at SongPosition; the final call with
            // shouldCommit true commits the edit as one step.
            if (Sequence == null)
            {
                return;
            }

            if (!(track == null ? Sequence.IsEditableMasterVolume : track.IsEditableVolume))
            {
                return;
            }

            int vsmVolume = NormalizedToVsmVolume(volume, track);

            // 再生とともに値が変わるので再生中の操作は常時更新
            // 現在位置の値を取得
            if (!shouldCommit)
            {
                int currentVolume = track == null ? AutomationUI.Volume(Sequence, SongPosition) : AutomationUI.Volume(track, SongPosition);

                // 値が変わっていなければ何もしない
                if (vsmVolume == currentVolume)
                {
                    return;
                }
            }

            // 操作前にリセット
            if (Sequence.IsStaged)
            {
                // Rolling back any staged edit first keeps only the latest drag value staged, so a
                // drag through many values still yields a single committed change.
                Sequence.Rollback();
            }

            if (track != null)
            {
                // The value is inserted at relative tick 0 of the track, and a failed insertion
                // rolls back so that nothing is left staged.
                WIVSMTrackVolume trackVolume = track.InsertVolume(VSMRelTick.Zero, vsmVolume);
                if (trackVolume != null)
                {
                    if (!shouldCommit)
                    {
                        var info = new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateValue, trackVolume.GetType(), new List<object> { trackVolume});
                        UpdateViewModel?.Invoke(UpdateViewModelKind.EditedTrackControl, info);
                    }
                    else
                    {
                        Sequence.Commit(true);
                    }
                }
                else
                {
                    Sequence.Rollback();
                }
            }
            else
            {
                // The master path mirrors the track path, but inserts into the sequence's master
                // volume, whose editability was checked through IsEditableMasterVolume.
                WIVSMMasterVolume masterVolume = Sequence.InsertMasterVolume(VSMRelTick.Zero, vsmVolume);
                if (masterVolume != null)
                {
                    if (!shouldCommit)
                    {
                        var info = new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateValue, masterVolume.GetType(), new List<object> { masterVolume });
                        UpdateViewModel?.Invoke(UpdateViewModelKind.EditedTrackControl, info);
                    }
                    else
                    {
                        Sequence.Commit(true);
                    }
                }
                else
                {
                    Sequence.Rollback();
                }
            }
        }

        /// <summary>
        /// パン変更処理
        /// </summary>
        public void PanpotControlValueDidChange(WIVSMTrack track, int panpot, bool shouldCommit)
        {
            // Pan has no master variant, so a null track returns at once; otherwise the stage,
            // compare, rollback and commit steps follow the volume handler exactly, with the pan
            // value used as given and not converted.
            if (track == null || Sequence == null)
            {
                return;
            }

            if (!track.IsEditablePanpot)
            {
                return;
            }

            // 再生とともに値が変わるので再生中の操作は常時更新
            // 現在位置の値を取得
            if (!shouldCommit)
            {
                int currentPanpot = AutomationUI.Panpot(track, SongPosition);

                // 値が変わっていなければ何もしない
                if (panpot == currentPanpot)
                {
                    return;
                }
            }

            // 操作前にリセット
            if (Sequence.IsStaged)
            {
                Sequence.Rollback();
            }

            WIVSMPanpot trackPanpot = track.InsertPanpot(VSMRelTick.Zero, panpot);
            if (trackPanpot != null)
            {
                if (!shouldCommit)
                {
                    var info = new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateValue, trackPanpot.GetType(), new List<object> { trackPanpot });
                    UpdateViewModel?.Invoke(UpdateViewModelKind.EditedTrackControl, info);
                }
                else
                {
                    Sequence.Commit(true);
                }
            }
            else
            {
                Sequence.Rollback();
            }
        }
        #endregion

        #region vocalo close


        /// <summary>
        /// VOCALO5の解放処理(VP)
        /// </summary>
        public void TeardownVMSequence()
        {
            // ビューにシーケンスを破棄すると通知
            UpdateViewModel?.Invoke(UpdateViewModelKind.ClosingSequence, null);

            // 再生中の場合は再生をとめる
            ForceStopPlay();

            // エフェクトエンジン初期化
            App.EffectEngine?.ResetAll();

            // レンダラ状態通知用タイマ停止
            _timerInvokeRendererObserver?.Stop();

            // レンダ関係の解放
            if (RendererObserver != null)
            {
                // Teardown runs in the reverse of SetupVMSequence: the view is told the sequence
                // is closing, playback is stopped, effects are reset and the renderer timer is
                // stopped before the observers are detached and asynchronous rendering ends.
                Sequence?.RemoveRendererObserver(RendererObserver);
                Sequence?.StopAsyncRendering();    // ここで AudioEngine.EndAudioPlayObserving も行わない
            }

            // アップデートオブザーバー解放
            if (UpdateObserver != null)
            {
                Sequence?.RemoveUpdateObserver(UpdateObserver);
            }

            // A MIDI active part releases its partial renderer and is cleared; clearing it also
            // runs the ActivePart callback with that part as the old value.
            if (ActivePart != null)
            {
                if (ActivePart.Type == VSMPartType.Midi)
                {
                    (ActivePart as WIVSMMidiPart)?.DestroyPartialRenderer();
                    ActivePart = null;
                }
            }

            // クリップボードデータクリア
            Clipboard?.ClearAll();

            // オートメーション情報をクリア
            AutomationUI.Clear();

            // Both the UI automation and the engine automation are cleared. Afterwards vocSequence
            // is null, so Sequence returns null and every method guarded on it does nothing until
            // the next SetupVMSequence.
            App.AudioEngine?.Automation.Clear();

            // データを閉じる
            vocSequence = null;
        }
        #endregion
        #region Convert

        /// <summary>
        /// タイトルバーファイル名を更新
        /// </summary>
        public void UpdateSequenceName()
        {
            // A VST temporary document always shows the default name; otherwise the file name
            // without its extension is shown, with the default name when that is null.
            if (App.Document.IsVSTTemporary)
            {
                SetValue(SequenceNameProperty, Resources.File_DefaultName);
            }
            else
            {
                SetValue(SequenceNameProperty, App.Document.FileNameWithoutExtension ?? Resources.File_DefaultName);
            }
        }

        /// <summary>
        /// レンダラー状態通知 progress/complete/cancel
        /// </summary>
        /// <param name="e"></param>
        private void RendererDidProgressCompleteCancel(object e)
        {
            // The argument is ignored; setting the flag is enough to make the timer loop call
            // InvokeRendererObserver again.
            _isReceivedRendererObserverNotification = true;
        }

        /// <summary>
        /// レンダラ状態確認要求のタイマ制御
        /// </summary>
        /// <param name="enabled">レンダラの状態通知を行うか</param>
        public void RendererObserverTimerEnabled(bool enabled)
        {
            // The timer is toggled only while a sequence and a renderer observer exist, and only
            // when the requested state differs from the current one.
            if (Sequence != null && RendererObserver != null && enabled != _timerInvokeRendererObserver.IsEnabled)
            {
                _timerInvokeRendererObserver.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// Every file command first resets the editors' temporary settings through
        /// ClearTemporarySettings, before any dialog is shown.
        /// </summary>
        private void InitializeCommand()
        {
            // ファイル
            FileNewCommand.Set(parameter =>
            {
                ClearTemporarySettings();

                // If the user declines to discard the current document, nothing changes; otherwise
                // a new document is created and marked dirty.
                if (!DocumentController.DiscardDocumentWithDialog())
                {
                    return;
                }

                // 新規シーケンスを作成する
                DocumentController.NewDocument();
                // 変更フラグをセットする
                Transaction.SetDirty();
            });

            FileOpenCommand.Set(parameter =>
            {
                ClearTemporarySettings();

                // The confirmation and cancel options let the user save, skip or abort; only an
                // abort returns false, and then no open dialog is shown.
                if (!DocumentController.SaveDocumentWithDialog(DocumentController.DialogOption.Confirmation | DocumentController.DialogOption.Cancel))
                {
                    return;
                }

                DocumentController.LoadDocument(DocumentController.SelectedDocumentPathWithDialog(), false);
            });


            // Save and Save As share the CanExecuteSave predicate, which SetupVMSequence may
            // replace with null for Save. Save As differs only by the ForceSaveAs option.
            FileSaveCommand.Set(
                CanExecuteSave,
                parameter =>
                {
                    ClearTemporarySettings();

                    DocumentController.SaveDocumentWithDialog(DocumentController.DialogOption.Cancel | DocumentController.DialogOption.SavePlain);
                });

            FileSaveAsCommand.Set(
                CanExecuteSave,
                parameter =>
                {
                    ClearTemporarySettings();

                    DocumentController.SaveDocumentWithDialog(DocumentController.DialogOption.Cancel | DocumentController.DialogOption.ForceSaveAs | DocumentController.DialogOption.SavePlain);
                });

            FileImportCommand.Set(
                parameter => Sequence != null,
                parameter =>
                {
                    ClearTemporarySettings();

                    // The last directory is used only when it is non-empty and still exists;
                    // otherwise the dialog opens in the user's documents folder.
                    string defaultDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string dirPath = DocumentController.LastDirectoryPath;
                    dirPath = string.IsNullOrEmpty(dirPath) ? defaultDirectoryPath : (Directory.Exists(dirPath) ? dirPath : defaultDirectoryPath);

                    var ofd = new OpenFileDialog();
                    ofd.Filter = Resources.FileDlg_SMFVSQX_Filter;
                    ofd.FilterIndex = 0;
                    ofd.InitialDirectory = dirPath;
                    if (ofd.ShowDialog() != true)
                    {
                        return;
                    }
             
                    // Tracks are always imported from this menu, and tempo and time signature are
                    // imported only when the user answers Yes.
                    MessageBoxResult result = MessageBoxDeliverer.GeneralYesNoQuestion(Application.Current.MainWindow, Resources.MsgBox_ImportTempoAndBeat);

                    ImportFile(ofd.FileName, (result == MessageBoxResult.Yes) ? true : false, true);
                });


            // Uses the SMF-only filter and imports tempo and time signature without tracks and
            // without the Yes/No question.
            ImportTempoAndBeatCommand.Set(
                parameter => Sequence != null,
                parameter =>
                {
                    ClearTemporarySettings();

                    string defaultDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string dirPath = DocumentController.LastDirectoryPath;
                    dirPath = string.IsNullOrEmpty(dirPath) ? defaultDirectoryPath : (Directory.Exists(dirPath) ? dirPath : defaultDirectoryPath);

                    var ofd = new OpenFileDialog();
                    ofd.Filter = Resources.FileDlg_SMF_Filter;
                    ofd.FilterIndex = 0;
                    ofd.InitialDirectory = dirPath;
                    if (ofd.ShowDialog() != true)
                    {
                        return;
                    }
                    ImportFile(ofd.FileName, true, false);
                });


            // The predicate and the execute body use the same helper, and the execute body checks
            // again for at least two selected parts and a sequence before joining.
            JoinMidiPartsCommand.Set(
                parameter => JoinMidiPartsParentTrack() != null,
                parameter =>
                {
                    WIVSMMidiTrack midiTrack = JoinMidiPartsParentTrack();
                    if (midiTrack == null)
                    {
                        return;
                    }

                    if (midiTrack.SelectedMidiParts.Count() <= 1)
                    {
                        return;
                    }

                    if (Sequence == null)
                    {
                        return;
                    }

                    using (Transaction transact = new Transaction(Sequence, true))
                    {
                        // The transaction result is true only when the join returns a part and
                        // NormalizeNotes succeeds, and only then does the joined part become
                        // active, which swaps partial renderers through the ActivePart callback.
                        WIVSMMidiPart joinedPart = midiTrack.JoinParts(midiTrack.SelectedMidiParts.ToArray());
                        transact.Result = joinedPart?.NormalizeNotes() ?? false;
                        if (transact.Result)
                        {
                            ActivePart = joinedPart;
                        }
                    }
                });


            // The can-execute delegate also rebuilds MixdownTracks on every evaluation, so the
            // execute delegate uses the list from the last check. It returns false while playing,
            // while rendering is unfinished, or when no track has a part with a rendered file
            // (MIDI) or wave file (audio).
            AudioMixdownCommand.Set(
                parameter =>
                {
                    // オーディオダイアログで選択されたトラック情報
                    MixdownTracks.Clear();
                    if (Sequence == null || App.AudioEngine == null) return false;

                    if (App.AudioEngine.IsPlaying) return false;
                    if (!Sequence.IsFinishedRendering) return false;

                    List<WIVSMTrack> allTracks = Sequence.Tracks;
                    if (allTracks.Count <= 0) return false;

                    // レンダリング済みのトラックが存在するかチェックする
                    foreach (WIVSMTrack track in allTracks)
                    {
                        ulong numParts = track.NumParts;
                        if (numParts > 0)
                        {
                            for (ulong i = 0; i < numParts; i++)
                            {
                                string rfilepath = null;
                                if (track.Type == VSMTrackType.Midi)
                                {
                                    rfilepath = new WIVSMMidiTrack(track)?.GetPart(i)?.GetRenderedFilePath();
                                }
                                else if (track.Type == VSMTrackType.Audio)
                                {
                                    rfilepath = new WIVSMAudioTrack(track)?.GetPart(i)?.GetWaveFilePath();
                                }
                                // One part with a file is enough to list the track, so the loop
                                // over parts stops at the first match.
                                if (!string.IsNullOrEmpty(rfilepath))
                                {
                                    MixdownTracks.Add(new AudioMixdownTrackInfo(track));
                                    break;
                                }
                            }
                        }
                    }

                    return (MixdownTracks.Count > 0);
                },
                parameter =>
                {
                    // オーディオダイアログに表示するWindow情報
                    if (MixdownTracks.Count <= 0) return;
                    Window win = Application.Current?.MainWindow;
                    if (Sequence == null || App.AudioEngine == null) return;

                    // オーディオダイアログオブジェクトの生成
                    ClearTemporarySettings();
                    // The dialog edits the same MixdownTracks list, whose IsSelected flags later
                    // choose which tracks are written.
                    AudioMixdownDlg dlg = new AudioMixdownDlg
                    {
                        Owner = win,
                        TrackInfo = MixdownTracks,
                    };
                    if (dlg == null) return;

                    // ダイアログを表示する
                    if (dlg.ShowDialog() != true) return;

                    // ファイル名は固定にした
                    string fileName = "Untitled";

                    // シーケンスのトラック数分選択された場合は、マスターバスへ出力する
                    if (dlg.IsMasterTrack)
                    {
                        // SaveFileDialog name validation is off, so the chosen path is checked
                        // afterwards with CheckFullPath; a negative code shows the matching
                        // message and exports nothing.
                        string dirPath = string.IsNullOrEmpty(DocumentController.LastDirectoryPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : DocumentController.LastDirectoryPath;
                        var sfd1 = new SaveFileDialog()
                        {
                            Filter = Resources.FileDlg_Wave_Filter,
                            InitialDirectory = dirPath,
                            FileName = fileName,
                            ValidateNames = false
                        };
                        if (sfd1.ShowDialog() != true) return;

                        int result = CheckFullPath(sfd1.FileName);
                        if ( result < 0 )
                        {
                            var message = CheckFullPathErrorMessage(result);
                            MessageBoxDeliverer.GeneralError(Application.Current.MainWindow,message);
                            return;
                        }

                        // An existing file needs an explicit Yes before it is overwritten, and the
                        // folder is remembered only once the export goes ahead.
                        if (File.Exists(sfd1.FileName))
                        {
                            MessageBoxResult r = MessageBoxDeliverer.GeneralYesNoQuestion(Application.Current?.MainWindow, Resources.AudioMixdownDlg_OverwriteInfo);
                            if (r != MessageBoxResult.Yes) return;
                        }

                        DocumentController.AssignLastDirectoryPathWithFile(sfd1.FileName);
                        App.AudioEngine.ExecuteAudioMixdown(sfd1.FileName, dlg.OutputInfo);
                        return;
                    }

                    // 各々のトラック毎に出力する場合
                    string dirPath2 = string.IsNullOrEmpty(DocumentController.LastDirectoryPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : DocumentController.LastDirectoryPath;

                    using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        fbd.Description = "Select Folder";
                        fbd.SelectedPath = dirPath2;
                        fbd.ShowNewFolderButton = true;

                        if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                        DocumentController.AssignLastDirectoryPath(fbd.SelectedPath);

                        // Every selected track's path is built and checked before anything is
                        // written. Files that already exist are collected into one overwrite
                        // question for the whole batch, and the first invalid path stops the
                        // export.
                        bool hasFile = false;
                        foreach (var track in dlg.TrackInfo)
                        {
                            if (track.IsSelected)
                            {
                                string trackName = RemoveInvalidFileNameChars( track.Track.Name);
                                trackName = string.IsNullOrEmpty(trackName) ? "Track" : trackName; 
                                // The track's index in the sequence numbers the file. For example,
                                // index 2 and the name "Vo:cal" give "Vocal", then "003_Vocal",
                                // then "<folder>\003_Vocal.wav"; an empty cleaned name becomes
                                // "Track".
                                string fileName2 = MakeAudioMixdownTrackFileName( fileName, Sequence.IndexOf(track.Track), trackName);
                                track.FullPath = Path.Combine(fbd.SelectedPath, fileName2) + ".wav";
                                int result = CheckFullPath(track.FullPath);
                                if (result < 0)
                                {
                                    var message = CheckFullPathErrorMessage(result);
                                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                                    return;
                                }

                                if (File.Exists(track.FullPath))
                                {
                                    hasFile = true;
                                }
                            }
                        }

                        if (hasFile)
                        {
                            MessageBoxResult r = MessageBoxDeliverer.GeneralYesNoQuestion(Application.Current?.MainWindow, Resources.AudioMixdownDlg_OverwriteInfo);
                            if (r != MessageBoxResult.Yes) return;
                        }

                        App.AudioEngine.ExecuteAudioMixdown(dlg.TrackInfo, fileName, fbd.SelectedPath, dlg.OutputInfo);
                    }
                });


            // The predicate checks the engine before calling GetAudioMixdownPart, which reads
            // App.AudioEngine.IsPlaying without a null check; the && short-circuit keeps that call
            // from running without an engine.
            PartAudioMixdownCommand.Set(
                parameter => App.AudioEngine != null && GetAudioMixdownPart() != null,
                parameter =>
                {
                    if (App.AudioEngine == null)
                    {
                        return;
                    }

                    WIVSMPart part = GetAudioMixdownPart();
                    if (part==null)
                    {
                        return;
                    }

                    // オーディオダイアログオブジェクトの生成
                    AudioMixdownPartDlg dlg = new AudioMixdownPartDlg()
                    {
                        Owner = Application.Current?.MainWindow,
                    };

                    // ダイアログを表示する
                    if (dlg.ShowDialog() != true) return;

                    // ファイル名はパート名より取得する
                    string fileName = RemoveInvalidFileNameChars(part.Name);
                    // The part's name with invalid characters removed becomes the suggested file
                    // name, and an empty result becomes "Untitled".
                    fileName = string.IsNullOrEmpty(fileName) ? "Untitled" : fileName; ;

                    // ファイルパスを取得する
                    string dirPath = string.IsNullOrEmpty(DocumentController.LastDirectoryPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : DocumentController.LastDirectoryPath;
                    var sfd1 = new SaveFileDialog()
                    {
                        Filter = Resources.FileDlg_Wave_Filter,
                        InitialDirectory = dirPath,
                        FileName = fileName,
                        ValidateNames = false
                    };
                    if (sfd1.ShowDialog() != true) return;

                    // As with the full mixdown, the path is checked after the dialog closes and an
                    // existing file needs a Yes before the part is exported.
                    int result = CheckFullPath(sfd1.FileName);
                    if (result < 0)
                    {
                        var message = CheckFullPathErrorMessage(result);
                        MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                        return;
                    }

                    if (File.Exists(sfd1.FileName))
                    {
                        MessageBoxResult r = MessageBoxDeliverer.GeneralYesNoQuestion(Application.Current?.MainWindow, Resources.AudioMixdownDlg_OverwriteInfo);
                        if (r != MessageBoxResult.Yes) return;
                    }

                    DocumentController.AssignLastDirectoryPathWithFile(sfd1.FileName);
                    App.AudioEngine.ExecuteAudioMixdownPart(part, sfd1.FileName, dlg.OutputInfo);
                });

            // Each selected audio part is normalized into a new random folder under the temp path.
            // A part whose renderer returns HaveNoUseRenderer is skipped silently; any other error
            // drops the parts collected so far, shows the error and continues with the next part.
            NormalizeWaveCommand.Set(
                parameter => GetSelectedAudioPart().Count > 0,
                parameter =>
                {
                    var parts = GetSelectedAudioPart();
                    string tempPath = Path.GetTempPath();
                    var list = new List<Tuple<WIVSMAudioPart, string>>();
                    foreach ( var part in parts)
                    {
                        string wavefile = part.GetWaveFilePath();
                        // Normalized output goes to a new random folder under the temp folder, under
                        // the original file name, so no part writes onto its own or another's file.
                        string tempFile = Path.Combine(Directory.CreateDirectory(Path.Combine(tempPath, Path.GetRandomFileName())).FullName, Path.GetFileName(wavefile));
                        using (NormalizeRenderer normalizeRenderer = new NormalizeRenderer())
                        {
                            var error = normalizeRenderer.RenderAudioFile(wavefile, tempFile, null);
                            if (error == WORError.HaveNoUseRenderer)
                            {
                                continue;
                            }
                            else if (error != WORError.ErrorNone)
                            {
                                list.Clear();
                                var message = $"Failed to normalize the waveform. - {error}";
                                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                                continue;
                            }
                            list.Add(Tuple.Create(part, tempFile));
                        }
                    }
                    if (list.Count > 0)
                    {
                        // All replacements share one transaction, and the first SetWaveFile
                        // failure leaves the block with Result false, skipping the remaining
                        // parts.
                        using (Transaction transaction = new Transaction(Sequence, true))
                        {
                            foreach (var tuple in list)
                            {
                                WIVSMAudioPart audioPart = tuple.Item1;
                                string tempFile = tuple.Item2;
                                transaction.Result = audioPart.SetWaveFile(tempFile);
                                if ( transaction.Result == false)
                                {
                                    return;
                                }
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// The only condition is that a sequence is loaded.
        /// </summary>
        private bool CanExecuteSave(object parameter)
        {
            return Sequence != null;
        }

        /// <summary>
        /// Returns the common track only when rendering has finished and at least two MIDI parts
        /// are selected, all on the same track by Equals; parts spread over two tracks give null.
        /// </summary>
        private WIVSMMidiTrack JoinMidiPartsParentTrack()
        {
            if (Sequence == null)
            {
                return null;
            }

            if (Sequence.IsFinishedRendering == false)
            {
                return null;
            }

            List<WIVSMMidiPart> wivsmMidiParts = Sequence.SelectedMidiParts;
            if ((wivsmMidiParts?.Count() ?? 0) <= 1)
            {
                return null;
            }

            WIVSMMidiTrack wivsmMidiTrack = wivsmMidiParts.First().Parent;

            foreach (WIVSMMidiPart wivsmMidiPart in wivsmMidiParts)
            {
                if (wivsmMidiTrack.Equals(wivsmMidiPart.Parent) == false)
                {
                    wivsmMidiTrack = null;
                    break;
                }
            }

            return wivsmMidiTrack;
        }

        /// <summary>
        /// オーディオ分離のパート対象
        /// </summary>
        private WIVSMPart GetAudioMixdownPart()
        {
            // Exactly one part must be selected, playback must be stopped and rendering finished,
            // and the part needs a rendered file (MIDI) or a wave file (audio); otherwise null.
            if (Sequence == null) return null;
            if (App.AudioEngine.IsPlaying) return null;
            if (!Sequence.IsFinishedRendering) return null;

            List<WIVSMPart>  parts = Sequence.SelectedParts;
            if (parts.Count != 1) return null;

            WIVSMPart part = parts[0];
            string rfilepath = null;
            if (part.Type == VSMPartType.Midi)
            {
                rfilepath = (part as WIVSMMidiPart)?.GetRenderedFilePath();
            }
            else if (part.Type == VSMPartType.Audio)
            {
                rfilepath = (part as WIVSMAudioPart)?.GetWaveFilePath();
            }
            if (string.IsNullOrEmpty(rfilepath)) return null;

            return part;
        }

        /// <summary>
        /// Each selected audio part is wrapped and kept only if it has a wave file path; without a
        /// sequence, or with no matching part, the list is empty.
        /// </summary>
        private List<WIVSMAudioPart> GetSelectedAudioPart()
        {
            List<WIVSMAudioPart> list = new List<WIVSMAudioPart>();
            if (Sequence != null)
            {
                var parts = Sequence.SelectedParts;
                foreach (WIVSMPart part in parts)
                {
                    if (part.Type == VSMPartType.Audio)
                    {
                        var audioPart = new WIVSMAudioPart(part);
                        if (!string.IsNullOrEmpty(audioPart.GetWaveFilePath()))
                        {
                            list.Add(audioPart);
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// カーソル移動の挙動を操作時、のみ無効にする。
        /// </summary>
        public void ResetAutoScrollMode()
        {
            // Only TemporaryOff is restored to On; Off and On stay as they are.
            if (AutoScrollMode == AutoScrollMode.TemporaryOff)
                AutoScrollMode = AutoScrollMode.On;
        }

        /// <summary>
        /// Path.GetFullPath is used only as a validity test, and its exceptions map to codes: null
        /// −1, argument −2, security −3, not supported −4, too long −5, with 0 for success. Other
        /// exception types are not caught.
        /// </summary>
        public static int CheckFullPath(string path)
        {
            int error = 0;

            try
            {
                string fullPath = Path.GetFullPath(path);
            }
            catch (ArgumentNullException)
            {
                error = -1;
            }
            catch (ArgumentException)
            {
                error = -2;
            }
            catch (System.Security.SecurityException)
            {
                error = -3;
            }
            catch (NotSupportedException)
            {
                error = -4;
            }
            catch (PathTooLongException)
            {
                error = -5;
            }

            return error;
        }

        /// <summary>
        /// Any non-negative code yields null. Codes −5 and −2 have their own messages, and any
        /// other negative code gets the general message with the code appended, for example "[-4]".
        /// </summary>
        public static string CheckFullPathErrorMessage(int error)
        {
            if (error >= 0)
            {
                return null;
            }
            string message = "";
            if (error == -5) // PathTooLong
            {
                message = Resources.MsgBox_AudioMixdown_ThePathNameIsTooLong;
            }
            else if (error == -2) // The file name contains any invalid characters.
            {
                message = Resources.MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters;
            }
            else
            {
                message = Resources.MsgBox_AudioMixdown_FailedToExportAudioFileThisPlace + string.Format("[{0}]", error);
            }
            return message;
        }

        /// <summary>
        /// Invalid characters are removed one at a time, rescanning after each removal, so "a/b?c"
        /// becomes "abc". A null or empty input is returned as it is, and a name made only of
        /// invalid characters becomes an empty string.
        /// </summary>
        public static string RemoveInvalidFileNameChars(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            char[] chars = Path.GetInvalidFileNameChars();
            int index = fileName.IndexOfAny(chars);
            while (index >= 0)
            {
                fileName = fileName.Remove(index, 1);
                if (string.IsNullOrEmpty(fileName))
                {
                    break;
                }
                index = fileName.IndexOfAny(chars);
            }

            return fileName;
        }

        /// <summary>
        /// The result is built only from busNo and trackName. busNo is zero-based and shown
        /// one-based with at least three digits, so 0 gives "001_Name"; the "000" format pads but
        /// does not cut off, so 999 gives "1000_Name".
        /// </summary>
        public static string MakeAudioMixdownTrackFileName(string title, ulong busNo, string trackName)
        {
            trackName = RemoveInvalidFileNameChars(trackName);
            return string.Format("{0}_{1}", (busNo + 1).ToString("000"),  trackName);
        }


        #endregion

    }
}
