/*
 * Common input handling for the idle behaviors of the arrow, pencil and scissors tools: cursor
 * feedback over break points, right-click selection, Escape cancellation, and press and release
 * rules that depend on local tempo mode. These handlers are attached before those of the derived
 * idle behaviors, so on the same element they run first.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    #endregion

    public class TempoTrackViewIdleBehaviorBase : TempoTrackViewBehaviorBase
    {
        #region protected methods

        /// <summary>
        /// Hit-tests in canvas grid coordinates. With no break point under the pointer it falls
        /// back to the shared default cursor, which holds whatever the most recent idle attach or
        /// detach left there: null for arrow, the pencil cursor for pencil.
        /// </summary>
        protected void ChangeCursorMouseOver(MouseEventArgs args)
        {
            Point ptOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

            UITempoBreakPoint spuBreakPoint = AssociatedObject.FindUITempoBreakPoint(ptOnViewCanvasGrid);
            if (spuBreakPoint == null)
            {
                AssociatedObject.Cursor = _s_DefaultCursor;
                return;
            }

            switch (_vm.EditorMode.Mode)
            {
                case EditMode.Arrow:
                    AssociatedObject.Cursor = Cursors.Hand;
                    break;

                case EditMode.Pencil:
                    AssociatedObject.Cursor = VocCursors.Pencil;
                    break;

                // Any other edit mode shows the system default cursor over a break point.
                default:
                    AssociatedObject.Cursor = null;
                    break;
            }
        }

        #endregion

        #region internal methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;

            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;

            AssociatedObject.KeyDown -= OnKeyDown;
        }

        #endregion

        #region private methods

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            TrackEditorViewModel viewmodel = AssociatedObject.DataContext as TrackEditorViewModel;
            // When local tempo mode is off the press is marked handled. Handlers added later with
            // += on this element, including the derived idle behaviors' press handlers, then do
            // not run, so no capture or mode change follows.
            if (viewmodel?.LocalTempoMode == false)
            {
                args.Handled = true;
            }

            //
            //  自動スクロールが有効な状態にあるとき、自動スクロールを一時的にオフにする
            //

            if (App.AudioEngine.IsPlaying && false == viewmodel.IsRecording && AutoScrollMode.On == viewmodel.AutoScrollMode)
            {
                // The change is made on the main window's view model; if the main window is not a
                // MainWindow or its data context is not a MainViewModel, nothing changes.
                var mainVm = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
                if (mainVm != null)
                {
                    mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
                }
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            if ((AssociatedObject.DataContext is TrackEditorViewModel viewmodel) &&
                (false == viewmodel.LocalTempoMode))
            {
                args.Handled = true;
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            Point ptDownOnView = args.GetPosition(AssociatedObject.xCanvasGrid);

            UITempoBreakPoint spuBreakPoint = AssociatedObject.FindUITempoBreakPoint(ptDownOnView);
            // Right-clicking an unselected break point makes it the only selected item;
            // right-clicking a selected one or empty space leaves the selection as it is.
            if ((spuBreakPoint != null) && (false == spuBreakPoint.Tempo.IsSelected))
            {
                _vm.SelectAllTimeSigs(false);
                _vm.SelectAllTempos(false);
                _vm.SelectAllMasterVolumes(false);
                _vm.SelectAllParts(false);
                _vm.SelectAllTrackVolumes(false);
                _vm.SelectAllTrackPanpots(false);

                spuBreakPoint.Tempo.IsSelected = true;

                _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // While a gesture holds capture, every key is swallowed. Escape also releases capture,
            // which raises LostMouseCapture, and the capture-holding behaviors handle that by
            // returning to Idle.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (Key.Escape == args.Key)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }

                args.Handled = true;
            }
        }

        #endregion
    }
}
