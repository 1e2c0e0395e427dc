/*
 * Supplies the shared parts of a track lane control: it rescales the lane's draw height when the
 * vertical zoom changes and draws a vertical divide-part line at a tick position. The
 * DividePartLine value is shared with TrackView through AddOwner, and each change rebuilds the
 * line's geometry only when the value names this control's track. Loading clears the line and
 * applies its style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public abstract class TrackControlBase : TrackControlLaneControlBase
    {
        /// <summary>
        /// Write-only setter that goes through SetValue, so the property-changed callback below
        /// redraws the line.
        /// </summary>
        public DividePartLineArgs DividePartLine { set { SetValue(DividePartLineProperty, value); } }

        protected const double _partFontSize = 7.5;
        protected const double _partFrameThickness = 0.5;
        protected const double _rangeNearFindPart = 5.0;
        protected Brush _foregroundBrush;
        public abstract Grid CanvasGrid { get; }
        protected void InitializeTrackControl()
        {
            _foregroundBrush = FindResource("TrackEditorPartForegroundBrush") as Brush;
        }

        protected void OnTrackControlLoaded(object sender, RoutedEventArgs args)
        {
            // Drops any line geometry set before the control loaded.
            _pathDividePartLine.Data = null;
            _pathDividePartLine.Style = FindResource("DividePartLineStyle") as Style;
        }

        protected Path _pathDividePartLine = new Path();

        protected override void SliderVerticalZoomPropertyChenged(DependencyPropertyChangedEventArgs args)
        {
            if (Track == null)
            {
                return;
            }

            // For example, HeightTrackLane 40 at zoom 1.5 gives DrawHeight 60.
            DrawHeight = Track.HeightTrackLane * (double)args.NewValue;
            // The lane's own lane-height case redraws its parts at the new DrawHeight; the view
            // model's VerticalZoom notice comes before this value reaches the lane.
            UpdateView(this, UpdateViewTypeFlag.TrackLaneHeight, null, Track);
        }

        public static readonly DependencyProperty DividePartLineProperty =
            TrackView.DividePartLineProperty.AddOwner(
                typeof(TrackControlBase),
                new PropertyMetadata(new DividePartLineArgs(null, 0),
                (d, e) => (d as TrackControlBase).DividePartLinePropertyChanged(e)));

        private void DividePartLinePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            DividePartLineArgs dpla = (DividePartLineArgs)args.NewValue;
            // A value naming another track, or a negative time, hides this lane's line, so only
            // the named lane shows it.
            if (Track == null || Track.Equals(dpla.Track) == false || dpla.Time < 0)
            {
                _pathDividePartLine.Data = null;
                return;
            }

            TrackEditorViewModel vmodel = DataContext as TrackEditorViewModel;
            if (vmodel == null)
            {
                // Without the view model, the line drawn earlier stays as it was.
                return;
            }

            GeometryGroup geo = new GeometryGroup();
            // Converts ticks to pixels: Time 480 at WidthPerTick 0.1 puts the line at x = 48.
            var pos = dpla.Time * vmodel.WidthPerTick;
            Point start = new Point(pos, 0);
            // The line spans the control's height as measured when the value changes.
            Point end = new Point(pos, ActualHeight);
            geo.Children.Add(new LineGeometry(start, end));

            _pathDividePartLine.Data = geo;
        }
    }
}
