/*
 * Holds a press on a tempo in a waiting state until the pointer leaves the _s_RectAsobiOnView
 * rectangle; leaving it prepares and begins the drag and hands control to the TempoMove mode. A
 * release before that is treated as a click that adjusts selection, and lost capture just returns
 * to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TempoTrackViewTempoMoveWaitBehavior : TempoTrackViewBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.MouseMove += OnMouseMove;
			AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.MouseMove -= OnMouseMove;
			AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.TempoMoveWait) {
				return;
			}

			Point pt = args.GetPosition(AssociatedObject);

			// Small movements inside the rectangle are ignored, so a click with slight jitter does
			// not start a drag.
			if (_s_RectAsobiOnView.Contains(pt)) {
				return;
			}

			AssociatedObject.PrepareDragTempo(_s_PtDownOnView, _s_TargetTempo);
			AssociatedObject.BeginTempoDrag();
			AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand;

			Mode = BehaviorMode.TempoMove;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.TempoMoveWait) {
				return;
			}

			// Without Ctrl, clicking a selected tempo clears every kind of selection and reselects
			// only this tempo; with Ctrl, a tempo that was selected before the press is
			// deselected.
			if (!_s_IsPressedCtrlKey && _s_TargetTempo.IsSelected) {
				_vm.SelectAllTimeSigs(false);
				_vm.SelectAllTempos(false);
				_vm.SelectAllMasterVolumes(false);
				_vm.SelectAllParts(false);
				_vm.SelectAllTrackVolumes(false);
				_vm.SelectAllTrackPanpots(false);
				_s_TargetTempo.Tempo.IsSelected = true;
				_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
				_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);

			} else if (_s_IsPressedCtrlKey) {
				if (_s_OrgIsSelected) {
					_s_TargetTempo.Tempo.IsSelected = false;
				}
				_vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelection);
			}

			AssociatedObject.ReleaseMouseCapture();
			Mode = BehaviorMode.Idle;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.TempoMoveWait) {
				return;
			}

			Mode = BehaviorMode.Idle;
			
		}
	}
}
