/*
 * Runs the save-style dialog. Initialize, called once DataContext holds a StyleViewModel, clears
 * the name box. It fills the user preset list (ordered by the view model) and the sub-genre and
 * color tag lists (sorted case-insensitively). Picking a preset copies its name and matching tags
 * into the form. Each add-tag button opens a child dialog and merges the new tag into the list
 * chosen by the clicked button's Name. On OK an empty name is refused, and a name equal to a user
 * preset asks for confirmation before overwriting. The selected tags then go to
 * StyleViewModel.SaveStyle, whose result becomes DialogResult.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.VSM;

using Style = Ralleria.VOCALOID.VSStyle.Style;

#endregion

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public partial class StyleSaveDlg : DialogBase
    {
        #region プロパティ

        /// <summary>
        /// Indexed by TagType: the entry at (int)TagType.SBGNR must equal the sub-genre add
        /// button's Name, and the one at COLOR the color button's. The enum order and this array
        /// order must stay aligned.
        /// </summary>
        private ReadOnlyCollection<string> _addNewTagButtonName = Array.AsReadOnly<string>(new string[] { "AddNewTagButtonSubGenre", "AddNewTagButtonColor" });

        /// <summary>
        /// Holds only User-type presets. This is the list shown in CurrentStylePresetListBox and
        /// the one a new name is checked against, so only user preset names trigger the overwrite
        /// prompt.
        /// </summary>
        private List<Style> _currentStylePresetList = new List<Style>();

        /// <summary>
        /// Backing lists bound as ItemsSource of the two tag list boxes. New tags are added to
        /// these same objects and re-sorted in place.
        /// </summary>
        private List<string> _subGenreTagList = new List<string>();
        private List<string> _colorTagList = new List<string>();

        #endregion

        #region 列挙型

        /// <summary>
        /// Values double as indexes into _addNewTagButtonName (SBGNR 0, COLOR 1) and choose which
        /// list box CollectSelectedTags reads.
        /// </summary>
        enum TagType
        {
            SBGNR,
            COLOR,
        }

        #endregion

        #region イベントハンドラ

        public StyleSaveDlg()
        {
            InitializeComponent();

            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
        }

        /// <summary>
        /// スタイルセーブダイアログを読み込んだ時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLoadedStyleSaveDlg(object sender, RoutedEventArgs args)
        {
            xStyleNameTextBox.Focus();
        }

        /// <summary>
        /// 新規タグ追加ボタンを押した時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickAddNewTagButton(object sender, RoutedEventArgs e)
        {
            StyleSaveAsAddNewTagDlg styleSaveAsAddNewTagDlg = new StyleSaveAsAddNewTagDlg
            {
                Owner = this
            };

            if (null == styleSaveAsAddNewTagDlg)
                return;

            System.Nullable<bool> dialogResult = styleSaveAsAddNewTagDlg.ShowDialog();

            // Only a true result from the child dialog goes on; cancel or close adds nothing.
            if (dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)
            {
                string newTagName = styleSaveAsAddNewTagDlg.xStyleSaveAsAddNewTagDlg._newTagName;
                // An empty name from the child dialog is ignored.
                if (string.IsNullOrEmpty(newTagName))
                    return;

                Button tagAdditionButton = sender as Button;
                if (string.IsNullOrEmpty(tagAdditionButton?.Name))
                    return;

                List<string> tagList = null;
                ListBox tagListBox = null;

                // The clicked button's Name picks the target. For example, "AddNewTagButtonColor"
                // matches entry 1 (COLOR) and routes the tag to _colorTagList and ColorTagListBox.
                // A button with any other name leaves both null, and nothing is added.
                if (tagAdditionButton.Name == _addNewTagButtonName[(int)TagType.SBGNR])
                {
                    tagList = _subGenreTagList;
                    tagListBox = SubGenreTagListBox;
                }
                else if (tagAdditionButton.Name == _addNewTagButtonName[(int)TagType.COLOR])
                {
                    tagList = _colorTagList;
                    tagListBox = ColorTagListBox;
                }

                if (null == tagList || null == tagListBox)
                    return;

                SetNewTagToDisplay(tagList, newTagName, tagListBox);
            }
        }

        /// <summary>
        /// スタイルプリセットリストボックスでの選択が変更した時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChangedCurrentStylePresetListBox(object sender, SelectionChangedEventArgs e)
        {
            Style selectedStylePreset = (Style)CurrentStylePresetListBox.SelectedItem;

            // A cleared selection yields null and leaves the form as it is.
            if (null == selectedStylePreset)
                return;

            SetStyleDataToDisplay(selectedStylePreset);
        }

        /// <summary>
        /// OKボタンを押した時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnClickedSaveOK(object sender, RoutedEventArgs args)
        {
            if (xStyleNameTextBox?.Text == null)
                return;

            // A null Text ends silently. An empty one shows a message and keeps the dialog open
            // for another try.
            if (xStyleNameTextBox.Text == "")
            {
                MessageBoxDeliverer.GeneralInformation(System.Windows.Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Null);
                return;
            }

            // Starts as SaveAs; only a confirmed clash with a user preset name switches it to
            // OverWrite.
            StyleViewModel.SaveType saveType = StyleViewModel.SaveType.SaveAs;
            bool isNewSave = false;
            if (IsSameToUserStylePresetName(xStyleNameTextBox.Text))
            {
                if (MessageBoxDeliverer.GeneralOKQuestion(System.Windows.Application.Current.MainWindow, Properties.Resources.StyleSaveAsDlg_UserStyleOverwriteInfo)
                        == MessageBoxResult.OK)
                {
                    isNewSave = true;
                    saveType = StyleViewModel.SaveType.OverWrite;
                }
            }
            else
            {
                isNewSave = true;
            }

            bool isNoErrorDetected = true;
            if (isNewSave)
            {
                List<string> subGenreTagList = CollectSelectedTags(TagType.SBGNR);
                List<string> colorTagList = CollectSelectedTags(TagType.COLOR);
                if (subGenreTagList == null || colorTagList == null)
                {
                    isNoErrorDetected = false;
                }

                // Without a StyleViewModel the handler returns before DialogResult is set, so the
                // dialog stays open.
                StyleViewModel styleData = this.DataContext as StyleViewModel;
                if (styleData == null)
                    return;

                isNoErrorDetected = styleData.SaveStyle(saveType, xStyleNameTextBox.Text, subGenreTagList, colorTagList);

                if (!isNoErrorDetected)
                {
                    MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, Properties.Resources.MsgBox_Save_Style_Error);
                }
            }

            // Assigning DialogResult ends ShowDialog with this value, which is false after a
            // failed save.
            this.DialogResult = isNoErrorDetected;
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// スタイルセーブ(新規)ダイアログの初期化処理を行う関数
        /// </summary>
        public bool Initialize()
        {
            // Steps run in order and stop at the first failure. DataContext must already be set,
            // because the list and tag steps read it.
            if (false == InitializeCurrentStylePresetList())
            {
                return false;
            }

            if (false == InitializeNewStylePresetName())
            {
                return false;
            }

            if (false == InitializeTagLists())
            {
                return false;
            }

            return true;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// ユーザースタイルプリセットリストを初期化する関数
        /// </summary>
        private bool InitializeCurrentStylePresetList()
        {
            // A DataContext of another type throws at this cast; a null one returns false.
            StyleViewModel vm = (StyleViewModel)this.DataContext;
            if (null == vm)
                return false;

            if (null == _currentStylePresetList)
                return false;

            List<Style> allStylePresetList = vm.GetAllStylePresetList();
            if (null == allStylePresetList)
                return false;

            List<Style> userStylePresetList = new List<Style>();
            // A single null entry aborts the whole initialization. Only User-type presets are kept
            // and then ordered by SortStyleList.
            foreach (Style style in allStylePresetList)
            {
                if (null == style)
                    return false;

                if (VSStyleType.User == style.Type)
                {
                    userStylePresetList.Add(style);
                }
            }

            List<Style> sortedUserStylePresetList = vm.SortStyleList(userStylePresetList);
            if (null == sortedUserStylePresetList)
                return false;

            // Refilled in place so the field keeps the same list object that is bound as
            // ItemsSource.
            _currentStylePresetList.Clear();
            _currentStylePresetList.AddRange(sortedUserStylePresetList);
            CurrentStylePresetListBox.ItemsSource = _currentStylePresetList;

            return true;
        }

        /// <summary>
        /// 新規スタイル名を初期化する関数
        /// </summary>
        private bool InitializeNewStylePresetName()
        {
            if (null == xStyleNameTextBox)
                return false;

            xStyleNameTextBox.Text = "";

            return true;
        }

        /// <summary>
        /// サブジャンルタグリストとカラータグリストを初期化する関数
        /// </summary>
        private bool InitializeTagLists()
        {
            StyleViewModel vm = (StyleViewModel)this.DataContext;
            if (null == vm)
                return false;

            if (_subGenreTagList == null || _colorTagList == null)
                return false;

            // Cleared first so a repeated Initialize does not duplicate tags. For example,
            // {"rock", "Ballad", "pop"} sorts to Ballad, pop, rock under OrdinalIgnoreCase.
            _subGenreTagList.Clear();
            _colorTagList.Clear();

            // A missing SubGenreList returns false before the color list is filled.
            if (vm.SubGenreList == null)
                return false;
            _subGenreTagList.AddRange(vm.SubGenreList);
            _subGenreTagList.Sort(StringComparer.OrdinalIgnoreCase);
            SubGenreTagListBox.ItemsSource = _subGenreTagList;

            if (vm.ColorList == null)
                return false;
            _colorTagList.AddRange(vm.ColorList);
            _colorTagList.Sort(StringComparer.OrdinalIgnoreCase);
            ColorTagListBox.ItemsSource = _colorTagList;

            return true;
        }

        /// <summary>
        /// スタイルデータを表示する関数
        /// </summary>
        /// <param name="selectedStyle"></param>
        private bool SetStyleDataToDisplay(Style selectedStyle)
        {
            if (null == selectedStyle)
                return false;

            if (string.IsNullOrEmpty(selectedStyle.Name))
                return false;

            if (false == SetStyleNameTextBoxBySelectedStyle(selectedStyle.Name))
            {
                return false;
            }

            // The previous tag selection is dropped. Each tag of the style is then looked up in
            // its list box by exact, case-sensitive match and selected; a tag not in the box is
            // skipped. An empty tag or empty item stops the copy early, leaving the name and
            // earlier matches in place.
            SubGenreTagListBox.SelectedItems.Clear();
            ColorTagListBox.SelectedItems.Clear();
            var subGenreTagCount = selectedStyle.NumSubGenre;
            // NumSubGenre and SubGenre work with ulong indexes, hence the ulong counter.
            for (ulong tagIndex = 0; tagIndex < subGenreTagCount; tagIndex++)
            {
                string targetTag = selectedStyle.SubGenre(tagIndex);
                if (string.IsNullOrEmpty(targetTag))
                    return false;

                for (int listIndex = 0; listIndex < SubGenreTagListBox.Items.Count; listIndex++)
                {
                    string targetItem = (string)SubGenreTagListBox.Items.GetItemAt(listIndex);
                    if (string.IsNullOrEmpty(targetItem))
                        return false;

                    if (targetTag == targetItem)
                    {
                        SubGenreTagListBox.SelectedItems.Add((string)targetItem);
                        break;
                    }
                }
            }

            var colorTagCount = selectedStyle.NumColor;
            // Same lookup as for sub-genres, against ColorTagListBox.
            for (ulong tagIndex = 0; tagIndex < colorTagCount; tagIndex++)
            {
                string targetTag = selectedStyle.Color(tagIndex);
                if (string.IsNullOrEmpty(targetTag))
                    return false;

                for (int listIndex = 0; listIndex < ColorTagListBox.Items.Count; listIndex++)
                {
                    string targetItem = (string)ColorTagListBox.Items.GetItemAt(listIndex);
                    if (string.IsNullOrEmpty(targetItem))
                        return false;

                    if (targetTag == targetItem)
                    {
                        ColorTagListBox.SelectedItems.Add((string)targetItem);
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// スタイル名テキストボックスに、指定したスタイル名を表示する関数
        /// </summary>
        private bool SetStyleNameTextBoxBySelectedStyle(string selectedStyleName)
        {
            if (string.IsNullOrEmpty(selectedStyleName))
                return false;

            if (null == xStyleNameTextBox)
                return false;

            // Names longer than 100 characters are cut to their first 100 before display; a
            // 130-character name loses the 30 characters from index 100 on.
            if (selectedStyleName.Length > 100)
            {
                int strCut = selectedStyleName.Length - 100;
                selectedStyleName = selectedStyleName.Remove(100, strCut);
            }
            xStyleNameTextBox.Text = selectedStyleName;

            return true;
        }

        /// <summary>
        /// 新規タグを該当リストボックスに追加し、表示する関数
        /// </summary>
        private bool SetNewTagToDisplay(List<string> tagList, string newTagName, ListBox tagListBox)
        {
            if (null == tagList || null == tagListBox)
                return false;

            if (string.IsNullOrEmpty(newTagName))
                return false;

            // The tag is added only if it is not yet present, then the list is re-sorted and the
            // new tag is selected. Items.Refresh is needed because a List does not notify the box
            // of the addition and re-sort.
            if (false == SearchAndAddTagInTagList(tagList, newTagName))
            {
                return false;
            }
            tagList.Sort(StringComparer.OrdinalIgnoreCase);

            tagListBox.ItemsSource = tagList;
            tagListBox.SelectedItem = newTagName;
            tagListBox.Items.Refresh();

            return true;
        }

        /// <summary>
        /// 新規タグをタグリストから検索し、存在しない場合リストに追加する関数
        /// </summary>
        private bool SearchAndAddTagInTagList(List<string> tagList, string tagName)
        {
            if (null == tagList)
                return false;

            if (string.IsNullOrEmpty(tagName))
                return false;

            // Matching is exact and case-sensitive, so "Pop" is added beside an existing "pop". An
            // empty entry already in the list makes this return false without adding.
            bool isExist = false;

            foreach (string _tagName in tagList)
            {
                if (string.IsNullOrEmpty(_tagName))
                    return false;

                if (tagName == _tagName)
                {
                    isExist = true;
                }
            }
            if (false == isExist)
            {
                tagList.Add(tagName);
            }

            return true;
        }

        /// <summary>
        /// セーブする指定タグリストボックスで選択されたタグをすべてリストで返す関数
        /// </summary>
        /// <returns></returns>
        private List<string> CollectSelectedTags(TagType tagType)
        {
            // An empty selection gives an empty list. An empty or null selected tag yields null
            // instead of a partial list.
            List<string> selectedTags = new List<string>();

            switch (tagType)
            {
                case TagType.SBGNR:
                    for (int index = 0; index < SubGenreTagListBox.SelectedItems.Count; index++)
                    {
                        string tagName = (string)SubGenreTagListBox.SelectedItems[index];
                        if (string.IsNullOrEmpty(tagName))
                            return null;

                        selectedTags.Add(tagName);
                    }
                    break;

                case TagType.COLOR:
                    for (int index = 0; index < ColorTagListBox.SelectedItems.Count; index++)
                    {
                        string tagName = (string)ColorTagListBox.SelectedItems[index];
                        if (string.IsNullOrEmpty(tagName))
                            return null;

                        selectedTags.Add(tagName);
                    }
                    break;

                default:
                    return null;
            }

            return selectedTags;
        }

        /// <summary>
        /// 新規スタイル名がユーザースタイルリスト内のスタイル名と同じかどうか確認する関数
        /// </summary>
        private bool IsSameToUserStylePresetName(string newStylePresetName)
        {
            // Exact, case-sensitive match against user presets only. A null entry or an empty name
            // in the list ends the check as no match.
            if (string.IsNullOrEmpty(newStylePresetName))
                return false;

            bool isTheSameName = false;

            foreach (Style style in _currentStylePresetList)
            {
                if (null == style)
                    return false;

                if (string.IsNullOrEmpty(style.Name))
                    return false;

                if (newStylePresetName == style.Name)
                {
                    isTheSameName = true;
                    break;
                }
            }

            return isTheSameName;
        }

        #endregion
    }
}
