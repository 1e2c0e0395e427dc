/*
 * Lets the user edit a note's phoneme string in a text box over the piano roll. Enter, Tab and
 * focus loss commit through SetPhonemes. Tab then moves to the next note, or the previous one with
 * Shift, and places the box over it, while Escape just closes. Empty text regenerates the note's
 * phonemes from its lyric and resets the part. Non-empty text is applied as given and marks the
 * note protected. The _hide flag keeps the refocus after Tab from closing the box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// PhonemeFloatingTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class PhonemeFloatingTextBox : TextBox
    {
        #region Field

        #region Private

        /// <summary>
        /// When true, the next focus loss closes the box. Tab sets it false so the focus loss from
        /// its own hide and show only resets it.
        /// </summary>
        private bool _hide = true;

        #endregion

        #region Public

        /// <summary>
        /// The note being edited. Null after Hide, and SetPhonemes then does nothing.
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// Height of the piano roll view, used for y = ViewActualHeight - OneKeyHeight *
        /// NoteNumber.
        /// </summary>
        public double ViewActualHeight { get; set; }

        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Select-all on focus is queued on the dispatcher. Focus loss is registered with
        /// handledEventsToo set to true, so it is seen even after another handler marked it
        /// handled.
        /// </summary>
        public PhonemeFloatingTextBox()
        {
            this.GotFocus += (sender, e) =>
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    System.Threading.Tasks.Task.Delay(0);
                    ((TextBox)sender).SelectAll();
                });
            };

            //フォーカスを失ったとき
            this.AddHandler(UserControl.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus), true);

            this.KeyDown += new KeyEventHandler(OnKeyDown);
        }
        #endregion

        /// <summary>
        /// Enter commits and closes. Tab commits and moves to a neighbouring note. Escape closes
        /// without committing.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            if(args.Key == Key.Return || args.Key == Key.Enter)
            {
                this.SetPhonemes();

                this.Hide();
            }
            else if(args.Key == Key.Tab)
            {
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

                this.SetPhonemes();

                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    // No Shift means the next note; Shift means the previous one.
                    this.Note = this.Note.Next;
                }
                else
                {
                    this.Note = this.Note.Prev;
                }

                if (this.Note != null)
                {
                    // Hidden while moved. The position is the note's tick times WidthPerTick
                    // across, and its pitch measured down from the view height.
                    this.Visibility = Visibility.Hidden;

                    double x = Note.AbsPosition.Tick * musicalEditorViewModel.WidthPerTick;
                    double y = ViewActualHeight - musicalEditorViewModel.OneKeyHeight * Note.NoteNumber;
                    this.Margin = new Thickness(x, y, 0, 0);

                    // Loads the new note's current phoneme string for editing.
                    this.Text = Note.Phonemes;

                    //ノート選択
                    musicalEditorViewModel.SelectAllNotes(false);
                    Note.IsSelected = true;

                    //再描画
                    musicalEditorViewModel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);

                    this.Visibility = Visibility.Visible;
                    // Focus is queued at Background priority so it lands after the selection
                    // redraw.
                    mainWindow.xMusicalEditorDiv.xPianorollView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { Keyboard.Focus(this); }));

                    this._hide = false;
                }
                else
                {
                    this.Hide();
                }
            }
            else if(args.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Commits on every focus loss. After Enter or Escape, Hide has already cleared Note, so
        /// this commit does nothing.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            this.SetPhonemes();

            if (this._hide == true)
            {
                this.Hide();
            }
            else
            {
                this._hide = true;
            }
        }

        /// <summary>
        /// Applies the text to the note inside a Transaction on the sequence. It stops at the first
        /// failed G2PA call, leaving transaction.Result false.
        /// </summary>
        private void SetPhonemes()
        {
            if(this.Note == null)
            {
                return;
            }

            if(this.Text.CompareTo(this.Note.Phonemes) == 0)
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
                using (Transaction transaction = new Transaction(musicalEditorViewModel.Sequence))
                {
                    // Protection is cleared before either edit and set again only after explicit
                    // phonemes apply successfully. The empty-text path therefore leaves the note
                    // unprotected.
                    if (this.Note.IsProtected == true)
                    {
                        this.Note.IsProtected = false;
                    }

                    transaction.Result = false;

                    // Empty text reapplies the note's own lyric, so G2PA generates phonemes for
                    // it. It then resets phonemes on the note's parent part.
                    if (string.IsNullOrEmpty(this.Text) == true)
                    {
                        transaction.Result = g2paManager.SetLyrics((IntPtr)Note, Note.Lyric);
                        if (transaction.Result == false)
                        {
                            return;
                        }

                        WIVSMMidiPart part = this.Note.Parent;
                        if (part == null)
                        {
                            return;
                        }

                        transaction.Result = g2paManager.ResetPhonemes((IntPtr)part);
                        if (transaction.Result == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        transaction.Result = g2paManager.SetPhonemes((IntPtr)this.Note, this.Text);
                        if (transaction.Result == false)
                        {
                            return;
                        }

                        this.Note.IsProtected = true;
                    }
                }
            }
        }

        public void Hide()
        {
            this.Note = null;
            // Clears the text so the next note starts empty until Tab or a caller fills it.
            this.Text = string.Empty;
            this.Visibility = Visibility.Hidden;
        }
    }
}
