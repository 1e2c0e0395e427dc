/*
 * Handles the arrow tool's resting state on the tempo track: it keeps the cursor matched to what
 * lies under the pointer and turns a left press into one of two waiting modes. The press records
 * shared state (Ctrl flag, press points, dead zone, target break point) that the behaviors running
 * later in the same gesture read. A press on empty space leads to ArrowDragWait, and a press on a
 * tempo break point leads to TempoMoveWait.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;

    #endregion

    public class TempoTrackViewArrowIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        #region internal methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            // In arrow mode the system default cursor shows wherever no break point is under the
            // pointer.
            _s_DefaultCursor = null;

            // A synthetic MouseMove routed through the view runs the cursor update at once, so the
            // cursor is right before the pointer moves.
            MouseEventArgs args = new(Mouse.PrimaryDevice, 0) { RoutedEvent = Mouse.MouseMoveEvent };
            AssociatedObject.RaiseEvent(args);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;

            _s_DefaultCursor = null;
        }

        #endregion

        #region private methods

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            ChangeCursorMouseOver(args);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            // Without capture the later move and release events could be missed, so the press is
            // ignored and the mode stays Idle.
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }

            bool IsPressedCtrlKey = 0 != (Keyboard.Modifiers & ModifierKeys.Control);
            _s_IsPressedCtrlKey = IsPressedCtrlKey;
            _s_PtDownOnView = args.GetPosition(AssociatedObject);
            // Inflating the zero-size rectangle by the shared 2x2 size gives a 4x4 dead zone
            // centred on the press point.
            _s_RectAsobiOnView = new Rect(_s_PtDownOnView.X, _s_PtDownOnView.Y, 0, 0);
            _s_RectAsobiOnView.Inflate(_s_SizeAsobi);
            _s_PtDownOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

            UITempoBreakPoint spuBreakPoint = AssociatedObject.FindUITempoBreakPoint(_s_PtDownOnViewCanvasGrid);
            if (spuBreakPoint == null)
            {
                // A plain click on empty space clears every kind of selection; with Ctrl the
                // selection is left for the rectangle select to add to or toggle.
                if (!IsPressedCtrlKey)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);

                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                }

                _s_TargetTempo = null;

                Mode = BehaviorMode.ArrowDragWait;
                return;
            }

            // The break point's selection state is saved in shared state before the branches below
            // change it.
            _s_OrgIsSelected = spuBreakPoint.Tempo.IsSelected;
            if (!IsPressedCtrlKey)
            {
                // A press on an already selected break point keeps the whole selection; only an
                // unselected one replaces it.
                if (!spuBreakPoint.Tempo.IsSelected)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);

                    spuBreakPoint.Tempo.IsSelected = true;
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                }
            }
            else
            {
                if (!spuBreakPoint.Tempo.IsSelected)
                {
                    spuBreakPoint.Tempo.IsSelected = true;
                }

                // With Ctrl only tempo selection can change, so only that part of the view is
                // refreshed.
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelection);
            }

            _s_TargetTempo = spuBreakPoint;
            _s_TargetTempo.IsSelected = spuBreakPoint.Tempo.IsSelected;

            Mode = BehaviorMode.TempoMoveWait;
        }

        #endregion
    }
}
