/*
 * Commits or cancels a drag of master volume breakpoints while Mode is BreakPointMove. Mouse moves
 * update the preview thumbnails on xThumbnailCanvas relative to the press point and target
 * breakpoint. They also choose a duplicate or hand cursor from the Alt key and feed the pointer X
 * to horizontal drag scrolling. On release the connecting lines are removed, and each remaining
 * UIThumbBreakPoint supplies a destination tick (Time) and value. With Alt the thumbnails become
 * new selected breakpoints; otherwise their source breakpoints are moved and revalued, all in one
 * Transaction. Losing capture resets the drag state without touching the sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// コントロールの動作を拡張するクラス。
    /// </summary>
    public class MasterTrackViewBreakPointMoveBehavior : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// The OnAttached for MasterTrackViewBreakPointMoveBehavior.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The OnDetaching for MasterTrackViewBreakPointMoveBehavior.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region event proc

        /// <summary>
        /// OnMouseMove event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMove)
            {
                return;
            }

            // The preview is computed in grid coordinates, while the drag scrolling below uses the
            // coordinates of the whole view.
            System.Windows.Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);
            this.AssociatedObject.UpdateBreakPointDrag(
                pt,
                _s_PtDownOnView,
                _s_TargetBreakPoint);

            // Alt is read on every move, so pressing or releasing it mid-drag switches between the
            // duplicate and hand cursor, matching the branch the release handler takes.
            this.AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0
                ? VocCursors.Duplicate
                : Cursors.Hand;

            pt = args.GetPosition(this.AssociatedObject);
            _vm.HorizontalDragScroll = pt.X;
        }

        /// <summary>
        /// OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMove)
            {
                return;
            }

            // Shared cleanup for every exit. Mode becomes Idle before capture is released, so the
            // LostMouseCapture raised by the release returns early instead of cleaning up again.
            Action finish = () =>
            {
                // 変数をリセットしてカーソルをもとに戻す。
                this.AssociatedObject.EndBreakPointDrag();
                this.AssociatedObject.Cursor = null;
                base.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            };

            Action<string> endWithError = (message) =>
            {
                // エラー処理
                MessageBoxDeliverer.GeneralError(
                    System.Windows.Application.Current.MainWindow,
                    message);

                // 終了処理
                finish.Invoke();
                return;
            };

            // ライン削除
            this.DeleteLine();

            // スナップ表示がなければそのまま終了
            var UIThumbBreakPointList = this.AssociatedObject.xThumbnailCanvas.Children;
            // After the lines are removed only thumbnails should remain; this empty check also
            // keeps DeleteDestinationParameters from indexing Children[0] of an empty collection.
            if (UIThumbBreakPointList == null || UIThumbBreakPointList.Count == 0)
            {
                finish.Invoke();
                return;
            }

            // Only X is used, to tell whether the drag ended right of the press point, which fixes
            // the order in which thumbnails are processed.
            System.Windows.Point dragEndSnapPt = args.GetPosition(this.AssociatedObject);

            #region トランザクション開始

            // One transaction covers the deletion at the destination and every insert or move; a
            // failing step sets Result false and leaves through endWithError.
            using (Transaction transaction = new Transaction(this._vm.Sequence, enable: true))
            {

                // 複製
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    // 移動先のブレイクポイント位置上のブレイクポイントを削除
                    this.DeleteDestinationParameters(isAllDelete: true);

                    // 選択を全解除
                    this._vm.SelectAllMasterVolumes(isSelect: false);

                    // The destination range was cleared with isAllDelete true and every master
                    // volume deselected, so only the copies end selected. A rightward drag walks
                    // children from last to first, and any other drag from first to last. With
                    // children ordered by time, as DeleteDestinationParameters assumes, the
                    // breakpoint leading in the drag direction is handled first.
                    if (_s_PtDownOnView.X < dragEndSnapPt.X)
                    {
                        for (int i = UIThumbBreakPointList.Count - 1; 0 <= i; i--)
                        {
                            UIThumbBreakPoint thumbBreakPoint = UIThumbBreakPointList[i] as UIThumbBreakPoint;
                            // Children that are not UIThumbBreakPoint (the as cast yields null) or
                            // that have no source breakpoint are skipped.
                            if (thumbBreakPoint?.BreakPoint == null)
                            {
                                continue;
                            }

                            WIVSMMasterVolume newBreakPoint = this._vm.Sequence.InsertMasterVolume(
                                new VSMRelTick(thumbBreakPoint.Time),
                                thumbBreakPoint.Value);
                            // A null result aborts the whole duplicate through the error path.
                            if (newBreakPoint == null)
                            {
                                endWithError(Resources.MsgBox_Add_MasterVolume_Error);
                                transaction.Result = false;
                                return;
                            }

                            // 重ね打ちができないし、他のブレイクポイントは選択を外しているため、必ず選択するブレイクポイント
                            newBreakPoint.IsSelected = true;
                        }
                    }
                    else
                    {
                        // Same insert as above, in first-to-last order, for a drag that ended at
                        // or left of the press point.
                        for (int i = 0; i < UIThumbBreakPointList.Count; i++)
                        {
                            UIThumbBreakPoint thumbBreakPoint = UIThumbBreakPointList[i] as UIThumbBreakPoint;
                            if (thumbBreakPoint?.BreakPoint == null)
                            {
                                continue;
                            }

                            WIVSMMasterVolume newBreakPoint = this._vm.Sequence.InsertMasterVolume(
                                new VSMRelTick(thumbBreakPoint.Time),
                                thumbBreakPoint.Value);
                            if (newBreakPoint == null)
                            {
                                endWithError(Resources.MsgBox_Add_MasterVolume_Error);
                                transaction.Result = false;
                                return;
                            }

                            // 重ね打ちができないし、他のブレイクポイントは選択を外しているため、必ず選択するブレイクポイント
                            newBreakPoint.IsSelected = true;
                        }
                    }
                }
                // 移動
                else
                {
                    // The destination range is cleared with isAllDelete false before the sources
                    // are repositioned.
                    this.DeleteDestinationParameters(isAllDelete: false);

                    if (_s_PtDownOnView.X < dragEndSnapPt.X)
                    {
                        for (int i = UIThumbBreakPointList.Count - 1; 0 <= i; i--)
                        {
                            // ドラッグ始点ブレイクポイントは、既に別のブレイクポイントになっている。
                            UIThumbBreakPoint thumbBreakPoint = UIThumbBreakPointList[i] as UIThumbBreakPoint;
                            if (thumbBreakPoint?.BreakPoint == null)
                            {
                                continue;
                            }

                            // まだ移動していないなら位置更新は不要だが、値は更新する。
                            if (thumbBreakPoint.BreakPoint.RelPosition == thumbBreakPoint.Time)
                            {
                                // A thumbnail whose Time equals its source position was not moved,
                                // so only the dragged value is written back.
                                thumbBreakPoint.BreakPoint.Value = thumbBreakPoint.Value;
                                continue;
                            }

                            // ドラッグ始点が0の先頭ブレイクポイントの場合、新規に生成する。
                            if (thumbBreakPoint.BreakPoint.RelPosition == 0)
                            {
                                // A source at position 0 is not moved: a new breakpoint is
                                // inserted at the destination and the selection shifts from the
                                // source to it, with the view refreshed in between. For example, a
                                // source at 0 dragged to 480 gets a new breakpoint at 480, while
                                // the one at 0 is only deselected.
                                WIVSMMasterVolume newBreakPoint = this._vm.Sequence.InsertMasterVolume(
                                    new VSMRelTick(thumbBreakPoint.Time),
                                    thumbBreakPoint.Value);
                                if (newBreakPoint == null)
                                {
                                    endWithError(Resources.MsgBox_Move_MasterVolume_Error);
                                    transaction.Result = false;
                                    return;
                                }

                                // 現在UI表示しているparameter is_selectedをすべてクリアする
                                thumbBreakPoint.BreakPoint.IsSelected = false;

                                this._vm.DoUpdateView(
                                    this,
                                    UpdateViewTypeFlag.MasterVolumeSelection,
                                    contextArg1: null,
                                    contextArg2: null);

                                newBreakPoint.IsSelected = true;
                                // This path stores no call result, so Result is set true here
                                // after a successful insert.
                                transaction.Result = true;
                            }
                            else
                            {
                                WIVSMMasterVolume mv0 = thumbBreakPoint.BreakPoint as WIVSMMasterVolume;
                                // The assert checks only in debug builds that the source is a
                                // master volume.
                                System.Diagnostics.Debug.Assert(mv0 != null);

                                // MoveMasterVolume returns whether the move succeeded; that value
                                // goes straight into Result, and on false the error path ends the
                                // drag.
                                transaction.Result = this._vm.Sequence.MoveMasterVolume(
                                    new VSMRelTick(thumbBreakPoint.Time),
                                    mv0);
                                if (!transaction.Result)
                                {
                                    endWithError(Resources.MsgBox_Move_MasterVolume_Error);
                                    return;
                                }

                                // Value値を更新する。
                                thumbBreakPoint.BreakPoint.Value = thumbBreakPoint.Value;
                            }
                        }
                    }
                    else
                    {
                        // A leftward or zero-distance drag walks the children first to last.
                        for (int i = 0; i < UIThumbBreakPointList.Count; i++)
                        {
                            // ドラッグ始点ブレイクポイントは、既に別のブレイクポイントになっている。
                            UIThumbBreakPoint thumbBreakPoint = UIThumbBreakPointList[i] as UIThumbBreakPoint;
                            if (thumbBreakPoint?.BreakPoint == null)
                            {
                                continue;
                            }

                            // まだ移動していないなら位置更新は不要だが、値が変わってる可能性があるのでスキップしない。
                            if (thumbBreakPoint.BreakPoint.RelPosition != thumbBreakPoint.Time)
                            {
                                // Only moved thumbnails call MoveMasterVolume; the value below is
                                // written for every thumbnail, moved or not.
                                WIVSMMasterVolume mv0 = thumbBreakPoint.BreakPoint as WIVSMMasterVolume;
                                System.Diagnostics.Debug.Assert(mv0 != null);

                                transaction.Result = this._vm.Sequence.MoveMasterVolume(
                                    new VSMRelTick(thumbBreakPoint.Time),
                                    mv0);
                                if (!transaction.Result)
                                {
                                    endWithError(Resources.MsgBox_Move_MasterVolume_Error);
                                    return;
                                }
                            }

                            // Value値を更新する。
                            thumbBreakPoint.BreakPoint.Value = thumbBreakPoint.Value;
                        }
                    }
                }

            }

            #endregion

            // Reached only when no step failed, because every failure returns early; this runs
            // after the transaction has been disposed.
            finish.Invoke();
        }

        /// <summary>
        /// OnLostMouseCapture event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMove)
            {
                return;
            }

            // 変数をリセットしてカーソルをもとに戻す。
            this.AssociatedObject.EndBreakPointDrag();
            // Same reset as finish except ReleaseMouseCapture, as capture is already lost; the
            // sequence is left unchanged.
            this.AssociatedObject.Cursor = null;
            base.Mode = BehaviorMode.Idle;
        }
        #endregion

        #region member function

        /// <summary>
        /// 線の削除
        /// </summary>
        private void DeleteLine()
        {
            // Walks backwards so RemoveAt does not shift children not yet visited. This must run
            // before DeleteDestinationParameters, which treats the first and last children as
            // breakpoint thumbnails and does nothing if either is a line.
            for (var i = this.AssociatedObject.xThumbnailCanvas.Children.Count - 1; 0 <= i; i--)
            {
                if (this.AssociatedObject.xThumbnailCanvas.Children[i] as UIThumbBreakPointLine != null)
                {
                    this.AssociatedObject.xThumbnailCanvas.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// ドラッグ先ポジションのマスターボリューム削除
        /// </summary>
        private void DeleteDestinationParameters(bool isAllDelete)
        {
            // The first and last children bound the destination range: thumbnails at 480 and 960
            // lead to RemoveMasterVolume(480, 960, isAllDelete). If either end is not a
            // UIThumbBreakPoint, nothing is removed. An empty collection would make Children[0]
            // throw, which the caller rules out beforehand.
            var UIThumbBreakPointBegin = this.AssociatedObject.xThumbnailCanvas.Children[0] as UIThumbBreakPoint;
            var UIThumbBreakPointEnd = this.AssociatedObject.xThumbnailCanvas.Children[this.AssociatedObject.xThumbnailCanvas.Children.Count - 1] as UIThumbBreakPoint;

            if (UIThumbBreakPointBegin != null
                && UIThumbBreakPointEnd != null)
            {
                this.AssociatedObject.RemoveMasterVolume(
                    UIThumbBreakPointBegin.Time,
                    UIThumbBreakPointEnd.Time,
                    isAllDelete);
            }
        }
        #endregion
    }
}
