/*
 * Builds, once per note, WPF FormattedText objects for the lyric and the phoneme under each lyric
 * input mode, so a renderer can fetch ready-made text for the current mode instead of rebuilding
 * it. The constructor fills two arrays indexed by the mode's integer value, and the two getters
 * only read them back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class NoteFormattedText
    {
        /// <summary>
        /// One slot per declared mode, sized from the enum's value count and indexed by (int)mode;
        /// the phoneme array below uses the same layout.
        /// </summary>
        private FormattedText[] _lyricFormattedTexts = new FormattedText[Enum.GetValues(typeof(LyricInputModeEnum)).Length];
        private FormattedText[] _phonemeFormattedTexts = new FormattedText[Enum.GetValues(typeof(LyricInputModeEnum)).Length];

        public NoteFormattedText(
            Typeface typeface,
            string lyrics,
            string phoneme,
            double fontSizeLyric,
            double fontSizePhoneme,
            Brush letterModeLyricBrush,
            Brush phoneticSymbolModeLyricBrush,
            Brush letterModePhonemeBrush,
            Brush phoneticSymbolModePhonemeBrush)
        {
            // Every filled slot gets the same text, typeface and font sizes; only the brush
            // differs, so Letter and PhoneticSymbol text can be colored apart.
            foreach (LyricInputModeEnum mode in Enum.GetValues(typeof(LyricInputModeEnum)))
            {
                switch (mode)
                {
                    case LyricInputModeEnum.Letter:
                        _lyricFormattedTexts[(int)mode] = new FormattedText(
                            lyrics, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            typeface, fontSizeLyric, letterModeLyricBrush);
                        _phonemeFormattedTexts[(int)mode] = new FormattedText(
                            phoneme, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            typeface, fontSizePhoneme, letterModePhonemeBrush);
                        break;
                    case LyricInputModeEnum.PhoneticSymbol:
                        _lyricFormattedTexts[(int)mode] = new FormattedText(
                            lyrics, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            typeface, fontSizeLyric, phoneticSymbolModeLyricBrush);
                        _phonemeFormattedTexts[(int)mode] = new FormattedText(
                            phoneme, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            typeface, fontSizePhoneme, phoneticSymbolModePhonemeBrush);
                        break;
                    // Any other mode leaves its slots null, and the getters then return null for
                    // it.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the stored instance for mode, so callers of the same mode share one object.
        /// </summary>
        public FormattedText GetLyricFormattedText(LyricInputModeEnum mode)
        {
            return _lyricFormattedTexts[(int)mode];
        }

        public FormattedText GetPhonemeFormattedText(LyricInputModeEnum mode)
        {
            return _phonemeFormattedTexts[(int)mode];
        }
    }
}
