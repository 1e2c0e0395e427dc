/*
 * Implements the mouse gestures of the musical editor's ruler as WPF behaviors that attach to a
 * RulerView and share static state: one gesture mode, plus fields for the press point, the target
 * part and its edge, and the target loop marker. RulerViewIdleBehavior handles a press in Idle,
 * hit-tests the ruler and chooses the next mode; every other behavior ignores events unless the
 * shared mode equals its own value. A press on a part edge enters a Wait mode. The first move
 * turns it into a live resize with a preview rectangle, and the release commits the new left edge
 * or duration in a Transaction on the sequence. Releasing without moving, or pressing outside a
 * part edge, moves the song position and the audio engine's current time instead. Every ending
 * path returns the mode to Idle, which the Mode setter mirrors into the view model's EditorMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Holds the state shared by all ruler behaviors. The mode and gesture fields are static, so
    /// every instance of every derived behavior shares them. A mode set by one behavior is what the
    /// others test before acting.
    /// </summary>
    public class RulerViewBehaviorBase : System.Windows.Interactivity.Behavior<RulerView>
    {
        /// <summary>
        /// Gesture states. Idle is the state in which RulerViewIdleBehavior accepts a new press.
        /// Each Wait state lasts from a press on a part edge until the first mouse move or the
        /// release, and decides between a resize drag and a song-position jump.
        /// </summary>
        protected enum BehaviorMode : UInt16
        {
            Idle = 0,
            StartEndMarkerJump = 1,
            StartEndMarkerMoveWait = 2,
            StartEndMarkerMove = 3,
            PartResizeLeftWait = 4,
            PartResizeLeft = 5,
            PartResizeRightWait = 6,
            PartResizeRight = 7,
            SongPositionJump = 8,
        }
        /// <summary>
        /// Backing store for Mode. Because it is static, there is one gesture state for all rulers
        /// rather than one per behavior instance.
        /// </summary>
        private static BehaviorMode _s_Mode;
        /// <summary>
        /// Writes go through the setter so the view model learns whether a mouse gesture is in
        /// progress; writing the field directly would skip that.
        /// </summary>
        protected BehaviorMode Mode
        {
            get { return _s_Mode; }
            set
            {
                _s_Mode = value;
                // The setter reads AssociatedObject, so it must only run while the behavior is
                // attached. With no MusicalEditorViewModel as DataContext, the mode still changes
                // but the flag keeps its previous value.
                var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
                if (model != null)
                {
                    // True only for Idle; every other mode, including the Wait modes, reports a
                    // mouse operation in progress.
                    model.EditorMode.IsIdleMouseOperation = (_s_Mode == RulerViewBehaviorBase.BehaviorMode.Idle);
                }
            }
        }
        /// <summary>
        /// マウスの左ボタンを押下した時のルーラー上の座標
        /// </summary>
        protected static Point _s_PtDownRulerView;
        /// <summary>
        /// 移動する部分(WIVSMMidiPart)
        /// </summary>
        protected static UIPart _s_targetPart;
        /// <summary>
        /// 部分の始位置か
        /// </summary>
        protected static bool _s_IsPartEdgeLeft = false;
        /// <summary>
        /// 部分の終位置か
        /// </summary>
        protected static bool _s_IsPartEdgeRight = false;
        // 繰り返し開始終了位置の状態
        /// <summary>
        /// マウスの左ボタンを押下時に対象とした繰り返しマーカー
        /// </summary>
        protected static UIRepeatMarker _s_targetMarker;
        /// <summary>
        /// 対象が開始か
        /// </summary>
        protected static bool _s_isStartMarker;

        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
        /// <summary>
        /// Ends a part-edge press that was released without moving: the song position jumps to the
        /// release point, unless recording, and the ruler returns to Idle.
        /// </summary>
        protected void JumpSongPositionOnRelease(MouseButtonEventArgs args)
        {
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model != null && model.Sequence != null && !model.IsRecording())
            {
                // The release point is converted without quantizing (false), so the position is
                // not snapped to the grid. The engine time is the milliseconds from tick zero
                // divided by 1000; for example, 2500 ms becomes 2.5 seconds.
                VSMAbsTick absolutTick = (VSMAbsTick)model.CalcViewPositionToTick(args.GetPosition(this.AssociatedObject).X, false);
                model.SongPosition = absolutTick;
                var millisec = model.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, absolutTick);
                App.AudioEngine.CurrentTime = millisec / 1000.00;
            }
            // These three steps also run when the model or sequence is missing or recording is
            // active, so the gesture always ends in Idle with capture released.
            this.AssociatedObject.Cursor = null;         // None
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }
    }
    /// <summary>
    /// Entry point of every ruler gesture. While idle it sets the hover cursor. On a press it
    /// captures the mouse, records the press point and target, and moves the shared mode to the
    /// state whose behavior takes over.
    /// </summary>
    public class RulerViewIdleBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            // Unsubscribing with fresh delegates in OnDetaching works because delegate removal
            // matches on target and method, not on the delegate instance.
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.AssociatedObject.MouseRightButtonDown += new MouseButtonEventHandler(OnMouseRightButtonDown);
            this.AssociatedObject.KeyDown += new KeyEventHandler(OnKeyDown);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.AssociatedObject.MouseRightButtonDown -= new MouseButtonEventHandler(OnMouseRightButtonDown);
            this.AssociatedObject.KeyDown -= new KeyEventHandler(OnKeyDown);
        }
        // 
        //   MouseMove Event
        //   繰り返しマーカー上ならカーソルを指に、パートの左右端ならカーソルを｜|に、それ以外は標準にする。
        // 
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Cursor feedback happens only while idle, so an active drag keeps the cursor its
            // behavior set.
            if (Mode != BehaviorMode.Idle)
                return;
            Point ptCursor = args.GetPosition(this.AssociatedObject);
            var findObjectArgs = this.AssociatedObject.FindObject(ptCursor, true);
            var engine = App.AudioEngine;
            // Loop markers are hit-tested only when an audio engine exists and is not connected in
            // VST mode. A marker hit then wins over any part under the pointer.
            if (engine != null && engine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST)
            {
                if (findObjectArgs.TargetMarker != null)
                {
                    this.AssociatedObject.Cursor = Cursors.Hand;
                    return;
                }
            }
            // No part gives the default cursor, and a part's left or right edge gives the
            // horizontal resize arrow. The inside of a part also gives the default cursor.
            if (findObjectArgs.TargetPart == null)
            {
                this.AssociatedObject.Cursor = null;     // None
                return;
            }
            else if (findObjectArgs.IsEdgeLeft || findObjectArgs.IsEdgeRight)
            {
                this.AssociatedObject.Cursor = Cursors.SizeWE;
                return;
            }
            else
            {
                this.AssociatedObject.Cursor = null;     // None
                return;
            }
        }
        // 
        //   MouseLeftButtonDown Event
        // 
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)
                return;
            // If capture fails, the press is ignored and the mode stays Idle. Every path below
            // assumes capture is held, because the later behaviors release it when they end.
            if (this.AssociatedObject.CaptureMouse() == true)
            {
                // Saved for the resize behaviors, which pass it to UpdatePartResizeRectangle as
                // the drag origin.
                _s_PtDownRulerView = args.GetPosition(this.AssociatedObject);
                // アクティブパートが未選択でルーラーを押下した時に、押下した位置に存在するパートをアクティブにする
                if (model.ActiveTrack != null && model.ActivePart == null)
                {
                    // This tick is quantized (true), unlike the other conversions in this file.
                    // The first part of the active track whose begin and end both enclose the tick
                    // becomes active. Both ends are inclusive, so a tick exactly on the boundary
                    // of two adjacent parts picks the one listed first.
                    var tick = model.CalcViewPositionToTick(_s_PtDownRulerView.X, true);
                    foreach (var part in model.ActiveTrack.Parts)
                    {
                        if (part.AbsBegin.Tick <= tick && tick <= part.AbsEnd.Tick)
                        {
                            model.ChangeActivePart(part as WIVSMMidiPart);
                            break;
                        }
                    }
                }
                // The hit test runs after the active part may have changed, and its result drives
                // every branch below.
                var findObject = this.AssociatedObject.FindObject(_s_PtDownRulerView, true);
                if (findObject.TargetPart?.Part != null)
                {
                    // A press on a part also makes that part active, looked up by the press point.
                    model?.ChangeActivePart(_s_PtDownRulerView);
                }
                var engine = App.AudioEngine;
                // False when there is no audio engine, which disables all three marker branches
                // below.
                var isNotVst = (engine != null && engine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST);
                {
                    // Ctrl is tested before Alt, so Ctrl+Alt targets the start marker. Both
                    // branches set only which marker moves and leave the target marker field
                    // untouched. The jump itself is done by RulerViewStartEndMarkerJumpBehavior on
                    // a left-button press while in StartEndMarkerJump.
                    if (isNotVst && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
                    {
                        // JUMP
                        _s_isStartMarker = true;   // JUMP先へ移動するElement(開始位置 or 終了位置)
                        Mode = BehaviorMode.StartEndMarkerJump;
                        // 開始位置に移動 - RulerViewStartEndMarkerJumpBehavior に移行
                        return;
                    }
                    else if (isNotVst && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)
                    {
                        // JUMP
                        _s_isStartMarker = false;   // JUMP先へ移動するElement(開始位置 or 終了位置)
                        Mode = BehaviorMode.StartEndMarkerJump;
                        // 終了位置に移動 - RulerViewStartEndMarkerJumpBehavior に移行
                        return;
                    }
                    else if (isNotVst & findObject.TargetMarker != null)
                    {
                        _s_targetMarker = findObject.TargetMarker;
                        _s_isStartMarker = findObject.TargetMarker.IsStartMarker;
                        Mode = BehaviorMode.StartEndMarkerMoveWait;
                        // MARKER-MOVING
                        // 繰り返し開始終了位置の移動に移行
                        return;
                    }
                }
                // On empty ruler the target fields are cleared, so part data from an earlier
                // gesture is not reused, and the press becomes a song-position jump.
                if (findObject.TargetPart == null)
                {
                    _s_targetPart = null;
                    _s_IsPartEdgeLeft = false;
                    _s_IsPartEdgeRight = false;
                    this.Mode = BehaviorMode.SongPositionJump;
                    return;
                }
                else
                {
                    // The left edge is tested first, so if the hit test reports both edges, the
                    // left resize wins. A press inside a part, on neither edge, keeps the part as
                    // target but becomes a song-position jump.
                    _s_targetPart = findObject.TargetPart;
                    _s_IsPartEdgeLeft = findObject.IsEdgeLeft;
                    _s_IsPartEdgeRight = findObject.IsEdgeRight;
                    if (_s_IsPartEdgeLeft)
                    {
                        // PART_SIZE_LEFT
                        this.Mode = BehaviorMode.PartResizeLeftWait;
                        return;
                    }
                    else if (_s_IsPartEdgeRight)
                    {
                        // PART_SIZE_RIGHT
                        this.Mode = BehaviorMode.PartResizeRightWait;
                        return;
                    }
                    else
                    {
                        // 左端にも右端にもクリックしなかったら SONG_POSITION_JUMP
                        this.Mode = BehaviorMode.SongPositionJump;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Once capture succeeds, a right press in Idle always becomes a song-position jump, with
        /// no hit test and no model check.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle)
                return;
            if (this.AssociatedObject.CaptureMouse() == true)
            {
                this.Mode = BehaviorMode.SongPositionJump;
                return;
            }
        }
        // 
        //  IDLE状態でキーが押されたときの処理
        // 
        //   マウスキャプチャ時にEscキーが押されたら、キャプチャを解除する。
        // 
        // OnkeyDown Event
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // Acts only while the ruler holds capture. Escape releases it, which raises
            // LostMouseCapture so the behavior of the current mode can return to Idle. Every key,
            // Escape or not, is marked handled.
            if (this.AssociatedObject.IsMouseCaptured == true)
            {
                if (args.Key == Key.Escape)
                {
                    this.AssociatedObject.ReleaseMouseCapture();
                }
                args.Handled = true;        // この Behavior で OnKeyDown は処理済みにして、RulerView の OnKeyDown にメッセージが伝わらないようにする。
            }
        }
    }
    /// <summary>
    /// Live drag of a part's left edge. Moves update the preview rectangle and the drag scroll, the
    /// release commits the new start tick, and losing capture abandons the drag.
    /// </summary>
    public class RulerViewPartResizeLeftBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }
        // 
        //   MouseMove Event
        //   RulerViewPartResizeRightBehavior でも同じ事を行う。
        // 
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)
                return;

            Point ptCursor = args.GetPosition(this.AssociatedObject);
            // true marks a left-edge resize; the right-edge behavior passes false with the same
            // origin and target.
            this.AssociatedObject.UpdatePartResizeRectangle(ptCursor, _s_PtDownRulerView, _s_targetPart, true); // 現在の矩形を更新する
            model.HorizontalDragScroll = ptCursor.X;    // 水平方向ドラッグ操作でスクロールを発生させるため
        }
        // 
        //   LeftButtonUp Event
        //   RulerViewPartResizeRightBehaviorでも同じ事を行う。
        // 
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;
            // Shared ending for both failure and success: stop the preview, return to Idle, reset
            // the cursor and release capture. The mode becomes Idle before ReleaseMouseCapture, so
            // the LostMouseCapture it raises finds another mode and does nothing.
            System.Action invalidAction = () =>          // 無効だったら
            {
                this.AssociatedObject.EndPartResizeRectangle();    // 矩形描画を終了
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;     // None
                this.AssociatedObject.ReleaseMouseCapture();
            };
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)       // モデルが無効だったら
            {
                invalidAction();
                return;
            }
            if (_s_targetPart == null)
            {
                invalidAction();
                return;
            }
            Point ptCursor = args.GetPosition(this.AssociatedObject);
            var absolutTick = model.CalcViewPositionToTick(ptCursor.X, false);      // 量子化しないtickを求める(移動先のパートの左端の位置)
            // PART_SIZE_LEFT2
            // 左端が右端を追い越したときの処理
            var ticksOfPartEnd = _s_targetPart.Part.AbsEnd.Tick;    // パートの終了位置のTick
            // The new left edge must stay before the part end. If the pointer is at or past the
            // end, the edge is placed one quantize unit before it: with end 1920, TickPerQuantize
            // 480 and pointer 2000, the new left edge is 1440.
            if (ticksOfPartEnd <= absolutTick)
            {
                absolutTick = ticksOfPartEnd - model.TickPerQuantize;
            }
            // 左端がシーケンス始点のTickより小さい(左にはみ出した)場合は 0[tick] にする
            if (absolutTick < 0)
            {
                // This runs after the end clamp, so a short part can still be pulled to 0: end 240
                // with quantize 480 gives -240, which becomes 0.
                absolutTick = 0;
            }
            // An unchanged start tick creates no transaction and leaves the active part alone; the
            // drag still ends through invalidAction.
            if (absolutTick != _s_targetPart.Part.AbsPosition.Tick)
            {
                using (Transaction transaction = new Transaction(model.Sequence, true))
                {
                    // ResizeLeft runs inside a Transaction on the sequence, and its result becomes
                    // the transaction result. A false result shows the resize error and ends the
                    // gesture without changing the active part.
                    transaction.Result = _s_targetPart.Part.ResizeLeft(new VSMAbsTick(absolutTick));               // パートの左端を変更
                    if (transaction.Result == false)                                                                // トランザクションが失敗したら戻す
                    {
                        MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Resize_MIDIPart_Error);
                        invalidAction();
                        return;
                    }
                }
                // After a successful resize, the resized part becomes active unless it already is.
                if (model.ActivePart == null)
                    model.ChangeActivePart(_s_targetPart.Part);
                else if(model.ActivePart.Equals(_s_targetPart.Part)==false)
                    model.ChangeActivePart(_s_targetPart.Part);
            }
            invalidAction();
        }
        // 
        //   LostMouseCapture Event
        //   RulerViewPartResizeRightBehaviorでも同じ事を行う。
        // 
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // Capture was lost mid-drag, for example by Escape. The preview is dropped and nothing
            // is committed, so the part keeps its size; capture is already gone, so it is not
            // released here.
            if (Mode != BehaviorMode.PartResizeLeft)
                return;
            this.AssociatedObject.EndPartResizeRectangle();    // 矩形描画を終了
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;     // None
        }
    }
    /// <summary>
    /// Pending left-edge press. The first mouse move starts the resize preview and switches to
    /// PartResizeLeft; a release with no move in between is treated as a click that moves the song
    /// position.
    /// </summary>
    public class RulerViewPartResizeLeftWaitBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }
        // 
        //   MouseMove Event
        //   RulerViewPartResizeRightWaitBehavior でも同じ事を行う。
        // 
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)
                return;
            if (_s_targetPart != null)
            {
                // The preview starts from the part's current start and duration on the active
                // track. The mode change hands the following events to
                // RulerViewPartResizeLeftBehavior.
                this.AssociatedObject.BeginPartResizeRectangle(model.ActiveTrack, _s_targetPart.Part.AbsPosition.Tick, _s_targetPart.Part.Duration.Tick);
                this.AssociatedObject.Cursor = Cursors.SizeWE;   // 水平方向の左右矢印
                this.Mode = BehaviorMode.PartResizeLeft;
                return;
            }
            else
            {
                // Reaching this state without a target part raises ApplicationException instead of
                // starting a resize.
                throw new ApplicationException("想定外の動作");
            }
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;
            if (_s_targetPart != null)
            {
                // A release without moving jumps the playback position here, and the gesture ends.
                JumpSongPositionOnRelease(args);
                return;
            }
            else
            {
                throw new ApplicationException("想定外の動作");
            }
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;
            // Capture was lost before any move, so only the mode is reset; no preview exists yet
            // in this state.
            this.Mode = BehaviorMode.Idle;
        }
    }
    /// <summary>
    /// Live drag of a part's right edge. It follows the same flow as the left-edge drag, but the
    /// release commits a new duration measured from the part's unchanged start.
    /// </summary>
    public class RulerViewPartResizeRightBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }
        // 
        //           Mouse移動時 Behavior実行
        //           
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)
                return;

            Point ptCursor = args.GetPosition(this.AssociatedObject);
            this.AssociatedObject.UpdatePartResizeRectangle(ptCursor, _s_PtDownRulerView, _s_targetPart, false);   // 現在の矩形を更新する
            model.HorizontalDragScroll = ptCursor.X;            // 水平方向ドラッグ操作でスクロールを発生させるため
        }
        // 
        //           Mouse左ボタン解放時 Behavior実行
        //           
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight)
                return;
            System.Action invalidAction = () =>          // 無効だったら
            {
                this.AssociatedObject.EndPartResizeRectangle();    // 矩形描画を終了
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;     // None
                this.AssociatedObject.ReleaseMouseCapture();
            };
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)       // モデルが無効だったら
            {
                invalidAction();
                return;
            }
            if (_s_targetPart == null)
            {
                invalidAction();
                return;
            }
            Point ptCursor = args.GetPosition(this.AssociatedObject);
            // The duration is the unquantized pointer tick minus the part's start, raised to at
            // least one quantize unit. With start 960, pointer 1000 and TickPerQuantize 480, 40
            // becomes 480. A pointer left of the start gives a negative value, which the same rule
            // lifts to 480.
            var ticks = model.CalcViewPositionToTick(ptCursor.X, false) - _s_targetPart.Part.AbsPosition.Tick;      // 量子化しないtick(パートの長さ)を求める
            if (ticks < model.TickPerQuantize)
            {
                ticks = model.TickPerQuantize;       // 無音のパートがたくさん作成されるのを防ぐ
            }
            // An equal duration skips the transaction and the active-part change; invalidAction
            // still ends the drag.
            if (ticks != _s_targetPart.Part.Duration.Tick)
            {
                using (Transaction transaction = new Transaction(model.Sequence, true))
                {
                    // A false result from SetDuration shows the resize error and ends the drag
                    // without changing the active part.
                    transaction.Result = _s_targetPart.Part.SetDuration(new VSMRelTick(ticks));               // パートの長さを変更
                    if (transaction.Result == false)                                                                // トランザクションが失敗したら戻す
                    {
                        MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Resize_MIDIPart_Error);
                        invalidAction();
                        return;
                    }
                }
                if (model.ActivePart == null)
                    model.ChangeActivePart(_s_targetPart.Part);
                else if (model.ActivePart.Equals(_s_targetPart.Part) == false)
                    model.ChangeActivePart(_s_targetPart.Part);
            }
            invalidAction();
        }
        /// <summary>
        /// Mirror of the left-edge handler: the preview is dropped and no duration is committed.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRight)
                return;
            this.AssociatedObject.EndPartResizeRectangle();    // 矩形描画を終了
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;     // None
        }
    }
    /// <summary>
    /// Pending right-edge press, the same as the left-edge wait except that the first move switches
    /// to PartResizeRight.
    /// </summary>
    public class RulerViewPartResizeRightWaitBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }
        // 
        //   MouseMove Event
        //   RulerViewPartResizeLeftWaitBehavior でも同じ事を行う。
        // 
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null)
                return;
            if (_s_targetPart != null)
            {
                this.AssociatedObject.BeginPartResizeRectangle(model.ActiveTrack, _s_targetPart.Part.AbsPosition.Tick, _s_targetPart.Part.Duration.Tick);
                this.AssociatedObject.Cursor = Cursors.SizeWE;         // 水平方向の左右矢印
                this.Mode = BehaviorMode.PartResizeRight;
                return;
            }
            else
            {
                throw new ApplicationException("想定外の動作");
            }
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;
            if (_s_targetPart != null)
            {
                // A release without moving jumps the playback position here, and the gesture ends.
                JumpSongPositionOnRelease(args);
                return;
            }
            else
            {
                throw new ApplicationException("想定外の動作");
            }
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;
            this.Mode = BehaviorMode.Idle;
        }
    }
    /// <summary>
    /// Finishes a song-position jump. In SongPositionJump, a left or right press moves the song
    /// position and the audio engine time to the pointer. A left release returns to Idle without
    /// moving, and losing capture also returns to Idle.
    /// </summary>
    public class RulerViewSongPositionJumpBehavior : RulerViewBehaviorBase
    {
        // 初期化処理
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.AssociatedObject.MouseRightButtonDown += new MouseButtonEventHandler(OnMouseRightButtonDown);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }
        // 解放処理
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.AssociatedObject.MouseRightButtonDown -= new MouseButtonEventHandler(OnMouseRightButtonDown);
            this.AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }
        // 
        //   再生位置 Jump動作に伴うMouse左ボタン押下時の処理
        // 
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            // Without a model or sequence the gesture is cancelled: the cursor is reset, the mode
            // returns to Idle, capture is released, and the position does not change.
            if (model == null || model.Sequence == null)
            {
                this.AssociatedObject.Cursor = null;         // None
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }
            // While recording the playback position is not moved, and the gesture ends the same
            // way.
            if (model.IsRecording())
            {
                this.AssociatedObject.Cursor = null;         // None
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }
            Point ptCursor = args.GetPosition(this.AssociatedObject);
            // シーケンスの位置を移動
            VSMAbsTick absolutTick = (VSMAbsTick)model.CalcViewPositionToTick(ptCursor.X, false);
            model.SongPosition = absolutTick;   // スクロールが実行される
            // エンジンの位置を移動
            var millisec = model.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, absolutTick);
            // The engine takes seconds, so milliseconds from tick zero are divided by 1000; for
            // example, 750 ms becomes 0.75.
            App.AudioEngine.CurrentTime = millisec / 1000.00;
            this.AssociatedObject.Cursor = null;         // None
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// Same as the left press, except the early exits leave the cursor unchanged; only the
        /// success path resets it.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;
            var model = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (model == null || model.Sequence == null)
            {
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }
            if (model.IsRecording())
            {
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }
            Point ptCursor = args.GetPosition(this.AssociatedObject);
            // シーケンスの位置を移動
            VSMAbsTick absolutTick = (VSMAbsTick)model.CalcViewPositionToTick(ptCursor.X, false);
            model.SongPosition = absolutTick;   // スクロールが実行される
            // エンジンの位置を移動
            var millisec = model.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, absolutTick);
            App.AudioEngine.CurrentTime = millisec / 1000.00;
            this.AssociatedObject.Cursor = null;         // None
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// A left release while still in SongPositionJump ends the gesture without moving the song
        /// position.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;
            this.AssociatedObject.Cursor = null;         // None
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// Capture is already gone, so only the mode returns to Idle.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;
            this.Mode = BehaviorMode.Idle;
        }
    }
}
