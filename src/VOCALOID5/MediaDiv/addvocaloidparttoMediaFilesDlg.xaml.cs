/*
 * Dialog for saving a part to the media library with a phrase name and type and genre tags. Each
 * time it becomes visible, it fetches every clip through the media view model of the main window.
 * It builds the sorted clip names and the distinct, sorted type and genre tags from each clip's
 * filter, loads the tags into two list boxes and clears the name box. A single clip that is null
 * or lacks a name, filter or tag text stops the refresh and leaves the controls as they were. The
 * add-tag buttons open the small name dialog and insert the result, selected, into the matching
 * list. After OK, the caller reads the name and the selected tags through the public getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// AddVocaloidPartToMediaFilesDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AddVocaloidPartToMediaDlg : DialogBase
    {
        //メンバ変数
        const string _AddNewTagBtnNameType = "AddNewTagButtonType";
        /// <summary>
        /// These are compared with the clicked button's Name to choose which tag list receives a
        /// new tag, so they must equal the names the buttons carry.
        /// </summary>
        const string _AddNewTagBtnNameGenre = "AddNewTagButtonGenre";
        /// <summary>
        /// Sorted clip names collected on each show; refilled in place by InitializeName.
        /// </summary>
        private List<string> _PhraseNameList { get; set; } = new List<string>();

        /// <summary>
        /// The same instance becomes TypeTagListBox's ItemsSource. List&lt;string&gt; raises no
        /// change notifications, so every change to it is followed by Items.Refresh.
        /// </summary>
        private List<string> _TypeTagList { get; set; } = new List<string>();

        private List<string> _GenreTagList { get; set; } = new List<string>();

        /// <summary>
        /// Set once in the constructor and passed to the view model whenever clips are fetched.
        /// </summary>
        MediaManager _MediaManager;

        //コンストラクタ
        public AddVocaloidPartToMediaDlg(MediaManager mediaManager)
        {
            InitializeComponent();

            //アイコン設定
            Icon = new BitmapImage(new Uri("pack://application:,,,/" + "VOCALOID5" + ";component/Assets/Icon.ico", UriKind.Absolute));

            // A null manager throws ApplicationException, so the dialog cannot be created without
            // one.
            if (mediaManager == null)
            {
                throw new ApplicationException("メディアマネージャがnull");
            }
            _MediaManager = mediaManager;
        }

        #region Events
        private void OnLoadedAddVocaloidPartToMediaFilesDlg(object sender, RoutedEventArgs args)
        {

        }

        /// <summary>
        /// ダイアログ表示ごとに実行される処理です
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsVisibleChangedDialog(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler also runs when the dialog is hidden. Only the becoming-visible case
            // refreshes, so showing the same instance again rebuilds the lists from the current
            // library.
            if (IsVisible)
            {
                if (_MediaManager == null)
                {
                    return;
                }

                // The view model is the DataContext of the main window's media panel. The
                // null-conditional chain gives null when the window or the panel is missing.
                var viewModel = GetViewModel();

                if (viewModel == null)
                {
                    return;
                }
                System.Collections.Generic.List<Clip> clipList = viewModel.GetAllClipFiles(_MediaManager);

                if (clipList == null)
                {
                    return;
                }
                System.Collections.Generic.List<string> phraseNameList = null;
                System.Collections.Generic.List<string> typeTagList = null;
                System.Collections.Generic.List<string> genreTagList = null;

                // The three lists are built in order, and the first failure returns before
                // InitializeDisplay, so one bad clip leaves every control unchanged.
                if (!CreatePhraseNameList(_MediaManager, clipList, out phraseNameList))
                {
                    return;
                }

                if (!CreateTypeTagList(_MediaManager, clipList, out typeTagList))
                {
                    return;
                }

                if (!CreateGenreTagList(_MediaManager, clipList, out genreTagList))
                {
                    return;
                }

                InitializeDisplay(phraseNameList, typeTagList, genreTagList);

                return;
            }
        }

        /// <summary>
        /// "OK"ボタンのクリック時に呼ばれます
        /// 名称が空のときはメッセージを表示し、ダイアログを閉じない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnClickedOK(object sender, RoutedEventArgs args)
        {
            if (xPhraseNameTextBox == null)
            {
                return;
            }
            bool isDisplayedMessageBox = false;
            // CheckPhraseName returns false only when the box has no text. A true result with the
            // flag set means the name was empty and the user has been told, so the dialog stays
            // open.
            if (!CheckPhraseName(xPhraseNameTextBox, out isDisplayedMessageBox))
            {
                return;
            }
            if (isDisplayedMessageBox)
            {
                return;
            }
            if (string.IsNullOrEmpty(xPhraseNameTextBox.Text))
            {
                DialogResult = false;
                return;
            }
            // Closing with true tells the caller to read GetSavePhraseName, GetSelectedTypeTags
            // and GetSelectedGenreTags.
            DialogResult = true;
        }

        /// <summary>
        /// タグ追加のボタンが押下された時のイベントです
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickAddNewTagButton(object sender, RoutedEventArgs e)
        {
            // Owning the small dialog keeps it above this one while it is modal.
            AddVocaloidPartToMediaAddNewTagDlg addNewTagDlg = new AddVocaloidPartToMediaAddNewTagDlg() { Owner = this };

            if (addNewTagDlg == null)
            {
                return;
            }
            if (addNewTagDlg.ShowDialog() == true)
            {
                // Read only after ShowDialog returned true, which the small dialog sets just after
                // storing a non-empty name.
                string newTagName = addNewTagDlg.xAddVocaloidPartToMediaFilesAddNewTagDlg._NewTagName;

                if (string.IsNullOrEmpty(newTagName))
                {
                    return;
                }
                // The clicked button's Name picks the target list; a name that matches neither
                // constant adds nothing.
                var button = sender as System.Windows.Controls.Button;

                if (button.Name == _AddNewTagBtnNameType)
                {
                    SetNewTagToList(_TypeTagList, newTagName, TypeTagListBox);
                    return;
                }
                if (button.Name == _AddNewTagBtnNameGenre)
                {
                    SetNewTagToList(_GenreTagList, newTagName, GenreTagListBox);
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// 入力されているフレーズ名を取得するメソッドです。入力されていないとき、EmptyStringを返し、失敗時、nullを返す。
        /// </summary>
        /// <returns>入力フレーズ名</returns>
        public string GetSavePhraseName()
        {
            // Null only when the text box does not exist; an unfilled box gives an empty string.
            return xPhraseNameTextBox?.Text;
        }

        /// <summary>
        /// 選択されている種別タグを取得するメソッドです。選択されていないとき、空を返し、失敗時、nullを返す。
        /// </summary>
        /// <returns>種別タグリスト</returns>
        public System.Collections.Generic.List<string> GetSelectedTypeTags()
        {
            // Returns null when the list box or its selection is missing. An empty selection gives
            // an empty list.
            if (TypeTagListBox?.SelectedItems == null)
            {
                return null;
            }
            System.Collections.Generic.List<string> outputTypeTags = new System.Collections.Generic.List<string>();

            // Items are strings because ItemsSource is a List<string>. Any null or empty selected
            // item makes the whole result null rather than being skipped.
            foreach (string tag in TypeTagListBox.SelectedItems)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    return null;
                }
                outputTypeTags.Add(tag);
            }
            return outputTypeTags;
        }

        /// <summary>
        /// 選択されているジャンルタグを取得するメソッドです。選択されていないとき、空を返し、失敗時、nullを返す。
        /// </summary>
        /// <returns>ジャンルタグリスト</returns>
        public System.Collections.Generic.List<string> GetSelectedGenreTags()
        {
            if (GenreTagListBox?.SelectedItems == null)
            {
                return null;
            }
            System.Collections.Generic.List<string> outputGenreTags = new System.Collections.Generic.List<string>();

            // Same rules as GetSelectedTypeTags, applied to the genre list box.
            foreach (string tag in GenreTagListBox.SelectedItems)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    return null;
                }
                outputGenreTags.Add(tag);
            }
            return outputGenreTags;
        }
        private MediaViewModel GetViewModel()
        {
            // The casts throw if the main window or the DataContext is of another type; the null
            // propagation only covers objects that are missing.
            return (MediaViewModel)((MainWindow)Application.Current?.MainWindow)?.xMediaDiv?.DataContext;
        }

        /// <summary>
        /// Fills the name, type and genre controls in that order and returns false at the first
        /// failing step, leaving the later controls unchanged.
        /// </summary>
        private bool InitializeDisplay(System.Collections.Generic.List<string> phraseNameList, System.Collections.Generic.List<string> typeTagList, System.Collections.Generic.List<string> genreTagList)
        {
            if (phraseNameList == null || typeTagList == null || genreTagList == null)
            {
                return false;
            }
            if (!InitializeName(phraseNameList))
            {
                return false;
            }
            if (!InitializeTagListType(typeTagList))
            {
                return false;
            }
            if (!InitializeTagListGenre(genreTagList))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every clip must have a non-empty name, otherwise the result is false. Duplicate names
        /// are kept. The ordinal sort compares character codes, so "B" comes before "a".
        /// </summary>
        private bool CreatePhraseNameList(MediaManager mediaManager, System.Collections.Generic.List<Clip> clipList, out System.Collections.Generic.List<string> phraseNameList)
        {
            phraseNameList = new System.Collections.Generic.List<string>();

            if (mediaManager == null || clipList == null)
            {
                return false;
            }
            foreach (Clip clip in clipList)
            {
                if (clip == null)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(clip.Name))
                {
                    return false;
                }
                phraseNameList.Add(clip.Name);
            }
            //整列
            phraseNameList.Sort(StringComparer.Ordinal);

            return true;
        }

        private bool InitializeName(System.Collections.Generic.List<string> phraseNameList)
        {
            if (phraseNameList == null)
            {
                return false;
            }
            // Clearing and refilling keeps the same list instance instead of replacing it.
            _PhraseNameList.Clear();
            _PhraseNameList.AddRange(phraseNameList);

            // The name box starts empty on every show, whatever was typed last time.
            xPhraseNameTextBox.Text = string.Empty;

            return true;
        }

        /// <summary>
        /// フレーズ名の入力チェックをするメソッドです。空のとき、メッセージを表示してdisplayedMessageBoxをtrueにします。
        /// </summary>
        /// <param name="phraseNameTextBox"></param>
        /// <returns></returns>
        private bool CheckPhraseName(System.Windows.Controls.TextBox phraseNameTextBox, out bool displayedMessageBox)
        {
            displayedMessageBox = false;

            if (phraseNameTextBox?.Text == null)
            {
                return false;
            }
            if (phraseNameTextBox.Text == string.Empty)
            {
                MessageBoxDeliverer.GeneralInformation(Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Null);
                displayedMessageBox = true;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Reads each clip's filter by index from 0 to NumTypes-1. Contains keeps each type once,
        /// so clips tagged [rock, pop] and [pop] give [pop, rock] after the ordinal sort. A null
        /// filter or an empty type fails the whole build.
        /// </summary>
        private bool CreateTypeTagList(MediaManager mediaManager, System.Collections.Generic.List<Clip> clipList, out System.Collections.Generic.List<string> typeTagList)
        {
            typeTagList = new System.Collections.Generic.List<string>();
            if (mediaManager == null || clipList == null)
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
                for (ulong i_NumType = 0; i_NumType < filter.NumTypes; i_NumType++)
                {
                    string type = filter.Type(i_NumType);
                    if (string.IsNullOrEmpty(type))
                    {
                        return false;
                    }
                    if (!typeTagList.Contains(type))
                    {
                        typeTagList.Add(type);
                    }
                }
            }
            //整列
            typeTagList.Sort(StringComparer.Ordinal);

            return true;
        }

        /// <summary>
        /// Same walk as CreateTypeTagList, but over NumGenres and Genre(i).
        /// </summary>
        private bool CreateGenreTagList(MediaManager mediaManager, System.Collections.Generic.List<Clip> clipList, out System.Collections.Generic.List<string> genreTagList)
        {
            genreTagList = new System.Collections.Generic.List<string>();
            if (mediaManager == null || clipList == null)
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
                for (ulong i_NumGenres = 0; i_NumGenres < filter.NumGenres; i_NumGenres++)
                {
                    string type = filter.Genre(i_NumGenres);
                    if (string.IsNullOrEmpty(type))
                    {
                        return false;
                    }
                    if (!genreTagList.Contains(type))
                    {
                        genreTagList.Add(type);
                    }
                }
            }
            //整列
            genreTagList.Sort(StringComparer.Ordinal);

            return true;
        }

        private bool InitializeTagListType(System.Collections.Generic.List<string> typeTagList)
        {
            if (typeTagList == null)
            {
                return false;
            }
            // _TypeTagList is refilled in place and bound as ItemsSource, so the list box shows
            // the same list that SetNewTagToList later changes.
            _TypeTagList.Clear();
            _TypeTagList.AddRange(typeTagList);

            TypeTagListBox.ItemsSource = _TypeTagList;
            TypeTagListBox.Items.Refresh();

            return true;
        }

        private bool InitializeTagListGenre(System.Collections.Generic.List<string> genreTagList)
        {
            if (genreTagList == null)
            {
                return false;
            }
            // The genre list uses the same shared-instance binding as the type list.
            _GenreTagList.Clear();
            _GenreTagList.AddRange(genreTagList);

            GenreTagListBox.ItemsSource = _GenreTagList;
            GenreTagListBox.Items.Refresh();

            return true;
        }

        /// <summary>
        /// Also returns true when the tag already exists; in that case nothing is added and the
        /// selection is left as it is.
        /// </summary>
        private bool SetNewTagToList(System.Collections.Generic.List<string> tagList, string newTagName, System.Windows.Controls.ListBox listBox)
        {
            if (tagList == null || listBox == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(newTagName))
            {
                return false;
            }

            if (SearchTagInTagList(tagList, newTagName))
            {
                //すでにTagがあるとき
                return true;
            }
            //なかったら新規追加と整列、選択、リフレッシュ
            tagList.Add(newTagName);
            // Sorting in place puts the new tag at its ordinal position, keeping the same order
            // the build methods produce.
            tagList.Sort(StringComparer.Ordinal);
            listBox.ItemsSource = tagList;
            // Adding to SelectedItems keeps the existing selection, so the new tag is included
            // when the caller reads the selected tags.
            listBox.SelectedItems.Add(newTagName);
            listBox.Items.Refresh();
            return true;
        }

        /// <summary>
        /// Linear scan using string ==, which is a case-sensitive ordinal comparison, so "Pop" and
        /// "pop" count as different tags.
        /// </summary>
        private bool SearchTagInTagList(System.Collections.Generic.List<string> tagList, string tagName)
        {
            foreach (string tag in tagList)
            {
                if (tag == tagName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
