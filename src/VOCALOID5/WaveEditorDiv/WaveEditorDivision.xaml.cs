/*
 * Hosts the wave editor panel: it shows the waveform viewer and the pitch and reverse controls
 * only while there is an active part and exactly one audio part is selected, and it keeps the
 * waveform canvas informed of the scrolled-in region. The constructor connects the view model's
 * effect updates to the embedded audio effect view and subscribes to view updates and scroll
 * changes, so both work from construction onward.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    /// <summary>
    /// WaveEditorDivision.xaml の相互作用ロジック
    /// </summary>
    public partial class WaveEditorDivision : UserControl
    {
        public WaveEditorDivision()
        {
            InitializeComponent();

            // Effect updates raised by this panel's view model go straight to the effect view's
            // model, and that view is set to respond to audio-part notifications.
            _vm.UpdateAudioEffect += xAudioEffectView._vm.UpdateAudioEffect;
            xAudioEffectView._vm.NotifyResponse = NotifyResponseType.AudioPart;

            _vm.UpdateViewEvent += UpdateView;
            // Every scroll change resends the visible rectangle, so the canvas follows changes to
            // both the offset and the viewport size.
            xWaveViewer.ScrollChanged += (sender, args) => UpdateViewport();
        }

        public void UpdateViewport()
        {
            // The rectangle is in the scroll viewer's content coordinates: the offsets give its
            // top-left corner and the viewport sizes give its width and height.
            Rect viewport = new Rect(xWaveViewer.HorizontalOffset, xWaveViewer.VerticalOffset, xWaveViewer.ViewportWidth, xWaveViewer.ViewportHeight);
            xWaveView.xWaveViewControl.xCanvasWave.UpdateViewportBinary(viewport);
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None) { return; }
            if (_vm == null) { return; }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Active:
                case UpdateViewTypeFlag.Selection:
                case UpdateViewTypeFlag.TimeScaleLength:
                    // With no active part, all three areas are hidden whatever the selection is.
                    if (_vm.ActivePart == null)
                    {
                        xWaveViewer.Visibility = Visibility.Hidden;
                        xChangePitchGrid.Visibility = Visibility.Hidden;
                        xReverseGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        List<WIVSMAudioPart> selects = _vm.Sequence?.SelectedAudioParts;
                        // A null selection list leaves the current visibility unchanged; otherwise
                        // the editor shows only for a single selected part, so selecting none or
                        // several parts hides it.
                        if (selects != null)
                        {
                            if (selects.Count == 1)
                            {
                                xWaveViewer.Visibility = Visibility.Visible;
                                xChangePitchGrid.Visibility = Visibility.Visible;
                                xReverseGrid.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                xWaveViewer.Visibility = Visibility.Hidden;
                                xChangePitchGrid.Visibility = Visibility.Hidden;
                                xReverseGrid.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                    break;
            }
        }
    }
}
