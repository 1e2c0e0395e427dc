using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A rendered phoneme shown in Emotion mode on the key row of its pitch.
    /// </summary>
    public class UIEmotionPhoneme : UIControl
    {
        public int Length { get; set; }

        public int Number { get; set; }

        public string Phoneme { get; set; }

        public FormattedText FormattedPhoneme { get; set; }

        public bool IsVisiblePhoneme { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (IsVisiblePhoneme && FormattedPhoneme != null)
            {
                dc.DrawText(FormattedPhoneme, new Point(0, 0));
            }
        }
    }
}
