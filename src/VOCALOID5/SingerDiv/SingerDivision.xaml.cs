/*
 * Drives a singer-selection pane. A voice list box, a language tag list box and a search text box
 * filter the voice banks supplied by _vm, and picking a voice assigns it to the active part.
 * Language filtering and word search exclude each other: starting one clears the other, and
 * SearchMethodChanged makes the handler that fires because of that clearing return once without
 * work. UpdateView, subscribed in the constructor, rebuilds the list on reconstruct flags. When
 * the active MIDI part's singer changes, it syncs ActivePartVoice, the list selection, and the
 * voice name and setup.bmp picture shown for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID.VOCALOID5.SingerDiv
{
    /// <summary>
    /// SingerDivision.xaml の相互作用ロジック
    /// </summary>
    public partial class SingerDivision : UserControl
    {
        /// <summary>
        /// 選択済みの言語
        /// </summary>
        private List<string> SelectedLanguageList = new List<string>();

        /// <summary>
        /// 検索方法が自動で変更された場合、次の選択変更イベント起動時に処理を行わないようにする
        /// </summary>
        private bool SearchMethodChanged = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SingerDivision()
        {
            // 画面の初期化
            InitializeComponent();

            // ビュー更新のイベント配置
            _vm.UpdateViewEvent += UpdateView;
        }

        #region イベント

        /// <summary>
        /// SingerDivisionの読込完了時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSingerDivisionLoaded(
            object sender,
            RoutedEventArgs e)
        {
        }

        /// <summary>
        /// SingerDivisionのVisible変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsVisibleChangedSingerDivision(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // When the pane becomes hidden, the list selection is dropped. Picking the same voice
            // after it is shown again then raises SelectionChanged anew.
            if (xSingerDivision == null)
            {
                return;
            }
            if (!xSingerDivision.IsVisible)
            {
                if (xSingerDivision.VoiceListBox == null)
                {
                    return;
                }
                if (xSingerDivision.VoiceListBox.SelectedItem != null)
                {
                    // Setting null raises OnChangedVoiceSelection, which returns on a null item,
                    // so no voice is assigned by this clear.
                    xSingerDivision.VoiceListBox.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// 選択選択ボックスのアイテム選択変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangedVoiceSelection(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (VoiceListBox == null)
            {
                return;
            }
            // A null selection comes from the clears made elsewhere in this class and is ignored.
            // Any non-null item must be a VDM.VoiceBank for the cast to succeed.
            var voice = (VDM.VoiceBank)VoiceListBox.SelectedItem;
            if (voice == null)
            {
                return;
            }

            // A false result from the view model becomes an exception; the list selection is not
            // reverted.
            if (!_vm.SetVoiceBankToActivePart(voice))
            {
                throw new ApplicationException("ボイスのアクティブパートへの設定に失敗");
            }
        }

        /// <summary>
        /// Searchの言語タグの項目変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTagSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Without a database manager, tag changes do nothing. The voice list and
            // SelectedLanguageList stay as they were.
            if (App.DatabaseManager == null)
            {
                return;
            }

            // 検索方法が変更された場合
            if (this.SearchMethodChanged)
            {
                // 変更されたことを記録
                this.SearchMethodChanged = false;
                // The flag is set when OnSearchTextBoxTextChanged clears the tags. That clearing
                // raises this event once, and the flag is consumed here so the word-search result
                // is not replaced by an unfiltered list.
                return;
            }

            // テキストボックスに、文字列がある場合
            if (!this.SearchTextBox.Text.Equals(""))
            {
                // Emptying the box raises OnSearchTextBoxTextChanged, which sees the flag, resets
                // it and returns. The language result built below therefore is not overwritten by
                // a word search on an empty string. When the box is already empty, no TextChanged
                // fires, so no flag is set.
                this.SearchMethodChanged = true;
                SearchTextBox.Text = "";
            }

            // 選択済みリストのクリア
            this.SelectedLanguageList.Clear();

            // SelectedLanguageList is rebuilt from scratch from the current selection, using each
            // item's ToString.
            for (int i = 0; i < this.LanguageTagListBox.SelectedItems.Count; i++)
            {
                // 選択済みリストに追加
                this.SelectedLanguageList.Add(this.LanguageTagListBox.SelectedItems[i].ToString());
            }

            // 言語フィルター
            var selectedVoiceList = new List<VDM.VoiceBank>();
            var voices = _vm.GetAllVoiceList();
            // voices may be null or empty, and then VoiceList becomes an empty list.
            if (voices?.Count > 0) // 候補ボイスが無い場合(引数NULL)もある
            {
                foreach (var voice in voices)
                {
                    // Every voice starts as accepted, so with no tag selected all voices pass.
                    // With tags selected, a voice passes when the language string for its LangID
                    // equals any selected tag. For example, with tags {A, B}, a voice whose LangID
                    // maps to B passes, while one that maps to C or to an empty string is dropped.
                    bool addflag = true;

                    // 言語での検索
                    if (addflag)
                    {
                        // 選択済み列に値が入っていたら
                        if (this.SelectedLanguageList.Count > 0)
                        {
                            addflag = false;
                            foreach (var language in this.SelectedLanguageList)
                            {
                                var languageString = LanguageInfo.GetLanguageString((VSM.VSMLanguageID)voice.LangID);
                                if (!String.IsNullOrEmpty(languageString) && languageString == language)
                                {
                                    addflag = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (addflag)
                    {
                        selectedVoiceList.Add(voice);
                    }
                }
            }
            // After VoiceList is replaced, UpdateTarget makes the list box re-read its ItemsSource
            // binding. Without a binding on ItemsSource, the list box is not refreshed here.
            _vm.VoiceList = selectedVoiceList;
            var voiceListBindingExp = VoiceListBox.GetBindingExpression(ListBox.ItemsSourceProperty);
            if (voiceListBindingExp != null)
            {
                voiceListBindingExp.UpdateTarget();
            }
            // The old selection is dropped because it may not be in the new list. As with every
            // clear here, no voice is assigned.
            if (VoiceListBox.SelectedItem != null)
            {
                VoiceListBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// SearchのVoiceを探す部分のテキスト変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnSearchTextBoxTextChanged(
            object sender,
            TextChangedEventArgs args)
        {
            // Without a database manager the box is kept empty. Setting Text re-enters this
            // handler, which returns at this same check.
            if (App.DatabaseManager == null)
            {
                if (!SearchTextBox.Text.Equals(""))
                {
                    SearchTextBox.Text = "";
                }
                return;
            }
            // 検索方法が変更された場合
            if (this.SearchMethodChanged)
            {
                // 変更されたことを記録
                this.SearchMethodChanged = false;
                // The flag is set when OnTagSelectionChanged empties the box. The empty text
                // raised this event, so it is consumed without searching.
                return;
            }

            // 言語検索方法で検索条件が一つ以上ある場合
            if (this.LanguageTagListBox.SelectedItems.Count != 0)
            {
                // 検索方法が変更されたことを記録
                this.SearchMethodChanged = true;
                // Clearing the tag selection raises OnTagSelectionChanged. That handler consumes
                // the flag and returns, so it does not rebuild the list from an empty tag set.
                this.LanguageTagListBox.SelectedItems.Clear();
                // 選択済みリストのクリア
                this.SelectedLanguageList.Clear();
            }

            if (SearchTextBox?.Text == null)
            {
                return;
            }

            // When SearchVoiceByWord returns false, the list box binding and its selection are
            // left as they are.
            if (!_vm.SearchVoiceByWord(SearchTextBox.Text))
            {
                return;
            }
            var voiceListBindingExp = VoiceListBox.GetBindingExpression(ListBox.ItemsSourceProperty);
            if (voiceListBindingExp != null)
            {
                voiceListBindingExp.UpdateTarget();
            }
            if (VoiceListBox.SelectedItem != null)
            {
                VoiceListBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// 言語絞込み用のボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickToggleButtonLanguage(
            object sender,
            RoutedEventArgs e)
        {
            if (this.LanguageButton == null)
            {
                return;
            }
            // After the order of _vm.LanguageTagList is changed, Items.Refresh makes the tag list
            // box redraw from the collection.
            _vm.LanguageTagList.Reverse();
            this.LanguageTagListBox.Items.Refresh();
        }

        /// <summary>
        /// ボイス絞込み用のボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickToggleButtonVoice(
            object sender,
            RoutedEventArgs e)
        {
            if (this.VoiceButton == null)
            {
                return;
            }
            // Items.Refresh redraws the voice list box after the view model changes the order of
            // its list.
            _vm.SortVoiceListReverse();
            this.VoiceListBox.Items.Refresh();
        }
        #endregion

        #region ビュー更新

        /// <summary>
        /// ビュー更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="typeFlags"></param>
        private void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            VSM.UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }
            // Observer情報取得
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Reconstruct:
                case UpdateViewTypeFlag.LoadedReconstruct:
                    // Both outcomes of UpdateViewUpdateActivePart end the switch; its result is
                    // not acted on further.
                    if (!UpdateViewUpdateActivePart())
                    {
                        break;
                    }
                    break;
                case UpdateViewTypeFlag.UpdateTarget:
                    // パートフラグが立っている場合
                    if (observer.ObjectsType == typeof(VSM.WIVSMMidiPart))
                    {
                        // Targeted notices are handled only for MIDI parts while an active part
                        // exists. The loop stops at the first object equal to the active part.
                        if (_vm?.ActivePart == null)
                        {
                            return;
                        }
                        foreach (var o in observer.Objects)
                        {
                            var midiPart = o as VSM.WIVSMMidiPart;
                            if (midiPart != null && _vm.ActivePart.Equals(midiPart))
                            {
                                // Singerタイプ更新
                                if (observer.NotifyType == VSM.VSMNotifyType.DidUpdateSinger)
                                {
                                    // Only DidUpdateSinger is acted on here. Any other notify type
                                    // for the active part just ends the loop.
                                    if (!UpdateViewModelUpdatedDidUpdateSinger())
                                    {
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// View更新アクティブパート更新
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewUpdateActivePart()
        {
            // InitializeSingerView must succeed before the list is redrawn. On failure, the list
            // and its selection are left untouched.
            if (!_vm.InitializeSingerView())
            {
                return false;
            }

            // Items.Refresh redraws from the current items source; it does not re-evaluate the
            // ItemsSource binding.
            VoiceListBox.Items.Refresh();

            if (VoiceListBox.SelectedItem != null)
            {
                VoiceListBox.SelectedItem = null;
            }
            return true;
        }

        /// <summary>
        /// Singerタイプ更新
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewModelUpdatedDidUpdateSinger()
        {
            if (_vm?.ActivePart == null)
            {
                return false;
            }
            // The voice bank is looked up again from the active part. If none is found, nothing on
            // screen changes.
            var nextActiveVoice = _vm.GetVoiceBankByMidiPart(_vm.ActivePart);
            if (nextActiveVoice == null)
            {
                return false;
            }
            // ActivePartVoice is assigned only when it differs from the bank just found.
            if (_vm.ActivePartVoice != nextActiveVoice)
            {
                _vm.ActivePartVoice = nextActiveVoice;
            }

            // リストボックスが選択されているボイス
            var orgSelectedVoice = VoiceListBox.SelectedItem as VDM.VoiceBank;
            // The list selection is kept only when its Name equals the active voice's Name, so
            // names are compared, not references. For example, if A is selected while the part now
            // sings B, the selection is cleared; if B is selected, it stays.
            bool doClear = true;
            if (orgSelectedVoice != null)
            {
                if (_vm.ActivePartVoice.Name == orgSelectedVoice.Name)
                {
                    doClear = false;
                }
            }
            // This clear raises OnChangedVoiceSelection with null, so no voice is written back to
            // the part.
            if (doClear && VoiceListBox.SelectedItem != null)
            {
                VoiceListBox.SelectedItem = null;
            }

            // ボイス情報
            if (!UpdateVoiceInfo(_vm.ActivePartVoice))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ボイス情報描画
        /// </summary>
        /// <returns></returns>
        private bool UpdateVoiceInfo(
            VDM.VoiceBank voiceBank)
        {
            // ボイス名
            if (!UpdateVoiceInfoName(voiceBank))
            {
                // When the name step fails, the picture step is skipped and the old picture stays
                // on screen.
                return false;
            }

            // ビジュアル画像
            if (!UpdateVoiceInfoVisual(voiceBank))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ボイス情報：ボイス名更新
        /// </summary>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        private bool UpdateVoiceInfoName(
            VDM.VoiceBank voiceBank)
        {
            // A null voice bank clears the shown name to an empty string. A bank with an empty
            // Name fails and leaves VoiceInfoVoiceName unchanged.
            string name = "";
            if (voiceBank != null)
            {
                if (string.IsNullOrEmpty(voiceBank.Name))
                {
                    return false;
                }
                name = voiceBank.Name;
            }
            _vm.VoiceInfoVoiceName = name;

            return true;
        }

        /// <summary>
        /// ボイス情報：ビジュアル画像更新
        /// </summary>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        private bool UpdateVoiceInfoVisual(
            VDM.VoiceBank voiceBank)
        {
            // A null voice bank clears the picture. Otherwise a path is required: a missing file
            // clears the picture, and an existing one is loaded from its absolute path.
            BitmapImage bmp = null;
            if (voiceBank != null)
            {
                string filePath = GetVoiceVisualImagePath(voiceBank);
                if (string.IsNullOrEmpty(filePath))
                {
                    return false;
                }
                if (File.Exists(filePath))
                {
                    bmp = new BitmapImage();
                    if (bmp == null)
                    {
                        return false;
                    }
                    // A BitmapImage takes its UriSource between BeginInit and EndInit, and loading
                    // is started at EndInit.
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(filePath, UriKind.Absolute);
                    bmp.EndInit();
                }
            }
            VoiceVisualImage.Source = bmp;

            return true;
        }

        /// <summary>
        /// ビジュアル画像パスを取得
        /// </summary>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        private string GetVoiceVisualImagePath(
            VDM.VoiceBank voiceBank)
        {
            if (voiceBank == null)
            {
                return null;
            }

            int major = 0;
            int minor = 0;
            int subminor = 0;
            // Version fills the three numbers by ref. When it returns false, no path is produced,
            // so UpdateVoiceInfoVisual fails and keeps the old picture.
            if (!voiceBank.Version(ref major, ref minor, ref subminor))
            {
                return null;
            }

            // For major version 5, setup.bmp sits in the directory part of Path. For example, Path
            // D/v/bank gives D/v/setup.bmp.
            if (major == 5)
            {
                var voicebankPath = voiceBank.Path;
                if (string.IsNullOrEmpty(voicebankPath))
                {
                    return null;
                }
                return Path.Combine(Path.GetDirectoryName(voicebankPath), "setup.bmp");
            }
            // For other versions, the picture is looked up under the CompID folder of
            // FolderLocation.PathSystemRscVoice, giving base/CompID/setup.bmp.
            var basePath = FolderLocation.PathSystemRscVoice;
            if (string.IsNullOrEmpty(basePath))
            {
                return null;
            }
            return Path.Combine(Path.Combine(basePath, voiceBank.CompID), "setup.bmp");
        }
        #endregion

    }
}
