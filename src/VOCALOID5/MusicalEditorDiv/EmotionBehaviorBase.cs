/*
 * Edits one note parameter by mouse drag on the piano roll: the base behavior keeps the operating
 * mode and the drag state in static fields, so every attached instance reads and writes the same
 * values. The edit behavior does nothing unless Mode is Edit and the shared hit and drag arguments
 * describe the grabbed object. While that holds, each mouse move hands the pointer to the view for
 * a live preview. Releasing the left button computes the new value from the release point inside a
 * transaction, chosen by the hit object type, and then ends the drag. Losing mouse capture instead
 * cancels the preview and returns to Idle without touching the note.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    //-- EMOTION::[Behavior] 基底

    public class EmotionBehaviorBase : Behavior<PianorollView>
    {
        #region Declare - Enumerations

        /// <summary>
        /// 操作モードの種別を表現する値を示します。
        /// </summary>
        protected enum BehaviorMode : ushort
        {
            /// <summary>
            /// [待機] どの操作も行われていない:
            /// </summary>
            Idle,

            /// <summary>
            /// [編集] 描画編集の操作を行っている:
            /// </summary>
            Edit,
        }

        #endregion

        #region Declare - Variables

        /// <summary>
        /// Static, so the press point is shared by all behavior instances; only the Velocity case
        /// reads it, comparing its X with the release X.
        /// </summary>
        protected static Point _s_PtDownPianorollView; // ピアノロール画面の左クリックを押下した時のLogicalX/Yを保持する

        /// <summary>
        /// 操作対象であるEmotionオブジェクト情報を保持する。
        /// </summary>
        protected static PianorollView.FindEmotionObjectArgs _s_FindArgs;

        /// <summary>
        /// Emotionオブジェクトの操作情報を保持する。
        /// </summary>
        protected static PianorollView.EmotionDragArgs _s_DragArgs;

        #endregion

        #region Properties

        /// <summary>
        /// 操作モードを取得または設定する。
        /// </summary>
        private static BehaviorMode _s_Mode;
        /// <summary>
        /// Reads and writes the static mode field, so a change made through one behavior is seen by
        /// all; the setter also mirrors it to the view model so idle mouse handling is allowed
        /// exactly when the mode is Idle.
        /// </summary>
        protected BehaviorMode Mode
        {
            get
            {
                return _s_Mode;
            }
            set
            {
                _s_Mode = value;

                // When the data context is not a MusicalEditorViewModel, only the static field
                // changes and the view model flag keeps its old value.
                if (AssociatedObject.DataContext is MusicalEditorViewModel VmMusicalEditor)
                {
                    // 操作モードはアプリケーション全体で共有する。
                    // ここで操作モードが待機中になれば、マウスアイドル操作を許可する。
                    VmMusicalEditor.EditorMode.IsIdleMouseOperation = (_s_Mode == BehaviorMode.Idle);
                }
            }
        }

        #endregion

        #region Method - OnAttached/OnDetaching

        /// <summary>
        /// ビヘイビアをアタッチした際の処理を行います。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
        }

        /// <summary>
        /// ビヘイビアをデタッチした際の処理を行います。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        #endregion
    }


    /// <summary>
    /// ヒット対象となった描画編集オブジェクトを操作する挙動を定義するビヘイビアです。
    /// </summary>
    public class EmotionEditBehavior : EmotionBehaviorBase
    {
        #region Method - OnAttached/OnDetaching

        /// <summary>
        /// 描画編集ビヘイビアをアタッチした際の処理を行います。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Only move, release and capture loss are observed here, so the mode must already be
            // Edit, with the shared arguments filled, when these fire.
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// 描画編集ビヘイビアをデタッチした際の処理を行います。
        /// </summary>
        protected override void OnDetaching()
        {
            // Unsubscribes exactly the handlers added in OnAttached so a detached behavior no
            // longer reacts to the view's mouse events.
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #endregion

        #region Method - イベントハンドラ

        /// <summary>
        /// マウスの移動時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト。</param>
        /// <param name="args">マウスイベント引数。</param>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Moves outside an edit drag are ignored, which keeps plain hovering from changing the
            // preview.
            if (Mode != BehaviorMode.Edit)
            {
                return;
            }

            // The position is in the view's own coordinates, the same space used for the release
            // point, and is passed with both shared argument objects so the view can redraw the
            // dragged control.
            Point pt = args.GetPosition(AssociatedObject);

            AssociatedObject.UpdateEmotionController(_s_FindArgs.HitObjectType, pt, _s_FindArgs, _s_DragArgs);
        }

        /// <summary>
        /// 左ボタンのリリース時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト。</param>
        /// <param name="args">マウスイベント引数。</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Edit)
            {
                return;
            }

            // Cleanup shared by every exit after the mode check, including the early returns and
            // the error path. Mode is set to Idle before ReleaseMouseCapture, so the
            // LostMouseCapture event that the release raises finds the mode not Edit and returns
            // without running the cancel path.
            Action fh_Finish = new Action(() =>
            {
                // 描画編集オブジェクトのドラッグ処理を終了する。
                AssociatedObject.EndEmotionController(_s_FindArgs.HitObjectType);

                // 待機状態に戻す。
                Mode = BehaviorMode.Idle;

                // カーソルを通常状態に戻す。
                AssociatedObject.Cursor = null;

                // マウスキャプチャを解除する。
                AssociatedObject.ReleaseMouseCapture();

            });

            // Shows a general edit error over the main window and then runs the same cleanup, so a
            // failed setter still leaves the view idle.
            Action fh_Error = new Action(() =>
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Edit_Note_Error);
                fh_Finish();
            });

            // Without the editor view model there is nothing to write to, so the drag is just
            // ended.
            if (!(AssociatedObject.DataContext is MusicalEditorViewModel vmMusicalEditor))
            {
                fh_Finish();
                return;
            }

            // The sequence is needed for every tick and time conversion, and the active part
            // supplies the start position used by the release speed and vibrato length cases.
            WIVSMSequence sequence = vmMusicalEditor?.Sequence;
            if ((null == sequence) || (null == vmMusicalEditor.ActivePart))
            {
                fh_Finish();
                return;
            }

            Point ptUp = args.GetPosition(AssociatedObject);
            // The target note comes from the shared hit arguments filled when the drag began;
            // every case below edits this note.
            WIVSMNote note = _s_FindArgs.TargetNote.Note;

            // All edits for one release go through this transaction; each failing setter sets
            // Result to false before returning, and by then fh_Error has already reset the mode,
            // cursor and capture.
            using (Transaction transaction = new Transaction(vmMusicalEditor.Sequence, true))
            {
                // Each hit object type maps to one note parameter; any other type leaves the note
                // unchanged and only the final cleanup runs.
                switch (_s_FindArgs.HitObjectType)
                {
                    case PianorollView.HitObjectTypeEnum.Velocity:
                        {
                            // Both press and release X are turned into ticks, and the press tick
                            // is also turned into milliseconds so it can be compared with the note
                            // start.
                            int down_tick = vmMusicalEditor.CalcViewPositionToTick(_s_PtDownPianorollView.X, true);
                            int up_tick = vmMusicalEditor.CalcViewPositionToTick(ptUp.X, true);
                            double down_msec = sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(down_tick));
                            double note_on_msec = sequence.GetMillisecFromTick(VSMAbsTick.Zero, note.AbsPosition);
                            // The ramp window starts 320 ms before the note. For velocity below 64
                            // it is shortened when the press is nearer the note start than 320 *
                            // (64 - velocity) / 64 ms, by the ratio of that distance to this
                            // bound: for velocity 32 the bound is 160 ms, so a press 80 ms before
                            // the note gives ratio 0.5 and a 160 ms window. At velocity 64 or more
                            // the window stays 320 ms.
                            double start_up_msec = 320;
                            if (note.NoteVelocity < 64)
                            {
                                double ratio_tmp = (note_on_msec - down_msec) / (start_up_msec * (64 - note.NoteVelocity) / 64);
                                if (ratio_tmp < 1)
                                {
                                    start_up_msec = start_up_msec * ratio_tmp;
                                }
                            }
                            double start_up_absmsec = note_on_msec - start_up_msec;
                            double max_up_absmsec = note_on_msec - 30;
                            // The window runs from start_up_msec before the note to 30 ms before
                            // it; once converted to ticks, the end is raised to the start if it
                            // falls earlier, so the span is never negative.
                            int start_up_tick = sequence.GetTickFromMillisec(VSMAbsTick.Zero, start_up_absmsec);
                            int max_up_tick = sequence.GetTickFromMillisec(VSMAbsTick.Zero, max_up_absmsec);
                            if (max_up_tick < start_up_tick)
                            {
                                max_up_tick = start_up_tick;
                            }
                            // Horizontal travel maps linearly onto the window, and a drag across
                            // the whole window adds 127. With the window spanning ticks 1000 to
                            // 1480 and velocity 64, a drag 240 ticks to the right gives 64 + 127 *
                            // 240 / 480 = 64 + 63 = 127 in integer arithmetic. A zero-width window
                            // keeps the velocity as it is.
                            int new_velocity = (max_up_tick == start_up_tick) ? note.NoteVelocity : note.NoteVelocity + 127 * (up_tick - down_tick) / (max_up_tick - start_up_tick);
                            // The result is clamped to the 0 to 127 range and assigned only when
                            // it differs from the current velocity.
                            if (new_velocity < 0)
                            {
                                new_velocity = 0;
                            }
                            if (127 < new_velocity)
                            {
                                new_velocity = 127;
                            }
                            if (new_velocity != note.NoteVelocity)
                            {
                                note.NoteVelocity = new_velocity;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.HmmWeightDuration:
                        {
                            // The release X is held inside the drag bounds stored in the drag
                            // arguments before it is converted to a tick.
                            double oneNoteDrag = ptUp.X;
                            if (oneNoteDrag < _s_DragArgs.MinX)
                            {
                                oneNoteDrag = _s_DragArgs.MinX;
                            }
                            if (_s_DragArgs.MaxX < oneNoteDrag)
                            {
                                oneNoteDrag = _s_DragArgs.MaxX;
                            }

                            // 論理Xを割り切れない場合は四捨五入で丸める
                            oneNoteDrag = Math.Round(oneNoteDrag, MidpointRounding.AwayFromZero);

                            // The weight duration is the distance from the note start to the
                            // pointer tick, clamped to 0 through the note length: for a note at
                            // tick 1920 lasting 480, a pointer at tick 2100 gives 180 and one at
                            // 2500 gives 480.
                            int hmm_weight_duration = vmMusicalEditor.CalcViewPositionToTick(oneNoteDrag, true) - note.AbsPosition.Tick;
                            if (hmm_weight_duration < 0)
                            {
                                hmm_weight_duration = 0;
                            }
                            if (note.Duration.Tick < hmm_weight_duration)
                            {
                                hmm_weight_duration = note.Duration.Tick;
                            }
                            if (hmm_weight_duration != note.HmmWeightDuration)
                            {
                                if (!note.SetHmmWeightDuration(hmm_weight_duration))
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackHmmWeight:
                        {
                            // The view converts the release Y on its two-direction pad to a
                            // logical value; only the pre weight changes and the post weight is
                            // passed back unchanged. A false return from the setter takes the
                            // error path.
                            int new_pre_hmm_weight = AssociatedObject.CalcTwoDirectionsPadLogicalY(ptUp.Y);
                            if (!note.SetHmmWeight(new_pre_hmm_weight, note.PostHmmWeight))
                            {
                                //ロールバック(Exit)
                                fh_Error();
                                transaction.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.ReleaseHmmWeight:
                        {
                            // Mirror of the attack case: only the post weight takes the new value
                            // and the pre weight is kept.
                            int new_post_hmm_weight = AssociatedObject.CalcTwoDirectionsPadLogicalY(ptUp.Y);
                            if (!note.SetHmmWeight(note.PreHmmWeight, new_post_hmm_weight))
                            {
                                //ロールバック(Exit)
                                fh_Error();
                                transaction.Result = false;
                                return;
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmSpeed:
                        {
                            // The pointer tick is clamped between the note start and the note
                            // midpoint, and the speed is its position across that span as a
                            // percentage, 0 at the start and 100 at the midpoint. For a note at
                            // 1920 lasting 480 the span is 1920 to 2160, so a pointer at 2040
                            // gives 120 * 100 / 240 = 50.
                            int up_tick = vmMusicalEditor.CalcViewPositionToTick(ptUp.X, true);
                            int attackDvqmMaxPosition = note.AbsPosition.Tick;
                            int attackDvqmMinPosition = attackDvqmMaxPosition + note.Duration.Tick / 2;
                            if (up_tick < attackDvqmMaxPosition)
                            {
                                up_tick = attackDvqmMaxPosition;
                            }
                            if (attackDvqmMinPosition < up_tick)
                            {
                                up_tick = attackDvqmMinPosition;
                            }
                            int new_attack_dvqm_speed = (up_tick - attackDvqmMaxPosition) * 100 / (attackDvqmMinPosition - attackDvqmMaxPosition);
                            if (new_attack_dvqm_speed != note.GetDvqm(true).Speed)
                            {
                                if (!note.GetDvqm(true).SetSpeed(new_attack_dvqm_speed))
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmSpeed:
                        {
                            int up_tick = vmMusicalEditor.CalcViewPositionToTick(ptUp.X, true);
                            // The release range runs from the note midpoint to the tick where the
                            // note's last phoneme ends.
                            int releaseDvqmMinPosition = note.AbsPosition.Tick + note.Duration.Tick / 2;
                            // That end is found in milliseconds: the active part's start time
                            // minus the sequence presend time, plus the last phoneme's end frame
                            // converted to samples by NumSampleInFrame and then to time at the
                            // sampling rate. It needs at least one phoneme duration for the note.
                            double singing_presend_msec = sequence.GetMillisecFromTick(VSMAbsTick.Zero, vmMusicalEditor.ActivePart.AbsPosition) - sequence.PresendTime;
                            var durations = vmMusicalEditor.FindPhonemeDurationByNote(note);
                            PhonemeDuration last = durations[durations.Count - 1];
                            long numSampleInFrame = sequence.NumSampleInFrame;
                            double singing_postsend_msec = sequence.GetMillisecFromSample(last.EndFrame * numSampleInFrame, sequence.GetSamplingRate());
                            int releaseDvqmMaxPosition = sequence.GetTickFromMillisec(VSMAbsTick.Zero, singing_presend_msec + singing_postsend_msec);
                            if (up_tick < releaseDvqmMinPosition)
                            {
                                up_tick = releaseDvqmMinPosition;
                            }
                            if (releaseDvqmMaxPosition < up_tick)
                            {
                                up_tick = releaseDvqmMaxPosition;
                            }
                            // Unlike the attack case, the percentage counts back from the end: 100
                            // when the pointer sits at the midpoint and 0 at the last phoneme end.
                            int new_release_dvqm_speed = (releaseDvqmMaxPosition - up_tick) * 100 / (releaseDvqmMaxPosition - releaseDvqmMinPosition);
                            if (new_release_dvqm_speed != note.GetDvqm(false).Speed)
                            {
                                if (!note.GetDvqm(false).SetSpeed(new_release_dvqm_speed))
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.VibratoLength:
                        {
                            // Uses the same midpoint-to-phoneme-end range and the same reversed
                            // percentage as the release speed case.
                            int up_tick = vmMusicalEditor.CalcViewPositionToTick(ptUp.X, true);
                            int vibratoMinPosition = note.AbsPosition.Tick + note.Duration.Tick / 2;
                            double singing_presend_msec = sequence.GetMillisecFromTick(VSMAbsTick.Zero, vmMusicalEditor.ActivePart.AbsPosition) - sequence.PresendTime;
                            var durations = vmMusicalEditor.FindPhonemeDurationByNote(note);
                            PhonemeDuration last = durations[durations.Count - 1];
                            long numSampleInFrame = sequence.NumSampleInFrame;
                            double singing_postsend_msec = sequence.GetMillisecFromSample(last.EndFrame * numSampleInFrame, note.Sequence.GetSamplingRate());
                            int vibratoMaxPosition = sequence.GetTickFromMillisec(VSMAbsTick.Zero, singing_presend_msec + singing_postsend_msec);
                            if (up_tick < vibratoMinPosition)
                            {
                                up_tick = vibratoMinPosition;
                            }
                            if (vibratoMaxPosition < up_tick)
                            {
                                up_tick = vibratoMaxPosition;
                            }
                            int new_vibrato_length_rate = (vibratoMaxPosition - up_tick) * 100 / (vibratoMaxPosition - vibratoMinPosition);
                            // The percentage is applied to the note length: a note lasting 480
                            // with rate 25 gives 480 * 25 / 100 = 120 ticks of vibrato.
                            int new_vibrato_duration = note.Duration.Tick * new_vibrato_length_rate / 100;
                            if (new_vibrato_duration != note.VibratoDuration)
                            {
                                if (!note.SetVibratoDuration(new_vibrato_duration))
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor:
                    case PianorollView.HitObjectTypeEnum.ReleaseDvqmTopFactor:
                        {
                            // The attack control edits the object from GetDvqm(true) and the
                            // release control the one from GetDvqm(false); a null object leaves
                            // the note as it is.
                            var dvqm = note.GetDvqm(_s_FindArgs.HitObjectType == PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor);
                            if (dvqm != null)
                            {
                                // The pad Y value is divided by 10 as a float, so a logical 15
                                // becomes a top factor of 1.5.
                                float new_dvqm_top_factor = (float)AssociatedObject.CalcTwoDirectionsPadLogicalY(ptUp.Y) / 10;
                                if (new_dvqm_top_factor != dvqm.TopFactor)
                                {
                                    if (!dvqm.SetTopFactor(new_dvqm_top_factor))
                                    {
                                        //ロールバック(Exit)
                                        fh_Error();
                                        transaction.Result = false;
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                    case PianorollView.HitObjectTypeEnum.Vibrato:
                        {
                            // Pad X sets the vibrato rate and pad Y the depth. Each is clamped to
                            // the note's own minimum and maximum for that event type and written
                            // as an event at position 0 only when it changed.
                            int vibrate_rate = note.GetVibratoRate();
                            int new_vibrate_rate = AssociatedObject.CalcAllDirectionsPadLogicalX(ptUp.X);
                            if (new_vibrate_rate < note.GetMinVibratoEventValue(VSMVibratoEventType.Rate))
                            {
                                new_vibrate_rate = note.GetMinVibratoEventValue(VSMVibratoEventType.Rate);
                            }
                            else if (note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate) < new_vibrate_rate)
                            {
                                new_vibrate_rate = note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate);
                            }
                            if (new_vibrate_rate != vibrate_rate)
                            {
                                WIVSMVibratoEvent event_rate = note.InsertVibratoEvent(0, VSMVibratoEventType.Rate, new_vibrate_rate);
                                if (event_rate == null)
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                            int vibrate_depth = note.GetVibratoDepth();
                            int new_vibrate_depth = AssociatedObject.CalcAllDirectionsPadLogicalY(ptUp.Y);
                            if (new_vibrate_depth < note.GetMinVibratoEventValue(VSMVibratoEventType.Depth))
                            {
                                new_vibrate_depth = note.GetMinVibratoEventValue(VSMVibratoEventType.Depth);
                            }
                            else if (note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth) < new_vibrate_depth)
                            {
                                new_vibrate_depth = note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth);
                            }
                            if (new_vibrate_depth != vibrate_depth)
                            {
                                WIVSMVibratoEvent event_depth = note.InsertVibratoEvent(0, VSMVibratoEventType.Depth, new_vibrate_depth);
                                if (event_depth == null)
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                                // A depth change also sets the release top factor to depth * 20 /
                                // 127, truncated and divided by 10, so it moves in steps of 0.1:
                                // depth 64 gives 10.08, truncated to 10, then 1.0, and depth 127
                                // gives 2.0.
                                int dvqm_top_factor = (int)(new_vibrate_depth * 20f / 127f);
                                // 深さを変更したら倍音の強さも変更する

                                if (!note.GetDvqm(false).SetTopFactor((float)dvqm_top_factor / 10))
                                {
                                    //ロールバック(Exit)
                                    fh_Error();
                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Reached after the switch finished without a failed setter; the transaction has been
            // disposed before the drag is ended.
            fh_Finish();
        }

        /// <summary>
        /// Runs only when capture is lost while still in Edit, that is, when the drag ended without
        /// going through the left button release path. It clears the preview drawn on the thumbnail
        /// canvas, tells the view the control drag ended and returns to Idle. No transaction is
        /// opened, so the note is not changed.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.Edit)
            {
                return;
            }
            // 編集プレビューを表示しているので、右クリックメニューによるキャンセルなら元に戻して待機状態にする

            AssociatedObject.xCanvasThumbnail.Children.Clear();

            // 描画編集キャンセルの通知
            AssociatedObject.EndEmotionController(_s_FindArgs.HitObjectType);

            // Editから元に戻してIdleにする
            Mode = BehaviorMode.Idle;

            // カーソルを通常状態に戻す。
            AssociatedObject.Cursor = null;
        }

        #endregion
    }
}
