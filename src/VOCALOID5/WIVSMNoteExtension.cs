/*
 * Gives a note its drawing colors and brushes by going up two parent levels to its track and
 * calling the track's extension methods, answering black when that track is null. Notes on one
 * track therefore share its colors. The background brush alone ignores the note and track and
 * returns a new opaque gray (55,55,55) brush on each call.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class WIVSMNoteExtension
    {
        public static Color GetSelectedFillColor(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetSelectedFillColor();
            }
            else
            {
                return Colors.Black;
            }
        }

        public static Brush GetSelectedFillBrush(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetSelectedStrokeBrush();
            }
            else
            {
                return Brushes.Black;
            }
        }

        public static Color GetUnselectedFillColor(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetUnselectedFillColor();
            }
            else
            {
                return Colors.Black;
            }
        }

        public static Brush GetUnselectedFillBrush(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetUnselectedFillBrush();
            }
            else
            {
                return Brushes.Black;
            }
        }

        public static Brush GetBackgroundFillBrush(this WIVSMNote note)
        {
            // Freezing makes the brush read-only and usable from other threads. CanFreeze is
            // checked because Freeze throws on a brush that cannot be frozen.
            Brush b = new SolidColorBrush(Color.FromArgb(255, 55, 55, 55));

            if (b.CanFreeze)
            {
                b.Freeze();
            }

            return b;
        }

        public static Color GetOverlayFillColor(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetOverlayFillColor();
            }
            else
            {
                return Colors.Black;
            }
        }

        public static Brush GetOverlayFillBrush(this WIVSMNote note)
        {
            WIVSMTrack track = note.Parent.Parent;

            if (track != null)
            {
                return track.GetOverlayFillBrush();
            }
            else
            {
                return Brushes.Black;
            }
        }
    }
}
