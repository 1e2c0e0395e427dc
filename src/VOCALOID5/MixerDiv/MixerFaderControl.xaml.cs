/*
 * Code-behind for one mixer strip, which serves either a single track or, when Track is null, the
 * master bus. Dependency properties carry text, colours, visibility and meter data to the XAML.
 * Slider edits and button clicks are forwarded to the main and mixer view models.
 * InitMixerFaderControl fills the strip from the MixerViewModel in DataContext, so DataContext and
 * Track must be set before it runs. After AddUpdateViewEvent subscribes UpdateView, notifications
 * keep the faders, names, colours and recording state in step with the sequence, and the meter
 * properties redraw the level bars.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    public partial class MixerFaderControl
    {
        /// <summary>
        /// Defaults to true. A change of value runs IsEnabledMidiRecordingPropertyChanged, which
        /// writes the new value onto the MIDI track, so setting it on the master strip or an audio
        /// strip throws there.
        /// </summary>
        public static readonly DependencyProperty IsEnabledMidiRecordingProperty =
            DependencyProperty.Register("IsEnabledMidiRecording", typeof(bool), typeof(MixerFaderControl),
                new PropertyMetadata(true, (d, e) => (d as MixerFaderControl)?.IsEnabledMidiRecordingPropertyChanged(e)));

        /// <summary>
        /// Setting a value different from the current one is what triggers the write-back to the
        /// track; setting the same value does nothing.
        /// </summary>
        public bool IsEnabledMidiRecording
        {
            get => (bool)GetValue(IsEnabledMidiRecordingProperty);
            set => SetValue(IsEnabledMidiRecordingProperty, value);
        }

        /// <summary>
        /// Each change of value runs StereoLevelPropertyChanged, which resizes the meter bars and
        /// updates LevelValueText.
        /// </summary>
        public static readonly DependencyProperty StereoLevelProperty =
            DependencyProperty.Register("StereoLevel", typeof(MixerLevelMeterInfo), typeof(MixerFaderControl),
                new PropertyMetadata(default(MixerLevelMeterInfo), (d, e) => (d as MixerFaderControl).StereoLevelPropertyChanged(e)));

        /// <summary>
        /// Write-only wrapper; the meter callbacks OnMasterStereoLevelChanged and
        /// OnTrackStereoLevelChanged feed it.
        /// </summary>
        public MixerLevelMeterInfo StereoLevel
        {
            set => SetValue(StereoLevelProperty, value);
        }

        /// <summary>
        /// Starts at 127 until InsertTrack copies the track's bus number in. Each later change is
        /// routed to the track by ExternalAudioBusPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ExternalAudioBusProperty =
            DependencyProperty.Register("ExternalAudioBus", typeof(int), typeof(MixerFaderControl),
                new PropertyMetadata(127, (d, e) => (d as MixerFaderControl).ExternalAudioBusPropertyChanged(e)));

        public int ExternalAudioBus
        {
            get => (int)GetValue(ExternalAudioBusProperty);
            set => SetValue(ExternalAudioBusProperty, value);
        }
        
        /// <summary>
        /// No default is given, so it starts false until InsertTrack or a panpot notification sets
        /// it from Track.IsEditablePanpot.
        /// </summary>
        public static readonly DependencyProperty IsEnabledPanpotProperty =
            DependencyProperty.Register("IsEnabledPanpot", typeof(bool), typeof(MixerFaderControl),
                new PropertyMetadata());

        /// <summary>
        /// The getter is private, so outside code can only set it and the XAML bindings read it.
        /// </summary>
        public bool IsEnabledPanpot
        {
            private get => (bool)GetValue(IsEnabledPanpotProperty);
            set => SetValue(IsEnabledPanpotProperty, value);
        }

        /// <summary>
        /// Starts false and is set from IsEditableVolume on the track or on the sequence's master
        /// volume.
        /// </summary>
        public static readonly DependencyProperty IsEnabledVolumeProperty =
            DependencyProperty.Register("IsEnabledVolume", typeof(bool), typeof(MixerFaderControl),
                new PropertyMetadata());
        
        public bool IsEnabledVolume
        {
            private get => (bool)GetValue(IsEnabledVolumeProperty);
            set => SetValue(IsEnabledVolumeProperty, value);
        }
        
        /// <summary>
        /// The master strip hides this area with Hidden, which keeps its layout space, rather than
        /// collapsing it.
        /// </summary>
        public static readonly DependencyProperty MidiAudioVisibilityProperty =
            DependencyProperty.Register("MidiAudioVisibility", typeof(Visibility), typeof(MixerFaderControl),
                new PropertyMetadata(Visibility.Visible));

        public Visibility MidiAudioVisibility
        {
            set => SetValue(MidiAudioVisibilityProperty, value);
        }

        /// <summary>
        /// InsertTrack hides the record area for audio tracks, again with Hidden so the strips keep
        /// the same layout.
        /// </summary>
        public static readonly DependencyProperty RecVisibilityProperty =
            DependencyProperty.Register("RecVisibility", typeof(Visibility), typeof(MixerFaderControl),
                new PropertyMetadata(Visibility.Visible));

        public Visibility RecVisibility
        {
            set => SetValue(RecVisibilityProperty, value);
        }

        /// <summary>
        /// Starts as the minimum volume in one-decimal text, the same floor and format the meter
        /// callback uses.
        /// </summary>
        public static readonly DependencyProperty LevelValueTextProperty = 
            DependencyProperty.Register("LevelValueText", typeof(string), typeof(MixerFaderControl),
                new PropertyMetadata(Common.VolumeMinDB.ToString("f1")));
        
        public string LevelValueText
        {
            set => SetValue(LevelValueTextProperty, value);
        }
        
        public static readonly DependencyProperty TrackNoTextProperty =
            DependencyProperty.Register("TrackNoText", typeof(string), typeof(MixerFaderControl),
                new PropertyMetadata());

        public string TrackNoText
        {
            set => SetValue(TrackNoTextProperty, value);
        }

        public static readonly DependencyProperty TrackNameTextProperty =
            DependencyProperty.Register("TrackNameText", typeof(string), typeof(MixerFaderControl),
                new PropertyMetadata());

        public string TrackNameText
        {
            set => SetValue(TrackNameTextProperty, value);
        }

        /// <summary>
        /// Refreshed from Track.GetSelectedStrokeBrush when the track is inserted and on
        /// colour-change notifications.
        /// </summary>
        public static readonly DependencyProperty TrackColorBrushProperty =
            DependencyProperty.Register("TrackColorBrush", typeof(Brush), typeof(MixerFaderControl),
                new PropertyMetadata());

        public Brush TrackColorBrush
        {
            set => SetValue(TrackColorBrushProperty, value);
        }

        /// <summary>
        /// Shows the audio device name on the master strip in stand-alone mode, otherwise the fixed
        /// text "Master".
        /// </summary>
        public static readonly DependencyProperty OutputNameTextProperty =
            DependencyProperty.Register("OutputNameText", typeof(string), typeof(MixerFaderControl),
                new PropertyMetadata());

        public string OutputNameText
        {
            set => SetValue(OutputNameTextProperty, value);
        }
        
        /// <summary>
        /// A null Track marks this strip as the master. Track must be assigned before
        /// InitMixerFaderControl, because InsertTrack throws without it.
        /// </summary>
        public WIVSMTrack Track { get; set; }

        /// <summary>
        /// The linear level at -6 dB. The green meter bar is capped at this fraction of the panel
        /// height, while the yellow bar can reach full height.
        /// </summary>
        private double _thresholdValue = AudioEngine.DBtoLevel(-6f);

        /// <summary>
        /// Both peak indicators reset their over marker on click. Double-clicking the volume text
        /// selects all of its text.
        /// </summary>
        public MixerFaderControl()
        {
            InitializeComponent();
            xPeakL.MouseLeftButtonDown += OnResetMixerLevelOver;
            xPeakR.MouseLeftButtonDown += OnResetMixerLevelOver;
            
            xMixerVolumeControl.xTextBox.MouseDoubleClick += OnMouseDoubleClick;
        }
        
        /// <summary>
        /// Subscribed to both ValueChanged and PreviewValueChanged. isMouseUp is true only for the
        /// committing ValueChanged event, so MainViewModel can tell a drag preview from a final
        /// value.
        /// </summary>
        private void PanpotValueChanged(object sender, RoutedEventArgs args)
        {
            MixerPanpotControl c = sender as MixerPanpotControl;
            if (c == null)
            {
                return;
            }
            bool isMouseUp = args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName;
            
            // The main window's view model is used here, not this strip's MixerViewModel
            // DataContext; if either is missing the edit is dropped.
            MainViewModel viewModel = Application.Current?.MainWindow?.DataContext as MainViewModel;
            // The panpot value is truncated to int, unlike the volume, which is passed on as a
            // double.
            viewModel?.PanpotControlValueDidChange(Track, (int)c.Value, isMouseUp);
        }

        /// <summary>
        /// Uses the same preview-versus-commit test as PanpotValueChanged, but forwards the volume
        /// to VolumeControlValueDidChange.
        /// </summary>
        private void VolumeValueChanged(object sender, RoutedEventArgs args)
        {
            MixerVolumeControl c = sender as MixerVolumeControl;
            if (c == null)
            {
                return;
            }
            bool isMouseUp = args.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedEventName;

            MainViewModel viewModel = Application.Current?.MainWindow?.DataContext as MainViewModel;
            viewModel?.VolumeControlValueDidChange(Track, c.Value, isMouseUp);
        }

        private void AudioEffectTrackSelectorButton_Click(object sender, RoutedEventArgs args)
        {
            MixerViewModel viewModel = DataContext as MixerViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The master strip has no track, so it selects the whole sequence for audio effects.
            // The object cast lets ?? combine the two different types.
            viewModel.AudioEffectTrackSelector = (object)Track ?? viewModel.Sequence;
        }
        
        /// <summary>
        /// The mute, solo and record buttons pass this strip's track to the MixerViewModel and do
        /// nothing without one.
        /// </summary>
        private void MuteButton_Click(object sender, RoutedEventArgs args)
        {
            (this.DataContext as MixerViewModel)?.MuteButton_Click(Track);
        }

        private void SoloButton_Click(object sender, RoutedEventArgs args)
        {
            (this.DataContext as MixerViewModel)?.SoloButton_Click(Track);
        }

        private void RecordingButton_Click(object sender, RoutedEventArgs args)
        {
            (this.DataContext as MixerViewModel)?.RecButton_Click(Track);
        }

        public void OnMasterStereoLevelChanged(MixerLevelMeterInfo masterStereoLevel)
        {
            // The master strip's meter feed; assigning it redraws through
            // StereoLevelPropertyChanged.
            StereoLevel = masterStereoLevel;
        }

        public void OnTrackStereoLevelChanged(System.Collections.Generic.Dictionary<WIVSMTrack, MixerLevelMeterInfo> trackMeterInfos)
        {
            // Only a strip whose track has an entry in the dictionary is redrawn; the others keep
            // their last reading.
            if (trackMeterInfos.ContainsKey(Track))
            {
                StereoLevel = trackMeterInfos[Track];
            }
        }

        public void OnAudioEffectTrackSelected(WIVSMTrack track)
        {
            // The button is checked when the selected track is this strip's track, or when both
            // are null, which is the master and sequence case.
            bool isChecked = (Track != null && Track.Equals(track)) || (Track == null && track == null);
            xAudioEffectTrackSelectorButton.IsChecked = isChecked;
            // While checked, the button is disabled, so the current selection cannot be clicked
            // again; another strip's button moves the selection.
            xAudioEffectTrackSelectorButton.IsEnabled = !isChecked;
        }

        private void OnResetMixerLevelOver(object sender, MouseButtonEventArgs args)
        {
            AudioEngine engine = App.AudioEngine;
            if (engine == null)
            {
                return;
            }

            // The master clears the mixer output over marker, and a track clears its own input
            // over marker.
            if (Track == null)
            {
                engine.ResetMixerOutputLevelOver();
            }
            else
            {
                App.AudioEngine.ResetMixerInputLevelOver(Track);
            }

            // Marks the click as handled so it goes no further up the visual tree.
            args.Handled = true;
        }

        public void OnAudioDeviceChanged()
        {                  
            AudioEngine engine = App.AudioEngine;
            // Runs only on the master strip in stand-alone mode; track strips and other connect
            // modes keep their output text.
            if (engine == null || engine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone || Track != null)
            {
                return;
            }

            var adm = engine.adm;
            OutputNameText = adm.CurrentDeviceDisplayName();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // The select-all is queued on the dispatcher so it runs after the text box has
                // finished its own double-click handling and set its selection.
                Dispatcher.InvokeAsync(new System.Action(() =>
                {
                    Task.Delay(0);
                    textBox.SelectAll();
                }));
            }
        }

        #region Official Methods
        /// <summary>
        /// The slider handlers are detached first so that the RefreshUI calls below are not
        /// reported back to the view model as user edits. Removing a handler that is not attached
        /// has no effect, so repeated calls do not stack subscriptions.
        /// </summary>
        public void InitMixerFaderControl()
        {
            //コントローラーの値変更イベントを一時的にオフにする。
            xMixerVolumeControl.ValueChanged -= new RoutedEventHandler(VolumeValueChanged);
            xMixerVolumeControl.PreviewValueChanged -= new RoutedEventHandler(VolumeValueChanged);
            xMixerPanpotControl.ValueChanged -= new RoutedEventHandler(PanpotValueChanged);
            xMixerPanpotControl.PreviewValueChanged -= new RoutedEventHandler(PanpotValueChanged);
            
            MixerViewModel viewModel = DataContext as MixerViewModel;
            // Without a sequence the method returns with the handlers still detached, so the
            // sliders report nothing until a later call succeeds.
            if (viewModel?.Sequence == null)
            {
                return;
            }

            // The song position is read once so that volume and panpot are taken at the same tick.
            VSM.VSMAbsTick pos = viewModel.SongPosition;
            // マスターなら
            if (Track == null)
            {
                //出力
                xOutputComboBox.Visibility = Visibility.Collapsed;
                // The master has no selectable bus, so the combo box is collapsed and only the
                // text is shown.
                xOutputTextBlock.Visibility = Visibility.Visible;

                // In stand-alone mode the device name comes from OnAudioDeviceChanged; otherwise
                // the output is labelled "Master".
                if (App.AudioEngine != null && App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
                {
                    OnAudioDeviceChanged();
                }
                else
                {
                    OutputNameText = "Master";
                }
         
                // Midi Audio
                MidiAudioVisibility = Visibility.Hidden;
                
                //トラック名
                TrackNameText= "MASTER";
                
                //ボリューム
                IsEnabledVolume = viewModel.Sequence.IsEditableMasterVolume;
                // Volume automation is taken from the sequence itself, because the master strip
                // has no Track.
                var volume = viewModel.AutomationUI.Volume(viewModel.Sequence, pos);
                UpdateVolume(volume);
            }
            else
            {
                // Fills name, colour, buttons, output and editability from Track, and subscribes
                // to the audio-effect selection event.
                InsertTrack();

                // ボリューム
                var masterVolume = viewModel.AutomationUI.Volume(Track, pos);
                UpdateVolume(masterVolume);

                //パンポット
                var masterPanpot = viewModel.AutomationUI.Panpot(Track, pos);
                UpdatePanpot(masterPanpot);
            }

            //コントローラーの値変更イベントをオンに戻す。
            xMixerVolumeControl.ValueChanged += new RoutedEventHandler(VolumeValueChanged);
            xMixerVolumeControl.PreviewValueChanged += new RoutedEventHandler(VolumeValueChanged);
            xMixerPanpotControl.ValueChanged += new RoutedEventHandler(PanpotValueChanged);
            xMixerPanpotControl.PreviewValueChanged += new RoutedEventHandler(PanpotValueChanged);
        }

        /// <summary>
        /// Each call adds another subscription, so it must be paired with RemoveUpdateViewEvent on
        /// the same DataContext. Removal works because delegates with the same target and method
        /// compare equal.
        /// </summary>
        public void AddUpdateViewEvent()
        {
            MixerViewModel viewModel = DataContext as MixerViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.UpdateViewEvent += new UpdateViewEventHandler(UpdateView);
        }

        public void RemoveUpdateViewEvent()
        {
            MixerViewModel viewModel = DataContext as MixerViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.UpdateViewEvent -= new UpdateViewEventHandler(UpdateView);
        }

        /// <summary>
        /// Only track strips have mute and solo buttons to sync; the master strip is skipped.
        /// </summary>
        public void RefreshControllers()
        {
            MixerViewModel viewModel = DataContext as MixerViewModel;
            if (Track != null)
            {
                xMuteButton.IsChecked = viewModel.IsMute(Track);
                xSoloButton.IsChecked = viewModel.IsSolo(Track);
            }
        }

        /// <summary>
        /// Wraps Track as a MIDI track and checks the record button from its IsEnabledMidiRecording
        /// value.
        /// </summary>
        public void RefreshRecordingState()
        {
            if (!(DataContext is MixerViewModel))
            {
                return;
            }

            var midiTrack = new WIVSMMidiTrack(Track);

            if (midiTrack != null)
            {
                xRecordingButton.IsChecked = midiTrack.IsEnabledMidiRecording;
            }
        }
        #endregion
        #region NotifyCenter Observer
        /// <summary>
        /// typeFlags is matched by exact value, so a combined value such as Position together with
        /// Tracks falls to default and is ignored. Only Tracks goes on to inspect the observer.
        /// </summary>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == 0)
            {
                return;
            }

            MixerViewModel vm = DataContext as MixerViewModel;
            if (vm?.Sequence == null)
            {
                return;
            }
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Position:
                    {
                        // For Position, the addition must be the new VSMAbsTick; the faders are
                        // redrawn at that tick without touching automation.
                        VSM.VSMAbsTick pos = (VSM.VSMAbsTick)addition;
                        if (Track == null)
                        {
                            int masterVolume = vm.AutomationUI.Volume(vm.Sequence, pos);
                            UpdateVolume(masterVolume);
                        }
                        else
                        {
                            int volume = vm.AutomationUI.Volume(Track, pos);
                            UpdateVolume(volume);

                            int panpot = vm.AutomationUI.Panpot(Track, pos);
                            UpdatePanpot(panpot);
                        }
                    }
                    return;
                case UpdateViewTypeFlag.AudioEffect:
                    return;
                case UpdateViewTypeFlag.Tracks:
                    break;
                default:
                    return;
            }

            // Tracks notifications must carry an observer, whose object type and notify type
            // choose the branch below.
            Type observerType = observer.ObjectsType;
            VSM.VSMNotifyType notifyType = observer.NotifyType;
            // Masterの自動化
            if (observerType == typeof(VSM.WIVSMMasterVolume))
            {
                // Master volume notifications concern only the master strip, so track strips
                // ignore them.
                if (Track != null)
                {
                    // 通知元が無効なデータ
                    return;
                }

                // Clears the master volume automation held by the UI helper and by the audio
                // engine, then reads the value at the current song position and redraws the fader.
                Action masterVolumeUpdate = () =>
                {
                    vm.AutomationUI.ClearVolume(vm.Sequence);
                    App.AudioEngine.Automation.ClearVolume(vm.Sequence);
                    UpdateVolume(vm.AutomationUI.Volume(vm.Sequence, vm.SongPosition));
                };

                switch (notifyType)
                {
                    // Position-only changes of automation points do not change the current value,
                    // so they are ignored.
                    case VSM.VSMNotifyType.DidUpdatePos:
                        // 通知元が無効なデータ
                        break;
                    case VSM.VSMNotifyType.DidInsert:
                    case VSM.VSMNotifyType.DidRemove:
                        // 新規作成、リセット
                        IsEnabledVolume = vm.Sequence.IsEditableMasterVolume;
                        masterVolumeUpdate();
                        break;
                    case VSM.VSMNotifyType.DidUpdateValue:
                        // 値の変更(離して一確定したとき)
                        masterVolumeUpdate();
                        break;
                }
            }
            // トラック
            else if (observerType == typeof(VSM.WIVSMMidiTrack) || observerType == typeof(VSM.WIVSMAudioTrack))
            {
                // One notification can list several tracks; only the entry equal to this strip's
                // track is acted on.
                foreach (var observeTrack in observer.Objects)
                {
                    if (Track != null && Track.Equals(observeTrack))
                    {
                        switch (notifyType)
                        {
                            case VSM.VSMNotifyType.DidInsert:
                                // 初期化ボタンとかで変わる
                                InsertTrack();
                                break;
                            case VSM.VSMNotifyType.DidUpdateMidiIn:
                                var midiTrack = new WIVSMMidiTrack(Track);
                                // The value is compared first. Assigning it runs the property
                                // callback, which writes the same value back to the track.
                                if (midiTrack != null && IsEnabledMidiRecording != midiTrack.IsEnabledMidiRecording)
                                {
                                    IsEnabledMidiRecording = midiTrack.IsEnabledMidiRecording;
                                }
                                break;
                            case VSM.VSMNotifyType.DidUpdateColor:
                                // 色を変えた時
                                TrackColorBrush = Track.GetSelectedStrokeBrush();
                                break;
                            case VSM.VSMNotifyType.DidUpdateName:
                                //　トラック名が変わったら
                                TrackNameText = Track.Name;
                                break;
                        }
                    }
                }
            }
            // パンポット
            else if (observerType == typeof(VSM.WIVSMPanpot))
            {
                // Only the first notified object is examined. Its Parent must be this strip's
                // track, so the master strip, whose Track is null, always returns here.
                VSM.WIVSMPanpot panpot = observer?.Objects?[0] as VSM.WIVSMPanpot;
                if (!(Track?.Equals(panpot?.Parent) ?? false))
                {
                    // 通知元が無効なデータ
                    return;
                }

                // Works like the master volume update, but for this track's panpot.
                Action panpotUpdate = () =>
                {
                    vm.AutomationUI.ClearPanpot(Track);
                    App.AudioEngine.Automation.ClearPanpot(Track);
                    UpdatePanpot(vm.AutomationUI.Panpot(Track, vm.SongPosition));
                };
                switch (notifyType)
                {
                    case VSM.VSMNotifyType.DidUpdatePos:
                        // 通知元が無効なデータ
                        break;
                    case VSM.VSMNotifyType.DidInsert:
                    case VSM.VSMNotifyType.DidRemove:
                        // オートメーション新規開始、リセット
                        IsEnabledPanpot = Track.IsEditablePanpot;
                        panpotUpdate();
                        break;
                    case VSM.VSMNotifyType.DidUpdateValue:
                        // オートメーション更新(一確定したとき)
                        panpotUpdate();
                        break;
                }
            }
            // ボリューム
            else if (observerType == typeof(VSM.WIVSMTrackVolume))
            {
                // Uses the same ownership test as the panpot branch: the first object's Parent
                // must equal Track.
                VSM.WIVSMTrackVolume trackVolume = observer?.Objects?[0] as VSM.WIVSMTrackVolume;
                if (!(Track?.Equals(trackVolume?.Parent) ?? false))
                {
                    return;
                }

                // Clears and re-reads this track's volume automation in both the UI helper and the
                // engine before redrawing.
                Action volumeUpdate = () =>
                {
                    vm.AutomationUI.ClearVolume(Track);
                    App.AudioEngine.Automation.ClearVolume(Track);
                    UpdateVolume(vm.AutomationUI.Volume(Track, vm.SongPosition));
                };

                switch (notifyType)
                {
                    case VSM.VSMNotifyType.DidUpdatePos:
                        // 通知元が無効なデータ
                        break;
                    case VSM.VSMNotifyType.DidInsert:
                    case VSM.VSMNotifyType.DidRemove:
                        // オートメーション新規開始、リセット
                        IsEnabledVolume = Track.IsEditableVolume;
                        volumeUpdate();
                        break;
                    case VSM.VSMNotifyType.DidUpdateValue:
                        // オートメーション更新(一確定したとき)
                        volumeUpdate();
                        break;
                }
            }
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Throws ApplicationException when Track or the MixerViewModel is missing, so callers must
        /// set both first.
        /// </summary>
        private void InsertTrack()
        {
            if (Track == null)
            {
                // トラック設定前
                throw new System.ApplicationException("対象トラックがnull");
            }

            MixerViewModel vm = DataContext as MixerViewModel;
            if (vm == null)
            {
                throw new System.ApplicationException("MixerViewModelがnull");
            }

            // Rec
            RecVisibility = Track.Type == VSM.VSMTrackType.Audio ? Visibility.Hidden : Visibility.Visible;

            //コントローラー
            RefreshControllers();

            //RecButton
            RefreshRecordingState();

            //トラック名
            TrackNameText = Track.Name;

            //トラック色
            TrackColorBrush = Track.GetSelectedStrokeBrush();

            //パンポット
            IsEnabledPanpot = Track.IsEditablePanpot;

            //ボリューム
            IsEnabledVolume = Track.IsEditableVolume;

            //出力
            AudioEngine engine = App.AudioEngine;
            // Stand-alone mode shows a fixed "Master" output, matching
            // ExternalAudioBusPropertyChanged, which ignores bus changes in that mode. Other modes
            // offer the engine's external bus names.
            if (engine != null && engine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
            {
                xOutputComboBox.Visibility = Visibility.Collapsed;
                xOutputTextBlock.Visibility = Visibility.Visible;
                OutputNameText = "Master";
            }
            else
            {
                xOutputComboBox.Visibility = Visibility.Visible;
                xOutputTextBlock.Visibility = Visibility.Collapsed;
                xOutputComboBox.ItemsSource = App.AudioEngine.GetExternalBusNames;
                // Assigning the track's own bus runs the property callback, but that callback sees
                // the same bus number and writes nothing back.
                ExternalAudioBus = (int)Track.GetBusNo(); 
            }

            //オーディオエフェクト用
            vm.AudioEffectTrackSelectedEvent += new AudioEffectTrackSelectedEventHandler(OnAudioEffectTrackSelected);
        }

        private void UpdatePanpot(int panpot)
        {
            xMixerPanpotControl.RefreshUI(panpot);
        }

        /// <summary>
        /// The automation value is divided by ten before conversion; for example, 123 becomes 12.3
        /// and is passed to Common.CalcVolume, whose result drives the slider.
        /// </summary>
        private void UpdateVolume(int volume)
        {
            double volumeDb = Common.CalcVolume(volume / 10.0);

            xMixerVolumeControl.RefreshUI(volumeDb);
        }

        #endregion
        #region DependencyPropertyChangedCallBack

        /// <summary>
        /// Runs whenever IsEnabledMidiRecording changes. It throws on the master strip and on
        /// non-MIDI tracks, so only MIDI strips may change the property.
        /// </summary>
        private void IsEnabledMidiRecordingPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (Track == null)
            {
                // トラック設定前
                throw new System.ApplicationException("対象トラックがnull");
            }

            if (Track.Type != VSM.VSMTrackType.Midi)
            {
                throw new System.ApplicationException("対象トラックがMidiトラックではない");
            }

            // Despite its name, wasEnabled holds the new value, which is copied onto the track.
            bool wasEnabled = (bool)args.NewValue;
            var midiTrack = new WIVSMMidiTrack(Track);
            if (midiTrack == null)
            {
                throw new System.ApplicationException("Midiトラックがnull");
            }
            midiTrack.IsEnabledMidiRecording = wasEnabled;
        }

        #endregion

        /// <summary>
        /// Redraws the stereo meter from the new level info whenever StereoLevel changes.
        /// </summary>
        private void StereoLevelPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            MixerLevelMeterInfo stereoLevel = (MixerLevelMeterInfo)args.NewValue;

            // Before layout, ActualHeight is zero, so drawing is skipped and the next level update
            // draws instead.
            if (xLevelPanel.ActualHeight <= 0)
            {
                return;
            }

            // 上のオーバー表示
            xPeakL.Visibility = stereoLevel.LlevelOver != 0 ? Visibility.Visible : Visibility.Hidden;
            xPeakR.Visibility = stereoLevel.RlevelOver != 0 ? Visibility.Visible : Visibility.Hidden;
            
            // 実際のレベルメーター調整はここで
            xGreenLevelL.Height = System.Math.Max(0, xLevelPanel.ActualHeight * System.Math.Min(_thresholdValue, stereoLevel.Llevel));
            xYellowLevelL.Height = System.Math.Max(0, xLevelPanel.ActualHeight * System.Math.Min(1, stereoLevel.Llevel));
            xGreenLevelR.Height = System.Math.Max(0, xLevelPanel.ActualHeight * System.Math.Min(_thresholdValue, stereoLevel.Rlevel));
            xYellowLevelR.Height = System.Math.Max(0, xLevelPanel.ActualHeight * System.Math.Min(1, stereoLevel.Rlevel));

            // The text shows the louder channel in dB. Any value at or below VolumeMinDB is shown
            // as VolumeMinDB, with one decimal.
            float rmsLevel = System.Math.Max(stereoLevel.LdB, stereoLevel.RdB);
            rmsLevel = rmsLevel <= (float)Common.VolumeMinDB ? (float)Common.VolumeMinDB : rmsLevel;
            LevelValueText = rmsLevel.ToString("f1");
        }
        
        /// <summary>
        /// Writes a bus chosen in the combo box to the track. This is skipped on the master strip,
        /// without an engine, and in stand-alone mode.
        /// </summary>
        private void ExternalAudioBusPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            MixerViewModel vm = DataContext as MixerViewModel;
            AudioEngine engine = App.AudioEngine;
            if (Track == null || engine == null)
            {
                return;
            }

            if (engine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
            {
                //Aliveのスタンドアロンはトラック単位の出力設定不可
                return;
            }

            int bus = (int)args.NewValue;
            // Only a real change is written. The engine then rebuilds the audio routing for the
            // whole sequence.
            if ((int)Track.GetBusNo() != bus)
            {
                Track.SetBusNo((uint)bus);
                engine.UpdateAudioBus(vm.Sequence);
            }
        }
    }
}
