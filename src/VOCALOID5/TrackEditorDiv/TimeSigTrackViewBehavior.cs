/*
 * Runs the mouse handling of the time signature track as a state machine spread over several WPF
 * behaviors that share one static mode and a set of static press-time fields. An idle behavior for
 * the current tool reacts to a left press by capturing the mouse and recording several things in
 * those fields: the press point, a small dead-zone rectangle, the Ctrl state and the time
 * signature under the cursor. It then moves the mode on. The state behaviors (double-click check,
 * drag wait, rectangle selection, song-position jump) each act only while the mode equals their
 * own state, and they read those fields. Each path ends by returning the mode to Idle on mouse-up
 * or lost capture, and every mode change also updates the view model's idle-operation flag.
 */
#pragma warning disable CS0659

#region Using directives

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VSM;

#endregion

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	/// <summary>
	/// Arrow-tool idle state: a left press on empty track waits to tell a click from a drag, while
	/// a press on a time signature goes on to the double-click check.
	/// </summary>
	public class TimeSigTrackViewArrowIdleBehavior : TimeSigTrackViewIdleBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			// Subscribed after base.OnAttached, so the base's left-press handler runs first, while
			// the mode is still Idle.
			this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
		}

		#endregion

		#region Private method

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			// Nothing is recorded if capture fails, so the mode stays Idle.
			if (this.AssociatedObject.CaptureMouse())
			{
				_s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None;
				_s_PtDownOnView = args.GetPosition(this.AssociatedObject);
				// Inflating the zero-size rect by _s_SizeAsobi gives a 4 by 4 pixel dead zone
				// centred on the press; a press at (100, 50) yields X 98 to 102 and Y 48 to 52,
				// and the drag-wait states ignore moves inside it.
				_s_RectAsobiOnView = new Rect(_s_PtDownOnView.X, _s_PtDownOnView.Y, 0, 0);
				_s_RectAsobiOnView.Inflate(_s_SizeAsobi);
				// The same press is also kept in grid coordinates, which the hit test and the
				// rectangle selection use; the view-coordinate point only feeds the dead zone.
				_s_PtDownOnViewCanvasGrid = args.GetPosition(this.AssociatedObject.xCanvasGrid);

				var uiTimeSig = this.AssociatedObject.FindUITimeSig(_s_PtDownOnViewCanvasGrid);
				if (uiTimeSig == null)
				{
					// Without Ctrl, a press on empty track clears every kind of selection first,
					// so a later rectangle selection starts from nothing; with Ctrl the current
					// selection survives and the rectangle toggles against it.
					if (!_s_IsPressedCtrlKey)
					{
						_vm.SelectAllTimeSigs(false);
						_vm.SelectAllTempos(false);
						_vm.SelectAllMasterVolumes(false);
						_vm.SelectAllParts(false);
						_vm.SelectAllTrackVolumes(false);
						_vm.SelectAllTrackPanpots(false);
						_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
						// Called after the part selection was cleared above, so it receives the
						// selected parts as they stand after that.
						_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
					}

					// Null here records that the press hit no time signature.
					_s_UITimeSig = null;
					Mode = BehaviorMode.ArrowDragWait;
				}
				else
				{
					_s_UITimeSig = uiTimeSig;
					// Snapshots the model's selection flag onto the UI object at press time; the
					// drag-wait mouse-up reads this snapshot to decide whether to narrow a
					// multi-selection.
					_s_UITimeSig.IsSelected = uiTimeSig.TimeSig.IsSelected;
					Mode = BehaviorMode.IsDoubleClick;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Shared base for the tool idle behaviors and the double-click state: handles auto-scroll on
	/// press, right-click selection and Escape during capture.
	/// </summary>
	public class TimeSigTrackViewIdleBehaviorBase : TimeSigTrackViewBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			this.AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
			this.AssociatedObject.KeyDown += OnKeyDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			this.AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
			this.AssociatedObject.KeyDown -= OnKeyDown;
		}

		#endregion

		#region Private method

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			// A DataContext of any other type makes the handler do nothing.
			TrackEditorViewModel trackEditorViewModel = this.AssociatedObject.DataContext as TrackEditorViewModel;

			if (trackEditorViewModel == null)
				return;

			// Preview再生時はオートスクロールを一時的にオフにする
			if (App.AudioEngine.IsPlaying && !trackEditorViewModel.IsRecording
			    && trackEditorViewModel.AutoScrollMode == AutoScrollMode.On)
			{
				// If there is no main window, or its DataContext is not a MainViewModel,
				// auto-scroll is left as it is; the change is made on the main view model, not on
				// the track editor one.
				var mainWindow = Application.Current?.MainWindow as MainWindow;

				if (mainWindow?.DataContext is MainViewModel mainVM)
				{
					mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
				}
			}
		}

		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			// Right-click neither captures the mouse nor changes the mode; it only adjusts
			// selection, and a click on empty track does nothing.
			Point ptDownOnView = args.GetPosition(this.AssociatedObject.xCanvasGrid);
			var uiTimeSig = this.AssociatedObject.FindUITimeSig(ptDownOnView);

			if (uiTimeSig != null)
			{
				// An already-selected time signature leaves the current multi-selection untouched;
				// an unselected one becomes the only selected item.
				if (!uiTimeSig.TimeSig.IsSelected)
				{
					_vm.SelectAllTimeSigs(false);
					_vm.SelectAllTempos(false);
					_vm.SelectAllMasterVolumes(false);
					_vm.SelectAllParts(false);
					_vm.SelectAllTrackVolumes(false);
					_vm.SelectAllTrackPanpots(false);
					uiTimeSig.TimeSig.IsSelected = true;
					_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
				}
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs args)
		{
			// While the mouse is captured every key is swallowed; Escape also releases capture,
			// which lets the state behaviors' lost-capture handlers return the mode to Idle.
			if (this.AssociatedObject.IsMouseCaptured)
			{
				if (args.Key == Key.Escape)
					this.AssociatedObject.ReleaseMouseCapture();

				args.Handled = true;
			}
		}

		#endregion
	}

	/// <summary>
	/// Pencil-tool idle state: shows the pencil cursor while attached and restores the default
	/// cursor on detach.
	/// </summary>
	public class TimeSigTrackViewPencilIdleBehavior : TimeSigTrackViewIdleBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			this.AssociatedObject.Cursor = VocCursors.Pencil;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			this.AssociatedObject.Cursor = null;
		}

		#endregion

		#region Private method

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			if (this.AssociatedObject.CaptureMouse())
			{
				_s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None;
				_s_PtDownOnView = args.GetPosition(this.AssociatedObject);
				_s_RectAsobiOnView = new Rect(_s_PtDownOnView.X, _s_PtDownOnView.Y, 0, 0);
				_s_RectAsobiOnView.Inflate(_s_SizeAsobi);
				_s_PtDownOnViewCanvasGrid = args.GetPosition(this.AssociatedObject.xCanvasGrid);

				var uiTimeSig = this.AssociatedObject.FindUITimeSig(_s_PtDownOnViewCanvasGrid);
				// Unlike the arrow tool, Ctrl is not consulted here: a press on empty track always
				// clears every selection before entering TimeSigWrite.
				if (uiTimeSig == null)
				{
					_vm.SelectAllTimeSigs(false);
					_vm.SelectAllTempos(false);
					_vm.SelectAllMasterVolumes(false);
					_vm.SelectAllParts(false);
					_vm.SelectAllTrackVolumes(false);
					_vm.SelectAllTrackPanpots(false);
					_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);

					_s_UITimeSig = null;
					Mode = BehaviorMode.TimeSigWrite;
				}
				else
				{
					_s_UITimeSig = uiTimeSig;
					_s_UITimeSig.IsSelected = uiTimeSig.TimeSig.IsSelected;
					Mode = BehaviorMode.IsDoubleClick;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Adds nothing to its base, so under this tool only auto-scroll handling, right-click
	/// selection and Escape during capture apply.
	/// </summary>
	public class TimeSigTrackViewScissorsIdleBehavior : TimeSigTrackViewIdleBehaviorBase
	{
	}

	/// <summary>
	/// Waits after an arrow press on empty track until the pointer either leaves the dead zone or
	/// the button is released.
	/// </summary>
	public class TimeSigTrackViewArrowDragWaitBehavior : TimeSigTrackViewBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseMove -= OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		#endregion

		#region Private method

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.ArrowDragWait)
				return;

			Point ptMove = args.GetPosition(this.AssociatedObject);

			// Small jitter inside the dead zone does not count as a drag.
			if (_s_RectAsobiOnView.Contains(ptMove))
				return;

			ptMove = args.GetPosition(this.AssociatedObject.xCanvasGrid);
			// The rectangle is started with the first point outside the dead zone; later updates
			// pair the pointer with the press point in grid coordinates.
			this.AssociatedObject.BeginRectangleSelection(ptMove);
			Mode = BehaviorMode.RectangleSelect;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.ArrowDragWait)
				return;

			// A release without movement becomes a song-position jump; capture is kept and is
			// released by the jump state's mouse-up handler.
			Mode = BehaviorMode.SongPositionJump;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.ArrowDragWait)
				return;

			// Losing capture, for example through Escape, abandons the wait without any action.
			Mode = BehaviorMode.Idle;
		}

		#endregion
	}

	/// <summary>
	/// Root of all states; its fields are static in a non-generic class, so a single mode and a
	/// single set of press data are shared by every behavior instance, whichever view it is
	/// attached to.
	/// </summary>
	public class TimeSigTrackViewBehaviorBase : Behavior<TimeSigTrackView>
	{
		#region Protected enum

		protected enum BehaviorMode : ushort
		{
			Idle = 0,
			IsDoubleClick,
			ArrowDragWait,
			RectangleSelect,
			TimeSigWrite,
			TimeSigDragWait,
			TimeSigsDrag,
			SongPositionJump,
		}

		#endregion

		#region Private static field

		private static BehaviorMode _s_Mode = BehaviorMode.Idle;	// 現在のエディターの状態
		/// <summary>
		/// Half-width and half-height of the dead zone; Rect.Inflate grows each side by this,
		/// giving 4 by 4 pixels.
		/// </summary>
		protected static readonly Size _s_SizeAsobi = new Size(2, 2);
		protected static Point _s_PtDownOnView;							// 左マウスがダウンした座標 ; Affiliation coordinates; Pixel
		protected static Rect _s_RectAsobiOnView;						// 遊び rectangle; Pixel
		protected static Point _s_PtDownOnViewCanvasGrid;				// 左マウスがダウンした座標 ; Display coordinates; Pixel
		protected static bool _s_IsPressedCtrlKey;						// Ctrlが押されていたか
		/// <summary>
		/// Time signature hit by the last press; null when the press landed on empty track.
		/// </summary>
		protected static UITimeSig _s_UITimeSig = null;
		/// <summary>
		/// Time signatures gathered when a drag begins.
		/// </summary>
		protected static TimeSigList _s_TimeSigs = null;

		#endregion

		#region Protected field

		/// <summary>
		/// Set from the DataContext on attach and cleared on detach; the Mode setter dereferences
		/// it, so the mode can only be changed while attached.
		/// </summary>
		protected TrackEditorViewModel _vm;

		#endregion

		#region Protected property

		protected BehaviorMode Mode
		{
			get => _s_Mode;
			set
			{
				_s_Mode = value;
				// Keeps the view model's idle flag in step with the shared mode, true exactly
				// while the mode is Idle.
				_vm.EditorMode.IsIdleMouseOperation = _s_Mode == BehaviorMode.Idle;
			}
		}

		#endregion

		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			// A direct cast: a DataContext of another type throws here, unlike the null-tolerant
			// check in the idle base.
			_vm = (TrackEditorViewModel)this.AssociatedObject.DataContext;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			_vm = null;
		}

		#endregion
	}

	/// <summary>
	/// Second step of a press on a time signature: chooses between Ctrl toggle, plain single click
	/// and double-click.
	/// </summary>
	public class TimeSigTrackViewIsDoubleClickBehavior : TimeSigTrackViewIdleBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
		}

		#endregion

		#region Private method

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.IsDoubleClick)
				return;

			// Ctrl toggles the hit time signature alone and keeps the rest of the selection.
			if (_s_IsPressedCtrlKey)
			{
				_s_UITimeSig.TimeSig.IsSelected = !_s_UITimeSig.TimeSig.IsSelected;
				_vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelection);
				Mode = BehaviorMode.TimeSigDragWait;
			}
			else
			{
				args.GetPosition(this.AssociatedObject);
				// A single click on an unselected time signature makes it the only selection at
				// once; on an already-selected one the selection is left until mouse-up in the
				// drag-wait state. Other click counts leave the mode unchanged.
				if (args.ClickCount == 1)
				{
					WIVSMTimeSig timeSig = _s_UITimeSig.TimeSig;

					if (!timeSig.IsSelected)
					{
						_vm.SelectAllTimeSigs(false);
						_vm.SelectAllTempos(false);
						_vm.SelectAllMasterVolumes(false);
						_vm.SelectAllParts(false);
						_vm.SelectAllTrackVolumes(false);
						_vm.SelectAllTrackPanpots(false);
						timeSig.IsSelected = true;
						_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
						_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
					}

					Mode = BehaviorMode.TimeSigDragWait;
				}
				else if (args.ClickCount == 2)
				{
					// 編集可能なテキストボックスに遷移
					this.AssociatedObject.EditableTimeSig = new EditableTimeSigArgs(true, _s_UITimeSig.TimeSig);

					// Mode goes to Idle before capture is released, so lost-capture handlers
					// checking their own state do nothing.
					Mode = BehaviorMode.Idle;
					this.AssociatedObject.ReleaseMouseCapture();
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Active while an arrow drag from empty track draws a selection rectangle.
	/// </summary>
	public class TimeSigTrackViewRectangleSelectBehavior : TimeSigTrackViewBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseMove -= OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		#endregion

		#region Private method

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.RectangleSelect)
				return;

			// Using the coordinates of the canvas grid (display coordinates)
			var ptMove = args.GetPosition(this.AssociatedObject.xCanvasGrid);

			// The current point and the anchor are both in grid coordinates; on mouse-up the hit
			// rectangle is rebuilt from the same _s_PtDownOnViewCanvasGrid.
			this.AssociatedObject.UpdateRectangleSelection(ptMove, _s_PtDownOnViewCanvasGrid);

			// Controlling automatic scrolling when dragging (use affiliation coordinate system)
			ptMove = args.GetPosition(this.AssociatedObject);
			// Only X is passed on, so drag scrolling moves horizontally only.
			_vm.HorizontalDragScroll = ptMove.X; // No movement in the vertical direction
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.RectangleSelect)
				return;

			var ptUp = args.GetPosition(this.AssociatedObject.xCanvasGrid);
			// A Rect built from two points spans them in any order; down (120, 10) and up (40, 30)
			// give X 40, Y 10, width 80, height 20.
			var newSelectedRect = new Rect(_s_PtDownOnViewCanvasGrid, ptUp);
			var uiTimeSigs = this.AssociatedObject.FindUITimeSigs(newSelectedRect);

			// Without Ctrl, hits are added to a selection already cleared at press; with Ctrl each
			// hit is flipped, so already-selected items inside the rectangle become unselected.
			if (!_s_IsPressedCtrlKey)
			{
				// a contained UITimeSig is selected
				foreach (var uiTimeSig in uiTimeSigs)
				{
					uiTimeSig.TimeSig.IsSelected = true;
				}
			}
			else
			{
				// All currently selected UITimeSigs will be deselected. Otherwise, select it if not selected.
				foreach (var uiTimeSig in uiTimeSigs)
				{
					uiTimeSig.TimeSig.IsSelected = !uiTimeSig.TimeSig.IsSelected;
				}
			}

			_vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelection);

			this.AssociatedObject.EndRectangleSelection();
			this.AssociatedObject.Cursor = null;
			// Mode is Idle before capture is released, so the lost-capture handler below returns
			// early and the rectangle is not ended twice.
			Mode = BehaviorMode.Idle;
			this.AssociatedObject.ReleaseMouseCapture();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.RectangleSelect)
				return;

			// Capture lost mid-drag, for example via Escape, discards the rectangle without
			// changing selection.
			this.AssociatedObject.EndRectangleSelection();
			this.AssociatedObject.Cursor = null;
			Mode = BehaviorMode.Idle;
		}

		#endregion
	}

	public class TimeSigTrackViewSongPositionJumpBehavior : TimeSigTrackViewBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		#endregion

		#region Private method

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.SongPositionJump)
				return;

			// Ctrl, playback or recording suppress the jump; capture is still released below in
			// every case.
			if (!_s_IsPressedCtrlKey && !_vm.IsPlaying && !_vm.IsRecording)
			{
				// using display coordinates
				var ptUp = args.GetPosition(this.AssociatedObject.xCanvasGrid);
				// Positions left of tick zero clamp to zero.
				VSMAbsTick newSongPosition = (VSMAbsTick)Math.Max(0, _vm.CalcViewPositionToTick(ptUp.X, false));

				_vm.SongPosition = newSongPosition;

				// Notify the AudioEngine of the changed song position
				double positionMillisec = _vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, newSongPosition);
				// The audio engine takes seconds; 1500 ms becomes 1.5.
				double positionSec = positionMillisec / 1000.0;

				App.AudioEngine.CurrentTime = positionSec;

				// The musical editor is scrolled only when the main window and its editor view
				// model can be found.
				if (((Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext is MusicalEditorViewModel envMusicalEditor))
				{
					envMusicalEditor.HorizontalScrollWithSongPosition();
				}
			}
			this.AssociatedObject.ReleaseMouseCapture();
			Mode = BehaviorMode.Idle;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.SongPositionJump)
				return;

			Mode = BehaviorMode.Idle;
		}

		#endregion
	}

	/// <summary>
	/// Follows a single click on a time signature: a move out of the dead zone starts dragging the
	/// selection, a release without moving settles the selection.
	/// </summary>
	public class TimeSigTrackViewTimeSigDragWaitBehavior : TimeSigTrackViewBehaviorBase
	{
		#region Protected method

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseMove -= OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		#endregion

		#region Private method

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.TimeSigDragWait)
				return;

			Point ptMove = args.GetPosition(this.AssociatedObject);

			if (_s_RectAsobiOnView.Contains(ptMove))
				return;

			// Builds a new TimeSigList from the time signatures selected at drag start and keeps
			// it in the static field for the drag state.
			_s_TimeSigs = new TimeSigList(_vm.Sequence.SelectedTimeSigs);
			this.AssociatedObject.DragTimeSigs = new DragTimeSigsArgs()
			{
				State = DragTimeSigsState.Drag,
				PosBarDiff = 0,
				TimeSigs = _s_TimeSigs,
			};
			// Alt is read once, when the drag begins; held Alt shows the duplicate cursor,
			// otherwise the hand.
			this.AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None) ? VocCursors.Duplicate : Cursors.Hand;

			Mode = BehaviorMode.TimeSigsDrag;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.TimeSigDragWait)
				return;

			// Release selection except itself
			if (!_s_IsPressedCtrlKey && _s_UITimeSig.IsSelected)
			{
				// Reached only when the press hit a time signature already selected, per the
				// snapshot taken at press, so releasing without moving narrows a multi-selection
				// to that one item; an unselected one was already made the sole selection on
				// press.
				_vm.SelectAllTimeSigs(false);
				_vm.SelectAllTempos(false);
				_vm.SelectAllMasterVolumes(false);
				_vm.SelectAllParts(false);
				_vm.SelectAllTrackVolumes(false);
				_vm.SelectAllTrackPanpots(false);
				_s_UITimeSig.TimeSig.IsSelected = true;
				_vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);

				_vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
			}

			this.AssociatedObject.ReleaseMouseCapture();
			Mode = BehaviorMode.Idle;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.TimeSigDragWait)
				return;

			// Any other loss of capture ends the wait without changing selection.
			Mode = BehaviorMode.Idle;
		}

		#endregion
	}
}
