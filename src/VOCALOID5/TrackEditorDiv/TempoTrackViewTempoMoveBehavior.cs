/*
 * Finishes a tempo drag that has already been started, while the shared Mode is TempoMove. Each
 * mouse move redraws the drag preview from the stored down point and target tempo, and feeds the
 * pointer X into horizontal drag scrolling. On release, the break-point thumbs left on the
 * thumbnail canvas are written back to the sequence inside one Transaction, as copies when Alt is
 * held and as moves otherwise. Losing capture ends the drag without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TempoTrackViewTempoMoveBehavior : TempoTrackViewBehaviorBase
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
			if (Mode != BehaviorMode.TempoMove) {
				return;
			}
			var xOriginOnView = AssociatedObject.xCanvasGrid;
			Point ptMoveOnView = args.GetPosition(xOriginOnView);
			AssociatedObject.UpdateTempoDrag(ptMoveOnView, _s_PtDownOnView, _s_TargetTempo);
			// The cursor is re-evaluated on every move, so pressing or releasing Alt mid-drag
			// switches between the copy and move cursors.
			AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand;
			var xOriginOnMaster = AssociatedObject;
			Point ptMoveOnMaster = args.GetPosition(xOriginOnMaster);
			this._vm.HorizontalDragScroll = ptMoveOnMaster.X;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.TempoMove) {
				return;
			}

			// finish sets Mode to Idle before releasing capture, so the LostMouseCapture raised by
			// the release finds a non-TempoMove mode and does not end the drag a second time.
			Action finish = delegate {
				AssociatedObject.EndTempoDrag();
				AssociatedObject.Cursor = null;
				Mode = BehaviorMode.Idle;
				AssociatedObject.ReleaseMouseCapture();
			};
			Action<string> error = delegate(string message) {
				MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
				finish();
			};

			ModifierKeys modifiers = Keyboard.Modifiers;

			// Line thumbs are removed before the end-point lookup in DeleteDestinationParameters,
			// which reads the first and last canvas children.
			DeleteLine();
			UIElementCollection col = this.AssociatedObject.xThumbnailCanvas.Children;
			if (col == null || col.Count == 0) {
				finish();
				return;
			}
			Point pos = args.GetPosition(this.AssociatedObject);
			using (Transaction pm = new Transaction(this._vm.Sequence, true)) {
				// Alt makes a copy: tempos in the destination range are removed with isAllDelete
				// true, selection is cleared, and a new selected tempo is inserted at each thumb's
				// Time and Value.
				if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) {
					DeleteDestinationParameters(true);
					_vm.SelectAllTempos(false);
					// Iteration follows the drag direction: for a rightward drag (down X less than
					// release X) thumbs are processed from the last child back to the first,
					// otherwise from the first forward.
					if (_s_PtDownOnView.X < pos.X) {
						for (int i = col.Count - 1; 0 <= i; i--) {
							UIThumbTempoBreakPoint tpThumb = col[i] as UIThumbTempoBreakPoint;
							if (tpThumb?.Tempo != null) {
								WIVSMTempo newTempo = _vm.Sequence.InsertTempo(new VSMRelTick(tpThumb.Time), tpThumb.Value);
								if (newTempo == null) {
									error(Resources.MsgBox_Add_Tempo_Error);
									// error has already run finish; Result is set to false before
									// the using block disposes the transaction.
									pm.Result = false;
									return;
								}
								newTempo.IsSelected = true;
							}
						}
					} else {
						for (int i = 0; i < col.Count; i++) {
							UIThumbTempoBreakPoint tpThumb = col[i] as UIThumbTempoBreakPoint;
							if (tpThumb?.Tempo != null) {
								WIVSMTempo newTempo = _vm.Sequence.InsertTempo(new VSMRelTick(tpThumb.Time), tpThumb.Value);
								if (newTempo == null) {
									error(Resources.MsgBox_Add_Tempo_Error);
									pm.Result = false;
									return;
								}
								newTempo.IsSelected = true;
							}
						}
					}
				} else {
					DeleteDestinationParameters(false);
					if (_s_PtDownOnView.X < pos.X) {
						for (int i = col.Count - 1; 0 <= i; i--) {
							UIThumbTempoBreakPoint tpThumb = col[i] as UIThumbTempoBreakPoint;
							if (tpThumb?.Tempo != null) {
								if (tpThumb.Tempo.RelPosition != tpThumb.Time) {
									// A tempo at relative position 0 is not moved; a new tempo is
									// inserted at the thumb's time instead, and selection passes
									// from the original to the new one.
									if (tpThumb.Tempo.RelPosition == 0) {
										WIVSMTempo newTempo = _vm.Sequence.InsertTempo(new VSMRelTick(tpThumb.Time), tpThumb.Value);
										if (newTempo == null) {
											error(Resources.MsgBox_Move_Tempo_Error);
											pm.Result = false;
											return;
										}
										tpThumb.Tempo.IsSelected = false;
										_vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelection);
										newTempo.IsSelected = true;
										pm.Result = true;
									} else {
										// The return value of MoveTempo becomes the transaction
										// result; on false the error path shows a message and the
										// loop stops.
										pm.Result = _vm.Sequence.MoveTempo(new VSMRelTick(tpThumb.Time), tpThumb.Tempo);
										if (!pm.Result) {
											error(Resources.MsgBox_Move_Tempo_Error);
											return;
										}
										// The value is copied only after a successful move on this
										// branch; a thumb whose position did not change gets it below.
										tpThumb.Tempo.Value = tpThumb.Value;
									}
								} else {
									tpThumb.Tempo.Value = tpThumb.Value;
								}
							}
						}
					} else {
						// Leftward or zero-distance drags use the same move logic in forward
						// order, without the position-0 case, and copy the thumb's value whether
						// or not the position changed.
						for (int i = 0; i < col.Count; i++) {
							UIThumbTempoBreakPoint tpThumb = col[i] as UIThumbTempoBreakPoint;
							if (tpThumb?.Tempo != null) {
								if (tpThumb.Tempo.RelPosition != tpThumb.Time) {
									pm.Result = _vm.Sequence.MoveTempo(new VSMRelTick(tpThumb.Time), tpThumb.Tempo);
									if (!pm.Result) {
										error(Resources.MsgBox_Move_Tempo_Error);
										return;
									}
								}
								tpThumb.Tempo.Value = tpThumb.Value;
							}
						}
					}
				}
			}
			finish();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.TempoMove) {
				return;
			}

			// Capture is already gone here, so the drag is ended and the mode reset without
			// calling ReleaseMouseCapture.
			AssociatedObject.EndTempoDrag();
			AssociatedObject.Cursor = null;
			Mode = BehaviorMode.Idle;
		}

		private void DeleteLine()
		{
			// Walks backwards so RemoveAt does not shift children that are still to be visited.
			for (int i = this.AssociatedObject.xThumbnailCanvas.Children.Count - 1; 0 <= i; i--) {
				if (this.AssociatedObject.xThumbnailCanvas.Children[i] is UIThumbTempoLine) {
					this.AssociatedObject.xThumbnailCanvas.Children.RemoveAt(i);
				}
			}
		}

		private void DeleteDestinationParameters(bool isAllDelete)
		{
			// The first and last canvas children bound the destination time range, and the caller
			// has already checked that the collection is not empty. If either end is not a
			// break-point thumb, nothing is removed.
			UIThumbTempoBreakPoint bpThumb = this.AssociatedObject.xThumbnailCanvas.Children[0] as UIThumbTempoBreakPoint;
			UIThumbTempoBreakPoint epThumb = this.AssociatedObject.xThumbnailCanvas.Children[this.AssociatedObject.xThumbnailCanvas.Children.Count - 1] as UIThumbTempoBreakPoint;

			if ((bpThumb != null) && (epThumb != null)) {
				AssociatedObject.RemoveTempo(bpThumb.Time, epThumb.Time, isAllDelete);
			}
		}
	}
}
