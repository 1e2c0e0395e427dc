/*
 * Shows the active audio part's waveform and applies two edits that rewrite its audio, pitch shift
 * and reverse. Their current settings are stored as named values on effects in the part's effect
 * manager, and those effects are found by GUID. The PitchShift and Reverse dependency properties
 * link the view to these settings: view-model notifications set the properties from the stored
 * values, and the change callbacks render a new wave file only when the new value differs from the
 * stored one, so syncing from the model never re-renders. Each render writes to a new temp folder,
 * then swaps the part's wave file and records the setting inside one transaction.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.WOR;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    /// <summary>
    /// WaveView.xaml の相互作用ロジック
    /// </summary>
    public partial class WaveView : UserControl
    {
        #region DependencyProperty
        // ズーム倍率
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = WaveEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(WaveView), new PropertyMetadata(1.0, (d, e) => (d as WaveView)._scaleTransform.ScaleX = (double)e.NewValue));
        // ピッチシフト
        public static readonly DependencyProperty PitchShiftProperty = DependencyProperty.Register("PitchShift", typeof(double), typeof(WaveView), new PropertyMetadata(0.0, (d, e) => (d as WaveView).PitchShiftPropertyChanged(e)));
        // リバース
        public static readonly DependencyProperty ReverseProperty = DependencyProperty.Register("Reverse", typeof(bool), typeof(WaveView), new PropertyMetadata(false, (d, e) => (d as WaveView).ReversePropertyChanged(e)));
        // 横方向スクロールオフセット
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(WaveView));
        // 横方向スクロールビューポート幅
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(WaveView), new PropertyMetadata(0.0, (d, e) => (d as WaveView).ViewportWidthPropertyChanged(e)));
        /// <summary>
        /// The reverse flag is stored under this value name. The same name is used to read it, to
        /// add it, and to match change notifications in UpdateView.
        /// </summary>
        private static string ReverseParamName { get { return "Reverse Wave"; } }
        /// <summary>
        /// The stored pitch shift in semitones uses this value name, for reading, adding and
        /// matching notifications.
        /// </summary>
        private static string PitchShiftParamName { get { return "Pitch Shift"; } }

        /// <summary>
        /// This property has no getter; setting it goes through the dependency property, whose
        /// callback copies the value into _scaleTransform.ScaleX.
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }
        /// <summary>
        /// Setting a value different from the current one runs PitchShiftPropertyChanged, which can
        /// render a new wave file.
        /// </summary>
        public double PitchShift
        {
            private get { return (double)GetValue(PitchShiftProperty); }
            set { SetValue(PitchShiftProperty, value); }
        }
        /// <summary>
        /// Setting a value different from the current one runs ReversePropertyChanged, which can
        /// render a reversed file.
        /// </summary>
        public bool Reverse
        {
            private get { return (bool)GetValue(ReverseProperty); }
            set { SetValue(ReverseProperty, value); }
        }
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }
        /// <summary>
        /// Changes are passed to the view model's RecalcViewWidth through
        /// ViewportWidthPropertyChanged.
        /// </summary>
        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }
        #endregion DependencyProperty
        #region

        /// <summary>
        /// Horizontal scale used for zooming; only ScaleX ever changes, and it changes from the
        /// zoom property's callback.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);
        #endregion

        public WaveView()
        {
            InitializeComponent();
            // Subscribing waits for Loaded because the view model comes from DataContext; if
            // DataContext is not a WaveEditorViewModel at that point, no updates are received.
            Loaded += WaveViewLoaded;
        }

        #region Event
        private void WaveViewLoaded(object sender,  RoutedEventArgs args)
        {
            WaveEditorViewModel vm = DataContext as WaveEditorViewModel;
            if (vm == null) { return; }

            vm.UpdateViewEvent += UpdateView;
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None) { return; }

            WaveEditorViewModel vm = DataContext as WaveEditorViewModel;
            // Without an active part, nothing is updated for any flag.
            if (vm?.ActivePart == null) { return; }
            WIVSMAudioPart part = vm.ActivePart;

            switch (typeFlags)
            {
                // Activation or a time-scale change refreshes the active part and then resyncs
                // both properties from the stored effect values; because they equal the stored
                // values, the change callbacks do not render.
                case UpdateViewTypeFlag.Active:
                case UpdateViewTypeFlag.TimeScaleLength:
                    if (part != null)
                    {
                        vm.UpdateActivePart();

                        Reverse = IsReverse(part);
                        PitchShift = GetPitchShiftValue(part);
                    }
                    break;
                case UpdateViewTypeFlag.Property:
                    // Property notifications are sorted by the type of the changed objects; each
                    // type branch ends with a break, so only one branch runs.
                    Type type = observer.ObjectsType;
                    VSMNotifyType notify = observer.NotifyType;

                    if (type == typeof(WIVSMAudioTrack))
                    {
                        WIVSMAudioTrack track = part?.Parent;
                        // A part with no parent track ends handling of a track notification.
                        if (track == null) { return; }

                        switch (notify)
                        {
                            case VSMNotifyType.DidUpdateColor:
                                // Only a notification that includes the active part's own track
                                // matters; the wave file info is reloaded once, even if the track
                                // appears several times.
                                foreach (var obj in observer.Objects)
                                {
                                    WIVSMAudioTrack target = obj as WIVSMAudioTrack;
                                    if (target?.Equals(track) != true) { continue; }

                                    // アクティブパートのWaveFile情報を再取得する
                                    vm.UpdateActivePartWaveFile(part);
                                    break;
                                }
                                break;

                            case VSMNotifyType.DidRemove:
                                foreach (var obj in observer.Objects)
                                {
                                    WIVSMAudioTrack target = obj as WIVSMAudioTrack;
                                    if (target?.Equals(track) != true) { continue; }

                                    // When the active part's track is removed, the view model
                                    // picks the active audio part again.
                                    vm.UpdateActiveAudioPart();
                                    break;
                                }
                                break;
                        }

                        break;
                    }

                    if (type == typeof(WIVSMAudioPart))
                    {
                        switch (notify)
                        {
                            case VSMNotifyType.DidUpdateWaveFile:
                                foreach (var obj in observer.Objects)
                                {
                                    WIVSMAudioPart target = obj as WIVSMAudioPart;
                                    // Any changed part equal to the active part has its wave file
                                    // info reloaded.
                                    if (part != null && part.Equals(target)) { vm.UpdateActivePartWaveFile(target); }
                                }
                                break;

                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                                // Inserting or removing parts can change the selection, so the
                                // selection is refreshed.
                                vm.UpdateSelection();
                                break;
                        }
                        break;
                    }

                    if (type == typeof(WIVSMEffectValue))
                    {
                        foreach (var obj in observer.Objects)
                        {
                            WIVSMEffectValue target = obj as WIVSMEffectValue;
                            if (target == null) { continue; }

                            // A reverse value change counts only if its effect belongs to the
                            // active part's effect manager and carries the reverse GUID; any other
                            // change is skipped.
                            if (target.Name == ReverseParamName)
                            {
                                WIVSMAudioEffect effect = target.Parent as WIVSMAudioEffect;
                                string guid = effect?.Id;

                                WIVSMEffectManager parent = effect?.Parent;
                                if (parent == null) { continue; }
                                if (!parent.Equals(part?.EffectManager)) { continue; }

                                if (guid != WEffectController.ReverseGUID) { continue; }

                                switch (notify)
                                {
                                    case VSMNotifyType.DidInsert:
                                    case VSMNotifyType.DidUpdateValue:
                                    case VSMNotifyType.DidRemove:
                                        // Resyncs from storage; the value then equals the stored
                                        // one, so ReversePropertyChanged does not render again.
                                        Reverse = IsReverse(part);
                                        break;
                                }
                            }
                            else if (target.Name == PitchShiftParamName)
                            {
                                // Same filtering as the reverse branch, but using the pitch shift
                                // GUID.
                                WIVSMAudioEffect effect = target.Parent as WIVSMAudioEffect;
                                string guid = effect?.Id;

                                WIVSMEffectManager parent = effect?.Parent;
                                if (parent == null) { continue; }
                                if (!parent.Equals(part?.EffectManager)) { continue; }

                                if (guid != WEffectController.PitchShiftGUID) { continue; }

                                switch (notify)
                                {
                                    case VSMNotifyType.DidInsert:
                                    case VSMNotifyType.DidUpdateValue:
                                    case VSMNotifyType.DidRemove:
                                        PitchShift = GetPitchShiftValue(part);
                                        break;
                                }
                            }
                        }
                    }
                    break;
            }
        }
        private void PitchShiftPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            WIVSMAudioPart part = (DataContext as WaveEditorViewModel)?.ActivePart;
            if (part == null) { return; }

            // The double is cut to whole semitones, so 2.7 becomes 2 and -1.5 becomes -1.
            // Rendering happens only when the result differs from the stored value, which is how
            // resyncs from UpdateView avoid re-rendering.
            int pitch = (int)(double)args.NewValue;
            if (pitch != GetPitchShiftValue(part)) { ExecutePitchShiftWave(part, pitch); }
        }

        private void ReversePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            WIVSMAudioPart part = (DataContext as WaveEditorViewModel)?.ActivePart;
            if (part == null) { return; }

            bool reverse = (bool)args.NewValue;
            // Reversing works as a toggle on the audio: the render flips the current file and
            // stores the opposite flag, so it runs only when the requested state differs from the
            // stored one.
            if (reverse != IsReverse(part)) { ExecuteReverseWave(part); }
        }

        private void ViewportWidthPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            (DataContext as WaveEditorViewModel)?.RecalcViewWidth((double)args.NewValue);
        }
        #endregion Event

        /// <summary>
        /// Scans the part's effects in order and returns the first one whose Id equals guid;
        /// returns null when the part or its manager is null or no effect matches.
        /// </summary>
        private WIVSMAudioEffect GetWaveEditEffect(WIVSMAudioPart part, string guid)
        {
            WIVSMEffectManager manager = part?.EffectManager;
            WIVSMAudioEffect effect = null;
            if (manager != null)
            {
                ulong num = manager.NumAudioEffect;
                for (ulong i = 0; i < num; i++)
                {
                    WIVSMAudioEffect wiEffect = manager.GetAudioEffect(i);
                    if (wiEffect != null && wiEffect.Id == guid)
                    {
                        effect = wiEffect;
                        break;
                    }
                }
            }
            return effect;
        }

        private int GetPitchShiftValue(WIVSMAudioPart part)
        {
            WIVSMAudioEffect effect = GetWaveEditEffect(part, WEffectController.PitchShiftGUID);
            WIVSMEffectValue value = effect?.GetValueByName(PitchShiftParamName);
            // A missing effect and a missing value both read as 0 semitones.
            if (value == null) { return 0; }

            return value.RawInt;
        }

        /// <summary>
        /// When the pitch shift effect is missing, it is inserted at the end of the list (at an
        /// index equal to the current count); the named value is then overwritten or added. Returns
        /// false if the effect or the value cannot be created.
        /// </summary>
        private bool SetPitchShiftValue(WIVSMAudioPart part, int pitchshift)
        {
            WIVSMAudioEffect effect = GetWaveEditEffect(part, WEffectController.PitchShiftGUID);
            if (effect == null)
            {
                WIVSMEffectManager manager = part.EffectManager;
                ulong num = manager.NumAudioEffect;
                effect = manager.InsertAudioEffect(num, WEffectController.PitchShiftGUID);
                if (effect == null) { return false; }
            }

            WIVSMEffectValue value = effect.GetValueByName(PitchShiftParamName);
            if (value != null) { value.RawInt = pitchshift; }
            else if(effect.AddValueInt(PitchShiftParamName, pitchshift) == null) { return false; }

            return true;
        }

        private void ExecutePitchShiftWave(WIVSMAudioPart part, int value)
        {
            // Without an effect manager or a sequence, nothing is rendered.
            if (part?.EffectManager == null) { return; }
            WIVSMSequence sequence = (DataContext as WaveEditorViewModel)?.Sequence;
            if (sequence == null) { return; }

            string tmp = System.IO.Path.GetTempPath();

            using (TimeStretchRenderer renderer = new TimeStretchRenderer())
            {
                string src = part.GetWaveFilePath();
                // The output keeps the source file name and goes in a new random folder under the
                // temp folder. Each edit writes to its own temp path.
                string dstDir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tmp, System.IO.Path.GetRandomFileName())).FullName;
                string dst = System.IO.Path.Combine(dstDir, System.IO.Path.GetFileName(src));
                // The current file already carries the stored shift, so only the difference is
                // rendered: with 2 stored and 5 requested, it renders +3 semitones, which is 300
                // cents.
                int pitchshift = value - GetPitchShiftValue(part);

                // 1つ目の引数(time ratio)は楽譜再生(プレビュー再生)でのテンポ差分からの算出だったけど
                // レンダリングとプレビューの挙動が一致しなくなるので固定値にした
                float pitch = (float)pitchshift * 100.0f;          // 半音 => セント
                WORError err = renderer.RenderAudioFile(src, dst, 1.0f, pitch, null);
                // On a render error a message is shown and the part's wave file and stored value
                // stay as they were.
                if (err != WORError.ErrorNone)
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, string.Format("{0} [{1}]", Properties.Resources.MsgBox_Wave_PitchShift_Error, err));
                    return;
                }

                using (Transaction transaction = new Transaction(sequence))
                {
                    // Result starts false and becomes true only after both the wave swap and the
                    // stored value succeed; a failure throws out of the using block while Result
                    // is still false.
                    transaction.Result = false;
                    if (!part.SetWaveFile(dst)) { throw new ApplicationException("ピッチシフト波形の設定に失敗"); }
                    if (!SetPitchShiftValue(part, value)) { throw new ApplicationException("ピッチシフト値の設定に失敗"); }

                    transaction.Result = true;
                }
            }
        }

        private bool IsReverse(WIVSMAudioPart part)
        {
            WIVSMAudioEffect effect = GetWaveEditEffect(part, WEffectController.ReverseGUID);
            WIVSMEffectValue value = effect?.GetValueByName(ReverseParamName);
            // A missing effect or value means not reversed; any nonzero stored value means
            // reversed.
            if (value == null) { return false; }

            return (value.RawInt != 0);
        }

        /// <summary>
        /// Uses the same create-or-update steps as SetPitchShiftValue and stores the flag as 1 or
        /// 0.
        /// </summary>
        private bool SetReverse(WIVSMAudioPart part, bool reverse)
        {
            WIVSMAudioEffect effect = GetWaveEditEffect(part, WEffectController.ReverseGUID);
            if (effect == null)
            {
                WIVSMEffectManager manager = part.EffectManager;
                ulong num = manager.NumAudioEffect;
                effect = manager.InsertAudioEffect(num, WEffectController.ReverseGUID);
                if (effect == null) { return false; }
            }

            int value = reverse ? 1 : 0;
            WIVSMEffectValue target = effect.GetValueByName(ReverseParamName);
            if (target != null) { target.RawInt = value; }
            else if(effect.AddValueInt(ReverseParamName, value) == null) { return false; }

            return true;
        }

        private void ExecuteReverseWave(WIVSMAudioPart part)
        {
            if (part?.EffectManager == null) { return; }
            WIVSMSequence sequence = (DataContext as WaveEditorViewModel)?.Sequence;
            if (sequence == null) { return; }

            // The file's length in ticks is needed to mirror the part's position and region; a
            // length of zero or less, which includes an unreadable file, cancels the edit.
            int tick = AudioFileLengthTick(part);
            if (tick <= 0) { return; }

            string tmp = System.IO.Path.GetTempPath();

            using (ReverseRenderer renderer = new ReverseRenderer())
            {
                string src = part.GetWaveFilePath();
                // As with the pitch shift edit, output goes to a new random temp folder and keeps
                // the source file name.
                string dstDir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tmp, System.IO.Path.GetRandomFileName())).FullName;
                string dst = System.IO.Path.Combine(dstDir, System.IO.Path.GetFileName(src));

                WORError err = renderer.RenderAudioFile(src, dst, null);
                if (err != WORError.ErrorNone)
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, string.Format("{0} [{1}]", Properties.Resources.MsgBox_Wave_Reverse_Error, err));
                    return;
                }

                using (Transaction transaction = new Transaction(sequence))
                {
                    transaction.Result = false;
                    // The flag is flipped only if the new file was set; each later step runs only
                    // while Result is still true.
                    if (part.SetWaveFile(dst)) { transaction.Result = SetReverse(part, !IsReverse(part)); }
                    
                    if (transaction.Result)
                    {
                        int parttick = part.AbsPosition.Tick;
                        int regbegin = part.Region.TickBegin;
                        int regend = part.Region.TickEnd;
                        // Position and region are mirrored so the same stretch of the timeline
                        // stays covered. With length 1000, the part at 480 and region 100 to 600,
                        // the part moves to 180 and the region becomes 400 to 900, so it still
                        // spans 580 to 1080.
                        VSMAbsTick abs = new VSMAbsTick(parttick + regbegin + regend - tick);
                        // A move is tried only when the position changes; a null track counts as a
                        // failure.
                        if (parttick != abs.Tick)
                        {
                            WIVSMAudioTrack track = part.Parent;
                            transaction.Result = track?.MovePart(abs, track, part) == true;
                        }

                        if (transaction.Result)
                        {
                            int beginoffset = tick - regend;
                            int endoffset = tick - regbegin;
                            // The region is set only when one of its ends differs.
                            if (regbegin != beginoffset || regend != endoffset)
                            {
                                VSMAudioPartRegion region = new VSMAudioPartRegion(beginoffset, endoffset);
                                transaction.Result = part.SetRegion(region);
                            }
                        }
                    }
                }
            }
        }

        private int AudioFileLengthTick(WIVSMAudioPart part)
        {
            if (part == null) { return 0; }

            WIVSMSequence sequence = (DataContext as WaveEditorViewModel)?.Sequence;
            if (sequence == null) { return 0; }

            WaveReader reader = new WaveReader();
            if (reader == null) { return 0; }

            // A read failure returns 0, which ExecuteReverseWave treats as a cancel.
            if (reader.ReadWave(part.GetWaveFilePath()) != WaveReadError.None) { return 0; }
            
            // 波形全体の長さ(プレビュー再生する際にちゃんと聞けるところまで)を算出(波形の場所関係なく0からの長さ)
            int length = sequence.GetTickFromMillisec(part.AbsPosition, reader.GetPlayTime());

            // 波形全体の長さから、現在のオーディオパートの位置を除いた分
            return length - part.AbsPosition.Tick;
        }
    }
}
