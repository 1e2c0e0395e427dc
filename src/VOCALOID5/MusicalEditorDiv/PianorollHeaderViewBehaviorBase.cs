/*
 * Adds keyboard handling to the piano-roll header. Ctrl plus the mouse wheel steps the view
 * model's vertical zoom. A left press highlights the key under the pointer, and the highlight ends
 * when the button is released or the pointer leaves. Key lookup hit-tests the black keyboard
 * canvas first and the white one only when no black key is found, so a point over both picks the
 * black key.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public class PianorollHeaderViewBehaviorBase : Behavior<PianorollHeaderView>
	{
		#region Events

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseWheel += OnMouseWheel;
			AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
			AssociatedObject.MouseLeave += OnMouseLeave;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseWheel -= OnMouseWheel;
			AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
			AssociatedObject.MouseLeave -= OnMouseLeave;
		}

		private void OnMouseWheel(object sender, MouseWheelEventArgs args)
		{
			if (!(AssociatedObject.DataContext is MusicalEditorViewModel vm))
			{
				return;
			}
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				// Each step adds or subtracts VerticalZoomOffset and is clamped to the range: with
				// zoom 4.5, offset 1 and maximum 5, scrolling up gives 5, not 5.5.
				vm.SliderVerticalZoom = args.Delta > 0 ?
					Math.Min(vm.VerticalZoomMaximum, vm.SliderVerticalZoom + vm.VerticalZoomOffset) :
					Math.Max(vm.VerticalZoomMinimum, vm.SliderVerticalZoom - vm.VerticalZoomOffset);
				// The event is marked handled only when Ctrl is held, so a plain wheel turn still
				// reaches other handlers.
				args.Handled = true;
			}
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (!(AssociatedObject.DataContext is MusicalEditorViewModel))
			{
				return;
			}

			Point pt = args.GetPosition(AssociatedObject);
			BlackKey blackKey = FindBlackKey(pt);
			if (blackKey != null)
			{
				AssociatedObject.RedrawKeyboardHighlight(blackKey.RealNumber);
			}
			else
			{
				WhiteKey whiteKey = FindWhiteKey(pt);
				if (whiteKey != null)
				{
					AssociatedObject.RedrawKeyboardHighlight(whiteKey.RealNumber);
				}
			}
		}

		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			// Mouse leave sends the same -1, so releasing the button and leaving the header clear
			// the highlight in the same way.
			AssociatedObject.RedrawKeyboardHighlight(-1);
		}

		private void OnMouseLeave(object sender, MouseEventArgs args)
		{
			AssociatedObject.RedrawKeyboardHighlight(-1);
		}

		public WhiteKey FindWhiteKey(Point pt)
		{
			WhiteKey hitKey = null;

			VisualTreeHelper.HitTest(
				AssociatedObject.xWhiteKeyboardCanvas,
				null,
				result =>
				{
					// A white key is recognised by the Border built from its template. Hit-testing
					// stops at the first such Border and returns that key; if none is found the
					// result is null.
					if (result.VisualHit is System.Windows.Controls.Border border && border.TemplatedParent is WhiteKey templatedParent)
					{
						if (templatedParent is WhiteKey key)
						{
							hitKey = key;
							return HitTestResultBehavior.Stop;
						}
					}
					return HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(pt));

			return hitKey;
		}

		public BlackKey FindBlackKey(Point pt)
		{
			BlackKey hitKey = null;

			VisualTreeHelper.HitTest(
				AssociatedObject.xBlackKeyboardCanvas,
				null,
				result =>
				{
					// A black key is recognised by its template's Canvas rather than by a Border.
					if (result.VisualHit is System.Windows.Controls.Canvas canvas && canvas.TemplatedParent is BlackKey templatedParent)
					{
						if (templatedParent is BlackKey key)
						{
							hitKey = key;
							return HitTestResultBehavior.Stop;
						}
					}
					return HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(pt));

			return hitKey;
		}

		#endregion
	}
}
