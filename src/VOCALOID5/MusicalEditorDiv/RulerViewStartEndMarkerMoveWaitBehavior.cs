/*
 * The waiting state between pressing on a repeat marker and dragging it, active while Mode is
 * StartEndMarkerMoveWait. The first mouse move applies a loop range at the pointer, shows a hand
 * cursor and switches Mode to StartEndMarkerMove, where the move behavior takes over. A button
 * release with no move switches to SongPositionJump instead. Losing capture returns to Idle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// リピート開始終了マーカー位置変更待ち動作。
    /// </summary>
    public class RulerViewStartEndMarkerMoveWaitBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        ///     接続時動作。 </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }


        /// <summary>
        ///     切離時動作。 </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }


        /// <summary>
        ///     マウス移動時の処理。 </summary>
        /// <param name="sender">
        ///     発信源。</param>
        /// <param name="args">
        ///     イベント引数。 </param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Runs only in the waiting mode, so this handler fires at most once per press before
            // the mode changes.
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
                return;

            MainViewModel viewModel = Application.Current?.MainWindow?.DataContext as MainViewModel;
            MusicalEditorViewModel meViewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMSequence sequence = viewModel?.Sequence;
            // Same abandonment as in the move behavior: Idle mode, no cursor, capture released.
            if ((sequence == null) || (meViewModel == null))
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // スタート・終了位置を、マウス位置に合わせて再設定する。

            Point pt = args.GetPosition(AssociatedObject);
            int tick = meViewModel.CalcViewPositionToTick(pt.X, false);

            // The range is applied without checking whether it changed. If begin differs, the
            // start marker is taken as the one being dragged, with begin checked before end.
            VSMLoopRange newLoopRange = sequence.CalcLoopRange(_s_isStartMarker, tick);
            if (newLoopRange.TickBegin != sequence.LoopRange.TickBegin)
                _s_isStartMarker = true;
            else if (newLoopRange.TickEnd != sequence.LoopRange.TickEnd)
                _s_isStartMarker = false;

            viewModel.SetLoopRange(newLoopRange);

            // The cursor is set here and cleared by the move behavior when its drag ends or is
            // lost.
            AssociatedObject.Cursor = Cursors.Hand;
            // リピート開始終了マーカー移動モードへ推移する。
            Mode = BehaviorMode.StartEndMarkerMove;
        }


        /// <summary>
        ///     マウスの左ボタンが離された動作。 </summary>
        /// <param name="sender">
        ///     発信源。 </param>
        /// <param name="args">
        ///     イベント引数。 </param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // 再生位置移動モードへ推移する。
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
                return;
            // The cursor and capture are left as they are for the SongPositionJump mode.
            Mode = BehaviorMode.SongPositionJump;
        }


        /// <summary>
        ///     マウスキャプチャーが解除された時の処理。 </summary>
        /// <param name="sender">
        ///     発信源。 </param>
        /// <param name="args">
        ///     イベント引数。 </param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
                return;
            // No cursor reset is needed, because the cursor is only changed when leaving this mode
            // through a move.
            Mode = BehaviorMode.Idle;
        }
    }
}
