/*
 * Finishes a rubber-band selection in the parameter lane. While the shared Mode is
 * RectangleSelect, each mouse move redraws the drag rectangle from the start point in
 * _s_PtDownParameterControl to the pointer. The left-button release turns the rectangle's two
 * corners into a part-relative tick range and a controller value range, then marks the bars
 * (Velocity and Mouth) or breakpoints (every other type) that fall inside. The release, a missing
 * active part or a lost capture all end the gesture the same way: the rectangle is removed, the
 * cursor is cleared and Mode returns to Idle.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewParameterRectangleSelectBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }
        /// <summary>
        /// Each handler added in OnAttached is removed here by the same method reference, so a
        /// detached behavior no longer reacts to the control's mouse events.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;

            }
        /// <summary>
        /// The rectangle always runs from the fixed start point to the current pointer, so dragging
        /// back past the start also works. The pointer x is passed on to the view model's
        /// HorizontalDragScroll.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Mode is shared with the other parameter-view behaviors; this handler acts only after
            // something has set it to RectangleSelect, as the song-position jump behavior does on
            // its first mouse move.
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null)
            {
                return;
            }
            var pt = args.GetPosition(AssociatedObject);
            AssociatedObject.DragRectangle(pt, _s_PtDownParameterControl);
            vm.HorizontalDragScroll = pt.X;
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            var part = vm?.ActivePart;
            // With no active part there is nothing to select, but the rectangle, mode, cursor and
            // capture still need the same teardown as the normal exit at the end of this method.
            if (part == null)
            {
                AssociatedObject.EndDragRectangle();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            var ptUp = args.GetPosition(AssociatedObject);
            // ティック
            var startTick = new VSMRelTick(vm.CalcViewPositionToTick(_s_PtDownParameterControl.X, true) - part.AbsPosition.Tick);
            // Both x positions become ticks, minus the part's absolute start, so the range can be
            // compared with the part-relative positions of notes and controllers.
            var endTick = new VSMRelTick(vm.CalcViewPositionToTick(ptUp.X, true) - part.AbsPosition.Tick);
            // The swap keeps startTick <= endTick whichever way the drag went; dragging from tick
            // 480 back to 120 gives the range 120..480.
            if (endTick.Tick < startTick.Tick)
            {
                var t = endTick.Tick;
                endTick.Tick = startTick.Tick;
                startTick.Tick = t;
            }
            // ビュー位置を値に変換(いい加減な計算)
            var pt1 = _s_PtDownParameterControl;
            // Velocity and Mouth use a fixed 0..127 scale, with the top edge at 127 and the bottom
            // edge at 0. With height 100 and y 25: 25/100*127 = 31.75, truncated to 31, gives 96.
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                // velocity
                pt1.Y = 127 - (int)((pt1.Y / AssociatedObject.ActualHeight) * 127);
                // A captured pointer can be above or below the control, which gives values outside
                // 0..127; both corners are clamped back into range.
                if (pt1.Y < 0)
                    pt1.Y = 0;
                else if (127 < pt1.Y)
                    pt1.Y = 127;
                ptUp.Y = 127 - (int)((ptUp.Y / AssociatedObject.ActualHeight) * 127);
                if (ptUp.Y < 0)
                    ptUp.Y = 0;
                else if (127 < ptUp.Y)
                    ptUp.Y = 127;
                // Only the lower of the two values is kept, because the test below only checks
                // that a bar's value reaches it.
                var startVal = 0;
                if (pt1.Y < ptUp.Y)
                {
                    startVal = (int)(pt1.Y);
                }
                else
                {
                    startVal = (int)(ptUp.Y);
                }
                int val = 0;
                foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                {
                    var bar = child as UIBar;
                    if (bar?.Note == null)
                    {
                        continue;
                    }
                    // The value compared is the note's velocity, or for Mouth the Opening of the
                    // note's expression.
                    if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity)
                    {
                        val = bar.Note.NoteVelocity;
                    }
                    else
                    {
                        // 口の開き
                        val = bar.Note.GetNoteExpression().Opening;
                    }
                    // A bar qualifies when its part-relative note tick lies in the inclusive tick
                    // range and its value is at least startVal.
                    if (startTick.Tick <= bar.Note.RelPosition.Tick &&
                        bar.Note.RelPosition.Tick <= endTick.Tick &&
                        startVal <= val)
                    {
                        // ドラッグ範囲に入っている
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
                        {
                            bar.IsSelected = !bar.IsSelected;
                        }
                        else
                        {
                            bar.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                // velocity 以外
                // ビュー位置を値に変換(いい加減な計算)
                // コントローラーの何かによってビューの値→実際の値の計算が異なる

                var ctrlType = Common.CtrlParamTypeToVSMControllerType(AssociatedObject.ControlParameterType);

                // PitchBend, Exciter and Character map over the whole min..max span: span -
                // (int)(y/height*span) - max. With min -100, max 100, height 200 and y 50, this
                // gives 200 - 50 - 100 = 50; y 0 gives -min.
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.PitchBend ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Exciter ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Character)
                {
                    // PitchBend、Exciter、Character
                    pt1.Y = (part.GetMaxControllerValue(ctrlType) - part.GetMinControllerValue(ctrlType)) -
                        (int)((pt1.Y / AssociatedObject.ActualHeight) * (part.GetMaxControllerValue(ctrlType) - part.GetMinControllerValue(ctrlType))) -
                        part.GetMaxControllerValue(ctrlType);
                    ptUp.Y = (part.GetMaxControllerValue(ctrlType) - part.GetMinControllerValue(ctrlType)) -
                        (int)((ptUp.Y / AssociatedObject.ActualHeight) * (part.GetMaxControllerValue(ctrlType) - part.GetMinControllerValue(ctrlType))) -
                        part.GetMaxControllerValue(ctrlType);
                }
                else
                {
                    // Breath、Brightness、Clear、Gender、Vowel、VowelConnection
                    pt1.Y = part.GetMaxControllerValue(ctrlType) - (int)((pt1.Y / AssociatedObject.ActualHeight) * part.GetMaxControllerValue(ctrlType));
                    // As with pt1, these types run from max at the top edge down to 0 at the
                    // bottom; with max 64, height 100 and y 50, the value is 64 - 32 = 32.
                    ptUp.Y = part.GetMaxControllerValue(ctrlType) - (int)((ptUp.Y / AssociatedObject.ActualHeight) * part.GetMaxControllerValue(ctrlType));
                }

                // The part's range for this controller type bounds both corners, since a captured
                // pointer outside the control maps past it.
                if (pt1.Y < part.GetMinControllerValue(ctrlType))
                    pt1.Y = part.GetMinControllerValue(ctrlType);
                else if (part.GetMaxControllerValue(ctrlType) < pt1.Y)
                    pt1.Y = part.GetMaxControllerValue(ctrlType);
                if (ptUp.Y < part.GetMinControllerValue(ctrlType))
                    ptUp.Y = part.GetMinControllerValue(ctrlType);
                else if (part.GetMaxControllerValue(ctrlType) < ptUp.Y)
                    ptUp.Y = part.GetMaxControllerValue(ctrlType);
                // Breakpoints are tested against both bounds, so the value range is
                // startVal..endVal inclusive.
                var startVal = 0;
                var endVal = 0;
                if (pt1.Y < ptUp.Y)
                {
                    startVal = (int)(pt1.Y);
                    endVal = (int)(ptUp.Y);
                }
                else
                {
                    startVal = (int)(ptUp.Y);
                    endVal = (int)(pt1.Y);
                }
                foreach (var child in AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                {
                    var bp = child as UIBreakPoint;
                    if (bp?.Controller == null)
                    {
                        continue;
                    }
                    // A breakpoint is inside when its VSMRelTick position and its value both fall
                    // within the inclusive ranges.
                    if (startTick <= bp.Controller.RelPosition &&
                        bp.Controller.RelPosition <= endTick &&
                        startVal <= bp.Controller.Value && bp.Controller.Value <= endVal)
                    {
                        // ドラッグ範囲に入っている
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
                        {
                            bp.Controller.Selected = !bp.Controller.Selected;
                        }
                        else
                        {
                            bp.Controller.Selected = true;
                        }
                    }
                }
            }

            // The view is notified before teardown. Mode is set to Idle before
            // ReleaseMouseCapture, so the LostMouseCapture that the release raises finds Idle and
            // returns without repeating the cleanup.
            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
            AssociatedObject.EndDragRectangle();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// If capture is lost mid-drag, the rectangle and cursor are dropped and no selection is
        /// applied.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }
            AssociatedObject.EndDragRectangle();
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }
    }
}
