/*
 * Plays a guide sound for the key pressed on the piano-roll header, using the active part and the
 * pronunciation the view model gives for its lyrics. It runs alongside the base class's
 * highlighting, because OnAttached also registers the base handlers. Black keys are tested before
 * white keys, and only the first key whose bounds contain the pointer is played.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public class PianorollHeaderViewGuideSoundBehavior : PianorollHeaderViewBehaviorBase
	{
		private Rect _rect;
		private Rect _rectHit;

		#region Events

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (!(AssociatedObject.DataContext is MusicalEditorViewModel vm))
			{
				return;
			}

			var part = vm?.ActivePart;
			if (part == null)
			{
				return;
			}
			Point pointerPt = args.GetPosition(AssociatedObject);

			// Every child of this canvas must be a BlackKey, because foreach casts each child to
			// that type.
			foreach (BlackKey child in AssociatedObject.xBlackKeyboardCanvas.Children)
			{
				Point point = child.TranslatePoint(new Point(0, 0), AssociatedObject);
				_rect.X = point.X;
				_rect.Y = point.Y;
				_rect.Width = child.ActualWidth;
				_rect.Height = child.ActualHeight;

				// The pointer becomes a 1x1 rectangle in the same header coordinates as the key
				// bounds, which were translated just above.
				_rectHit.X = pointerPt.X;
				_rectHit.Y = pointerPt.Y;
				_rectHit.Width = 1;
				_rectHit.Height = 1;

				if (_rectHit.IntersectsWith(_rect))
				{
					vm.GetLyrics(part, out _, out string pronounciation);
					App.AudioEngine?.NoteGuideAudio(part, child.RealNumber, pronounciation);
					return;
				}
			}

			// This loop is reached only when no black key contains the pointer, and every child of
			// the white canvas must be a WhiteKey.
			foreach (WhiteKey child in AssociatedObject.xWhiteKeyboardCanvas.Children)
			{
				Point point = child.TranslatePoint(new Point(0, 0), AssociatedObject);
				_rect.X = point.X;
				_rect.Y = point.Y;
				_rect.Width = child.ActualWidth;
				_rect.Height = child.ActualHeight;

				_rectHit.X = pointerPt.X;
				_rectHit.Y = pointerPt.Y;
				_rectHit.Width = 1;
				_rectHit.Height = 1;

				if (_rectHit.IntersectsWith(_rect))
				{
					vm.GetLyrics(part, out _, out string pronounciation);
					App.AudioEngine?.NoteGuideAudio(part, child.RealNumber, pronounciation);
					return;
				}
			}
		}

		#endregion
	}
}
