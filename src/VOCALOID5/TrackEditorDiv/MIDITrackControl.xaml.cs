/*
 * Draws a MIDI track's phrases (UIMIDIPart) and their notes (UINoteInPart) onto xMIDICanvas, and
 * keeps that drawing in step with model change notifications and zoom or width changes. Notes are
 * not nested inside their phrase view: both sit side by side as children of the same canvas, and
 * each note view is matched to its phrase through its Part property. UpdateView is the single
 * entry point, and it sends each UpdateViewTypeFlag to a full rebuild, a relayout, or a per-item
 * insert, remove or redraw helper. Each phrase view is subscribed to the view model's renderer
 * events when it is inserted, and unsubscribed before it is removed or the canvas is cleared.
 * During MIDI recording, _recordingPart holds the live part on xRecordingCanvas; the
 * RecordingStart, NowRecording, TrackRecording and EndRecording flags create, grow, close and
 * clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{

    public partial class MIDITrackControl : TrackControlBase
    {

        #region フィールド

        /// <summary>
        /// Result of FindPart. UIPart is null when no phrase is under the point. The two edge flags
        /// can only become true when edge checking was requested and the control's DataContext is a
        /// TrackEditorViewModel.
        /// </summary>
        public struct FindPartArgs
        {

            public UIMIDIPart UIPart;
            public bool IsEdgeLeft;
            public bool IsEdgeRight;

            public FindPartArgs(UIMIDIPart uiPart, bool isEdgeLeft, bool isEdgeRight)
            {
                UIPart = uiPart;
                IsEdgeLeft = isEdgeLeft;
                IsEdgeRight = isEdgeRight;
            }

        }

        /// <summary>
        /// The live recording part shown on xRecordingCanvas. It is null when nothing is being
        /// drawn for recording. RecordingStart and TrackRecording set it, and EndRecording or
        /// disabling the track's MIDI recording resets it to null. NowRecording stops before
        /// growing it while it is null.
        /// </summary>
        private UIRecordingPart _recordingPart;

        #endregion

        #region プロパティ

        /// <summary>
        /// 対象のトラック
        /// </summary>
        public new WIVSMMidiTrack Track
        {
            // This is a direct cast, so it throws InvalidCastException if the base track is set to
            // a track that is not a WIVSMMidiTrack.
            get => (WIVSMMidiTrack)base.Track;
            set => base.Track = value;
        }

        /// <summary>
        /// bass gridのcanvasのgridのgetter
        /// </summary>
        public override Grid CanvasGrid => xCanvasGrid;

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MIDITrackControl()
        {
            // Must run before the next lines, because the x-named canvases only exist once the
            // XAML has been loaded.
            InitializeComponent();

            // All three canvases get the same transform object, so a single scale change zooms the
            // base, MIDI and guide layers together.
            xBaseCanvas.RenderTransform = _scaleTransform;
            xMIDICanvas.RenderTransform = _scaleTransform;
            xGuideCanvas.RenderTransform = _scaleTransform;

            // The handler removes itself at the end, so the margin setup and the guide line are
            // added only once.
            Loaded += OnMIDITrackControlLoaded;

            InitializeTrackControl();
        }

        /// <summary>
        /// マウスで指定した場所にあるフレーズを探す
        /// </summary>
        /// <param name="pt">点の座標</param>
        /// <param name="isCheckEdge">区間端にカーソルがあるかどうか</param>
        /// <returns>見つかった場合・・・UIPart: 見つかったUIMIDIPart, isEdgeLeft/Right: 左端 or 右端にカーソルが当たっているかどうか</returns>
        /// <returns>見つからなかった場合・・・UIPartがnullの値を返す</returns>
        public FindPartArgs FindPart(Point pt, bool isCheckEdge = false)
        {
            // 返却用の値
            FindPartArgs args = new FindPartArgs(null, false, false);

            // 戻り値最初に返すフレーズをnullにしておく（Noneなので)
            UIMIDIPart hitPart = null;

            // MIDI編集のcanvasに対して当たり判定を行う
            VisualTreeHelper.HitTest(xMIDICanvas,
                // UIMIDIPartのみを対象にする
                o => o.GetType() == typeof(UIMIDIPart) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelf,
                // 結果 当たっていたら結果をcallbackに入れる
                r =>
                {
                    // 見つかった
                    hitPart = r.VisualHit as UIMIDIPart;
                    // The filter lets only UIMIDIPart elements reach this callback, so the cast
                    // succeeds in practice. Stopping here keeps the first phrase reported at the
                    // point.
                    if (hitPart != null)
                        return HitTestResultBehavior.Stop;      // stopで見つけたフレーズを返す

                    // Continue lets the hit test go on to further candidates when the hit is not a
                    // phrase.
                    return HitTestResultBehavior.Continue;
                }, new PointHitTestParameters(pt));

            // 見つかった場合のみ
            if (hitPart != null)
            {

                // The phrase is returned even when the edge check below is skipped or finds
                // nothing.
                args.UIPart = hitPart;

                // 端に移動した場合は、判定処理を実行して検出
                if (isCheckEdge)
                {

                    // Without a view model, the hit phrase is returned with both edge flags false.
                    if (!(DataContext is TrackEditorViewModel vm))
                        return args;

                    // Offset of the phrase's top-left corner from the canvas's top-left corner,
                    // taken in screen coordinates so that layout and transforms between them are
                    // included.
                    var p = hitPart.PointToScreen(new Point(0, 0)) - xMIDICanvas.PointToScreen(new Point(0, 0));
                    // Scales the screen offset by App.DpiScaleFactor.X so that it can be compared
                    // with pt.X.
                    var val = p.X * App.DpiScaleFactor.X;
                    // The tolerance is 5 units on either side. Example: a left edge at val = 100
                    // and pt.X = 103 gives |3| < 5, so the left edge is hit.
                    if (Math.Abs(pt.X - val) < 5)
                        args.IsEdgeLeft = true;
                    // The right edge is val + ActualWidth, e.g. 100 + 200 = 300, so pt.X = 297
                    // sets IsEdgeRight. A phrase narrower than 10 can report both edges at once.
                    if (Math.Abs(pt.X - (val + hitPart.ActualWidth)) < 5)
                        args.IsEdgeRight = true;

                }

            }

            // Reached for both the hit and the no-hit case; with no hit this is the default (null,
            // false, false).
            return args;

        }

        /// <summary>
        /// 色の変更
        /// </summary>
        public void RedrawSelectChangedColorChangedPart(WIVSMMidiPart part)
        {

            // The brushes come from the phrase's owning track, so the colours follow that track's
            // colour and the phrase's IsSelected state.
            var track = part.Parent;

            // ここの背景の色が変わる
            var background = part.IsSelected ? track.GetSelectedFillBrush() : track.GetUnselectedFillBrush();
            // The frame uses the stroke brush, and the notes below use the same stroke brush, so a
            // phrase's frame and notes always share a colour.
            var stroke = part.IsSelected ? track.GetSelectedStrokeBrush() : track.GetUnselectedStrokeBrush();

            // 背景の音の色が変わる
            var noteBackgroundBrush = part.IsSelected ? track.GetSelectedStrokeBrush() : track.GetUnselectedStrokeBrush();

            // A 0.5-wide pen, frozen when possible. A frozen WPF Freezable cannot be changed and
            // can be shared without change tracking.
            var framePen = new Pen(stroke, 0.5);
            if (framePen.CanFreeze)
                framePen.Freeze();

            #region フレーズの背景の色を変える

            // Linear search over all canvas children for the first phrase view bound to this model
            // part.
            UIMIDIPart uiPart = null;
            foreach (var uiPartAsUIElement in xMIDICanvas.Children)
            {

                // Note views and other elements on the same canvas are skipped.
                if (!(uiPartAsUIElement is UIMIDIPart))
                    continue;

                // Cannot be null after the type check above. The null-conditional chain still
                // guards a view whose Part is not set.
                var uiMIDIPart = uiPartAsUIElement as UIMIDIPart;
                // Equals is compared against true, so a null Part counts as no match instead of
                // throwing.
                if (uiMIDIPart?.Part?.Equals(part) == true)
                {
                    // Only the first matching view is recoloured; the break stops the search
                    // there.
                    uiPart = uiMIDIPart;
                    break;
                }

            }

            // 該当しているフレーズが無ければreturn
            if (uiPart == null)
                return;

            // フレーズの背景色変更
            uiPart.Background = background;

            // Replaces the pen that InsertPart gave the phrase view with the new frozen one.
            uiPart.FramePen = framePen;

            // Makes WPF run the element's render pass again, because assigning these properties
            // alone does not redraw the custom drawing.
            uiPart.InvalidateVisual();

            // フレーズに属している音の色を変える
            Enumerable.OfType<UINoteInPart>(xMIDICanvas.Children)
				.Where(uiNote => uiNote.Part.Equals(part))
				.ToList()
				.ForEach(uiNote =>
                {
                    // 背景の色変更
                    uiNote.Background = noteBackgroundBrush;
                    // Note views are recoloured by matching their Part, because they are siblings
                    // of the phrase view and not its children.
                    uiNote.InvalidateVisual();
                });

            #endregion

        }

        /// <summary>
        /// 読み込んだ時のイベント
        /// </summary>
        private void OnMIDITrackControlLoaded(object sender, RoutedEventArgs args)
        {

            // The base class handler runs first, before this control adds its own setup.
            OnTrackControlLoaded(sender, args);

            // Returning here skips the unsubscription below, so this handler runs again on the
            // next Loaded event.
            if (!(DataContext is TrackEditorViewModel vm))
                return;

            #region キャンバスの余白設定

            // Shifts the whole canvas grid right by the view model's left margin, leaving the top,
            // right and bottom at 0.
            xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

            #endregion
            // フレーズの区切り線をガイドキャンバスに追加
            xGuideCanvas.Children.Add(_pathDividePartLine);

            // Unsubscribing matters here: adding _pathDividePartLine a second time would throw,
            // because a WPF element can only have one parent.
            Loaded -= OnMIDITrackControlLoaded;

        }

        /// <summary>
        /// ビューの更新（オーバーライド元と絶対に変更を加えないこと）
        /// </summary>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {

            // None carries no work, so the method returns before reading DataContext.
            if (typeFlags == UpdateViewTypeFlag.None)
                return;

            // Every branch below needs the view model, so nothing is drawn until DataContext is a
            // TrackEditorViewModel.
            if (!(DataContext is TrackEditorViewModel vm))
                return;

            // TrackControlBaseで担当するビューの更新
            switch (typeFlags)
            {

                // Full rebuild: unsubscribes and removes every view, then recreates the views from
                // Track.Parts.
                case UpdateViewTypeFlag.WidthFull:
                    DrawTrackCanvas(vm);
                    return;

                // Both width flags only relayout the views already on the canvas, without creating
                // or removing any.
                case UpdateViewTypeFlag.WidthDraw:
                case UpdateViewTypeFlag.WidthRedraw:
                    RedrawTrackCanvas(vm);
                    return;

                case UpdateViewTypeFlag.TrackLaneHeight:

                    // A lane-height change for another track breaks out of the switch, which ends
                    // the method without redrawing this track.
                    if (!(addition is WIVSMTrack track) || !Track.Equals(track))
                        break;

                    // Example: a lane height of 80 at a vertical zoom of 1.5 gives DrawHeight 120,
                    // which RedrawTrackCanvas then applies to every phrase and note view.
                    DrawHeight = Track.HeightTrackLane * SliderVerticalZoom;
                    RedrawTrackCanvas(vm);
                    return;

                // Selection of all parameters and vertical zoom only need the existing views
                // relaid out.
                case UpdateViewTypeFlag.AllParameterSelection:
                case UpdateViewTypeFlag.VerticalZoom:
                    RedrawTrackCanvas(vm);
                    return;

                // The Model branch reads observer without a null check, so callers must pass
                // notify arguments with this flag.
                case UpdateViewTypeFlag.Model:

                    var type = observer.ObjectsType;
                    var notifyType = observer.NotifyType;

                    #region トラックの更新

                    // Track notifications: only the item equal to this control's Track is acted
                    // on.
                    if (type == typeof(WIVSMMidiTrack))
                    {

                        foreach (var item in observer.Objects)
                        {

                            // Items for other tracks are skipped, so each track control reacts
                            // only to its own track.
                            if (!(item is WIVSMMidiTrack eventTrack) || !Track.Equals(eventTrack))
                                continue;

                            switch (notifyType)
                            {
                                // An inserted track is drawn from scratch. If recording is
                                // running, recording for it starts at the song position, truncated
                                // to an int tick.
                                case VSMNotifyType.DidInsert:

                                    // トラックが挿入された場合
                                    DrawTrackCanvas(vm);

                                    // 録音中の場合・・・録音情報の更新
                                    if (vm.IsRecording)
                                        vm.Recorder.BeginTrackRecording((WIVSMMidiTrack)eventTrack, (int)vm.SongPosition);

                                    break;

                                // A colour change recolours every phrase and note. If recording is
                                // running, the live recording part is recoloured too.
                                case VSMNotifyType.DidUpdateColor:

                                    // 色の変更イベント
                                    RedrawColorChangedTrackCanvas(vm);

                                    // 録音中の場合・・・録音情報の更新
                                    if (vm.IsRecording)
                                        RedrawRecordingPartColor(vm);

                                    break;
                            }

                            // Leaves the loop after the first matching track, because only one
                            // item can equal Track.
                            break;

                        }

                        // Returning here keeps the phrase and note blocks below from running for
                        // track notifications.
                        return;
                    }

                    #endregion

                    #region フレーズの更新

                    // Phrase notifications. Each case filters the items down to phrases whose
                    // Parent is this control's track, except the position case.
                    if (type == typeof(WIVSMMidiPart))
                    {

                        switch (notifyType)
                        {
                            case VSMNotifyType.DidInsert:

                                foreach (var arg in observer.Objects)
                                {

                                    // 追加したのはフレーズかつ該当しているトラックか
                                    if (!(arg is WIVSMMidiPart eventPart) || Track.Equals(eventPart.Parent) == false)
                                        continue;

                                    // 追加したフレーズがすでに登録されているか調べてダメなら追加
                                    var isExistPart = false;
                                    // Skips phrases that already have a view, so a repeated insert
                                    // notification does not create a duplicate view with duplicate
                                    // renderer subscriptions.
                                    foreach (var uiPartAsUIElement in xMIDICanvas.Children)
                                    {
										// The null-conditional chain yields null when the element
										// is not a phrase view or has no Part. The next line
										// treats null as false.
										System.Nullable<bool> uiMIDIPart = (uiPartAsUIElement as UIMIDIPart)?.Part?.Equals(eventPart);
										if (uiMIDIPart.HasValue ? uiMIDIPart.GetValueOrDefault() : false)
                                        {
                                            isExistPart = true;
                                            break;
                                        }
                                    }

                                    // InsertPart also adds the note views of the new phrase.
                                    if (!isExistPart)
                                        InsertPart(vm, eventPart);

                                }

                                break;

                            // Removes the phrase view together with every note view that belongs
                            // to it.
                            case VSMNotifyType.DidRemove:

                                foreach (var arg in observer.Objects)
                                {

                                    // 削除したのはフレーズかつ該当しているトラックか
                                    if (!(arg is WIVSMMidiPart eventPart) || !Track.Equals(eventPart.Parent))
                                        continue;
                                    // A phrase that has no view here is simply not matched, so
                                    // nothing is removed.
                                    RemovePart(vm, eventPart);

                                }

                                break;

                            // Resizes the phrase view and redraws its notes.
                            case VSMNotifyType.DidUpdateDuration:

                                foreach (var item in observer.Objects)
                                {
                                    // 長さを変更した部分がフレーズかつ該当しているトラックか
                                    if (!(item is WIVSMMidiPart eventPart) || !Track.Equals(eventPart.Parent))
                                        continue;
                                    // The new length is read from eventPart.Duration inside the
                                    // helper.
                                    RedrawDurationChangedPart(vm, eventPart);
                                }

                                break;

                            // The position case does not filter by track first: a phrase whose
                            // Parent is no longer this track has moved to another track.
                            case VSMNotifyType.DidUpdatePos:

                                foreach (var item in observer.Objects)
                                {
                                    if (!(item is WIVSMMidiPart eventPart))
                                        continue;

                                    // フレーズを移動したとき
                                    if (Track.Equals(eventPart.Parent))
                                    {
                                        // When this control has no view for the phrase, MovePart
                                        // inserts one. That is how the receiving track's control
                                        // picks up a phrase moved from another track.
                                        MovePart(vm, eventPart);
                                    }
                                    else
                                    {
                                        // フレーズを別のトラックに移動したとき
                                        RemovePart(vm, eventPart);
                                    }


                                }

                                // Ends the position case after every notified phrase has been
                                // handled.
                                break;


                            // A singer change only changes the display text when the phrase has no
                            // name of its own.
                            case VSMNotifyType.DidUpdateSinger:

                                foreach (var item in observer.Objects)
                                {
                                    // Singerを変更した部分がフレーズかつ該当しているトラックか
                                    if (!(item is WIVSMMidiPart eventPart) || !Track.Equals(eventPart.Parent))
                                        continue;
                                    // The helper does nothing when the phrase has a name set.
                                    RedrawSingerChangedPart(vm, eventPart);
                                }

                                break;

                            // A style change follows the same rule as a singer change: the display
                            // text is rebuilt only for unnamed phrases.
                            case VSMNotifyType.DidUpdateStyleName:

                                foreach (var item in observer.Objects)
                                {
                                    // StyleNameを変更した部分がフレーズかつ該当しているトラックか
                                    if (!(item is WIVSMMidiPart eventPart) || !Track.Equals(eventPart.Parent))
                                        continue;
                                    // The helper does nothing when the phrase has a name set.
                                    RedrawStyleChangedPart(vm, eventPart);
                                }

                                break;

                            // Rebuilds the phrase's display text from its name, or from singer and
                            // style when the name is empty.
                            case VSMNotifyType.DidUpdateName:

                                foreach (var item in observer.Objects)
                                {
                                    // 名前を変更した部分がフレーズかつ該当しているトラックか
                                    if (!(item is WIVSMMidiPart eventPart) || !Track.Equals(eventPart.Parent))
                                        continue;
                                    // The helper also invalidates the phrase view so the new text
                                    // is drawn.
                                    RedrawNameChangedPart(vm, eventPart);
                                }

                                break;

                            // These notifications need no redraw of the phrase view.
                            case VSMNotifyType.DidUpdateColor:
                            case VSMNotifyType.DidUpdateMidiIn:
                            case VSMNotifyType.DidUpdateValue:
                            case VSMNotifyType.DidUpdatePitchSnapMode:
                                break;
                        }
                    }

                    #endregion

                    #region ノートの更新

                    // Note notifications. A note's track is its Parent's Parent, that is note →
                    // phrase → track.
                    if (type == typeof(WIVSMNote))
                    {

                        foreach (var item in observer.Objects)
                        {

                            //ノートかつ、該当しているトラック
                            if (!(item is WIVSMNote note) || !Track.Equals(note.Parent.Parent))
                                continue;

                            // The case is chosen once per note.
                            switch (notifyType)
                            {

                                case VSMNotifyType.DidInsert:


                                    // Skips notes that already have a view, so a repeated insert
                                    // does not draw a note twice.
                                    var isExistNote = false;
                                    foreach (var uiElement in xMIDICanvas.Children)
                                    {
                                        if (!(uiElement is UINoteInPart uiNoteInPart) || uiNoteInPart?.Note?.Equals(note) != true)
                                            continue;

                                        isExistNote = true;
                                        break;
                                    }

                                    // continue here moves on to the next notified note, not out of
                                    // the switch.
                                    if (isExistNote)
                                        continue;

                                    // Finds the view of the note's phrase. If there is none, no
                                    // note view is created.
                                    foreach (var uiElement in xMIDICanvas.Children)
                                    {
                                        if (!(uiElement is UIMIDIPart uiMIDIPart) || uiMIDIPart?.Part?.Equals(note.Parent) != true)
                                            continue;

                                        // Only the first matching phrase view is used.
                                        InsertNote(vm, uiMIDIPart, note);
                                        break;
                                    }

                                    // Ends the insert case for this note.
                                    break;

                                case VSMNotifyType.DidRemove:

                                    // Removes only the first view whose Note equals this note.
                                    RemoveNote(vm, note);
                                    break;

                                case VSMNotifyType.DidUpdateDuration:

                                    // ノートの長さ変更
                                    RedrawDurationChangedNote(vm, note);
                                    // The helper copies the new Duration tick into the note view's
                                    // Length.
                                    break;

                                case VSMNotifyType.DidUpdatePos:
                                    // ノートの位置移動
                                    RedrawMovedNote(vm, note);
                                    // The helper recomputes the note's absolute time from its
                                    // relative position and its phrase's position.
                                    break;

                                case VSMNotifyType.DidUpdateNoteNumber:

                                    // ノートのピッチの変更
                                    RedrawNumberChangedNote(vm, note);
                                    // The helper copies the new NoteNumber into the note view.
                                    break;

                                case VSMNotifyType.DidUpdateValue:
                                case VSMNotifyType.DidUpdateName:
                                case VSMNotifyType.DidUpdateColor:
                                    // These note changes need no redraw here.
                                    break;

                            }

                        }
                    }

                    #endregion					

                    // Ends the Model branch after the phrase and note blocks. ObjectsType can
                    // equal at most one of those types.
                    return;

                #region レコーディング関連

                // Shows a live recording part when this track has MIDI recording enabled and the
                // view model holds recording info for it.
                case UpdateViewTypeFlag.RecordingStart:

                    // レコーディングするトラックを探して、録音パートを表示する
                    if (!Track.IsEnabledMidiRecording)
                        return;

                    // Returns when the view model holds no recording info for this track.
                    var newMIDIRecording = vm.FindRecordingTrackInfo(Track);

                    // Without recording info nothing is shown.
                    if (newMIDIRecording == null)
                        return;

                    // レコーディング用のパートをインスタンス化
                    _recordingPart = new UIRecordingPart
                    {
                        VM = vm,
                        Track = Track,
                        Time = newMIDIRecording.recordingPart.tick,
                        Duration = 0,
                        Height = ActualHeight,
                        Background = Track.GetUnselectedFillBrush(),
                        NoteBrush = Track.GetUnselectedStrokeBrush(),
                    };

                    // The part is anchored at the recording canvas origin.
                    Canvas.SetLeft(_recordingPart, 0);
                    Canvas.SetTop(_recordingPart, 0);

                    // レコーディング領域にぶち込む
                    xRecordingCanvas.Children.Add(_recordingPart);

                    // Ends the RecordingStart case.
                    return;

                // Called repeatedly while recording to stretch the live part up to the playhead
                // and pass it the notes captured so far.
                case UpdateViewTypeFlag.NowRecording:

                    if (!Track.IsEnabledMidiRecording)
                        return;

                    // Returns when the view model holds no recording info for this track.
                    var newRecording = vm.FindRecordingTrackInfo(Track);
                    if (newRecording == null)
                        return;

                    // The song position is truncated to an int tick.
                    var newInputMIDIEventTick = (int)vm.SongPosition;

                    // A negative position is clamped to tick 0.
                    if (newInputMIDIEventTick < 0)
                        newInputMIDIEventTick = 0;

                    #region 前の情報と比べて録音開始位置が動いているか

                    // When the playhead is before the recorded start, the start moves back.
                    // Example: start 960, position 480 gives BeginTick, tick and Time all equal to
                    // 480.
                    if (newInputMIDIEventTick < newRecording.recordingPart.tick)
                    {
                        // 録音開始位置の変更
                        vm.Recorder.BeginTick = newInputMIDIEventTick;
                        // Keeps the recording info start equal to the recorder's BeginTick.
                        newRecording.recordingPart.tick = newInputMIDIEventTick;
                        // The view start is updated only when a live part exists.
                        if (_recordingPart != null)
                            _recordingPart.Time = newInputMIDIEventTick;
                    }

                    #endregion

                    // Without a live part, only the start tick bookkeeping above is done.
                    if (_recordingPart == null)
                        return;

                    #region 音の長さをInvalidateして更新

                    // 前の情報と比べてどれくらいTickに差があるか
                    var newDuration = newInputMIDIEventTick - newRecording.recordingPart.tick;
                    // Example: start 480, position 1440 gives a duration of 960 ticks. A negative
                    // result is clamped to 0.
                    if (newDuration < 0)
                        newDuration = 0;

                    // The live part's length follows the playhead.
                    _recordingPart.Duration = newDuration;
                    // Hands the live part the list of notes recorded so far, then redraws it.
                    _recordingPart.noteList = newRecording.recordingPart.newNotes;
                    // Makes the live part draw again with its new length and notes.
                    _recordingPart.InvalidateVisual();

                    #endregion

                    // Ends the NowRecording case.
                    return;

                // Recording has ended: every element on the recording canvas is removed and the
                // live part reference is dropped.
                case UpdateViewTypeFlag.EndRecording:

                    // レコーディング用のパートを削除
                    xRecordingCanvas.Children.Clear();
                    // Dropping the reference makes the next NowRecording stop before growing
                    // anything.
                    _recordingPart = null;
                    // Ends the EndRecording case.
                    return;

                // A track's record-enable state changed during recording. addition holds that
                // track.
                case UpdateViewTypeFlag.TrackRecording:

                    // 録音じゃないなら処理しない
                    if (!vm.IsRecording)
                        return;

                    // The current song position as an int tick, clamped to 0 when it is negative.
                    var newEndInputMIDIEventTick = (int)vm.SongPosition;
                    if (newEndInputMIDIEventTick < 0)
                        newEndInputMIDIEventTick = 0;

                    // testTrack is null when addition is not a MIDI track.
                    var testTrack = addition as WIVSMMidiTrack;

                    //挿入されたトラックが録音ボタンを押したトラックか
                    if (Track.Equals(testTrack))
                    {
                        //addされたトラックがトラックの情報の中にあるか
                        var trackinfo = vm.FindRecordingTrackInfo(testTrack);

                        //ないなら
                        if (trackinfo == null)
                        {

                            // ビューの更新
                            // 録音開始
                            trackinfo = vm.Recorder.BeginTrackRecording(testTrack, newEndInputMIDIEventTick);

                            // Same setup as RecordingStart, but Time comes from the recording info
                            // that was just created.
                            _recordingPart = new UIRecordingPart
                            {
                                VM = vm,
                                Track = Track,
                                Time = trackinfo.recordingPart.tick,
                                Duration = 0,

                                Height = ActualHeight,
                                Background = Track.GetUnselectedFillBrush(),
                                NoteBrush = Track.GetUnselectedStrokeBrush(),

                            };

                            // The part is anchored at the recording canvas origin.
                            Canvas.SetLeft(_recordingPart, 0);
                            Canvas.SetTop(_recordingPart, 0);

                            // レコーディング領域にぶち込む
                            xRecordingCanvas.Children.Add(_recordingPart);

                        }
                        else
                        {

                            // 録音有効になったか
                            if (testTrack.IsEnabledMidiRecording)
                            {
                                // 録音開始時刻を設定する
                                trackinfo.recordingPart = new RecTrackInfo.PartInfo(newEndInputMIDIEventTick);

                                // パートの記録データがなかったら
                                if (trackinfo.recordingPart == null)
                                    return;

                                // レコーディング用のパートをインスタンス化
                                var recording = new UIRecordingPart
                                {
                                    VM = vm,
                                    Time = trackinfo.recordingPart.tick,
                                    Duration = 0,

                                    Height = ActualHeight,
                                    Background = Track.GetUnselectedFillBrush(),
                                    NoteBrush = Track.GetUnselectedStrokeBrush()

                                };

                                // The part is anchored at the recording canvas origin.
                                Canvas.SetLeft(recording, 0);
                                Canvas.SetTop(recording, 0);
                                // レコーディング領域にぶち込む
                                xRecordingCanvas.Children.Add(recording);
                                // The new view becomes the live part that NowRecording stretches.
                                _recordingPart = recording;
                            }
                            else
                            {

                                // パートに記録している音の情報を確認
                                if (trackinfo.recordingPart != null && 0 < trackinfo.recordingPart.newNotes.Count)
                                {

                                    // Example: start 960 and position 2880 give a duration of 1920
                                    // ticks. The part is then appended to newParts.
                                    trackinfo.recordingPart.duration = newEndInputMIDIEventTick - trackinfo.recordingPart.tick;
                                    trackinfo.newParts.Add(trackinfo.recordingPart);

                                }

                                // パートの記録データを空にして、音の更新を行わないように
                                trackinfo.recordingPart = null;

                                // レコーディングパートを無視してドキュメントに記録しないようにして、録音だけ継続
                                _recordingPart = null;
                            }
                        }


                    }
                    else
                    {

                        //addされたトラックがトラックの情報の中にあるか
                        var trackinfo = vm.FindRecordingTrackInfo(Track);

                        //あるなら
                        if (trackinfo != null && !Track.IsEnabledMidiRecording && _recordingPart != null)
                        {

                            // Duration is the position minus the start, as in the branch above.
                            trackinfo.recordingPart.duration = newEndInputMIDIEventTick - trackinfo.recordingPart.tick;
                            trackinfo.newParts.Add(trackinfo.recordingPart);

                            // パートの記録データを空にして、音の更新を行わないように
                            trackinfo.recordingPart = null;

                            // レコーディングパートを無視してドキュメントに記録しないようにして、録音だけ継続
                            _recordingPart = null;

                        }

                    }

                    // Ends the TrackRecording case.
                    return;

                    #endregion

            }

        }

        /// <summary>
        /// midi（ノート　フレーズ　トラック）の表示の初期化
        /// </summary>
        public override void InitDrawCanvas()
        {

            // Without a view model nothing is drawn.
            if (!(DataContext is TrackEditorViewModel vm))
                return;

            // Delegates to the full rebuild used for WidthFull.
            DrawTrackCanvas(vm);

        }

        /// <summary>
        /// フレーズとその中にあるノートを表示
        /// </summary>
        private void DrawTrackCanvas(TrackEditorViewModel vm)
        {

            // Unsubscribing before Clear stops removed phrase views from still receiving renderer
            // progress and completion events.
            foreach (var uiPart in xMIDICanvas.Children.OfType<UIMIDIPart>())
            {
                vm.RendererProgressed -= uiPart.OnRendererProgressed;
                vm.RendererCompleted -= uiPart.OnRendererCompleted;
            }

            // Clears both phrase and note views, since they share this canvas.
            xMIDICanvas.Children.Clear();

            // トラックにあるフレーズ挿入
            foreach (WIVSMMidiPart part in Track.Parts)
                InsertPart(vm, part);

        }

        /// <summary>
        /// フレーズとその中にあるノートを再表示
        /// </summary>
        private void RedrawTrackCanvas(TrackEditorViewModel vm)
        {

            // Maps each model phrase to its new view width, so that the second loop can size the
            // note views.
            var widths = new Dictionary<WIVSMMidiPart, double>();
            foreach (var uiPartAsUIElement in xMIDICanvas.Children)
            {
                var item = uiPartAsUIElement as UIMIDIPart;
                // Skips note views in this first pass.
                if (item == null)
                    continue;

                // フレーズ長さ
                var length = item.Length * vm.WidthPerTick;
                // Shortens each phrase by at most 1 unit. Example: 480 ticks at 0.1 per tick is 48
                // wide, offset 1, width 47; 5 ticks is 0.5 wide, offset 0.05, width 0.45.
                var lengthOffset = Math.Min(length / 10, 1);

                // フレーズ位置
                var tick = item.Time * vm.WidthPerTick;
                // Phrase views always sit at the top of the lane.
                var height = 0.0;

                // 幅 高さ
                item.Width = length - lengthOffset;
                // The height follows the current lane height.
                item.Height = DrawHeight;

                // 位置 左 上
                Canvas.SetLeft(item, tick);
                // The top is 0, taken from height above.
                Canvas.SetTop(item, height);

                // Dictionary.Add throws if two phrase views are bound to the same model phrase.
                widths.Add(item.Part, item.Width);

            }

            // フレーズの子にあるノートの再描画
            foreach (var item in xMIDICanvas.Children)
            {

                // The second pass runs only after every phrase width has been computed in the
                // first.
                if (!(item is UINoteInPart uiNote))
                    continue;

                // The indexer throws if a note's phrase has no view on the canvas.
                uiNote.UIMIDIPartWidth = widths[uiNote.Part];
                uiNote.UIMIDIPartHeight = DrawHeight;
                // Note views take the same scale as the phrases, so their positions are consistent
                // with their phrase.
                uiNote.WidthPerTick = vm.WidthPerTick;

                // UINoteを再描画
                uiNote.InvalidateVisual();
            }

        }

        /// <summary>
        /// 選択状態によるフレーズの再描画
        /// </summary>
        private void RedrawColorChangedTrackCanvas(TrackEditorViewModel vm)
        {

            // Recolours every phrase of this track, together with its notes, from its current
            // selection state.
            foreach (WIVSMMidiPart part in Track.Parts)
            {
                RedrawSelectChangedColorChangedPart(part);
            }

        }

        /// <summary>
        /// 長さを変えた時にフレーズとノートを再描画
        /// </summary>
        private void RedrawDurationChangedPart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {
            // A single pass resizes the matching phrase view and invalidates that phrase's note
            // views.
            foreach (var item in xMIDICanvas.Children)
            {
                //フレーズの長さ変更
                if (item is UIMIDIPart)
                {
                    // The type check above makes this cast succeed.
                    var uiPart = item as UIMIDIPart;
                    // Only the view of the changed phrase is resized.
                    if (uiPart.Part.Equals(part))
                    {
                        // フレーズ長さ
                        var length = part.Duration.Tick;
                        var width = length * vm.WidthPerTick;
                        var lengthOffset = Math.Min(width / 10, 1);

                        uiPart.Length = length;
                        // Uses the same width-minus-offset rule as RedrawTrackCanvas and
                        // InsertPart.
                        uiPart.Width = width - lengthOffset;

                    }
                }
                //ノートの長さ変更
                if (item is UINoteInPart)
                {
                    // The type check above makes this cast succeed.
                    var uiNote = item as UINoteInPart;
                    // Only notes of the changed phrase are redrawn.
                    if (uiNote.Part.Equals(part))
                    {
                        uiNote.InvalidateVisual();
                    }

                }

            }

        }

        /// <summary>
        /// フレーズの名前を変えた時にフレーズを再描画
        /// </summary>
        private void RedrawNameChangedPart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // 変更されたフレーズに対応するビューを取得
            var uiPart = Enumerable.OfType<UIMIDIPart>(xMIDICanvas.Children)?.Where(ui => ui.Part.Equals(part))?.FirstOrDefault();
            // Returns when the phrase has no view on this canvas.
            if (uiPart == null)
                return;

            // 文字のスタイル
            var typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // An empty name falls back to "singer (style)", or to an empty string when the phrase
            // has no voice bank ID.
            if (string.IsNullOrEmpty(part.Name))
            {
                // 空の場合...
                var displayPartName = GetDisplayPartName(vm, part);
                // Builds the text with the control's font and the current culture, left to right.
                uiPart.FormattedName = new FormattedText(displayPartName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, _partFontSize, _foregroundBrush);
            }
            else
            {
                // 既に名前がある場合...
                uiPart.FormattedName = new FormattedText(part.Name, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, _partFontSize, _foregroundBrush);
            }

            // 名前の描画更新
            uiPart.InvalidateVisual();

        }

        /// <summary>
        /// フレーズの歌手を変えた時にフレーズを再描画
        /// </summary>
        private void RedrawSingerChangedPart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // フレーズの名前に値がないなら
            if (string.IsNullOrEmpty(part.Name))
            {

                // 変更されたフレーズに対応するビューを取得
                var uiPart = Enumerable.OfType<UIMIDIPart>(xMIDICanvas.Children)?.Where(ui => ui.Part.Equals(part))?.FirstOrDefault();
                // Returns when the phrase has no view on this canvas.
                if (uiPart == null)
                    return;

                // 文字のスタイル
                var typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

                // スタイル名の描画
                var displayPartName = GetDisplayPartName(vm, part);
                // Replaces the formatted display text for the unnamed phrase.
                uiPart.FormattedName = new FormattedText(displayPartName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, _partFontSize, _foregroundBrush);

            }

        }

        /// <summary>
        /// フレーズのスタイルを変えた時にフレーズを再描画
        /// </summary>
        private void RedrawStyleChangedPart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // フレーズの名前に値がないなら
            if (string.IsNullOrEmpty(part.Name))
            {

                // 変更されたフレーズに対応するビューを取得
                var uiPart = Enumerable.OfType<UIMIDIPart>(xMIDICanvas.Children)?.Where(ui => ui.Part.Equals(part))?.FirstOrDefault();
                // Returns when the phrase has no view on this canvas.
                if (uiPart == null)
                    return;

                // 文字のスタイル
                var typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

                // スタイル名の描画
                var displayPartName = GetDisplayPartName(vm, part);
                // Replaces the formatted display text for the unnamed phrase.
                uiPart.FormattedName = new FormattedText(displayPartName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, _partFontSize, _foregroundBrush);

            }

        }

        /// <summary>
        /// ノートの長さを変更した際に再描画
        /// </summary>
        private void RedrawDurationChangedNote(TrackEditorViewModel vm, WIVSMNote note)
        {

            // Searches for the first note view bound to this model note.
            UINoteInPart uiNote = null;
            foreach (var item in xMIDICanvas.Children)
            {

                // Non-note elements are skipped.
                if (!(item is UINoteInPart))
                    continue;

                var uiNoteInPart = item as UINoteInPart;
                // Cannot happen after the type check; if it did, the method would return without
                // updating.
                if (uiNoteInPart == null)
                    return;

                // Stops at the first view bound to this note.
                if (uiNoteInPart.Note.Equals(note))
                {
                    uiNote = uiNoteInPart;
                    break;
                }

            }

            // A note without a view is ignored.
            if (uiNote == null)
                return;

            // The length is stored in ticks. The view's drawing uses it after invalidation.
            uiNote.Length = note.Duration.Tick;
            uiNote.InvalidateVisual();

        }

        /// <summary>
        /// ノートの位置を変えた時に再描画
        /// </summary>
        private void RedrawMovedNote(TrackEditorViewModel vm, WIVSMNote note)
        {

            // 変更されたノートに対応するビューを取得
            var uiNote = Enumerable.OfType<UINoteInPart>(xMIDICanvas.Children)?.Where(ui => ui.Note.Equals(note))?.FirstOrDefault();
            // A note without a view is ignored.
            if (uiNote == null)
                return;

            // Absolute tick = tick within the phrase + phrase start. Example: 240 + 1920 = 2160.
            uiNote.Time = note.RelPosition.Tick + note.Parent.AbsPosition.Tick;
            uiNote.InvalidateVisual();

        }

        /// <summary>
        /// ノートの音程を変えた時に再描画
        /// </summary>
        private void RedrawNumberChangedNote(TrackEditorViewModel vm, WIVSMNote note)
        {

            // 変更されたノートに対応するビューを取得
            var uiNote = Enumerable.OfType<UINoteInPart>(xMIDICanvas.Children)?.Where(ui => ui.Note.Equals(note))?.FirstOrDefault();
            if (uiNote == null)
                return;

            // Copies the new pitch and redraws.
            uiNote.Number = note.NoteNumber;
            uiNote.InvalidateVisual();

        }

        /// <summary>
        /// 色を変更した際に録音部分を再描画
        /// </summary>
        private void RedrawRecordingPartColor(TrackEditorViewModel vm)
        {

            // Returns when no view model is passed.
            if (vm == null)
                return;

            // レコードキャンバスが無いとだめ
            for (var i = 0; i < xRecordingCanvas.Children.Count; i++)
            {

                // Non-recording elements are skipped.
                if (!(xRecordingCanvas.Children[i] is UIRecordingPart uiRecordingPart))
                    continue;

                // Only the background is recoloured here, from the track's unselected fill.
                uiRecordingPart.Background = Track.GetUnselectedFillBrush();
                uiRecordingPart.InvalidateVisual();

            }

        }

        /// <summary>
        /// フレーズの移動を行った際に再描画
        /// </summary>
        private void MovePart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // 対応するビューを取得
            var uiPart = Enumerable.OfType<UIMIDIPart>(xMIDICanvas.Children)?.Where(ui => ui.Part.Equals(part))?.FirstOrDefault();

            // 対応するフレーズが無いとき
            if (uiPart == null)
            {
                // A phrase with no view on this track is created here, with its notes.
                InsertPart(vm, part);
                return;
            }

            // UIMIDIPartを更新
            foreach (var item in xMIDICanvas.Children)
            {

                //UIMIDIPartの移動
                if (item is UIMIDIPart)
                {
                    // The outer variable is reused in this loop for every phrase view.
                    uiPart = item as UIMIDIPart;
                    if (uiPart.Part.Equals(part))
                    {

                        // Example: tick 3840 at 0.05 per tick places the phrase's left at 192.
                        uiPart.Time = part.AbsPosition.Tick;
                        var tick = part.AbsPosition.Tick * vm.WidthPerTick;
                        // The new left edge of the phrase view.
                        Canvas.SetLeft(uiPart, tick);

                    }

                }

                //UINoteInPartのノートの移動
                if (item is UINoteInPart)
                {
                    var uiNote = item as UINoteInPart;
                    if (uiNote.Part.Equals(part))
                    {

                        // Each of the phrase's note views is moved by recomputing its absolute
                        // time from the phrase's new start.
                        uiNote.Time = uiNote.Note.RelPosition.Tick + uiNote.Part.AbsPosition.Tick;
                        // Makes the note view draw again at its new time.
                        uiNote.InvalidateVisual();

                    }
                }

            }

        }

        /// <summary>
        /// フレーズを挿入した際に再描画
        /// </summary>
        private void InsertPart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // Colours come from the owning track, as in RedrawSelectChangedColorChangedPart.
            var track = part.Parent;

            var background = part.IsSelected ? track.GetSelectedFillBrush() : track.GetUnselectedFillBrush();
            // The frame pen is 0.5 wide, and its brush follows the phrase's selection state.
            Pen framePen = new Pen(part.IsSelected ? track.GetSelectedStrokeBrush() : track.GetUnselectedStrokeBrush(), 0.5);

            // The pen is frozen when possible, so it can no longer be changed.
            if (framePen.CanFreeze)
                framePen.Freeze();

            // フレーズ位置
            var tick = part.AbsPosition.Tick;
            // The phrase's left position in canvas units.
            var position = tick * vm.WidthPerTick;

            // フレーズ長さ
            var length = part.Duration.Tick;
            var width = length * vm.WidthPerTick;
            // The phrase width gets the same offset of at most 1 unit as RedrawTrackCanvas.
            var lengthOffset = Math.Min(width / 10, 1);

            // 文字のスタイル
            var typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // スタイル名
            var displayPartName = GetDisplayPartName(vm, part);

            // Time and Length are kept in ticks, alongside the Width that is already scaled.
            var uiPart = new UIMIDIPart
            {
                Part = part,
                Time = tick,
                Length = length,

                IsSelected = part.IsSelected,

                FormattedName = new FormattedText(displayPartName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, _partFontSize, _foregroundBrush),
                PartNameFontSize = _partFontSize,

                RenderingProgressRate = 0ul < part.NumNotes ? 0 : 100,

                Width = width - lengthOffset,
                Height = DrawHeight,

                Background = background,
                FramePen = framePen,

                SnapsToDevicePixels = false
            };

            // Phrases are always placed at the top of the lane.
            Canvas.SetLeft(uiPart, position);
            Canvas.SetTop(uiPart, 0);

            // 描画追加
            xMIDICanvas.Children.Add(uiPart);

            // Each subscription here must be paired with the unsubscription in RemovePart or
            // DrawTrackCanvas.
            vm.RendererProgressed += uiPart.OnRendererProgressed;
            // Subscribes the phrase view to renderer completion.
            vm.RendererCompleted += uiPart.OnRendererCompleted;

            // フレーズの子の挿入
            foreach (var note in part.Notes)
            {
                // Notes are added after their phrase, so they come later in Children and draw
                // above it.
                InsertNote(vm, uiPart, note);
            }

        }

        /// <summary>
        /// 音を挿入した際に再描画
        /// </summary>
        private void InsertNote(TrackEditorViewModel vm, UIMIDIPart uiPart, WIVSMNote note)
        {

            // A note without a phrase or without a track gets no view.
            var part = note?.Parent;
            if (part == null)
                return;

            // The owning track supplies the note's colour.
            var track = part.Parent;
            if (track == null)
                return;

            // ノートの六角形の背景色
            var background = part.IsSelected ? track.GetSelectedStrokeBrush() : track.GetUnselectedStrokeBrush();

            // Time is absolute: the tick within the phrase plus the phrase view's Time.
            var uiNote = new UINoteInPart
            {
                Note = note,
                Time = note.RelPosition.Tick + uiPart.Time,
                Length = note.Duration.Tick,
                Number = note.NoteNumber,

                Part = uiPart.Part,
                PartLength = uiPart.Length,

                UIMIDIPartWidth = uiPart.Width,
                UIMIDIPartHeight = uiPart.Height,

                WidthPerTick = vm.WidthPerTick,

                Background = background,

                SnapsToDevicePixels = false
            };

            // Added as a sibling on the canvas, linked to its phrase only through Part.
            xMIDICanvas.Children.Add(uiNote);
        }

        /// <summary>
        /// フレーズを削除した際に再描画
        /// </summary>
        private void RemovePart(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // Matches are collected first and removed afterwards, because changing Children inside
            // the foreach would invalidate the enumeration.
            var deletedItems = new List<UIElement>();
            foreach (var item in xMIDICanvas.Children)
            {

                //フレーズのキャンバスの要素がフレーズ
                if (item is UIMIDIPart)
                {

                    // The type check above makes this cast succeed.
                    var uiPart = item as UIMIDIPart;

                    //変更されたものと同じフレーズ？
                    if (uiPart.Part.Equals(part))
                    {
                        // 削除されたのでリストに入れる
                        deletedItems.Add(uiPart);

                        //RendererProgressedを削除
                        vm.RendererProgressed -= uiPart.OnRendererProgressed;
                        //RendererCompleteを削除
                        vm.RendererCompleted -= uiPart.OnRendererCompleted;

                    }


                }

                //フレーズのキャンバスの要素がノートかつ削除するのがフレーズそのもののとき
                else if (item is UINoteInPart && (item as UINoteInPart).Part.Equals(part))
                {
                    // Every note view of the removed phrase goes too.
                    deletedItems.Add(item as UINoteInPart);
                }

            }

            // ノートと譜表キャンバスからフレーズ要素を削除
            foreach (var item in deletedItems)
                xMIDICanvas.Children.Remove(item);

        }

        /// <summary>
        /// ノートを削除した際に再描画
        /// </summary>
        private void RemoveNote(TrackEditorViewModel vm, WIVSMNote note)
        {

            foreach (var item in xMIDICanvas.Children)
            {

                if (!(item is UINoteInPart uiNote))
                    continue;

				// Same pattern as in the phrase insert check: null means either no view or no
				// Note, and that counts as no match.
				System.Nullable<bool> equal = uiNote?.Note?.Equals(note);
				if (equal.HasValue ? equal.GetValueOrDefault() : false)
                {
                    // The method returns right after Remove, so the loop never continues over the
                    // changed collection. Only the first matching view is removed.
                    xMIDICanvas.Children.Remove(uiNote);
                    return;
                }

            }

        }

        /// <summary>
        /// フレーズの表示名を取得
        /// </summary>
        private string GetDisplayPartName(TrackEditorViewModel vm, WIVSMMidiPart part)
        {

            // A phrase's own name always takes priority.
            if (!string.IsNullOrEmpty(part.Name))
                return part.Name;

            // Stays empty when there is no voice bank ID.
            var style = string.Empty;
            {
                // The voice bank ID is looked up in App.DatabaseManager to get the singer's name.
                var id = part.VoiceBankID;
                // Only a phrase with a voice bank ID gets a singer and style label.
                if (!string.IsNullOrEmpty(id))
                {
                    // フレーズに存在する歌手IDから変換された歌手名を取得
                    var name = App.DatabaseManager.GetSingerName(id);

                    // フレーズに存在するスタイルを取得
                    style = part.StyleName;

                    // 歌手名とスタイル名を結合
                    style = string.Format("{0} ({1})", name, style);
                }
            }

            // 歌手名とスタイル名のデータを返す
            return style;

        }

        #endregion

    }

}
