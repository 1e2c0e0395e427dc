/*
 * Moves the right edge of every part shown as a thumbnail on xThumbnailCanvas while the shared
 * mode is PartResizeRight. Each mouse move applies the same tick difference, taken from the target
 * part's end, to every thumbnail. The result is clamped to a minimum length and to the song end,
 * and also to the time-stretch range when Alt is held on audio parts. On release, each changed
 * thumbnail is applied to its part in one Transaction, stopping at the first failure; audio parts
 * are either resized or replaced by a wave rendered through the TimeStretchRenderer. Release and
 * lost capture both clear the thumbnails and reset the cursor and mode.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Ralleria.VOCALOID;
    using Ralleria.VOCALOID.VOCALOID5;
    using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
    using Ralleria.VOCALOID.VSM;
    using Ralleria.VOCALOID.WOR;

    /// <summary>
    /// Behaviour of TrackView to extend or shorten the length of part.
    ///
    /// * Story
    ///
    /// ユーザーがパートの境界線から数pxの領域上にマウスカーソルを置いた状態で左ボタンを押すと、
    /// マウスカーソルが指すパートを伸縮するモードになります。(ResizeLeft, ResizeRight)
    /// </summary>
    public class TrackViewPartResizeRightBehavior : TrackViewPartResizeBehaviorBase
    {
        /// <summary>
        /// This is created on attach and disposed on detach. It supplies the magnification limits
        /// used during the drag and renders stretched audio on release.
        /// </summary>
        private TimeStretchRenderer _timestretch;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
            _timestretch = new TimeStretchRenderer();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            _timestretch?.Dispose();
            _timestretch = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight) {
                return;
            }

            // Only the pressed part decides whether Alt means time stretch. Modifiers must equal
            // Alt exactly, so Alt together with Shift or Ctrl gives the normal resize cursor.
            bool isAudioPart = _s_TargetUIPart.Part is WIVSMAudioPart;

            if (Keyboard.Modifiers == ModifierKeys.Alt && isAudioPart) {
                AssociatedObject.Cursor = VocCursors.TimeStretch;
            }
            else {
                AssociatedObject.Cursor = Cursors.SizeWE;
            }

            WIVSMPart part = _s_TargetUIPart?.Part;
            if (part == null) {
                return;
            }
            // The difference is the tick under the mouse minus the target part's end tick before
            // dragging; with the end at 3840 and the mouse at 4320, every thumbnail grows by 480
            // ticks.
            var retAbsTickBeforeDragging = part.AbsEnd.Tick;
            Point ptCurrent = args.GetPosition(_s_TargetTrackControlCanvasGrid);
            VSMAbsTick viewXDragDiffTick = (VSMAbsTick)_vm.CalcViewPositionToTick(ptCurrent.X, isQuantize:false) - retAbsTickBeforeDragging;
            viewXDragDiffTick = _vm.CalcQuantizeTick(viewXDragDiffTick, isQuantize:false);
            // The shortest allowed thumbnail is the larger of one quantize step and
            // TrackEditorViewModel.MinPartLength.
            int cellMinLen = Math.Max(_vm.TickPerQuantize, TrackEditorViewModel.MinPartLength);

            foreach(var child in AssociatedObject.xThumbnailCanvas.Children) {
                UIThumbPart uiThumbPart = child as UIThumbPart;
                if (uiThumbPart?.Part == null) {
                    continue;
                }

                // Each thumbnail starts from its own OriginalLength, so its length depends only on
                // the current mouse position and not on earlier move events.
                uiThumbPart.Length = uiThumbPart.OriginalLength + viewXDragDiffTick.Tick;

                // The stretch clamp applies only when Alt alone is held and both the target part
                // and this thumbnail's part are audio parts.
                if (Keyboard.Modifiers == ModifierKeys.Alt && (uiThumbPart.Part is WIVSMAudioPart) && isAudioPart) {
                    var src = uiThumbPart.Part as WIVSMAudioPart;
                    if (src == null) {
                        continue;
                    }
                    VSMAudioPartRegion region = src.Region;
                    int srcRegionLength = region.TickEnd - region.TickBegin;
                    // The length is bounded by the region length times each magnification; with a
                    // 1000-tick region and magnifications of 0.5 and 2.0, it stays between 500 and
                    // 2000.
                    var minRegionLength = (int)(srcRegionLength * _timestretch.MinBpmMag);
                    var maxRegionLength = (int)(srcRegionLength * _timestretch.MaxBpmMag);
                    uiThumbPart.Length = Math.Max(minRegionLength, Math.Min(maxRegionLength, uiThumbPart.Length));
                }
                // The minimum length is applied after the stretch clamp, so it overrides a stretch
                // lower bound that is shorter than cellMinLen.
                if (uiThumbPart.Length < cellMinLen) {
                    // Limit UI part length very short.
                    uiThumbPart.Length = cellMinLen;
                }
                // The song-end cap runs last, so it wins over the minimum: a part at tick 7000
                // stretched to 1500 with the song end at 8000 is cut to 1000.
                if (_vm.SongEnd.Tick < uiThumbPart.Time + uiThumbPart.Length) {
                    uiThumbPart.Length = _vm.SongEnd.Tick - uiThumbPart.Time;
                }
                uiThumbPart.InvalidateVisual();
            }

            // Scroll horizontally when the mouse position is too close to the view edge.
            ptCurrent = args.GetPosition(AssociatedObject);
            // The X position in TrackView coordinates drives horizontal scrolling near the view
            // edges.
            _vm.HorizontalDragScroll = ptCurrent.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight) {
                return;
            }

            var isAudioPart = _s_TargetUIPart.Part is WIVSMAudioPart;

            // Each resize sets Result, and the loop stops at the first false, so the parts after
            // it are not processed. The error message is shown once.
            using (Transaction transaction = new Transaction(_vm.Sequence, true)) {
                foreach(var child in AssociatedObject.xThumbnailCanvas.Children) {
                    UIThumbPart uiThumbPart = child as UIThumbPart;
                    // Thumbnails whose length did not change are skipped, so only parts the drag
                    // actually changed are touched.
                    if (uiThumbPart?.Part == null || uiThumbPart.OriginalLength == uiThumbPart.Length) { continue; }

                    if (uiThumbPart.Part.Type == VSMPartType.Midi) {
                        var midiPart = new WIVSMMidiPart(uiThumbPart.Part);
                        transaction.Result = ResizeRightMIDIPart(midiPart, uiThumbPart.Length - uiThumbPart.OriginalLength);
                        if(transaction.Result == false) {
                            break;
                        }
                    }
                    else if (uiThumbPart.Part.Type == VSMPartType.Audio) {
                        var audioPart = new WIVSMAudioPart(uiThumbPart.Part);
                        // Alt is read again at release, so letting go of Alt before the button
                        // resizes without stretching.
                        if (Keyboard.Modifiers == ModifierKeys.Alt && isAudioPart) {
                            transaction.Result = ResizeRightAudioPartByTimeStretch(audioPart, uiThumbPart.Length - uiThumbPart.OriginalLength);
                        } else {
                            transaction.Result = ResizeRightAudioPart(audioPart, (uiThumbPart.Length - uiThumbPart.OriginalLength));
                        }
                        if(transaction.Result == false) {
                            break;
                        }
                    }
                }
                if (transaction.Result == false) {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, VOCALOID5.Properties.Resources.MsgBox_Resize_Part_Error);
                }
            }

            // The thumbnails are cleared whether or not the transaction succeeded.
            AssociatedObject.xThumbnailCanvas.Children.Clear();

            AssociatedObject.Cursor = null;
            // Mode becomes Idle before capture is released, so OnLostMouseCapture returns at once.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight) {
                return;
            }

            AssociatedObject.xThumbnailCanvas.Children.Clear();

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        private bool ResizeRightAudioPartByTimeStretch(WIVSMAudioPart part, int lengthDiff)
        {
            var result = true;

            // Calculate scale.
            VSMAudioPartRegion region = part.Region;
            // The scale is the new region span over the old one: with a 1000-tick region and
            // lengthDiff 500, newLength is 1500 and scale is 1.5.
            var originalLength = region.TickEnd - region.TickBegin;
            var newLength = originalLength + lengthDiff;
            var minRegionLength = (int)(originalLength * _timestretch.MinBpmMag);
            var maxRegionLength = (int)(originalLength * _timestretch.MaxBpmMag);
            newLength = Math.Max(minRegionLength, Math.Min(maxRegionLength, newLength));
            float scale = (float)newLength / originalLength;

            // The length limits were truncated to int, so the ratio can fall just outside the
            // magnification range; clamping scale itself keeps it within MinBpmMag and MaxBpmMag.
            if (scale < _timestretch.MinBpmMag) {
                scale = _timestretch.MinBpmMag;
            }
            if (scale > _timestretch.MaxBpmMag) {
                scale = _timestretch.MaxBpmMag;
            }

            // Copy source wave file to temp folder.
            var tmpWavePath = System.IO.Path.GetTempPath();
            var srcFilePath = part.GetWaveFilePath();
            // The copy keeps the source file name in a new random folder under the temp folder, so
            // no stretch writes onto its own source or another part's file.
            string dstFilePath = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tmpWavePath, System.IO.Path.GetRandomFileName())).FullName, System.IO.Path.GetFileName(srcFilePath));

            // Generate a resized wave file.
            WORError worErr = this._timestretch.RenderAudioFile(srcFilePath, dstFilePath, scale, 0, callback: null);
            // On render failure the error code is added to the message and false is returned. The
            // caller then stops its loop and also shows its general resize error.
            if (worErr != WORError.ErrorNone) {
                string msg = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Wave_TimeStretch_Error
                              + string.Format("[{0}]", worErr);
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, msg);
                return false;
            }

            // Replace the audio part with the resized wave file.
            result = part.SetWaveFile(dstFilePath);

            // Adjust position and length by scaled wave length.
            if (result) {
                // Adjust position
                int tickOffset = (int)((part.AbsBegin.Tick - part.AbsPosition.Tick) * scale);
                // The distance from the part position to the region start is scaled and subtracted
                // from AbsBegin, so the audible start stays put: position 1000, begin 1200 and
                // scale 1.5 give offset 300 and a new position of 900.
                int tickNewPosition = part.AbsBegin.Tick - tickOffset;
                if (part.AbsPosition.Tick != tickNewPosition) {
                    var parentTrack = part.Parent;
                    // The part moves within its own parent track; a missing parent counts as
                    // failure.
                    result = parentTrack?.MovePart(new VSMAbsTick(tickNewPosition), parentTrack, part) ?? false;
                }

                // Adjust region
                if (result) {
                    int newTickBegin = tickOffset;
                    // The new region starts at the scaled offset and spans the scaled original
                    // length; continuing the example, it runs from 300 to 1800.
                    int newtTickEnd = newTickBegin + (int)(originalLength * scale);
                    VSMAudioPartRegion newRegion = new VSMAudioPartRegion(newTickBegin, newtTickEnd);
                    result = part.SetRegion(newRegion);
                }

            }
            return result;
        }
    }
}
