/*
 * Code-behind for a collapsible panel that holds a lyric letter and its phonetic symbol as
 * dependency properties. Double-clicking its titles toggles IsOpened, and the letter box is kept
 * to a single line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public partial class LetterPhoneticControl : ViewBase
    {
        public bool IsOpened
        {
            get { return (bool)GetValue(IsOpenedProperty); }
            set { SetValue(IsOpenedProperty, value); }
        }
        /// <summary>
        /// Defaults to true, so the panel starts open.
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty =
            DependencyProperty.Register("IsOpened", typeof(bool), typeof(LetterPhoneticControl), new PropertyMetadata(true));

        public static readonly DependencyProperty LetterProperty =
            DependencyProperty.Register("Letter", typeof(string), typeof(LetterPhoneticControl), new PropertyMetadata(string.Empty));
        public string Letter
        {
            get { return (string)GetValue(LetterProperty); }
            set { SetValue(LetterProperty, value); }
        }

        public static readonly DependencyProperty PhoneticSymbolProperty =
            DependencyProperty.Register("PhoneticSymbol", typeof(string), typeof(LetterPhoneticControl), new PropertyMetadata(string.Empty));
        public string PhoneticSymbol
        {
            get { return (string)GetValue(PhoneticSymbolProperty); }
            set { SetValue(PhoneticSymbolProperty, value); }
        }

        public LetterPhoneticControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The top title closes the panel and the left title reopens it.
        /// </summary>
        private void OnTopTitleMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            IsOpened = false;
        }

        private void OnLeftTitleMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            IsOpened = true;
        }

        private void OnLetterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each CR and LF becomes a space, so "a\r\nb" becomes "a  b" with two spaces. The
            // reassignment can raise TextChanged again, but that pass finds nothing left to
            // replace.
            xLetterTextBox.Text = xLetterTextBox.Text.Replace("\r", " ").Replace("\n", " ");
        }
    }
}
