/*
 * Turns a left press on a note's lyric into an inline text editor. The pencil behavior enters Mode
 * IsDoubleClick when a press lands on a lyric. This handler then asks LastClickInfo whether the
 * position and timestamp complete a double click. If so, it selects only the target note, then
 * fills and positions the lyric input field (Letter mode) or the phoneme text box, shows it and
 * focuses it later on the dispatcher. Apart from the throw, every path ends in Idle with capture
 * released.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{

public class PianorollViewIsDoubleClickBehavior:PianorollViewBehaviorBase
{
	/// <summary>
	/// Keeps the previous click across presses, so a double click is judged by this behavior
	/// instance.
	/// </summary>
	private LastClickInfo _lastClickInfo = new LastClickInfo();

	protected override void OnAttached()
	{
		base.OnAttached();
		this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
	}
	protected override void OnDetaching()
	{
		base.OnDetaching();
		this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
	}
	private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs args)
	{
		if (this.Mode != BehaviorMode.IsDoubleClick)
			return;
		MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
		// Without a view model or active part there is nothing to edit, so the state machine is
		// reset at once.
		if (vm?.ActivePart == null) {
			this.Mode = BehaviorMode.Idle;//保険
			this.AssociatedObject.ReleaseMouseCapture();
			return;
		}
		else {
			Point ptScreen = (args.GetPosition(this.AssociatedObject));
			//Ph/Ly編集前にGuideをする時には、前音素のPit算出前のGuideになり、音素セグメントによる最終ピッチ変化がGuideされない。
			//ダブルクリックでテキスト編集しているので、ノートのプレビュー演奏はしない。

    		if(_lastClickInfo.IsDoubleClick(ptScreen,args.Timestamp)) { 
				// Editing needs the target note and the Lyric hit type stored at the earlier
				// press; any other stored state throws.
				if (PianorollViewBehaviorBase._s_targetNote != null && PianorollViewBehaviorBase._s_HitObjectType == PianorollView.HitObjectTypeEnum.Lyric) {
					if (vm.LyricInputMode == LyricInputModeEnum.Letter) {
						//標準InputFiledにstate委譲。
						this.AssociatedObject.xLyricInputField.Note = PianorollViewBehaviorBase._s_targetNote.Note;
						vm.SelectAllNotes(false);
						PianorollViewBehaviorBase._s_targetNote.Note.IsSelected = true;
						this.AssociatedObject.xLyricInputField.xTextBox.Text = PianorollViewBehaviorBase._s_targetNote.Lyrics;
						FormattedText lyVisual = PianorollViewBehaviorBase._s_targetNote.FormattedTexts.GetLyricFormattedText(vm.LyricInputMode);

						// The text box is 1.5 times the rendered lyric height, so a 20-unit lyric
						// gives a 30-unit box.
						this.AssociatedObject.xLyricInputField.xTextBox.Height = lyVisual.Height+lyVisual.Height/2;

						// The suggestion list is as wide as the note's drawn width.
						this.AssociatedObject.xLyricInputField.xListBox.Width = PianorollViewBehaviorBase._s_targetNote.Width;

						double x = PianorollViewBehaviorBase._s_targetNote.Note.AbsPosition.Tick * vm.WidthPerTick;
						// x is the note's tick times WidthPerTick. y is the top of the row one
						// below the note's key, counted from the highest key; with MaxKeyCount
						// 128, MinKeyNumber 0, note 60 and OneKeyHeight 10, y = (127 − 60) × 10 +
						// 10 = 680.
						double y = (MainViewModel.MaxKeyCount - 1  - (PianorollViewBehaviorBase._s_targetNote.Note.NoteNumber - MainViewModel.MinKeyNumber)) * vm.OneKeyHeight + vm.OneKeyHeight;
						this.AssociatedObject.xLyricInputField.Margin = new System.Windows.Thickness(x, y, 0, 0);
						this.AssociatedObject.xLyricInputField.Width = this.AssociatedObject.xLyricInputField.xTextBox.Width;
						this.AssociatedObject.xLyricInputField.Height = this.AssociatedObject.xLyricInputField.xTextBox.Height;
						this.AssociatedObject.xLyricInputField.ViewActualHeight = this.AssociatedObject.ActualHeight;

       					// The input field's language comes from the active part's voice bank.
       					this.AssociatedObject.xLyricInputField.LangID = vm.GetLangID(vm.ActivePart.VoiceBankID);

						//this.ItemsControlにマウスオーバーしたらmouseUp吸われて，クリック連発扱いになる問題を回避する措置。
						this.Mode = BehaviorMode.Idle;
						this.AssociatedObject.ReleaseMouseCapture();

						//ノート編集状態に遷移
						this.AssociatedObject.xLyricInputField.Visibility = Visibility.Visible;
						//テキストボックスにフォーカスを直接設定すると、MusicalEditorView<--スペースキー効かなくなるのでPostするように変更
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
							Keyboard.Focus(this.AssociatedObject.xLyricInputField.xTextBox);
						}));


					}
					else
					{
						this.AssociatedObject.xPhonemeTextBox.Note = PianorollViewBehaviorBase._s_targetNote.Note;
						vm.SelectAllNotes(false);
						PianorollViewBehaviorBase._s_targetNote.Note.IsSelected = true;

						// The phoneme box uses the same placement as the lyric field.
						double x = PianorollViewBehaviorBase._s_targetNote.Note.AbsPosition.Tick * vm.WidthPerTick;
						double y = (MainViewModel.MaxKeyCount - 1  - (PianorollViewBehaviorBase._s_targetNote.Note.NoteNumber - MainViewModel.MinKeyNumber)) * vm.OneKeyHeight + vm.OneKeyHeight;
						this.AssociatedObject.xPhonemeTextBox.Margin = new System.Windows.Thickness(x, y, 0, 0);

						FormattedText vTextMetrics = PianorollViewBehaviorBase._s_targetNote.FormattedTexts.GetLyricFormattedText(vm.LyricInputMode);
						this.AssociatedObject.xPhonemeTextBox.Height = vTextMetrics.Height+vTextMetrics.Height/2; 


						this.AssociatedObject.xPhonemeTextBox.Text = PianorollViewBehaviorBase._s_targetNote.Phoneme;
						this.AssociatedObject.xPhonemeTextBox.ViewActualHeight = this.AssociatedObject.ActualHeight;

						//this.ItemsControlにマウスオーバーしたらmouseUp吸われて，クリック連発扱いになる問題を回避する措置。
						this.Mode = BehaviorMode.Idle;
						this.AssociatedObject.ReleaseMouseCapture();

						//ノート編集状態に遷移
						this.AssociatedObject.xPhonemeTextBox.Visibility = Visibility.Visible;
						//テキストボックスにフォーカスを直接設定すると、MusicalEditorView<--スペースキー効かなくなるのでPostするように変更
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
							Keyboard.Focus(this.AssociatedObject.xPhonemeTextBox);
						}));

					}
				}
				else{
					throw new System.ApplicationException("想定外の動作");
				}
			}
		}
		// A press that does not complete a double click also ends here, so one missed double click
		// returns to Idle; successful edits repeat this harmless reset.
		this.Mode = BehaviorMode.Idle;
		this.AssociatedObject.ReleaseMouseCapture();

	}
}
}
