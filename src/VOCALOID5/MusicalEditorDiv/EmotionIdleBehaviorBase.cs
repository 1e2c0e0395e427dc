/*
 * Provides the mouse handling shared by the idle emotion behaviors: wheel zoom and scroll, a
 * piano-keyboard highlight that follows the pointer, and pausing auto-scroll during playback. Each
 * handler acts only while Mode is Idle. The derived class subscribes its own handlers next to
 * these.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	using System.Windows;
	using System.Windows.Input;

	public class EmotionIdleBehaviorBase : EmotionBehaviorBase
	{
		protected override void OnAttached()
		{
			AssociatedObject.Cursor					= Cursors.Arrow;

			AssociatedObject.MouseWheel				+= OnMouseWheel;
			AssociatedObject.MouseMove				+= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown	+= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeave				+= OnMouseLeave;
        }

		protected override void OnDetaching()
		{
			AssociatedObject.MouseWheel				-= OnMouseWheel;
			AssociatedObject.MouseMove				-= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown	-= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeave				-= OnMouseLeave;
		}

		void OnMouseWheel(object sender, MouseWheelEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;

			var viewModel					= AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			// During playback that is not recording, a wheel turn with auto-scroll On switches the
			// main window's view model to TemporaryOff; the left press runs the same check.
			if (App.AudioEngine.IsPlaying && !viewModel.IsRecording() && viewModel.AutoScrollMode == AutoScrollMode.On) {
				if (Application.Current?.MainWindow is MainWindow mainWindow
				    && mainWindow.DataContext is MainViewModel mainViewModel) {
					mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
				}
			}

			// Ctrl+Shift is tested before Ctrl alone, so it zooms horizontally rather than
			// vertically. A positive Delta steps the slider up by the offset, clamped to the
			// maximum: slider 9.5, offset 1 and maximum 10 give 10. A negative Delta steps down
			// and is clamped to the minimum.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
				viewModel.SliderHorizontalZoom					= 0 < args.Delta ? System.Math.Min(viewModel.HorizontalZoomMaximum, viewModel.SliderHorizontalZoom + viewModel.HorizontalZoomOffset) :
				System.Math.Max(viewModel.HorizontalZoomMinimum, viewModel.SliderHorizontalZoom - viewModel.HorizontalZoomOffset);
                args.Handled									= true;
			} else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
				viewModel.SliderVerticalZoom					= 0 < args.Delta ? System.Math.Min(viewModel.VerticalZoomMaximum, viewModel.SliderVerticalZoom + viewModel.VerticalZoomOffset) :
				System.Math.Max(viewModel.VerticalZoomMinimum, viewModel.SliderVerticalZoom - viewModel.VerticalZoomOffset);
				args.Handled									= true;
			} else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
				if (Application.Current?.MainWindow is MainWindow mainWindow) {
					mainWindow.xMusicalEditorDiv?.xRulerViewer?.ScrollToHorizontalOffset(mainWindow.xMusicalEditorDiv.xRulerViewer.ContentHorizontalOffset - args.Delta);
				}
				if (Application.Current?.MainWindow is MainWindow mainWindow2) {
					mainWindow2.xMusicalEditorDiv?.xPianorollViewer?.ScrollToHorizontalOffset(mainWindow2.xMusicalEditorDiv.xPianorollViewer.ContentHorizontalOffset - args.Delta);
				}
				args.Handled									= true;
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			
            var viewModel                           = AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			Point mousePoint						= args.GetPosition(AssociatedObject);

            // Maps the pointer's Y within the element's height to a note number and highlights
            // that key.
            int noteNumber                          = viewModel.GetNoteNumber(AssociatedObject.ActualHeight, mousePoint);
			viewModel.UpdateKeyboardHighlight(noteNumber);
        }

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;

			var viewModel							= AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			if (App.AudioEngine.IsPlaying && !viewModel.IsRecording() && viewModel.AutoScrollMode == AutoScrollMode.On) {
				if (Application.Current?.MainWindow is MainWindow mainWindow
				    && mainWindow.DataContext is MainViewModel mainViewModel) {
					mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
				}
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			var viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			// Passes -1 in place of a note number when the pointer leaves.
			viewModel.UpdateKeyboardHighlight(-1);
		}
	}
}
