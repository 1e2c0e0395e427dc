/*
 * Draws the ruler strip of the musical editor on five stacked canvases: measure numbers and beat
 * lines, the loop-range bar with its start and end markers, the active track's parts, and a
 * song-position head. All five canvases share one ScaleTransform. A zoom change first only
 * stretches that transform; a later ResetSequence or ZoomUpDownAll update recomputes element
 * positions from WidthPerTick and resets the scale to 1. On first load the view subscribes to the
 * view model's UpdateViewEvent, caches frozen brushes and pens, and registers mouse behaviors.
 * UpdateView then either rebuilds canvases from scratch (Draw*) or repositions the existing
 * elements (Redraw*), while FindObject and the PartResizeRectangle methods provide hit testing and
 * a resize preview.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Shapes;
using static Ralleria.VOCALOID.AudioEngine.VEC;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	/// <summary>
	/// MusicalRulerView.xaml の相互作用ロジック
	/// </summary>
	public partial class RulerView : ViewBase
	{
		/// <summary>
		/// Any value except exactly 1.0 is written straight into ScaleX, so a zoom of 2.0 doubles
		/// everything drawn on the five canvases without touching their children. ScaleX goes back
		/// to 1.0 only in UpdateView's ResetSequence/ZoomUpDownAll branch.
		/// </summary>
		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(RulerView), new PropertyMetadata(1.0, (d, e) =>
		{
			double value = (double)e.NewValue;
			if (value != 1.0)
			{
				(d as RulerView)._scaleTransform.ScaleX = value;
			}
		}));

		public double ViewCanvasHorizontalZoom
		{
			set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
		}

		/// <summary>
		/// The default of -1 ticks is only a starting value; each change moves the head through
		/// MoveSongPosition.
		/// </summary>
		public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(RulerView), new PropertyMetadata((VSMAbsTick)(-1), (d, e) =>
		{
			(d as RulerView).SongPositionPropertyChanged(e);
		}));

		public VSMAbsTick SongPosition
		{
			private get => (VSMAbsTick)GetValue(SongPositionProperty);
			set => SetValue(SongPositionProperty, value);
		}

		private const double _rulerHeight = 20.0;

		/// <summary>
		/// A measure narrower than this many pixels starts a run of measures that DrawBaseCanvas
		/// skips; see the trace there.
		/// </summary>
		private const double _minWidthToDisplayUIMeasure = 30.0;

		/// <summary>
		/// Shared by every canvas, so one ScaleX change zooms them together.
		/// </summary>
		private ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);

		/// <summary>
		/// Reused as the resize rectangle's Margin; only Left carries a position.
		/// </summary>
		private Thickness _thickness;

		/// <summary>
		/// Moves the song-position path sideways so its geometry never has to be rebuilt on
		/// playback.
		/// </summary>
		private TranslateTransform _songPosTranslate = new TranslateTransform(0.0, 0.0);

		private Brush _repeateMarkerNormalBrush;

		private Brush _repeateMarkerSelectedBrush;

		private Brush _repeateBarBrush;

		private Pen _beatLinePen;

		private Pen _measureLinePen;

		private Brush _brushMeasureNumberFont;

		private Path _pathSongPos = new Path();

		private Point[] _points = new Point[1];

		private const double _repeatMarkerWidth = 4.0;
		private const double _repeatMarkerHeight = 18.0;

		public RulerView()
		{
			InitializeComponent();

			xThumbCanvas.RenderTransform = _scaleTransform;
			xGuideCanvas.RenderTransform = _scaleTransform;
			xMarkerCanvas.RenderTransform = _scaleTransform;
			xTrackCanvas.RenderTransform = _scaleTransform;
			xBaseCanvas.RenderTransform = _scaleTransform;

			Loaded += new RoutedEventHandler(OnRulerViewLoaded);
		}

		private void OnRulerViewLoaded(object sender, RoutedEventArgs args)
		{
			MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
			if (vm != null)
			{
				// Subscribed only if the DataContext is already a MusicalEditorViewModel at the
				// first Loaded event; this handler detaches itself, so a later DataContext is
				// never subscribed.
				vm.UpdateViewEvent += UpdateView;
			}

			// Placeholder geometry until DrawSongPosition builds the arrow shape.
			_pathSongPos.Data = new LineGeometry();
			_pathSongPos.Style = FindResource("SongPositionStyle") as Style;
			_pathSongPos.RenderTransform = _songPosTranslate;
			_pathSongPos.Name = "SongPos";

			xGuideCanvas.Children.Add(_pathSongPos);

			AudioEngine audioEngine = App.AudioEngine;
			// A null engine falls into the else branch, which uses the VSTi brush for both the
			// normal and the selected marker.
			if (null != audioEngine && audioEngine.ConnectMode != eVEAudioEngineConnectMode.VST)
			{
				_repeateMarkerNormalBrush = FindResource("RepeatMarkerNormalBrush") as Brush;
				// CanFreeze is checked first because Freeze throws on an object that cannot be
				// frozen; a frozen brush is read-only.
				if (_repeateMarkerNormalBrush.CanFreeze)
				{
					_repeateMarkerNormalBrush.Freeze();
				}
				_repeateMarkerSelectedBrush = FindResource("RepeatMarkerSelectedBrush") as Brush;
				if (_repeateMarkerSelectedBrush.CanFreeze)
				{
					_repeateMarkerSelectedBrush.Freeze();
				}
			}
			else
			{
				_repeateMarkerNormalBrush = FindResource("RepeatMarkerVSTiBrush") as Brush;
				if (_repeateMarkerNormalBrush.CanFreeze)
				{
					_repeateMarkerNormalBrush.Freeze();
				}
				_repeateMarkerSelectedBrush = FindResource("RepeatMarkerVSTiBrush") as Brush;
				if (_repeateMarkerSelectedBrush.CanFreeze)
				{

					_repeateMarkerSelectedBrush.Freeze();
				}
			}
			_repeateBarBrush = FindResource("RepeatBarBrush") as Brush;
			if (_repeateBarBrush.CanFreeze) {
				_repeateBarBrush.Freeze();
			}

			_brushMeasureNumberFont = FindResource("RulerViewForegroundBrush") as Brush;
			if (_brushMeasureNumberFont.CanFreeze)
			{
				_brushMeasureNumberFont.Freeze();
			}

			_measureLinePen = new Pen(FindResource("RulerViewMeasureLineBrush") as Brush, 1.0);
			if (_measureLinePen.CanFreeze)
			{
				_measureLinePen.Freeze();
			}

			_beatLinePen = new Pen(FindResource("RulerViewBeatLineBrush") as Brush, 1.0);
			if (_beatLinePen.CanFreeze)
			{
				_beatLinePen.Freeze();
			}

			// ビヘイビアをコレクションに登録
			BehaviorCollection behaviors = Interaction.GetBehaviors(this);
			behaviors.Add(new RulerViewIdleBehavior());

			// The marker jump and move behaviors are added only when an engine exists and is not
			// in VST mode; with a null engine they are left out, yet the context menu stays
			// visible.
			if (null != audioEngine && audioEngine.ConnectMode != eVEAudioEngineConnectMode.VST)
			{
				behaviors.Add(new RulerViewStartEndMarkerJumpBehavior());
				behaviors.Add(new RulerViewStartEndMarkerMoveWaitBehavior());
				behaviors.Add(new RulerViewStartEndMarkerMoveBehavior());
			}
			behaviors.Add(new RulerViewPartResizeLeftWaitBehavior());
			behaviors.Add(new RulerViewPartResizeLeftBehavior());
			behaviors.Add(new RulerViewPartResizeRightWaitBehavior());
			behaviors.Add(new RulerViewPartResizeRightBehavior());
			behaviors.Add(new RulerViewSongPositionJumpBehavior());

			if (null != audioEngine && audioEngine.ConnectMode == eVEAudioEngineConnectMode.VST)
			{
				xContextMenu.Visibility = Visibility.Hidden;
			}

			// Removing the handler makes this setup run once, even if the control is unloaded and
			// loaded again.
			Loaded -= new RoutedEventHandler(OnRulerViewLoaded);
		}

		/// <summary>
		/// Result of FindObject: it sets either TargetMarker or TargetPart, never both, and the
		/// edge flags only together with a part.
		/// </summary>
		public struct FindObjectArgs
		{
			public UIPart TargetPart;

			public bool IsEdgeLeft;

			public bool IsEdgeRight;

			public UIRepeatMarker TargetMarker;

			public FindObjectArgs(UIPart uiPart, bool isEdgeLeft, bool isEdgeRight, UIRepeatMarker uiMarker)
			{
				TargetPart = uiPart;
				IsEdgeLeft = isEdgeLeft;
				IsEdgeRight = isEdgeRight;
				TargetMarker = uiMarker;
			}
		}

		/// <summary>
		/// Repeat markers are tested first, except in VST mode, and the first hit returns at once.
		/// Otherwise parts are scanned in canvas order, and the first part hit on its body or on an
		/// edge ends the scan.
		/// </summary>
		public FindObjectArgs FindObject(System.Windows.Point pt, bool isCheckEdge = false)
		{
			var result = new FindObjectArgs(null, false, false, null);
			var vm = DataContext as MusicalEditorViewModel;
			if (null == vm) return result;

			if (App.AudioEngine.ConnectMode != eVEAudioEngineConnectMode.VST)
			{
				foreach (var item in xMarkerCanvas.Children)
				{
					var uiMarker = item as UIRepeatMarker;
					if (null != uiMarker && uiMarker.IsHit(vm, pt))
					{
						result.TargetMarker = uiMarker;
						return result;
					}
				}
			}

			foreach (var item in xTrackCanvas.Children)
			{
				var uiPart = item as UIPart;
				if (uiPart != null && uiPart.Part != null)
				{
					if (uiPart.IsHit(vm, pt))
					{
						result.TargetPart = uiPart;
					}

					// Edges are tested even after a body hit, so a point near the left end reports
					// IsEdgeLeft. The left edge is checked before the right edge and wins if both
					// match.
					if (uiPart.IsHitEdge(vm, pt, true))
					{
						result.TargetPart = uiPart;
						result.IsEdgeLeft = true;
					}
					else if (uiPart.IsHitEdge(vm, pt, false))
					{
						result.TargetPart = uiPart;
						result.IsEdgeRight = true;
					}

					if (result.TargetPart != null)
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Shows the overlay from posTick's view position over the full ruler height. For example,
		/// a duration of 1920 ticks at 0.05 px per tick gives a width of 96 px.
		/// </summary>
		public void BeginPartResizeRectangle(WIVSMTrack track, int posTick, double duration)
		{
			var vm = DataContext as MusicalEditorViewModel;
			if (null == vm) return;

			_thickness.Left = vm.CalcTickToViewPosition(posTick);
			_thickness.Top = 0.0;
			_thickness.Right = 0.0;
			_thickness.Bottom = 0.0;
			xPartResizeRectangle.Fill = track.GetOverlayFillBrush();
			xPartResizeRectangle.Margin = _thickness;
			xPartResizeRectangle.Width = duration * vm.WidthPerTick;
			xPartResizeRectangle.Height = _rulerHeight;
			xPartResizeRectangle.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Does nothing unless the rectangle is visible, which is the case between
		/// BeginPartResizeRectangle and EndPartResizeRectangle. With the left handle, the new left
		/// follows the pointer but is pulled back to one quantize before the part's end. The width
		/// is the original duration minus the drag offset, never less than one quantize: duration
		/// 1920, drag from tick 1000 to tick 1480 gives an offset of 480 and a width of 1440 ticks.
		/// With the right handle, the width runs from the part's start to the pointer, never less
		/// than one quantize: start 960 and pointer 3000 give 2040 ticks.
		/// </summary>
		public void UpdatePartResizeRectangle(Point pt, Point ptStart, UIPart part, bool isLeft) {
			if (Visibility.Visible == xPartResizeRectangle.Visibility) {
				var vm = DataContext as MusicalEditorViewModel;
				if (vm == null) {
					return;
				}
				if (isLeft) {
					var posTick = vm.CalcViewPositionToTick(pt.X, false);
					if (part.Part.AbsEnd.Tick <= posTick) {
						posTick = part.Part.AbsEnd.Tick - vm.TickPerQuantize;
					}
					_thickness.Left = vm.CalcTickToViewPosition(posTick);
					_thickness.Top = 0.0;
					xPartResizeRectangle.Margin = _thickness;
					var tickOffsetLeft = vm.CalcViewPositionToTick(pt.X, false) - vm.CalcViewPositionToTick(ptStart.X, false);
					var duration = part.Part.Duration.Tick - tickOffsetLeft;
					if (duration < vm.TickPerQuantize) {
						duration = vm.TickPerQuantize;
					}
					xPartResizeRectangle.Width = duration * vm.WidthPerTick;
				} else {
					var tickOffsetRight = vm.CalcViewPositionToTick(pt.X, false) - part.Part.AbsPosition.Tick;
					if (tickOffsetRight < vm.TickPerQuantize) {
						tickOffsetRight = vm.TickPerQuantize;
					}
					xPartResizeRectangle.Width = tickOffsetRight * vm.WidthPerTick;
				}
			}
		}

		/// <summary>
		/// Hiding the rectangle also turns later UpdatePartResizeRectangle calls into no-ops.
		/// </summary>
		public void EndPartResizeRectangle()
		{
			xPartResizeRectangle.Width = 0.0;
			xPartResizeRectangle.Height = 0.0;
			xPartResizeRectangle.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// typeFlags is matched by exact value, not by bit tests, so a combined flag value matches
		/// no case and redraws nothing.
		/// </summary>
		private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.None)
			{
				return;
			}
			var vm = DataContext as MusicalEditorViewModel;
			if (vm == null) return;
			switch (typeFlags) {
			// A full rebuild of all three canvases plus the head geometry; the head's X offset is
			// not recomputed here.
			case UpdateViewTypeFlag.All:
				DrawBaseCanvas(vm);
				DrawMarkerCanvas(vm);
				DrawTrackCanvas(vm);
				DrawSongPosition();
				break;

			case UpdateViewTypeFlag.Tempo:
				DrawBaseCanvas(vm);
				DrawTrackCanvas(vm);
				DrawSongPosition();
				break;

			case UpdateViewTypeFlag.TimeSig:
				DrawBaseCanvas(vm);
				DrawTrackCanvas(vm);
				DrawSongPosition();
				break;

			// Rebuilds the measures, moves the existing markers and parts to positions derived
			// from the new WidthPerTick, then drops the temporary stretch. Resetting ScaleX last
			// prevents the zoom from being applied twice.
			case UpdateViewTypeFlag.ResetSequence:
			case UpdateViewTypeFlag.ZoomUpDownAll:
				DrawBaseCanvas(vm);
				RedrawMarkerCanvas(vm);
				RedrawTrackCanvas(vm);
				MoveSongPosition(vm);
				if (_scaleTransform.ScaleX != 1.0) {
					_scaleTransform.ScaleX = 1.0;
				}
				break;

			case UpdateViewTypeFlag.TrackColor:
				RedrawTrackCanvas(vm);
				break;

			case UpdateViewTypeFlag.MeasureOffset:
				DrawBaseCanvas(vm);
				break;

			case UpdateViewTypeFlag.RepeatMarker:
				RedrawMarkerCanvas(vm);
				break;

			case UpdateViewTypeFlag.TimeSigSectionInfos:
				DrawBaseCanvas(vm);
				break;

			// Reacts only to part notifications whose part belongs to the active track, and reads
			// observer without a null check. Insert and remove change single elements; a position
			// or duration change rebuilds the whole track canvas, once for each matching object.
			case UpdateViewTypeFlag.VocaloidEditMode: {
				if (null == vm.ActiveTrack) return;

				if (observer.ObjectsType == typeof(WIVSMMidiPart)) {
					// ないとは思うけど、一遍に多数消したりするかもしれないので、foreach とする
					foreach (object obj in observer.Objects) {
						var part = obj as WIVSMMidiPart;
						if (part != null && vm.ActiveTrack.Equals(part.Parent)) {
							switch (observer.NotifyType) {
							case VSMNotifyType.DidInsert:
								InsertPart(vm, part);
								break;

							case VSMNotifyType.DidRemove:
								RemovePart(vm, part);
								break;

							case VSMNotifyType.DidUpdatePos:
							case VSMNotifyType.DidUpdateDuration:
								DrawTrackCanvas(vm);
								break;
							}
						}
					}
				}
				}
				break;
			}
		}

		/// <summary>
		/// Walks bars from 0 until a bar's start tick passes the track editor's SongEnd. A bar
		/// without its own time signature keeps the previous one, starting from the sequence
		/// default.
		/// </summary>
		private void DrawBaseCanvas(MusicalEditorViewModel vm)
		{
			xBaseCanvas.Children.Clear();
			if (vm?.ActiveTrack == null || vm?.Sequence == null) {
				return;
			}
			TrackEditorViewModel trackVm = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
			if (trackVm == null) return;

			int measureOffset = Settings.Default.Application_MeasureOffset;
			VSMTimeSigEvent measureInfo = vm.Sequence.DefaultTimeSigValue;
			bool isHideBeatLine = false;
			double accWidth = 0.0;
			for (int f = 0; ; f++) {
				int fromTick = vm.Sequence.GetTickFromBar(f).Tick;
				if (fromTick > trackVm.SongEnd.Tick) {
					break;
				}
				WIVSMTimeSig timeSig = trackVm.GetTimeSigFromPosBar(f);
				measureInfo = timeSig != null ? timeSig.Value : measureInfo;
				// The measure width scales with the time signature; for example, MeasureWidth 80
				// in 3/4 gives 80 / 4 * 3 = 60 px.
				double x = vm.MeasureWidth / measureInfo.Denom * measureInfo.Numer;
				// Trace with 12 px measures: bar 0 is drawn with its beat lines hidden (acc 12),
				// bar 1 is skipped (acc 24), and bar 2 is skipped and resets the run (acc 36). Bar
				// 3 is drawn again, so only every third bar gets an element and a number.
				if (isHideBeatLine) {
					accWidth += x;
					if (accWidth >= _minWidthToDisplayUIMeasure) {
						isHideBeatLine = false;
						accWidth = 0.0;
					}
					continue;
				}
				if (x < _minWidthToDisplayUIMeasure) {
					accWidth = x;
					isHideBeatLine = true;
				}

				double left = fromTick * vm.WidthPerTick;
				double top = 0.0;
				// The number shown is the bar index plus the measure-offset setting plus 1; with
				// an offset of 0 the first bar reads "1".
				string txt = (f + measureOffset + 1).ToString();
				double fontSize = 10.0;
				Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
				FormattedText formattedNumber = new FormattedText(txt, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, _brushMeasureNumberFont);
				UIMeasureRuler uiMeasureRuler = new UIMeasureRuler
				{
					TimeSigValue = measureInfo,
					MeasureLinePen = _measureLinePen,
					BeatLinePen = _beatLinePen,
					IsHideBeatLine = isHideBeatLine,
					FormattedNumber = formattedNumber,
					Height = 17.0,
					Width = x,
					SnapsToDevicePixels = false
				};
				Canvas.SetLeft(uiMeasureRuler, left);
				Canvas.SetTop(uiMeasureRuler, top);
				xBaseCanvas.Children.Add(uiMeasureRuler);
			}
		}

		/// <summary>
		/// Discards every UIPart and creates a new one for each part of the active track.
		/// </summary>
		private void DrawTrackCanvas(MusicalEditorViewModel vm)
		{
			xTrackCanvas.Children.Clear();
			if (vm?.ActiveTrack == null) {
				return;
			}

			foreach (WIVSMMidiPart item in vm.ActiveTrack.Parts) {
				InsertPart(vm, item);
			}
		}

		/// <summary>
		/// Keeps the existing elements and recomputes their width and left edge from the Time and
		/// Length ticks stored on each one.
		/// </summary>
		private void RedrawTrackCanvas(MusicalEditorViewModel vm)
		{
			foreach (UIPart item in xTrackCanvas.Children.OfType<UIPart>())
			{
				// vm.WidthPerTick を考慮した大きさを計算する
				double width = item.Length * vm.WidthPerTick;
				// Shrinks each part by a tenth of its width, capped at 1 px, so it ends just
				// before the next tick position: 5 px becomes 4.5 px, and 40 px becomes 39 px.
				double x = Math.Min(width / 10, 1.0);
				double left = item.Time * vm.WidthPerTick;

				item.Width = width - x;

				Canvas.SetLeft(item, left);

				item.Background = item.Part.Parent?.GetSelectedFillBrush();

				item.InvalidateVisual();
			}
		}

		/// <summary>
		/// Time and Length are stored in ticks so that RedrawTrackCanvas can rescale the part later
		/// without reading the model again.
		/// </summary>
		private void InsertPart(MusicalEditorViewModel vm, WIVSMMidiPart part)
		{
			int refTick = part.AbsPosition.Tick;
			int durTick = part.Duration.Tick;
			// vm.WidthPerTick を考慮した大きさを計算する
			double left = refTick * vm.WidthPerTick;
			double width = durTick * vm.WidthPerTick;
			double x = Math.Min(width / 10, 1.0);

			UIPart ui = new UIPart
			{
				Part = part,
				Time = refTick,
				Length = durTick,
				Width = width - x,
				Height = _rulerHeight,
				Background = part.Parent.GetSelectedFillBrush(),
				SnapsToDevicePixels = false
			};
			Canvas.SetLeft(ui, left);
			Canvas.SetTop(ui, 0.0);

			xTrackCanvas.Children.Add(ui);
		}

		private void RemovePart(MusicalEditorViewModel vm, WIVSMMidiPart part)
		{
			if (null == vm || null == part) return;
			foreach (var item in xTrackCanvas.Children)
			{
				if (item is UIPart)
				{
					if (Equals(part, (item as UIPart)?.Part))
					{
						xTrackCanvas.Children.Remove(item as UIElement);
						// Breaking right after the removal is required, because continuing a
						// foreach over a collection that was just modified would throw.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Creates exactly three elements: the bar spanning the loop range, the start marker at
		/// TickBegin, and the end marker right-aligned inside TickEnd. Example: a range of 0–3840
		/// ticks at 0.05 px per tick gives a 192 px bar and an end marker at left 188. A top of 2
		/// plus a height of 18 fills the 20 px ruler.
		/// </summary>
		private void DrawMarkerCanvas(MusicalEditorViewModel vm)
		{
			xMarkerCanvas.Children.Clear();
			if (vm?.Sequence == null) {
				return;
			}
			VSMLoopRange loopRange = vm.Sequence.LoopRange;
			UIRepeatBar uiRepeatBar = new UIRepeatBar
			{
				IsRepeatPlayback = vm.IsRepeatPlayback,
				Time = loopRange.TickBegin,
				Length = loopRange.TickEnd - loopRange.TickBegin,
				Width = (loopRange.TickEnd - loopRange.TickBegin) * vm.WidthPerTick,
				Height = _repeatMarkerHeight,
				Background = _repeateBarBrush
			};
			double left = loopRange.TickBegin * vm.WidthPerTick;
			double top = 2.0;
			Canvas.SetLeft(uiRepeatBar, left);
			Canvas.SetTop(uiRepeatBar, top);
			xMarkerCanvas.Children.Add(uiRepeatBar);
			UIRepeatMarker uiRepeatMarker = new UIRepeatMarker
			{
				IsStartMarker = true,
				Time = loopRange.TickBegin,
				Width = 4.0,
				Height = _repeatMarkerHeight,
				Background = _repeateMarkerNormalBrush
			};
			double left2 = loopRange.TickBegin * vm.WidthPerTick;
			double top2 = 2.0;
			Canvas.SetLeft(uiRepeatMarker, left2);
			Canvas.SetTop(uiRepeatMarker, top2);
			xMarkerCanvas.Children.Add(uiRepeatMarker);
			UIRepeatMarker uiRepeatMarker2 = new UIRepeatMarker
			{
				IsStartMarker = false,
				Time = loopRange.TickEnd,
				Width = 4.0,
				Height = _repeatMarkerHeight,
				Background = _repeateMarkerNormalBrush
			};
			double left3 = loopRange.TickEnd * vm.WidthPerTick - 4.0;
			double top3 = 2.0;
			Canvas.SetLeft(uiRepeatMarker2, left3);
			Canvas.SetTop(uiRepeatMarker2, top3);
			xMarkerCanvas.Children.Add(uiRepeatMarker2);
		}

		/// <summary>
		/// Only moves the elements that DrawMarkerCanvas created, so it does nothing before the
		/// first full draw. When an element is missing, it returns early and leaves the later
		/// elements where they were.
		/// </summary>
		private void RedrawMarkerCanvas(MusicalEditorViewModel vm)
		{
			if (vm?.Sequence == null) {
				return;
			}
			VSMLoopRange loopRange = vm.Sequence.LoopRange;
			UIRepeatBar uiRepeatBar = xMarkerCanvas.Children.OfType<UIRepeatBar>().FirstOrDefault();
			if (uiRepeatBar == null) {
				return;
			}
			uiRepeatBar.IsRepeatPlayback = vm.IsRepeatPlayback;
			uiRepeatBar.Time = loopRange.TickBegin;
			uiRepeatBar.Length = loopRange.TickEnd - loopRange.TickBegin;
			uiRepeatBar.Width = (loopRange.TickEnd - loopRange.TickBegin) * vm.WidthPerTick;
			double left = loopRange.TickBegin * vm.WidthPerTick;
			double top = 2.0;
			Canvas.SetLeft(uiRepeatBar, left);
			Canvas.SetTop(uiRepeatBar, top);
			uiRepeatBar.InvalidateVisual();
			UIRepeatMarker uiRepeatMarker = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where(ui => ui.IsStartMarker).FirstOrDefault();
			if (uiRepeatMarker == null) {
				return;
			}
			uiRepeatMarker.Time = loopRange.TickBegin;
			double left2 = loopRange.TickBegin * vm.WidthPerTick;
			double top2 = 2.0;
			Canvas.SetLeft(uiRepeatMarker, left2);
			Canvas.SetTop(uiRepeatMarker, top2);
			uiRepeatMarker.InvalidateVisual();
			UIRepeatMarker uiRepeatMarker2 = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where(ui => !ui.IsStartMarker).FirstOrDefault();
			if (uiRepeatMarker2 == null) {
				return;
			}
			uiRepeatMarker2.Time = loopRange.TickEnd;
			double left3 = loopRange.TickEnd * vm.WidthPerTick - 4.0;
			double top3 = 2.0;
			Canvas.SetLeft(uiRepeatMarker2, left3);
			Canvas.SetTop(uiRepeatMarker2, top3);
			uiRepeatMarker2.InvalidateVisual();
		}

		private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
			if (null == vm) return;
			MoveSongPosition(vm);
		}

		/// <summary>
		/// Builds a vertical line from the bottom (y = 20) up to y ≈ 6.67, then a triangle whose
		/// top corners lie at x ≈ ±3.33. The invariant culture keeps '.' as the decimal separator,
		/// which Geometry.Parse requires.
		/// </summary>
		private void DrawSongPosition()
		{
			double height = _rulerHeight;
			double headHeight = height / 3.0;
			double headWidth = headHeight * 1.0;
			string pathDataString = string.Format(CultureInfo.InvariantCulture, "M {0},{1} L {2},{3} L {4},{5} L {6},{7} L {8},{9}", 0.0, height, 0.0, headHeight, 0.0 - headWidth / 2.0, 0, 0.0 + headWidth / 2.0, 0, 0.0, headHeight);
			_pathSongPos.Data = Geometry.Parse(pathDataString);
		}

		/// <summary>
		/// Converts ticks to pixels, so tick 1920 at 0.05 px per tick gives 96 px. The default of
		/// -1 gives a small negative offset.
		/// </summary>
		private void MoveSongPosition(MusicalEditorViewModel vm)
		{
			if (null == vm) return;
			_songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
		}
	}
}
