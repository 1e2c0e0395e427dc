/*
 * Track header for a MIDI track. It maps its named XAML parts onto HeaderControlBase and keeps the
 * displayed heights, volume, pan, mute, solo and record states in step with the track and the
 * track editor view model. Lane heights are the track's stored heights multiplied by
 * SliderVerticalZoom, and a folded lane is forced to 0. On Loaded it reads volume and pan at the
 * song position from the view model's AutomationUI and subscribes to the slider controls, whose
 * changes go to the MainViewModel with a commit flag. UpdateView switches on the flag sent by the
 * view model and refreshes only when the notified object belongs to this header's track.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// MIDIHeaderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MIDIHeaderControl : HeaderControlBase
    {
        #region ctor
        /// <summary>
        /// Because of method hiding, the Loaded subscription here binds to this class's
        /// OnHeaderControlLoaded. Loaded therefore runs both the base step and the slider setup.
        /// </summary>
        public MIDIHeaderControl()
        {
            InitializeComponent();

            this.Loaded += OnHeaderControlLoaded;
            this.MouseDoubleClick += OnHeaderControlMouseDoubleClick;

            xTrackLabel.MouseLeftButtonDown += OnTrackLabelMouseLeftButtonDown;
            // Double-clicking the volume text box selects its whole text through the base handler.
            xTrackVolumeControl.xTextBox.MouseDoubleClick += OnVolumeTextBoxMouseDoubleClick;
        }
        #endregion

        #region 依存プロパティ
        /// <summary>
        /// Adds this control as an owner of the view model's zoom property. The callback recomputes
        /// all three lane heights: HeightTrackLane 80 at zoom 1.5 gives MIDIHeight 120, and a
        /// folded volume lane gives VolumeHeight 0 at any zoom.
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty = TrackEditorViewModel.SliderVerticalZoomProperty.AddOwner(
            typeof(MIDIHeaderControl),
            new PropertyMetadata(0.0, (d, e) =>
            {
                MIDIHeaderControl control = Convenient.CastWithNullCheck<MIDIHeaderControl>(d, "明らかな実装ミス");
                Double zoom = (Double)e.NewValue;
                // With no Track, every height becomes 0.
                control.MIDIHeight = (control.Track?.HeightTrackLane ?? 0) * zoom;
                control.VolumeHeight = (control.Track?.IsFoldedVolumeLane ?? false) ? 0 : (control.Track?.HeightVolumeLane ?? 0) * zoom;
                control.PanpotHeight = (control.Track?.IsFoldedPanpotLane ?? false) ? 0 : (control.Track?.HeightPanpotLane ?? 0) * zoom;
            })
        );

        /// <summary>
        /// Read only through GetValue or bindings. In this class they are written by the zoom
        /// callback, UpdateView and UpdateHeader.
        /// </summary>
        public static readonly DependencyProperty MIDIHeightProperty = DependencyProperty.Register(
            "MIDIHeight",
            typeof(Double),
            typeof(MIDIHeaderControl)
        );

        public static readonly DependencyProperty VolumeHeightProperty = DependencyProperty.Register(
            "VolumeHeight",
            typeof(Double),
            typeof(MIDIHeaderControl)
        );

        public static readonly DependencyProperty PanpotHeightProperty = DependencyProperty.Register(
            "PanpotHeight",
            typeof(Double),
            typeof(MIDIHeaderControl)
        );

        /// <summary>
        /// Holds the meter entry that OnTrackStereoLevelChanged picks for this track.
        /// </summary>
        public static readonly DependencyProperty StereoLevelProperty = DependencyProperty.Register(
            "StereoLevel",
            typeof(MixerLevelMeterInfo),
            typeof(MIDIHeaderControl)
        );

        // UI用のプロパティ
        private Double SliderVerticalZoom
        {
            // Read back in UpdateView and UpdateHeader to scale lane heights. Until a zoom is set
            // it holds the default 0, so every computed height is 0.
            get => (Double)GetValue(SliderVerticalZoomProperty);
            set => SetValue(SliderVerticalZoomProperty, value);
        }

        private Double MIDIHeight
        {
            set => SetValue(MIDIHeightProperty, value);
        }

        private Double VolumeHeight
        {
            set => SetValue(VolumeHeightProperty, value);
        }

        private Double PanpotHeight
        {
            set => SetValue(PanpotHeightProperty, value);
        }

        public MixerLevelMeterInfo StereoLevel
        {
            set => SetValue(StereoLevelProperty, value);
        }
        #endregion

        #region 物性的な依存プロパティ
        // DependencyPropertyの変更時でないと指定しない方がいいプロパティ
        public new WIVSMMidiTrack Track
        {
            // A hard cast. It throws InvalidCastException if the base holds a non-MIDI track and
            // returns null when the base Track is null.
            get => (WIVSMMidiTrack)(base.Track);
            set => base.Track = value;
        }

        /// <summary>
        /// Connects the base class's abstract members to named XAML elements. xTrackPanel must be a
        /// Border for TrackPanelBackground to work.
        /// </summary>
        protected override Visual TrackPanel => xTrackPanel;

        protected override Visual VolumePanel => xVolumePanel;

        protected override Visual PanpotPanel => xPanpotPanel;

        protected override TrackColorSelectPopup TrackColorSelectPopup => xTrackColorSelectPopup;

        public override TrackNameEditControl TrackNameEditControl => xTrackName;

        public override TrackVolumeControl TrackVolumeControl => xTrackVolumeControl;

        public override TrackPanpotControl TrackPanpotControl => xTrackPanpotControl;

        public override StereoLevelMeter StereoLevelMeter => xStereoLevelMeter;
        #endregion

        #region イベントハンドラ
        #region ロード系イベントハンドラ
        /// <summary>
        /// Hides the base handler, so the base unhook removes only the base delegate; because of
        /// that, the value-change subscriptions below are removed before being added on each Loaded.
        /// </summary>
        protected new void OnHeaderControlLoaded(object sender, RoutedEventArgs args)
        {
            // The base step gives the name editor the track before automation values are read.
            base.OnHeaderControlLoaded(sender, args);

            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            // Without a sequence nothing is initialised and no slider subscriptions are made. The
            // sliders then forward nothing until a later Loaded finds a sequence.
            if (vm?.Sequence != null)
            {
                // Volume and pan are read at the current song position, so the header starts at
                // the values in effect there.
                VSMAbsTick position = vm.SongPosition;
                int volume = vm.AutomationUI.Volume(Track, position);
                UpdateVolume(volume);
                int panpot = vm.AutomationUI.Panpot(Track, position);
                UpdatePanpot(panpot);
                
                // ValueChanged and PreviewValueChanged share one handler per control. The handler
                // tells them apart by the routed event name.
                xTrackVolumeControl.ValueChanged -= VolumeValueChanged;
                xTrackVolumeControl.PreviewValueChanged -= VolumeValueChanged;
                xTrackPanpotControl.ValueChanged -= PanpotValueChanged;
                xTrackPanpotControl.PreviewValueChanged -= PanpotValueChanged;
                xTrackVolumeControl.ValueChanged += VolumeValueChanged;
                xTrackVolumeControl.PreviewValueChanged += VolumeValueChanged;
                xTrackPanpotControl.ValueChanged += PanpotValueChanged;
                xTrackPanpotControl.PreviewValueChanged += PanpotValueChanged;
            }
        }
        #endregion

        #region コントローラ系イベントハンドラ
        private void PanpotValueChanged(object sender, RoutedEventArgs args)
        {
            TrackPanpotControl control = sender as TrackPanpotControl;
            if (control == null)
            {
                return;
            }
            // commit is true only for ValueChanged. PreviewValueChanged passes false, which lets
            // MainViewModel tell a final value from a preview.
            Boolean commit = args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName;
            ((Application.Current?.MainWindow?.DataContext) as MainViewModel)?.PanpotControlValueDidChange(Track, (int)control.Value, commit);
        }

        private void VolumeValueChanged(object sender, RoutedEventArgs args)
        {
            TrackVolumeControl control = sender as TrackVolumeControl;
            if (control == null)
            {
                return;
            }
            // Same flow as pan, except that the volume value is passed on without an int cast.
            Boolean commit = args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName;
            ((Application.Current?.MainWindow?.DataContext) as MainViewModel)?.VolumeControlValueDidChange(Track, control.Value, commit);
        }

        /// <summary>
        /// Button handlers pass this track to the view model. With no TrackEditorViewModel attached
        /// they do nothing.
        /// </summary>
        private void MuteButton_Click(object sender, RoutedEventArgs args)
        {
            (this.DataContext as TrackEditorViewModel)?.MuteButton_Click(Track);
        }

        private void SoloButton_Click(object sender, RoutedEventArgs args)
        {
            (this.DataContext as TrackEditorViewModel)?.SoloButton_Click(Track);
        }

        private void RecButton_Click(object sender, RoutedEventArgs arg)
        {
            (this.DataContext as TrackEditorViewModel)?.RecButton_Click(Track);
        }

        #endregion
        #endregion

        #region protectedメソッド
        // このメソッドはステレオメータが新しいレベル値を得たタイミングに呼び出される。
        // TrackクラスのIndexで値を引き、それぞれのステレオメータの表示を更新する。
        public override void OnTrackStereoLevelChanged(Dictionary<WIVSMTrack, MixerLevelMeterInfo> trackMeterInfos)
        {
            // Without a track no entry can match. If this track has no entry, the last level stays
            // shown.
            if (Track == null)
            {
                return;
            }
            if (trackMeterInfos.ContainsKey(Track))
            {
                StereoLevel = trackMeterInfos[Track];
            }
        }

        public void RefreshControllers()
        {
            // base.Track is wrapped in a new WIVSMMidiTrack before the mixer is queried.
            WIVSMMidiTrack track = new WIVSMMidiTrack(base.Track);

            if (track == null)
                return;
                    
            // When MixerVM is null, the null-conditional yields a null bool?, so the button shows
            // the indeterminate state.
            xMuteButton.IsChecked = MixerVM?.IsMute(track);
            xSoloButton.IsChecked = MixerVM?.IsSolo(track);
        }

        public void RefreshRecordingState()
        {
            WIVSMMidiTrack midiTrack = new WIVSMMidiTrack(base.Track);
            if (midiTrack == null)
                return;
            
            // Same pattern for the record button, which also becomes null when no mixer view model
            // is found.
            xRecButton.IsChecked = MixerVM?.IsRecording(midiTrack);
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // An empty flag set returns before any lookup.
            if ((ulong)typeFlags == 0)
            {
                return;
            }

            TrackEditorViewModel vm = (this.DataContext as TrackEditorViewModel);
            if (vm == null)
            {
                return;
            }

            // Cases compare the whole value. A combination of flags that is not itself one of
            // these members matches nothing and changes nothing.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.TrackExpand:
                {
                    var a = addition as WIVSMTrack;
                    // Equals is called on Track, so these branches need Track to be set. Updates
                    // for other tracks are ignored.
                    if (Track.Equals(a))
                    {
                        xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
                        // Uses the same rule as the zoom callback. HeightVolumeLane 40 at zoom 2
                        // gives 80, and 0 when the lane is folded.
                        VolumeHeight = Track.IsFoldedVolumeLane ? 0 : Track.HeightVolumeLane * SliderVerticalZoom;

                        xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
                        PanpotHeight = Track.IsFoldedPanpotLane ? 0 : Track.HeightPanpotLane * SliderVerticalZoom;

                        break;
                    }

                    break;
                }

                case UpdateViewTypeFlag.SelectTrack:
                {
                    // When selection and MIDI recording disagree, the record toggle is sent
                    // through the view model, so recording follows selection. The buttons are then
                    // read back from the mixer.
                    if (Track.IsSelected != Track.IsEnabledMidiRecording)
                    {
                        (this.DataContext as TrackEditorViewModel)?.RecButton_Click(Track);
                    }
                    RefreshControllers();
                    RefreshRecordingState();
                    break;
                }

                case UpdateViewTypeFlag.TrackHeight:
                {
                    var a = addition as WIVSMTrack;
                    if (Track.Equals(a))
                    {
                        // Only the lane named by the flag is recomputed, using the current zoom.
                        MIDIHeight = Track.HeightTrackLane * SliderVerticalZoom;
                        break;
                    }
                    break;
                }

                case UpdateViewTypeFlag.VolumeHeight:
                {
                    var a = addition as WIVSMTrack;
                    if (Track.Equals(a))
                    {
                        VolumeHeight = Track.HeightVolumeLane * SliderVerticalZoom;
                    }
                    break;
                }

                case UpdateViewTypeFlag.PanpotHeight:
                {
                    var a = addition as WIVSMTrack;
                    if (Track.Equals(a))
                    {
                        PanpotHeight = Track.HeightPanpotLane * SliderVerticalZoom;
                    }
                    break;
                }

                case UpdateViewTypeFlag.SongPositon:
                {
                    // addition must be a VSMAbsTick here. The cast throws if another type is
                    // passed.
                    VSMAbsTick position = (VSMAbsTick)addition;
                    int volume = vm.AutomationUI.Volume(Track, position);
                    UpdateVolume(volume);
                    int panpot = vm.AutomationUI.Panpot(Track, position);
                    UpdatePanpot(panpot);

                    break;
                }

                case UpdateViewTypeFlag.UpdateObserver:
                {
                    // observer must not be null for this flag, because its type and notification
                    // kind are read right away.
                    var type = observer.ObjectsType;
                    var work = observer.NotifyType;
                    if (type == typeof(WIVSMMidiTrack))
                    {
                        switch (work)
                        {
                            // These notifications need no change in the header.
                            case VSMNotifyType.DidUpdateDuration:
                            case VSMNotifyType.DidUpdateStyleName:
                            case VSMNotifyType.DidInsert:
                                break;
                            case VSMNotifyType.DidUpdateName:
                            {
                                var objects = observer.Objects;
                                // Only the first matching object is applied. The inner break
                                // leaves the foreach, not the switch.
                                foreach (var o in objects)
                                {
                                    var track = o as WIVSMMidiTrack;
                                    if (track?.Equals(Track) == true)
                                    {
                                        xTrackName.Text = Track.Name;
                                        break;
                                    }
                                }
                                break;
                            }
                            case VSMNotifyType.DidUpdateColor:
                            {
                                var objects = observer.Objects;
                                foreach (var o in objects)
                                {
                                    var track = o as WIVSMMidiTrack;
                                    if (track?.Equals(Track) == true)
                                    {
                                        // The brush is rebuilt from the track, so any bound colour
                                        // updates through TrackColorBrushProperty.
                                        TrackColorBrush =
                                            WIVSMTrackExtension.GetSelectedStrokeBrush(Track);
                                        break;
                                    }
                                }
                                break;
                            }
                            case VSMNotifyType.DidUpdateMidiIn:
                            {
                                var objects = observer.Objects;
                                foreach (var o in objects)
                                {
                                    WIVSMMidiTrack track = o as WIVSMMidiTrack;
                                    if (track != null && track.Equals(Track))
                                    {
                                        // The button is written only when its state differs from
                                        // the track's recording flag.
                                        if (xRecButton.IsChecked == track.IsEnabledMidiRecording)
                                        {
                                            break;
                                        }
                                        xRecButton.IsChecked = track.IsEnabledMidiRecording;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else if (type == typeof(WIVSMTrackVolume))
                    {
                        // Only the first notified object is examined. Its Parent decides whether
                        // the change belongs to this track.
                        System.Object obj = observer.Objects?[0];
                        var volumeLane = obj as WIVSMTrackVolume;
                        switch (work)
                        {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                            {
                                if (!Track.Equals(volumeLane?.Parent))
                                {
                                    break;
                                }

                                // An insert or removal can change whether volume is editable, so
                                // the control's enabled state is refreshed.
                                xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;

                                // ClearVolume runs before the value at the current song position
                                // is read again and shown.
                                vm.AutomationUI.ClearVolume(Track);
                                UpdateVolume(vm.AutomationUI.Volume(Track, vm.SongPosition));
                                break;
                            }

                            case VSMNotifyType.DidUpdateValue:
                            {
                                if (!Track.Equals(volumeLane?.Parent))
                                {
                                    break;
                                }

                                vm.AutomationUI.ClearVolume(Track);
                                UpdateVolume(vm.AutomationUI.Volume(Track, vm.SongPosition));
                                break;
                            }
                        }
                    }
                    else if (type == typeof(WIVSMPanpot))
                    {
                        // Handled the same way as volume, using the first notified panpot object
                        // and its Parent.
                        WIVSMPanpot panpot = observer.Objects?[0] as WIVSMPanpot;
                        switch (work)
                        {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                            {
                                if (!Track.Equals(panpot?.Parent))
                                {
                                    break;
                                }

                                // Pan editability is refreshed because an insert or removal may
                                // change it.
                                xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;

                                vm.AutomationUI.ClearPanpot(Track);
                                UpdatePanpot(vm.AutomationUI.Panpot(Track, vm.SongPosition));
                                break;
                            }
                            case VSMNotifyType.DidUpdateValue:
                                if (Track.Equals(panpot?.Parent))
                                {
                                    vm.AutomationUI.ClearPanpot(Track);
                                    UpdatePanpot(vm.AutomationUI.Panpot(Track, vm.SongPosition));
                                }
                                break;
                        }
                    }
                    break;
                }
            }
        }
        #endregion

        public override void UpdateHeader()
        {
            // A full refresh from Track covering the name, fold boxes, volume and pan lane
            // heights, mute, solo, record and editability. Track must be set, and volume and pan
            // values are not re-read here.
            xTrackName.Text = Track.Name;
            xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
            VolumeHeight = Track.IsFoldedVolumeLane ? 0 : Track.HeightVolumeLane * SliderVerticalZoom;

            xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
            PanpotHeight = Track.IsFoldedPanpotLane ? 0 : Track.HeightPanpotLane * SliderVerticalZoom;

            RefreshControllers();
            RefreshRecordingState();

            xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
            xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;

        }

        #region privateメソッド
        private void UpdatePanpot(int panpot)
        {
            // The pan value goes straight to the control, unlike volume, which is converted first.
            xTrackPanpotControl.RefreshUI(panpot);
        }

        private void UpdateVolume(int volume)
        {
            // The automation volume is divided by 10 before conversion, so 35 is passed to
            // Common.CalcVolume as 3.5.
            Double translateVolume = Common.CalcVolume(volume / 10.0);
            xTrackVolumeControl.RefreshUI(translateVolume);
        }
        #endregion
    }
}
