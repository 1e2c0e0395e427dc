/*
 * Extends the selection over a range of ticks when the left button is released in
 * ParameterShiftSelect mode. The item under the pointer is found by hit testing, and the first
 * selected item found among the canvas's VirtualChildren serves as the anchor. Every item between
 * the anchor and the clicked one, inclusive, is then selected and all others are deselected; if
 * nothing was selected yet, only the clicked item is selected. Bars are handled for Velocity and
 * Mouth and breakpoints for the other types; both paths end by refreshing the selection view and
 * returning Mode to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewParameterShiftSelectBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterShiftSelect)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // Without an active part, only the mode and capture are reset and the view is not
            // updated.
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            var pt = args.GetPosition(AssociatedObject);
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                var bar = AssociatedObject.FindBarParameter(pt);
                // A click that hits no bar leaves the selection unchanged, though the view update
                // below still runs.
                if (bar != null)
                {
                    UIBar barSelected = null;
                    // The anchor is the first selected bar in VirtualChildren order, not
                    // necessarily the one selected last; the loop stops at the first one it finds.
                    foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                    {
                        var b = child as UIBar;
                        if (b?.Note == null)
                        {
                            continue;
                        }
                        if (b.IsSelected == true)
                        {
                            // 選別済み
                            barSelected = b;
                            break;
                        }
                    }
                    // Bars are compared by absolute note tick. A clicked bar strictly left of the
                    // anchor selects [clicked, anchor]; an equal or later tick takes the
                    // right-hand branch and selects [anchor, clicked]. With the anchor at 960 and
                    // a click at 480, bars from 480 to 960 are selected.
                    if (barSelected == null)
                    {
                        // 現在選択しているものが無ければ選択
                        bar.IsSelected = true;
                    }
                    else
                    {
                        // 選択中のものと左右比較し
                        if (bar.Note.AbsPosition.Tick < barSelected.Note.AbsPosition.Tick)
                        {
                            // 左側に拡張
                            foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                            {
                                var b = child as UIBar;
                                if (b?.Note == null)
                                {
                                    continue;
                                }
                                // Every bar outside the span is explicitly deselected, so a
                                // selection from before that lies beyond the new range is dropped.
                                if (bar.Note.AbsPosition.Tick <= b.Note.AbsPosition.Tick &&
                                    b.Note.AbsPosition.Tick <= barSelected.Note.AbsPosition.Tick)
                                {
                                    b.IsSelected = true;
                                }
                                else
                                {
                                    b.IsSelected = false;
                                }
                            }
                        }
                        else
                        {
                            // 右側に拡張
                            foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                            {
                                var b = child as UIBar;
                                if (b?.Note == null)
                                {
                                    continue;
                                }
                                // This mirrors the left-hand case with the anchor as the lower
                                // bound; clicking the anchor's own tick leaves only bars at that
                                // tick selected.
                                if (barSelected.Note.AbsPosition.Tick <= b.Note.AbsPosition.Tick &&
                                    b.Note.AbsPosition.Tick <= bar.Note.AbsPosition.Tick)
                                {
                                    b.IsSelected = true;
                                }
                                else
                                {
                                    b.IsSelected = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // breakpoint
                var vp = AssociatedObject.FindBreakPointParameter(pt);
                // Breakpoints are found with FindBreakPointParameter and compared by
                // Controller.RelPosition, which is part-relative, rather than by absolute note
                // ticks.
                if (vp != null)
                {
                    UIBreakPoint vpSelected = null;
                    foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                    {
                        var vpx = child as UIBreakPoint;
                        if (vpx?.Controller == null)
                        {
                            continue;
                        }
                        // Selection is read from Controller.Selected, the same flag the rectangle
                        // and single-select behaviors set, not from UIBreakPoint.IsSelected.
                        if (vpx.Controller.Selected == true)
                        {
                            // 選別済み
                            vpSelected = vpx;
                            break;
                        }
                    }
                    if (vpSelected == null)
                    {
                        // 現在選択しているものが無ければ選択
                        vp.Controller.Selected = true;
                    }
                    else
                    {
                        // 選択中のものと左右比較し
                        if (vp.Controller.RelPosition < vpSelected.Controller.RelPosition)
                        {
                            // 左側に拡張
                            foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                            {
                                var vpx = child as UIBreakPoint;
                                if (vpx?.Controller == null)
                                {
                                    continue;
                                }
                                if (vp.Controller.RelPosition <= vpx.Controller.RelPosition &&
                                    vpx.Controller.RelPosition <= vpSelected.Controller.RelPosition)
                                {
                                    vpx.Controller.Selected = true;
                                }
                                else
                                {
                                    vpx.Controller.Selected = false;
                                }
                            }
                        }
                        else
                        {
                            // 右側に拡張
                            foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                            {
                                var vpx = child as UIBreakPoint;
                                if (vpx?.Controller == null)
                                {
                                    continue;
                                }
                                if (vpSelected.Controller.RelPosition <= vpx.Controller.RelPosition &&
                                    vpx.Controller.RelPosition <= vp.Controller.RelPosition)
                                {
                                    vpx.Controller.Selected = true;
                                }
                                else
                                {
                                    vpx.Controller.Selected = false;
                                }
                            }
                        }
                    }

                }
            }
            // Mode goes to Idle before the release, so the LostMouseCapture raised by
            // ReleaseMouseCapture returns at once.
            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// If capture is lost before the button comes up, only the mode is reset and the selection
        /// stays as it was.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterShiftSelect)
            {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
