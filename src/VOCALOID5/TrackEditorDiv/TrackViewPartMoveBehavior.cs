/*
 * Drags the selected part thumbnails, with the volume and panpot breakpoint thumbnails that go
 * with them, across the track view, and then commits the result to the sequence. While the button
 * is held, OnMouseMove works out a track offset and a tick offset, limits both, and places every
 * thumbnail on xThumbnailCanvas again; the model is not changed yet. On left-button release,
 * OnMouseLeftButtonUp opens one Transaction and adds tracks for parts dropped below the last
 * track. It then either duplicates (Alt held) or moves the parts and breakpoints, first clearing
 * destination breakpoints in the covered range. The canvas children are the shared state: each
 * stage reads the thumbnails still on it and removes the ones it has handled, and losing capture
 * in PartMove mode discards them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Linq;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// パートの移動編集用ビヘイビア
    /// </summary>
    public class TrackViewPartMoveBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// Set at the start of the commit in OnMouseLeftButtonUp and cleared just before Mode
        /// returns to Idle. While it is true, OnMouseMove and a second button-up return at once, so
        /// thumbnails are neither placed again nor committed twice during one commit.
        /// </summary>
        private bool _isEndProcessing;

        /// <summary>
        /// ビヘイビアがアタッチオブジェクトにアタッチされた場合に実行される処理を実装します。
        /// </summary>
        protected override void OnAttached()
        {
            // The base setup runs before the three handlers are hooked. Each handler does nothing
            // unless Mode is PartMove, so attaching alone changes no behaviour of the view.
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// ビヘイビアがアタッチオブジェクトからデタッチされた場合に実行する処理を実装します。
        /// </summary>
        protected override void OnDetaching()
        {
            // Unhooks exactly the three handlers added in OnAttached, so none of them fires on the
            // associated object after detaching.
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウスが関連付けられているオブジェクト上で移動したときに発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // This class only ever sets Mode back to Idle. The handler therefore acts only during
            // a part drag that has already put the behavior into PartMove mode.
            if (Mode != TrackViewBehaviorBase.BehaviorMode.PartMove)
            {
                return;
            }
            // Moves that arrive while the release is being committed are ignored, so thumbnail
            // positions stay as they were when the button came up.
            if (_isEndProcessing)
            {
                return;
            }

            // The sequence is read once for the track adjustment; the loops further down read
            // _vm.Sequence directly.
            WIVSMSequence sequence = _vm.Sequence;

            // Pointer position in the associated view's own coordinates. Its Y picks the track
            // under the pointer, and both coordinates are later handed to the view model as drag
            // scroll values.
            Point pt = args.GetPosition(AssociatedObject);

            // Track offset of the drag: the track index under the pointer minus the stored track
            // index of the press. For example, a press on track 1 with the pointer now over track
            // 3 gives 2, which AdjustmentTrackIndex may shrink toward 0 if the target is not
            // allowed.
            int trackDiff = AssociatedObject.GetTrackIndex(pt.Y) - (int)_s_TargetTrackIndex;

            // With no part thumbnail there is nothing to move, so positions, cursor and drag
            // scroll values are all left as they are.
            if (TargetParts().Count == 0) return;

            List<UIThumbPart> UIThumbParts = AssociatedObject.GetThumbParts();

            // An empty list from GetThumbParts skips all thumbnail placement. The cursor and
            // scroll values below are still updated.
            if (0 < UIThumbParts.Count)
            {
                // トラックインデックスの適正化
                AdjustmentTrackIndex(sequence, UIThumbParts, trackDiff);

                // 対象トラックのブレークポイントを適正化
                AdjustmentBreakPointTrackIndex(UIThumbParts);

                // Measured against the grid used at the press, so subtracting the stored press
                // point gives the drag distance in the same coordinate space.
                Point ptMove = args.GetPosition(_s_TargetTrackControlCanvasGrid);
                // Pixel start of the pressed part (start tick times WidthPerTick) plus the
                // horizontal pointer travel since the press. For example, start tick 480,
                // WidthPerTick 0.1 and a 30 px drag to the right give baseX 78; the tick for 78
                // px, minus 480, is the raw tick offset.
                double baseX = _s_TargetUIPart.Part.AbsBegin.Tick * _vm.WidthPerTick + ptMove.X - _s_PtDownTrackControlCanvasGrid.X;
                // The raw offset goes through LimitTimeDiff, so no moved part starts before tick 0
                // or ends after SongEnd. The same timeDiff is applied to every thumbnail, so all
                // of them keep their spacing relative to each other.
                int timeDiff = LimitTimeDiff(_vm.CalcViewPositionToTick(baseX, false) - _s_TargetUIPart.Part.AbsBegin.Tick);

                // Every thumbnail is placed from its original time on each move, not step by step,
                // so the result depends only on the current pointer position.
                foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
                {
                    if (child is UIThumbPart)
                    {
                        var thumbPart = child as UIThumbPart;

                        if (thumbPart?.Part != null)
                        {
                            // Time is always OriginalTime plus the limited offset. TrackIndex
                            // takes the candidate index that AdjustmentTrackIndex left in
                            // TempTrackIndex.
                            thumbPart.Time = thumbPart.OriginalTime + timeDiff;
                            thumbPart.TrackIndex = thumbPart.TempTrackIndex;

                            // Y方向の値を計算
                            double y = 0;
                            // Sums the heights above the target track. Each earlier track adds its
                            // control height, plus its volume and panpot lane heights when those
                            // lanes are not folded. At the matching track, the thumbnail height
                            // becomes that track control's height and the running sum is its top.
                            foreach (var track in _vm.Sequence.Tracks)
                            {
                                TrackControlBase trackControl = AssociatedObject.FindTrackControl(track);
                                VolumeLaneControl volControl = AssociatedObject.FindVolumeLaneControl(track);
                                PanpotLaneControl panControl = AssociatedObject.FindPanpotLaneControl(track);

                                // Tracks are matched by their position in the sequence, compared
                                // as long with the thumbnail's index.
                                if ((long)_vm.Sequence.IndexOf(track) == thumbPart.TrackIndex)
                                {
                                    thumbPart.ThumbHeight = trackControl.ActualHeight;
                                    break;
                                }
                                else
                                {
                                    y += trackControl.ActualHeight;
                                    if (false == track.IsFoldedVolumeLane) y += volControl.ActualHeight;
                                    if (false == track.IsFoldedPanpotLane) y += panControl.ActualHeight;
                                }
                            }

                            // A target past the last track has no control. Here y already holds
                            // the full height of all tracks, and each further index adds one
                            // OutsideTrackLaneHeight. For example, with 3 tracks (last index 2),
                            // TrackIndex 3 adds no lane and sits right below the last track, and
                            // TrackIndex 4 adds one lane.
                            if (_vm.Sequence.Tracks.Count - 1 < thumbPart.TrackIndex)
                            {
                                y = y + (AssociatedObject.OutsideTrackLaneHeight * (thumbPart.TrackIndex - (_vm.Sequence.Tracks.Count - 1) - 1));
                                thumbPart.ThumbHeight = AssociatedObject.OutsideTrackLaneHeight;
                            }

                            // Setting Y and invalidating redraws the thumbnail at its new lane
                            // during the drag; the sequence itself is not touched until release.
                            thumbPart.Y = y;
                            thumbPart.InvalidateVisual();
                        }
                    }
                    else if (child is UIThumbBreakPoint)
                    {
                        var thumbPoint = child as UIThumbBreakPoint;

                        if (thumbPoint?.BreakPoint != null)
                        {
                            // Breakpoints use the same limited tick offset as the parts. Their
                            // TrackIndex was already set by AdjustmentBreakPointTrackIndex to
                            // follow the parts of the track they came from.
                            thumbPoint.Time = thumbPoint.OriginalTime + timeDiff;

                            // The volume lane lies directly below the track control. At the
                            // matching track only the control height is added, and the volume lane
                            // height becomes ViewHeight.
                            if (thumbPoint.BreakPoint is WIVSMTrackVolume)
                            {
                                WIVSMTrack moveTrack = null;

                                // Y方向の値を計算
                                double y = 0;
                                foreach (var track in _vm.Sequence.Tracks)
                                {
                                    TrackControlBase trackControl = AssociatedObject.FindTrackControl(track);
                                    VolumeLaneControl volControl = AssociatedObject.FindVolumeLaneControl(track);
                                    PanpotLaneControl panControl = AssociatedObject.FindPanpotLaneControl(track);

                                    if ((long)_vm.Sequence.IndexOf(track) == thumbPoint.TrackIndex)
                                    {
                                        y += trackControl.ActualHeight;
                                        // ViewHeight takes the lane height even when the lane is
                                        // folded; visibility below decides whether the point is
                                        // shown.
                                        thumbPoint.ViewHeight = volControl.ActualHeight;
                                        moveTrack = track;
                                        break;
                                    }
                                    else
                                    {
                                        y += trackControl.ActualHeight;
                                        if (false == track.IsFoldedVolumeLane) y += volControl.ActualHeight;
                                        if (false == track.IsFoldedPanpotLane) y += panControl.ActualHeight;
                                    }
                                }

                                thumbPoint.Y = y;
                                // Hidden when the target track's volume lane is folded. It is also
                                // hidden when no track matched the index and moveTrack stays null,
                                // as for a target past the last track.
                                thumbPoint.Visibility = (moveTrack?.IsFoldedVolumeLane ?? true) ? Visibility.Hidden : Visibility.Visible;
                                thumbPoint.InvalidateVisual();
                            }
                            else if (thumbPoint.BreakPoint is WIVSMPanpot)
                            {
                                // Panpot points go to the panpot lane, below both the track
                                // control and the volume lane. At the matching track both heights
                                // are added, whether or not the volume lane is folded.
                                WIVSMTrack moveTrack = null;

                                // Y方向の値を計算
                                double y = 0;
                                foreach (var track in _vm.Sequence.Tracks)
                                {
                                    TrackControlBase trackControl = AssociatedObject.FindTrackControl(track);
                                    VolumeLaneControl volControl = AssociatedObject.FindVolumeLaneControl(track);
                                    PanpotLaneControl panControl = AssociatedObject.FindPanpotLaneControl(track);

                                    if ((long)_vm.Sequence.IndexOf(track) == thumbPoint.TrackIndex)
                                    {
                                        // Unlike the earlier tracks, the volume height is added
                                        // here without checking IsFoldedVolumeLane.
                                        y += trackControl.ActualHeight + volControl.ActualHeight;
                                        thumbPoint.ViewHeight = panControl.ActualHeight;
                                        moveTrack = track;
                                        break;
                                    }
                                    else
                                    {
                                        y += trackControl.ActualHeight;
                                        if (false == track.IsFoldedVolumeLane) y += volControl.ActualHeight;
                                        if (false == track.IsFoldedPanpotLane) y += panControl.ActualHeight;
                                    }

                                }

                                thumbPoint.Y = y;
                                // Same visibility rule as for volumes, but using the panpot lane's
                                // fold state.
                                thumbPoint.Visibility = (moveTrack?.IsFoldedPanpotLane ?? true) ? Visibility.Hidden : Visibility.Visible;
                                thumbPoint.InvalidateVisual();
                            }
                        }
                    }
                }
            }

            // コピー用のカーソルを適用する場合
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                // Alt held during the move shows the duplicate cursor. The release reads Alt again
                // by itself, so the cursor only shows the key state at the last move; the cursor
                // is assigned only when it differs.
                if (AssociatedObject.Cursor != VocCursors.Duplicate)
                {
                    AssociatedObject.Cursor = VocCursors.Duplicate;
                }
            }
            else
            {
                // Without Alt, the hand cursor marks an ordinary move.
                if (AssociatedObject.Cursor != Cursors.Hand)
                {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
            }

            // スクロールをかけるためにViewModel内の値を更新する
            _vm.HorizontalDragScroll = pt.X;
            // Both raw pointer coordinates, in the associated view's space, go to the view model
            // as drag scroll values; the scrolling itself is handled there.
            _vm.VerticalDragScroll = pt.Y;
        }

        /// <summary>
        /// マウスの左ボタンがトラックビュー上でリリースされたときに発生（移動の確定処理）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // In any other mode the release is ignored here.
            if (Mode != TrackViewBehaviorBase.BehaviorMode.PartMove)
            {
                return;
            }
            if (_isEndProcessing)
            {
                return;
            }
            // Marks the commit as running before any model change, so OnMouseMove and a repeated
            // button-up are ignored until the flag is cleared near the end.
            _isEndProcessing = true;

            WIVSMSequence sequence = _vm.Sequence;

            // Release point in the associated view's coordinates. Compared with the stored press
            // point, it gives the drag direction, which sets the order in which tracks and
            // breakpoints are processed.
            Point pt = args.GetPosition(AssociatedObject);

            // Every model change below happens inside this one Transaction. tran.Result carries
            // success from step to step: each stage runs only while it is true, and a failed step
            // sets it false and leaves its loop.
            using (Transaction tran = new Transaction(_vm.Sequence, true))
            {
                // Holds the last thumbnail index for which a track was added, so several parts
                // dropped on the same new index add only one track.
                int prevTrackIndex = 0;

                // 未使用トラックにパートを移動する処理は、ここですべてのトラックを追加しておく
                foreach (UIThumbPart thumbPart in TargetUIParts())
                {
                    // NumTrack grows with each AddTrack, so each comparison uses the current
                    // count. For example, with 3 tracks and thumbnails at 3, 3 and 4: the first 3
                    // adds track 3, the second 3 is no longer past the end, and 4 adds track 4.
                    if (sequence.NumTrack <= (ulong)thumbPart.TrackIndex)
                    {
                        if (prevTrackIndex != thumbPart.TrackIndex)
                        {
                            // The new track's type follows the part: a nonzero part Type gives an
                            // audio track, and zero gives a MIDI track.
                            WIVSMTrack newTrack = _vm.AddTrack((thumbPart.Part.Type != 0) ? VSMTrackType.Audio : VSMTrackType.Midi, true);

                            // A failed AddTrack marks the transaction as failed and stops adding.
                            // Everything after this is then skipped, because tran.Result is
                            // checked before each stage.
                            if (newTrack == null)
                            {
                                tran.Result = false;
                                break;
                            }

                            prevTrackIndex = thumbPart.TrackIndex;
                        }
                    }
                }
                // Breakpoint boundary line thumbnails are not turned into model data. They are
                // removed before the parts and breakpoints are processed.
                RemoveThumbLines();

                // Everything below needs the tracks added above. If one could not be added,
                // neither copy nor move runs and no error box is shown.
                if (tran.Result)
                {
                    // コピーフラグが立っているか
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                    {
                        // Alt is read at release time. The copy collects its new parts, volumes
                        // and panpots so they can become the whole selection once every step
                        // succeeds.
                        var newParts = new List<WIVSMPart>();
                        var newVolumes = new List<WIVSMTrackVolume>();
                        var newPanpots = new List<WIVSMPanpot>();

                        foreach (UIThumbPart thumb in GetTargetParts())
                        {
                            // A thumbnail whose index names no track is skipped without changing
                            // tran.Result.
                            WIVSMTrack targetTrack = sequence.GetTrack((ulong)thumb.TrackIndex);
                            if (targetTrack != null)
                            {
                                if (thumb.Part is WIVSMAudioPart)
                                {
                                    WIVSMAudioPart audioPart = thumb.Part as WIVSMAudioPart;
                                    // Audio parts get their target tick from GetAudioPartPosition
                                    // with the tick offset (Time minus OriginalTime). MIDI parts
                                    // in the branch below are duplicated directly at thumb.Time.
                                    VSMAbsTick position = _vm.GetAudioPartPosition(audioPart, thumb.Time - thumb.OriginalTime);
                                    WIVSMPart newPart = targetTrack.DuplicatePart(position, thumb.Part);
                                    // A null result from DuplicatePart fails the transaction and
                                    // stops copying the remaining parts.
                                    if (newPart == null)
                                    {
                                        tran.Result = false;
                                        break;
                                    }
                                    else
                                    {
                                        newParts.Add(newPart);
                                    }
                                }
                                else
                                {
                                    // Non-audio parts are copied to the absolute tick stored on
                                    // the thumbnail.
                                    WIVSMPart newPart = targetTrack.DuplicatePart(new VSMAbsTick(thumb.Time), thumb.Part);
                                    if (newPart == null)
                                    {
                                        tran.Result = false;
                                        break;
                                    }
                                    else
                                    {
                                        newParts.Add(newPart);
                                    }
                                }
                            }
                        }

                        // Part thumbnails are removed from the canvas once handled, so only
                        // breakpoint thumbnails remain for the stages below.
                        RemoveThumbParts();

                        if (tran.Result)
                        {
                            // ボリュームライン
                            if (_s_PtDownTrackView.Y < pt.Y)
                            {
                                // 下方向へ移動またはコピーの場合
                                for (int i = sequence.Tracks.Count - 1; 0 <= i; i--)
                                {
                                    // Dragging down (release below the press) walks the tracks
                                    // from last to first; otherwise, in the branch further down,
                                    // from first to last.
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        // Collects only the volume thumbnails whose TrackIndex
                                        // equals this track's position, in canvas order.
                                        List<UIThumbBreakPoint> targetVolumes = GetTargetVolumes(track);
                                        if (targetVolumes.Count != 0)
                                        {
                                            // Copy mode always clears the destination range fully
                                            // (isAllDelete true), because the original points stay
                                            // where they are. A failed removal stops the track
                                            // loop.
                                            tran.Result = DeleteDestinationVolumes(track, targetVolumes, true);
                                            if (!tran.Result) break;

                                            // Dragging right inserts from the last collected point
                                            // to the first; dragging left inserts from first to
                                            // last. Processing therefore starts at the end that
                                            // lies in the drag direction.
                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int j = targetVolumes.Count - 1; 0 <= j; j--)
                                                {
                                                    // Each copy is a new point at the thumbnail's time,
                                                    // as a VSMRelTick, carrying the thumbnail's value. A
                                                    // null result fails the transaction.
                                                    WIVSMTrackVolume newVol = track.InsertVolume(new VSMRelTick(targetVolumes[j].Time), targetVolumes[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newVolumes.Add(newVol);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int j = 0; j < targetVolumes.Count; j++)
                                                {
                                                    WIVSMTrackVolume newVol = track.InsertVolume(new VSMRelTick(targetVolumes[j].Time), targetVolumes[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newVolumes.Add(newVol);
                                                    }
                                                }
                                            }

                                            // Leaves the track loop on failure. Otherwise this
                                            // track's volume thumbnails are removed, so the canvas
                                            // keeps only those not yet handled.
                                            if (!tran.Result) break;
                                            RemoveThumbVolumes(targetVolumes);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 上方向へ移動の場合
                                for (int i = 0; i < sequence.Tracks.Count; i++)
                                {
                                    // For upward or level drags (release not below the press),
                                    // tracks are walked from first to last and fetched with
                                    // GetTrack.
                                    WIVSMTrack track = sequence.GetTrack((ulong)i);
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetVolumes = GetTargetVolumes(track);
                                        if (targetVolumes.Count != 0)
                                        {
                                            // The destination range is cleared fully here too
                                            // before the copies are inserted.
                                            tran.Result = DeleteDestinationVolumes(track, targetVolumes, true);
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int j = targetVolumes.Count - 1; 0 <= j; j--)
                                                {
                                                    // Right-drag copies are inserted from the back of
                                                    // the list, the same as in the downward branch.
                                                    WIVSMTrackVolume newVol = track.InsertVolume(new VSMRelTick(targetVolumes[j].Time), targetVolumes[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newVolumes.Add(newVol);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int j = 0; j < targetVolumes.Count; j++)
                                                {
                                                    // Left-drag copies are inserted in list order.
                                                    WIVSMTrackVolume newVol = track.InsertVolume(new VSMRelTick(targetVolumes[j].Time), targetVolumes[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newVolumes.Add(newVol);
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            // Handled thumbnails leave the canvas only after the
                                            // whole track succeeded.
                                            RemoveThumbVolumes(targetVolumes);
                                        }
                                    }
                                }
                            }
                        }

                        // パン
                        if (tran.Result)
                        {
                            // Panpots follow the same ordering as volumes: tracks from last to
                            // first when dragging down, and points starting from the end that lies
                            // in the drag direction.
                            if (_s_PtDownTrackView.Y < pt.Y)
                            {
                                // 下方向へ移動またはコピーの場合
                                for (int i = sequence.Tracks.Count - 1; 0 <= i; i--)
                                {
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetPanpots = GetTargetPanpots(track);
                                        if (targetPanpots.Count != 0)
                                        {
                                            // Destination panpots in the thumbnails' time range
                                            // are cleared before the copies are inserted; a
                                            // failure ends the track loop.
                                            tran.Result = DeleteDestinationPanpots(track, targetPanpots, true);
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int j = targetPanpots.Count - 1; 0 <= j; j--)
                                                {
                                                    // The new panpot copies the thumbnail's value at its
                                                    // time; a null result fails the transaction.
                                                    WIVSMPanpot newVol = track.InsertPanpot(new VSMRelTick(targetPanpots[j].Time), targetPanpots[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newPanpots.Add(newVol);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int j = 0; j < targetPanpots.Count; j++)
                                                {
                                                    // Left-drag panpot copies are inserted from the
                                                    // first collected point onward.
                                                    WIVSMPanpot newVol = track.InsertPanpot(new VSMRelTick(targetPanpots[j].Time), targetPanpots[j].Value);

                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newPanpots.Add(newVol);
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            // The panpot thumbnails of a finished track are
                                            // removed so later tracks see only unhandled ones.
                                            RemoveThumbPanpots(targetPanpots);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 上方向へ移動の場合
                                for (int i = 0; i < sequence.Tracks.Count; i++)
                                {
                                    // Upward or level drags walk tracks from the first index,
                                    // using GetTrack.
                                    WIVSMTrack track = sequence.GetTrack((ulong)i);
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetPanpots = GetTargetPanpots(track);
                                        if (targetPanpots.Count != 0)
                                        {
                                            // Full clearing again, because copies never remove
                                            // their originals.
                                            tran.Result = DeleteDestinationPanpots(track, targetPanpots, true);
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int j = targetPanpots.Count - 1; 0 <= j; j--)
                                                {
                                                    WIVSMPanpot newVol = track.InsertPanpot(new VSMRelTick(targetPanpots[j].Time), targetPanpots[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newPanpots.Add(newVol);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int j = 0; j < targetPanpots.Count; j++)
                                                {
                                                    WIVSMPanpot newVol = track.InsertPanpot(new VSMRelTick(targetPanpots[j].Time), targetPanpots[j].Value);
                                                    if (newVol == null)
                                                    {
                                                        tran.Result = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        newPanpots.Add(newVol);
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            // After a failure the remaining thumbnails stay on the
                                            // canvas until it is cleared at the end of the
                                            // handler.
                                            RemoveThumbPanpots(targetPanpots);
                                        }
                                    }
                                }
                            }
                        }

                        // Only a fully successful copy changes the selection: everything is
                        // deselected first, then just the new parts, volumes and panpots are
                        // selected.
                        if (tran.Result)
                        {
                            // 選択状態のクリアと設定
                            _vm.SelectAllParts(false);
                            _vm.SelectAllTrackVolumes(false);
                            _vm.SelectAllTrackPanpots(false);

                            foreach (var part in newParts)
                            {
                                part.IsSelected = true;
                            }

                            foreach (var volume in newVolumes)
                            {
                                volume.IsSelected = true;
                            }

                            foreach (var panpot in newPanpots)
                            {
                                panpot.IsSelected = true;
                            }

                            // レーンの情報を更新
                            _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);

                            // After the view model update, the view is told to refresh all
                            // parameter selections.
                            _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);

                            // The active part and track follow the newly selected parts.
                            _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                        }
                        else
                        {
                            // Any failure in the copy stages shows the duplicate error, and the
                            // selection is left unchanged.
                            MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Duplicate_MIDIPart_Error);
                        }
                    }
                    else
                    {
                        // パート
                        foreach (UIThumbPart thumb in GetTargetParts())
                        {
                            // Move mode: each part is moved by its current parent track into the
                            // target track at the new tick. Audio parts use the tick from
                            // GetAudioPartPosition and MIDI parts use thumb.Time; the first
                            // failure stops the loop.
                            WIVSMTrack targetTrack = sequence.GetTrack((ulong)thumb.TrackIndex);
                            if (targetTrack != null)
                            {
                                if (thumb.Part is WIVSMAudioPart)
                                {
                                    WIVSMAudioPart audioPart = thumb.Part as WIVSMAudioPart;
                                    VSMAbsTick position = _vm.GetAudioPartPosition(audioPart, thumb.Time - thumb.OriginalTime);
                                    // MovePart is called on the part's own parent, with the
                                    // destination track passed in, so parts can change track as
                                    // well as time.
                                    tran.Result = thumb.Part.Parent.MovePart(position, targetTrack, thumb.Part);
                                    if (!tran.Result) break;
                                }
                                else
                                {
                                    tran.Result = thumb.Part.Parent.MovePart(new VSMAbsTick(thumb.Time), targetTrack, thumb.Part);
                                    if (!tran.Result) break;
                                }
                            }
                        }

                        // Part thumbnails are dropped once the parts are placed, leaving only
                        // breakpoint thumbnails for the lanes.
                        RemoveThumbParts();

                        // ボリューム
                        if (tran.Result)
                        {
                            if (_s_PtDownTrackView.Y < pt.Y)
                            {
                                // 下方向へ移動の場合
                                for (int i = sequence.Tracks.Count - 1; 0 <= i; i--)
                                {
                                    // Downward moves walk the tracks from last to first.
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetVolumes = GetTargetVolumes(track);
                                        if (targetVolumes.Count != 0)
                                        {
                                            // If the first collected volume already belongs to
                                            // this track, the drag stays within the track: only
                                            // unselected points in the range are deleted, since
                                            // the selected ones are the originals being moved.
                                            // When the points come from another track, the range
                                            // is cleared fully.
                                            if ((targetVolumes?[0].BreakPoint as WIVSMTrackVolume)?.Parent.Equals(track) == true)
                                            {
                                                tran.Result = DeleteDestinationVolumes(track, targetVolumes, false);
                                            }
                                            else
                                            {
                                                tran.Result = DeleteDestinationVolumes(track, targetVolumes, true);
                                            }
                                            if (!tran.Result) break;

                                            // The horizontal drag direction picks the processing
                                            // order, as in copy mode.
                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int pos = targetVolumes.Count - 1; 0 <= pos; pos--)
                                                {
                                                    WIVSMTrackVolume vol = targetVolumes[pos].BreakPoint as WIVSMTrackVolume;
                                                    if (vol != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (vol.RelPosition == 0)
                                                        {
                                                            // A point at relative position 0 is not moved. A
                                                            // duplicate is placed at the new time and the
                                                            // selection passes from the original to the
                                                            // duplicate, so the original stays at 0.
                                                            WIVSMTrackVolume newVol = track.DuplicateVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (newVol == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                vol.IsSelected = false;
                                                                newVol.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Any other point is moved to the thumbnail's time.
                                                            // A false result fails the transaction and ends this
                                                            // track's loop.
                                                            tran.Result = track.MoveVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int pos = 0; pos < targetVolumes.Count; pos++)
                                                {
                                                    WIVSMTrackVolume vol = targetVolumes[pos].BreakPoint as WIVSMTrackVolume;
                                                    if (vol != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (vol.RelPosition == 0)
                                                        {
                                                            // Left-drag processing keeps the same rule: a point
                                                            // at position 0 is duplicated instead of moved.
                                                            WIVSMTrackVolume newVol = track.DuplicateVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (newVol == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                vol.IsSelected = false;
                                                                newVol.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Non-zero points are moved, starting from the front
                                                            // of the list.
                                                            tran.Result = track.MoveVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            // This track's volume thumbnails are removed once all
                                            // of its points are placed.
                                            RemoveThumbVolumes(targetVolumes);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 上方向へ移動の場合
                                for (int i = 0; i < sequence.Tracks.Count; i++)
                                {
                                    // Upward or level moves walk the tracks from first to last.
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetVolumes = GetTargetVolumes(track);
                                        if (targetVolumes.Count != 0)
                                        {
                                            // The same same-track test as in the downward branch
                                            // chooses between partial and full clearing.
                                            if ((targetVolumes?[0].BreakPoint as WIVSMTrackVolume)?.Parent.Equals(track) == true)
                                            {
                                                tran.Result = DeleteDestinationVolumes(track, targetVolumes, false);
                                            }
                                            else
                                            {
                                                tran.Result = DeleteDestinationVolumes(track, targetVolumes, true);
                                            }
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int pos = targetVolumes.Count - 1; 0 <= pos; pos--)
                                                {
                                                    WIVSMTrackVolume vol = targetVolumes[pos].BreakPoint as WIVSMTrackVolume;
                                                    if (vol != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (vol.RelPosition == 0)
                                                        {
                                                            WIVSMTrackVolume newVol = track.DuplicateVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (newVol == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                vol.IsSelected = false;
                                                                newVol.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A failed MoveVolume stops the inner loop, and the
                                                            // check after it then stops the track loop.
                                                            tran.Result = track.MoveVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int pos = 0; pos < targetVolumes.Count; pos++)
                                                {
                                                    WIVSMTrackVolume vol = targetVolumes[pos].BreakPoint as WIVSMTrackVolume;
                                                    if (vol != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (vol.RelPosition == 0)
                                                        {
                                                            WIVSMTrackVolume newVol = track.DuplicateVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (newVol == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                vol.IsSelected = false;
                                                                newVol.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            tran.Result = track.MoveVolume(new VSMRelTick(targetVolumes[pos].Time), vol);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            RemoveThumbVolumes(targetVolumes);
                                        }
                                    }
                                }
                            }
                        }

                        // パン
                        if (tran.Result)
                        {
                            // Panpots follow the volume rules: the same direction order, the same
                            // same-track test, and duplication instead of moving for points at
                            // position 0.
                            if (_s_PtDownTrackView.Y < pt.Y)
                            {
                                // 下方向へ移動の場合
                                for (int i = sequence.Tracks.Count - 1; 0 <= i; i--)
                                {
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetPanpots = GetTargetPanpots(track);
                                        if (targetPanpots.Count != 0)
                                        {
                                            // For a move within the same track, the selected
                                            // panpots are kept, because they are the originals
                                            // being moved.
                                            if ((targetPanpots?[0].BreakPoint as WIVSMPanpot)?.Parent.Equals(track) == true)
                                            {
                                                tran.Result = DeleteDestinationPanpots(track, targetPanpots, false);
                                            }
                                            else
                                            {
                                                tran.Result = DeleteDestinationPanpots(track, targetPanpots, true);
                                            }
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int pos = targetPanpots.Count - 1; 0 <= pos; pos--)
                                                {
                                                    WIVSMPanpot pan = targetPanpots[pos].BreakPoint as WIVSMPanpot;
                                                    if (pan != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (pan.RelPosition == 0)
                                                        {
                                                            // The duplicate takes over the selection, and the
                                                            // original at position 0 remains in place.
                                                            WIVSMPanpot newPan = track.DuplicatePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (newPan == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                pan.IsSelected = false;
                                                                newPan.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Every other panpot is moved to its thumbnail's
                                                            // time.
                                                            tran.Result = track.MovePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int pos = 0; pos < targetPanpots.Count; pos++)
                                                {
                                                    WIVSMPanpot pan = targetPanpots[pos].BreakPoint as WIVSMPanpot;
                                                    if (pan != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (pan.RelPosition == 0)
                                                        {
                                                            WIVSMPanpot newPan = track.DuplicatePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (newPan == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                pan.IsSelected = false;
                                                                newPan.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Left-drag panpot moves go through the list from
                                                            // the front.
                                                            tran.Result = track.MovePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            // The panpots of a finished track leave the canvas.
                                            RemoveThumbPanpots(targetPanpots);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 上方向へ移動の場合
                                for (int i = 0; i < sequence.Tracks.Count; i++)
                                {
                                    // Upward or level moves start panpot processing at the first
                                    // track.
                                    WIVSMTrack track = sequence.Tracks?[i];
                                    if (track != null)
                                    {
                                        List<UIThumbBreakPoint> targetPanpots = GetTargetPanpots(track);
                                        if (targetPanpots.Count != 0)
                                        {
                                            // Partial clearing applies only when the collected
                                            // panpots already belong to this track.
                                            if ((targetPanpots?[0].BreakPoint as WIVSMPanpot)?.Parent.Equals(track) == true)
                                            {
                                                tran.Result = DeleteDestinationPanpots(track, targetPanpots, false);
                                            }
                                            else
                                            {
                                                tran.Result = DeleteDestinationPanpots(track, targetPanpots, true);
                                            }
                                            if (!tran.Result) break;

                                            if (_s_PtDownTrackView.X < pt.X)
                                            {
                                                // 右方向のコピー
                                                for (int pos = targetPanpots.Count - 1; 0 <= pos; pos--)
                                                {
                                                    WIVSMPanpot pan = targetPanpots[pos].BreakPoint as WIVSMPanpot;
                                                    if (pan != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (pan.RelPosition == 0)
                                                        {
                                                            WIVSMPanpot newPan = track.DuplicatePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (newPan == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                pan.IsSelected = false;
                                                                newPan.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            tran.Result = track.MovePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // 左方向のコピー
                                                for (int pos = 0; pos < targetPanpots.Count; pos++)
                                                {
                                                    WIVSMPanpot pan = targetPanpots[pos].BreakPoint as WIVSMPanpot;
                                                    if (pan != null)
                                                    {
                                                        // 位置が0ならば値を上書き、そうでない場合はペースト先に直接コピーする
                                                        if (pan.RelPosition == 0)
                                                        {
                                                            WIVSMPanpot newPan = track.DuplicatePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (newPan == null)
                                                            {
                                                                tran.Result = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                pan.IsSelected = false;
                                                                newPan.IsSelected = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            tran.Result = track.MovePanpot(new VSMRelTick(targetPanpots[pos].Time), pan);
                                                            if (!tran.Result) break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!tran.Result) break;
                                            RemoveThumbPanpots(targetPanpots);
                                        }
                                    }
                                }
                            }
                        }

                        // A successful move asks for a panpot-selection view update; any failure
                        // shows the move error instead.
                        if (tran.Result)
                        {
                            // レーンの情報を更新
                            _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection);
                        }
                        else
                        {
                            // The message box is owned by the application's main window.
                            MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Move_MIDIPart_Error);
                        }
                    }
                }
            }


            // 移動後にアクティブになるトラック、パートに応じて編集パネルを切り替える。
            if (_vm.ActiveTrack != null)
            {
                // Runs after the transaction, whatever its result. Tracks that are not MIDI use
                // the active audio part and MIDI tracks use the active MIDI part; casting both to
                // WIVSMPart lets one variable hold either.
                var thumb = _vm.ActiveTrack.Type != VSMTrackType.Midi ? (WIVSMPart)_vm.ActiveAudioPart : (WIVSMPart)_vm.ActiveMidiPart;
                if (thumb != null)
                {
                    MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
                    MainViewModel vm = mainWindow?.DataContext as MainViewModel;

                    // The editor panel is switched only when a MainViewModel is found and the
                    // lower zone is not the mixer, media or musical view.
                    if (vm != null && mainWindow.LowerZoneKind != LowerZoneKindEnum.Mixer &&
                        mainWindow.LowerZoneKind != LowerZoneKindEnum.Media && mainWindow.LowerZoneKind != LowerZoneKindEnum.Musical)
                    {
                        // The remembered active part is made active again together with its track
                        // before the editor is chosen.
                        _vm.SetActivePartAndTrack(thumb);

                        // MIDI parts request the musical editor. Audio parts request the wave
                        // editor unless the lower zone already shows it.
                        if (thumb.Parent.Type == VSMTrackType.Midi)
                        {
                            if (mainWindow.LowerZoneKind != LowerZoneKindEnum.Musical)
                            {
                                vm.DoUpdateView(this, VOCALOID5.UpdateViewTypeFlag.ShowMusicalEditor);
                            }
                        }
                        else if (thumb.Parent.Type == VSMTrackType.Audio)
                        {
                            if (mainWindow.LowerZoneKind != LowerZoneKindEnum.Wave)
                            {
                                vm.DoUpdateView(this, VOCALOID5.UpdateViewTypeFlag.ShowWaveEditor);
                            }
                        }
                    }
                }
            }

            // Clearing the commit flag lets later drags be handled again.
            _isEndProcessing = false;
            // Mode becomes Idle before ReleaseMouseCapture. LostMouseCapture, which WPF raises
            // when capture is released, then finds a mode other than PartMove and returns without
            // doing anything.
            Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
            // Thumbnails still left after a failed stage are cleared here, together with the
            // cursor.
            AssociatedObject.xThumbnailCanvas.Children.Clear();
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// キャプチャが解除されたときに発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // Capture lost while still in PartMove means the drag ended without a committed
            // release. The thumbnails are discarded and the sequence is left unchanged.
            if (Mode != TrackViewBehaviorBase.BehaviorMode.PartMove)
            {
                return;
            }

            AssociatedObject.xThumbnailCanvas.Children.Clear();
            AssociatedObject.Cursor = null;
            Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
        }

        /// <summary>
        /// 選択している全てのパートを配列で返す
        /// </summary>
        /// <returns></returns>
        private List<WIVSMPart> TargetParts()
        {
            // Collects the model parts behind the part thumbnails on the canvas, skipping
            // thumbnails that have no part. OnMouseMove uses only the count.
            List<WIVSMPart> parts = new List<WIVSMPart>();

            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                if (child is UIThumbPart)
                {
                    var thumbPart = child as UIThumbPart;

                    if (thumbPart?.Part != null)
                    {
                        parts.Add(thumbPart.Part);
                    }
                }
            }

            return parts;
        }

        /// <summary>
        ///  XThumbnailCanvas上のパートを配列で返す
        /// </summary>
        /// <returns></returns>
        private List<UIThumbPart> TargetUIParts()
        {
            // Uses the same filter as TargetParts but returns the thumbnails themselves, in canvas
            // order. The release uses their TrackIndex to add missing tracks.
            List<UIThumbPart> parts = new List<UIThumbPart>();
            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                if (child is UIThumbPart)
                {
                    var thumbPart = child as UIThumbPart;
                    if (thumbPart?.Part != null)
                    {
                        parts.Add(thumbPart);
                    }
                }
            }

            return parts;
        }

        /// <summary>
        /// トラックインデックスの調整
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="parts"></param>
        private void AdjustmentTrackIndex(WIVSMSequence sequence, List<UIThumbPart> parts, int trackDiff)
        {
            // numTrackIndex is the last existing track index, and maxNumTrackIndex is the highest
            // index the sequence allows. For example, 4 tracks and MaxNumTrack 16 give 3 and 15;
            // an index from 4 to 15 names a track still to be added.
            int numTrack = (int)sequence.NumTrack;
            int numTrackIndex = numTrack - 1;
            int maxNumTrackIndex = (int)sequence.MaxNumTrack - 1;

            #region アクション

            // Candidate indices are always computed again from OriginalTrackIndex, so each attempt
            // starts fresh rather than from the previous one.
            Action<int> SetTempTrackIndex = (diff) =>
            {
                foreach (var part in parts)
                {
                    part.TempTrackIndex = part.OriginalTrackIndex + diff;
                }
            };

            // Packs candidate indices past the last track so they follow it without gaps.
            Action FixTempTrackIndex = () =>
            {
                // ユニーク未使用トラックのインデックスリストを作成
                List<int> unusedKeys = new List<int>();
                int prevTrakcKey = 0;

                // An index past the end is recorded only if it is larger than the last one
                // recorded. Parts met in ascending order therefore yield ascending unique keys;
                // for example, last index 3 and candidates 5, 7, 7, 9 give keys 5, 7, 9.
                foreach (var part in parts)
                {
                    if (numTrackIndex < part.TempTrackIndex)
                    {
                        if (prevTrakcKey < part.TempTrackIndex)
                        {
                            unusedKeys.Add(part.TempTrackIndex);
                            prevTrakcKey = part.TempTrackIndex;
                        }
                    }
                }

                // 移動パートを最終トラック+未使用トラック数空いたトラックへずらす
                foreach (var part in parts)
                {
                    // Each index past the end becomes last index + 1 + its key position.
                    // Continuing the example, 5, 7 and 9 become 4, 5 and 6, so the parts land on
                    // consecutive new tracks.
                    if (numTrackIndex < part.TempTrackIndex)
                    {
                        // An index that matches none of the keys is left unchanged.
                        for (int i = 0; i < unusedKeys.Count; i++)
                        {
                            if (part.TempTrackIndex == unusedKeys[i])
                            {
                                part.TempTrackIndex = numTrackIndex + i + 1;
                                break;
                            }
                        }
                    }
                }
            };

            // A candidate set is valid only if every index lies in 0..maxNumTrackIndex. Every
            // index that names an existing track must also name one of the same type as the part's
            // current track.
            Func<bool> VerifyTempTrackIndex = () =>
            {
                bool ret = true;
                foreach (var part in parts)
                {
                    int index = part.TempTrackIndex;

                    if (index < 0 || maxNumTrackIndex < index)
                    {
                        ret = false;
                        break;
                    }

                    // Indices past the existing tracks are not looked up, so they pass the type
                    // test.
                    WIVSMTrack track = numTrackIndex < index ? null : sequence.GetTrack((ulong)index);

                    if (track != null)
                    {
                        if (track.Type != part.Part.Parent.Type)
                        {
                            ret = false;
                            break;
                        }
                    }
                }

                return ret;
            };

            #endregion

            #region メインロジック

            // For an upward or zero offset, the offset is raised by one after each failed attempt,
            // up to and including 0. For example, offset -3 with the top part on track 1 fails at
            // -3 and -2 (index below 0) and succeeds at -1 if the types match.
            if (trackDiff <= 0)
            {
                // マイナスへ移動する場合は、パートのトラックインデックスが条件を満たすまで加算
                while (trackDiff <= 0)
                {
                    // 移動パートのトラックインデックスを仮保存
                    SetTempTrackIndex(trackDiff);

                    // トラックインデックスの採番を調整
                    FixTempTrackIndex();

                    // 条件を満たすかどうか
                    if (VerifyTempTrackIndex())
                    {
                        // On success, the candidate indices of this attempt stay in TempTrackIndex
                        // for OnMouseMove to apply.
                        break;
                    }
                    // If even offset 0 fails, TempTrackIndex keeps the values from that last
                    // attempt.
                    trackDiff++;
                }
            }
            else if (0 < trackDiff)
            {
                // Positive offsets are tried from the requested value down to 0. For example, a
                // MIDI part dragged 2 down onto an audio track fails on type, and offset 1 is
                // tried next.
                while (0 <= trackDiff)
                {
                    // 移動パートのトラックインデックスを仮保存
                    SetTempTrackIndex(trackDiff);

                    // トラックインデックスの採番を調整
                    FixTempTrackIndex();

                    // 条件を満たすかどうか
                    if (VerifyTempTrackIndex())
                    {
                        break;
                    }
                    // As in the upward case, the values from the last attempt stay if none passes.
                    trackDiff--;
                }
            }

            #endregion
        }

        /// <summary>
        /// ブレークポイントのトラックインデックスを調整
        /// </summary>
        /// <param name="parts"></param>
        private void AdjustmentBreakPointTrackIndex(List<UIThumbPart> parts)
        {
            // Each breakpoint thumbnail takes the candidate index of the first part thumbnail that
            // started on the same track, so breakpoints move with that track's parts. With no such
            // part, the index falls back to 0.
            Func<UIThumbBreakPoint, int> GetTrackKeysByTrack = (bp) =>
            {
                int key = 0;
                foreach (var part in parts)
                {
                    if (bp.OriginalTrackIndex == part.OriginalTrackIndex)
                    {
                        key = part.TempTrackIndex;
                        break;
                    }
                }
                return key;
            };

            // Only UIThumbBreakPoint children are changed; the as cast skips parts and lines.
            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                var point = child as UIThumbBreakPoint;
                if (point != null)
                {
                    point.TrackIndex = GetTrackKeysByTrack(point);
                }
            }
        }

        /// <summary>
        /// 移動分が不規則な値が出た場合に時間差を調整する
        /// </summary>
        /// <param name="timeDiff"></param>
        /// <returns></returns>
        private int LimitTimeDiff(int timeDiff)
        {
            // The result only ever moves toward 0. For a leftward offset the least negative limit
            // wins, and for a rightward one the smallest.
            int ret = timeDiff;

            if (timeDiff < 0)
            {
                foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
                {
                    if (child is UIThumbPart)
                    {
                        var thumbPart = child as UIThumbPart;
                        if (thumbPart?.Part != null)
                        {
                            // A part that would start before tick 0 limits the offset to minus its
                            // start. For example, start 100 and offset -150: 100 - 150 = -50, so
                            // the limit is -150 - (-50) = -100 and the part lands on tick 0.
                            if (thumbPart.Part.AbsBegin.Tick + timeDiff < 0)
                            {
                                ret = Math.Max(timeDiff - (thumbPart.Part.AbsBegin.Tick + timeDiff), ret);
                            }
                        }
                    }
                    else if (child is UIThumbBreakPoint)
                    {
                        var thumbPoint = child as UIThumbBreakPoint;
                        if (thumbPoint?.BreakPoint != null)
                        {
                            // Breakpoints are limited the same way by their relative position,
                            // cast to int.
                            if (thumbPoint.BreakPoint.RelPosition + timeDiff < 0)
                            {
                                ret = Math.Max(timeDiff - ((int)thumbPoint.BreakPoint.RelPosition + timeDiff), ret);
                            }
                        }
                    }
                }
            }
            else if (0 < timeDiff)
            {
                foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
                {
                    if (child is UIThumbPart)
                    {
                        var thumbPart = child as UIThumbPart;
                        if (thumbPart?.Part != null)
                        {
                            // A part whose end would pass SongEnd limits the offset to the room
                            // that is left. For example, SongEnd 1000, end 900 and offset 200
                            // overshoot by 100, so the limit is 200 - 100 = 100.
                            if (_vm.SongEnd.Tick < thumbPart.Part.AbsEnd.Tick + timeDiff)
                            {
                                ret = Math.Min(timeDiff - (thumbPart.Part.AbsEnd.Tick + timeDiff - _vm.SongEnd.Tick), ret);
                            }
                        }
                    }
                    else if (child is UIThumbBreakPoint)
                    {
                        var thumbPoint = child as UIThumbBreakPoint;
                        if (thumbPoint?.BreakPoint != null)
                        {
                            if (_vm.SongEnd.Tick < thumbPoint.BreakPoint.RelPosition + timeDiff)
                            {
                                // For a breakpoint, the limit is SongEnd minus its position;
                                // SongEnd 1000 and position 950 cap the offset at 50.
                                ret = Math.Min(_vm.SongEnd.Tick - (int)thumbPoint.BreakPoint.RelPosition, ret);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 移動対象のパートをすべて取得
        /// </summary>
        /// <returns></returns>
        private List<UIThumbPart> GetTargetParts()
        {
            // Returns the part thumbnails that have a part, in canvas order; the as cast turns
            // breakpoint and line thumbnails into null so they drop out.
            List<UIThumbPart> parts = new List<UIThumbPart>();

            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                var thumbPart = child as UIThumbPart;
                if (thumbPart?.Part != null)
                {
                    parts.Add(thumbPart);
                }
            }

            return parts;
        }

        /// <summary>
        /// 移動用パートのサムネイルを削除する
        /// </summary>
        private void RemoveThumbParts()
        {
            // Walks backward so that removing an element does not shift the indices still to be
            // visited.
            UIElementCollection Children = AssociatedObject.xThumbnailCanvas.Children;
            for (int i = Children.Count - 1; 0 <= i; i--)
            {
                if (Children[i] is UIThumbPart)
                {
                    Children.Remove(Children[i]);
                }
            }
        }

        /// <summary>
        /// 移動対象のボリュームをすべて取得
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private List<UIThumbBreakPoint> GetTargetVolumes(WIVSMTrack track)
        {
            // Picks volume thumbnails whose TrackIndex, cast to ulong, equals the track's position
            // in the sequence. The canvas order kept here gives DeleteDestinationVolumes its first
            // and last times.
            ulong trackIndex = _vm.Sequence.IndexOf(track);
            List<UIThumbBreakPoint> result = new List<UIThumbBreakPoint>();
            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                var thumb = child as UIThumbBreakPoint;
                if (thumb?.BreakPoint != null)
                {
                    if (thumb.BreakPoint is WIVSMTrackVolume)
                    {
                        if (trackIndex == (ulong)thumb.TrackIndex)
                        {
                            result.Add(thumb);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 移動用ボリュームのサムネイルを削除する
        /// </summary>
        private void RemoveThumbVolumes(List<UIThumbBreakPoint> thumbVolumes)
        {
            // Removes exactly the given thumbnails; other children stay on the canvas.
            for (int i = thumbVolumes.Count - 1; 0 <= i; i--)
            {
                AssociatedObject.xThumbnailCanvas.Children.Remove(thumbVolumes[i]);
            }
        }

        /// <summary>
        /// 移動対象のパンをすべて取得
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private List<UIThumbBreakPoint> GetTargetPanpots(WIVSMTrack track)
        {
            // Panpot counterpart of GetTargetVolumes, with the same index match and canvas order.
            ulong trackIndex = _vm.Sequence.IndexOf(track);
            List<UIThumbBreakPoint> result = new List<UIThumbBreakPoint>();
            foreach (var child in AssociatedObject.xThumbnailCanvas.Children)
            {
                var thumb = child as UIThumbBreakPoint;
                if (thumb?.BreakPoint != null)
                {
                    if (thumb.BreakPoint is WIVSMPanpot)
                    {
                        if (trackIndex == (ulong)thumb.TrackIndex)
                        {
                            result.Add(thumb);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 移動用パンのサムネイルを削除する
        /// </summary>
        private void RemoveThumbPanpots(List<UIThumbBreakPoint> thumbPanpots)
        {
            // Only the listed panpot thumbnails are taken off the canvas.
            for (int i = thumbPanpots.Count - 1; 0 <= i; i--)
            {
                AssociatedObject.xThumbnailCanvas.Children.Remove(thumbPanpots[i]);
            }
        }

        /// <summary>
        /// 移動用ブレークポイント境界線を削除
        /// </summary>
        private void RemoveThumbLines()
        {
            // Walks backward for the same index reason as RemoveThumbParts; only
            // UIThumbBreakPointLine children are removed.
            UIElementCollection Children = AssociatedObject.xThumbnailCanvas.Children;
            for (int i = Children.Count - 1; 0 <= i; i--)
            {
                UIThumbBreakPointLine l = Children[i] as UIThumbBreakPointLine;
                if (l != null)
                {
                    Children.Remove(l);
                }
            }
        }

        /// <summary>
        /// 移動先のボリュームを削除
        /// </summary>
        /// <param name="track"></param>
        /// <param name="bps"></param>
        /// <param name="isAllDelete"></param>
        /// <returns></returns>
        private bool DeleteDestinationVolumes(WIVSMTrack track, List<UIThumbBreakPoint> bps, bool isAllDelete)
        {
            // There is nothing to clear when no thumbnails were collected or the track has no
            // volumes; returning true lets the caller go on. The zero check also keeps NumVolumes
            // - 1 from wrapping around as an unsigned value.
            if (bps.Count == 0)
            {
                return true;
            }

            if (track.NumVolumes == 0)
            {
                return true;
            }

            // The cleared range runs from the first to the last thumbnail time in list order, both
            // ends included, and is compared with the destination points' relative positions.
            int hitStart = bps[0].Time;
            int hitEnd = bps[bps.Count - 1].Time;

            // 最終データからチェック
            for (ulong j = track.NumVolumes - 1; 0 < j; j--)
            {
                // The loop walks from the last volume index down to index 1, so removals do not
                // shift the indices still ahead.
                WIVSMTrackVolume targetVol = track.GetVolume(j);

                if (targetVol != null && hitStart <= targetVol.RelPosition && targetVol.RelPosition <= hitEnd)
                {
                    // ボリューム削除コピーの場合は対象期間内をすべてクリアする
                    if (isAllDelete)
                    {
                        // A point at position 0 is reset to WIVSMVolume.DefaultValue instead of
                        // being removed. Any other point in range is removed, and a failed removal
                        // returns false at once.
                        if (targetVol.RelPosition == 0)
                        {
                            targetVol.Value = WIVSMVolume.DefaultValue;
                        }
                        else
                        {
                            if (!track.RemoveVolume(targetVol)) return false;
                        }
                    }
                    // 指定範囲内なのに選択されていない場合は、削除先から消去する
                    else if (!targetVol.IsSelected)
                    {
                        // With isAllDelete false, selected points are kept because they are the
                        // ones being moved; only unselected points in the range are cleared.
                        if (targetVol.RelPosition == 0)
                        {
                            targetVol.Value = WIVSMVolume.DefaultValue;
                        }
                        else
                        {
                            if (!track.RemoveVolume(targetVol)) return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 移動先のパンを削除
        /// </summary>
        /// <param name="track"></param>
        /// <param name="bps"></param>
        /// <param name="isAllDelete"></param>
        /// <returns></returns>
        private bool DeleteDestinationPanpots(WIVSMTrack track, List<UIThumbBreakPoint> bps, bool isAllDelete)
        {
            // There is nothing to clear without thumbnails or without panpots on the track. The
            // zero check also keeps NumPanpots - 1 from wrapping around.
            if (bps.Count == 0)
            {
                return true;
            }

            if (track.NumPanpots == 0)
            {
                return true;
            }

            // The range comes from the first and last thumbnail in list order, both ends included.
            int hitStart = bps[0].Time;
            int hitEnd = bps[bps.Count - 1].Time;

            // 最終データからチェック
            for (ulong j = track.NumPanpots - 1; 0 < j; j--)
            {
                // Walks from the last panpot index down to index 1, so each removal leaves the
                // lower indices in place.
                WIVSMPanpot targetPan = track.GetPanpot(j);

                if (targetPan != null && hitStart <= targetPan.RelPosition && targetPan.RelPosition <= hitEnd)
                {
                    // パン削除コピーの場合は対象期間内をすべてクリアする
                    if (isAllDelete)
                    {
                        if (targetPan.RelPosition == 0)
                        {
                            // A panpot at position 0 is reset to WIVSMPanpot.DefaultValue rather
                            // than removed.
                            targetPan.Value = WIVSMPanpot.DefaultValue;
                        }
                        else
                        {
                            if (!track.RemovePanpot(targetPan)) return false;
                        }
                    }
                    // 指定範囲内なのに選択されていない場合は、削除先から消去する
                    else if (!targetPan.IsSelected)
                    {
                        // When moving within a track, selected panpots are the ones being moved
                        // and are kept; only unselected ones in the range are cleared.
                        if (targetPan.RelPosition == 0)
                        {
                            targetPan.Value = WIVSMPanpot.DefaultValue;
                        }
                        else
                        {
                            if (!track.RemovePanpot(targetPan)) return false;
                        }
                    }
                }
            }

            return true;
        }
    }
}
