/*
 * Shared idle handling for the master track tools. ChangeCursorMouseOver picks the cursor from the
 * break point under the pointer and the editor's tool mode. The handlers attached here pause
 * auto-scroll on a left press during playback, select a break point on right click and let Escape
 * cancel a captured drag. Subclasses call base.OnAttached and then add their own handlers.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewIdleBehaviorBase : MasterTrackViewBehaviorBase
    {
        protected void ChangeCursorMouseOver(MouseEventArgs args)
        {
            var point = args.GetPosition(AssociatedObject.xCanvasGrid);
            var breakPoint = AssociatedObject.FindUIBreakPoint(point);
            if (breakPoint == null)
            {
                // _s_DefaultCursor is set by the concrete idle behavior: null for the arrow, the
                // pencil cursor for the pencil.
                AssociatedObject.Cursor = _s_DefaultCursor;
                return;
            }

            switch (_vm.EditorMode.Mode)
            {
                case global::Ralleria.VOCALOID.VOCALOID5.EditMode.Arrow: AssociatedObject.Cursor = Cursors.Hand; break;
                case global::Ralleria.VOCALOID.VOCALOID5.EditMode.Pencil: AssociatedObject.Cursor = global::Ralleria.VOCALOID.VOCALOID5.VocCursors.Pencil; break;
                // Over a break point with any other tool, the cursor override is cleared.
                default: AssociatedObject.Cursor = null; break;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            if (AssociatedObject.DataContext is not TrackEditorViewModel vm) { return; }
            var mainWindow = (System.Windows.Application.Current?.MainWindow) as MainWindow;

            // AutoScrollModeによってはTrackViewを操作して再生にかかることがある
            if (App.AudioEngine.IsPlaying && !vm.IsRecording && vm.AutoScrollMode == AutoScrollMode.On)
            {
                // Only the main window's view model switches to TemporaryOff; nothing happens if
                // the main window or its DataContext is of another type.
                var mainVM = mainWindow?.DataContext as MainViewModel;
                if (mainVM != null) { mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff; }
            }
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            var ptOnView = args.GetPosition(AssociatedObject.xCanvasGrid);
            var breakPoint = AssociatedObject.FindUIBreakPoint(ptOnView);
            // Right-clicking a selected break point leaves a multiple selection intact, while an
            // unselected one becomes the only selection, whatever the Ctrl state.
            if (breakPoint != null && !breakPoint.BreakPoint.IsSelected)
            {
                _vm.SelectAllTimeSigs(false);
                _vm.SelectAllTempos(false);
                _vm.SelectAllMasterVolumes(false);
                _vm.SelectAllParts(false);
                _vm.SelectAllTrackVolumes(false);
                _vm.SelectAllTrackPanpots(false);
                breakPoint.BreakPoint.IsSelected = true;
                _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            if (AssociatedObject.IsMouseCaptured)
            {
                if (args.Key == Key.Escape)
                {
                    // Releasing capture raises LostMouseCapture, whose handlers in the drag
                    // behaviors reset Mode to Idle.
                    AssociatedObject.ReleaseMouseCapture();
                }
                // Every key is marked handled while the view holds the mouse, so keys do not reach
                // other handlers mid-drag.
                args.Handled = true;
            }
        }

    }
}
