/*
 * Handles a left-button press on a track-view part, but only while the inherited Mode is
 * IsDoubleClick, using the target part and Ctrl state held by the base class. A Ctrl press adds
 * the part to the selection. A plain single click makes the part the only selected item. Both then
 * set the active part and track and move Mode to PartMoveWait. A double click opens the part's
 * editor, scrolls the piano roll toward the clicked time, and returns Mode to Idle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TrackViewIsDoubleClickBehavior : TrackViewBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			// Removing the handler on detach keeps a detached behavior from reacting to presses.
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.IsDoubleClick)
			{
				return;
			}

			if (_s_IsPressedCtrlKey)
			{
				if (!_s_TargetUIPart.Part.IsSelected)
				{
					_s_TargetUIPart.Part.IsSelected = true;
					_vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
				}

				// With no active track, the part becomes active only while the main window's lower
				// zone is shown; otherwise the active track is switched to follow the whole
				// current selection.
				if (_vm.ActiveTrack == null)
				{
					if (Application.Current?.MainWindow is MainWindow ctrlMainWindow &&
					    ctrlMainWindow.LowerZoneKind != LowerZoneKindEnum.None)
					{
						_vm.SetActivePartAndTrack(_s_TargetUIPart.Part);
					}
				}
				else
				{
					_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
				}

				Mode = BehaviorMode.PartMoveWait;
			}
			else
			{
				var startPos = args.GetPosition(AssociatedObject);
				if (args.ClickCount == 1)
				{
					// An already selected part keeps the existing selection as it is; otherwise
					// every selectable kind is cleared before this part is selected.
					if (!_s_TargetUIPart.Part.IsSelected)
					{
						(((Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv
							?.DataContext as MusicalEditorViewModel))?.ScrollToPartHead(_s_TargetUIPart?.Part);
						_vm.SelectAllTimeSigs(false);
						_vm.SelectAllTempos(false);
						_vm.SelectAllMasterVolumes(false);
						_vm.SelectAllParts(false);
						_vm.SelectAllTrackVolumes(false);
						_vm.SelectAllTrackPanpots(false);
						_s_TargetUIPart.Part.IsSelected = true;
						_vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
						_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
					}

					if (_vm.ActiveTrack == null)
					{
						if (Application.Current?.MainWindow is MainWindow mainWindow &&
						    mainWindow.LowerZoneKind != LowerZoneKindEnum.None)
						{
							_vm.SetActivePartAndTrack(_s_TargetUIPart.Part);
						}
					}
					else
					{
						_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
					}

					Mode = BehaviorMode.PartMoveWait;
				}
				else if (args.ClickCount == 2)
				{
					var mainWindow = Application.Current?.MainWindow as MainWindow;
					var mainViewModel = mainWindow?.DataContext as MainViewModel;

					if (_s_TargetUIPart.Part is WIVSMMidiPart _)
					{
						mainViewModel?.DoUpdateView(this, VOCALOID5.UpdateViewTypeFlag.ShowMusicalEditor);
					}
					else if (_s_TargetUIPart.Part is WIVSMAudioPart _)
					{
						mainViewModel?.DoUpdateView(this, VOCALOID5.UpdateViewTypeFlag.ShowWaveEditor);
					}

					_vm.SetActivePartAndTrack(_s_TargetUIPart.Part);

					var mevm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
					var zsv = mainWindow?.xMusicalEditorDiv?.xPianorollViewer;
					if (mevm != null && zsv != null)
					{
						if (_vm.ActiveMidiPart != null)
						{
							// The clicked x becomes a tick, then a piano-roll position shifted
							// left by half the viewer width to centre it; for example, position
							// 300 in an 800-wide viewer gives -100, which is clamped to 0.
							var pos = _vm.CalcViewPositionToTick(startPos.X, false);
							var x = mevm.CalcTickToViewPosition(pos) - zsv.ActualWidth / 2;
							if (x < 0)
							{
								x = 0;
							}

							mevm.ScrollToHorizontalOffset(x);
							mevm.ScrollToVerticalOffset(mevm.OneKeyHeight * 60);
						}
					}

					// The gesture ends in Idle rather than PartMoveWait, so no part move follows a
					// double click.
					AssociatedObject.ReleaseMouseCapture();
					Mode = BehaviorMode.Idle;
				}
			}
		}
	}
}
