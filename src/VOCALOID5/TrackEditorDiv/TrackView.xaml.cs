/*
 * Code-behind of the track editor view. It keeps a vertical stack of lane controls in step with
 * the TrackEditorViewModel: each sequence track gets a track control, a volume lane and a panpot
 * lane. It also draws the song-position cursor and turns dragged wav files and media clips into
 * new parts. The Loaded handler connects the view model's update event to UpdateView, which
 * rebuilds, removes or reorders lanes and repaints parts. The hit-test and Find helpers map points
 * and rectangles to lanes, parts and break points for the behaviors that EditMode attaches. The
 * drag handlers share _vmmPart, _lengthPart and _thickness, and drops copy clip data into the
 * sequence inside a Transaction.
 */
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.WOR;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.MediaDiv;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using System;
using System.Linq;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	/// <summary>TrackViewのインタラクションロジック</summary>
	public partial class TrackView : TrackViewBase
	{
		/// <summary>依存プロパティ「ViewCanvasHorizontalZoom」</summary>
		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
				typeof(TrackView),
				new PropertyMetadata(
						1.0,
						new PropertyChangedCallback(
								(d, e) =>
								{
									// AddOwner attaches this metadata for TrackView, so the
									// callback receives a TrackView. The new zoom goes straight
									// into ScaleX of the transform that the constructor puts on
									// xGuideCanvas, which stretches the canvas only horizontally.
									// The default 1.0 raises no callback, so the transform keeps
									// its own starting value of 1.0.
									var ctrl = d as TrackView;
									ctrl._scaleTransformCanvas.ScaleX = (double)e.NewValue;
								})));

		/// <summary>依存プロパティ「EditMode」</summary>
		public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(
				"EditMode",
				typeof(EditMode),
				typeof(TrackView),
				new PropertyMetadata(
						EditMode.Idle,
						new PropertyChangedCallback(
								(d, e) =>
								{
									// A changed EditMode swaps the set of attached interaction
									// behaviors. The default Idle raises no callback, so a new
									// view starts without the behaviors that
									// EditModePropertyChanged installs.
									var ctrl = d as TrackView;
									ctrl.EditModePropertyChanged(e);
								})));

		/// <summary>依存プロパティ「SongPosition」</summary>
		public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(
				typeof(TrackView),
				new PropertyMetadata(
						(VSMAbsTick)(-1),
						new PropertyChangedCallback(
								(d, e) =>
								{
									// The default is tick -1. Each change moves the cursor through
									// SongPositionPropertyChanged, which does nothing until the
									// DataContext is a TrackEditorViewModel.
									var ctrl = d as TrackView;
									ctrl.SongPositionPropertyChanged(e);
								})));

		/// <summary>依存プロパティ「DividePartLine」</summary>
		public static readonly DependencyProperty DividePartLineProperty = DependencyProperty.Register(
				"DividePartLine",
				typeof(DividePartLineArgs),
				typeof(TrackView));

		/// <summary>プロパティ「ViewCanvasHorizontalZoom」</summary>
		public double ViewCanvasHorizontalZoom
		{
			set
			{
				// Only a setter is exposed, so outside code can write the zoom but cannot read it
				// back through this wrapper.
				SetValue(ViewCanvasHorizontalZoomProperty, value);
			}
		}

		/// <summary>プロパティ「EditMode」</summary>
		public EditMode EditMode
		{
			get { return (EditMode)GetValue(EditModeProperty); }
			set { SetValue(EditModeProperty, value); }
		}

		/// <summary>プロパティ「SongPosition」</summary>
		public VSMAbsTick SongPosition
		{
			// The getter is private: outside code can only push a position in, and
			// MoveSongPosition is the reader that turns it into a pixel offset.
			private get { return (VSMAbsTick)GetValue(SongPositionProperty); }
			set { SetValue(SongPositionProperty, value); }
		}

		/// <summary>プロパティ「DividePartLine」</summary>
		public DividePartLineArgs DividePartLine
		{
			set
			{
				// Every track control built by InsertTrackControls binds its DividePartLine to
				// this property with this view as the source, so one write here reaches all track
				// lanes at once.
				SetValue(DividePartLineProperty, value);
			}
		}

		/// <summary>矩形ビューの配置用余白</summary>
		private Thickness _thickness;

		/// <summary>トラックレーンの高さ定数</summary>
		private const double _trackLaneHeight = 50.0;

		#region TrackControl検索用構造体
		/// <summary>TrackControl検索用構造体</summary>
		public struct FindTrackControlArgs
		{
			/// <summary>TrackControlLaneControlBase</summary>
			public TrackControlLaneControlBase TrackControl;

			/// <summary>Viewの内部かどうか</summary>
			public bool IsInsideView;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="trackControl">TrackControlLaneControlBase</param>
			/// <param name="isInsideView">Viewの内部かどうか</param>
			public FindTrackControlArgs(TrackControlLaneControlBase trackControl, bool isInsideView)
			{
				TrackControl = trackControl;
				IsInsideView = isInsideView;
			}
		}
		#endregion

		#region パブリックプロパティ
		/// <summary>トラックレーンの高さ定数</summary>
		public double OutsideTrackLaneHeight
		{
			// Exposes the fixed 50-unit row height used below the last track. GetTrackIndex
			// divides by it to number rows past the existing tracks, and a drag preview for a drop
			// off the lanes is this tall.
			get { return _trackLaneHeight; }
		}
		#endregion

		#region プロテクト変数
		/// <summary>ペンシルツールのサムネイル描画用ブラシ</summary>
		protected Brush _brushPencilToolThumbnail;

		/// <summary>ペンシルツールのサムネイル描画用ペン</summary>
		protected Pen _penPencilToolThumbnail;
		#endregion

		#region プライベート変数
		/// <summary>拡大・縮小変換</summary>
		private ScaleTransform _scaleTransformCanvas = new ScaleTransform(1.0, 1.0);

		/// <summary>再生カーソル移動変換</summary>
		private TranslateTransform _songPosTranslate = new TranslateTransform(0.0, 0.0);

		/// <summary>再生カーソル</summary>
		private Path _pathSongPos = new Path();

		/// <summary>VMMパート</summary>
		private MidiPart _vmmPart;

		/// <summary>パートの長さ</summary>
		private int _lengthPart;
		#endregion

		#region 初期化処理
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TrackView()
		{
			// InitializeComponent must run first so the x-named elements exist. The
			// horizontal-zoom callback only edits ScaleX on this same transform instance, so the
			// canvas follows the zoom.
			InitializeComponent();
			xGuideCanvas.RenderTransform = _scaleTransformCanvas;

			// コンテキストメニュー座標の初期値セット
			var binding = new Binding("ContextMenuPlacementRectangle");
			// The source is this view rather than the DataContext, so the path resolves against
			// the view's ContextMenuPlacementRectangle. OneWay means the menu only reads it.
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, binding);

			// Setup that needs the DataContext and resources is deferred to Loaded, and the
			// handler removes itself once that setup completes.
			Loaded += OnTrackViewLoaded;
		}

		/// <summary>
		/// TrackViewの初期化完了イベント
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">イベント引数</param>
		private void OnTrackViewLoaded(object sender, RoutedEventArgs args)
		{
			// Returning here leaves the Loaded handler attached, so a later Loaded retries once a
			// TrackEditorViewModel is the DataContext.
			var vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// マージンはスクロールと同じ表示領域を与える
			xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0.0, 0.0, 0.0);

			// 再生カーソル座標の初期化
			_pathSongPos.Data = new LineGeometry();
			// The cursor path starts with an empty line. DrawSongPosition gives it the canvas
			// height on each size change, and MoveSongPosition only shifts _songPosTranslate, so
			// the length and the position are kept up separately.
			_pathSongPos.Style = FindResource("SongPositionStyle") as Style;
			_pathSongPos.RenderTransform = _songPosTranslate;
			_pathSongPos.Name = "SongPos";
			xGuideCanvas.Children.Add(_pathSongPos);

			// パートリネームコマンドの初期化
			vm.PartRenameCommand.Set(
				parameter =>
				{
					// Rename is offered only when exactly one part is selected. A null sequence or
					// a null selection list counts as zero through the ?? 0.
					return (vm.Sequence?.SelectedParts?.Count ?? 0) == 1;
				},
				parameter =>
				{
					// The execute body repeats the check because the command can be executed
					// without CanExecute having been asked first.
					if ((vm.Sequence?.SelectedParts?.Count ?? 0) != 1)
					{
						return;
					}

					var part = vm.Sequence.SelectedParts[0];
					// Without the text box nothing is shown. Otherwise its margin is set from the
					// part's start and from the stacked height of the tracks above it.
					if (xRenamePartTextBox == null)
					{
						return;
					}

					// テキストボックスの座標セット
					double x = part.AbsPosition.Tick * vm.WidthPerTick;
					// x is the start tick times pixels per tick, e.g. tick 1920 at 0.05 gives 96.
					// y adds, for every track above the part's own track, the unfolded track,
					// panpot and volume lane heights, each scaled by SliderVerticalZoom. Two such
					// tracks of 60, 40 and 40 at zoom 1.5 give 2 × 140 × 1.5 = 420.
					double y = 0.0;
					foreach (var track in vm.Sequence.Tracks)
					{
						// Stopping at the part's parent track leaves y at that track's top. If no
						// track matches, y becomes the height of all tracks.
						if (track.Equals(part.Parent))
						{
							break;
						}
						if (!track.IsFoldedTrackLane)
						{
							y += track.HeightTrackLane * vm.SliderVerticalZoom;
						}
						if (!track.IsFoldedPanpotLane)
						{
							y += track.HeightPanpotLane * vm.SliderVerticalZoom;
						}
						if (!track.IsFoldedVolumeLane)
						{
							y += track.HeightVolumeLane * vm.SliderVerticalZoom;
						}
					}
					xRenamePartTextBox.Margin = new Thickness(x, y, 0.0, 0.0);

					// テキストボックスの表示初期化
					xRenamePartTextBox.Part = part;
					xRenamePartTextBox.Text = part.Name;
					xRenamePartTextBox.Visibility = Visibility.Visible;
					// Focus moves into the box so the user can type the new name at once.
					xRenamePartTextBox.Focus();
				});

			// From here on, view-model update notifications reach UpdateView, which builds and
			// maintains the lane stack.
			vm.UpdateViewEvent += UpdateView;

			// ペンシルツールのサムネイル描画用ブラシを作成
			_brushPencilToolThumbnail = FindResource("MasterVolumeThumbFillBrush") as Brush;
			// Freezing makes the brush immutable, so this single instance can serve as the
			// background of every break-point thumbnail that BeginMove creates.
			if (_brushPencilToolThumbnail.CanFreeze)
			{
				_brushPencilToolThumbnail.Freeze();
			}
			// The pen wraps the same frozen brush at width 1 and is frozen too.
			_penPencilToolThumbnail = new Pen(_brushPencilToolThumbnail, 1.0);
			if (_penPencilToolThumbnail.CanFreeze)
			{
				_penPencilToolThumbnail.Freeze();
			}

			// 初期化処理を外す
			Loaded -= OnTrackViewLoaded;
		}
		#endregion

		#region ビューイベント
		/// <summary>
		/// TrackControlサイズ変更イベント
		/// </summary>
		private void OnTrackViewSizeChanged(object sender, SizeChangedEventArgs args)
		{
			// Only the cursor's length depends on the view size. It is redrawn to the guide
			// canvas's current ActualHeight, while its horizontal offset is left to
			// MoveSongPosition.
			DrawSongPosition();
		}
		#endregion

		#region 取得
		/// <summary>
		/// TrackControl検索
		/// </summary>
		/// <param name="track">VSMトラック</param>
		/// <returns>見つかった場合は、TrackControlBase、見つからなかった場合は、null</returns>
		public TrackControlBase FindTrackControl(WIVSMTrack track)
		{
			// Scans the stack panel children in order and returns the first TrackControlBase whose
			// Track equals the argument. Volume and panpot lanes fail the type test and are
			// skipped, and null means no track control matched.
			TrackControlBase trackControl = null;
			foreach (var item in xTrackStackPanel.Children)
			{
				var child = item as TrackControlBase;
				if (child != null)
				{
					if (child.Track.Equals(track))
					{
						trackControl = child;
						break;
					}
				}
			}
			return trackControl;
		}

		/// <summary>
		/// TrackControl検索
		/// </summary>
		/// <param name="part">VSMパート</param>
		/// <returns>見つかった場合は、TrackControlBase、見つからなかった場合は、null</returns>
		public TrackControlBase FindTrackControl(WIVSMPart part)
		{
			// Same scan, keyed by the part's parent track; a null part makes each track be
			// compared with null.
			TrackControlBase trackControl = null;
			foreach (var item in xTrackStackPanel.Children)
			{
				var child = item as TrackControlBase;
				if (child != null)
				{
					if (child.Track.Equals(part?.Parent))
					{
						trackControl = child;
						break;
					}
				}
			}
			return trackControl;
		}

		/// <summary>
		/// VolumeLaneControl検索
		/// </summary>
		/// <param name="track">VSMトラック</param>
		/// <returns>見つかった場合は、VolumeLaneControl、見つからなかった場合は、null</returns>
		public VolumeLaneControl FindVolumeLaneControl(WIVSMTrack track)
		{
			// Returns the first VolumeLaneControl whose Track equals the argument, or null.
			VolumeLaneControl volumeLaneControl = null;
			foreach (var item in xTrackStackPanel.Children)
			{
				var child = item as VolumeLaneControl;
				if (child != null)
				{
					if (child.Track.Equals(track))
					{
						volumeLaneControl = child;
						break;
					}
				}
			}
			return volumeLaneControl;
		}

		/// <summary>
		/// PanpotLaneControl検索
		/// </summary>
		/// <param name="track">VSMトラック</param>
		/// <returns>見つかった場合は、PanpotLaneControl、見つからなかった場合は、null</returns>
		public PanpotLaneControl FindPanpotLaneControl(WIVSMTrack track)
		{
			// Same lookup for the panpot lane of the track.
			PanpotLaneControl panpotLaneControl = null;
			foreach (var item in xTrackStackPanel.Children)
			{
				var child = item as PanpotLaneControl;
				if (child != null)
				{
					if (child.Track.Equals(track))
					{
						panpotLaneControl = child;
						break;
					}
				}
			}
			return panpotLaneControl;
		}

		/// <summary>
		/// 座標からTrackControl検索
		/// </summary>
		/// <param name="pt">座標</param>
		/// <returns>見つかった場合は、TrackControlBase
		///				 見つからなかった場合は、null</returns>
		public FindTrackControlArgs FindTrackControl(Point pt)
		{
			// args is a struct, but as a captured local it lives in the lambda's closure, so the
			// filter's writes are what the method returns. A point hit test descends only into
			// visuals whose bounds contain pt. An exact StackPanel marks the point as inside the
			// view, and the four lane types record themselves and stop the descent.
			var args = new FindTrackControlArgs(null, false);
			VisualTreeHelper.HitTest(
					xTrackStackPanel,
					o =>
					{
						if (o.GetType() == typeof(StackPanel))
						{
							// TrackViewの中にいる
							args.IsInsideView = true;
							// ContinueSkipSelf lets the panel's children be tested without
							// reporting the panel itself.
							return HitTestFilterBehavior.ContinueSkipSelf;
						}
						if (o.GetType() == typeof(MIDITrackControl))
						{
							args.TrackControl = o as TrackControlLaneControlBase;
							// The lane's own children are skipped because the lane already answers
							// the query, and its parts and break points need no visiting.
							return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
						}
						if (o.GetType() == typeof(AudioTrackControl))
						{
							args.TrackControl = o as TrackControlLaneControlBase;
							return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
						}
						if (o.GetType() == typeof(VolumeLaneControl))
						{
							args.TrackControl = o as TrackControlLaneControlBase;
							return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
						}
						if (o.GetType() == typeof(PanpotLaneControl))
						{
							args.TrackControl = o as TrackControlLaneControlBase;
							return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
						}
						// Every other visual is skipped together with its children, so no visual
						// is ever handed to the result callback; the answer comes entirely from
						// the filter.
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
					},
					r =>
					{
						return HitTestResultBehavior.Stop;
					},
					new PointHitTestParameters(pt));
			return args;
		}

		/// <summary>
		/// 当たり判定に掛かったコントロールを抽出する
		/// </summary>
		/// <param name="rc">四角形</param>
		/// <returns>当たり判定に掛かったコントロールのリスト</returns>
		public List<Control> FindUIControls(Rect rc)
		{
			// Geometry hit test with a rectangle in xTrackStackPanel coordinates. UIMIDIPart,
			// UIAudioPart and UIBreakPoint are tested themselves but not their children. Every
			// other visual only passes the test on to its children, so only those three types can
			// reach the result callback.
			var hitCtrls = new List<Control>();
			VisualTreeHelper.HitTest(
					xTrackStackPanel,
					o =>
					{
						if (o.GetType() == typeof(UIMIDIPart))
						{
							return HitTestFilterBehavior.ContinueSkipChildren;
						}
						if (o.GetType() == typeof(UIAudioPart))
						{
							return HitTestFilterBehavior.ContinueSkipChildren;
						}
						if (o.GetType() == typeof(UIBreakPoint))
						{
							return HitTestFilterBehavior.ContinueSkipChildren;
						}
						return HitTestFilterBehavior.ContinueSkipSelf;
					},
					r =>
					{
						var control = r.VisualHit as Control;
						if (control != null)
						{
							hitCtrls.Add(control);
						}
						// Continue keeps collecting every intersecting control instead of stopping
						// at the first one.
						return HitTestResultBehavior.Continue;
					},
					new GeometryHitTestParameters(new RectangleGeometry(rc)));
			return hitCtrls;
		}

		/// <summary>
		/// Y座標からトラックのインデックスを求める
		/// </summary>
		/// <param name="ptY">Y座標</param>
		/// <returns>トラックのインデックス</returns>
		public int GetTrackIndex(double ptY)
		{
			// Returns -1 when there are no children, the Y is negative, or there is no sequence. A
			// Y inside a lane maps to the index of that lane's track, so a volume or panpot lane
			// gives its owner's index.
			if (xTrackStackPanel.Children.Count <= 0)
			{
				return -1;
			}
			if (ptY < 0)
			{
				return -1;
			}

			var vm = DataContext as TrackEditorViewModel;
			if (vm?.Sequence == null)
			{
				return -1;
			}

			// The lookup uses X 0, so only the vertical position decides the lane.
			FindTrackControlArgs args = FindTrackControl(new Point(0, ptY));
			if (args.TrackControl != null)
			{
				// コントロール内部の場合
				return (int)vm.Sequence.IndexOf(args.TrackControl.Track);
			}

			// コントロール外部の場合
			var ctrl = xTrackStackPanel.Children.OfType<TrackControlLaneControlBase>().LastOrDefault();
			// Below the lanes, the last lane control in the panel marks where the existing tracks
			// end. The trailing margin Border is not a lane, so it is not picked.
			if (ctrl == null)
			{
				return -1;
			}
			// The lane's top relative to the panel comes from the difference of the two screen
			// positions, scaled by App.DpiScaleFactor.Y. Its ActualHeight is then added to get the
			// bottom of the lanes.
			Point ptCanvas = (Point)(ctrl.PointToScreen(new Point(0, 0)) - xTrackStackPanel.PointToScreen(new Point(0, 0)));
			double laneHeightArea = (ptCanvas.Y * App.DpiScaleFactor.Y) + ctrl.ActualHeight;
			// Rows of 50 units below that bottom continue counting from the track count. With 3
			// tracks and the bottom at 600, Y 620 gives 0 + 3 = 3 and Y 660 gives 1 + 3 = 4. The
			// cast truncates toward zero, so a Y up to 50 units above the bottom also gives 3.
			return (int)((ptY - laneHeightArea) / _trackLaneHeight) + (int)vm.Sequence.NumTrack;
		}

		/// <summary>
		/// 指定の四角形の中にあるブレークポイントのリストを返す
		/// </summary>
		/// <param name="rc">四角形</param>
		/// <returns>ブレークポイントのリスト</returns>
		public List<UIBreakPoint> FindUIBreakPoints(Rect rc)
		{
			// Collects the break points of volume and panpot lanes whose box intersects rc.
			// Break-point times are ticks and lane tops are pixels, so rc's X and width are
			// converted to ticks while its Y and height stay in pixels.
			var hitBreakPoints = new List<UIBreakPoint>();

			var vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return hitBreakPoints;
			}

			//_trackStackPanel.Childrenが持つ座標を使用して検索するので、Tickに変換する必要がある
			rc.X = vm.CalcViewPositionToTick(rc.X, true);
			rc.Width = vm.CalcViewPositionToTick(rc.Width, true);

			// lanePos is the top of the lane being visited, accumulated from the heights of the
			// children before it.
			double lanePos = 0.0;
			Rect bpRect = new Rect();
			foreach (var item in xTrackStackPanel.Children)
			{
				if (item is TrackControlBase)
				{
					var trackControl = item as TrackControlBase;
					lanePos += trackControl?.ActualHeight ?? 0.0;
				}
				else if (item is VolumeLaneControl)
				{
					var volumeLaneControl = item as VolumeLaneControl;
					// A lane with zero ActualHeight takes no space, so its break points are not
					// tested and nothing is added to lanePos.
					if ((volumeLaneControl?.ActualHeight ?? 0.0) != 0)
					{
						var listBreakPoints = volumeLaneControl.xBreakPointCanvas?.VirtualChildren;
						if (listBreakPoints != null)
						{
							for (int i = 0; i < listBreakPoints.Count; i++)
							{
								var breakPoint = listBreakPoints[i] as UIBreakPoint;
								// Each box is centred on the break point's time: half of its pixel
								// width, converted to ticks, is subtracted from Time.
								int ticks = vm.CalcViewPositionToTick(breakPoint.ActualWidth, true);
								bpRect.X = breakPoint.Time - (ticks / 2);
								// Y places the value within the lane with the maximum at the top.
								// Lane height 100, range 0 to 200 and value 50 give 100 - 100 /
								// 200 × 50 = 75 below the lane top. Half the marker height (10 /
								// 2) is taken off to centre it, so with lanePos 300 the box starts
								// at 370.
								bpRect.Y = lanePos + (volumeLaneControl.ActualHeight -
														( volumeLaneControl.ActualHeight / (breakPoint.Maximum - breakPoint.Minimum) * (breakPoint.Value - breakPoint.Minimum)))
														- (breakPoint.ActualHeight / 2.0);
								bpRect.Width = ticks;
								bpRect.Height = breakPoint.ActualHeight;
								if (rc.IntersectsWith(bpRect))
								{
									hitBreakPoints.Add(breakPoint);
								}
							}
							// The lane's height is added only after its break points are tested,
							// so the next lane starts below it.
							lanePos += volumeLaneControl.ActualHeight;
						}
					}
				}
				else if (item is PanpotLaneControl)
				{
					var panpotLaneControl = item as PanpotLaneControl;
					// Panpot lanes use the same box computation as volume lanes.
					if ((panpotLaneControl?.ActualHeight ?? 0.0) != 0)
					{
						var listBreakPoints = panpotLaneControl?.xBreakPointCanvas?.VirtualChildren;
						if (listBreakPoints != null)
						{
							for (int i = 0; i < listBreakPoints.Count; i++)
							{
								var breakPoint = listBreakPoints[i] as UIBreakPoint;
								int ticks = vm.CalcViewPositionToTick(breakPoint.ActualWidth, true);
								bpRect.X = breakPoint.Time - (ticks / 2);
								bpRect.Y = lanePos + (panpotLaneControl.ActualHeight -
														(panpotLaneControl.ActualHeight / (breakPoint.Maximum - breakPoint.Minimum) * (breakPoint.Value - breakPoint.Minimum)))
														- (breakPoint.ActualHeight / 2.0);
								bpRect.Width = ticks;
								bpRect.Height = breakPoint.ActualHeight;
								if (rc.IntersectsWith(bpRect))
								{
									hitBreakPoints.Add(breakPoint);
								}
							}
							lanePos += panpotLaneControl.ActualHeight;
						}
					}
				}
			}
			return hitBreakPoints;
		}
		#endregion

		#region プロテクト関数
		/// <summary>
		/// View更新処理
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="typeFlags">更新フラグ</param>
		/// <param name="observer">通知</param>
		/// <param name="addition">追加情報</param>
		protected override void UpdateView(
				object sender,
				UpdateViewTypeFlag typeFlags,
				UpdateObserverNotifyEventArgs observer = null,
				object addition = null)
		{
			// 指定無し
			if (typeFlags == UpdateViewTypeFlag.None)
			{
				// typeFlags is compared with == in every branch, so only one exact value selects a
				// branch and any other value does nothing.
				return;
			}

			TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			#region シーケンス系通知処理
			// A whole-sequence notification discards and rebuilds every lane, then restores the
			// scroll offsets and re-runs OptimizeHorizontalZoomIndexMinimum.
			if (typeFlags == UpdateViewTypeFlag.Sequence)
			{
				// トラックStackPanel作り直し
				BuildTrackStackPanel(vm);

				//スクロールに飛ばされないよう元に戻す。
				if (0 < HorizontalOffset)
				{
					HorizontalDirectScroll = 0;
					HorizontalDirectScroll = -HorizontalOffset;
				}
				if (0 < VerticalOffset)
				{
					VerticalDirectScroll = 0;
					VerticalDirectScroll = -VerticalOffset;
				}
				vm.OptimizeHorizontalZoomIndexMinimum();
				return;
			}
			#endregion

			#region 拡大・縮小系通知処理
			// A horizontal zoom changes pixels per tick, so the cursor offset is recomputed from
			// SongPosition.
			if (typeFlags == UpdateViewTypeFlag.HorizontalZoomed)
			{
				// 再生カーソル移動
				MoveSongPosition(vm);
				return;
			}
			#endregion

			#region トラック・パートレイヤ系通知処理
			// observer is read without a null check in this branch, so a Model notification must
			// carry one. Track removals and reorders are applied to the lanes, and track
			// insertions need no work here.
			if (typeFlags == UpdateViewTypeFlag.Model)
			{
				// MIDIトラック・Audioトラック
				if ((observer.ObjectsType == typeof(WIVSMMidiTrack)) || (observer.ObjectsType == typeof(WIVSMAudioTrack)))
				{
					// トラックの通知
					switch (observer.NotifyType)
					{
					case VSMNotifyType.DidInsert:
						break;
					case VSMNotifyType.DidRemove:
						// 指定のトラックを削除
						var remoteTracks = observer?.Objects?.ConvertAll(obj => obj as WIVSMTrack);
						// ConvertAll turns each notified object into a WIVSMTrack with as, so an
						// object of another type becomes a null entry.
						RemoveTrackControls(vm, remoteTracks);
						break;
					case VSMNotifyType.DidUpdatePos:
						// トラックの並び替え
						SortTrackControls(vm);
						// A track position change means the track order changed, so the lanes are
						// re-stacked in sequence order.
						break;
					}
				}
				// MIDIパート・Audioパート
				else if (((observer.ObjectsType == typeof(WIVSMMidiPart)) || (observer.ObjectsType == typeof(WIVSMAudioPart))))
				{
					// パートの通知
					if ((observer.NotifyType == VSMNotifyType.DidInsert) ||
						(observer.NotifyType == VSMNotifyType.DidUpdateDuration) ||
						(observer.NotifyType == VSMNotifyType.DidUpdatePos))
					{
						// Only part insertions, duration changes and moves re-run
						// OptimizeHorizontalZoomIndexMinimum; other part notifications are ignored
						// here.
						vm.OptimizeHorizontalZoomIndexMinimum();
					}
				}
				return;
			}
			#endregion

			#region パートセレクト系通知処理
			if (typeFlags == UpdateViewTypeFlag.PartSelection)
			{
				// 全パーツ再描画(選択状態をパーツ色へ反映する為)
				RedrawAllParts();
				return;
			}
			#endregion

			#region すべてのパラメータセレクト系通知処理
			if (typeFlags == UpdateViewTypeFlag.AllParameterSelection)
			{
				// 全パーツ再描画(選択状態をパーツ色へ反映する為)
				RedrawAllParts();
				return;
			}
			#endregion
		}

		/// <summary>
		/// TrackStackPanelをビルド(全作り直し)
		/// </summary>
		/// <param name="vm">ViewModel</param>
		private void BuildTrackStackPanel(TrackEditorViewModel vm)
		{
			// トラックビューが持っている子供をビュー内容を消去し新たに作成する
			// この時、Track、Volume、Panpotの順で処理する
			#region トラックビュー子供からView内容を消去
			foreach (UIElement item in xTrackStackPanel.Children)
			{
				// Each lane is detached before the panel is cleared: its Track is set to null and
				// its update-event subscription is removed. Bindings are cleared on every child,
				// the margin Border included.
				var lane = item as TrackControlLaneControlBase;
				if (lane != null)
				{
					// Viewの通知イベントを外す
					lane.Track = null;
					lane.RemoveUpdateViewEvent();
				}

				// レーンコントロールのバインディングを外す
				BindingOperations.ClearAllBindings(item);
			}

			// トラックビューが持っている子供をすべて削除
			xTrackStackPanel.Children.Clear();
			#endregion

			#region シーケンスが持っているトラックで、View内容を作る。
			// With no sequence, InsertTrackControls returns at once and the panel holds only the
			// Border added next.
			InsertTrackControls(vm, vm?.Sequence?.Tracks);
			#endregion

			#region 背景ビューの下余白を作る
			var bBorder = new Border();
			bBorder.Style = FindResource("TrackEditorViewBttomMarginStyle") as Style;
			xTrackStackPanel.Children.Add(bBorder);
			#endregion
		}

		/// <summary>
		/// トラックStakePanelにトラックを追加する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		/// <param name="insertTracks">挿入するトラック</param>
		public void InsertTrackControls(TrackEditorViewModel vm, List<WIVSMTrack> insertTracks)
		{
			// Without a sequence or a list nothing is built. New lanes are appended after the
			// existing ones, so SortTrackControls runs at the end to put them in sequence order.
			// Inserting C between A and B first yields lanes A, B, C and then A, C, B.
			if (vm?.Sequence == null || insertTracks == null)
			{
				return;
			}

			// Walking the sequence and matching each track against insertTracks builds only tracks
			// present in both, in sequence order. A listed track that is absent from the sequence
			// is ignored.
			foreach (var track in vm.Sequence.Tracks)
			{
				foreach (var insertTrack in insertTracks)
				{
					if (track.Equals(insertTrack))
					{
						// バインディングレーンコントロールの生成処理
						Action<TrackControlLaneControlBase> setupLaneControl = (ctrl) =>
						{
							// 縦の拡大・縮小のバインディングセット
							var binding = new Binding("SliderVerticalZoom");
							// The zoom paths carry no Source, so they resolve against the lane's
							// DataContext; only DividePartLine is bound to this view itself.
							binding.Mode = BindingMode.OneWay;
							ctrl.SetBinding(TrackEditorViewModel.SliderVerticalZoomProperty, binding);

							// 横の拡大・縮小のバインディングセット
							binding = new Binding("ViewCanvasHorizontalZoom");
							binding.Mode = BindingMode.OneWay;
							ctrl.SetBinding(TrackEditorViewModel.ViewCanvasHorizontalZoomProperty, binding);

							// カーソル縦の拡大・縮小のバインディングセット
							binding = new Binding("ViewCanvasVerticalZoom");
							binding.Mode = BindingMode.OneWay;
							ctrl.SetBinding(TrackEditorViewModel.ViewCanvasVerticalZoomProperty, binding);

							// トラックレーンの場合は、パートの切れ目をレーンへ伝搬する
							var trackCtrl = ctrl as TrackControlBase;
							if (trackCtrl != null)
							{
								binding = new Binding("DividePartLine");
								binding.Mode = BindingMode.OneWay;
								binding.Source = this;
								trackCtrl.SetBinding(TrackView.DividePartLineProperty, binding);
							}
						};

						// トラックコントロールの生成
						TrackControlBase trackControl = null;
						// Only MIDI and audio tracks get controls. The track control holds a new
						// wrapper of the sequence track, and its volume and panpot lanes share
						// that same wrapper.
						switch (insertTrack.Type)
						{
						case VSMTrackType.Midi:
							trackControl = new MIDITrackControl()
							{
								Track = new WIVSMMidiTrack(insertTrack),
							};
							break;
						case VSMTrackType.Audio:
							trackControl = new AudioTrackControl()
							{
								Track = new WIVSMAudioTrack(insertTrack),
							};
							break;
						}

						// コントロールが作成できなかった場合は、ループを抜ける
						if (trackControl == null)
						{
							// This break leaves the inner loop, so a track of another type gets no
							// lanes and the outer loop moves on to the next track.
							break;
						}

						trackControl.Background = new SolidColorBrush(Colors.Transparent);
						trackControl.ClipToBounds = true;
						trackControl.SnapsToDevicePixels = true;

						// トラックビューが持つ子供を作成する
						xTrackStackPanel.Children.Add(trackControl);

						// コントロールのバインディング作成
						setupLaneControl(trackControl);

						// Viewの通知イベントを追加
						trackControl.AddUpdateViewEvent();

						// ボリュームコントロールの生成
						var volumeControl = new VolumeLaneControl()
						{
							Background = new SolidColorBrush(Colors.Transparent),
							ClipToBounds = true,
							SnapsToDevicePixels = true,
							Track = trackControl.Track,
						};

						// ボリュームビューが持つ子供を作成する
						xTrackStackPanel.Children.Add(volumeControl);

						// コントロールバインディングの作成
						setupLaneControl(volumeControl);

						// Viewの通知イベントを追加
						volumeControl.AddUpdateViewEvent();

						// パンポットコントロールの生成
						var panpotlControl = new PanpotLaneControl()
						{
							Background = new SolidColorBrush(Colors.Transparent),
							ClipToBounds = true,
							SnapsToDevicePixels = true,
							Track = trackControl.Track,
						};

						// パンポットビューが持つ子供を作成する
						xTrackStackPanel.Children.Add(panpotlControl);

						// コントロールのバインディング作成
						setupLaneControl(panpotlControl);

						// Viewの通知イベントを追加
						panpotlControl.AddUpdateViewEvent();

						// キャンバス初期化
						trackControl.InitDrawCanvas();
						// Canvases are initialised only after all three lanes are in the panel
						// with their bindings and event subscriptions in place.
						volumeControl.InitDrawCanvas();
						panpotlControl.InitDrawCanvas();
						// Leaving the inner loop once the track is built means a track listed
						// twice in insertTracks does not get a second set of lanes.
						break;
					}
				}
			}

			// トラックをソートして、ビューを正しく表示させる
			SortTrackControls(vm);
		}

		/// <summary>
		/// VSMトラックセットからトラックビューを削除する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		/// <param name="tracks">VSMトラックセット</param>
		private void RemoveTrackControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
		{
			// Removes every lane (track, volume and panpot) whose Track equals one of the given
			// tracks.
			if (vm?.Sequence == null || tracks == null)
			{
				return;
			}

			// トラックビューが持つトラックコントロールを削除する
			for (int i = 0; i < tracks.Count; i++)
			{
				// ToArray snapshots the matches before anything is removed, because removing from
				// Children while enumerating it would throw; it also evaluates tracks[i] within
				// the current iteration.
				foreach (var item in xTrackStackPanel.Children.OfType<TrackControlLaneControlBase>().Where(
						ctrl => ctrl.Track.Equals(tracks[i])).ToArray())
				{
					// Each removed lane is unsubscribed and unbound before it leaves the panel.
					item.RemoveUpdateViewEvent();

					// レーンコントロールのバインディングを外す
					BindingOperations.ClearAllBindings(item);
					xTrackStackPanel.Children.Remove(item);
				}
			}
		}

		/// <summary>
		/// トラックビューが持つトラックコントロールをソートする
		/// </summary>
		/// <param name="vm">ViewModel</param>
		private void SortTrackControls(TrackEditorViewModel vm)
		{
			// Rebuilds the panel as track, volume and panpot lanes per track in the sequence's
			// current order, followed by the margin Border.
			if (vm?.Sequence == null)
			{
				return;
			}

			// VSMのトラック順序に沿ってトラックビューが持つトラックコントロールを並べ替える
			var listTrackCtrls = new List<TrackControlLaneControlBase>();
			var listVolCtrls = new List<TrackControlLaneControlBase>();
			var listPanCtrls = new List<TrackControlLaneControlBase>();
			// シーケンスのトラックを取得するためシーケンスではトラックの並び順は入れ替わらないので。
			// 外側でトラックセットのリストをコピーして、入れ替えを行う。
			List<WIVSMTrack> oldTracks = vm.Sequence.Tracks;
			// oldTracks is read from the same Tracks property, so for each sequence track the
			// inner loop finds its equal entry and collects that track's lanes into the three
			// lists in sequence order. Lanes whose track is no longer in the sequence are not
			// collected and leave the panel at the Clear below.
			foreach (var vsmTrack in vm.Sequence.Tracks)
			{
				foreach (var oldTrack in oldTracks)
				{
					if (vsmTrack.Equals(oldTrack))
					{
						// トラックビューが持つ子供を作成する
						foreach (var item in xTrackStackPanel.Children)
						{
							if (item is MIDITrackControl || item is AudioTrackControl)
							{
								var ctrl = item as TrackControlBase;
								if (ctrl?.Track?.Equals(oldTrack) ?? false)
								{
									listTrackCtrls.Add(ctrl);
								}
							}
							else if (item is VolumeLaneControl)
							{
								var ctrl = item as VolumeLaneControl;
								if (ctrl?.Track?.Equals(oldTrack) ?? false)
								{
									listVolCtrls.Add(ctrl);
								}
							}
							else if (item is PanpotLaneControl)
							{
								var ctrl = item as PanpotLaneControl;
								if (ctrl?.Track?.Equals(oldTrack) ?? false)
								{
									listPanCtrls.Add(ctrl);
								}
							}
						}
					}
				}
			}

			// MIDI・Audioトラックを削除
			xTrackStackPanel.Children.Clear();

			// ソート結果のトラックリストで、View内容を再作成
			for (int i = 0; i < listTrackCtrls.Count; i++)
			{
				// Lanes are interleaved by index. With tracks B then A, the panel becomes B, B
				// volume, B panpot, A, A volume, A panpot, then the Border. The loop counts track
				// controls, so a volume or panpot lane gets a place only when a track control
				// exists at its index.
				if (i < listTrackCtrls.Count)
				{
					xTrackStackPanel.Children.Add(listTrackCtrls[i]);
				}
				if (i < listVolCtrls.Count)
				{
					xTrackStackPanel.Children.Add(listVolCtrls[i]);
				}
				if (i < listPanCtrls.Count)
				{
					xTrackStackPanel.Children.Add(listPanCtrls[i]);
				}
			}

			// 背景ビューの下余白を作る
			var bBorder = new Border();
			// Clear removed the margin Border as well, so a new one closes the stack again.
			bBorder.Style = FindResource("TrackEditorViewBttomMarginStyle") as Style;
			xTrackStackPanel.Children.Add(bBorder);
		}

		/// <summary>
		/// 全てのパートの再描画
		/// </summary>
		private void RedrawAllParts()
		{
			// Each MIDI or audio track control repaints every one of its parts. The exact type
			// test skips any other kind of TrackControlBase.
			foreach (var item in xTrackStackPanel.Children.OfType<TrackControlBase>())
			{
				var itemType = item.GetType();
				if (itemType == typeof(MIDITrackControl))
				{
					var ctrl = item as MIDITrackControl;
					foreach (var part in ctrl.Track?.Parts)
					{
						var midiPart = part as WIVSMMidiPart;
						ctrl.RedrawSelectChangedColorChangedPart(midiPart);
					}
				}
				else if (itemType == typeof(AudioTrackControl))
				{
					var ctrl = item as AudioTrackControl;
					foreach (var part in ctrl.Track?.Parts)
					{
						var auidoPart = part as WIVSMAudioPart;
						ctrl.RedrawSelectChangedColorChangedPart(auidoPart);
					}
				}
			}
		}

		/// <summary>
		/// 編集モードの通知処理
		/// </summary>
		/// <param name="args">イベント引数</param>
		private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// Each mode clears the behavior collection and adds fresh instances, so no behavior
			// state carries over between modes. Arrow and Pencil install twelve behaviors each and
			// Scissors installs four. Idle leaves none, and any other value keeps the current set.
			var newMode = (EditMode)args.NewValue;
			var behaviors = Interaction.GetBehaviors(this);
			switch (newMode)
			{
			case EditMode.Idle:
				behaviors.Clear();
				break;
			case EditMode.Arrow:
				behaviors.Clear();
				behaviors.Add(new TrackViewArrowIdleBehavior());
				behaviors.Add(new TrackViewIsDoubleClickBehavior());
				behaviors.Add(new TrackViewArrowDragWaitBehavior());
				behaviors.Add(new TrackViewRectangleSelectBehavior());
				behaviors.Add(new TrackViewPartMoveWaitBehavior());
				behaviors.Add(new TrackViewPartMoveBehavior());
				behaviors.Add(new TrackViewPartResizeLeftBehavior());
				behaviors.Add(new TrackViewPartResizeRightBehavior());
				behaviors.Add(new TrackViewBreakPointMoveWaitBehavior());
				behaviors.Add(new TrackViewTrackVolumeMoveBehavior());
				behaviors.Add(new TrackViewPanpotMoveBehavior());
				behaviors.Add(new TrackViewSongPositionJumpBehavior());
				break;
			case EditMode.Pencil:
				behaviors.Clear();
				behaviors.Add(new TrackViewPencilIdleBehavior());
				behaviors.Add(new TrackViewIsDoubleClickBehavior());
				behaviors.Add(new TrackViewMIDIPartInsertWaitBehavior());
				behaviors.Add(new TrackViewMIDIPartInsertBehavior());
				behaviors.Add(new TrackViewBreakPointInsertWaitBehavior());
				behaviors.Add(new TrackViewTrackVolumeInsertBehavior());
				behaviors.Add(new TrackViewPanpotInsertBehavior());
				behaviors.Add(new TrackViewPartMoveWaitBehavior());
				behaviors.Add(new TrackViewPartMoveBehavior());
				behaviors.Add(new TrackViewPartResizeLeftBehavior());
				behaviors.Add(new TrackViewPartResizeRightBehavior());
				behaviors.Add(new TrackViewSongPositionJumpBehavior());
				break;
			case EditMode.Scissors:
				behaviors.Clear();
				behaviors.Add(new TrackViewScissorsIdleBehavior());
				behaviors.Add(new TrackViewMIDIPartDivideBehavior());
				behaviors.Add(new TrackViewAudioPartDivideBehavior());
				behaviors.Add(new TrackViewSongPositionJumpBehavior());
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// SongPositionの通知処理
		/// </summary>
		/// <param name="args">イベント引数</param>
		private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// Without a TrackEditorViewModel the cursor stays put; the stored SongPosition is
			// picked up by the next zoom notification or position change.
			var vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// 再生カーソル移動
			MoveSongPosition(vm);
		}

		/// <summary>
		/// 再生カーソルを描く
		/// </summary>
		private void DrawSongPosition()
		{
			// The line runs from the canvas top to its current height at X 0; horizontal placement
			// comes only from the translate transform.
			_pathSongPos.Data = new LineGeometry()
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(0.0, xGuideCanvas.ActualHeight),
			};
		}

		/// <summary>
		/// 再生カーソルを移動する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		private void MoveSongPosition(TrackEditorViewModel vm)
		{
			// The tick is converted to pixels with WidthPerTick, e.g. tick 3840 at 0.025 gives 96,
			// and the default -1 puts the line one tick's width left of zero. The path lives in
			// xGuideCanvas, so that canvas's ScaleTransform applies on top of this offset.
			_songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
		}
		#endregion

		#region 挿入矩形ビュー関連
		/// <summary>
		/// 挿入矩形ビューの描画開始
		/// </summary>
		/// <param name="targetTrack">操作対象のトラック</param>
		/// <param name="pos">矩形ビューの位置</param>
		public void BeginInsertPartRectangle(WIVSMTrack targetTrack, double pos)
		{
			// Shows an empty insert preview on the target track's row. UpdateInsertPartRectangle
			// then widens it during the drag, and EndInsertPartRectangle hides it.
			var vm = DataContext as TrackEditorViewModel;
			if (vm?.Sequence == null)
			{
				return;
			}

			// For each track above the target, trackLanePos adds its track-control height and the
			// heights of its unfolded volume and panpot lanes. The lookups are used without null
			// checks, so every sequence track must have all three lanes in the panel.
			double trackLanePos = 0;
			foreach (var track in vm.Sequence.Tracks)
			{
				var trackControl = FindTrackControl(track);
				var volumeLane = FindVolumeLaneControl(track);
				var panpotLane = FindPanpotLaneControl(track);
				if (track.Equals(targetTrack))
				{
					// 矩形ビューの高さを求める
					xInsertPartRectangle.Height = trackControl.ActualHeight;
					// Reaching the target sets the preview height to its track control. If the
					// target is not in the sequence, the loop ends with trackLanePos at the bottom
					// of all tracks and the height keeps its previous value.
					break;
				}
				trackLanePos += trackControl.ActualHeight;
				if (!track.IsFoldedVolumeLane)
				{
					trackLanePos += volumeLane.ActualHeight;
				}
				if (!track.IsFoldedPanpotLane)
				{
					trackLanePos += panpotLane.ActualHeight;
				}
			}

			// Converting pos to ticks and back aligns the left edge with a position that the view
			// model produces from ticks. The shared _thickness keeps Top for
			// UpdateInsertPartRectangle.
			_thickness.Left = vm.CalcTickToViewPosition(vm.CalcViewPositionToTick(pos, false));
			_thickness.Top = trackLanePos;
			_thickness.Right = 0;
			_thickness.Bottom = 0;

			// プロパティのセット
			xInsertPartRectangle.Fill = targetTrack.GetOverlayFillBrush();
			xInsertPartRectangle.Margin = _thickness;
			// Width starts at 0; the preview grows only once UpdateInsertPartRectangle runs.
			xInsertPartRectangle.Width = 0;
			xInsertPartRectangle.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 挿入矩形ビューの描画中
		/// </summary>
		/// <param name="pt">現在の座標</param>
		/// <param name="ptStrat">開始座標</param>
		public void UpdateInsertPartRectangle(Point pt, Point ptStrat)
		{
			// Ignored unless the rectangle is visible. Only Left and Right of the shared
			// _thickness are rewritten, so Top still holds the row set by
			// BeginInsertPartRectangle; any other write to _thickness in between would move the
			// preview.
			if (xInsertPartRectangle.Visibility == Visibility.Visible)
			{
				var vm = DataContext as TrackEditorViewModel;
				if (vm == null)
				{
					return;
				}

				_thickness.Left = vm.CalcTickToViewPosition(vm.CalcViewPositionToTick(ptStrat.X, false));
				_thickness.Right = 0;
				xInsertPartRectangle.Margin = _thickness;

				// 縦軸はトラックの縦幅にするので、変更はない

				// 横軸の長さを求める
				var defSize = vm.CalcTickToViewPosition(Math.Max(vm.TickPerQuantize, TrackEditorViewModel.MinPartLength));
				// defSize is the larger of one quantize step and MinPartLength in ticks, converted
				// to pixels, and the preview is never narrower than that.
				if (_thickness.Left <= pt.X)
				{
					// Dragging right, the width reaches from the left edge to the pointer's tick
					// position plus one quantize width. Left 100, pointer at 200 pixels and 20
					// pixels per quantize give 200 - 100 + 20 = 120.
					xInsertPartRectangle.Width = Math.Max(defSize,
													((vm.CalcViewPositionToTick(pt.X, false) * vm.WidthPerTick) - _thickness.Left) + vm.WidthPerQuantize);
				}
				else
				{
					// Dragging left of the start, defSize minus a positive distance is always
					// below defSize, so the width stays at defSize.
					xInsertPartRectangle.Width = Math.Max(defSize, defSize - (_thickness.Left - pt.X));
				}
			}
		}

		/// <summary>
		/// 挿入矩形ビューの描画終了
		/// </summary>
		public void EndInsertPartRectangle()
		{
			xInsertPartRectangle.Width = 0;
			xInsertPartRectangle.Height = 0;
			xInsertPartRectangle.Visibility = Visibility.Hidden;
		}
		#endregion

		#region ドロップイベント
		/// <summary>
		/// TrackViewのドロップ中処理開始(MediaInfoデータ)
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">イベント引数</param>
		private void OnTrackViewDragEnter(object sender, DragEventArgs args)
		{
			// 二重にドラッグエンターされるので、一度のみ行う
			if (_vmmPart != null)
			{
				// _vmmPart marks that a MIDI drag preview is active. A second enter while it is
				// set is ignored, and Drop and DragLeave clear it.
				return;
			}

			// Vocaloidファイル
			if (args.Data.GetDataPresent(MediaInfo.TypeStrVocaloid))
			{
				// Only the Vocaloid media format is handled here, and only a clip that carries a
				// MIDI part starts a preview. A clip without one leaves the state untouched but
				// still marks the event handled.
				var clip = (args.Data.GetData(MediaInfo.TypeStrVocaloid) as MediaInfo)?.Clip;
				if (clip == null)
				{
					return;
				}

				// Midiパートの場合
				if (clip.MidiPart != null)
				{
					var vm = DataContext as TrackEditorViewModel;
					if (vm == null)
					{
						return;
					}

					// The part length is stored for DragOver, which sizes and clamps the preview
					// from _lengthPart.
					_lengthPart = clip.MidiPart.Duration;
					_vmmPart = clip.MidiPart;
					Point ptTrack = args.GetPosition(this);

					// ドロップ地点のトラックを取得する
					TrackControlLaneControlBase trackCtrlLane = FindTrackControl(ptTrack).TrackControl;

					// ドロップ地点の数値化したTick
					int ticks = vm.CalcViewPositionToTick(ptTrack.X, false);

					// トラックがNullの場合は、新規追加とする
					if (trackCtrlLane == null)
					{
						// Off every lane the drop will create a new track. The preview therefore
						// uses the overlay colour of the VOCALOID track colour from settings, sits
						// below the last track and is OutsideTrackLaneHeight tall.
						var trackSelectedBrush = new SolidColorBrush(
								TrackColorTable.GetTrackOverlayColor(Properties.Settings.Default.Application_VOCALOIDTrackColor));
						if (trackSelectedBrush.CanFreeze)
						{
							trackSelectedBrush.Freeze();
						}

						// トラックエリア以外にドロップした場合は矩形表示を変更する
						double lanelen = 0;
						// lanelen ends as the total height of all tracks: each track control plus
						// its unfolded volume and panpot lanes.
						foreach (var track in vm.Sequence.Tracks)
						{
							var trackControl = FindTrackControl(track);
							var volumeLane = FindVolumeLaneControl(track);
							var panpotLane = FindPanpotLaneControl(track);

							lanelen += trackControl.ActualHeight;
							if (!track.IsFoldedVolumeLane)
							{
								lanelen += volumeLane.ActualHeight;
							}
							if (!track.IsFoldedPanpotLane)
							{
								lanelen += panpotLane.ActualHeight;
							}
						}
						_thickness.Left = vm.CalcTickToViewPosition(ticks);
						_thickness.Top = lanelen;
						_thickness.Right = 0;
						_thickness.Bottom = 0;
						xMediaDragRectangle.Fill = trackSelectedBrush;
						xMediaDragRectangle.Margin = _thickness;
						xMediaDragRectangle.Height = OutsideTrackLaneHeight;
						xMediaDragRectangle.Width = vm.CalcTickToViewPosition(_vmmPart.Duration);
						xMediaDragRectangle.Visibility = Visibility.Visible;
					}

					// MIDIトラックのみ対象とする
					else if (trackCtrlLane.Track.Type == VSMTrackType.Midi)
					{
						// Over a MIDI track, the preview sits at that track's top, found by
						// summing the tracks above it, and takes its track control's height and
						// overlay brush. Over another track type nothing is shown.
						var track = trackCtrlLane.Track;

						// ドロップ地点のトラックの個数を求める
						vm.Sequence.IndexOf(track);

						// ドロップ地点のトラックが持つコントロール(トラック・音量・定位)の縦幅を足し合わせる
						var trackControl = trackCtrlLane as TrackControlBase;
						double lanelen = 0;
						foreach (var checkTrack in vm.Sequence.Tracks)
						{
							var checkTrackControl = FindTrackControl(checkTrack);
							var volumeLane = FindVolumeLaneControl(checkTrack);
							var panpotLane = FindPanpotLaneControl(checkTrack);
							if (track.Equals(checkTrack))
							{
								break;
							}

							lanelen += checkTrackControl.ActualHeight;
							if (!checkTrack.IsFoldedVolumeLane)
							{
								lanelen += volumeLane.ActualHeight;
							}
							if (!checkTrack.IsFoldedPanpotLane)
							{
								lanelen += panpotLane.ActualHeight;
							}
						}

						// ドロップ地点のTickとトラックコントロールの縦幅を使ってドロップ矩形ビューの座標と大きさを変更する
						_thickness.Left = vm.CalcTickToViewPosition(ticks);
						_thickness.Top = lanelen;
						_thickness.Right = 0;
						_thickness.Bottom = 0;
						xMediaDragRectangle.Fill = track.GetOverlayFillBrush();
						xMediaDragRectangle.Margin = _thickness;
						xMediaDragRectangle.Height = trackControl.ActualHeight;
						xMediaDragRectangle.Width = vm.CalcTickToViewPosition(_vmmPart.Duration);
						xMediaDragRectangle.Visibility = Visibility.Visible;
					}
				}

				// このイベントで処理を終了
				args.Handled = true;
			}
		}

		/// <summary>
		/// TrackViewのドロップ中処理(外部ファイル,MediaInfoデータ,MIDIデータ)
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">イベント引数</param>
		private void OnTrackViewDragOver(object sender, DragEventArgs args)
		{
			// Runs repeatedly while the pointer moves over the view; it sets the allowed effect
			// and moves the preview.
			var vm = DataContext as TrackEditorViewModel;
			if (vm?.Sequence == null)
			{
				return;
			}

			WIVSMTrack targetTrack = null;
			int ticks = 0;
			if (args.Data.GetDataPresent(MediaInfo.TypeStrVocaloid))
			{
				// ドロップ地点のトラックを取得する
				Point ptTrack = args.GetPosition(this);
				// Over a track control or a volume or panpot lane, the target is that lane's track
				// and the ticks come from the pointer within its CanvasGrid. Off the lanes, the
				// target stays null and the ticks come from the view X minus ViewLeftMargin.
				TrackControlLaneControlBase trackCtrlLane = FindTrackControl(ptTrack).TrackControl;
				if (trackCtrlLane is TrackControlBase)
				{
					targetTrack = trackCtrlLane.Track;
					var trackControl = trackCtrlLane as TrackControlBase;
					var ptCanvas = args.GetPosition(trackControl.CanvasGrid);
					ticks = vm.CalcViewPositionToTick(ptCanvas.X, false);
				}
				else if (trackCtrlLane is LaneControlBase)
				{
					targetTrack = trackCtrlLane.Track;
					var laneControl = trackCtrlLane as LaneControlBase;
					var ptCanvas = args.GetPosition(laneControl.CanvasGrid);
					ticks = vm.CalcViewPositionToTick(ptCanvas.X, false);
				}
				else
				{
					targetTrack = null;
					ticks = vm.CalcViewPositionToTick(ptTrack.X - vm.ViewLeftMargin, false);
					// トラックがない場合は、VOCALOIDトラックに挿入される
				}
			}

			// 外部ファイルドラッグ(ドラッグ許可)
			if (args.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				// ドラッグ地点がAudioトラック以外のトラックの場合は、Insertはできないので禁止とする
				args.Effects = (targetTrack != null) && (targetTrack?.Type != VSMTrackType.Audio) ?
						DragDropEffects.None : DragDropEffects.Move;

				// このイベントで処理を終了
				args.Handled = true;
			}
			// Wavデータ(ドラッグ許可)
			else if (args.Data.GetDataPresent(MediaInfo.TypeStrWav))
			{
				// ドラッグ地点がAudioトラック以外のトラックの場合は、Insertはできないので禁止とする
				args.Effects = (targetTrack != null) && (targetTrack?.Type != VSMTrackType.Audio) ?
						DragDropEffects.None : DragDropEffects.Move;

				// このイベントで処理を終了
				args.Handled = true;
			}
			// VOCALOIDデータ(ドラッグ許可)
			else if (args.Data.GetDataPresent(MediaInfo.TypeStrVocaloid))
			{
				// ドラッグ地点がMIDIトラック以外のトラックの場合は、Insertはできないので禁止とする
				args.Effects = (targetTrack != null) && (targetTrack?.Type != VSMTrackType.Midi) ?
						DragDropEffects.None : DragDropEffects.Move;

				// 左端・右端の最大を取得する
				ticks = LimitOfDropPosition(vm, ticks, _lengthPart);

				// トラックがNullの場合は、新規追加とする
				if (targetTrack == null)
				{
					// Ticks have been clamped so the whole _lengthPart fits, and Effects is None
					// only over a non-MIDI track. Off the lanes the preview goes below all tracks,
					// as in DragEnter.
					var trackSelectedBrush = new SolidColorBrush(
							TrackColorTable.GetTrackOverlayColor(Properties.Settings.Default.Application_VOCALOIDTrackColor));
					if (trackSelectedBrush.CanFreeze)
					{
						trackSelectedBrush.Freeze();
					}

					// トラックエリア以外にドロップした場合は矩形表示を変更する
					double lanelen = 0;
					foreach (var track in vm.Sequence.Tracks)
					{
						var trackControl = FindTrackControl(track);
						var volumeLane = FindVolumeLaneControl(track);
						var panpotLane = FindPanpotLaneControl(track);

						lanelen += trackControl.ActualHeight;
						if (!track.IsFoldedVolumeLane)
						{
							lanelen += volumeLane.ActualHeight;
						}
						if (!track.IsFoldedPanpotLane)
						{
							lanelen += panpotLane.ActualHeight;
						}
					}
					_thickness.Left = vm.CalcTickToViewPosition(ticks);
					_thickness.Top = lanelen;
					_thickness.Right = 0;
					_thickness.Bottom = 0;
					xMediaDragRectangle.Fill = trackSelectedBrush;
					xMediaDragRectangle.Margin = _thickness;
					xMediaDragRectangle.Height = OutsideTrackLaneHeight;
					// _lengthPart is read here. It is set in DragEnter for clips that carry a
					// MIDI part, and stays 0 otherwise.
					xMediaDragRectangle.Width = vm.CalcTickToViewPosition(_lengthPart);
					xMediaDragRectangle.Visibility = Visibility.Visible;
				}

				// MIDIトラックのみ対象とする
				else if (targetTrack.Type == VSMTrackType.Midi)
				{
					// ドロップ地点のトラックを含んでいるコントロールを取得する
					var foundTrackControl = FindTrackControl(targetTrack);
					// The preview is placed only when the track's control is found; its top is the
					// summed height of the tracks above it.
					if (foundTrackControl != null)
					{
						// ドロップ地点のトラックが持つコントロール(トラック・音量・定位)の縦幅を足し合わせる
						var foundTrackCtrl = foundTrackControl as TrackControlBase;
						double lanelen = 0;
						foreach (var checkTrack in vm.Sequence.Tracks)
						{
							var trackControl = FindTrackControl(checkTrack);
							var volumeLane = FindVolumeLaneControl(checkTrack);
							var panpotLane = FindPanpotLaneControl(checkTrack);
							if (targetTrack.Equals(checkTrack))
							{
								break;
							}

							lanelen += trackControl.ActualHeight;
							if (!checkTrack.IsFoldedVolumeLane)
							{
								lanelen += volumeLane.ActualHeight;
							}
							if (!checkTrack.IsFoldedPanpotLane)
							{
								lanelen += panpotLane.ActualHeight;
							}
						}

						// ドロップ地点のTickとトラックコントロールの縦幅を使ってドロップ矩形ビューの座標と大きさを変更する
						_thickness.Left = vm.CalcTickToViewPosition(ticks);
						_thickness.Top = lanelen;
						_thickness.Right = 0;
						_thickness.Bottom = 0;
						xMediaDragRectangle.Fill = targetTrack.GetOverlayFillBrush();
						xMediaDragRectangle.Margin = _thickness;
						xMediaDragRectangle.Height = foundTrackCtrl.ActualHeight;
						xMediaDragRectangle.Width = vm.CalcTickToViewPosition(_lengthPart);
						xMediaDragRectangle.Visibility = Visibility.Visible;
					}
				}
				else
				{
					// Visibilityが変更されない限りはイベントがずっと呼ばれ続けるので、ここでVisibilityを変更する
					xMediaDragRectangle.Visibility = Visibility.Hidden;
				}

				// このイベントで処理を終了
				args.Handled = true;
			}
		}

		/// <summary>
		/// TrackViewのドロップ処理(外部ファイル,MediaInfoデータ,MIDIデータ)
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">イベント引数</param>
		private void OnTrackViewDrop(object sender, DragEventArgs args)
		{
			// Resolves the target track and tick the same way as DragOver, then hands the data to
			// the matching insert path. The ticks are not clamped here; WaveFileDropped,
			// WaveMediaDropped and MIDIMediaDropped clamp them with LimitOfDropPosition.
			var vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// ドロップ地点のトラックを取得する
			Point ptTrack = args.GetPosition(this);
			TrackControlLaneControlBase trackCtrlLane = FindTrackControl(ptTrack).TrackControl;
			WIVSMTrack targetTrack = null;
			int ticks;
			if (trackCtrlLane is TrackControlBase)
			{
				targetTrack = trackCtrlLane.Track;
				var trackControl = trackCtrlLane as TrackControlBase;
				var ptCanvas = args.GetPosition(trackControl.CanvasGrid);
				ticks = vm.CalcViewPositionToTick(ptCanvas.X, false);
			}
			else if (trackCtrlLane is LaneControlBase)
			{
				targetTrack = trackCtrlLane.Track;
				var laneControl = trackCtrlLane as LaneControlBase;
				var ptCanvas = args.GetPosition(laneControl.CanvasGrid);
				ticks = vm.CalcViewPositionToTick(ptCanvas.X, false);
			}
			else
			{
				targetTrack = null;
				ticks = vm.CalcViewPositionToTick(ptTrack.X - vm.ViewLeftMargin, false);
				// トラックがない場合は、VOCALOIDトラックに挿入される
			}

			// 外部ファイルドロップ
			if (args.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				// ドラッグ地点がMIDIトラックの場合は、Audioパートを追加しない
				if ((targetTrack != null) && (targetTrack.Type == VSMTrackType.Midi))
				{
					// A file dropped on a MIDI track is ignored. Off the lanes or on an audio
					// track, it becomes an audio part.
					return;
				}

				// ファイルパスを取得する
				var wavFilePath = args.Data.GetData(DataFormats.FileDrop) as string[];
				if (wavFilePath == null)
				{
					return;
				}
				if (wavFilePath.Length == 0)
				{
					return;
				}

				// 拡張子を見て、wavファイル以外は処理しない
				if (System.IO.Path.GetExtension(wavFilePath[0]).ToUpper() != ".WAV")
				{
					// Only the first path is considered, and the extension check ignores case
					// through ToUpper, so .wav and .WAV both pass.
					return;
				}

				WaveFileDropped(vm, targetTrack, ticks, wavFilePath[0]);

				// このイベントで処理を終了
				args.Handled = true;
			}
			// Wavデータからのドロップ
			else if (args.Data.GetDataPresent(MediaInfo.TypeStrWav))
			{
				// Wav media and Vocaloid media both go through InsertClip, which checks that the
				// clip's part type fits the target track.
				var info = args.Data.GetData(MediaInfo.TypeStrWav) as MediaInfo;
				InsertClip(info.Clip, targetTrack, ticks);

				// このイベントで処理を終了
				args.Handled = true;
			}
			// Vocaloidファイルからのドロップ
			else if (args.Data.GetDataPresent(MediaInfo.TypeStrVocaloid))
			{
				var info = args.Data.GetData(MediaInfo.TypeStrVocaloid) as MediaInfo;
				InsertClip(info.Clip, targetTrack, ticks);

				// このイベントで処理を終了
				args.Handled = true;
			}

			// Visibilityが変更されない限りはイベントがずっと呼ばれ続けるので、ここでVisibilityを変更する
			xMediaDragRectangle.Visibility = Visibility.Hidden;
			// Clearing the preview and the drag state lets the next DragEnter start a new preview.
			_vmmPart = null;
			_lengthPart = 0;
		}

		/// <summary>
		/// クリップを挿入する
		/// </summary>
		/// <param name="clip">クリップ</param>
		/// <param name="track">VSMトラック</param>
		/// <param name="posTick">Tick単位の挿入位置</param>
		public void InsertClip(Clip clip, WIVSMTrack track, int posTick)
		{
			// A clip is inserted when dropped off the lanes (track null, so a new track is added)
			// or on a track whose type matches the clip's part type. Otherwise, and for any other
			// part type, nothing happens.
			if (clip == null)
			{
				return;
			}
			// ドラッグ地点がOutSide、またはパートのタイプが一致する場合に、パートを追加する
			if ((track == null) || track.IsEqualType(clip.PartType))
			{
				switch (clip.PartType)
				{
				case VMMPartType.Audio:
					// Wavドロップ
					WaveMediaDropped(track, posTick, clip);
					break;
				case VMMPartType.Midi:
					// Midiドロップ
					MIDIMediaDropped(track, posTick, clip);
					break;
				}
			}
		}

		/// <summary>
		/// TrackViewのドロップ中を中断
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">イベント引数</param>
		private void OnTrackViewDragLeave(object sender, DragEventArgs args)
		{
			// Only an active MIDI preview needs tidying. Off the lanes, a leave reported while the
			// pointer is inside the preview rectangle is ignored, so the preview survives the
			// pointer passing over it. Anywhere else the preview is hidden and the drag state
			// reset.
			if (_vmmPart != null)
			{
				// Visibilityが変更されない限りはイベントがずっと呼ばれ続けるので、ここでVisibilityを変更する
				Point ptTrack = args.GetPosition(this);
				TrackControlLaneControlBase trackCtrlLane = FindTrackControl(ptTrack).TrackControl;
				if (trackCtrlLane == null)
				{
					// DragRectangle上のポイントだったら処理を抜ける
					var rc0 = new Rect(ptTrack.X, ptTrack.Y, 1.0, 1.0);
					// rc1 is the preview's box, built from its margin and actual size; a 1 × 1 box
					// at the pointer tests whether the pointer is on it.
					var rc1 = new Rect(xMediaDragRectangle.Margin.Left, xMediaDragRectangle.Margin.Top,
										 xMediaDragRectangle.ActualWidth, xMediaDragRectangle.ActualHeight);
					if (rc1.IntersectsWith(rc0))
					{
						return;
					}

					// 非表示にする
					xMediaDragRectangle.Visibility = Visibility.Hidden;
					_vmmPart = null;
					_lengthPart = 0;
					args.Handled = true;
				}
				else
				{
					// 非表示にする
					xMediaDragRectangle.Visibility = Visibility.Hidden;
					_vmmPart = null;
					_lengthPart = 0;
				}
			}
		}
		#endregion

		#region ドロップ処理
		/// <summary>
		/// 外部Wavファイルのドロップ処理
		/// </summary>
		/// <param name="vm">ViewModel</param>
		/// <param name="track">VSMトラック</param>
		/// <param name="posTick">Tick単位の挿入位置</param>
		/// <param name="filePath">Wavファイルのパス</param>
		private void WaveFileDropped(TrackEditorViewModel vm, WIVSMTrack track, int posTick, string filePath)
		{
			// Imports a wav file as a new audio part inside one Transaction. Each early return
			// sets Result to false before the using block disposes the transaction.
			if (vm?.Sequence == null)
			{
				return;
			}

			using (var transaction = new Transaction(vm.Sequence, true))
			{
				// リサンプリングを行う
				string tempFilePath = System.IO.Path.GetTempFileName();
				// The file is rendered through ResampleRenderer into a new temp file.
				// HaveNoUseRenderer means the source file is used as is, and ErrorNone means the
				// temp file holds the result. Any other code leaves wavFilePath null and reports a
				// load error.
				string wavFilePath = null;
				using (var renderer = new ResampleRenderer())
				{
					WORError error = renderer.RenderAudioFile(filePath, tempFilePath, null);
					if (error == WORError.HaveNoUseRenderer)
					{
						// リサンプリング不要
						wavFilePath = filePath;
					}
					else if (error == WORError.ErrorNone)
					{
						wavFilePath = tempFilePath;
					}
				}

				if (string.IsNullOrEmpty(wavFilePath))
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Load_WavFile_Error);
					transaction.Result = false;
					return;
				}

				// Wavファイルの読み込み
				var reader = new WaveReader();
				// Reading the chosen file gives the play time used for the part length.
				if (reader.ReadWave(wavFilePath, true) != WaveReadError.None)
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Load_WavFile_Error);
					transaction.Result = false;
					return;
				}

				// トラックが無い場合は、Audioトラックを追加する
				var audioTrack = (track != null) ? new WIVSMAudioTrack(track) : vm.AddTrack(VSMTrackType.Audio, true) as WIVSMAudioTrack;
				// A null track means a drop off the lanes, so a new audio track is added;
				// otherwise the existing track is wrapped as an audio track.
				if (audioTrack == null)
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Add_AudioTrack_Error);
					transaction.Result = false;
					return;
				}

				// パートの長さを求める
				posTick = LimitOfDropPosition(vm, posTick, 0);
				// The position is clamped with length 0, so only into 0..maxTick. The duration in
				// ticks is the tick reached playTime milliseconds after the start, minus the
				// start: start 1920 and an end tick of 5760 give 3840.
				double playTime = reader.GetPlayTime();
				int durationTick = vm.Sequence.GetTickFromMillisec(new VSMAbsTick(posTick), playTime) - posTick;

				// Audioパートの追加
				string partName = System.IO.Path.GetFileNameWithoutExtension(filePath);
				// The part is named after the dropped file without its extension, and its region
				// covers 0 to durationTick.
				var audioPart = audioTrack.InsertPart(new VSMAbsTick(posTick), partName);
				if (audioPart == null)
				{
					throw new ApplicationException("Audioパートの追加に失敗した");
				}
				audioPart.Region = new VSMAudioPartRegion(0, durationTick);

				// Result takes the outcome of SetWaveFile; a failure throws, leaving the using
				// block through the exception.
				transaction.Result = audioPart.SetWaveFile(wavFilePath);
				if (!transaction.Result)
				{
					throw new ApplicationException("AudioパートへのWavファイル設定に失敗した");
				}
				// After success, the directory of the dropped file is remembered.
				DocumentController.AssignLastDirectoryPathWithFile(filePath);
			}
		}

		/// <summary>
		/// Wavメディアのドロップ処理
		/// </summary>
		/// <param name="track">VSMトラック</param>
		/// <param name="posTick">Tick単位の挿入位置</param>
		/// <param name="clip">クリップ</param>
		private void WaveMediaDropped(WIVSMTrack track, int posTick, Clip clip)
		{
			// Inserts an audio clip from the media view. The clip's wav path supplies the play
			// time, ApplyAudioPart copies the clip's effects, and the wav file is attached last.
			var vm = DataContext as TrackEditorViewModel;
			if (vm?.Sequence == null)
			{
				return;
			}

			using (var transaction = new Transaction(vm.Sequence, true))
			{
				if (clip?.PartType != VMMPartType.Audio)
				{
					transaction.Result = false;
					return;
				}

				var vmmAudioPart = clip.AudioPart;
				if (vmmAudioPart == null)
				{
					transaction.Result = false;
					return;
				}

				// An audio clip without a wav path sets Result false and returns without a
				// message.
				string wavFilePath = vmmAudioPart.WavFilePath;
				if (string.IsNullOrEmpty(wavFilePath))
				{
					transaction.Result = false;
					return;
				}

				// Wavファイルの読み込み
				var reader = new WaveReader();
				if (reader.ReadWave(wavFilePath, true) != WaveReadError.None)
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Load_WavFile_Error);
					transaction.Result = false;
					return;
				}

				// トラックが無い場合は、Audioトラックを追加する
				var audioTrack = (track != null) ? new WIVSMAudioTrack(track) : vm.AddTrack(VSMTrackType.Audio, true) as WIVSMAudioTrack;
				if (audioTrack == null)
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Add_AudioTrack_Error);
					transaction.Result = false;
					return;
				}

				// パートの長さを求める
				posTick = LimitOfDropPosition(vm, posTick, 0);
				double playTime = reader.GetPlayTime();
				int durationTick = vm.Sequence.GetTickFromMillisec(new VSMAbsTick(posTick), playTime) - posTick;

				// Audioパートの追加
				var audioPart = audioTrack.InsertPart(new VSMAbsTick(posTick), clip.Name);
				if (audioPart == null)
				{
					transaction.Result = false;
					throw new ApplicationException("Audioパートの追加に失敗した");
				}
				audioPart.Region = new VSMAudioPartRegion(0, durationTick);

				// Effects are copied before the wav file is set; either failure sets Result false
				// and throws.
				if (!ApplyAudioPart(vmmAudioPart, audioPart))
				{
					transaction.Result = false;
					throw new ApplicationException("メディアのAudioパートの適用に失敗した");
				}

				transaction.Result = audioPart.SetWaveFile(wavFilePath);
				if (!transaction.Result)
				{
					throw new ApplicationException("AudioパートへのWavファイル設定に失敗した");
				}
			}
		}

		/// <summary>
		/// MIDIメディアのドロップ処理
		/// </summary>
		/// <param name="track">VSMトラック</param>
		/// <param name="posTick">Tick単位の挿入位置</param>
		/// <param name="clip">クリップ</param>
		private void MIDIMediaDropped(WIVSMTrack track, int posTick, Clip clip)
		{
			// Inserts a MIDI clip in these steps: add or reuse a MIDI track, insert a part of the
			// clip's duration, copy the clip content, shift the notes by the media view's key
			// offset, and finally call SetValidatedDvqm. A failing step either returns with Result
			// false or throws.
			var vm = DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// The media view model on the main window supplies the key offset for the clip's key;
			// without it nothing is inserted.
			var mediaVm = (Application.Current?.MainWindow as MainWindow)?.xMediaDiv?.DataContext as MediaViewModel;
			if (mediaVm == null)
			{
				return;
			}

			using (var transaction = new Transaction(vm.Sequence, true))
			{
				if (clip?.PartType != VMMPartType.Midi)
				{
					transaction.Result = false;
					return;
				}

				var vmmMidiPart = clip.MidiPart;
				if (vmmMidiPart == null)
				{
					transaction.Result = false;
					return;
				}

				// トラックが無い場合は、MIDIトラックを追加する
				var midiTrack = (track != null) ? new WIVSMMidiTrack(track) : vm.AddTrack(VSMTrackType.Midi, true) as WIVSMMidiTrack;
				// A null track means a drop off the lanes, so a new MIDI track is added.
				if (midiTrack == null)
				{
					MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Add_MIDITrack_Error);
					transaction.Result = false;
					return;
				}

				// MIDIパートの追加
				posTick = LimitOfDropPosition(vm, posTick, vmmMidiPart.Duration);
				// The position is clamped with the part's duration so the whole part ends by
				// maxTick, and the new part gets that duration.
				var midiPart = midiTrack.InsertPart(new VSMAbsTick(posTick), new VSMRelTick(vmmMidiPart.Duration), clip.Name);
				if (midiPart == null)
				{
					transaction.Result = false;
					throw new ApplicationException("MIDIパートの追加に失敗した");
				}

				transaction.Result = ApplyMidiPart(vmmMidiPart, midiPart);
				if (!transaction.Result)
				{
					throw new ApplicationException("メディアのMIDIパートの適用に失敗した");
				}

				// キーに合わせてノートナンバーをずらす
				int keyOffset = mediaVm.KeyOffset(clip.PartKey);
				// keyOffset shifts every note, and the result is clamped to the MIDI range 0 to
				// 127. Note 120 with offset +12 becomes 127, and note 5 with offset -12 becomes 0.
				if (keyOffset != 0)
				{
					// NumNotes is read once before the loop, and notes that come back null are
					// skipped.
					ulong numNotes = midiPart.NumNotes;
					for (ulong i = 0; i < numNotes; i++)
					{
						var note = midiPart.GetNote(i);
						if (note != null)
						{
							int noteNumber = note.NoteNumber + keyOffset;
							if (noteNumber < 0)
							{
								noteNumber = 0;
							}
							if (127 < noteNumber)
							{
								noteNumber = 127;
							}
							transaction.Result = note.SetNoteNumber(noteNumber);
							if (!transaction.Result)
							{
								throw new ApplicationException("ノートナンバーの変更に失敗した");
							}
						}
					}
				}

				// SetValidatedDvqm runs after the note numbers are final, and its result becomes
				// the transaction's Result.
				transaction.Result = midiPart.SetValidatedDvqm();
				if (!transaction.Result)
				{
					throw new ApplicationException("failed to apply attack/release effect to notes");
				}
			}
		}

		/// <summary>
		/// ドロップ位置を範囲内に制限する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		/// <param name="posTick">Tick単位の位置</param>
		/// <param name="length">Tick単位の長さ</param>
		/// <returns>制限後の位置</returns>
		private int LimitOfDropPosition(TrackEditorViewModel vm, int posTick, int length)
		{
			// maxTick is the width of all measures converted to ticks. A negative position becomes
			// 0, a part that fits is left alone, and otherwise the part is pulled left so it ends
			// exactly at maxTick: maxTick 7680, position 7000 and length 1920 give 5760.
			int maxTick = (int)(vm.MeasureWidth * vm.MeasureCount / vm.WidthPerTick);
			// The negative check comes first, so a negative position returns 0 whatever the
			// length.
			if (posTick < 0)
			{
				return 0;
			}
			if (posTick + length <= maxTick)
			{
				return posTick;
			}
			return maxTick - length;
		}
		#endregion

		#region メディア適用処理
		/// <summary>
		/// メディアのAudioパートを適用する
		/// </summary>
		private bool ApplyAudioPart(AudioPart vmmAudioPart, WIVSMAudioPart vsmAudioPart)
		{
			// Only effects are copied for audio media.
			return ApplyAudioPartEffects(vmmAudioPart, vsmAudioPart);
		}

		/// <summary>
		/// メディアのAudioパートのエフェクトを適用する
		/// </summary>
		private bool ApplyAudioPartEffects(AudioPart vmmAudioPart, WIVSMAudioPart vsmAudioPart)
		{
			// Each source effect is inserted at its own index by ID and then gets its parameters.
			// A missing ID, a failed insert or a failed parameter copy returns false at once, and
			// effects inserted earlier are not removed here.
			var effectManager = vsmAudioPart.EffectManager;
			if (effectManager == null)
			{
				return false;
			}

			for (ulong i = 0; i < vmmAudioPart.NumAudioEffects; i++)
			{
				var vmmEffect = vmmAudioPart.GetAudioEffect(i);
				if (string.IsNullOrEmpty(vmmEffect?.ID))
				{
					return false;
				}
				var vsmEffect = effectManager.InsertAudioEffect(i, vmmEffect.ID);
				if (vsmEffect == null)
				{
					return false;
				}
				if (!ApplyEffect(vmmEffect, vsmEffect))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// メディアのMIDIパートを適用する
		/// </summary>
		private bool ApplyMidiPart(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
		{
			// Style name, voice bank, effects, notes and controllers are applied in this order,
			// stopping at the first failure.
			vsmMidiPart.StyleName = vmmMidiPart.StyleName;
			if (!ApplyMidiPartVoiceBankID(vmmMidiPart, vsmMidiPart))
			{
				return false;
			}
			if (!ApplyMidiPartEffects(vmmMidiPart, vsmMidiPart))
			{
				return false;
			}
			if (!ApplyMidiPartNotes(vmmMidiPart, vsmMidiPart))
			{
				return false;
			}
			if (!ApplyMidiPartMidiControllers(vmmMidiPart, vsmMidiPart))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// メディアのMIDIパートのボイスバンクIDを適用する
		/// </summary>
		private bool ApplyMidiPartVoiceBankID(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
		{
			// The clip's voice bank ID and language are mapped through App.DatabaseManager to an
			// available comp ID; an empty ID at either stage fails the part.
			string voiceBankID = vmmMidiPart.VoiceBankID;
			if (string.IsNullOrEmpty(voiceBankID))
			{
				return false;
			}
			int langID = vmmMidiPart.LangID;
			if (!(DataContext is TrackEditorViewModel))
			{
				return false;
			}
			string compID = App.DatabaseManager.GetAvailableCompID(voiceBankID, langID);
			if (string.IsNullOrEmpty(compID))
			{
				return false;
			}
			if (!vsmMidiPart.SetVoiceBankID(compID))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// メディアのMIDIパートのエフェクトを適用する
		/// </summary>
		private bool ApplyMidiPartEffects(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
		{
			// Audio effects are copied first and MIDI effects second. Each goes in at its source
			// index, with the same failure rules as for audio parts.
			var effectManager = vsmMidiPart.EffectManager;
			if (effectManager == null)
			{
				return false;
			}

			// Audioエフェクト
			for (ulong i = 0; i < vmmMidiPart.NumAudioEffects; i++)
			{
				var vmmEffect = vmmMidiPart.GetAudioEffect(i);
				if (string.IsNullOrEmpty(vmmEffect?.ID))
				{
					return false;
				}
				var vsmEffect = effectManager.InsertAudioEffect(i, vmmEffect.ID);
				if (vsmEffect == null)
				{
					return false;
				}
				if (!ApplyEffect(vmmEffect, vsmEffect))
				{
					return false;
				}
			}

			// MIDIエフェクト
			for (ulong i = 0; i < vmmMidiPart.NumMidiEffects; i++)
			{
				var vmmEffect = vmmMidiPart.GetMidiEffect(i);
				if (string.IsNullOrEmpty(vmmEffect?.ID))
				{
					return false;
				}
				var vsmEffect = effectManager.InsertMidiEffect(i, vmmEffect.ID);
				if (vsmEffect == null)
				{
					return false;
				}
				if (!ApplyEffect(vmmEffect, vsmEffect))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// メディアのMIDIパートのノートを適用する
		/// </summary>
		private bool ApplyMidiPartNotes(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
		{
			if (vmmMidiPart == null || vsmMidiPart == null)
			{
				return false;
			}

			// Notes are inserted through the musical editor's view model found on the main window;
			// without it no note can be copied.
			var musicalEditorVm = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
			if (musicalEditorVm == null)
			{
				return false;
			}

			for (ulong i = 0; i < vmmMidiPart.NumNotes; i++)
			{
				// A null source note is skipped, but an empty lyric or an empty phoneme fails the
				// whole part.
				var vmmNote = vmmMidiPart.GetNote(i);
				if (vmmNote == null)
				{
					continue;
				}

				var noteEvent = new VSMNoteEvent()
				{
					Duration = vmmNote.Duration,
					Number = vmmNote.Number,
					Velocity = vmmNote.Velocity,
				};
				var noteExpression = new VSMNoteExpression()
				{
					Accent = vmmNote.Accent,
					Decay = vmmNote.Decay,
					BendDepth = vmmNote.BendDepth,
					BendLength = vmmNote.BendLength,
					Opening = vmmNote.Opening,
					RisePort = vmmNote.IsRisePort,
					FallPort = vmmNote.IsFallPort,
				};

				string lyric = vmmNote.Lyric;
				if (string.IsNullOrEmpty(lyric))
				{
					return false;
				}
				string phoneme = vmmNote.Phoneme;
				if (string.IsNullOrEmpty(phoneme))
				{
					return false;
				}

				// The note goes in at its relative position, and ApplyNote then gives the returned
				// note its vibrato, DVQM and singing-skill data.
				var vsmNote = musicalEditorVm.InsertNote(vsmMidiPart, new VSMRelTick(vmmNote.Position), noteEvent, noteExpression, lyric, phoneme, true);
				if (vsmNote == null)
				{
					return false;
				}
				if (!ApplyNote(vmmNote, vsmNote))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// メディアのMIDIパートのコントローラを適用する
		/// </summary>
		private bool ApplyMidiPartMidiControllers(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
		{
			// Controller types are enumerated by casting 0 to Length - 1, which reaches every
			// member only when the enum values run from zero without gaps. Types with no
			// controller or no VSM counterpart are skipped.
			int numTypes = Enum.GetValues(typeof(VMMMidiControllerType)).Length;
			for (int i = 0; i < numTypes; i++)
			{
				var vmmType = (VMMMidiControllerType)i;
				var controller = vmmMidiPart.GetMidiController(vmmType);
				if (controller == null)
				{
					continue;
				}

				VSMControllerType vsmType = VSMControllerType.Air;
				if (!ConvertMidiControllerType(vmmType, out vsmType))
				{
					continue;
				}

				ulong numEvents = controller.NumEvents;
				for (ulong j = 0; j < numEvents; j++)
				{
					var midiEvent = controller.GetEvent(j);
					// A null event is skipped, and a failed insert fails the part.
					if (midiEvent != null && vsmMidiPart.InsertController(new VSMRelTick(midiEvent.Position), vsmType, midiEvent.Value) == null)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// コントローラ種別を変換する
		/// </summary>
		private bool ConvertMidiControllerType(VMMMidiControllerType vmmType, out VSMControllerType vsmType)
		{
			// The out value needs a value even when the mapping fails. Each of the eleven listed
			// types maps to the VSM type of the same name, and any other returns false.
			vsmType = VSMControllerType.Air;
			switch (vmmType)
			{
			case VMMMidiControllerType.Air:
				vsmType = VSMControllerType.Air;
				return true;
			case VMMMidiControllerType.Breathiness:
				vsmType = VSMControllerType.Breathiness;
				return true;
			case VMMMidiControllerType.Brightness:
				vsmType = VSMControllerType.Brightness;
				return true;
			case VMMMidiControllerType.Character:
				vsmType = VSMControllerType.Character;
				return true;
			case VMMMidiControllerType.Clearness:
				vsmType = VSMControllerType.Clearness;
				return true;
			case VMMMidiControllerType.Dynamics:
				vsmType = VSMControllerType.Dynamics;
				return true;
			case VMMMidiControllerType.Exciter:
				vsmType = VSMControllerType.Exciter;
				return true;
			case VMMMidiControllerType.Growl:
				vsmType = VSMControllerType.Growl;
				return true;
			case VMMMidiControllerType.PitchBend:
				vsmType = VSMControllerType.PitchBend;
				return true;
			case VMMMidiControllerType.PitchBendSens:
				vsmType = VSMControllerType.PitchBendSens;
				return true;
			case VMMMidiControllerType.Portamento:
				vsmType = VSMControllerType.Portamento;
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// メディアのノートを適用する
		/// </summary>
		private bool ApplyNote(Note vmmNote, WIVSMNote vsmNote)
		{
			// The protection flag is copied first, then vibrato, DVQM and singing skill, stopping
			// at the first failure.
			vsmNote.IsProtected = vmmNote.IsProtected;
			if (!ApplyVibrato(vmmNote, vsmNote))
			{
				return false;
			}
			if (!ApplyDvqm(vmmNote, vsmNote))
			{
				return false;
			}
			if (!ApplySingingSkill(vmmNote, vsmNote))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// メディアのビブラートを適用する
		/// </summary>
		private bool ApplyVibrato(Note vmmNote, WIVSMNote vsmNote)
		{
			// A note without vibrato data fails, as does a vibrato type with no VSM counterpart.
			// Depth and rate parameters are then inserted as vibrato events at their positions,
			// and other parameter types are skipped.
			var vibrato = vmmNote.Vibrato;
			if (vibrato == null)
			{
				return false;
			}

			VSMVibratoType vibratoType = VSMVibratoType.None;
			if (!ConvertVibratoType(vibrato.Type, out vibratoType))
			{
				return false;
			}
			vsmNote.VibratoType = vibratoType;
			if (!vsmNote.SetVibratoDuration(vibrato.Duration))
			{
				return false;
			}

			int numTypes = Enum.GetValues(typeof(VMMVibratoParameterType)).Length;
			for (int i = 0; i < numTypes; i++)
			{
				var paramType = (VMMVibratoParameterType)i;
				VSMVibratoEventType eventType = VSMVibratoEventType.Depth;
				if (!ConvertToVibratoEventType(paramType, out eventType))
				{
					continue;
				}

				ulong numParameters = vibrato.GetNumParameters(paramType);
				for (ulong j = 0; j < numParameters; j++)
				{
					var parameter = vibrato.GetVibratoParameter(paramType, j);
					if (parameter != null && vsmNote.InsertVibratoEvent(parameter.Position, eventType, parameter.Value) == null)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// ビブラート種別を変換する
		/// </summary>
		private bool ConvertVibratoType(VMMVibratoType vmmType, out VSMVibratoType vsmType)
		{
			// Maps the seventeen listed types one to one (None, plus Extreme, Fast, Normal and
			// Slight 1 to 4); any other value returns false.
			vsmType = VSMVibratoType.None;
			switch (vmmType)
			{
			case VMMVibratoType.Extreme1:
				vsmType = VSMVibratoType.Extreme_1;
				return true;
			case VMMVibratoType.Extreme2:
				vsmType = VSMVibratoType.Extreme_2;
				return true;
			case VMMVibratoType.Extreme3:
				vsmType = VSMVibratoType.Extreme_3;
				return true;
			case VMMVibratoType.Extreme4:
				vsmType = VSMVibratoType.Extreme_4;
				return true;
			case VMMVibratoType.Fast1:
				vsmType = VSMVibratoType.Fast_1;
				return true;
			case VMMVibratoType.Fast2:
				vsmType = VSMVibratoType.Fast_2;
				return true;
			case VMMVibratoType.Fast3:
				vsmType = VSMVibratoType.Fast_3;
				return true;
			case VMMVibratoType.Fast4:
				vsmType = VSMVibratoType.Fast_4;
				return true;
			case VMMVibratoType.None:
				vsmType = VSMVibratoType.None;
				return true;
			case VMMVibratoType.Normal1:
				vsmType = VSMVibratoType.Normal_1;
				return true;
			case VMMVibratoType.Normal2:
				vsmType = VSMVibratoType.Normal_2;
				return true;
			case VMMVibratoType.Normal3:
				vsmType = VSMVibratoType.Normal_3;
				return true;
			case VMMVibratoType.Normal4:
				vsmType = VSMVibratoType.Normal_4;
				return true;
			case VMMVibratoType.Slight1:
				vsmType = VSMVibratoType.Slight_1;
				return true;
			case VMMVibratoType.Slight2:
				vsmType = VSMVibratoType.Slight_2;
				return true;
			case VMMVibratoType.Slight3:
				vsmType = VSMVibratoType.Slight_3;
				return true;
			case VMMVibratoType.Slight4:
				vsmType = VSMVibratoType.Slight_4;
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// ビブラートパラメータ種別をイベント種別に変換する
		/// </summary>
		private bool ConvertToVibratoEventType(VMMVibratoParameterType vmmParamType, out VSMVibratoEventType vsmEventType)
		{
			// Only Depth and Rate have event counterparts.
			vsmEventType = VSMVibratoEventType.Depth;
			switch (vmmParamType)
			{
			case VMMVibratoParameterType.Depth:
				vsmEventType = VSMVibratoEventType.Depth;
				return true;
			case VMMVibratoParameterType.Rate:
				vsmEventType = VSMVibratoEventType.Rate;
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// メディアのDVQMを適用する
		/// </summary>
		private bool ApplyDvqm(Note vmmNote, WIVSMNote vsmNote)
		{
			// Runs twice: i 0 handles the first DVQM (isFirst true) and i 1 the second. A missing
			// source or target DVQM, or a null comp ID, fails the note.
			for (int i = 0; i < 2; i++)
			{
				bool isFirst = (i == 0);

				var vmmDvqm = vmmNote.Dvqm(isFirst);
				if (vmmDvqm == null)
				{
					return false;
				}
				var vsmDvqm = vsmNote.GetDvqm(isFirst);
				if (vsmDvqm == null)
				{
					return false;
				}
				string compID = vmmDvqm.CompID;
				if (compID == null)
				{
					return false;
				}

				var levelNames = new List<string>();
				ulong numLevelNames = vmmDvqm.NumLevelNames;
				// A null level name fails the note, and empty names are dropped, so the names "a",
				// "", "b" pass on as "a", "b".
				for (ulong j = 0; j < numLevelNames; j++)
				{
					string levelName = vmmDvqm.GetLevelName(j);
					if (levelName == null)
					{
						return false;
					}
					if (levelName != string.Empty)
					{
						levelNames.Add(levelName);
					}
				}

				// Both setters run before the test, so the name IDs are set even when the database
				// ID is not. Speed, top factor and protection are copied only when both succeed;
				// otherwise they are left as they are and the loop goes on.
				bool isDBIDSet = vsmDvqm.SetDBIDByCompID(compID);
				bool isNameIDSet = vsmDvqm.SetNameIDByLevelNames(compID, levelNames);
				if (isDBIDSet && isNameIDSet)
				{
					if (!vsmDvqm.SetSpeed(vmmDvqm.Speed))
					{
						return false;
					}
					if (!vsmDvqm.SetTopFactor(vmmDvqm.TopFactor))
					{
						return false;
					}
					vsmDvqm.SetProtect(vmmDvqm.IsProtected);
				}
			}
			return true;
		}

		/// <summary>
		/// メディアの歌唱スキルを適用する
		/// </summary>
		private bool ApplySingingSkill(Note vmmNote, WIVSMNote vsmNote)
		{
			// A missing singing skill fails the note, and the weight duration is set before the
			// pre and post weights.
			var singingSkill = vmmNote.SingingSkill;
			if (singingSkill == null)
			{
				return false;
			}
			if (!vsmNote.SetHmmWeightDuration(singingSkill.Duration))
			{
				return false;
			}
			if (!vsmNote.SetHmmWeight(singingSkill.PreWeight, singingSkill.PostWeight))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// メディアのエフェクトを適用する
		/// </summary>
		private bool ApplyEffect(Effect vmmEffect, WIVSMEffect vsmEffect)
		{
			// Copies each source parameter by name and type onto the inserted effect, then
			// finishes MIDI effects that need a script.
			if (!(DataContext is TrackEditorViewModel))
			{
				return false;
			}

			for (ulong i = 0; i < vmmEffect.NumParameters; i++)
			{
				// A parameter without a name fails the effect.
				var parameter = vmmEffect.GetParameter(i);
				if (string.IsNullOrEmpty(parameter?.Name))
				{
					return false;
				}

				if (parameter.Name == "Bypass")
				{
					// "Bypass" sets the bypass flag instead of being stored as a value. It must be
					// Int32, and only 1 means bypassed, so any other integer clears the flag.
					if (parameter.Type != VMMEffectParameterType.Int32)
					{
						return false;
					}
					vsmEffect.IsBypassed = parameter.ValueInt == 1;
				}
				else
				{
					// Other parameters are added by their declared type; Unknown or any unlisted
					// type fails the effect.
					switch (parameter.Type)
					{
					case VMMEffectParameterType.Int32:
						if (vsmEffect.AddValueInt(parameter.Name, parameter.ValueInt) == null)
						{
							return false;
						}
						break;
					case VMMEffectParameterType.Float:
						if (vsmEffect.AddValueFloat(parameter.Name, parameter.ValueFloat) == null)
						{
							return false;
						}
						break;
					case VMMEffectParameterType.String:
						if (vsmEffect.AddValueString(parameter.Name, parameter.ValueString) == null)
						{
							return false;
						}
						break;
					case VMMEffectParameterType.Unknown:
					default:
						return false;
					}
				}
			}

			// The parent effect manager supplies the IDs compared below and must exist even for
			// audio effects, which skip the rest.
			var effectManager = vsmEffect.Parent;
			if (effectManager == null)
			{
				return false;
			}

			var midiEffect = vsmEffect as WIVSMMidiEffect;
			if (midiEffect != null)
			{
				if (midiEffect.Id == effectManager.GetMidiEffectID(VSMMidiEffectType.SingingSkill))
				{
					// The singing-skill effect gets its script path and its timing from
					// App.LuaManager.
					if (!App.LuaManager.SetScriptFilePathToMidiEffectSingingSkill(midiEffect))
					{
						return false;
					}
					if (!App.LuaManager.SetTimingToMidiEffectSingingSkill(midiEffect))
					{
						return false;
					}
				}
				else if (midiEffect.Id == effectManager.GetMidiEffectID(VSMMidiEffectType.RobotVoice))
				{
					// The robot-voice effect takes its script from the value of its "Mode"
					// parameter, read as a raw integer mode, and runs before rendering. A missing
					// Mode or an empty script path fails the effect.
					var modeValue = midiEffect.GetValueByName("Mode");
					if (modeValue == null)
					{
						return false;
					}
					string scriptPath = App.LuaManager.GetRobotVoiceScriptPath((VSMRobotVoiceModeType)modeValue.RawInt);
					if (string.IsNullOrEmpty(scriptPath))
					{
						return false;
					}
					midiEffect.ScriptFilePath = scriptPath;
					midiEffect.Timing = VSMMidiEffectTiming.BeforeRendering;
				}
			}
			return true;
		}
		#endregion

		#region 矩形選択ビュー関連
		/// <summary>
		/// 矩形選択ビューの描画開始
		/// </summary>
		/// <param name="pt">開始座標</param>
		public void BeginRectangleSelection(Point pt)
		{
			// Starts the selection box at pt with zero size, overwriting the shared _thickness.
			_thickness.Left = pt.X;
			_thickness.Top = pt.Y;
			_thickness.Right = 0;
			_thickness.Bottom = 0;
			xDragRectangle.Margin = _thickness;
			xDragRectangle.Width = 0;
			xDragRectangle.Height = 0;
			xDragRectangle.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 矩形選択ビューの描画中
		/// </summary>
		/// <param name="pt">現在の座標</param>
		/// <param name="ptStart">開始座標</param>
		public void UpdateRectangleSelection(Point pt, Point ptStart)
		{
			if (xDragRectangle.Visibility != Visibility.Visible)
			{
				return;
			}

			// Each quadrant takes the smaller coordinates as Left and Top and the differences as
			// positive sizes. Start (100, 50) and pt (40, 80) give left 40, top 50, width 60 and
			// height 30.
			if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
			{
				// 右下方向
				_thickness.Left = ptStart.X;
				_thickness.Top = ptStart.Y;
				_thickness.Right = 0;
				_thickness.Bottom = 0;
				xDragRectangle.Margin = _thickness;
				xDragRectangle.Width = pt.X - ptStart.X;
				xDragRectangle.Height = pt.Y - ptStart.Y;
			}
			else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
			{
				// 左下方向
				_thickness.Left = pt.X;
				_thickness.Top = ptStart.Y;
				_thickness.Right = 0;
				_thickness.Bottom = 0;
				xDragRectangle.Margin = _thickness;
				xDragRectangle.Width = ptStart.X - pt.X;
				xDragRectangle.Height = pt.Y - ptStart.Y;
			}
			else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
			{
				// 右上方向
				_thickness.Left = ptStart.X;
				_thickness.Top = pt.Y;
				_thickness.Right = 0;
				_thickness.Bottom = 0;
				xDragRectangle.Margin = _thickness;
				xDragRectangle.Width = pt.X - ptStart.X;
				xDragRectangle.Height = ptStart.Y - pt.Y;
			}
			else
			{
				// 左上方向
				_thickness.Left = pt.X;
				// Both differences are negative here, so the absolute values equal start minus pt.
				_thickness.Top = pt.Y;
				_thickness.Right = 0;
				_thickness.Bottom = 0;
				xDragRectangle.Margin = _thickness;
				xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
				xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
			}
		}

		/// <summary>
		/// 矩形選択ビューの描画終了
		/// </summary>
		public void EndRectangleSelection()
		{
			xDragRectangle.Width = 0;
			xDragRectangle.Height = 0;
			xDragRectangle.Visibility = Visibility.Hidden;
		}
		#endregion

		#region 移動サムネイル関連
		/// <summary>
		/// 選択中のパート・ブレークポイントの移動サムネイルを作成する
		/// </summary>
		public void BeginMove()
		{
			// Builds move thumbnails on xThumbnailCanvas for selected parts and for selected
			// volume and panpot points, each at the Y where its lane sits in the stack. posY
			// tracks the top of the current lane.
			var vm = DataContext as TrackEditorViewModel;
			if (vm?.Sequence == null)
			{
				return;
			}

			int volumeMin = WIVSMVolume.MinValue;
			int volumeMax = WIVSMVolume.MaxValue;
			int panpotMin = WIVSMPanpot.MinValue;
			int panpotMax = WIVSMPanpot.MaxValue;
			double posY = 0.0;
			foreach (WIVSMTrack track in vm.Sequence.Tracks)
			{
				// The sequence index and overlay brush are computed once per track, and the brush
				// is frozen so all of that track's part thumbnails share it.
				ulong trackIndex = vm.Sequence.IndexOf(track);
				var trackBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(track.Color));
				if (trackBrush.CanFreeze)
				{
					trackBrush.Freeze();
				}

				// パートのサムネイル
				bool hasSelectedPart = false;
				foreach (WIVSMPart part in track.Parts)
				{
					// A part gets a thumbnail only if it is selected and its track has a track
					// control. Its current time, length and track index are also stored as the
					// original values.
					var trackControl = FindTrackControl(part);
					if (trackControl?.Track != null)
					{
						if (part.IsSelected)
						{
							var thumbPart = new UIThumbPart()
							{
								Part = part,
								Time = part.AbsBegin.Tick,
								OriginalTime = part.AbsBegin.Tick,
								Y = posY,
								Length = part.DurationTick,
								OriginalLength = part.DurationTick,
								TrackIndex = (int)trackIndex,
								OriginalTrackIndex = (int)trackIndex,
								ThumbHeight = trackControl.ActualHeight,
								Background = trackBrush,
								WidthPerTick = vm.WidthPerTick,
							};
							xThumbnailCanvas.Children.Add(thumbPart);
							hasSelectedPart = true;
						}
					}
				}
				// posY moves past the track control whether or not a thumbnail was made.
				posY += FindTrackControl(track)?.ActualHeight ?? 0.0;

				// Volume and panpot thumbnails are made only for tracks with at least one selected
				// part; other tracks just add their lane heights to posY.
				if (!hasSelectedPart)
				{
					posY += FindVolumeLaneControl(track)?.ActualHeight ?? 0.0;
					posY += FindPanpotLaneControl(track)?.ActualHeight ?? 0.0;
					continue;
				}

				// 音量のサムネイル
				var volumeLane = FindVolumeLaneControl(track);
				if (volumeLane == null)
				{
					continue;
				}
				// Selected volume points become thumbnails scaled to the WIVSMVolume range and the
				// lane height, with the value as the tooltip.
				foreach (WIVSMTrackVolume volume in track.Volumes)
				{
					if (volume.IsSelected)
					{
						var thumbBreakPoint = new UIThumbBreakPoint()
						{
							BreakPoint = volume,
							Time = (int)volume.RelPosition,
							OriginalTime = (int)volume.RelPosition,
							Y = posY,
							Value = volume.Value,
							OriginalValue = volume.Value,
							ToolTip = string.Format("{0}", volume.Value),
							TrackIndex = (int)trackIndex,
							OriginalTrackIndex = (int)trackIndex,
							Minimum = volumeMin,
							Maximum = volumeMax,
							Background = _brushPencilToolThumbnail,
							WidthPerTick = vm.WidthPerTick,
							ViewHeight = volumeLane.ActualHeight,
						};
						xThumbnailCanvas.Children.Add(thumbBreakPoint);
					}
				}
				posY += volumeLane.ActualHeight;

				// 定位のサムネイル
				var panpotLane = FindPanpotLaneControl(track);
				if (panpotLane == null)
				{
					continue;
				}
				// Panpot points are handled the same way, using the WIVSMPanpot range.
				foreach (WIVSMPanpot panpot in track.Panpots)
				{
					if (panpot.IsSelected)
					{
						var thumbBreakPoint = new UIThumbBreakPoint()
						{
							BreakPoint = panpot,
							Time = (int)panpot.RelPosition,
							OriginalTime = (int)panpot.RelPosition,
							Y = posY,
							Value = panpot.Value,
							OriginalValue = panpot.Value,
							ToolTip = string.Format("{0}", panpot.Value),
							TrackIndex = (int)trackIndex,
							OriginalTrackIndex = (int)trackIndex,
							Minimum = panpotMin,
							Maximum = panpotMax,
							Background = _brushPencilToolThumbnail,
							WidthPerTick = vm.WidthPerTick,
							ViewHeight = panpotLane.ActualHeight,
						};
						xThumbnailCanvas.Children.Add(thumbBreakPoint);
					}
				}
				posY += panpotLane.ActualHeight;
			}
		}

		/// <summary>
		/// パートの移動サムネイルのリストを返す
		/// </summary>
		/// <returns>パートの移動サムネイルのリスト</returns>
		public List<UIThumbPart> GetThumbParts()
		{
			// Returns only the part thumbnails, in canvas order; break-point thumbnails on the
			// same canvas are skipped.
			var thumbParts = new List<UIThumbPart>();
			foreach (var item in xThumbnailCanvas.Children)
			{
				var thumbPart = item as UIThumbPart;
				if (thumbPart != null)
				{
					thumbParts.Add(thumbPart);
				}
			}
			return thumbParts;
		}
		#endregion
	}
}
