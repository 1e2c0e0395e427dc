/*
 * While write mode is active, a left-button press inserts a time signature at the bar under the
 * press position held in _s_PtDownOnViewCanvasGrid, then sets the mode back to Idle and releases
 * mouse capture. Button-up and capture loss only reset the mode, and only while write mode is
 * still active.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TimeSigTrackViewTimeSigWriteBehavior : TimeSigTrackViewIdleBehaviorBase
	{
		#region Methods:TimeSigWrite
		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}
		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.TimeSigWrite) return;
			var _astart = this.AssociatedObject.PointToBar(_s_PtDownOnViewCanvasGrid);
			// The new time signature copies the value of the one in force before the target bar,
			// or the sequence default when there is none.
			var _latesttimesig = _vm.GetTimeSigBeforePosBar(_astart);
			var _newvalue = (_latesttimesig != null) ? _latesttimesig.Value : _vm.Sequence.DefaultTimeSigValue;
			using (new Transaction(_vm.Sequence))
			{
				var _newtimesig = _vm.Sequence.InsertTimeSig(_astart, _newvalue);
				// A null result means the insertion was refused: the user is told and nothing is
				// selected.
				if (_newtimesig == null) { MessageBoxDeliverer.GeneralError(
					Application.Current.MainWindow, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Add_TimeSig_Error); }
				else _newtimesig.IsSelected = true;
			}
			// This runs on success and on failure, so one press writes at most one time signature.
			this.Mode = BehaviorMode.Idle;
			this.AssociatedObject.ReleaseMouseCapture();
		}
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.TimeSigWrite) return;
			this.Mode = BehaviorMode.Idle;
			this.AssociatedObject.ReleaseMouseCapture();
		}
		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			// Capture is already gone here, so only the mode is reset.
			if (this.Mode != BehaviorMode.TimeSigWrite) return;
			this.Mode = BehaviorMode.Idle;
		}
		#endregion
	}
}
