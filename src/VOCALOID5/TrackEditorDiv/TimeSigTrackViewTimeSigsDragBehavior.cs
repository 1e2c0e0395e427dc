/*
 * Turns a drag of the selected time signatures into an edit of the sequence. Each mouse move
 * converts the horizontal pointer shift into a whole-bar offset, clamps it between bar 0 and the
 * song end, and publishes it as a DragTimeSigsArgs preview. Button-up repeats that calculation
 * and, in one transaction, moves the time signatures or, with Alt held, duplicates them. The
 * dragged list _s_TimeSigs, the press point and the mode are shared state; button-up and capture
 * loss both clear it and return to Idle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TimeSigTrackViewTimeSigsDragBehavior : TimeSigTrackViewBehaviorBase
	{
		#region Methods:TimeSigsDrag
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

		private void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (this.Mode != BehaviorMode.TimeSigsDrag) return;
			// Update the drag-place(x,y)
			Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);
			// This is the pixel position of the dragged time signature's bar plus the pointer
			// shift since the press. For example, a bar at tick 1920 with WidthPerTick 0.05 sits
			// at 96 px; a 48 px drag to the right gives 144 px, which divides back to tick 2880.
			double _movewidth = (_vm.Sequence.GetTickFromBar(_s_UITimeSig.TimeSig.PosBar).Tick * _vm.WidthPerTick +
				pt.X - _s_PtDownOnViewCanvasGrid.X);
			var _vsmtick = new VSMAbsTick((int)(_movewidth / _vm.WidthPerTick));
			// The tick is snapped to a bar and compared with the dragged time signature's own bar,
			// and that single offset is applied to every selected one.
			var _posbardiff = _vm.Sequence.GetMostRecentBarFromTick(_vsmtick) - _s_UITimeSig.TimeSig.PosBar;
			// 移動可能量（Bar）に制限をかける
			_posbardiff = this.LimitOfMovementDragTimeSigs(_posbardiff);
			// Only the preview changes here; the sequence is not edited until release.
			this.AssociatedObject.DragTimeSigs = new DragTimeSigsArgs()
			{
				State = DragTimeSigsState.Drag,
				PosBarDiff = _posbardiff,
				TimeSigs = _s_TimeSigs,
			};
			// Update the cursor
			if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
				this.AssociatedObject.Cursor = VocCursors.Duplicate;
			else
				this.AssociatedObject.Cursor = Cursors.Hand;
			pt = args.GetPosition(this.AssociatedObject);
			// update HorizontalDragScroll
			_vm.HorizontalDragScroll = pt.X;	// 自動右スクロールが欲しいため
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.TimeSigsDrag) return;
			// Shared exit: clears the drag list and the preview, resets the cursor and mode, and
			// releases capture.
			Action lfinish = delegate ()
			{
				_s_TimeSigs = null;
				this.AssociatedObject.DragTimeSigs = new DragTimeSigsArgs();
				this.AssociatedObject.Cursor = null;
				this.Mode = BehaviorMode.Idle;
				this.AssociatedObject.ReleaseMouseCapture();
			};
			Action<String> lerror = delegate (String message)
			{
				MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
				lfinish();
			};
			Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);
			double _movewidth = (_vm.Sequence.GetTickFromBar(_s_UITimeSig.TimeSig.PosBar).Tick * _vm.WidthPerTick +
				pt.X - _s_PtDownOnViewCanvasGrid.X);
			var _vsmtick = new VSMAbsTick((int)(_movewidth / _vm.WidthPerTick));
			// The offset comes from the release position rather than from the last preview, and it
			// is clamped below only when it is nonzero.
			var _posbardiff = _vm.Sequence.GetMostRecentBarFromTick(_vsmtick) - _s_UITimeSig.TimeSig.PosBar;
			// Unselect & Render
			_vm.SelectAllTimeSigs(false);
			// All selection is cleared first, so afterwards only time signatures returned by
			// DuplicateTimeSig end up selected.
			_vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelection, null, null);
			// move or duplicate timesigs
			if (0 < _s_TimeSigs.Count && _posbardiff != 0)
			{
				// 移動可能量（Bar）に制限をかける
				_posbardiff = LimitOfMovementDragTimeSigs(_posbardiff);
				// A selection already against bar 0 or the song end has nowhere to go.
				if (_posbardiff == 0)
				{
					lfinish();
					return;
				}
				// in order of duplicating
				using (Transaction transaction = new Transaction(_vm.Sequence))
				{
					// Alt is read at release, so its state then decides between duplicating and
					// moving.
					if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
					{
						// タイムシグネチャ複製
						if (_s_PtDownOnViewCanvasGrid.X < pt.X)
						{
							// 左から右へドラッグしたとき
							for (int i = _s_TimeSigs.Count - 1; 0 <= i; i--)
							{
								// Rightward drags walk the list from its end and leftward drags
								// from its start, so when the list is in bar order the one
								// farthest in the direction of travel is placed first.
								var _stimsig = _s_TimeSigs[i] as TimeSig;
								if (_stimsig.VSMTimeSig != null)
								{
									var _timesig = _vm.Sequence.DuplicateTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
									// The return leaves the using block, so the transaction is
									// disposed only after the error message and the shared exit
									// have run.
									if (_timesig == null)
									{
										lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Duplicate_TimeSig_Error);
										transaction.Result = false;	// to cancel transaction
										return;
									}
									_timesig.IsSelected = true;
								}
							}
						}
						else
						{
							// 右から左へドラッグしたとき
							for (int i = 0; i < _s_TimeSigs.Count; i++)
							{
								var _stimsig = _s_TimeSigs[i] as TimeSig;
								if (_stimsig.VSMTimeSig != null)
								{
									var _timesig = _vm.Sequence.DuplicateTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
									if (_timesig == null)
									{
										lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Duplicate_TimeSig_Error);
										transaction.Result = false;	// to cancel transaction
										return;
									}
									_timesig.IsSelected = true;
								}
							}
						}
					}
					else
					{
						// タイムシグネチャ移動
						if (_s_PtDownOnViewCanvasGrid.X < pt.X)
						{
							// 左から右へドラッグしたとき
							for (int i = _s_TimeSigs.Count - 1; 0 <= i; i--)
							{
								var _stimsig = _s_TimeSigs[i] as TimeSig;
								if (_stimsig.VSMTimeSig != null)
								{
									// A time signature at bar 0 is copied to its target rather
									// than moved, so bar 0 keeps a time signature and the copy
									// becomes selected.
									if (_stimsig.VSMTimeSig.PosBar == 0)
									{
										var _timesig = _vm.Sequence.DuplicateTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
										if (_timesig == null)
										{
											lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Move_TimeSig_Error);
											transaction.Result = false;	// to cancel transaction
											return;
										}
										_timesig.IsSelected = true;
									}
									else
									{
										// The move's success becomes the transaction result
										// directly, so a failed move cancels it with no separate
										// assignment.
										transaction.Result = _vm.Sequence.MoveTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
										if (!transaction.Result)
										{
											lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Move_TimeSig_Error);
											return;
										}
									}
								}
							}
						}
						else
						{
							// 右から左へドラッグしたとき
							for (int i = 0; i < _s_TimeSigs.Count; i++)
							{
								var _stimsig = _s_TimeSigs[i] as TimeSig;
								if (_stimsig.VSMTimeSig != null)
								{
									if (_stimsig.VSMTimeSig.PosBar == 0)
									{
										var _timesig = _vm.Sequence.DuplicateTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
										if (_timesig == null)
										{
											lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Move_TimeSig_Error);
											transaction.Result = false;	// to cancel transaction
											return;
										}
										_timesig.IsSelected = true;
									}
									else
									{
										transaction.Result = _vm.Sequence.MoveTimeSig(_stimsig.VSMTimeSig.PosBar + _posbardiff, _stimsig.VSMTimeSig);
										if (!transaction.Result)
										{
											lerror(Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Move_TimeSig_Error);
											return;
										}
									}
								}
							}
						}
					}
				}
			}
			// post-process
			lfinish();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			// This is the same reset as the button-up exit, without releasing capture.
			if (this.Mode != BehaviorMode.TimeSigsDrag) return;
			// finish behavior
			_s_TimeSigs = null;
			this.AssociatedObject.DragTimeSigs = new DragTimeSigsArgs();
			this.AssociatedObject.Cursor = null;
			this.Mode = BehaviorMode.Idle;
		}

		/// <summary>
		/// Shrinks a bar offset so that no dragged time signature lands before bar 0 or past the
		/// bar that holds the song end.
		/// </summary>
		private int LimitOfMovementDragTimeSigs(int posbarDiff)
		{
			int rvalue = posbarDiff;
			// 移動可能量（Bar）に制限をかける
			if (posbarDiff < 0)
			{
				foreach (var vsmtimesig in _s_TimeSigs.VSMTimeSigs)
				{
					if (vsmtimesig.PosBar + posbarDiff < 0)
					{
						// This reduces to -PosBar: an offset of -5 with a time signature at bar 3
						// becomes -3, stopping it at bar 0, and Max keeps the tightest limit.
						rvalue = Math.Max((posbarDiff - (vsmtimesig.PosBar + posbarDiff)), rvalue);
					}
				}
			}
			else if (posbarDiff > 0)
			{
				var _limitbar = _vm.Sequence.GetMostRecentBarFromTick(_vm.SongEnd);
				foreach (var vsmtimesig in _s_TimeSigs.VSMTimeSigs)
				{
					if (vsmtimesig.PosBar + posbarDiff > _limitbar)
					{
						// This reduces to _limitbar - PosBar: with limit bar 20, a time signature
						// at bar 18 and an offset of 5, the result is 2, landing on bar 20, and
						// Min keeps the tightest limit.
						rvalue = Math.Min((posbarDiff - (vsmtimesig.PosBar + posbarDiff - _limitbar)), rvalue);
					}
				}
			}
			return rvalue;
		}
		#endregion
	}
}
