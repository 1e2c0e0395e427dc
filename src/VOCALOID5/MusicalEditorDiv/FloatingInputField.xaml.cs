/*
 * Lets the user edit a note's lyric in a small overlay on the piano roll, with a list of
 * pronunciation candidates below the text box. Each text change restarts a 100 ms timer. When it
 * fires, candidates come from the G2PA manager in the ENG branch, or from the fixed tables in this
 * class when LangID casts to 0. The list is then sized to its widest entry. Enter, Tab and focus
 * loss commit the typed lyric through SetLyrics, while choosing a list entry commits that
 * candidate's syllables through SelectCandidatePhoneme. The _hide and _lyricUpdate flags let focus
 * move between the text box and the list without closing the overlay or committing early. Hide
 * clears Note, and every handler that checks Note then does nothing until Note is set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// FloatingInputField.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatingInputField : UserControl
    {
        #region Field

        #region Private

        /// <summary>
        /// When true, the next keyboard focus loss closes the overlay. Code that moves focus on
        /// purpose (Down into the list, Up back to the text box, Tab to another note) sets it to
        /// false first, so the focus loss that follows only sets it back to true.
        /// </summary>
        private bool _hide = true;
        /// <summary>
        /// Cleared when Down moves focus into the list, so the focus loss that follows does not
        /// commit the half-typed text as a lyric. OnLostKeyboardFocus sets it back to true.
        /// </summary>
        private bool _lyricUpdate = true;
        /// <summary>
        /// Height added per candidate row. For example, a 20-pixel text box with 3 candidates gives
        /// 20 + 3 * 24 = 92.
        /// </summary>
        private double _listBoxColumnHeight = 24.0;
        /// <summary>
        /// Added to the widest measured candidate text before it is compared with the list box
        /// MinWidth.
        /// </summary>
        private double _listBoxWidthMargin = 10.0;
        /// <summary>
        /// Current candidates, one inner list of syllables per list box item and in the same order.
        /// SelectCandidatePhoneme indexes it with the list box SelectedIndex, so the two must stay
        /// aligned.
        /// </summary>
        private List<List<SyllableArgs>> _syllablesList = new List<List<SyllableArgs>>();
        /// <summary>
        /// Phoneme strings offered when the text matches a spelling in _isHALyrics. Each becomes
        /// one single-syllable candidate, in this order.
        /// </summary>
        private List<string> _phonemeListHA = new List<string>
        {
            "h a",
            "w a",
        };
        /// <summary>
        /// Phoneme strings offered when the text matches a spelling in _isHELyrics, one candidate
        /// each, in this order.
        /// </summary>
        private List<string> _phonemeListHE = new List<string>
        {
            "h e",
            "e"
        };
        /// <summary>
        /// Spellings that count as a match for the _phonemeListHA candidates. Matching uses
        /// CompareTo equality, so each capitalisation is listed separately.
        /// </summary>
        private List<string> _isHALyrics = new List<string>
        {
            "は",
            "ha",
            "HA",
            "hA",
            "Ha"
        };
        /// <summary>
        /// Spellings that count as a match for the _phonemeListHE candidates, listed the same way
        /// as _isHALyrics.
        /// </summary>
        private List<string> _isHELyrics = new List<string>
        {
            "へ",
            "he",
            "HE",
            "hE",
            "He"
        };

        #region タイマー関連
        /// <summary>
        /// Milliseconds of typing pause before candidates are looked up.
        /// </summary>
        private const double _delayNoticeTextChange = 100.0;
        /// <summary>
        /// Created stopped in the constructor. OnTextChanged restarts it, and the tick handler
        /// stops it again, so it fires at most once per pause.
        /// </summary>
        private DispatcherTimer _timerNoticeTextChange;
        #endregion
        #endregion

        #region Public
        /// <summary>
        /// The note being edited. Null means the overlay is closed, and most handlers return at
        /// once.
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// Height of the piano roll view, used to place the overlay at y = ViewActualHeight -
        /// OneKeyHeight * NoteNumber.
        /// </summary>
        public double ViewActualHeight { get; set; }

        /// <summary>
        /// Chooses where candidates come from in the timer tick. OnTextChanged starts the timer
        /// only for ENG or for a value that casts to 0.
        /// </summary>
        public G2PAManagerLangID LangID { get; set; } = G2PAManagerLangID.ENG;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Focus loss is registered with handledEventsToo set to true, so it is seen even when a
        /// child marked the event handled. Keys are caught in the preview phase, so Tab and arrows
        /// reach this control before the text box uses them.
        /// </summary>
        public FloatingInputField()
        {
            InitializeComponent();

            //フォーカスを失ったとき
            this.AddHandler(UserControl.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus), true);

            this.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);

            _timerNoticeTextChange = new DispatcherTimer();
            _timerNoticeTextChange.Interval = TimeSpan.FromMilliseconds(_delayNoticeTextChange);
            _timerNoticeTextChange.Stop();
            _timerNoticeTextChange.Tick += new EventHandler(OnNoticeTextChangeTimerTick);
        }
        #endregion

        /// <summary>
        /// TextChanged is subscribed only here, so text assigned before loading does not start a
        /// lookup. SelectAllText makes later focus on the text box select all of its text.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            xTextBox.TextChanged += new TextChangedEventHandler(OnTextChanged);

            xTextBox.SelectAllText();
        }

        /// <summary>
        /// Behaves one way while the text box has focus and another while a list item has it. In
        /// both modes it does nothing when no note is set.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if(this.Note == null)
            {
                return;
            }

            //デバイスがTextBoxにフォーカスが当たってる場合
            if(this.xTextBox.IsFocused == true)
            {
                // Down moves into the candidate list. Both flags are cleared first, so the text
                // box's focus loss neither closes the overlay nor commits the text.
                if(args.Key == Key.Down)
                {
                    if(this.xListBox.Items.Count != 0)
                    {
                        this._hide = false;
                        this._lyricUpdate = false;

                        xListBox.SelectedIndex = 0;
                        (xListBox.Items[xListBox.Items.Count - 1] as ListBoxItem).Focus();
                    }
                    args.Handled = true;
                }
                else if(args.Key == Key.Up)
                {
                    // Up is swallowed while in the text box, because there is nothing above it.
                    args.Handled = true;
                }
                else if(args.Key == Key.Return || args.Key == Key.Enter)
                {
                    // Commits only non-empty text that differs from the note's current lyric.
                    // Either way the overlay then closes.
                    if(this.xTextBox.Text.Length != 0 && this.xTextBox.Text.CompareTo(this.Note.Lyric) != 0)
                    {
                        this.SetLyrics();
                    }
                    this.Hide();
                }
                else if (args.Key == Key.Tab)
                {
                    // Tab commits the lyric, then moves the overlay to another note and keeps
                    // editing there.
                    MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
                    if (mainWindow == null)
                    {
                        return;
                    }

                    MusicalEditorViewModel musicalEditorViewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                    if(musicalEditorViewModel == null)
                    {
                        return;
                    }

                    if (this.xTextBox.Text.Length != 0 && this.xTextBox.Text.CompareTo(this.Note.Lyric) != 0)
                    {
                        this.SetLyrics();
                    }

                    // Without Shift, if the text still differs from the note's lyric after the
                    // commit, the target is the view model's head selected note; otherwise it is
                    // the next note. Shift moves to the previous note.
                    if((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                    {
                        if (this.xTextBox.Text.Length != 0 && this.xTextBox.Text.CompareTo(this.Note.Lyric) != 0)
                        {
                            this.Note = musicalEditorViewModel.GetHeadSelectedNote();
                        }
                        else
                        {
                            this.Note = this.Note.Next;
                        }
                    }
                    else
                    {
                        this.Note = this.Note.Prev;
                    }

                    if (this.Note != null)
                    {
                        // The overlay is hidden while it is moved and refilled. For example, a
                        // note at tick 480 with WidthPerTick 0.1 gets x = 48.
                        this.Visibility = Visibility.Hidden;

                        double x = Note.AbsPosition.Tick * musicalEditorViewModel.WidthPerTick;
                        double y = ViewActualHeight - musicalEditorViewModel.OneKeyHeight * Note.NoteNumber;
                        this.Margin = new Thickness(x, y, 0, 0);

                        this.xTextBox.Text = Note.Lyric;

                        //ノート選択
                        musicalEditorViewModel.SelectAllNotes(false);
                        Note.IsSelected = true;

                        //再描画
                        musicalEditorViewModel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);

                        xListBox.Visibility = Visibility.Hidden;
                        this.Visibility = Visibility.Visible;
                        // Focus is queued at Background priority so it runs after the redraw and
                        // layout work already queued.
                        mainWindow.xMusicalEditorDiv.xPianorollView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { Keyboard.Focus(this.xTextBox); }));

                        // The hide and show above can make the text box lose focus. With _hide
                        // false, that focus loss only resets the flag instead of closing the
                        // overlay.
                        this._hide = false;
                    }
                    else
                    {
                        // Reached when there is no next or previous note to move to.
                        this.Hide();
                    }
                }
                else if(args.Key == Key.Escape)
                {
                    this.Hide();
                }
            }
            else
            {
                // Keys in this branch apply only when a candidate item holds focus.
                Boolean isListBoxFocus = false;
                foreach (ListBoxItem item in this.xListBox.Items)
                {
                    if (item.IsFocused == true)
                    {
                        isListBoxFocus = true;
                        break;
                    }
                }

                if(isListBoxFocus == true)
                {
                    if (args.Key == Key.Up)
                    {
                        // Up on the first item returns to the text box. _hide is cleared so that
                        // leaving the list does not close the overlay.
                        if(this.xListBox.SelectedIndex == 0)
                        {
                            this._hide = false;

                            (xListBox.Items[0] as ListBoxItem).IsSelected = false;
                            this.xTextBox.Focus();

                            this.xTextBox.SelectAllText();
                        }
                        else
                        {
                            this.xListBox.SelectedIndex--;
                        }
                        args.Handled = true;
                    }
                    else if (args.Key == Key.Down)
                    {
                        if(this.xListBox.SelectedIndex < this.xListBox.Items.Count)
                        {
                            this.xListBox.SelectedIndex++;
                        }
                        args.Handled = true;
                    }
                    else if (args.Key == Key.Return || args.Key == Key.Enter)
                    {
                        // Applies the highlighted candidate's syllables to the note, then closes.
                        this.SelectCandidatePhoneme();

                        this.Hide();
                        args.Handled = true;
                    }
                    else if (args.Key == Key.Tab)
                    {
                        // Tab is swallowed inside the list, so focus cannot leave the overlay that
                        // way.
                        args.Handled = true;
                    }
                    else if(args.Key == Key.Escape)
                    {
                        this.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Turns line breaks into spaces so pasted text stays on one line. It then restarts the
        /// lookup timer for the two LangID cases that have a candidate source.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            if(this.Note == null)
            {
                return;
            }
            //ペースト禁止
            this.xTextBox.Text = this.xTextBox.Text.Replace("\r", " ").Replace("\n", " ");

            if(LangID == G2PAManagerLangID.ENG || (int)LangID == 0)
            {
                // Stop followed by Start restarts the 100 ms interval. Steady typing therefore
                // delays the lookup until a pause.
                this._timerNoticeTextChange.Stop();
                this._timerNoticeTextChange.Start();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Attached to each candidate item. It selects the clicked item by finding its index in the
        /// list box, then applies that candidate and closes, as Enter does.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null)
            {
                return;
            }

            for (int i = 0; i < this.xListBox.Items.Count; i++)
            {
                if (this.xListBox.Items[i].Equals(item))
                {
                    this.xListBox.SelectedIndex = i;
                    break;
                }
            }

            this.SelectCandidatePhoneme();
            this.Hide();

            args.Handled = true;
        }

        /// <summary>
        /// The handler is on the UserControl, so it runs when focus leaves any part of it. It
        /// branches on whether the text box still reports IsFocused.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            if(this.Note == null)
            {
                return;
            }

            if (this.xTextBox.IsFocused == true)
            {
                // A real exit. The text is committed and the overlay closed, unless a list item
                // now has focus.
                if (this._hide == true)
                {
                    this._lyricUpdate = true;

                    Boolean isListBoxFocus = false;
                    foreach (ListBoxItem item in this.xListBox.Items)
                    {
                        if (item.IsFocused == true)
                        {
                            isListBoxFocus = true;
                            break;
                        }
                    }
                    if (isListBoxFocus == false)
                    {
                        if (this.xTextBox.Text.Length != 0 && this.xTextBox.Text.CompareTo(this.Note.Lyric) != 0)
                        {
                            this.SetLyrics();
                        }
                        this.Hide();
                    }
                }
                else
                {
                    // A focus move made on purpose. Changed text is committed unless _lyricUpdate
                    // was cleared by Down, and that suppression is used up here.
                    if (this.xTextBox.Text.Length != 0 && this.xTextBox.Text.CompareTo(this.Note.Lyric) != 0)
                    {
                        if(_lyricUpdate == true)
                        {
                            this.SetLyrics();
                        }
                        else
                        {
                            this._lyricUpdate = true;
                        }
                    }
                    this._hide = true;
                }
            }
            else
            {
                // Focus left the list. It closes unless a move made on purpose has cleared _hide.
                if (this._hide == true)
                {
                    this.Hide();
                }
                else
                {
                    this._hide = true;
                }
            }
        }

        /// <summary>
        /// Runs once per pause because it stops its own timer. It rebuilds the candidate list from
        /// the current text, or hides the list when there are no candidates.
        /// </summary>
        private void OnNoticeTextChangeTimerTick(object sender, EventArgs args)
        {
            this._timerNoticeTextChange.Stop();
            if(this.Note == null)
            {
                return;
            }

            if(LangID == G2PAManagerLangID.ENG)
            {
                // Empty text or text longer than 32 characters shows no candidates.
                if (xTextBox.Text.Length == 0 || 32 < xTextBox.Text.Length)
                {
                    xListBox.Visibility = Visibility.Hidden;
                    return;
                }

                // Splits on both the ASCII space and the full-width space. More than one word
                // shows no candidates.
                String[] words = xTextBox.Text.Split(new string[] { " ", "　" }, StringSplitOptions.RemoveEmptyEntries);
                if (1 < words.Length)
                {
                    xListBox.Visibility = Visibility.Hidden;
                    return;
                }

                MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
                if(mainWindow == null)
                {
                    return;
                }

                MusicalEditorViewModel musicalEditorViewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                if(musicalEditorViewModel == null)
                {
                    return;
                }

                G2PAManager g2paManager = musicalEditorViewModel.GetG2PAManager(musicalEditorViewModel.ActivePart);
                if (g2paManager == null)
                {
                    return;
                }

                this._syllablesList.Clear();
                // Asks G2PA for candidates for this note and text. The result is an outer list of
                // candidates, each a list of syllables, or it may be null.
                this._syllablesList = g2paManager.CandidatePhonemes((IntPtr)this.Note, this.xTextBox.Text);
                if (this._syllablesList != null)
                {
                    if (this._syllablesList.Count != 0)
                    {
                        xListBox.Items.Clear();

                        // Tracks the widest candidate, measured with every typeface of the list
                        // box font family.
                        double widthMax = 0.0;
                        foreach (List<SyllableArgs> phonemes in this._syllablesList)
                        {
                            // Joins the phoneme strings of a candidate's syllables with single
                            // spaces. For example, syllables with "h @" and "l oU" give "h @ l
                            // oU".
                            String sentence = string.Empty;
                            foreach (SyllableArgs phoneme in phonemes)
                            {
                                if (sentence.CompareTo(string.Empty) != 0)
                                {
                                    sentence += " ";
                                }
                                sentence += phoneme.phoneme;
                            }

                            foreach (Typeface typeface in xListBox.FontFamily.GetTypefaces())
                            {
                                FormattedText text = new FormattedText(sentence, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, xListBox.FontSize, Brushes.White);
                                if (widthMax < text.Width)
                                {
                                    widthMax = text.Width;
                                }
                            }

                            ListBoxItem item = new ListBoxItem();
                            item.Content = sentence;
                            // Removes the focus rectangle drawn around an item when it has
                            // keyboard focus.
                            item.FocusVisualStyle = null;

                            item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                            xListBox.Items.Add(item);
                        }

                        // The width grows only when the measured width plus margin exceeds
                        // MinWidth; otherwise the current width stays.
                        widthMax = widthMax + _listBoxWidthMargin;
                        if(xListBox.MinWidth < widthMax)
                        {
                            xListBox.Width = widthMax;
                            this.Width = widthMax;
                        }

                        xListBox.Items.Refresh();

                        // Height is the text box plus one _listBoxColumnHeight per candidate.
                        this.Height = xTextBox.ActualHeight + xListBox.Items.Count * _listBoxColumnHeight;

                        if(xListBox.Visibility != Visibility.Visible)
                        {
                            xListBox.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if(this.xListBox.Visibility == Visibility.Visible)
                        {
                            this.xListBox.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    if (this.xListBox.Visibility == Visibility.Visible)
                    {
                        this.xListBox.Visibility = Visibility.Hidden;
                    }
                }
            }
            else if((int)LangID == 0)
            {
                if (xTextBox.Text.Length == 0 || 32 < xTextBox.Text.Length)
                {
                    xListBox.Visibility = Visibility.Hidden;
                    return;
                }

                SetSyllableListJpn(xTextBox.Text);
                if(0 < this._syllablesList.Count)
                {
                    xListBox.Items.Clear();

                    double widthMax = 0.0;
                    foreach (List<SyllableArgs> phonemes in this._syllablesList)
                    {
                        String sentence = string.Empty;
                        foreach (SyllableArgs phoneme in phonemes)
                        {
                            if (sentence.CompareTo(string.Empty) != 0)
                            {
                                sentence += " ";
                            }
                            sentence += phoneme.phoneme;
                        }

                        foreach (Typeface typeface in xListBox.FontFamily.GetTypefaces())
                        {
                            FormattedText text = new FormattedText(sentence, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, xListBox.FontSize, Brushes.White);
                            if (widthMax < text.Width)
                            {
                                widthMax = text.Width;
                            }
                        }

                        {
                            ListBoxItem item = new ListBoxItem();
                            item.Content = sentence;
                            item.FocusVisualStyle = null;

                            item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                            xListBox.Items.Add(item);
                        }
                    }

                    widthMax = widthMax + _listBoxWidthMargin;
                    if (xListBox.MinWidth < widthMax)
                    {
                        xListBox.Width = widthMax;
                        this.Width = widthMax;
                    }

                    xListBox.Items.Refresh();

                    this.Height = xTextBox.ActualHeight + xListBox.Items.Count * _listBoxColumnHeight;

                    if(xListBox.Visibility != Visibility.Visible)
                    {
                        xListBox.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (this.xListBox.Visibility == Visibility.Visible)
                    {
                        this.xListBox.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the typed text as the note's lyric through G2PA, inside a Transaction on the
        /// sequence. It does nothing without a note, when the text equals the current lyric, or
        /// when the trimmed text is empty.
        /// </summary>
        private void SetLyrics()
        {
            if(this.Note == null)
            {
                return;
            }

            if (xTextBox.Text.CompareTo(this.Note.Lyric) == 0)
            {
                return;
            }

            MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
            if(mainWindow == null)
            {
                return;
            }

            MusicalEditorViewModel musicalEditorViewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if(musicalEditorViewModel == null)
            {
                return;
            }

            G2PAManager g2paManager = musicalEditorViewModel.GetG2PAManager(musicalEditorViewModel.ActivePart);
            if (g2paManager != null)
            {
                // Line breaks are replaced and the ends trimmed, so whitespace-only text is never
                // applied.
                String sentence = xTextBox.Text.Replace("\r", " ").Replace("\n", " ");
                sentence = sentence.Trim();

                if(string.IsNullOrEmpty(sentence) == true)
                {
                    return;
                }

                using (Transaction transaction = new Transaction(musicalEditorViewModel.Sequence))
                {
                    // The success flag from G2PA is stored on the transaction.
                    transaction.Result = g2paManager.SetLyrics((IntPtr)Note, sentence);
                }
            }
        }
        /// <summary>
        /// Applies the candidate at the list box SelectedIndex to the note. This relies on list
        /// items and _syllablesList sharing the same order.
        /// </summary>
        private void SelectCandidatePhoneme()
        {
            if(this.Note == null)
            {
                return;
            }

            MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
            if(mainWindow == null)
            {
                return;
            }

            MusicalEditorViewModel musicalEditorViewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if(musicalEditorViewModel == null)
            {
                return;
            }

            G2PAManager g2paManager = musicalEditorViewModel.GetG2PAManager(musicalEditorViewModel.ActivePart);
            if (g2paManager != null)
            {
                List<SyllableArgs> syllables = this._syllablesList[this.xListBox.SelectedIndex];
                if (syllables != null)
                {
                    using (Transaction transaction = new Transaction(musicalEditorViewModel.Sequence))
                    {
                        // Sized to the candidate's syllable count. Each slot gets that syllable's
                        // text and phoneme string at the same index.
                        SyllablesData d = new SyllablesData();
                        d.initializeData(syllables.Count);

                        for (int i = 0; i < syllables.Count; i++)
                        {
                            SyllableData syllableData = new SyllableData();
                            syllableData.syllable = syllables[i].syllable;
                            syllableData.phonemes = syllables[i].phoneme;

                            d.setSyllableData(syllableData, i);
                        }

                        transaction.Result = g2paManager.SetSyllables((IntPtr)this.Note, d, d.dataSize());

                        // A failed SetSyllables shows a general edit error over the main window.
                        if (transaction.Result == false)
                        {
                            MessageBoxDeliverer.GeneralError(
                                System.Windows.Application.Current.MainWindow,
                                Properties.Resources.MsgBox_Edit_Note_Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the text equals one of the _isHALyrics spellings exactly.
        /// </summary>
        private Boolean IsHA(string targetLyric)
        {
            foreach (string lyric in this._isHALyrics)
            {
                if (targetLyric.CompareTo(lyric) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only when the text equals one of the _isHELyrics spellings exactly.
        /// </summary>
        private Boolean IsHE(string targetLyric)
        {
            foreach (string lyric in this._isHELyrics)
            {
                if (targetLyric.CompareTo(lyric) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills _syllablesList from the fixed tables. For example, "は" gives two candidates,
        /// syllable "は" with phoneme "h a" and syllable "は" with phoneme "w a". Text that matches
        /// neither table leaves the list empty.
        /// </summary>
        private void SetSyllableListJpn(string targetLyric)
        {
            this._syllablesList.Clear();

            if (IsHA(targetLyric) == true)
            {
                for (int i = 0; i < this._isHALyrics.Count; i++)
                {
                    if (targetLyric.CompareTo(this._isHALyrics[i]) == 0)
                    {
                        foreach (string phoneme in this._phonemeListHA)
                        {
                            this._syllablesList.Add(
                                new List<SyllableArgs>{ new SyllableArgs{ syllable = this._isHALyrics[i], phoneme = phoneme }});
                        }
                        break;
                    }
                }
            }
            else if (IsHE(targetLyric) == true)
            {
                for (int i = 0; i < this._isHELyrics.Count; i++)
                {
                    if (targetLyric.CompareTo(this._isHELyrics[i]) == 0)
                    {
                        foreach (string phoneme in this._phonemeListHE)
                        {
                            this._syllablesList.Add(
                                new List<SyllableArgs> { new SyllableArgs { syllable = this._isHELyrics[i], phoneme = phoneme } });
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Note is cleared before Text. The TextChanged raised by emptying the text then finds no
        /// note and starts no lookup.
        /// </summary>
        public void Hide()
        {
            this.Note = null;
            this.xTextBox.Text = string.Empty;
            foreach (ListBoxItem item in this.xListBox.Items)
            {
                item.IsSelected = false;
            }

            this.Visibility = Visibility.Hidden;
            this.xListBox.Visibility = Visibility.Hidden;
        }
    }
}
