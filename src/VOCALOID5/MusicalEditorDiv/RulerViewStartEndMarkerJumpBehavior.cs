/*
 * Places the loop start or end marker at the tick under a left press made in StartEndMarkerJump.
 * It then keeps the loop on/off state consistent across the sequence, the main view model and the
 * audio engine. The idle behavior chooses the marker through the shared flag: Ctrl means start and
 * Alt means end. Every press path returns to Idle and releases capture; a lost capture only resets
 * the mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class RulerViewStartEndMarkerJumpBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }
        // 
        //           Mouse左ボタン押下時 Behavior実行
        // 
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.StartEndMarkerJump)
                return;
            // The sequence comes from the main window's MainViewModel, not from the editor's view
            // model. If either one is missing, the jump is abandoned and nothing changes.
            MainViewModel mainViewModel = (App.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            var musicalEditorViewModel = this.AssociatedObject.DataContext as MusicalEditorViewModel;   // RulerView.DataContext と同じ
            var Sequence = mainViewModel?.Sequence;
            if(Sequence == null || musicalEditorViewModel == null) 
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }
            Point ptCursor = args.GetPosition(this.AssociatedObject);    // ポインタの座標
            // マウスポインタの位置(Tick)
            int nTick = musicalEditorViewModel.CalcViewPositionToTick(ptCursor.X, false);    // 量子化しないtickを求める
            // CalcLoopRange builds the new range from the unquantized clicked tick and the marker
            // being moved. SetLoopRange runs only when begin or end differs.
            VSMLoopRange vSMLoopRange = Sequence.CalcLoopRange(_s_isStartMarker, nTick);
            if (Sequence.LoopRange.TickBegin != vSMLoopRange.TickBegin || Sequence.LoopRange.TickEnd != vSMLoopRange.TickEnd)
            {
                mainViewModel.SetLoopRange(vSMLoopRange);
            }
            // The loop counts as on only when begin and end differ, so a zero-length range turns
            // it off. On a change, the flag is pushed to the sequence, the main view model, the
            // audio engine and the repeat-marker view.
            bool bLoopOn = Sequence.LoopRange.TickBegin == Sequence.LoopRange.TickEnd ? false : true;
            if (Sequence.IsLoopOn != bLoopOn)
            {
                Sequence.IsLoopOn = bLoopOn;
                mainViewModel.IsRepeatPlayback = bLoopOn;
                App.AudioEngine.LoopEnabled = bLoopOn;
                mainViewModel.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
            }
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
            return;
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.StartEndMarkerJump)
                return;
            Mode = BehaviorMode.Idle;
        }
    }
}
