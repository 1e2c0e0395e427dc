/*
 * Handles mouse input on the parameter area, but only while the shared mode is Idle. On a wheel
 * turn or a left click during playback, both handlers first pause auto-scroll through the main
 * window's view model. The wheel handler then zooms on Ctrl+Shift, or else scrolls the ruler and
 * the piano roll together.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewEmotionIdleBehaviorBase : ParameterViewEmotionBehaviorBase
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.MouseWheel += new MouseWheelEventHandler(this.OnMouseWheel);
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseWheel -= new MouseWheelEventHandler(this.OnMouseWheel);
            this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs args)
        {
            // Zero is Idle, the only enum member.
            if (this.Mode != 0)
                return;
            if (!(this.AssociatedObject.DataContext is MusicalEditorViewModel dataContext))
                return;
            // Switches only when auto-scroll is On and nothing is recording. The new TemporaryOff
            // value goes to the main window's view model, not to this control's view model.
            if (App.AudioEngine.IsPlaying && !dataContext.IsRecording() && dataContext.AutoScrollMode == AutoScrollMode.On && ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel dataContext1))
                dataContext1.AutoScrollMode = AutoScrollMode.TemporaryOff;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None)
            {
                // Zoom moves by one HorizontalZoomOffset and is clamped. With slider 5, offset 1
                // and maximum 10, a positive delta gives 6, and at 10 it stays 10.
                dataContext.SliderHorizontalZoom = args.Delta > 0 ? Math.Min(dataContext.HorizontalZoomMaximum, dataContext.SliderHorizontalZoom + dataContext.HorizontalZoomOffset) : Math.Max(dataContext.HorizontalZoomMinimum, dataContext.SliderHorizontalZoom - dataContext.HorizontalZoomOffset);
                args.Handled = true;
            }
            else
            {
                MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
                // Subtracting Delta moves the view left on a positive wheel turn: offset 500 with
                // Delta 120 gives 380. Both viewers get the same shift so they stay aligned, and
                // the event is not marked handled here.
                mainWindow?.xMusicalEditorDiv?.xRulerViewer?.ScrollToHorizontalOffset(mainWindow.xMusicalEditorDiv.xRulerViewer.ContentHorizontalOffset - (double)args.Delta);
                mainWindow?.xMusicalEditorDiv?.xPianorollViewer?.ScrollToHorizontalOffset(mainWindow.xMusicalEditorDiv.xPianorollViewer.ContentHorizontalOffset - (double)args.Delta);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != 0)
                return;
            if (!(this.AssociatedObject.DataContext is MusicalEditorViewModel dataContext))
                return;
            if (App.AudioEngine.IsPlaying && !dataContext.IsRecording() && dataContext.AutoScrollMode == AutoScrollMode.On && ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel dataContext1))
                dataContext1.AutoScrollMode = AutoScrollMode.TemporaryOff;
        }
    }
}
