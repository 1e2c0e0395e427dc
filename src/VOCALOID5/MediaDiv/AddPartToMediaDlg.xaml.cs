/*
 * Dialog that collects a name, use tags and genre tags and, for MIDI parts, a key and a tempo
 * before a part is added to the media library. Each time the dialog becomes visible,
 * IsVisibleChangedDialog reads every clip from App.MediaManager and builds a name list and
 * deduplicated, case-insensitively sorted tag lists. InitializeDisplay then copies these into the
 * private list fields that back the list boxes. On load, a WIVSMMidiPart data context fills the
 * key combo box and seeds the tempo from the sequence tempo in effect at the part start. After
 * DialogResult is set, the caller reads the results through GetSavePhraseName,
 * GetSelectedTypeTags, GetSelectedGenreTags, PartKey and ParsePartTempo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
	/// <summary>
	/// メディアに音声パートを追加ダイアログ　編集
	/// </summary>
	public partial class AddPartToMediaDlg : DialogBase
	{

		#region DependencyProperties

		/// <summary>
		/// パートテンポ表示値プロパティ
		/// This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty PartTempoValueProperty =
			DependencyProperty.Register("PartTempoValue", typeof(int), typeof(AddPartToMediaDlg));

		/// <summary>
		/// 音声パートの場合の表示切り替えプロパティ
		/// </summary>
		public static readonly DependencyProperty IsMidiPartProperty =
			DependencyProperty.Register("IsMidiPart", typeof(Visibility), typeof(AddPartToMediaDlg));

		#endregion

		#region ButtonNameType

		/// <summary>
		/// OnClickAddNewTagButton compares these with the clicked button's Name to pick the use or
		/// genre list, so they must match the button names; a button with any other name adds
		/// nothing.
		/// </summary>
		private const string _AddNewTagBtnNameType = "AddNewTagButtonType";
		private const string _AddNewTagBtnNameGenre = "AddNewTagButtonGenre";

		#endregion

		#region Field

		/// <summary>
		/// Tempo found for the part on load, in the same scale as WIVSMTempo values;
		/// OnPartTempoLostKeyboardFocus restores it when the typed text does not parse.
		/// </summary>
		private int _targetPartTempoValue;

		#endregion

		#region Constructor

		/// <summary>
		/// constructor
		/// </summary>
		public AddPartToMediaDlg()
		{
			InitializeComponent();

			Icon = new BitmapImage(new Uri(@"pack://application:,,,/VOCALOID5;component/Assets/Icon.ico"));
		}
		#endregion

		#region Property

		/// <summary>
		/// パートテンポ表示値プロパティ
		/// </summary>
		public int PartTempoValue
		{
			get
			{
				return (int)GetValue(PartTempoValueProperty);
			}
			// Private setter: only the load handler and the tempo box's lost-focus handler change
			// this value.
			private set
			{
				SetValue(PartTempoValueProperty, value);
			}
		}

		/// <summary>
		/// 音声パートの場合の表示切り替えプロパティ
		/// </summary>
		public Visibility IsMidiPart
		{
			get
			{
				return (Visibility)GetValue(IsMidiPartProperty);
			}
			private set
			{
				SetValue(IsMidiPartProperty, value);
			}
		}

		/// <summary>
		/// キー
		/// </summary>
		public Key PartKey
		{
			get
			{
				// Throws if nothing is selected, because a null SelectedItem cannot be unboxed to
				// a KeyValuePair. The load handler selects index 0 only for MIDI parts, so this
				// must not be read for other parts.
				return ((KeyValuePair<Key, string>)xPartKey.SelectedItem).Key;
			}
		}

		/// <summary>
		/// テンポ
		/// </summary>
		public int ParsePartTempo
		{
			get
			{
				double result;
				// The text is scaled by 100, rounded and clamped between WIVSMTempo.MinValue and
				// MaxValue, so "120.5" gives 12050 if that lies in range. Text that does not parse
				// gives 0.
				if (!double.TryParse(xPartTempo.Text, out result))
				{
					return 0;
				}
				return (int)Math.Min(WIVSMTempo.MaxValue, Math.Max(WIVSMTempo.MinValue, Math.Round(result * 100.0)));
			}
		}

		// 名前リスト
		private List<string> _PhraseNameList { get; set; } = new List<string>();
		// 用途リスト
		private List<string> _TypeTagList { get; set; } = new List<string>();
		// ジャンルリスト
		private List<string> _GenreTagList { get; set; } = new List<string>();

		#endregion


		#region EventHandler

		#region Loaded

		/// <summary>
		/// ロードされた時のイベント
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">引数</param>
		private void OnLoadedAddPartToMediaFilesDlg(object sender, RoutedEventArgs args)
		{
			this.xPhraseNameTextBox.Focus();

			// The key and tempo controls are filled only when the data context is a MIDI part
			// whose parent's parent is a sequence; otherwise they are hidden and the key combo box
			// stays empty.
			if (DataContext is WIVSMMidiPart midiPart && midiPart.Parent?.Parent is WIVSMSequence seq)
			{
				var keyList = new List<KeyValuePair<Key, string>>();
				foreach (var parameter in MediaDivision.PopupParameterList)
				{
					if (MediaDivision.PartKeyDictionary.ContainsKey(parameter.Key))
					{
						string str = MediaDivision.PartKeyDictionary[parameter.Key];
						//リソースを7.0から持ってきているために、6.x系クリップには"なし"が無い
						if (parameter.Key == 0)
						{
							str = Properties.Resources.Media_PartKey_None;
						}

						KeyValuePair<Key, string> arg = new KeyValuePair<Key, string>(parameter.Key, str);
						keyList.Add(arg);
						// After the Key.None and Key.MajorCFlat entries, an extra Key.None item
						// with the text "Separator" is inserted; PartKey returns Key.None if that
						// item is selected.
						if (parameter.Key == Key.None || parameter.Key == Key.MajorCFlat)
						{
							keyList.Add(new KeyValuePair<Key, string>(Key.None, "Separator"));
						}

					}
				}
				this.xPartKey.ItemsSource = keyList;
				// Selects the first entry so that PartKey has an item to read.
				xPartKey.SelectedIndex = 0;

				// Offset of the part start from tick zero, compared below against each tempo's
				// RelPosition.
				var targetClipBegin = midiPart.AbsBegin - VSMAbsTick.Zero;
				WIVSMTempo lastTempo = null;
				var seqTempos = seq.Tempos;

				// Keeps the last tempo at or before the part start and stops at the first later
				// one, which relies on Tempos being in position order. For example, with tempos at
				// 0 and 1920 and the part at 960, the tempo at 0 is chosen.
				foreach (var tempo in seqTempos)
				{
					if (targetClipBegin < tempo.RelPosition)
						break;

					lastTempo = tempo;
				}

				// If no tempo lies at or before the start, WIVSMTempo.DefaultValue is used.
				PartTempoValue = lastTempo == null ? WIVSMTempo.DefaultValue : lastTempo.Value;

				_targetPartTempoValue = PartTempoValue;

				IsMidiPart = Visibility.Visible;
			}
			else
			{
				// Hidden, unlike Collapsed, hides elements bound to IsMidiPart while keeping their
				// layout space.
				IsMidiPart = Visibility.Hidden;
			}
		}

		#endregion

		#region IsVisibleChanged

		/// <summary>
		/// ダイアログが表示されるタイミング
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">引数</param>
		private void IsVisibleChangedDialog(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Rebuilt each time the dialog becomes visible; any early return below leaves the name
			// box and the tag lists as they were.
			if (this.IsVisible)
			{
				if (App.MediaManager == null)
				{
					return;
				}

				// Only a presence check: the view model itself is not used here.
				if (this.GetViewModel() == null)
				{
					return;
				}

				List<Clip> mediaClipList = App.MediaManager.AllClipEnumerator().ToList();
				if (mediaClipList == null)
				{
					return;
				}

				List<string> phraseNameList = null;
				List<string> typeTagList = null;
				List<string> genreTagList = null;

				// Each builder fails on a null clip, a null filter, or an empty name or tag, so
				// one such clip stops the whole refresh.
				if (!this.CreatePhraseNameList(mediaClipList, out phraseNameList))
				{
					return;
				}

				if (!this.CreateTypeTagList(mediaClipList, out typeTagList))
				{
					return;
				}

				if (!this.CreateGenreTagList(mediaClipList, out genreTagList))
				{
					return;
				}

				this.InitializeDisplay(
					phraseNameList,
					typeTagList,
					genreTagList);
			}
		}

		#endregion

		#region Button Click

		/// <summary>
		/// ＯＫボタンが押されたときに呼ばれる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="args">引数</param>
		private void OnClickedOK(object sender, RoutedEventArgs args)
		{
			if (this.xPhraseNameTextBox == null)
			{
				return;
			}

			// 名前チェック
			bool displayedMessageBox = false;
			// CheckPhraseName returns false only for a null text, and it sets displayedMessageBox
			// after warning about an empty name. Both cases return without setting DialogResult,
			// so the dialog stays open.
			if (!this.CheckPhraseName(this.xPhraseNameTextBox, out displayedMessageBox))
			{
				return;
			}
			if (displayedMessageBox)
			{
				return;
			}

			if (String.IsNullOrEmpty(this.xPhraseNameTextBox.Text))
			{
				//NGで抜けると何故かカーソルが消える
				DialogResult = false;
				return;
			}

			DialogResult = true;
		}

		/// <summary>
		/// 新しい用途/ジャンルを追加ボタンが押されたときに呼ばれる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">引数</param>
		private void OnClickAddNewTagButton(object sender, RoutedEventArgs e)
		{
			AddPartToMediaAddNewTagDlg addNewTagDlg = new AddPartToMediaAddNewTagDlg
			{
				Owner = this
			};

			if (addNewTagDlg == null)
			{
				return;
			}

			// A tag is added only when the dialog is confirmed and the entered name is not empty.
			if (addNewTagDlg.ShowDialog() == true)
			{
				string newTagName = addNewTagDlg.xAddPartToMediaFilesAddNewTagDlg._NewTagName;
				if (String.IsNullOrEmpty(newTagName))
				{
					return;
				}

				// Both add buttons share this handler; the sender's Name decides which list and
				// list box receive the tag.
				if ((sender as Button).Name == _AddNewTagBtnNameType)
				{
					this.SetNewTagToList(this._TypeTagList, newTagName, this.TypeTagListBox);
					return;
				}
				else if ((sender as Button).Name == _AddNewTagBtnNameGenre)
				{
					this.SetNewTagToList(this._GenreTagList, newTagName, this.GenreTagListBox);
					return;
				}
			}
		}

		#endregion

		#endregion


		#region Method

		#region Public

		/// <summary>
		/// 保存する名前を取得します。
		/// </summary>
		/// <returns>保存する名前</returns>
		public String GetSavePhraseName()
		{
			// Null when the text box is null; otherwise the name exactly as typed.
			return this.xPhraseNameTextBox?.Text;
		}

		/// <summary>
		/// 選択されている用途タグのリストを取得します。
		/// </summary>
		/// <returns>選択されている用途タグのリスト</returns>
		public List<string> GetSelectedTypeTags()
		{
			// Returns null when the list box is null or any selected item is empty; otherwise it
			// returns the selected tags. An empty selection gives an empty list, not null.
			if (this.TypeTagListBox?.SelectedItems == null)
			{
				return null;
			}

			List<string> result = new List<string>();
			foreach (string typeTagName in this.TypeTagListBox.SelectedItems)
			{
				if (string.IsNullOrEmpty(typeTagName))
				{
					return null;
				}

				result.Add(typeTagName);
			}
			return result;
		}

		/// <summary>
		/// 選択されているジャンルタグのリストを取得します。
		/// </summary>
		/// <returns>選択されているジャンルタグのリスト</returns>
		public List<string> GetSelectedGenreTags()
		{
			// Same rules as GetSelectedTypeTags, applied to the genre list box.
			if (this.GenreTagListBox?.SelectedItems == null)
			{
				return null;
			}

			List<string> result = new List<string>();
			foreach (string genreTagName in this.GenreTagListBox.SelectedItems)
			{
				if (string.IsNullOrEmpty(genreTagName))
				{
					return null;
				}

				result.Add(genreTagName);
			}
			return result;
		}
		#endregion

		#region Private

		/// <summary>
		/// メディアのViewModelを取得する
		/// </summary>
		/// <returns>メディアのViewModel</returns>
		private MediaViewModel GetViewModel()
		{
			Window window = Application.Current?.MainWindow;
			// Null when there is no main window or no xMediaDiv; the cast throws if a non-null
			// main window is not a MainWindow.
			return (MediaViewModel)((MainWindow)window)?.xMediaDiv?.DataContext;
		}
		#endregion

		#region Initialize

		/// <summary>
		/// 表示を初期化します。
		/// </summary>
		/// <param name="phraseNameList">フレーズ名リスト</param>
		/// <param name="typeTagList">用途タグリスト</param>
		/// <param name="genreTagList">ジャンルタグリスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool InitializeDisplay(
			List<string> phraseNameList,
			List<string> typeTagList,
			List<string> genreTagList)
		{
			// Stops at the first failing step, so the lists after it are not refreshed.
			if (phraseNameList == null || typeTagList == null || genreTagList == null)
			{
				return false;
			}
			if (!this.InitializeName(phraseNameList))
			{
				return false;
			}
			if (!this.InitializeTagListType(typeTagList))
			{
				return false;
			}
			if (!this.InitializeTagListGenre(genreTagList))
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Initialize / Create Clip List

		/// <summary>
		/// クリップのリストを作成する
		/// </summary>
		/// <param name="clipList"> クリップ リスト</param>
		/// <param name="phraseNameList"> フレーズ名リスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool CreatePhraseNameList(
			List<Clip> clipList,
			out List<string> phraseNameList)
		{
			// Names are not deduplicated, so two clips named "Voice" give two entries; the sort is
			// ordinal and ignores case.
			phraseNameList = new List<string>();
			if (clipList == null)
			{
				return false;
			}
			foreach (var clip in clipList)
			{
				if (clip == null)
				{
					return false;
				}
				if (String.IsNullOrEmpty(clip.Name))
				{
					return false;
				}
				phraseNameList.Add(clip.Name);
			}
			// ソート
			phraseNameList.Sort(StringComparer.OrdinalIgnoreCase);
			return true;
		}

		#endregion
		#region Initialize / Name

		/// <summary>
		/// 名前を初期化します。
		/// </summary>
		/// <param name="phraseNameList">フレーズ名リスト</param>
		/// <returns></returns>
		private bool InitializeName(List<string> phraseNameList)
		{
			if (phraseNameList == null)
			{
				return false;
			}

			this._PhraseNameList.Clear();
			this._PhraseNameList.AddRange(phraseNameList);
			// Clears any typed name, so each showing starts with an empty name.
			this.xPhraseNameTextBox.Text = String.Empty;

			return true;
		}

		/// <summary>
		/// 名前をチェックします  入力されている場合はTrue / メッセージ表示の場合はTrue
		/// </summary>
		/// <param name="phraseNameTextBox">名前が入力されているテキストボックス</param>
		/// <param name="displayedMessageBox">メッセージボックスが表示された場合はTrue</param>
		/// <returns>入力されている場合はTrue / メッセージ表示の場合はTrue</returns>
		private bool CheckPhraseName(TextBox phraseNameTextBox, out bool displayedMessageBox)
		{
			displayedMessageBox = false;

			if (phraseNameTextBox?.Text == null)
			{
				return false;
			}

			if (phraseNameTextBox.Text == String.Empty)
			{
				MessageBoxDeliverer.GeneralInformation(App.Current.MainWindow, Properties.Resources.MsgBox_Name_Null);
				displayedMessageBox = true;
				return true;
			}
			else {
				return true;
			}
		}
		#endregion
		#region Initialize / Utage ListBox

		/// <summary>
		/// 用途のタグのリストを作成します。
		/// </summary>
		/// <param name="clipList">クリップのリスト</param>
		/// <param name="typeTagList">用途のタグリスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool CreateTypeTagList(
			List<Clip> clipList,
			out List<string> typeTagList)
		{
			typeTagList = new List<string>();
			if (clipList == null)
			{
				return false;
			}
			foreach (Clip clip in clipList)
			{
				if (clip == null)
				{
					return false;
				}
				Filter filter = clip.Filter;
				if (filter == null)
				{
					return false;
				}
				// Tags are gathered across all clips with a case-sensitive Contains check but
				// sorted ignoring case, so "Pop" and "pop" both stay and end up next to each
				// other.
				for (ulong i = 0; i < filter.NumTypes; ++i)
				{
					string type = filter.Type(i);

					if (String.IsNullOrEmpty(type))
					{
						return false;
					}

					if (!typeTagList.Contains(type))
					{
						typeTagList.Add(type);
					}
				}
			}
			// ソート
			typeTagList.Sort(StringComparer.OrdinalIgnoreCase);

			return true;
		}

		/// <summary>
		/// ジャンルのタグのリストを作成します。
		/// </summary>
		/// <param name="clipList">クリップのリスト</param>
		/// <param name="genreTagList">ジャンルのタグリスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool CreateGenreTagList(
			List<Clip> clipList,
			out List<string> genreTagList)
		{
			genreTagList = new List<string>();
			if (clipList == null)
			{
				return false;
			}

			foreach (Clip clip in clipList)
			{
				if (clip == null)
				{
					return false;
				}
				Filter filter = clip.Filter;

				if (filter == null)
				{
					return false;
				}
				// Same collection rules as CreateTypeTagList, applied to the filter's genres.
				for (ulong i = 0; i < filter.NumGenres; ++i)
				{
					string genre = filter.Genre(i);

					if (String.IsNullOrEmpty(genre))
					{
						return false;
					}

					if (!genreTagList.Contains(genre))
					{
						genreTagList.Add(genre);
					}
				}
			}
			// ソート
			genreTagList.Sort(StringComparer.OrdinalIgnoreCase);

			return true;
		}

		/// <summary>
		/// 用途タグ リストを初期化します。
		/// </summary>
		/// <param name="typeTagList">用途タグ リスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool InitializeTagListType(List<string> typeTagList)
		{
			if (typeTagList == null)
			{
				return false;
			}

			// The list box is bound to the field, not to the argument. List<string> raises no
			// change notifications, so Items.Refresh makes the list box re-read it.
			this._TypeTagList.Clear();
			this._TypeTagList.AddRange(typeTagList);
			this.TypeTagListBox.ItemsSource = this._TypeTagList;
			this.TypeTagListBox.Items.Refresh();

			return true;
		}

		/// <summary>
		/// ジャンルタグ リストを初期化します。
		/// </summary>
		/// <param name="genreTagList">ジャンルタグ リスト</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool InitializeTagListGenre(List<string> genreTagList)
		{
			if (genreTagList == null)
			{
				return false;
			}

			// Same binding and refresh as InitializeTagListType, for the genre list.
			this._GenreTagList.Clear();
			this._GenreTagList.AddRange(genreTagList);
			this.GenreTagListBox.ItemsSource = this._GenreTagList;
			this.GenreTagListBox.Items.Refresh();

			return true;
		}

		/// <summary>
		/// 新しいタグをリストに登録します。
		/// </summary>
		/// <param name="tagList">タグのリスト</param>
		/// <param name="newTagName">新しいのタグの名前</param>
		/// <param name="listBox">リストボックス</param>
		/// <returns>true:成功, false:失敗</returns>
		private bool SetNewTagToList(List<string> tagList, string newTagName, ListBox listBox)
		{
			if (tagList == null || listBox == null)
			{
				return false;
			}
			if (String.IsNullOrEmpty(newTagName))
			{
				return false;
			}
			// A tag already present by exact, case-sensitive match is neither added again nor
			// selected, and still counts as success.
			if (this.SearchTagInTagList(tagList, newTagName) == true)
			{
				return true;
			}

			tagList.Add(newTagName);

			// Re-sorted so the new tag takes its case-insensitive place; for example, adding
			// "Ballad" to ["Pop", "Rock"] gives ["Ballad", "Pop", "Rock"].
			tagList.Sort(StringComparer.OrdinalIgnoreCase);

			listBox.ItemsSource = tagList;

			// The new tag is added to the selection so the GetSelected methods return it without
			// another click. Refresh then redraws the list, which gave no change notification of
			// its own.
			listBox.SelectedItems.Add(newTagName);

			listBox.Items.Refresh();

			return true;
		}

		/// <summary>
		///  タグをタグリスト内に見つかる
		/// </summary>
		/// <param name="tagList">タグのリスト</param>
		/// <param name="tagName">タグ名</param>
		/// <returns>true:見つかる, false:見つからない</returns>
		private bool SearchTagInTagList(List<string> tagList, string tagName)
		{
			// Linear search using an ordinal, case-sensitive string comparison.
			foreach (string tag in tagList)
			{
				if (tag == tagName)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region TempoTextBox
		/// <summary>
		/// KeyboardFocusChangedEventHandler LostKeyboardFocus
		///  テンポからフォーカスが外れた時。
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">引数</param>
		/// <returns>なし</returns>
		private void OnPartTempoLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (!sender.Equals(this.xPartTempo))
			{
				return;
			}
			//PreviewGotKeyboardFocus でTempoに値を入れてしまうと、以前の値に戻ってしまう
			//のでLostKeyboardFocus で入れるようにした
			this.PartTempoValue = this.ParsePartTempo;
			// ParsePartTempo yields 0 for text that does not parse; in that case the tempo found
			// on load is restored.
			if (this.PartTempoValue == 0)
				this.PartTempoValue = this._targetPartTempoValue;

			return;

		}
		#endregion


		#endregion
	}
}
