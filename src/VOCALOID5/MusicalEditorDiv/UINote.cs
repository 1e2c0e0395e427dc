using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A note of the active part: the bar on its key row, with its lyric and phonemes drawn in
    /// the row below it, where the lyric input field opens.
    /// </summary>
    public class UINote : UIControl
    {
        private Rect _rect;

        static UINote()
        {
            // The selection redraw only swaps Foreground, so it has to repaint the note.
            ForegroundProperty.OverrideMetadata(typeof(UINote), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public MusicalEditorViewModel VM { get; set; }

        public WIVSMNote Note { get; set; }

        public int Length { get; set; }

        public int Number { get; set; }

        public string Lyrics { get; set; }

        public string Phoneme { get; set; }

        public NoteFormattedText FormattedTexts { get; set; }

        public bool IsVisibleLyrics { get; set; }

        /// <summary>
        /// Dashed outline drawn around a note whose phonemes are protected.
        /// </summary>
        public Pen BrokenPen { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = 0;
            _rect.Y = 0;
            _rect.Width = Math.Max(ActualWidth, 0);
            _rect.Height = ActualHeight;
            dc.DrawRectangle(Foreground, null, _rect);
            if (Note?.IsProtected == true && BrokenPen != null)
            {
                dc.DrawRectangle(null, BrokenPen, _rect);
            }

            if (!IsVisibleLyrics || FormattedTexts == null || VM == null)
            {
                return;
            }
            FormattedText lyric = FormattedTexts.GetLyricFormattedText(VM.LyricInputMode);
            FormattedText phoneme = FormattedTexts.GetPhonemeFormattedText(VM.LyricInputMode);
            if (lyric != null)
            {
                dc.DrawText(lyric, new Point(0, ActualHeight));
            }
            if (phoneme != null)
            {
                dc.DrawText(phoneme, new Point((lyric?.Width ?? 0) + 2, ActualHeight));
            }
        }

        /// <summary>
        /// The note bar in view coordinates.
        /// </summary>
        private Rect GetNoteRect(MusicalEditorViewModel vm)
        {
            return new Rect(Time * vm.WidthPerTick, (MainViewModel.MaxKeyNumber - Number) * vm.OneKeyHeight,
                Length * vm.WidthPerTick, vm.OneKeyHeight);
        }

        public bool IsHitNote(MusicalEditorViewModel vm, Point pt, double viewHeight)
        {
            return GetNoteRect(vm).Contains(pt);
        }

        /// <summary>
        /// The lyric area: the row below the note, as wide as the note or its lyric text.
        /// </summary>
        public bool IsHitLyric(MusicalEditorViewModel vm, Point pt, double viewHeight)
        {
            if (!IsVisibleLyrics)
            {
                return false;
            }
            Rect rect = GetNoteRect(vm);
            FormattedText lyric = FormattedTexts?.GetLyricFormattedText(vm.LyricInputMode);
            rect.Y += rect.Height;
            if (lyric != null)
            {
                rect.Width = Math.Max(rect.Width, lyric.Width);
                rect.Height = lyric.Height;
            }
            return rect.Contains(pt);
        }

        /// <summary>
        /// The rectangle's X is in ticks and its Y in view pixels.
        /// </summary>
        public bool IsHitInside(MusicalEditorViewModel vm, Rect targetRect)
        {
            _rect.X = Time;
            _rect.Y = (MainViewModel.MaxKeyNumber - Number) * vm.OneKeyHeight;
            _rect.Width = Length;
            _rect.Height = vm.OneKeyHeight;
            return targetRect.IntersectsWith(_rect);
        }
    }
}
