/*
 * Draws the parts of one audio track and their waveforms, and keeps the drawing in step with model
 * change notifications. Each part becomes a UIAudioPart on xAudioCanvas. Its waveform becomes one
 * or more UIAudioWave chunks in xWaveCanvas's virtual children. Samples pass through three stages:
 * LoadWave reads the wave file and halves it into OptimizedWave; CreateConvertedWave maps those
 * samples onto tick positions at the maximum horizontal zoom using the sequence tempo map;
 * CreateWaveUI scales that buffer to the current zoom, merges points that fall in one pixel column
 * and clips to the part's region. CreateWaveUI looks the part up in xAudioCanvas, so a part must
 * be added there and converted before its waves are built.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;


    using Ralleria.VOCALOID.VSM;

    /// <summary>
    /// AudioTrackControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioTrackControl : TrackControlBase
    {
        /// <summary>
        /// 波形最適化時のサンプリングレート.
        /// </summary>
        private const long _SamplingRateForOptimize = 22050;

        /// <summary>
        /// Trackを取得
        /// </summary>
        public new WIVSMAudioTrack Track
        {
            // Direct cast, so reading this when the base Track is not a WIVSMAudioTrack raises
            // InvalidCastException.
            get { return (WIVSMAudioTrack)base.Track; }
            set { base.Track = value; }
        }

        /// <summary>
        /// Exposes the grid whose left margin is set from the view model when the control loads.
        /// </summary>
        public override Grid CanvasGrid => this.xCanvasGrid;


        /// <summary>
        /// AudioTrackControlのコンストラクタです.
        /// </summary>
        public AudioTrackControl()
        {
            // The named canvases exist only after InitializeComponent, so the transform
            // assignments below must follow it.
            this.InitializeComponent();

            // All four canvases share one _scaleTransform, so a single change to it scales parts,
            // waves, base and guides together and keeps them aligned.
            this.xBaseCanvas.RenderTransform = this._scaleTransform;
            this.xWaveCanvas.RenderTransform = this._scaleTransform;
            this.xAudioCanvas.RenderTransform = this._scaleTransform;
            this.xGuideCanvas.RenderTransform = this._scaleTransform;

            // The handler unsubscribes itself after a successful run, so the load work happens
            // once per control.
            this.Loaded += this.OnAudioTrackControlLoaded;

            // Base-class setup runs after the Loaded subscription, so anything it triggers can
            // already rely on the handler being attached.
            this.InitializeTrackControl();
        }

        /// <summary>
        /// AudioTrackControl上のPartを取得します.
        /// </summary>
        /// <param name="pt">マウス座標</param>
        /// <param name="isCheckEdge">PartのEdge判定をするか</param>
        /// <returns>
        /// 取得したパート層
        ///   ヒットテストに結果なし  : 引数に渡した座標を返す
        ///   ヒットテストに結果あり  : ヒットした座標をPartの左上隅にした時の座標
        /// 取得したパートUI
        /// 左に指定位置より左にEdgeあり
        /// 右に指定位置より右にEdgeあり
        /// </returns>
        public FindPartArgs FindPart(Point pt, bool isCheckEdge = false)
        {
            // Starts with no part and both edge flags false; if the hit test finds nothing, this
            // value is returned unchanged and UIPart stays null.
            FindPartArgs args = new FindPartArgs(null, false, false);
            UIAudioPart hitPart = null;

            // レンダリングされている図形に対してヒットテスト
            VisualTreeHelper.HitTest(
                this.xAudioCanvas,
                // フィルタリング用コールバック
                delegate (DependencyObject o)
                {
                    // The type test is exact, so only UIAudioPart itself is accepted. Any other
                    // visual, including a subclass, is skipped while its children are still
                    // searched. A UIAudioPart stops the descent into its own children.
                    if (o.GetType() != typeof(UIAudioPart))
                    {
                        return HitTestFilterBehavior.ContinueSkipSelf;
                    }
                    else
                    {
                        return HitTestFilterBehavior.ContinueSkipChildren;
                    }
                },
                // ヒットテスト結果通知用コールバック
                delegate (HitTestResult r)
                {
                    // The first visual that is a UIAudioPart ends the walk; any other hit lets it
                    // continue.
                    hitPart = r.VisualHit as UIAudioPart;
                    if (hitPart != null)
                    {
                        return HitTestResultBehavior.Stop;
                    }
                    else
                    {
                        return HitTestResultBehavior.Continue;
                    }
                },
                new PointHitTestParameters(pt)
            );

            if (hitPart != null)
            {
                args.UIPart = hitPart;

                // 端の判定をする
                if (isCheckEdge)
                {
                    // Without the editor view model the edge check is skipped, and the caller gets
                    // the hit part with both edge flags false.
                    if ((this.DataContext is TrackEditorViewModel) == false)
                    {
                        return args;
                    }

                    // Screen-space offset of the part's top-left corner from the canvas's
                    // top-left, which gives the part's left edge in canvas terms.
                    Vector ptdiff = hitPart.PointToScreen(new Point(0, 0)) - this.xAudioCanvas.PointToScreen(new Point(0, 0));

                    // The offset is scaled by App.DpiScaleFactor.X before it is compared with
                    // pt.X.
                    double unitAnglePixel = ptdiff.X * App.DpiScaleFactor.X;

                    // A 5-unit band on each side counts as an edge. For example, with the left
                    // edge at 100 and width 50, pt.X 103 sets IsEdgeLeft and pt.X 147 sets
                    // IsEdgeRight. A part narrower than 10 units can set both.
                    if (Math.Abs(pt.X - unitAnglePixel) < 5)
                    {
                        args.IsEdgeLeft = true;
                    }

                    if (Math.Abs(
                        pt.X - (unitAnglePixel + hitPart.ActualWidth))
                        < 5
                        )
                    {
                        args.IsEdgeRight = true;
                    }

                }

            }

            return args;
        }

        /// <summary>
        /// 選択状態の状態変化したPartを再描画する
        /// </summary>
        /// <param name="part"></param>
        public void RedrawSelectChangedColorChangedPart(WIVSMAudioPart part)
        {
            // A part without a parent track has no brushes to draw with, so nothing is changed.
            if (part?.Parent == null)
            {
                return;
            }

            WIVSMAudioTrack trackParent = part.Parent;

            // Fill and stroke come from the parent track and depend on selection; the wave reuses
            // the stroke brush, so waves and frame share one colour.
            Brush fillBrush = part.IsSelected ? trackParent.GetSelectedFillBrush() : trackParent.GetUnselectedFillBrush();
            Brush standardStrokeBrush = part.IsSelected ? trackParent.GetSelectedStrokeBrush() : trackParent.GetUnselectedStrokeBrush();
            Brush standardWaveBrush = part.IsSelected ? trackParent.GetSelectedStrokeBrush() : trackParent.GetUnselectedStrokeBrush();
            // Frozen pens cannot be modified and can be shared by every element that uses them;
            // the frame pen is 0.5 wide and the wave pen 1.0.
            Pen standardPen = new Pen(standardStrokeBrush, 0.5);
            if (standardPen.CanFreeze)
            {
                standardPen.Freeze();
            }
            Pen boldPen = new Pen(standardWaveBrush, 1.0);
            if (boldPen.CanFreeze)
            {
                boldPen.Freeze();
            }

            UIAudioPart uiPart = null;
            // Only the first UIAudioPart whose Part matches is recoloured; without one, the waves
            // are left alone too.
            foreach (UIElement elem in this.xAudioCanvas.Children)
            {
                if ((elem as UIAudioPart)?.Part?.Equals(part) == true)
                {
                    uiPart = elem as UIAudioPart;
                    break;
                }
            }
            if (uiPart == null)
            {
                return;
            }

            uiPart.Background = fillBrush;
            uiPart.FramePen = standardPen;
            uiPart.InvalidateVisual();

            // Every UIAudioWave of the part is updated, not just the first, because CreateWaveUI
            // may have split one waveform into several chunks. Only colours change here; the
            // points are kept.
            foreach (UIControl elem in this.xWaveCanvas.VirtualChildren)
            {
                if ((elem as UIAudioWave)?.Part?.Equals(uiPart.Part) == true)
                {
                    UIAudioWave uiWave = elem as UIAudioWave;
                    uiWave.WaveBrush = standardWaveBrush;
                    uiWave.WavePen = boldPen;
                    uiWave.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// TrackControl AudioTrack Loaded
        /// </summary>
        private void OnAudioTrackControlLoaded(object sender, RoutedEventArgs args)
        {
            // Runs the shared base load handling before this control's own setup.
            this.OnTrackControlLoaded(sender, args);

            // TrackControlEditorViewModelがDataContextにセットされているかを確認する
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }

            // Shifts the canvas grid right by the view model's left margin so tick 0 lines up with
            // the rest of the editor.
            this.xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0.0, 0, 0);

            // Must run only once, since adding the same element to a panel twice fails. The
            // unsubscribe below ensures that. When the view model is missing, the handler returns
            // early and stays subscribed, so it retries on the next Loaded.
            this.xGuideCanvas.Children.Add(this._pathDividePartLine);

            // 1度のみの動作        
            this.Loaded -= this.OnAudioTrackControlLoaded;
        }


        /// <summary>
        /// VSMから通知された変更をトラック画面に反映します
        /// </summary>
        /// <param name="typeFlags"></param>
        /// <param name="observer"></param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // A zero flag value carries no change, so nothing is redrawn.
            if (typeFlags == 0)
            {
                return;
            }

            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }

            // The switch matches the whole value, so a value made of several combined flags
            // matches no case and causes no redraw.
            switch (typeFlags)
            {
                // Initial load and tempo section changes rebuild every part element and its waves
                // from scratch.
                case UpdateViewTypeFlag.Init:
                case UpdateViewTypeFlag.TempoSectionInfos:
                    this.DrawTrackCanvas(vm);
                    break;
                // Repositions every part and rebuilds its wave UI from the existing converted
                // buffers; the buffers themselves are kept.
                case UpdateViewTypeFlag.ViewRedraw:
                case UpdateViewTypeFlag.PlaybackPointerMove:
                    this.RedrawTrackCanvas(vm, recreate: true);
                    break;
                // Acts only when the track in addition is this one. For example, a lane height of
                // 60 at vertical zoom 1.5 gives a DrawHeight of 90, and every part is resized to
                // it.
                case UpdateViewTypeFlag.TrackLaneHeight:
                    WIVSMTrack laneTrack = addition as WIVSMTrack;
                    if (this.Track.Equals(laneTrack))
                    {
                        this.DrawHeight = this.Track.HeightTrackLane * this.SliderVerticalZoom;
                        this.RedrawTrackCanvas(vm, recreate: true);
                    }
                    break;
                // Selection changes only reposition and recolour parts; the wave points are kept.
                case UpdateViewTypeFlag.AllParameterSelection:
                case UpdateViewTypeFlag.PartSelection:
                    this.RedrawTrackCanvas(vm, recreate: false);
                    break;
                // observer is dereferenced without a null check, so Model notifications must
                // supply it.
                case UpdateViewTypeFlag.Model:
                    if (observer.ObjectsType == typeof(WIVSMAudioTrack))
                    {
                        // Notifications about other tracks are skipped. For this track, DidInsert
                        // rebuilds everything and DidUpdateColor recolours every part.
                        foreach (var objTrack in observer.Objects)
                        {
                            WIVSMAudioTrack track = objTrack as WIVSMAudioTrack;
                            if (this.Track.Equals(track) == false)
                            {
                                continue;
                            }

                            switch (observer.NotifyType)
                            {
                                // Trackにの影響があるVSM通知
                                case VSMNotifyType.DidInsert:
                                    this.DrawTrackCanvas(vm);
                                    break;
                                case VSMNotifyType.DidUpdateColor:
                                    this.RedrawColorChangedTrackCanvas(vm);
                                    break;
                                default:
                                    // continue moves on to the next object in the notification
                                    // rather than leaving the loop.
                                    continue;
                            }
                        }

                    }
                    else if (observer.ObjectsType == typeof(WIVSMAudioPart))
                    {
                        // Each part notification is handled per object, and only parts whose
                        // parent is this track are drawn here.
                        foreach (var objPart in observer.Objects)
                        {
                            switch (observer.NotifyType)
                            {
                                // Partにの影響があるVSM通知
                                case VSMNotifyType.DidInsert:
                                    // Skips a part that already has a UIAudioPart, so a repeated
                                    // insert notification does not draw it twice.
                                    WIVSMAudioPart addPart = objPart as WIVSMAudioPart;
                                    if (this.Track.Equals(addPart?.Parent))
                                    {
                                        bool found = false;

                                        foreach(UIElement elem in xAudioCanvas.Children)
                                        {
                                            if ((elem as UIAudioPart)?.Part?.Equals(addPart) == true)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }

                                        if (!found)
                                        {
                                            this.InsertPart(vm, addPart);
                                        }
                                    }
                                    break;

                                // Removes the part's element and all its wave chunks.
                                case VSMNotifyType.DidRemove:
                                    WIVSMAudioPart removePart = objPart as WIVSMAudioPart;
                                    if (this.Track.Equals(removePart?.Parent))
                                    {
                                        this.RemovePart(removePart);
                                    }
                                    break;

                                // Resizes the part and rebuilds its wave UI without rereading the
                                // wave file.
                                case VSMNotifyType.DidUpdateDuration:
                                    WIVSMAudioPart durationChangedPart = objPart as WIVSMAudioPart;
                                    if (this.Track.Equals(durationChangedPart?.Parent))
                                    {
                                        this.RedrawDurationChangedPart(vm, durationChangedPart);
                                    }
                                    break;

                                // A part whose parent is now another track has moved away and is
                                // removed from this view. A part whose parent is this track is
                                // moved, or inserted if it has no element yet.
                                case VSMNotifyType.DidUpdatePos:
                                    WIVSMAudioPart movedPart = objPart as WIVSMAudioPart;
                                    if (movedPart != null)
                                    {
                                        if (this.Track.Equals(movedPart?.Parent))
                                        {
                                            this.MovePart(vm, movedPart);
                                        }
                                        else
                                        {
                                            this.RemovePart(movedPart);
                                        }
                                    }
                                    break;

                                // A new wave file means all three stages rerun for this part, in
                                // order: read and halve, convert, then build the wave UI.
                                case VSMNotifyType.DidUpdateWaveFile:
                                    WIVSMAudioPart waveUpdatedPart = objPart as WIVSMAudioPart;
                                    if (this.Track.Equals(waveUpdatedPart?.Parent))
                                    {
                                        foreach (UIElement e in this.xAudioCanvas.Children)
                                        {
                                            UIAudioPart uiPart = e as UIAudioPart;
                                            if (uiPart?.Part != null && uiPart.Part.Equals(waveUpdatedPart))
                                            {
                                                this.LoadWave(ref uiPart);
                                                this.CreateConvertedWave(ref uiPart);
                                                this.CreateWaveUI(uiPart.Part);
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                // Only the cached name text changes; geometry and waves are left
                                // alone.
                                case VSMNotifyType.DidUpdateName:
                                    WIVSMAudioPart renamedPart = objPart as WIVSMAudioPart;
                                    if (this.Track.Equals(renamedPart?.Parent))
                                    {
                                        this.RedrawNameUpdatedPart(vm, renamedPart);
                                    }
                                    break;

                                default:
                                    continue;
                            }
                        }
                    }
                    else if (observer.ObjectsType == typeof(WIVSMTempo))
                    {
                        this.RedrawTrackCanvas(vm, recreate: true, recreateBaffer: true);
                    }
                    else if (observer.ObjectsType == typeof(WIVSMSequence))
                    {
                        // Tempo mode and global tempo changes affect the same tick-to-sample
                        // mapping and get the same full rebuild; other sequence notifications are
                        // ignored.
                        switch (observer.NotifyType)
                        {
                            case VSMNotifyType.DidUpdateTempoMode:
                            case VSMNotifyType.DidUpdateGlobalTempo:
                                this.RedrawTrackCanvas(vm, recreate: true, recreateBaffer: true);
                                break;

                            default:
                                break;
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// CanvasGridを再描画します.
        /// </summary>
        public override void InitDrawCanvas()
        {
            // Without the editor view model there is no tick scale to draw with, so the canvas is
            // left as it is.
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                // Early Return
                return;
            }

            this.DrawTrackCanvas(vm);
        }

        /// <summary>
        /// Trackを描画します
        /// </summary>
        /// <param name="vm"></param>
        private void DrawTrackCanvas(TrackEditorViewModel vm)
        {
            // Both canvases are emptied first so that the inserts below start from a blank state
            // and nothing is left from an earlier draw.
            this.xAudioCanvas.Children.Clear();
            this.xWaveCanvas.ClearElement();

            // Parts are inserted in the order Track.Parts lists them.
            foreach (WIVSMAudioPart part in Track.Parts)
            {
                this.InsertPart(vm, part);
            }
        }

        /// <summary>
        /// 再描画
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="recreate"></param>
        /// <param name="recreateBaffer"></param>
        private void RedrawTrackCanvas(TrackEditorViewModel vm, bool recreate, bool recreateBaffer = false)
        {
            // Updates each existing part element in place; no element is added or removed.
            foreach (UIElement e in this.xAudioCanvas.Children)
            {
                UIAudioPart part = e as UIAudioPart;
                if (part?.Part != null)
                {
                    // Time keeps the raw start tick, which may be negative, while the left
                    // position below is clamped to 0.
                    part.Time = part.Part.AbsBegin.Tick;
                    // The visible length is the region length in ticks, not the length of the wave
                    // file.
                    int ticks = part.Part.Region.TickEnd - part.Part.Region.TickBegin;
                    double widthWithMargin = ticks * vm.WidthPerTick;
                    // Trims up to 1 pixel off the width, leaving a gap between adjacent parts. For
                    // example, 480 ticks at 0.1 px per tick is 48 px, trimmed by min(4.8, 1) = 1
                    // to 47. A 5 px part is trimmed by 0.5 to 4.5.
                    double marginWidth = Math.Min(widthWithMargin / 10.0, 1.0);
                    double posLeft = (part.Time < 0 ? 0 : part.Time) * vm.WidthPerTick;

                    part.Length = ticks;
                    part.Width = widthWithMargin - marginWidth;
                    part.Height = this.DrawHeight;
                    Canvas.SetLeft(part, posLeft);
                    Canvas.SetTop(part, 0);
                    part.InvalidateVisual();

                    // Only tempo-driven calls ask for new converted buffers, since the buffer
                    // depends on the tempo map.
                    if (recreateBaffer)
                    {
                        this.CreateConvertedWave(ref part);
                    }

                    // Rebuilding waves is needed when the scale or height changes; otherwise a
                    // colour refresh is enough.
                    if (recreate)
                    {
                        this.CreateWaveUI(part.Part);
                    }
                    else
                    {
                        RedrawSelectChangedColorChangedPart(part.Part);
                    }
                }
            }
        }

        /// <summary>
        /// 色の変更変更時の再描画の場合
        /// </summary>
        /// <param name="vm"></param>
        private void RedrawColorChangedTrackCanvas(TrackEditorViewModel vm)
        {
            // Recolours parts from the model list. Parts without a drawn element are skipped
            // inside the called method.
            foreach(WIVSMAudioPart part in this.Track.Parts)
            {
                RedrawSelectChangedColorChangedPart(part);
            }
        }

        /// <summary>
        /// PartのDurationが変化した場合の再描画
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="part"></param>
        private void RedrawDurationChangedPart(TrackEditorViewModel vm, WIVSMAudioPart part)
        {
            // The element is located by matching its Part to the model part, and the first match
            // is used.
            var uiPart = this.xAudioCanvas.Children.OfType<UIAudioPart>().Where(ui => ui.Part.Equals(part)).FirstOrDefault();
            
            if(uiPart == null)
            {
                return;
            }

            // Here the stored Time is clamped at 0, the same as in InsertPart.
            uiPart.Time = (part.AbsBegin.Tick < 0 ? 0 : part.AbsBegin.Tick);
            double posLeft = uiPart.Time * vm.WidthPerTick;


            VSMAudioPartRegion region = part.Region;
            int ticks = region.TickEnd - region.TickBegin;
            double widthWithMargin = ticks * vm.WidthPerTick;
            double marginWidth = Math.Min(widthWithMargin / 10.0, 1.0);

            uiPart.Length = ticks;
            uiPart.Width = widthWithMargin - marginWidth;
            Canvas.SetLeft(uiPart, posLeft);
            Canvas.SetTop(uiPart, 0);
            uiPart.InvalidateVisual();
            // Only the wave UI is rebuilt. The converted buffer spans the whole wave from
            // AbsPosition and is reused, and CreateWaveUI clips it to the new region.
            this.CreateWaveUI(part);
        }

        /// <summary>
        /// Part名が更新された場合の再描画
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="part"></param>
        private void RedrawNameUpdatedPart(TrackEditorViewModel vm, WIVSMAudioPart part)
        {
            var uiPart = this.xAudioCanvas.Children.OfType<UIAudioPart>().Where(ui => ui.Part.Equals(part)).FirstOrDefault();

            if (uiPart == null)
            {
                return;
            }

            // The text is re-measured with this control's current font settings and the shared
            // part font size and foreground brush, the same as in InsertPart.
            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            uiPart.FormattedName = new FormattedText(
              part.Name,
              CultureInfo.CurrentCulture,
              FlowDirection.LeftToRight,
              typeface,
              AudioTrackControl._partFontSize,
              this._foregroundBrush
              );
            uiPart.InvalidateVisual();
        }

        /// <summary>
        /// PartのPositionが変化した場合の再描画
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="part"></param>
        private void MovePart(TrackEditorViewModel vm, WIVSMAudioPart part)
        {
            // A moved part with no element yet, for example one moved into this track from
            // another, is inserted instead of moved.
            var uiPart = this.xAudioCanvas.Children.OfType<UIAudioPart>().Where(ui => ui.Part.Equals(part)).FirstOrDefault();

            if (uiPart == null)
            {
                this.InsertPart(vm, part);
                return;
            }

            // Unlike InsertPart, the start tick and left position here are used without clamping
            // negative values to 0.
            uiPart.Time = part.AbsBegin.Tick;
            int ticks = uiPart.Part.Region.TickEnd - uiPart.Part.Region.TickBegin;
            double widthWithMargin = ticks * vm.WidthPerTick;
            double marginWidth = Math.Min(widthWithMargin / 10.0, 1.0);
            double posLeft = uiPart.Time * vm.WidthPerTick;

            uiPart.Length = ticks;
            uiPart.Width = widthWithMargin - marginWidth;
            uiPart.Height = this.DrawHeight;
            Canvas.SetLeft(uiPart, posLeft);
            Canvas.SetTop(uiPart, 0);
            uiPart.InvalidateVisual();

            // The converted buffer is rebuilt because it is tied to AbsPosition through the tempo
            // map; a new position can fall under different tempos.
            this.CreateConvertedWave(ref uiPart);
            this.CreateWaveUI(part);
        }

        /// <summary>
        /// Trackにpartを追加する
        /// </summary>
        /// <param name="vm">TrackEditorControlのViewModel</param>
        /// <param name="part">Partのselectだったものを追加したいもの</param>
        private void InsertPart(TrackEditorViewModel vm, WIVSMAudioPart part)
        {
            // Needs the view model for the tick scale and a parent track for the brushes; without
            // either, nothing is inserted.
            if ((vm is null) || (part?.Parent is null))
            {
                return;
            }

            WIVSMAudioTrack trackParent = part.Parent;

            Brush fillBrush = part.IsSelected ? trackParent.GetSelectedFillBrush() : trackParent.GetUnselectedFillBrush();
            Brush standardStrokeBrush = part.IsSelected ? trackParent.GetSelectedStrokeBrush() : trackParent.GetUnselectedStrokeBrush();
            Pen standardPen = new Pen(standardStrokeBrush, 0.5);
            if (standardPen.CanFreeze)
            {
                standardPen.Freeze();
            }

            // A part starting before tick 0 is drawn from 0. For example, start -240 at 0.1 px per
            // tick is placed at left 0.
            int posTick = (part.AbsBegin.Tick < 0 ? 0 : part.AbsBegin.Tick);
            double posLeft = posTick * vm.WidthPerTick;
            int ticks = part.Region.TickEnd - part.Region.TickBegin;
            double widthWithMargin = ticks * vm.WidthPerTick;
            double marginWidth = Math.Min(widthWithMargin / 10.0, 1.0);

            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            // The element caches its part, geometry, selection, name text and brushes, so later
            // redraws can update it without recreating it.
            UIAudioPart uiPart = new UIAudioPart
            {
                Part = part,
                Time = posTick,
                Length = ticks,
                IsSelected = part.IsSelected,
                FormattedName = new FormattedText(
                            part.Name,
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            AudioTrackControl._partFontSize,
                            _foregroundBrush
                            ),
                PartNameFontSize = AudioTrackControl._partFontSize,
                Width = widthWithMargin - marginWidth,
                Height = this.DrawHeight,
                Background = fillBrush,
                FramePen = standardPen,
                SnapsToDevicePixels = false
            };

            // The order matters: the converted buffer is built from OptimizedWave, which LoadWave
            // fills.
            this.LoadWave(ref uiPart);
            this.CreateConvertedWave(ref uiPart);

            Canvas.SetLeft(uiPart, posLeft);
            Canvas.SetTop(uiPart, 0);

            // The element must be in xAudioCanvas before CreateWaveUI, which finds the part by
            // searching that canvas.
            this.xAudioCanvas.Children.Add(uiPart);

            this.CreateWaveUI(part);
        }

        /// <summary>
        /// パートの波形ファイルを読み込む
        /// </summary>
        private void LoadWave(ref UIAudioPart uiPart)
        {
            // Without the view model or a parent track, the part keeps whatever wave data it
            // already had.
            if ((DataContext as TrackEditorViewModel) is null
                || uiPart?.Part?.Parent is null)
            {
                return;
            }

            WIVSMAudioPart part = uiPart.Part;

            // Each call reads the file into a fresh reader.
            WaveReader waveReader = new WaveReader();
            if (waveReader is null)
            {
                return;
            }

            // WaveFileの存在確認
            if (waveReader.ReadWave(part.GetWaveFilePath(), onlyFmtChunk: false) != 0)
            {
                return;
            }

            // チャンネル数確認
            if (waveReader.GetChannel() != 1 && waveReader.GetChannel() != 2)
            {
                return;
            }

            uiPart.Channel = waveReader.GetChannel();
            uiPart.WavePlayTime = waveReader.GetPlayTime();

            //Waveデータの解析と最適化
            uiPart.OptimizedWave.Clear();
            for (int i = 0; i < uiPart.Channel; i++)
            {
                //各チャンネルのリストを作成
                uiPart.OptimizedWave.Add(new List<Int16>());
            }

            // Halves each channel by taking samples in pairs and keeping the one with the larger
            // magnitude. A tie keeps the even one. For example, the pair (100, -300) stores -300.
            // A final unpaired sample is dropped. CreateConvertedWave indexes the result as if it
            // ran at _SamplingRateForOptimize samples per second.
            for (int i = 0; i < uiPart.Channel; i++)
            {
                int optimizedWaveCount = 0;
                Int16 tmpWave = 0;
                for (int j = 0; j < waveReader.WaveDatas[i].Length; j++)
                {
                    // 描画のためのデータ最適化
                    if (j % 2 == 0)
                    {
                        tmpWave = waveReader.WaveDatas[i][j];
                    }
                    else
                    {
                        // -32768 is compared as -32767 because Math.Abs on Int16.MinValue throws
                        // OverflowException. The stored value is still the raw sample.
                        if (Math.Abs((tmpWave == -32768 ? -32767 : tmpWave)) < Math.Abs((waveReader.WaveDatas[i][j] == -32768 ? -32767 : waveReader.WaveDatas[i][j])))
                        {
                            tmpWave = waveReader.WaveDatas[i][j];
                        }

                        uiPart.OptimizedWave[i].Add(tmpWave);
                        optimizedWaveCount++;
                    }
                }
            }
        }

        /// <summary>
        /// 表示用に変換した波形データを作成する
        /// </summary>
        private void CreateConvertedWave(ref UIAudioPart uiPart)
        {
            // Needs the sequence for the tempo map and a parent track. Without them the existing
            // buffers are left untouched.
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            WIVSMSequence seq = vm?.Sequence;
            if ((seq is null) || (uiPart?.Part?.Parent is null))
            {
                return;
            }

            WIVSMAudioPart part = uiPart.Part;

            // Exactly one buffer is built per call, at the maximum zoom. An early return below
            // leaves the list empty, and CreateWaveUI then draws nothing for the part.
            uiPart.ConvertedWaves.Clear();

            bool detail = false;
            Int32 gran = 0;
            // Converts milliseconds to an index in OptimizedWave at 22050 samples per second,
            // rounded. For example, 1000 ms gives 22050 and 10 ms gives 220.5 + 0.5, truncated to
            // 221.
            Func<double, long> millisecToViewPosition = delegate (double msec)
            {
                return (long)((msec * AudioTrackControl._SamplingRateForOptimize / 1000.0) + 0.5);
            };

            // Converts ticks to pixels, with 1920 ticks spanning WholeNoteBaseWidth times zoom.
            // For example, width 192 at zoom 4 gives 0.4 px per tick.
            Func<int, double, double> tickToViewPosition = delegate (int posTick, double zoom)
            {
                return posTick * (vm.WholeNoteBaseWidth * zoom / 1920.0);
            };

            // Chooses a step size from the pixel width of one tick, pd. When pd is at most 0.5,
            // several ticks share one step (gran ticks, for example pd 0.1 gives 5). Otherwise
            // each tick is split into gran sub-steps (for example pd 2 gives 4).
            Action<int, double> calcDetail = delegate (int posTick, double zoom)
            {
                const double THRESHOLD = 0.5;
                double pd = tickToViewPosition(posTick + 1, zoom) - tickToViewPosition(posTick, zoom);
                if (pd <= THRESHOLD)
                {
                    detail = false;
                    gran = (Int32)Math.Ceiling(THRESHOLD / pd);
                }
                else
                {
                    detail = true;
                    gran = (Int32)Math.Ceiling(pd / THRESHOLD);
                }
            };

            // The buffer is built at the finest zoom. CreateWaveUI scales it down for the current
            // zoom.
            Double convZoom = vm.HorizontalZoomMaximum;

            // partWidth is the pixel width of the whole wave at maximum zoom, measured from
            // AbsPosition. CreateWaveUI divides by it to rescale.
            VSMAbsTick waveDuration = uiPart.GetWaveDuration();
            double partWidth = tickToViewPosition(uiPart.Part.AbsPosition.Tick + waveDuration.Tick, convZoom) - tickToViewPosition(uiPart.Part.AbsPosition.Tick, convZoom);

            // 変換後を保存するバッファ
            ConvertedWave convertedWave = new ConvertedWave(convZoom, partWidth);
            // One list of (max point, min point) pairs per channel, which CreateWaveUI indexes by
            // channel.
            for (int track = 0; track < uiPart.Channel; track++)
            {
                convertedWave.PointBuffer.Add(new List<Tuple<Point, Point>>());
            }

            // テンポを混ぜる
            List<Tuple<VSMAbsTick, long>> tickAndCycles = new List<Tuple<VSMAbsTick, long>>();
            foreach (var tempo in seq.Tempos)
            {
                VSMAbsTick tick = VSMAbsTick.Zero + tempo.RelPosition;
                // Only before the first entry is added: a part that starts at a negative tick
                // ahead of the first tempo gets an entry at its own start, so the walk below has a
                // tempo from the part's first tick.
                if (tickAndCycles.Count == 0
                    && part.AbsPosition < 0 && part.AbsPosition < tick)
                {
                    // リストが空のときにパートの開始位置が負ならばその位置のBPMを登録しておく
                    tickAndCycles.Add(Tuple.Create(part.AbsPosition, Math.Abs(millisecToViewPosition(seq.GetMillisecFromTick(part.AbsPosition, part.AbsPosition + 1)))));
                }
                tickAndCycles.Add(Tuple.Create(tick, millisecToViewPosition(seq.GetMillisecFromTick(tick, tick + 1))));
            }
            // Without any tempo there is no tick-to-sample rate, so no buffer is produced.
            if (tickAndCycles.Count == 0)
            {
                return;
            }

            // パート開始位置のテンポのインデックスを探す
            int currentIndex = -1;
            int previousIndex = -1;
            int nextIndex = -1;
            for (int i = 0; i < tickAndCycles.Count; i++)
            {
                if (tickAndCycles[i].Item1 < part.AbsPosition)
                {
                    previousIndex = i;
                }
                else if (part.AbsPosition < tickAndCycles[i].Item1)
                {
                    if (previousIndex == -1)
                    {
                        break;
                    }

                    currentIndex = previousIndex;
                    break;
                }
                else
                {
                    currentIndex = i;
                    break;
                }
            }
            if (currentIndex != -1)
            {
                nextIndex = ((currentIndex + 1) < tickAndCycles.Count) ? (currentIndex + 1) : -1;
            }

            // Walks ticks from the part start over the full length of the wave, not just the
            // visible region, so one buffer serves any later region change.
            int posTick = part.AbsPosition.Tick;
            int iterLimit = posTick + waveDuration.Tick;

            Int16 val_min = Int16.MaxValue;
            Int16 val_max = Int16.MinValue;
            // Sets detail and gran before the first step; they are recomputed only when a tempo
            // entry is crossed.
            calcDetail(posTick, convZoom);
            Point pt1 = new Point(), pt2 = new Point();
            while (posTick < iterLimit)
            {
                // Passing a tempo entry moves nextIndex on to the following entry and recomputes
                // detail and gran.
                if ((nextIndex != -1) && (tickAndCycles[nextIndex].Item1 <= posTick))
                {
                    nextIndex = ((nextIndex + 1) < tickAndCycles.Count) ? (nextIndex + 1) : -1;
                    calcDetail(posTick, convZoom);
                }

                // convertedWave.PointListに描画点を足していく
                if (detail)
                {
                    Int32 position = posTick;
                    if (part.AbsPosition.Tick <= position)
                    {
                        // Index in OptimizedWave of this tick's first sample, from the
                        // milliseconds elapsed between the part start and the tick.
                        long position2 = millisecToViewPosition(seq.GetMillisecFromTick(part.AbsPosition, new VSMAbsTick(position)));

                        // Sample count per tick taken from the last tempo entry at or before this
                        // tick. It stays 1 if none applies.
                        long reservedCycle = 1;
                        foreach (var element in tickAndCycles)
                        {
                            if (position < element.Item1.Tick)
                            {
                                break;
                            }

                            reservedCycle = element.Item2;
                        }

                        // Pixel span of this tick relative to the part start, which is then split
                        // into gran sub-steps.
                        double left = tickToViewPosition(posTick - part.AbsPosition.Tick, convZoom);
                        double right = tickToViewPosition(posTick - part.AbsPosition.Tick + 1, convZoom);

                        for (int track = 0; track < uiPart.Channel; track++)
                        {
                            for (int i = 0; i < gran; i++)
                            {
                                val_min = Int16.MaxValue;
                                val_max = Int16.MinValue;

                                // Sub-step i covers samples from position2 + reservedCycle*i/gran
                                // up to the next boundary, using integer division. For example,
                                // position2 2300, reservedCycle 23 and gran 4 give ranges starting
                                // at 2300, 2305, 2311 and 2317.
                                for (int j = (int)(position2 + (reservedCycle * i) / gran), j_limit = (int)(position2 + (reservedCycle * (i + 1)) / gran); j < j_limit; j++)
                                {
                                    // Stops at the end of the sample data, which a tick near the
                                    // wave end can run past.
                                    if (uiPart.OptimizedWave[track].Count <= j)
                                    {
                                        break;
                                    }

                                    if (uiPart.OptimizedWave[track][j] < val_min)
                                    {
                                        val_min = uiPart.OptimizedWave[track][j];
                                    }

                                    if (val_max < uiPart.OptimizedWave[track][j])
                                    {
                                        val_max = uiPart.OptimizedWave[track][j];
                                    }
                                }

                                // An empty range leaves min above max. The break then ends this
                                // channel's sub-steps for the tick, and the next channel is still
                                // processed.
                                if (val_max < val_min)
                                {
                                    break;
                                }

                                // X is truncated through Int32, so sub-pixel positions collapse.
                                pt1.X = pt2.X = (Int32)(left + (right - left) * i / gran);
                                // Y keeps raw sample units here; CreateWaveUI maps them to pixels.
                                pt1.Y = (double)val_max;
                                pt2.Y = (double)val_min;
                                convertedWave.PointBuffer[track].Add(Tuple.Create(pt1, pt2));
                            }
                        }
                    }
                    // Detail mode always advances one tick at a time.
                    ++posTick;
                }
                else
                {
                    // Normally a step spans gran ticks, but it is shortened so it ends at the next
                    // tempo entry. For example, posTick 1000, gran 5 and an entry at 1003 give a
                    // step of 3 ticks.
                    int localGran = 0;
                    if (nextIndex != -1)
                    {
                        localGran = (tickAndCycles[nextIndex].Item1 < (posTick + gran)) ? ((int)tickAndCycles[nextIndex].Item1 - posTick) : gran;
                    }
                    else
                    {
                        localGran = gran;
                    }

                    // Sample lookup never starts before the part start.
                    int localPosTick = Math.Max(posTick, part.AbsPosition.Tick);
                    int limitTick = posTick + localGran;
                    if (part.AbsPosition.Tick <= limitTick)
                    {
                        // Sample index for the step's first tick.
                        long position = millisecToViewPosition(seq.GetMillisecFromTick(part.AbsPosition, new VSMAbsTick(localPosTick)));

                        // Same rule as in detail mode: the sample count of the last tempo entry at
                        // or before the step start, or 1 if none applies.
                        long reservedCycle = 1;
                        foreach (var element in tickAndCycles)
                        {
                            if (localPosTick < element.Item1.Tick)
                            {
                                break;
                            }

                            reservedCycle = element.Item2;
                        }

                        // One vertical segment per step, at the step's left edge relative to the
                        // part start. It is not truncated to whole pixels as in detail mode.
                        pt1.X = pt2.X = tickToViewPosition(posTick - part.AbsPosition.Tick, convZoom);
                        for (int track = 0; track < uiPart.Channel; track++)
                        {
                            val_min = Int16.MaxValue;
                            val_max = Int16.MinValue;
                            // The min and max are taken over reservedCycle samples from position,
                            // one tick's worth of samples at that tempo.
                            for (int i = (int)position, i_limit = (int)(position + reservedCycle); i < i_limit; i++)
                            {
                                if (uiPart.OptimizedWave[track].Count <= i)
                                {
                                    break;
                                }

                                if (uiPart.OptimizedWave[track][i] < val_min)
                                {
                                    val_min = uiPart.OptimizedWave[track][i];
                                }

                                if (val_max < uiPart.OptimizedWave[track][i])
                                {
                                    val_max = uiPart.OptimizedWave[track][i];
                                }
                            }

                            // Here the break leaves the channel loop, so this channel and any
                            // later channel get no point for this step.
                            if (val_max < val_min)
                            {
                                break;
                            }

                            pt1.Y = (double)val_max;
                            pt2.Y = (double)val_min;
                            convertedWave.PointBuffer[track].Add(Tuple.Create(pt1, pt2));
                        }
                    }
                    // Advances by the possibly shortened step, so the next step starts exactly at
                    // any tempo entry that capped it.
                    posTick += localGran;
                }
            }
            // The single buffer is stored with its zoom and width, and CreateWaveUI picks it by
            // ZoomIndex.
            uiPart.ConvertedWaves.Add(convertedWave);
        }

        /// <summary>
        /// 対象となるPartの波形UIを作成する
        /// </summary>
        /// <param name="targetPart"></param>
        private void CreateWaveUI(WIVSMAudioPart targetPart)
        {
            // Existing chunks for the part are removed first, so repeated calls replace the
            // waveform instead of stacking copies.
            this.RemoveAudioWaveUI(targetPart);

            UIAudioPart uiPart = null;
            // The part's element is found on xAudioCanvas, so the part must have been inserted
            // there first.
            foreach (UIElement e in this.xAudioCanvas.Children)
            {
                UIAudioPart part = e as UIAudioPart;
                if (part != null)
                {
                    if (targetPart.Equals(part?.Part))
                    {
                        uiPart = part;
                        break;
                    }
                }
            }
            if (uiPart?.Part?.Parent is null)
            {
                return;
            }

            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm is null)
            {
                return;
            }

            WIVSMAudioTrack trackParent = uiPart.Part.Parent;
            // Uses the same selection-dependent stroke brush as
            // RedrawSelectChangedColorChangedPart, so recolouring matches what is built here.
            Brush waveBrush = uiPart.Part.IsSelected ? trackParent.GetSelectedStrokeBrush() : trackParent.GetUnselectedStrokeBrush();
            Pen wavePen = new Pen(waveBrush, 1.0);
            if (wavePen.CanFreeze)
            {
                wavePen.Freeze();
            }

            // The delegate replaces aw with a fresh chunk that has one empty point list per
            // channel. It is called once now and again after each full chunk is handed to the
            // canvas.
            UIAudioWave aw = new UIAudioWave();
            Action newUIAudioWaveObject = delegate ()
            {
                aw = new UIAudioWave
                {
                    VM = vm,
                    Part = uiPart.Part,
                    Channel = uiPart.Channel,
                    WaveBrush = waveBrush,
                    WavePen = wavePen
                };

                for (int i = 0; i < uiPart.Channel; i++)
                {
                    aw.Points.Add(new List<Tuple<Point, Point>>());
                }
            };
            newUIAudioWaveObject();

            List<List<Tuple<Point, Point>>> ptlist = null;
            double partWidth = 0;
            // Picks the first buffer whose zoom is at least the current slider zoom. With the
            // single maximum-zoom buffer, that is any zoom not above the maximum.
            for (int i = 0; i < uiPart.ConvertedWaves.Count; i++)
            {
                if (vm.SliderHorizontalZoom <= uiPart.ConvertedWaves[i].ZoomIndex)
                {
                    ptlist = uiPart.ConvertedWaves[i].PointBuffer;
                    partWidth = uiPart.ConvertedWaves[i].PartWidth;
                    break;
                }
            }

            // 最後まで合致するものが無かった時
            if (ptlist == null || ptlist.Count == 0)
            {
                return;
            }

            // 数が足りていない時
            foreach (var tr in ptlist)
            {
                if (tr.Count == 0)
                {
                    return;
                }
            }

            // Pixel columns bounding the visible region, from AbsBegin over the region length,
            // floored so they compare exactly with the floored point columns below.
            double left_border = Math.Floor(vm.CalcTickToViewPosition(uiPart.Part.AbsBegin.Tick));
            double right_border = Math.Floor(vm.CalcTickToViewPosition(uiPart.Part.AbsBegin.Tick + (uiPart.Part.Region.TickEnd - uiPart.Part.Region.TickBegin)));

            // Pixel position where the wave itself starts (AbsPosition), which can differ from the
            // visible start AbsBegin.
            double left = vm.CalcTickToViewPosition(uiPart.Part.AbsPosition.Tick);

            VSMAbsTick waveDuration = uiPart.GetWaveDuration();
            // Ratio of the wave's current width to its width at maximum zoom, used to rescale
            // buffer x values. For example, 500 px now and 2000 px at maximum gives 0.25, so
            // buffer x 800 lands 200 px after the wave start.
            double partWidthOld = (vm.CalcTickToViewPosition(uiPart.Part.AbsPosition.Tick + waveDuration.Tick) - left) / partWidth;

            double _pl = Math.Floor(vm.CalcTickToViewPosition(uiPart.Part.AbsPosition.Tick));
            // _this is the pixel column being accumulated. It starts at the first point's column.
            double _this = Math.Floor(_pl + ptlist[0][0].Item1.X * partWidthOld);

            // Height given to each channel, halved to get its centre line offset. For example,
            // DrawHeight 80 with two channels gives 20, centring channel 0 at 20 and channel 1 at
            // 60.
            double halfVal = this.DrawHeight / uiPart.Channel / 2;
            // Two slots cover the mono and stereo limit that LoadWave enforces. They start
            // inverted so the first sample always replaces them.
            MinMax[] minMaxs = new MinMax[2];

            for (int i = 0; i < uiPart.Channel; i++)
            {
                minMaxs[i].Min = 32767;
                minMaxs[i].Max = -32768;
            }

            // The point count of channel 0 drives the loop, and each index is processed for every
            // channel in turn.
            for (int j = 0; j < ptlist[0].Count; j++)
            {
                for (int i = 0; i < uiPart.Channel; i++)
                {
                    double pos = Math.Floor(_pl + ptlist[i][j].Item1.X * partWidthOld);
                    // Points left of the visible region are not drawn; only the current column is
                    // tracked.
                    if (pos < left_border)
                    {
                        _this = pos;
                        continue;
                    }

                    // The break leaves only the channel loop for this index; later indices are
                    // still visited and stop here too.
                    if (right_border < pos)
                    {
                        break;
                    }

                    // A point that maps left of the current column restarts the accumulation from
                    // this pair alone.
                    if (pos < _this)
                    {
                        // 小さいことはまだある
                        minMaxs[i].Min = ptlist[i][j].Item1.Y < ptlist[i][j].Item2.Y ? ptlist[i][j].Item1.Y : ptlist[i][j].Item2.Y;
                        minMaxs[i].Max = ptlist[i][j].Item1.Y < ptlist[i][j].Item2.Y ? ptlist[i][j].Item2.Y : ptlist[i][j].Item1.Y;
                    }
                    else if (_this == pos)
                    {
                        // Points in the same column widen that column's min and max, so several
                        // buffer points collapse into one vertical segment.
                        if (ptlist[i][j].Item1.Y < minMaxs[i].Min)
                        {
                            minMaxs[i].Min = ptlist[i][j].Item1.Y;
                        }

                        if (ptlist[i][j].Item2.Y < minMaxs[i].Min)
                        {
                            minMaxs[i].Min = ptlist[i][j].Item2.Y;
                        }

                        if (minMaxs[i].Max < ptlist[i][j].Item1.Y)
                        {
                            minMaxs[i].Max = ptlist[i][j].Item1.Y;
                        }

                        if (minMaxs[i].Max < ptlist[i][j].Item2.Y)
                        {
                            minMaxs[i].Max = ptlist[i][j].Item2.Y;
                        }
                    }
                    else
                    {
                        // A new column begins, so the previous column's min and max are emitted at
                        // _this. Max is scaled by 32767 and min by 32768, so full-scale samples
                        // reach exactly the channel's top and bottom. For example, with halfVal 20
                        // and offset 20, 32767 maps to 0 and -32768 maps to 40.
                        double vOffset = (halfVal + (halfVal * 2 * i));
                        double max = minMaxs[i].Max;
                        double min = minMaxs[i].Min;

                        Point pt1 = new Point(_this, (vOffset - (halfVal * max / 32767d)));
                        Point pt2 = new Point(_this, (vOffset - (halfVal * min / 32768d)));
                        aw.Points[i].Add(Tuple.Create(pt1, pt2));

                        // 1つのPolylineに最大で1000個までの点が登録可能
                        // これ以上点を増やそうとすると真っ白に描画されてしまうので、1000点毎に分割を行う
                        if (i == (uiPart.Channel - 1))
                        {
                            // The count is checked only on the last channel, after every channel
                            // has received its point for this column, so a chunk is split between
                            // columns. Canvas Left and Right are set to the x values of the
                            // chunk's first and last points.
                            if (aw.Points[i].Count > 1000)
                            {
                                Canvas.SetLeft(aw, aw.Points[i][0].Item1.X);
                                Canvas.SetTop(aw, 0);
                                Canvas.SetRight(aw, aw.Points[i][0].Item1.X + (aw.Points[i][aw.Points[i].Count - 1].Item1.X - aw.Points[i][0].Item1.X));
                                Canvas.SetBottom(aw, 1);

                                this.xWaveCanvas.AddElement(aw);

                                // Later points go into a new chunk; the finished one stays in the
                                // canvas.
                                newUIAudioWaveObject();
                            }

                            // The column advances only after the last channel, so all channels
                            // share the same column.
                            _this = pos;
                        }

                        // Starts the new column's accumulation from the current pair.
                        minMaxs[i].Min = ptlist[i][j].Item1.Y < ptlist[i][j].Item2.Y ? ptlist[i][j].Item1.Y : ptlist[i][j].Item2.Y;
                        minMaxs[i].Max = ptlist[i][j].Item1.Y < ptlist[i][j].Item2.Y ? ptlist[i][j].Item2.Y : ptlist[i][j].Item1.Y;
                    }
                }
            }

            // 残っている波形部分があれば最後に描画する
            if (aw.Points[0].Count != 0)
            {
                // The leftover chunk is placed with the same Left, Right and Bottom rules as the
                // full chunks.
                Canvas.SetLeft(aw, aw.Points[0][0].Item1.X);
                Canvas.SetTop(aw, 0);
                Canvas.SetRight(aw, aw.Points[0][0].Item1.X + (aw.Points[0][aw.Points[0].Count - 1].Item1.X - aw.Points[0][0].Item1.X));
                Canvas.SetBottom(aw, 1);

                this.xWaveCanvas.AddElement(aw);
            }

            // Runs only when the method gets this far; the early returns above skip it.
            vm.UpdateAudioWaveViewport();
        }

        /// <summary>
        /// Tracからpartを削除する
        /// </summary>
        /// <param name="part">削除したいAudioPart</param>
        private void RemovePart(WIVSMAudioPart part)
        {
            // Only the first matching element is removed, together with every wave chunk of its
            // part.
            foreach (UIElement e in this.xAudioCanvas.Children)
            {
                UIAudioPart uiPart = e as UIAudioPart;
                if (uiPart?.Part?.Equals(part) == true)
                {
                    this.RemoveAudioWaveUI(uiPart?.Part);
                    this.xAudioCanvas.Children.Remove(uiPart);
                    // The break is needed because the children collection was just modified and
                    // the foreach must not continue over it.
                    break;
                }
            }
        }

        /// <summary>
        /// 対象となるPartに関わる波形を削除する
        /// </summary>
        /// <param name="part"></param>
        private void RemoveAudioWaveUI(WIVSMAudioPart part)
        {
            if (part == null)
            {
                return;
            }

            // Walks backwards so that removing an element does not shift the unvisited indices;
            // every chunk of the part is removed.
            for (int i = this.xWaveCanvas.VirtualChildren.Count - 1; 0 <= i; i--)
            {
                UIAudioWave aw = this.xWaveCanvas.VirtualChildren[i] as UIAudioWave;
                // 削除対象の波形である場合、削除
                if (aw?.Part?.Equals(part) == true)
                {
                    this.xWaveCanvas.RemoveElement(aw);
                }
            }
        }

        /// <summary>
        /// Result of FindPart: the hit part element, null when nothing was hit, and whether the
        /// point lies within 5 units of its left or right edge.
        /// </summary>
        public struct FindPartArgs
        {
            /// <summary>
            /// Null when the hit test found no UIAudioPart.
            /// </summary>
            public UIAudioPart UIPart;
            /// <summary>
            /// Set only when an edge check was requested and the editor view model was present.
            /// </summary>
            public bool IsEdgeLeft;
            public bool IsEdgeRight;

            public FindPartArgs(UIAudioPart uiPart, bool isEdgeLeft, bool isEdgeRight)
            {
                this.UIPart = uiPart;
                this.IsEdgeLeft = isEdgeLeft;
                this.IsEdgeRight = isEdgeRight;
            }
        }

        /// <summary>
        /// Running min and max of raw sample values for the pixel column being built in
        /// CreateWaveUI, one per channel.
        /// </summary>
        private struct MinMax
        {
            /// <summary>
            /// Holds sample units from -32768 to 32767, not pixels; conversion happens when the
            /// column is emitted.
            /// </summary>
            public double Min;
            public double Max;
        }
    }
}
