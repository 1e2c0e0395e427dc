using Ralleria.VOCALOID.VOCALOID5.MixerDiv;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    /// <summary>
    /// MixerView.xaml の相互作用ロジック
    /// </summary>
    public partial class MixerView : UserControl
    {
        public MixerView()
        {
            InitializeComponent();

            // Loaded can fire again whenever the control is re-added to the visual tree, so the
            // handler removes itself below and the view model events are hooked only once.
            this.Loaded += OnMixerViewLoaded;
        }

        private void OnMixerViewLoaded(object sender, RoutedEventArgs args)
        {
            // DataContext is read at load time, after construction, and is expected to be a
            // MixerViewModel.
            MixerViewModel vm = this.DataContext as MixerViewModel;

            vm.TrackMuteSoloDidChangedEvent += OnTrackMuteSoloChanged;
            vm.TrackRecordingDidChangedEvent += OnTrackRecordingChanged;
            vm.UpdateViewEvent += UpdateView;

            // remove handler
            this.Loaded -= OnMixerViewLoaded;
        }

        /// <summary>
        /// Only mute and solo state is pushed from the model to existing faders; no fader is added,
        /// removed or reordered here.
        /// </summary>
        private void OnTrackMuteSoloChanged(VSM.WIVSMTrack track)
        {
            // Track のミュートとソロの復元のみ Model -> View の反映をする

            foreach (var faderControl in xTracksStackPanel.Children.OfType<MixerFaderControl>())
            {
                faderControl.RefreshControllers();
            }
        }

        private void OnTrackRecordingChanged(VSM.WIVSMMidiTrack track)
        {
            foreach (var faderControl in xTracksStackPanel.Children.OfType<MixerFaderControl>())
            {
                faderControl.RefreshRecordingState();
            }
        }

        #region Update VIEW

        /// <summary>
        /// typeFlags is compared with ==, so a value that combines several flags matches no case
        /// and is ignored.
        /// </summary>
        private void UpdateView(Object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, Object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
                return;

            MixerViewModel vm = this.DataContext as MixerViewModel;
            if (vm?.Sequence == null)
                return;

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Sequence:
                    // The master fader is rebuilt first, then the track faders, then the engine
                    // mute inputs, and finally the effect selection is reset to the master.
                    SetMasterFaderControl(vm);
                    BuildTracksStackPanel(vm);

                    // Initialize the mute setting of all tracks.
                    for (ulong i=0; i < vm.Sequence.NumTrack; i++)
                    {
                        VSM.WIVSMTrack track = vm.Sequence.GetTrack(i);
                        App.AudioEngine.SetMixerInputEnabled((uint)i, !vm.IsMute(track));
                    }

                    // Selecting the Sequence itself means the master is the effect target.
                    vm.AudioEffectTrackSelector = vm.Sequence;
                    break;

                case UpdateViewTypeFlag.Model:
                    // A Model notification must carry an observer, because its fields are read
                    // before any null check.
                    System.Type type = observer.ObjectsType;
                    VSM.VSMNotifyType notifyType = observer.NotifyType;

                    if (type == typeof(VSM.WIVSMMidiTrack) || type == typeof(VSM.WIVSMAudioTrack))
                    {
                        switch (notifyType)
                        {
                            case VSM.VSMNotifyType.DidInsert:
                                // Objects that are not tracks become null entries, and
                                // InsertFaderControl skips them.
                                List<VSM.WIVSMTrack> insertTracks = observer?.Objects?.ConvertAll(obj => obj as VSM.WIVSMTrack);
                                InsertFaderControls(vm, insertTracks);
                                // Insert positions come from model indexes and can land off by one
                                // when the panel is partly built, so the sort that follows fixes
                                // the final order.
                                SortFaderControls(vm);
                                RefreshFaderTrackNo();
                                break;

                            case VSM.VSMNotifyType.DidRemove:
                                List<VSM.WIVSMTrack> removeTracks = observer?.Objects?.ConvertAll(obj => obj as VSM.WIVSMTrack);
                                RemoveFaderControls(vm, removeTracks);
                                RefreshFaderTrackNo();
                                break;

                            case VSM.VSMNotifyType.DidUpdatePos:
                                SortFaderControls(vm);
                                RefreshFaderTrackNo();
                                break;
                        }
                    }
                    break;
            }
        }

        #endregion


        #region for Master Track MixerFaderControl

        /// <summary>
        /// Set the Master track's MixerFaderControl.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        private void SetMasterFaderControl(MixerViewModel vm)
        {
            // ① Clear the binding setting
            BindingOperations.ClearAllBindings(xMixerMasterControl);

            // ② Clear the Event handler
            App.AudioEngine.MasterStereoLevelChanged -= xMixerMasterControl.OnMasterStereoLevelChanged;
            vm.AudioEffectTrackSelectedEvent -= xMixerMasterControl.OnAudioEffectTrackSelected;
            xMixerMasterControl.RemoveUpdateViewEvent();

            // ③ Add the Track, Setting the Event handler
            App.AudioEngine.MasterStereoLevelChanged += xMixerMasterControl.OnMasterStereoLevelChanged;
            vm.AudioEffectTrackSelectedEvent += xMixerMasterControl.OnAudioEffectTrackSelected;
            xMixerMasterControl.AddUpdateViewEvent();

            // ④ Initialize the MixerFaderControl
            xMixerMasterControl.InitMixerFaderControl();
        }

        #endregion


        #region for Tracks StackPanel

        /// <summary>
        /// Rebuild the Track's MixerFaderControl StackPanel.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        private void BuildTracksStackPanel(MixerViewModel vm)
        {
            // ① Clear events and bindings
            foreach (var faderControl in xTracksStackPanel.Children.OfType<MixerFaderControl>())
            {
                // Old faders drop their track, bindings and engine events before the panel is
                // cleared, so a discarded fader no longer receives level updates.
                faderControl.Track = null;
                BindingOperations.ClearAllBindings(faderControl);

                App.AudioEngine.TrackStereoLevelChanged -= faderControl.OnTrackStereoLevelChanged;
                vm.AudioEffectTrackSelectedEvent -= faderControl.OnAudioEffectTrackSelected;
                faderControl.RemoveUpdateViewEvent();
            }

            // ② Clear Control
            xTracksStackPanel.Children.Clear();

            // ③ Insert Control
            InsertFaderControls(vm, vm?.Sequence?.Tracks);

            RefreshFaderTrackNo();
        }

        /// <summary>
        /// Insert the Track's MixerFaderControls.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        /// <param name="tracks">List<VSM.WIVSMTrack></param>
        private void InsertFaderControls(MixerViewModel vm, List<VSM.WIVSMTrack> tracks)
        {
            if (vm?.Sequence == null || tracks == null)
                return;

            // Because the model list position and the UI list position have different orders,
            // Align the lists each other to set them in the UI at the Model list position.
            foreach (var item1 in vm.Sequence.Tracks)
            {
                foreach (var item in tracks)
                {
                    if (item1.Equals(item))
                    {
                        InsertFaderControl(vm, item);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Insert the Track's MixerFaderControl.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        /// <param name="track">VSM.WIVSMTrack</param>
        private void InsertFaderControl(MixerViewModel vm, VSM.WIVSMTrack track)
        {
            if (vm?.Sequence == null || track == null)
                return;

            // ① Create a Track MixerFaderControl.
            UInt64 trackIndex = vm.Sequence.IndexOf(track);
            var faderControl = new MixerFaderControl()
            {
                Track = track,
            };

            // ② Insert the Track MixerFaderControl UI.
            int pos = (int)trackIndex;
            if( pos > xTracksStackPanel.Children.Count)
            {
				pos = xTracksStackPanel.Children.Count;
            }
			xTracksStackPanel.Children.Insert(pos, faderControl);

            // ③ Add the Track, Setting the Event handler
            App.AudioEngine.TrackStereoLevelChanged += faderControl.OnTrackStereoLevelChanged;
            vm.AudioEffectTrackSelectedEvent += faderControl.OnAudioEffectTrackSelected;
            faderControl.AddUpdateViewEvent();

            // ④ Initialize the MixerFaderControl
            faderControl.InitMixerFaderControl();
        }


        /// <summary>
        /// Remove the Track's MixerFaderControl.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        /// <param name="tracks">List<VSM.WIVSMTrack></param>
        private void RemoveFaderControls(MixerViewModel vm, List<VSM.WIVSMTrack> tracks)
        {
            // tracks must be non-null here; unlike the insert path, there is no guard.
            for(int index=0; index < tracks.Count; index++)
            {
                VSM.WIVSMTrack track = tracks[index];

                foreach (var faderControl in xTracksStackPanel.Children.OfType<MixerFaderControl>())
                {
                    if (track.Equals(faderControl.Track))
                    {
                        // Clear bindings
                        BindingOperations.ClearAllBindings(faderControl);

                        // Clear events.
                        App.AudioEngine.TrackStereoLevelChanged -= faderControl.OnTrackStereoLevelChanged;
                        vm.AudioEffectTrackSelectedEvent -= faderControl.OnAudioEffectTrackSelected;
                        faderControl.RemoveUpdateViewEvent();

                        // Remove the control
                        xTracksStackPanel.Children.Remove(faderControl);

                        // If the removed track held the effect selection, the selection falls back
                        // to the master.
                        if (track.Equals(vm.AudioEffectTrackSelector))
                        {
                            vm.AudioEffectTrackSelector = vm.Sequence;
                            // Track の選択はリストから削除されると Master になる
                            break;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sort the Track's MixerFaderControls by Model Sequence.
        /// </summary>
        /// <param name="vm">MixerViewModel</param>
        private void SortFaderControls(MixerViewModel vm)
        {
            // The panel is rebuilt in model order; a fader whose track is no longer in the
            // sequence is not re-added.
            if (vm?.Sequence == null)
                return;

            // Model の Sequence 情報を入れておくリスト
            List<MixerFaderControl> orderdFaderListing = new List<MixerFaderControl>();

            // Model における Track の位置関係の順序情報
            List<VSM.WIVSMTrack> orderTracks = vm.Sequence.Tracks;

            // Because the model list position and the UI list position have different orders,
            // Align the lists each other to set them in the UI at the Model list position.
            // Model の上から順に並べていく。
            foreach (var item in vm.Sequence.Tracks)
            {
                foreach(var item1 in orderTracks)
                {
                    if(item.Equals(item1))
                    {
                        // 見つからなかったら次のトラック

                        foreach(var item2 in xTracksStackPanel.Children)
                        {
                            var faderControl = item2 as MixerFaderControl;
                            if (faderControl?.Track?.Equals(item1) ?? false)
                            {
                                // 一致したら並び替える
                                orderdFaderListing.Add(faderControl);
                                break;
                            }
                        }
                    }
                }
            }

            // Fader 側の UI を一度クリアしておく
            xTracksStackPanel.Children.Clear();

            // Model 側に登録されている、Track の位置関係を元に、
            // UI ポジションを再構築する。
            foreach (var item in orderdFaderListing)
            {
                xTracksStackPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// Refresh the Track's Fader Track Number.
        /// </summary>
        private void RefreshFaderTrackNo()
        {
            // Track numbers are 1-based and follow the panel order, so they must be refreshed
            // after every insert, remove or sort.
            UInt64 num = 1;
            foreach (var faderControl in xTracksStackPanel.Children.OfType<MixerFaderControl>())
            {
                faderControl.TrackNoText = num.ToString();
                num++;
            }
        }

        #endregion

    }
}
