/*
 * Draws and edits a master-volume curve for a WPF track editor. Breakpoints appear as UIBreakPoint
 * elements on xBreakPointCanvas, and the curve joining them is split into UIStraightLine segments
 * of at most _maxLineLength ticks on xLineCanvas. Edit previews go on xThumbnailCanvas, and a
 * song-position marker sits on xGuideCanvas. The view model's UpdateViewEvent drives UpdateView,
 * which chooses a full rebuild, an in-place refresh or an incremental insert/remove for each
 * notification. Zoom is applied by scaling shared transforms. Height changes are stretched at once
 * and redrawn after a 300 ms timer. Drag, pencil and rectangle editing follow Begin/Update/End
 * call sequences, keeping state in DragPoints, PrevDragPoint and the thumbnail canvas between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public partial class MasterTrackView : TrackViewBase
	{
		/// <summary>
		/// Reused as the drag rectangle's margin; only Left and Top ever get nonzero values, so the
		/// rectangle is placed by its top-left corner.
		/// </summary>
		private Thickness _thickness;
		/// <summary>
		/// Half-size of a drawn breakpoint in view units. ConvertViewPointToMasterVolumeValue
		/// insets the value range by this amount at the top and bottom.
		/// </summary>
		private const double _mastervolumeBreakPointRadius = 2.5;
		/// <summary>
		/// Largest tick span one UIStraightLine may cover; CreateLineObject splits longer spans
		/// into several lines.
		/// </summary>
		private const int _maxLineLength = 20000;

		/// <summary>
		/// On change, the new zoom goes into ScaleX of both transforms, so every canvas stretches
		/// horizontally without rebuilding its elements.
		/// </summary>
		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
			TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner
			( typeof( MasterTrackView ),
				new PropertyMetadata( 1.0,
				( d, e ) =>
				{
					var v = d as MasterTrackView;
					if ( d != null )
					{
						double value = (double)e.NewValue;
						v._scaleTransformGuide.ScaleX = value;
						v._scaleTransformTrack.ScaleX = value;
					}
				} )
			);

		/// <summary>
		/// Write-only wrapper; the value is only read back through the property-changed callback.
		/// </summary>
		public double ViewCanvasHorizontalZoom
		{
			set { SetValue( ViewCanvasHorizontalZoomProperty, value ); }
		}

		/// <summary>
		/// Shared with MasterHeaderView. UpdateTrackHeight sets it to 0 when there is no sequence
		/// or the track is folded.
		/// </summary>
		public static readonly DependencyProperty TrackHeightProperty =
			MasterHeaderView.TrackHeightProperty.AddOwner( typeof( MasterTrackView ) );

		private double TrackHeight
		{
			get { return (double)GetValue( TrackHeightProperty ); }
			set { SetValue( TrackHeightProperty, value ); }
		}

		/// <summary>
		/// TrackHeight at the last full draw or refresh. While a resize is pending, TrackHeight /
		/// _drawHeight is used as the temporary vertical scale, e.g. drawn at 100 and resized to
		/// 150 gives ScaleY 1.5 until the timer redraws.
		/// </summary>
		private double _drawHeight;

		/// <summary>
		/// Postpones the real redraw after a height change so that repeated resizes cost one
		/// redraw.
		/// </summary>
		private DispatcherTimer _delayDrawingTimer;

		/// <summary>
		/// Each change replaces the attached interaction behaviors to match the new mode.
		/// </summary>
		public static readonly DependencyProperty EditModeProperty =
			TrackView.EditModeProperty.AddOwner( typeof( MasterTrackView ),
				new PropertyMetadata( EditMode.Idle,
				( d, e ) =>
				{
					( d as MasterTrackView ).EditModePropertyChanged( e );
				} )
			);
		public EditMode EditMode
		{
			get { return (EditMode)GetValue( EditModeProperty ); }
			set { SetValue( EditModeProperty, value ); }
		}

		/// <summary>
		/// Defaults to tick -1; each change moves the marker horizontally without rebuilding it.
		/// </summary>
		public static readonly DependencyProperty SongPositionProperty =
			MainViewModel.SongPositionProperty.AddOwner( typeof( MasterTrackView ),
				new PropertyMetadata( (VSMAbsTick)(-1),
				( d, e ) =>
				{
					( d as MasterTrackView ).SongPositionPropertyChanged( e );
				} )
			);
		/// <summary>
		/// The getter is private; outside code can only push positions in.
		/// </summary>
		public VSMAbsTick SongPosition
		{
			private get { return (VSMAbsTick)GetValue( SongPositionProperty ); }
			set { SetValue( SongPositionProperty, value ); }
		}

		#region Line Objects
		/// <summary>
		/// Loaded from resources and frozen in the Loaded handler; they stay null until then, so
		/// drawing needs Loaded to have run with a view model.
		/// </summary>
		private Brush _brushMastervolumeBreakPoint;
		private Brush _brushMastervolumeBreakPointSelected;
		private Pen _penMastervolumeLine;
		#endregion

		#region Thumbnail Object
		private Brush _brushBreakPointThumb;
		private Pen _penBreakPointThumb;
		private Brush _brushPencilToolThumbnail;
		private Pen _penPencilToolThumbnail;
		#endregion

		#region Drawing Material
		/// <summary>
		/// The guide canvas has its own transform so the track ScaleY stretch during resizing never
		/// affects the song-position marker; the other four canvases share _scaleTransformTrack.
		/// </summary>
		private ScaleTransform _scaleTransformGuide = new ScaleTransform( 1, 1 );
		private ScaleTransform _scaleTransformTrack = new ScaleTransform( 1, 1 );
		/// <summary>
		/// Only X of this translate changes; the marker geometry itself always starts at x 0.
		/// </summary>
		private TranslateTransform _songPosTranslate = new TranslateTransform( 0, 0 );
		private Path _pathSongPos = new Path();
		#endregion

		/// <summary>
		/// Pencil stroke points in (tick, value) space, kept sorted by tick; cleared by
		/// EndBreakPointDrag.
		/// </summary>
		public List<Point> DragPoints { get; set; } = new List<Point>();

		/// <summary>
		/// (-1, -1) marks that no earlier pencil point exists, which skips the overwrite sweep in
		/// UpdateDragPencilThumbnail.
		/// </summary>
		public Point PrevDragPoint { get; set; } = new Point( -1, -1 );

		/// <summary>
		/// Attaches transforms and the redraw timer. Resource and view-model wiring waits for
		/// Loaded, because those need the visual tree and the DataContext.
		/// </summary>
		public MasterTrackView()
		{
			// VSMServer св═ёьбдЛ
			InitializeComponent();

			xGuideCanvas.RenderTransform = _scaleTransformGuide;
			xTempObjectCanvas.RenderTransform = _scaleTransformTrack;
			xThumbnailCanvas.RenderTransform = _scaleTransformTrack;
			xBreakPointCanvas.RenderTransform = _scaleTransformTrack;
			xLineCanvas.RenderTransform = _scaleTransformTrack;

			// Удцюўчюь·џ vVs╡ýй¤
			_delayDrawingTimer = new DispatcherTimer( DispatcherPriority.Normal );
			// Each height notification stops and restarts the timer, so Tick fires once, 300 ms
			// after the last change in a burst.
			_delayDrawingTimer.Interval = TimeSpan.FromMilliseconds( 300 );
			_delayDrawingTimer.Tick += OnDelayDrawingTimerTick;

			// The binding source is the view itself, not its DataContext, so the menu is placed
			// from a property on this control.
			Binding binding = new Binding( "ContextMenuPlacementRectangle" );
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			BindingOperations.SetBinding( xContextMenu, ContextMenu.PlacementRectangleProperty, binding );

			// З├╗сЗзэ
			this.Loaded += OnMasterTrackViewLoaded;
		}

		// ГЯ┬ВЬ§╝Ш
		public UIBreakPoint FindUIBreakPoint( Point pt )
		{
			// Returns the first element whose IsHit reports a hit for the raw view point. Children
			// are kept sorted by tick, so on overlap the left-most breakpoint wins; returns null
			// without a view model or children.
			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return null; }

			var vchildren = xBreakPointCanvas?.VirtualChildren;
			if ( vchildren == null ) { return null; }

			for ( int i = 0; i < vchildren.Count; i++ )
			{
				var item = vchildren[i] as UIBreakPoint;
				if ( item?.IsHit( vm, pt, TrackHeight ) == true )
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns every breakpoint inside the rectangle, or an empty list when there is no view
		/// model or canvas.
		/// </summary>
		public List<UIBreakPoint> FindUIBreakPoints( Rect rc )
		{
			var ret = new List<UIBreakPoint>();

			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return ret; }

			// X and Width are turned into ticks before hit-testing, while Y and Height stay in
			// view units for IsHitInside.
			rc.X = vm.CalcViewPositionToTick( rc.X, true );
			rc.Width = vm.CalcViewPositionToTick( rc.Width, true );

			var vchildren = xBreakPointCanvas?.VirtualChildren;
			if ( vchildren == null ) { return ret; }

			for ( int i = 0; i < vchildren.Count; i++ )
			{
				var item = vchildren[i] as UIBreakPoint;
				if ( item?.IsHitInside( vm, rc, TrackHeight ) == true )
				{
					ret.Add( item );
				}
			}
			return ret;
		}
		#region Events
		/// <summary>
		/// Finishes setup once the control is in the tree. If DataContext is not a
		/// TrackEditorViewModel yet, it returns before unsubscribing, so the work is retried on the
		/// next Loaded.
		/// </summary>
		void OnMasterTrackViewLoaded( object sender, RoutedEventArgs args )
		{
			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			// лыИщ ┴щ╚▒
			xCanvasGrid.Margin = new Thickness( vm.ViewLeftMargin, 0, 0, 0 );

			// лыИщ Line Objects
			_brushMastervolumeBreakPoint = FindResource( "MasterVolumeBreakPointFillBrush" ) as Brush;
			// Freezing the shared brushes and pens lets the many elements that reuse them render
			// without change tracking.
			if ( _brushMastervolumeBreakPoint.CanFreeze ) { _brushMastervolumeBreakPoint.Freeze(); }
			_brushMastervolumeBreakPointSelected = FindResource( "MasterVolumeBreakPointSelectedBrush" ) as Brush;
			if ( _brushMastervolumeBreakPointSelected.CanFreeze ) { _brushMastervolumeBreakPointSelected.Freeze(); }
			// The curve pen reuses the unselected breakpoint brush, so line and points share a
			// colour.
			_penMastervolumeLine = new Pen( _brushMastervolumeBreakPoint, 1 );
			if ( _penMastervolumeLine.CanFreeze ) { _penMastervolumeLine.Freeze(); }

			// лыИщ Thumbnail
			// BreakPointThumb
			_brushBreakPointThumb = FindResource( "BreakPointThumbBrush" ) as Brush;
			if ( _brushBreakPointThumb.CanFreeze ) { _brushBreakPointThumb.Freeze(); }
			_penBreakPointThumb = new Pen( _brushBreakPointThumb, 1 );
			if ( _penBreakPointThumb.CanFreeze ) { _penBreakPointThumb.Freeze(); }
			//  PencilToolThumbnail
			_brushPencilToolThumbnail = FindResource( "MasterVolumeThumbFillBrush" ) as Brush;
			if ( _brushPencilToolThumbnail.CanFreeze ) { _brushPencilToolThumbnail.Freeze(); }
			_penPencilToolThumbnail = new Pen( _brushPencilToolThumbnail, 1 );
			if ( _penPencilToolThumbnail.CanFreeze ) { _penPencilToolThumbnail.Freeze(); }

			// SongPosition Л°лы╝Г╝К©Л╣ё
			_pathSongPos.Data = new LineGeometry();
			_pathSongPos.Style = FindResource( "SongPositionStyle" ) as Style;
			_pathSongPos.RenderTransform = _songPosTranslate;
			_pathSongPos.Name = "SongPos";
			// Added to the guide canvas so the marker scales with zoom but never with the track's
			// temporary ScaleY.
			xGuideCanvas.Children.Add( _pathSongPos );

			// ▓▀╝г VM Ыпюг (г╩уюэ)
			vm.UpdateViewEvent += new UpdateViewEventHandler( UpdateView );
			// Unsubscribing keeps a later Loaded event (e.g. after re-parenting) from adding a
			// second UpdateView subscription.
			this.Loaded -= OnMasterTrackViewLoaded;
		}

		void OnMasterTrackViewSizeChanged( object sender, SizeChangedEventArgs args )
		{
			// Rebuilds the marker so its length follows the current TrackHeight.
			DrawSongPosition();
		}

		// Г╚┘╠х═фъ╬ё VM ╦цщэь╕с·ъ╤ь.
		void OnDelayDrawingTimerTick( object sender, EventArgs args )
		{
			// Stopping first makes the timer one-shot; UpdateView restarts it for the next height
			// change.
			_delayDrawingTimer.Stop();

			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			// ▓▀╝Ш
			RedrawTrackCanvas( vm );

			// ╝г╠г ║ЯЪД, MasterHeader ╗Ую╩
			vm.UpdateViewport();
		}
		#endregion

		/// <summary>
		/// Handles view-model notifications. Each case matches one exact typeFlags value, and every
		/// handled case ends by refreshing the master-volume viewport.
		/// </summary>
		protected override void UpdateView( object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null )
		{
			if ( typeFlags == UpdateViewTypeFlag.None ) { return; }

			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			switch ( typeFlags )
			{
				// New or replaced sequence: rebuild every breakpoint and line from scratch at the
				// new height.
				case UpdateViewTypeFlag.Sequence:
					// lК©Ё лыИщ ╚ъ╦ы
					UpdateTrackHeight( vm );
					DrawTrackCanvas( vm );
					vm.UpdateMasterVolumeViewport();
					break;

				// ║╬д╘ Г╩торэ II
				case UpdateViewTypeFlag.HorizontalZoomed:
					// Existing elements are repositioned with the new WidthPerTick, and the marker
					// is moved to match.
					RedrawTrackCanvas( vm );
					MoveSongPosition( vm );
					vm.UpdateMasterVolumeViewport();
					break;

				// lяЫ б§╬╪╣§ ж┘
				case UpdateViewTypeFlag.MasterTrackHeight:
					UpdateTrackHeight( vm );
					// With an earlier height to scale from, stretch now and redraw on the timer;
					// after a 0 height (e.g. a folded track) there is nothing to stretch, so
					// redraw immediately.
					if ( 0 < _drawHeight )
					{
						_scaleTransformTrack.ScaleY = TrackHeight / _drawHeight;
						_delayDrawingTimer.Stop();
						_delayDrawingTimer.Start();
					}
					else
					{
						RedrawTrackCanvas( vm );
						vm.UpdateMasterVolumeViewport();
					}

					break;

				// Selection changes only alter colours and positions, so an in-place refresh is
				// enough.
				case UpdateViewTypeFlag.AllParameterSelection:
					RedrawTrackCanvas( vm );
					vm.UpdateMasterVolumeViewport();
					break;

				case UpdateViewTypeFlag.MasterVolumeSelection:
					RedrawTrackCanvas( vm );
					vm.UpdateMasterVolumeViewport();
					break;

				// Model notifications are applied incrementally: inserted and removed volumes add
				// or drop elements, and moved or changed ones refresh just those elements; all
				// three paths rebuild the lines.
				case UpdateViewTypeFlag.Model:
					// MasterVolumes
					if ( observer.ObjectsType == typeof( WIVSMMasterVolume ) )
					{
						switch ( observer.NotifyType )
						{
							case VSMNotifyType.DidInsert:
								var vols1 = observer?.Objects?.ConvertAll( obj => obj as WIVSMMasterVolume );
								InsertBreakPoints( vm, vols1 );
								break;

							case VSMNotifyType.DidRemove:
								var vols2 = observer?.Objects?.ConvertAll( obj => obj as WIVSMMasterVolume );
								RemoveBreakPoints( vm, vols2 );
								break;

							case VSMNotifyType.DidUpdatePos:
							case VSMNotifyType.DidUpdateValue:
								var vols3 = observer?.Objects?.ConvertAll( obj => obj as WIVSMMasterVolume );
								RedrawValueChangedBreakPoints( vm, vols3 );
								break;
						}
					}

					// Г©Ё
					vm.UpdateMasterVolumeViewport();
					break;
			}
		}

		/// <summary>
		/// A folded track and a missing sequence both give height 0, which later sends UpdateView's
		/// height case to the immediate redraw.
		/// </summary>
		void UpdateTrackHeight( TrackEditorViewModel vm )
		{
			var sequence = vm?.Sequence;
			TrackHeight = ( null == sequence ) ? 0 : ( sequence.IsMasterVolumeTrackFolded ? 0 : sequence.HeightMasterVolumeTrack );
		}

		/// <summary>
		/// Matches a UIBreakPoint to its model object with Equals; returns null for a null volume
		/// or an empty canvas.
		/// </summary>
		UIBreakPoint FindUIBreakPoint( WIVSMMasterVolume volume )
		{
			if ( null == volume || ( xBreakPointCanvas?.VirtualChildren?.Count ?? 0 ) == 0 )
			{
				return null;
			}

			for ( int i = 0; i < xBreakPointCanvas.VirtualChildren.Count; i++ )
			{
				var item = xBreakPointCanvas.VirtualChildren[i] as UIBreakPoint;
				if ( item?.BreakPoint?.Equals( volume ) == true )
				{
					return item;
				}
			}
			return null;
		}

		// ▓▀╝Ш
		void DrawTrackCanvas( TrackEditorViewModel vm )
		{
			// Clears both canvases first, so a missing sequence leaves an empty track rather than
			// stale elements.
			xBreakPointCanvas.ClearElement();
			xLineCanvas.ClearElement();

			if ( null == vm?.Sequence )
			{
				return;
			}

			// BreakPoint № Línь
			List<WIVSMMasterVolume> masterVolumes = vm.Sequence.MasterVolumes;

			// №ЗсЗ
			InsertBreakPoints( vm, masterVolumes );

			// After a full draw the elements match TrackHeight, so the stretch is reset and the
			// drawn height recorded.
			_scaleTransformTrack.ScaleY = 1;
			_drawHeight = TrackHeight;
		}

		// ▓▀╝Ш(сжСуЗ нС Мн ▓▀╝Ш)
		void RedrawTrackCanvas( TrackEditorViewModel vm )
		{
			// Refreshes the existing elements from their model objects without creating new ones.
			// Lines are only resized and moved here, not rebuilt, so their breakpoint lists stay
			// as CreateLineObject last made them.
			_scaleTransformTrack.ScaleY = 1;

			// UIControl ╗Ую╩
			var breakPoints = xBreakPointCanvas?.VirtualChildren;
			if ( breakPoints == null ) { return; }

			// BreakPoint ╗Ую╩
			for ( int i = 0; i < breakPoints.Count; i++ )
			{
				var item = breakPoints[i] as UIBreakPoint;
				if ( item != null )
				{
					item.Time = (int)item.BreakPoint.RelPosition;
					item.Value = item.BreakPoint.Value;
					// The tooltip shows the value divided by 10 with one decimal, e.g. 123 shows
					// as "12.3" and 5 as "0.5".
					item.ToolTip = string.Format( "{0:##0.0}", (double)item.Value / 10 );
					item.IsSelected = item.BreakPoint.IsSelected;
					item.Background = item.IsSelected ? _brushMastervolumeBreakPointSelected : _brushMastervolumeBreakPoint;
					item.WidthPerTick = vm.WidthPerTick;
					item.ViewHeight = TrackHeight;
					// Horizontal place is tick × WidthPerTick; every element sits at top 0 and
					// spans the full ViewHeight.
					Canvas.SetLeft( item, item.Time * item.WidthPerTick );
					Canvas.SetTop( item, 0 );
					item.InvalidateVisual();
				}
			}

			// ╝Ш¤е щ¤е
			xBreakPointCanvas.VirtualChildren.Sort( ( a, b ) => a.Time - b.Time );

			var lines = xLineCanvas.VirtualChildren;
			if ( lines == null ) { return; }

			// Line ╗Ую╩
			for ( int i = 0; i < lines.Count; i++ )
			{
				var item = lines[i] as UIStraightLine;
				if ( item != null )
				{
					item.WidthPerTick = vm.WidthPerTick;
					item.ViewHeight = TrackHeight;
					// A line starts at its first breakpoint's tick and is as wide as the tick span
					// to its last, e.g. ticks 480 to 960 at 0.1 per tick give left 48 and width
					// 48.
					Canvas.SetLeft( item, item.BreakPoints[0].Time * item.WidthPerTick );
					Canvas.SetTop( item, 0 );
					item.Width = ( item.BreakPoints[item.BreakPoints.Count - 1].Time - item.BreakPoints[0].Time ) * item.WidthPerTick;
					for ( int j = 0; j < item.BreakPoints.Count; j++ )
					{
						item.BreakPoints[j].ViewHeight = TrackHeight;
					}
					item.InvalidateVisual();
				}
			}

			// Records the height the elements now match, so a later height change scales from it.
			_drawHeight = TrackHeight;
		}

		// ▓▀╝Ш == Мэ╚ц BreakPoint
		void RedrawValueChangedBreakPoints( TrackEditorViewModel vm, List<WIVSMMasterVolume> volumes )
		{
			// Refreshes only the listed volumes' elements, re-sorts because positions may have
			// moved, then rebuilds every line, since one moved point changes the segments on both
			// sides.
			if ( vm == null || volumes == null ) { return; }

			for ( int i = 0; i < volumes.Count; i++ )
			{
				var volume = volumes[i];
				if ( volume != null )
				{
					var item = FindUIBreakPoint( volume );
					if ( item != null )
					{
						item.Time = (int)item.BreakPoint.RelPosition;
						item.Value = item.BreakPoint.Value;
						item.ToolTip = string.Format( "{0:##0.0}", (double)item.Value / 10 );
						item.IsSelected = item.BreakPoint.IsSelected;
						item.Background = item.IsSelected ? _brushMastervolumeBreakPointSelected : _brushMastervolumeBreakPoint;
						item.WidthPerTick = vm.WidthPerTick;
						item.ViewHeight = TrackHeight;
						Canvas.SetLeft( item, item.Time * item.WidthPerTick );
						Canvas.SetTop( item, 0 );
						item.InvalidateVisual();
					}
				}
			}

			// ╝Ш¤е щ¤е
			xBreakPointCanvas.VirtualChildren.Sort( ( a, b ) => a.Time - b.Time );

			CreateLineObject( vm );
		}

		// лыИщ ║пуя
		void RedrawThumbnailCanvas( TrackEditorViewModel vm )
		{
			// Resets the stretch and passes the current scale and height to each thumbnail element
			// so it re-renders at the right size.
			_scaleTransformTrack.ScaleY = 1;

			foreach ( var child in xThumbnailCanvas.Children )
			{
				var item = child as UIControl;
				if ( item != null )
				{
					item.WidthPerTick = vm.WidthPerTick;
					item.ViewHeight = TrackHeight;
					item.InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole curve from the tick-sorted breakpoints. It walks them in order and
		/// adds each to the open line. Before the first one, it adds a default-value point at the
		/// tick of view position 0; after the last, it adds a point at the song end with the last
		/// value. When the open line's reported length reaches _maxLineLength, the line is closed
		/// and a new one starts from a copy of its tail. Long gaps are bridged with flat filler
		/// lines every _maxLineLength ticks.
		/// </summary>
		void CreateLineObject( TrackEditorViewModel vm )
		{
			xLineCanvas.ClearElement();

			if ( 0 == xBreakPointCanvas.VirtualChildren.Count )
			{
				return;
			}

			int lastIndex = 0;
			UIBreakPoint endBP = xBreakPointCanvas.VirtualChildren[xBreakPointCanvas.VirtualChildren.Count - 1] as UIBreakPoint;
			UIBreakPoint prevBP = null;

			UIStraightLine line = new UIStraightLine()
			{
				Minimum = WIVSMVolume.MinValue,
				Maximum = WIVSMVolume.MaxValue,
				PenLine = _penMastervolumeLine,
				WidthPerTick = vm.WidthPerTick,
				ViewHeight = TrackHeight
			};

			for ( UIBreakPoint bp = xBreakPointCanvas.VirtualChildren[lastIndex] as UIBreakPoint; bp != null; )
			{
				// ┤ТщЬ°БPoint ╣жЭэ╩±│§ит┬ж
				if ( prevBP == null )
				{
					if ( 0 < bp.Time )
					{
						// Only when the first breakpoint is after tick 0, so the curve reaches
						// left from the first point at the default value.
						line.BreakPoints.Add( new UIBreakPoint() { Time = vm.CalcViewPositionToTick( 0, true ), Value = WIVSMVolume.DefaultValue } );
					}
				}

				// Мэ╚цBreakPoint лРёї▓х
				line.BreakPoints.Add( bp );

				// ╣жЭэлРёї▓хПЙ┼╩╟ _maxLineLength ЖЄи╫┬ж┴С
				if ( _maxLineLength <= line.GetLineLength() )
				{
					// Б┌▀╨Б█Line ╚ъ╦ы ╝ыИ
					line.BreakPoints.Remove( bp );
					// A closed line's width and left come from its own breakpoints in the same way
					// RedrawTrackCanvas computes them later.
					line.Width = line.GetLineLength() * vm.WidthPerTick;
					line.Height = 0;
					Canvas.SetLeft( line, line.GetHeadBreakPoint().Time * vm.WidthPerTick );
					Canvas.SetTop( line, 0 );

					// Б┌▀╨Б█Line ═Яэи
					xLineCanvas.AddElement( line );

					// Б┌▀╨Б█лШ Line ╗Ую╩лзЮ╕┼Ё╔╖
					UIBreakPoint lastBP = new UIBreakPoint() { Time = line.GetTailBreakPoint().Time, Value = line.GetTailBreakPoint().Value };
					line = new UIStraightLine()
					{
						Minimum = WIVSMVolume.MinValue,
						Maximum = WIVSMVolume.MaxValue,
						PenLine = _penMastervolumeLine,
						WidthPerTick = vm.WidthPerTick,
						ViewHeight = TrackHeight
					};
					line.BreakPoints.Add( lastBP );

					// БЁБЁ БЁлзЮ╕Line ╗Ую╩
					// ╝ы┬▐ифЙ═ VSM.WIVSMMasterVolume лыИщлыИщ
					if ( _maxLineLength < bp.Time - line.GetHeadBreakPoint().Time )
					{
						for ( int i = line.GetHeadBreakPoint().Time + _maxLineLength; i < bp.Time; i += _maxLineLength )
						{
							UIBreakPoint lineLengthBP = new UIBreakPoint() { Time = i, Value = lastBP.Value };
							line.BreakPoints.Add( lineLengthBP );
							line.Width = line.GetLineLength() * vm.WidthPerTick;
							line.Height = 0;
							Canvas.SetLeft( line, line.GetHeadBreakPoint().Time * vm.WidthPerTick );
							Canvas.SetTop( line, 0 );
							xLineCanvas.AddElement( line );

							line = new UIStraightLine()
							{
								Minimum = WIVSMVolume.MinValue,
								Maximum = WIVSMVolume.MaxValue,
								PenLine = _penMastervolumeLine,
								WidthPerTick = vm.WidthPerTick,
								ViewHeight = TrackHeight
							};
							line.BreakPoints.Add( lineLengthBP );
						}
					}

					// @╝Б®БPoint ╩Чхх@╝Б®Б═юР БPoint л│ЁоЭэ╩бЁё▓х
					line.BreakPoints.Add( bp );
				}

				// Бс╫У
				prevBP = bp;

				// Бь╝Б®БBreakPoint
				if ( bp.Equals( endBP ) )
				{
					// Ending on the last child, checked with Equals, lets the final pass below add
					// the song-end point.
					bp = null;
				}
				else
				{
					lastIndex++;
					bp = xBreakPointCanvas.VirtualChildren[lastIndex] as UIBreakPoint;
				}

				// ЮilЯxЬ§
				if ( bp == null )
				{
					// ╝ы┬▐ифЙ═ VSM.WIVSMMasterVolume лыИщлыИщ
					UIBreakPoint lastBP = new UIBreakPoint() { Time = vm.SongEnd.Tick, Value = prevBP.Value };

					// Extends the curve flat at the last breakpoint's value up to the song end.
					line.BreakPoints.Add( lastBP );

					// ┤Яфыз╗Line ╚ъ╦ы╩пуяББх
					if ( _maxLineLength < line.GetLineLength() )
					{
						// Б┌▀╨Б█Line ╗Ую╩
						line.BreakPoints.Remove( lastBP );
						// Same split as for inner breakpoints, so the run to the song end also
						// obeys _maxLineLength.
						line.Width = line.GetLineLength() * vm.WidthPerTick;
						line.Height = 0;
						Canvas.SetLeft( line, line.GetHeadBreakPoint().Time * vm.WidthPerTick );
						Canvas.SetTop( line, 0 );

						// Б┌▀╨Б█Line ═Яэи
						xLineCanvas.AddElement( line );

						// Б┌▀╨Б█лШ Line ╗Ую╩лзЮ╕┼Ё╔╖
						UIBreakPoint secondLastBP = new UIBreakPoint() { Time = line.GetTailBreakPoint().Time, Value = line.GetTailBreakPoint().Value };
						line = new UIStraightLine()
						{
							Minimum = WIVSMVolume.MinValue,
							Maximum = WIVSMVolume.MaxValue,
							PenLine = _penMastervolumeLine,
							WidthPerTick = vm.WidthPerTick,
							ViewHeight = TrackHeight
						};
						line.BreakPoints.Add( secondLastBP );

						// БЁ БЁ лзЮ╕Line ╗Ую╩
						if ( _maxLineLength < lastBP.Time - line.GetHeadBreakPoint().Time )
						{
							// Fillers here carry the value of the tail copied from the closed
							// line, keeping the run to the song end flat.
							for ( int i = line.GetHeadBreakPoint().Time + _maxLineLength; i < lastBP.Time; i += _maxLineLength )
							{
								UIBreakPoint lineLengthBP = new UIBreakPoint() { Time = i, Value = secondLastBP.Value };
								line.BreakPoints.Add( lineLengthBP );
								line.Width = line.GetLineLength() * vm.WidthPerTick;
								line.Height = 0;
								Canvas.SetLeft( line, line.GetHeadBreakPoint().Time * vm.WidthPerTick );
								Canvas.SetTop( line, 0 );
								xLineCanvas.AddElement( line );

								line = new UIStraightLine()
								{
									Minimum = WIVSMVolume.MinValue,
									Maximum = WIVSMVolume.MaxValue,
									PenLine = _penMastervolumeLine,
									WidthPerTick = vm.WidthPerTick,
									ViewHeight = TrackHeight
								};
								line.BreakPoints.Add( lineLengthBP );
							}
						}
						line.BreakPoints.Add( lastBP );
					}
				}
			}

			// Sorting puts the points in tick order even if the song-end point falls before the
			// last breakpoint, before the final line is sized and added.
			if ( 0 != line.BreakPoints.Count )
			{
				// ╝Ё Б┌▀╨Б█Line ╗Ую╩
				line.BreakPoints.Sort( ( a, b ) => a.Time - b.Time );
				line.Width = line.GetLineLength() * vm.WidthPerTick;
				line.Height = 0;
				Canvas.SetLeft( line, line.GetHeadBreakPoint().Time * vm.WidthPerTick );
				Canvas.SetTop( line, 0 );

				// Б┌▀╨Б█Line ═Яэи
				xLineCanvas.AddElement( line );
			}
		}

		/// <summary>
		/// Creates one UIBreakPoint per non-null volume with its tick, value, selection brush and
		/// tooltip, then sorts the canvas by tick and rebuilds the lines; used both for full draws
		/// and for insert notifications.
		/// </summary>
		void InsertBreakPoints( TrackEditorViewModel vm, List<WIVSMMasterVolume> volumes )
		{
			if ( vm == null || volumes == null ) { return; }

			for ( int i = 0; i < volumes.Count; i++ )
			{
				var volume = volumes[i];
				if ( volume != null )
				{
					// BreakPoint лРёї▓х
					UIBreakPoint item = new UIBreakPoint()
					{
						BreakPoint = volume,
						IsSelected = volume.IsSelected,
						Time = (int)volume.RelPosition,
						Value = volume.Value,
						ToolTip = string.Format( "{0:##0.0}", (double)volume.Value / 10 ),
						Minimum = WIVSMVolume.MinValue,
						Maximum = WIVSMVolume.MaxValue,
						Background = volume.IsSelected ? _brushMastervolumeBreakPointSelected : _brushMastervolumeBreakPoint,
						ViewHeight = TrackHeight,
						SnapsToDevicePixels = false
					};

					// лыИщ ╗Ую╩лЦ Ё­хт┬ж ▓х
					Canvas.SetLeft( item, item.Time * vm.WidthPerTick );
					// Items are laid out in unscaled tick × WidthPerTick space; zoom is applied
					// afterwards by the shared transform.
					Canvas.SetTop( item, 0 );

					// лыИщ ═Яэи
					xBreakPointCanvas.AddElement( item );
				}
			}

			// ╝Ш¤е щ¤е
			xBreakPointCanvas.VirtualChildren.Sort( ( a, b ) => a.Time - b.Time );

			CreateLineObject( vm );
		}

		/// <summary>
		/// For each non-null volume, removes the first element whose BreakPoint equals it, then
		/// re-sorts and rebuilds the lines.
		/// </summary>
		void RemoveBreakPoints( TrackEditorViewModel vm, List<WIVSMMasterVolume> volumes )
		{
			if ( vm == null || volumes == null ) { return; }

			for ( int i = 0; i < volumes.Count; i++ )
			{
				var volume = volumes[i];
				if ( volume != null )
				{
					for ( int j = 0; j < xBreakPointCanvas.VirtualChildren.Count; j++ )
					{
						var item = xBreakPointCanvas.VirtualChildren[j] as UIBreakPoint;
						if ( volume.Equals( item?.BreakPoint ) )
						{
							xBreakPointCanvas.RemoveElement( item );
							// Only the first match is removed per volume.
							break;
						}
					}
				}
			}

			// ╝Ш¤е щ¤е
			xBreakPointCanvas.VirtualChildren.Sort( ( a, b ) => a.Time - b.Time );

			CreateLineObject( vm );
		}

		/// <summary>
		/// Each mode clears the current behaviors and adds its own set; a mode with no case here
		/// leaves the current behaviors attached.
		/// </summary>
		void EditModePropertyChanged( DependencyPropertyChangedEventArgs args )
		{
			EditMode em = (EditMode)args.NewValue;
			var behaviors = Interaction.GetBehaviors( this );

			switch ( em )
			{
				// Idle
				case EditMode.Idle:
					behaviors.Clear();
					break;
				// Arrow
				case EditMode.Arrow:
					behaviors.Clear();
					behaviors.Add( new MasterTrackViewArrowIdleBehavior() );
					behaviors.Add( new MasterTrackViewArrowDragWaitBehavior() );
					behaviors.Add( new MasterTrackViewRectangleSelectBehavior() );
					behaviors.Add( new MasterTrackViewBreakPointMoveWaitBehavior() );
					behaviors.Add( new MasterTrackViewBreakPointMoveBehavior() );
					behaviors.Add( new MasterTrackViewSongPositionJumpBehavior() );
					break;
				// Pencil
				case EditMode.Pencil:
					behaviors.Clear();
					behaviors.Add( new MasterTrackViewPencilIdleBehavior() );
					behaviors.Add( new MasterTrackViewBreakPointInsertWaitBehavior() );
					behaviors.Add( new MasterTrackViewBreakPointInsertBehavior() );
					break;
				// Scissors
				case EditMode.Scissors:
					behaviors.Clear();
					behaviors.Add( new MasterTrackViewScissorsIdleBehavior() );
					break;
			}
		}

		/// <summary>
		/// Does nothing until a view model is attached, since the marker's X needs WidthPerTick.
		/// </summary>
		void SongPositionPropertyChanged( DependencyPropertyChangedEventArgs args )
		{
			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			MoveSongPosition( vm );
		}

		/// <summary>
		/// A vertical segment from 0 to TrackHeight at x 0; the translate moves it along the time
		/// axis.
		/// </summary>
		void DrawSongPosition()
		{
			_pathSongPos.Data = new LineGeometry()
			{
				StartPoint = new Point( 0, 0 ),
				EndPoint = new Point( 0, TrackHeight )
			};
		}

		void MoveSongPosition( TrackEditorViewModel vm )
		{
			// Tick times unscaled width per tick; the default position -1 places the marker one
			// tick left of the origin.
			_songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
		}

		// View pointLЬ М╦ чэ (Canvas ▓ЦС╓ позхpoint, 0║кф╦ др)
		public void ConvertViewPointToMasterVolumeValue( ref Point pt )
		{
			// Turns a view point into (tick, value) in place; without a view model the point is
			// left unchanged.
			TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			int min = WIVSMVolume.MinValue;
			int max = WIVSMVolume.MaxValue;

			pt.X = vm.CalcViewPositionToTick( pt.X, true );

			double themeWindowMargin = 5;
			double trackY = TrackHeight - themeWindowMargin;
			// The usable height is TrackHeight − 5, so y = TrackHeight − 2.5 maps to min and y =
			// 2.5 maps to max, linearly between; e.g. TrackHeight 105 gives 100 units of height
			// for the whole value range.
			double gridly = ( max - min ) / trackY;
			pt.Y = (int)Math.Round( ( TrackHeight - pt.Y - _mastervolumeBreakPointRadius ) * gridly + min, MidpointRounding.AwayFromZero );
			// Points above or below the usable band are clamped to max or min.
			pt.Y = Math.Max( min, Math.Min( max, pt.Y ) );
		}

		// лыИщ БPoint ╕╨┬Ё
		public bool RemoveMasterVolume( int start, int end, bool isAllDelete )
		{
			var sequence = ( this.DataContext as TrackEditorViewModel )?.Sequence;
			if ( null == sequence ) { return false; }

			// Walks the volumes from last to first, so removing one never shifts an index that is
			// still to be visited. The tick range is inclusive at both ends. Returns false at the
			// first failed removal, keeping the removals already made.
			for ( ulong count = sequence.NumMasterVolumes; 0 < count; count-- )
			{
				var volume = sequence.GetMasterVolume( count - 1 );
				if ( null == volume )
				{
					continue;
				}

				// лыИщ ▀ўж═
				if ( start <= volume.RelPosition && volume.RelPosition <= end )
				{
					// isAllDelete removes every volume in range. Otherwise, volumes referenced by
					// a UIThumbBreakPoint on the thumbnail canvas are kept.
					if ( isAllDelete )
					{
						if ( !sequence.RemoveMasterVolume( volume ) )
						{
							return false;
						}
					}
					else
					{
						// xThumbnailCanvasлРёї▓х лторэ╔Ь╗И
						bool isExist = false;
						for ( int i = 0; i < xThumbnailCanvas.Children.Count; i++ )
						{
							var item = xThumbnailCanvas.Children[i] as UIThumbBreakPoint;
							if ( item?.BreakPoint?.Equals( volume ) == true )
							{
								isExist = true;
								break;
							}
						}
						if ( false == isExist )
						{
							if ( !sequence.RemoveMasterVolume( volume ) )
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		public void UpdateDragPencilThumbnail( Point ptInsert )
		{
			// Adds one pencil sample and rebuilds the pencil preview from all samples.
			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			// View point Б┌Т Mastervolume точpoint
			ConvertViewPointToMasterVolumeValue( ref ptInsert );

			// PrevDragPointLЬ позхpoint М чэь╕ DragPoints лзЮ╕ крпа.
			if ( PrevDragPoint.X != -1 )
			{
				// Sweeping over ticks already drawn replaces them. Moving right from 100 to 160
				// drops points with 100 < X ≤ 160; moving left from 160 to 100 drops 100 ≤ X <
				// 160; staying on one tick drops points on that tick.
				if ( PrevDragPoint.Y != -1 )
				{
					if ( 0 != DragPoints.Count )
					{
						for ( int i = DragPoints.Count - 1; 0 <= i; i-- )
						{
							if ( PrevDragPoint.X < ptInsert.X )
							{
								if ( PrevDragPoint.X < DragPoints[i].X )
								{
									if ( DragPoints[i].X <= ptInsert.X )
									{
										DragPoints.RemoveAt( i );
									}
								}
							}
							else if ( ptInsert.X < PrevDragPoint.X )
							{
								if ( ptInsert.X <= DragPoints[i].X )
								{
									if ( DragPoints[i].X < PrevDragPoint.X )
									{
										DragPoints.RemoveAt( i );
									}
								}
							}
							else if ( PrevDragPoint.X == ptInsert.X )
							{
								if ( ptInsert.X == DragPoints[i].X )
								{
									DragPoints.RemoveAt( i );
								}
							}
						}
					}
				}
			}

			DragPoints.Add( ptInsert );
			DragPoints.Sort( ( a, b ) => (int)( a.X - b.X ) );   // Мй·А╗Ужё╔Ч ╝Ё
			// Stored after the sweep, so the next call sweeps from this point.
			PrevDragPoint = ptInsert;

			// х─▓╣╝ы
			int min = WIVSMVolume.MinValue;
			int max = WIVSMVolume.MaxValue;

			// Тчь╕лыИщ
			xThumbnailCanvas.Children.Clear();

			// Walks the sorted samples. A point element is added only where the value changes, yet
			// each sample still gets a line from the one before, so runs of equal values draw as
			// flat lines.
			UIThumbBreakPoint prevThumbnailBP = null;
			UIThumbBreakPoint thumbnailBP = null;
			UIThumbBreakPointLine tumbnailBPLine = null;
			foreach ( Point pt in DragPoints )
			{
				thumbnailBP = new UIThumbBreakPoint()
				{
					Time = (int)pt.X,
					Value = (int)pt.Y,
					ToolTip = string.Format( "{0}", pt.Y ),
					Minimum = min,
					Maximum = max,
					Background = _brushPencilToolThumbnail,
					WidthPerTick = vm.WidthPerTick,
					ViewHeight = TrackHeight
				};

				if ( null == prevThumbnailBP )
				{
					xThumbnailCanvas.Children.Add( thumbnailBP );
				}
				// ёЗТ╩х
				else if ( prevThumbnailBP.Value != thumbnailBP.Value )
				{
					xThumbnailCanvas.Children.Add( thumbnailBP );
				}

				// Б┌▀╨Б█REdrawThumbnailCanvas() лРє©╣жЭэлРЭЧ
				if ( null != prevThumbnailBP )
				{
					tumbnailBPLine = new UIThumbBreakPointLine()
					{
						BreakPointPrev = prevThumbnailBP,
						BreakPointNext = thumbnailBP,
						PenLine = _penPencilToolThumbnail,
						WidthPerTick = vm.WidthPerTick,
						ViewHeight = TrackHeight
					};
					xThumbnailCanvas.Children.Add( tumbnailBPLine );
				}

				prevThumbnailBP = thumbnailBP;
			}
			// лыИщ х─▓╣╗Ую╩лзЮ╕Canvas х─▓╣╗Ую╩
			RedrawThumbnailCanvas( vm );
		}

		public void BeginBreakPointDrag()
		{
			// Snapshots every selected volume into a thumbnail with its original tick and value;
			// UpdateBreakPointDrag offsets from this snapshot, so it must run first.
			var vm = DataContext as TrackEditorViewModel;
			if ( vm?.Sequence == null ) { return; }

			xThumbnailCanvas.Children.Clear();
			UIThumbBreakPoint thumbnailBP = null;
			UIThumbBreakPoint prevThumbnailBP = null;
			// Thumbnails follow model index order, and each consecutive pair of selected volumes
			// is joined by a preview line.
			for ( ulong i = 0, count = vm.Sequence.NumMasterVolumes; i < count; i++ )
			{
				var volume = vm.Sequence.GetMasterVolume( i );
				if ( volume.IsSelected )
				{
					thumbnailBP = new UIThumbBreakPoint()
					{
						BreakPoint = volume,
						Time = (int)volume.RelPosition,
						OriginalTime = (int)volume.RelPosition,
						Value = volume.Value,
						OriginalValue = volume.Value,
						Minimum = WIVSMVolume.MinValue,
						Maximum = WIVSMVolume.MaxValue,
						Background = _brushBreakPointThumb,
						WidthPerTick = vm.WidthPerTick,
						ViewHeight = TrackHeight
					};
					xThumbnailCanvas.Children.Add( thumbnailBP );

					// Тч лыИщ
					if ( null != prevThumbnailBP )
					{
						UIThumbBreakPointLine thumbnailBPLine = new UIThumbBreakPointLine()
						{
							BreakPointPrev = prevThumbnailBP,
							BreakPointNext = thumbnailBP,
							PenLine = _penBreakPointThumb,
							WidthPerTick = vm.WidthPerTick,
							ViewHeight = TrackHeight
						};
						xThumbnailCanvas.Children.Add( thumbnailBPLine );
					}

					prevThumbnailBP = thumbnailBP;
				}
			}
		}

		/// <summary>
		/// Moves every drag thumbnail by the same tick and value offset. The tick offset comes from
		/// where the pointer puts the grabbed breakpoint, and the value offset from the pointer's
		/// vertical travel since ptStart.
		/// </summary>
		public void UpdateBreakPointDrag( Point pt, Point ptStart, UIBreakPoint targetBp )
		{
			var vm = DataContext as TrackEditorViewModel;
			if ( vm == null ) { return; }

			int min = WIVSMVolume.MinValue;
			int max = WIVSMVolume.MaxValue;
			// Because the offset is measured from the grabbed breakpoint's model tick, that
			// breakpoint lands on the pointer's tick; negative pointer ticks are clamped to 0.
			int originalTime = (int)targetBp.BreakPoint.RelPosition;

			int newTime = vm.CalcViewPositionToTick( pt.X, true );
			if ( newTime < 0 ) { newTime = 0; }

			// Both ratios reduce to −min − y/TrackHeight × (max − min), so the value offset grows
			// as the pointer moves up, e.g. a range of 200 over a height of 100 gives +20 for 10
			// px upward.
			int prevYRatio = (int)( ptStart.Y / TrackHeight * ( max - min ) );
			prevYRatio = max - min - prevYRatio - max;

			int newYRatio = (int)( pt.Y / TrackHeight * ( max - min ) );
			newYRatio = max - min - newYRatio - max;

			int changeTime = newTime - originalTime;
			int changeValue = newYRatio - prevYRatio;

			// БЁ хьЯЗМями Тъс^
			var tempBp = xThumbnailCanvas.Children[0] as UIThumbBreakPoint;
			// If the first thumbnail would go below tick 0, the offset is reduced so it lands
			// exactly on 0, e.g. tick 30 with offset −50 gives offset −30.
			if ( tempBp.BreakPoint.RelPosition + changeTime < 0 )
			{
				changeTime -= (int)tempBp.BreakPoint.RelPosition + changeTime;
			}

			// Skips redrawing when neither offset changed.
			if ( 0 != changeTime || 0 != changeValue )
			{
				foreach ( var child in xThumbnailCanvas.Children )
				{
					if ( child is UIThumbBreakPoint )
					{
						UIThumbBreakPoint bp = child as UIThumbBreakPoint;
						if ( bp != null )
						{
							bp.Time = bp.OriginalTime + changeTime;
							bp.Value = bp.OriginalValue + changeValue;
							// Values are clamped to the volume range after applying the offset, so
							// points at the limit stay there while others move.
							bp.Value = Math.Max( min, Math.Min( max, bp.Value ) );
							bp.InvalidateVisual();
						}
					}
					else if ( child is UIThumbBreakPointLine )
					{
						( child as UIThumbBreakPointLine )?.InvalidateVisual();
					}
				}
			}
		}

		/// <summary>
		/// Ends both breakpoint drags and pencil strokes by dropping previews and samples;
		/// PrevDragPoint keeps its last value.
		/// </summary>
		public void EndBreakPointDrag()
		{
			xThumbnailCanvas.Children.Clear();
			DragPoints.Clear();
		}

		// Rectangle сжчэ м©
		public void BeginRectangleSelection( Point pt )
		{
			// Shows a zero-size rectangle at the press point; UpdateRectangleSelection grows it.
			_thickness.Left = pt.X;
			_thickness.Top = pt.Y;
			_thickness.Right = 0;
			_thickness.Bottom = 0;
			xDragRectangle.Margin = _thickness;
			xDragRectangle.Width = 0;
			xDragRectangle.Height = 0;
			xDragRectangle.Visibility = Visibility.Visible;
		}

		// Rectangle сжчэ ╗Ую╩
		public void UpdateRectangleSelection( Point pt, Point ptStart )
		{
			// Only acts while the rectangle is visible. Each quadrant sets the top-left corner to
			// the smaller X and Y of the two points and the size to their distances, so dragging
			// in any direction gives a positive size.
			if ( Visibility.Visible == xDragRectangle.Visibility )
			{
				if ( 0 <= ( pt.X - ptStart.X ) && 0 <= ( pt.Y - ptStart.Y ) )
				{
					_thickness.Left = ptStart.X;
					_thickness.Top = ptStart.Y;
					_thickness.Right = 0;
					_thickness.Bottom = 0;
					xDragRectangle.Margin = _thickness;
					xDragRectangle.Width = pt.X - ptStart.X;
					xDragRectangle.Height = pt.Y - ptStart.Y;
				}
				else if ( ( pt.X - ptStart.X ) < 0 && 0 <= ( pt.Y - ptStart.Y ) )
				{
					_thickness.Left = pt.X;
					_thickness.Top = ptStart.Y;
					_thickness.Right = 0;
					_thickness.Bottom = 0;
					xDragRectangle.Margin = _thickness;
					xDragRectangle.Width = ptStart.X - pt.X;
					xDragRectangle.Height = pt.Y - ptStart.Y;
				}
				else if ( 0 <= ( pt.X - ptStart.X ) && ( pt.Y - ptStart.Y ) < 0 )
				{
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
					_thickness.Left = pt.X;
					_thickness.Top = pt.Y;
					_thickness.Right = 0;
					_thickness.Bottom = 0;
					xDragRectangle.Margin = _thickness;
					xDragRectangle.Width = Math.Abs( ptStart.X - pt.X );
					xDragRectangle.Height = Math.Abs( ptStart.Y - pt.Y );
				}
			}
		}
		
		// Rectangle сжчэ║Ыф╦
		public void EndRectangleSelection()
		{
			// Resets the size as well as hiding the rectangle, so the next selection does not
			// briefly show the old one.
			xDragRectangle.Width = 0;
			xDragRectangle.Height = 0;
			xDragRectangle.Visibility = Visibility.Hidden;
		}
	}
}
