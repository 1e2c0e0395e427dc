using System;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    //
    // ViewModel
    //
    public class WaveEditorViewModel : DependencyObject
    {
        /// <summary>
        /// Width of one second of wave at zoom 1, the unit the time scale draws with.
        /// </summary>
        private const double _widthPerSecond = 100.0;

        #region DependencyProperties

        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            DependencyProperty.Register(nameof(ViewCanvasHorizontalZoom), typeof(double), typeof(WaveEditorViewModel),
                new PropertyMetadata(1.0, (d, e) => (d as WaveEditorViewModel).CalcViewWidth()));

        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        public static readonly DependencyProperty SliderHorizontalZoomProperty =
            DependencyProperty.Register(nameof(SliderHorizontalZoom), typeof(double), typeof(WaveEditorViewModel), new PropertyMetadata(1.0));

        public double SliderHorizontalZoom
        {
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }

        #endregion

        #region Events

        public UpdateAudioEffectDelegate UpdateAudioEffect;
        public event UpdateViewEventHandler UpdateViewEvent;

        #endregion

        /// <summary>
        /// These are the slider bounds; ViewCanvasHorizontalZoom itself is not clamped here.
        /// </summary>
        public double HorizontalZoomMinimum { get { return 1.0; } }
        public double HorizontalZoomMaximum { get { return 10.0; } }
        public double ViewDrawHorizontalZoom { get; set; } = 1.0;
        public double? HorizontalZoomCenter { get; set; }
        public double HorizontalScrollAfterZoom { get; set; }

        /// <summary>
        /// Width of the wave view: the whole wave at the current zoom, at least the viewport.
        /// </summary>
        public double ViewWidth { get; private set; }

        /// <summary>
        /// Width of the whole wave at the current zoom.
        /// </summary>
        public double WaveWidth { get; private set; }
        private double _viewportWidth;

        public WIVSMAudioPart ActivePart { get; private set; }
        public WaveReader WaveReader { get; private set; }

        public WIVSMSequence Sequence
        {
            // Null when there is no main window or its DataContext is not a MainViewModel.
            get { return ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence; }
        }

        public void ConnectUpdateViewModel(MainViewModel mainVM)
        {
            if (mainVM == null) return;

            // Each call adds another handler, so connecting the same MainViewModel twice handles
            // every change twice.
            mainVM.UpdateViewModelEvent += new UpdateViewModelDelegate(this.UpdateViewModelChanged);
        }

        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserver:
                    if (addition is WIVSMUpdateObserver observer)
                    {
                        // Subscribed each time an observer arrives and never removed here, so the
                        // same observer passed twice notifies twice.
                        observer.Notified += OnUpdateObserverNotified;
                        UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UpdateObserver, observer);
                    }
                    break;

                case UpdateViewModelKind.Sequence:
                    // The effect view gets the new sequence first, then the views redraw, then the
                    // active part is taken from the new sequence.
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.Sequence, Sequence);
                    DoUpdateView(this, UpdateViewTypeFlag.Sequence);
                    UpdateActiveAudioPart();
                    break;

                case UpdateViewModelKind.ActivePart:
                    // Only audio parts are edited here; a null part clears the editor.
                    if (!(addition is WIVSMPart part) || part.Type == VSMPartType.Audio)
                    {
                        UpdateActiveAudioPart();
                    }
                    break;

                case UpdateViewModelKind.Selection:
                    if (addition is UpdateEventType eventType && eventType == UpdateEventType.Part)
                    {
                        UpdateSelection();
                    }
                    break;

                case UpdateViewModelKind.ClosingSequence:
                    // The part and the wave are cleared before the views update, so they draw an
                    // empty editor for the closed sequence.
                    ActivePart = null;
                    WaveReader = null;
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, null);
                    DoUpdateView(this, UpdateViewTypeFlag.Active);
                    break;
            }
        }

        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            // A change of the active part's length changes the length of the time scale.
            if (args.ObjectsType == typeof(WIVSMAudioPart) && args.NotifyType == VSMNotifyType.DidUpdateDuration && ActivePart != null)
            {
                foreach (var obj in args.Objects)
                {
                    if (ActivePart.Equals(obj))
                    {
                        DoUpdateView(this, UpdateViewTypeFlag.TimeScaleLength);
                        break;
                    }
                }
            }
            // Every notification, whether or not it concerns the active part, is passed on as a
            // property update.
            DoUpdateView(this, UpdateViewTypeFlag.Property, args);
        }

        /// <summary>
        /// Takes the main view model's active part when it is an audio part and makes its effects
        /// the target of the effect view.
        /// </summary>
        public void UpdateActiveAudioPart()
        {
            MainViewModel mainVM = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            WIVSMAudioPart part = mainVM?.ActivePart as WIVSMAudioPart;
            // The loaded wave is kept only while the same part stays active; a different or no
            // part drops it until UpdateActivePartWaveFile reads it again.
            if (part == null || !part.Equals(ActivePart)) { WaveReader = null; }
            ActivePart = part;

            UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, ActivePart?.EffectManager);
            DoUpdateView(this, UpdateViewTypeFlag.Active);
        }

        /// <summary>
        /// Reads the active part's wave again.
        /// </summary>
        public void UpdateActivePart()
        {
            UpdateActivePartWaveFile(ActivePart);
        }

        public void UpdateActivePartWaveFile(WIVSMAudioPart part)
        {
            // Only the active part's wave is read; a call for any other part does nothing.
            if (part == null || !part.Equals(ActivePart)) { return; }

            WaveReader reader = new WaveReader();
            // On a read error there is no reader, so WaveWidth becomes 0 and the canvas draws
            // nothing.
            WaveReader = (reader.ReadWave(part.GetWaveFilePath()) == WaveReadError.None) ? reader : null;

            CalcViewWidth();
            DoUpdateView(this, UpdateViewTypeFlag.Updated);
        }

        public void UpdateSelection()
        {
            DoUpdateView(this, UpdateViewTypeFlag.Selection);
        }

        public void RecalcViewWidth(double viewportWidth)
        {
            _viewportWidth = viewportWidth;
            CalcViewWidth();
            DoUpdateView(this, UpdateViewTypeFlag.Updated);
        }

        private void CalcViewWidth()
        {
            // Example: a play time of 2500 at zoom 2 gives 2500 / 1000 × 100 × 2 = 500 wide.
            WaveWidth = (WaveReader == null) ? 0.0 : WaveReader.GetPlayTime() / 1000.0 * _widthPerSecond * ViewCanvasHorizontalZoom;
            // The view is never narrower than the viewport, so a short or missing wave still fills
            // it; until RecalcViewWidth runs, the viewport counts as 0.
            ViewWidth = Math.Max(_viewportWidth, WaveWidth);
        }
    }
}
