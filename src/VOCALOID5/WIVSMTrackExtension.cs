/*
 * Derives a track's drawing colors from its track color via TrackColorTable by changing only the
 * alpha: 76 for selected fill, 255 for selected stroke, 38 for unselected fill and 127 for
 * unselected stroke. The overlay color comes from a separate table lookup unchanged. Each brush
 * method builds a new SolidColorBrush from its color and freezes it when possible, so every call
 * returns its own read-only brush.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class WIVSMTrackExtension
    {
        public static Color GetSelectedFillColor(this WIVSMTrack track)
        {
            Color color = TrackColorTable.GetTrackColor(track.Color);

            // The table color's own alpha is discarded; only R, G and B are kept, so the alpha
            // given here decides transparency.
            return Color.FromArgb(76, color.R, color.G, color.B); //Opacity30%
        }

        public static Brush GetSelectedFillBrush(this WIVSMTrack track)
        {
            // A frozen brush can be shared across threads and skips change tracking, which suits
            // brushes created for drawing.
            SolidColorBrush brush = new SolidColorBrush(track.GetSelectedFillColor());

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        public static Color GetSelectedStrokeColor(this WIVSMTrack track)
        {
            Color color = TrackColorTable.GetTrackColor(track.Color);

            return Color.FromArgb(255, color.R, color.G, color.B); //Opacity100%
        }

        public static Brush GetSelectedStrokeBrush(this WIVSMTrack track)
        {
            SolidColorBrush brush = new SolidColorBrush(track.GetSelectedStrokeColor());

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        public static Color GetUnselectedFillColor(this WIVSMTrack track)
        {
            Color color = TrackColorTable.GetTrackColor(track.Color);

            return Color.FromArgb(38, color.R, color.G, color.B); //Opacity15%
        }

        public static Brush GetUnselectedFillBrush(this WIVSMTrack track)
        {
            SolidColorBrush brush = new SolidColorBrush(track.GetUnselectedFillColor());

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        public static Color GetUnselectedStrokeColor(this WIVSMTrack track)
        {
            Color color = TrackColorTable.GetTrackColor(track.Color);

            return Color.FromArgb(127, color.R, color.G, color.B); //Opacity50%
        }

        public static Brush GetUnselectedStrokeBrush(this WIVSMTrack track)
        {
            SolidColorBrush brush = new SolidColorBrush(track.GetUnselectedStrokeColor());

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        public static Color GetOverlayFillColor(this WIVSMTrack track)
        {
            return TrackColorTable.GetTrackOverlayColor(track.Color);
        }

        public static Brush GetOverlayFillBrush(this WIVSMTrack track)
        {
            SolidColorBrush brush = new SolidColorBrush(track.GetOverlayFillColor());

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }
    }
}
