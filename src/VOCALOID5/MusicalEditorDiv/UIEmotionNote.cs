using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv.PianorollView;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A note as drawn in Emotion mode, with the handles that the emotion behaviors drag. The
    /// velocity handle lies one key height before the note; the first half of the note holds the
    /// attack handles and the second half the release and vibrato handles, the weights in the
    /// upper half of the row and the speed or length handles in the lower half. A note without
    /// a release effect has the vibrato length handle and then the vibrato pad in that lower half.
    /// </summary>
    public class UIEmotionNote : UIControl
    {
        public MusicalEditorViewModel VM { get; set; }

        public WIVSMNote Note { get; set; }

        public int Length { get; set; }

        public int Number { get; set; }

        public Pen FramePen { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Background, FramePen, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        public FindEmotionObjectArgs IsHit(Point pt)
        {
            var none = new FindEmotionObjectArgs(null, HitObjectTypeEnum.None, double.NaN, double.NaN, false);
            if (VM == null || Note == null)
            {
                return none;
            }
            double left = Time * VM.WidthPerTick;
            double right = left + Length * VM.WidthPerTick;
            double middle = (left + right) / 2;
            double top = (MainViewModel.MaxKeyNumber - Number) * VM.OneKeyHeight;
            if (pt.Y < top || top + VM.OneKeyHeight <= pt.Y)
            {
                return none;
            }
            bool upper = pt.Y < top + VM.OneKeyHeight / 2;
            if (left - VM.OneKeyHeight <= pt.X && pt.X < left)
            {
                return new FindEmotionObjectArgs(this, HitObjectTypeEnum.Velocity, left - VM.OneKeyHeight, left, true);
            }
            if (left <= pt.X && pt.X < middle)
            {
                if (upper)
                {
                    return !Note.GetDvqm(true).IsEmpty
                        ? new FindEmotionObjectArgs(this, HitObjectTypeEnum.AttackDvqmTopFactor, left, middle, false)
                        : new FindEmotionObjectArgs(this, HitObjectTypeEnum.AttackHmmWeight, left, middle, false);
                }
                return !Note.GetDvqm(true).IsEmpty
                    ? new FindEmotionObjectArgs(this, HitObjectTypeEnum.AttackDvqmSpeed, left, middle, true)
                    : new FindEmotionObjectArgs(this, HitObjectTypeEnum.HmmWeightDuration, left, right, true);
            }
            if (middle <= pt.X && pt.X <= right)
            {
                if (upper)
                {
                    return !Note.GetDvqm(false).IsEmpty
                        ? new FindEmotionObjectArgs(this, HitObjectTypeEnum.ReleaseDvqmTopFactor, middle, right, false)
                        : new FindEmotionObjectArgs(this, HitObjectTypeEnum.ReleaseHmmWeight, middle, right, false);
                }
                return !Note.GetDvqm(false).IsEmpty
                    ? new FindEmotionObjectArgs(this, HitObjectTypeEnum.ReleaseDvqmSpeed, middle, right, true)
                    : pt.X < (middle + right) / 2
                        ? new FindEmotionObjectArgs(this, HitObjectTypeEnum.VibratoLength, middle, right, true)
                        : new FindEmotionObjectArgs(this, HitObjectTypeEnum.Vibrato, middle, right, false);
            }
            return none;
        }
    }
}
