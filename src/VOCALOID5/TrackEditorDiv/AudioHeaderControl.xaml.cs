/*
 * Shows the header beside an audio track's lanes in the track editor: name, volume and panpot
 * controls, mute and solo buttons, fold toggles and a stereo level meter. Lane heights come from
 * the track's stored heights times the shared vertical zoom, and a folded volume or panpot lane
 * collapses to zero. Once the control has loaded, volume and panpot edits go out to the main
 * window's view model. UpdateView pulls values back from the track editor view model's automation
 * when the song position moves, a lane is folded or resized, or a sequence object changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// AudioHeaderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioHeaderControl : HeaderControlBase
    {
        /// <summary>
        /// Shares the track editor view model's zoom property, and every change recomputes all
        /// three heights. Example: a track lane height of 60 at zoom 1.5 gives AudioHeight 90, a
        /// folded volume lane gives 0 at any zoom, and with no Track every height becomes 0.
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty = TrackEditorViewModel.SliderVerticalZoomProperty.AddOwner(typeof(AudioHeaderControl), new PropertyMetadata(0D, (d, e) => {
            var obj = Convenient.CastWithNullCheck<AudioHeaderControl>(d, "明らかな実装ミス");
            obj.AudioHeight = (obj.Track?.HeightTrackLane ?? 0) * (double)e.NewValue;
            obj.VolumeHeight = (obj.Track?.IsFoldedVolumeLane ?? false) ? 0 : (obj.Track?.HeightVolumeLane ?? 0) * (double)e.NewValue;
            obj.PanpotHeight = (obj.Track?.IsFoldedPanpotLane ?? false) ? 0 : (obj.Track?.HeightPanpotLane ?? 0) * (double)e.NewValue;
        }));
        /// <summary>
        /// Read by UpdateView and UpdateHeader so that they rescale lane heights with the zoom
        /// currently in effect.
        /// </summary>
        private double SliderVerticalZoom { get { return (double)GetValue(SliderVerticalZoomProperty); } set { SetValue(SliderVerticalZoomProperty, value); } }

        /// <summary>
        /// The wrapper has only a setter, so this value is read only through the dependency
        /// property itself; the same holds for VolumeHeight and PanpotHeight.
        /// </summary>
        public static readonly DependencyProperty AudioHeightProperty = DependencyProperty.Register("AudioHeight", typeof(double), typeof(AudioHeaderControl));
        private double AudioHeight { set { SetValue(AudioHeightProperty, value); } }

        public static readonly DependencyProperty VolumeHeightProperty = DependencyProperty.Register("VolumeHeight", typeof(double), typeof(AudioHeaderControl));
        private double VolumeHeight { set { SetValue(VolumeHeightProperty, value); } }

        public static readonly DependencyProperty PanpotHeightProperty = DependencyProperty.Register("PanpotHeight", typeof(double), typeof(AudioHeaderControl));
        private double PanpotHeight { set { SetValue(PanpotHeightProperty, value); } }

        /// <summary>
        /// Set by OnTrackStereoLevelChanged with the meter entry for this header's track.
        /// </summary>
        public static readonly DependencyProperty StereoLevelProperty = DependencyProperty.Register("StereoLevel", typeof(MixerLevelMeterInfo), typeof(AudioHeaderControl));
        public MixerLevelMeterInfo StereoLevel { set { SetValue(StereoLevelProperty, value); } }

        /// <summary>
        /// The explicit cast throws InvalidCastException when base.Track holds a track that is not
        /// a WIVSMAudioTrack.
        /// </summary>
        public WIVSMAudioTrack Track { get { return (WIVSMAudioTrack)base.Track; } set { base.Track = value; } }

        /// <summary>
        /// Hands the base class the named XAML elements for the track, volume and panpot areas and
        /// the color popup.
        /// </summary>
        protected override System.Windows.Media.Visual TrackPanel { get { return xTrackPanel; } }
        protected override System.Windows.Media.Visual VolumePanel { get { return xVolumePanel; } }
        protected override System.Windows.Media.Visual PanpotPanel { get { return xPanpotPanel; } }
        protected override TrackColorSelectPopup TrackColorSelectPopup { get { return xTrackColorSelectPopup; } }


        public override TrackNameEditControl TrackNameEditControl { get { return xTrackName; } }
        public override TrackVolumeControl TrackVolumeControl { get { return xTrackVolumeControl; } }
        public override TrackPanpotControl TrackPanpotControl { get { return xTrackPanpotControl; } }
        public override StereoLevelMeter StereoLevelMeter { get { return xStereoLevelMeter; } }

        public AudioHeaderControl()
        {
            InitializeComponent();

            Loaded += OnHeaderControlLoaded;
            MouseDoubleClick += OnHeaderControlMouseDoubleClick;
            xTrackLabel.MouseLeftButtonDown += OnTrackLabelMouseLeftButtonDown;
            // A double click on the volume text box gets its own handler, separate from the
            // header-wide MouseDoubleClick.
            xTrackVolumeControl.xTextBox.MouseDoubleClick += OnVolumeTextBoxMouseDoubleClick;
        }

        /// <summary>
        /// The value-changed handlers are hooked here, after the first UpdateVolume and
        /// UpdatePanpot calls, so showing the starting value does not send a change back to the
        /// view model. They are not hooked when there is no sequence, and are unhooked first so a
        /// later Loaded does not hook them twice.
        /// </summary>
        protected void OnHeaderControlLoaded(object sender, RoutedEventArgs args)
        {
            base.OnHeaderControlLoaded(sender, args);

            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            if (vm.Sequence == null)
            {
                return;
            }

            // Initial values are read at the current song position, the same lookup that the
            // SongPositon case of UpdateView uses.
            var vsmTrackTick = vm.SongPosition;

            var volume = vm.AutomationUI.Volume(Track, vsmTrackTick);
            UpdateVolume(volume);

            var panpot = vm.AutomationUI.Panpot(Track, vsmTrackTick);
            UpdatePanpot(panpot);

            xTrackVolumeControl.ValueChanged -= VolumeValueChanged;
            xTrackVolumeControl.PreviewValueChanged -= VolumeValueChanged;
            xTrackPanpotControl.ValueChanged -= PanpotValueChanged;
            xTrackPanpotControl.PreviewValueChanged -= PanpotValueChanged;
            xTrackVolumeControl.ValueChanged += VolumeValueChanged;
            xTrackVolumeControl.PreviewValueChanged += VolumeValueChanged;
            xTrackPanpotControl.ValueChanged += PanpotValueChanged;
            xTrackPanpotControl.PreviewValueChanged += PanpotValueChanged;
        }

        private void PanpotValueChanged(object sender, RoutedEventArgs args)
        {
            // The same handler serves both ValueChanged and PreviewValueChanged, so it tells the
            // two apart by the routed event's name.
            var control = sender as TrackPanpotControl;

            if (control == null)
            {
                return;
            }

            // True only for the ValueChanged event and false for PreviewValueChanged, so the main
            // view model receives both in-progress and final values together with this flag.
            var isCommitted = (args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName);
            // When there is no main window, or its DataContext is not a MainViewModel, the change
            // is dropped without any error.
            var mainVM = Application.Current?.MainWindow?.DataContext as MainViewModel;

            // The cast truncates the panpot value, so 12.7 is sent as 12, while volume is passed
            // unchanged as its control value.
            mainVM?.PanpotControlValueDidChange(Track, (int)control.Value, isCommitted);
        }

        private void VolumeValueChanged(object sender, RoutedEventArgs args)
        {
            var control = sender as TrackVolumeControl;
            if (control == null)
            {
                return;
            }

            var isCommitted = (args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName);
            var mainVM = Application.Current?.MainWindow?.DataContext as MainViewModel;

            mainVM?.VolumeControlValueDidChange(Track, control.Value, isCommitted);
        }

        /// <summary>
        /// A null DataContext skips the call, but a DataContext of another type throws at the
        /// direct cast; the same applies to SoloButton_Click.
        /// </summary>
        private void MuteButton_Click(object sender, RoutedEventArgs args)
        {
            ((TrackEditorViewModel)DataContext)?.MuteButton_Click(Track);
        }

        private void SoloButton_Click(object sender, RoutedEventArgs args)
        {
            ((TrackEditorViewModel)DataContext)?.SoloButton_Click(Track);
        }

        /// <summary>
        /// Without an entry for this track the meter keeps the level it last showed.
        /// </summary>
        public override void OnTrackStereoLevelChanged(Dictionary<WIVSMTrack, MixerLevelMeterInfo> trackMeterInfos)
        {
            if (trackMeterInfos.ContainsKey(Track)) {
                StereoLevel = trackMeterInfos[Track];
            }
        }

        /// <summary>
        /// Each case matches one exact flag value, so a typeFlags value with several flags set
        /// matches no case and changes nothing.
        /// </summary>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            switch (typeFlags) {
                // The addition argument carries the track whose fold changed, and every other
                // header ignores it. Both lanes are refreshed because the notification does not
                // say which lane was toggled.
                case UpdateViewTypeFlag.TrackFold:
                    {
                        var track = addition as WIVSMTrack;
                        if ((Track?.Equals(track) ?? false)) {
                            xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
                            VolumeHeight = Track.IsFoldedVolumeLane ? 0 : Track.HeightVolumeLane * SliderVerticalZoom;
                            xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
                            PanpotHeight = Track.IsFoldedPanpotLane ? 0 : Track.HeightPanpotLane * SliderVerticalZoom;
                        }
                    }
                    break;
                // Only the audio lane is rescaled, for example a height of 40 at zoom 2 gives 80.
                case UpdateViewTypeFlag.TrackHeight:
                    {
                        var track = addition as WIVSMTrack;
                        if ((Track?.Equals(track) ?? false)) {
                            AudioHeight = Track.HeightTrackLane * SliderVerticalZoom;
                        }
                    }
                    break;
                // Raised on every mouse move of HeaderViewVolumeLaneHeightChangeBehavior, with the
                // dragged header's track as the addition.
                case UpdateViewTypeFlag.VolumeLaneHeight:
                    {
                        var track = addition as WIVSMTrack;
                        if ((Track?.Equals(track) ?? false)) {
                            VolumeHeight = Track.HeightVolumeLane * SliderVerticalZoom;
                        }
                    }
                    break;
                case UpdateViewTypeFlag.PanpotLaneHeight:
                    {
                        var track = addition as WIVSMTrack;
                        if ((Track?.Equals(track) ?? false)) {
                            PanpotHeight = Track.HeightPanpotLane * SliderVerticalZoom;
                        }
                    }
                    break;
                // The addition argument must hold a VSMAbsTick, and the cast fails on any other
                // type. Volume and panpot are then re-read at that tick.
                case UpdateViewTypeFlag.SongPositon:
                    {
                        var vsmTrackTick = (VSMAbsTick)addition;

                        var volume = vm.AutomationUI.Volume(Track, vsmTrackTick);
                        UpdateVolume(volume);

                        var panpot = vm.AutomationUI.Panpot(Track, vsmTrackTick);
                        UpdatePanpot(panpot);
                    }
                    break;
                // The observer argument must be non-null here, because it is dereferenced without
                // a check. An inserted audio track needs no change to this header.
                case UpdateViewTypeFlag.ObjectUpdate:
                    {
                        var type = observer.ObjectsType;
                        var eType = observer.NotifyType;

                        if (type == typeof(WIVSMAudioTrack)) {
                            switch (eType) {
                                case VSMNotifyType.DidInsert:
                                    break;
                                case VSMNotifyType.DidUpdateName:
                                    // The loop stops at the first match, because a header shows
                                    // only one track.
                                    foreach (var obj in observer.Objects) {
                                        if ((obj as WIVSMAudioTrack)?.Equals(Track) ?? false) {
                                            xTrackName.Text = Track.Name;
                                            break;
                                        }
                                    }
                                    break;
                                case VSMNotifyType.DidUpdateColor:
                                    foreach (var obj in observer.Objects) {
                                        if ((obj as WIVSMAudioTrack)?.Equals(Track) ?? false) {
                                            TrackColorBrush = Track.GetSelectedStrokeBrush();
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                        else if (type == typeof(WIVSMTrackVolume)) {
                            // Only the first notified object decides whether this track's volume
                            // changed, and objects after index 0 are not inspected.
                            var volume = observer.Objects?[0] as WIVSMTrackVolume;
                            switch (eType) {
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                    // Inserting or removing a volume event can change whether
                                    // volume is editable, so the enabled state is refreshed. The
                                    // track's automation state is then cleared and read again at
                                    // the current song position.
                                    if (Track.Equals(volume?.Parent)) {
                                        xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;

                                        vm.AutomationUI.ClearVolume(Track);
                                        UpdateVolume(vm.AutomationUI.Volume(Track, vm.SongPosition));
                                    }
                                    break;
                                case VSMNotifyType.DidUpdateValue:
                                    if (Track.Equals(volume?.Parent)) {
                                        vm.AutomationUI.ClearVolume(Track);
                                        UpdateVolume(vm.AutomationUI.Volume(Track, vm.SongPosition));
                                    }
                                    break;
                            }
                        }
                        else if (type == typeof(WIVSMPanpot)) {
                            var panpot = observer.Objects?[0] as WIVSMPanpot;
                            switch (eType) {
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                    if (Track.Equals(panpot?.Parent)) {
                                        xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;

                                        vm.AutomationUI.ClearPanpot(Track);
                                        UpdatePanpot(vm.AutomationUI.Panpot(Track, vm.SongPosition));
                                    }
                                    break;
                                case VSMNotifyType.DidUpdateValue:
                                    if (Track.Equals(panpot?.Parent)) {
                                        vm.AutomationUI.ClearPanpot(Track);
                                        UpdatePanpot(vm.AutomationUI.Panpot(Track, vm.SongPosition));
                                    }
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Refreshes everything from the track in one pass: the name, the fold toggles and lane
        /// heights, mute and solo, and whether volume and panpot can be edited.
        /// </summary>
        public override void UpdateHeader()
        {
            xTrackName.Text = Track.Name;

            xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
            VolumeHeight = Track.IsFoldedVolumeLane ? 0 : Track.HeightVolumeLane * SliderVerticalZoom;

            xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
            PanpotHeight = Track.IsFoldedPanpotLane ? 0 : Track.HeightPanpotLane * SliderVerticalZoom;

            RefreshControllers();

            xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
            xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;
        }

        void UpdatePanpot(int panpot)
        {
            xTrackPanpotControl.RefreshUI(panpot);
        }

        /// <summary>
        /// The automation value is divided by 10 before Common.CalcVolume, so a value of 60 is
        /// passed as 6.0, and the control shows what CalcVolume returns.
        /// </summary>
        void UpdateVolume(int volume)
        {
            var gainLevel = Common.CalcVolume(volume / 10.0);
            xTrackVolumeControl.RefreshUI(gainLevel);
        }

        /// <summary>
        /// Wraps Track in a new WIVSMAudioTrack for the mixer lookups. When MixerVM is null, both
        /// buttons' IsChecked become null.
        /// </summary>
        public void RefreshControllers()
        {
            var wivsmAudioTrack = new WIVSMAudioTrack(Track);
            if (wivsmAudioTrack == null) {
                return;
            }
            xMuteButton.IsChecked = this.MixerVM?.IsMute(wivsmAudioTrack);
            xSoloButton.IsChecked = this.MixerVM?.IsSolo(wivsmAudioTrack);
        }
    }
}
