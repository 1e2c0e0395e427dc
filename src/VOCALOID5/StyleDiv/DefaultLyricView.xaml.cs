/*
 * Shows and edits the default lyric of the active part's DefaultLyric MIDI effect through a
 * pull-down and a bypass check box, working through a StyleViewModel DataContext. InitializeView
 * fetches the effect, copies its bypass state, reads the voice bank language and fills the list.
 * UpdateView and UpdateSingerDisplayByUpdateSinger repeat the language and list steps when a
 * parameter or the singer changes. The list holds "lyric [phonetics]" strings, so a user pick is
 * cut back to the bare lyric and written, inside a Transaction on the sequence, to the parameter
 * for the current language. _isViewInitialized is raised before programmatic selection changes so
 * the handler skips them instead of writing the value back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// デフォルト歌詞のビューを表すオブジェクトの定義。
    /// </summary>
    public partial class DefaultLyricView : UserControl
    {
        #region 依存関係プロパティ

        /// <summary>
        /// Defaults to false; every change, including the one InitializeView makes, is routed to
        /// IsBypassCheckedPropertyChanged on the owning view.
        /// </summary>
        public static readonly DependencyProperty IsBypassCheckedProperty = DependencyProperty.Register(
            nameof(IsBypassChecked),
            typeof(bool),
            typeof(DefaultLyricView),
            new PropertyMetadata(
                false,
                (d, e) => (d as DefaultLyricView).IsBypassCheckedPropertyChanged(e)
            )
        );

        /// <summary>
        /// True means the effect is active, the inverse of the effect's IsBypassed flag.
        /// </summary>
        public bool IsBypassChecked
        {
            get => (bool)GetValue(IsBypassCheckedProperty);
            set => SetValue(IsBypassCheckedProperty, value);
        }

        #endregion 依存関係プロパティ

        #region メンバ変数

        /// <summary>
        /// ビュー生成時にコンボボックスの選択が変更されたかどうかのフラグ。
        /// </summary>
        private bool _isViewInitialized = false;

        /// <summary>
        /// 選択中の歌詞。
        /// </summary>
        private string _selectedLyric = null;

        /// <summary>
        /// デフォルト歌詞エフェクトのオブジェクト。
        /// </summary>
        private WIVSMMidiEffect _midiEffect = null;

        /// <summary>
        /// デフォルト歌詞リストを表す文字列のリスト。
        /// </summary>
        private List<string> _defaultLyricsList = new List<string>();

        /// <summary>
        /// 歌手の言語ID。
        /// </summary>
        private VSMLanguageID _languageID = VSMLanguageID.English;

        #endregion メンバ変数

        /// <summary>
        /// 生成処理。
        /// </summary>
        public DefaultLyricView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ビューを初期化する。
        /// </summary>
        public void InitializeView()
        {
            /* エフェクトオブジェクトを初期化 */
            _midiEffect = null;

            /* アクティブパートを取得 */
            var activePart = (DataContext as StyleViewModel)?.ActivePart;

            /* アクティブパートの有無をUIに反映 */
            DefaultLyricsPullDown.IsEnabled = (activePart != null);

            /* 歌手表示をクリア */
            SingerNameAndLangID.Text = "-";

            // Clears only an existing selection: assigning -1 to an already empty pull-down raises
            // no SelectionChanged, so raising the flag then would leave it set and swallow the
            // user's next real pick.
            if (DefaultLyricsPullDown.SelectedIndex != -1)
            {
                _isViewInitialized = true;
                DefaultLyricsPullDown.SelectedIndex = -1;
            }

            if (activePart != null)
            {
                /* エフェクトオブジェクトを取得 */
                _midiEffect = activePart.EffectManager?.GetMidiEffectByType(VSMMidiEffectType.DefaultLyric);
                // Without the effect, _midiEffect stays null, so UpdateSingerDisplayByUpdateSinger
                // and the bypass handler do nothing until the next InitializeView.
                if (_midiEffect == null)
                {
                    return;
                }

                // This fires the bypass callback, which finds the effect already in this state and
                // returns without opening a transaction.
                IsBypassChecked = (!_midiEffect.IsBypassed);

                // The language must be known first, because the lyric list and the parameter read
                // by SetToUIDefaultLyrics are both chosen by _languageID.
                if (!SetToUISingerLanguage())
                {
                    return;
                }

                SetToUIDefaultLyrics(_midiEffect);
            }
        }

        /// <summary>
        /// パラメータをUIに反映する。
        /// </summary>
        public bool UpdateView(WIVSMEffectManager effectManager, WIVSMMidiEffect midiEffect, WIVSMEffectValue effectValue)
        {
            // Returns true only when the changed value is one of the default lyric effect's five
            // language lyric parameters and the refresh succeeded; any other value or a failed
            // refresh gives false.
            if (effectManager == null || midiEffect == null || effectValue == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(midiEffect.Id))
            {
                return false;
            }

            // The effect is recognised by comparing its ID with the one the manager reports for
            // the DefaultLyric type.
            if (midiEffect.Id != effectManager.GetMidiEffectID(VSMMidiEffectType.DefaultLyric))
            {
                return false;
            }

            string name = effectValue.Name;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (name == midiEffect.GetParameterNameDefaultLyric(VSMDefaultLyricParameterType.Japanese) ||
                name == midiEffect.GetParameterNameDefaultLyric(VSMDefaultLyricParameterType.English) ||
                name == midiEffect.GetParameterNameDefaultLyric(VSMDefaultLyricParameterType.Korean) ||
                name == midiEffect.GetParameterNameDefaultLyric(VSMDefaultLyricParameterType.Spanish) ||
                name == midiEffect.GetParameterNameDefaultLyric(VSMDefaultLyricParameterType.Chinese)
               )
            {
                // The list is rebuilt for the voice bank language, not for the parameter that
                // changed, so a write to another language's parameter still refreshes the current
                // language's list.
                if (!SetToUISingerLanguage())
                {
                    return false;
                }

                if (!SetToUIDefaultLyrics(midiEffect))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 歌手表示をUIに反映する。
        /// </summary>
        public bool UpdateSingerDisplayByUpdateSinger()
        {
            // Depends on InitializeView having stored the effect; before that, or when the active
            // part had none, the call fails.
            if (_midiEffect == null)
            {
                return false;
            }

            if (!SetToUISingerLanguage())
            {
                return false;
            }

            if (!SetToUIDefaultLyrics(_midiEffect))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// デフォルト歌詞選択が変更された時のイベント。
        /// </summary>
        private void OnSelectionChangedDefaultLyricsPullDown(object sender, SelectionChangedEventArgs e)
        {
            /* 初期化時にはイベントを通さない */
            if (_isViewInitialized)
            {
                // Lowered here so that only the one event following a programmatic selection is
                // skipped.
                _isViewInitialized = false;
                return;
            }

            /* シーケンスを取得 */
            var sequence = (DataContext as StyleViewModel)?.Sequence;
            if (sequence == null)
            {
                return;
            }

            /* コンボボックスで選択された文字列を取得 */
            string selectedLyrics = (string)DefaultLyricsPullDown.SelectedItem;
            // Null when the selection was cleared, for example by setting SelectedIndex to -1.
            if (string.IsNullOrEmpty(selectedLyrics))
            {
                return;
            }

            /* コンボボックスで選択された文字列から歌詞を取得 */
            string lyric = null;
            // Reduces the display string to the lyric; for example, "la [l a]" becomes "la".
            if (!GetLyricByLyrics(selectedLyrics, out lyric))
            {
                return;
            }

            if (string.IsNullOrEmpty(lyric))
            {
                return;
            }

            // Stored before the language check, so the field holds the pick even when the language
            // is unmapped and nothing is written.
            _selectedLyric = lyric;

            /* 歌詞タイプを取得 */
            var type = VSMDefaultLyricParameterType.English;
            // Maps the singer language to the matching lyric parameter; any other language leaves
            // the effect unchanged.
            switch (_languageID)
            {
                case VSMLanguageID.Japanese:
                    type = VSMDefaultLyricParameterType.Japanese;
                    break;

                case VSMLanguageID.English:
                    type = VSMDefaultLyricParameterType.English;
                    break;

                case VSMLanguageID.Korean:
                    type = VSMDefaultLyricParameterType.Korean;
                    break;

                case VSMLanguageID.Spanish:
                    type = VSMDefaultLyricParameterType.Spanish;
                    break;

                case VSMLanguageID.Chinese:
                    type = VSMDefaultLyricParameterType.Chinese;
                    break;

                default:
                    return;
            }

            // The write happens inside a Transaction on the sequence and its result is stored on
            // the transaction; a failed write leaves this handler as an ApplicationException.
            using (var transaction = new Transaction(sequence, true))
            {
                /* VSMへのパラメータ設定 */
                transaction.Result = SetParameterStr(type, _selectedLyric);
                if (!transaction.Result)
                {
                    throw new ApplicationException("VSMへのパラメータ設定に失敗");
                }
            }
        }

        /// <summary>
        /// 歌手言語表示をUIに反映する。
        /// </summary>
        private bool SetToUISingerLanguage()
        {
            /* 歌声データベースオブジェクトを取得 */
            var voiceBank = ((StyleViewModel)DataContext)?.GetActivePartVoiceBank();
            // Fails when the active part has no voice bank or its name is empty; _languageID then
            // keeps its previous value, which is English before the first success.
            if (voiceBank == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(voiceBank.Name))
            {
                return false;
            }

            // LangID is cast straight to VSMLanguageID; a value outside the five mapped languages
            // later makes the lyric parameter lookups fail.
            _languageID = (VSMLanguageID)voiceBank.LangID;

            SingerNameAndLangID.Text = LanguageInfo.GetLanguageString(_languageID);
            return true;
        }

        /// <summary>
        /// デフォルト歌詞をUIに反映する。
        /// </summary>
        private bool SetToUIDefaultLyrics(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }

            // Rebuilds _defaultLyricsList in place; the same list object is then reassigned to
            // ItemsSource below.
            if (!CreateDefaultLyricsListByLanguageID(_languageID))
            {
                return false;
            }

            if (_defaultLyricsList == null || _defaultLyricsList.Count == 0)
            {
                return false;
            }

            /* 選択変更イベントに渡ると以下の処理で二重に設定されるので、ここで一度設定しクリアする */
            _isViewInitialized = true;

            /* UIをデフォルト歌詞リストを元にリフレッシュ */
            DefaultLyricsPullDown.ItemsSource = null;
            // ItemsSource is nulled first because the list instance never changes and List<T>
            // raises no change notifications, so assigning the same object again would not refresh
            // the items.
            DefaultLyricsPullDown.ItemsSource = _defaultLyricsList;

            /* 歌詞タイプを取得 */
            var type = VSMDefaultLyricParameterType.English;
            switch (_languageID)
            {
                case VSMLanguageID.Japanese:
                    type = VSMDefaultLyricParameterType.Japanese;
                    break;

                case VSMLanguageID.English:
                    type = VSMDefaultLyricParameterType.English;
                    break;

                case VSMLanguageID.Korean:
                    type = VSMDefaultLyricParameterType.Korean;
                    break;

                case VSMLanguageID.Spanish:
                    type = VSMDefaultLyricParameterType.Spanish;
                    break;

                case VSMLanguageID.Chinese:
                    type = VSMDefaultLyricParameterType.Chinese;
                    break;

                default:
                    return false;
            }

            /* パラメータ文字列を取得 */
            string parameterStr = null;
            // Reads the lyric currently stored for the singer's language; it becomes
            // _selectedLyric and is matched against the new items.
            if (!midiEffect.GetParameterString(midiEffect.GetParameterNameDefaultLyric(type), out parameterStr))
            {
                return false;
            }
            _selectedLyric = parameterStr;

            /* パラメータ文字列がデフォルト歌詞リストの何番目かを取得し、UIに反映 */
            int index = -1;
            // Fails when the stored lyric is empty or no entry starts with it; the pull-down then
            // keeps its new items with nothing selected.
            if (!GetSelectedLyricsIndex(out index))
            {
                // No item matches, so no selection change will lower the flag raised above.
                _isViewInitialized = false;
                return false;
            }

            if (index == -1)
            {
                return false;
            }

            // Raised again just before selecting, because resetting ItemsSource above may already
            // have used up the flag through its own SelectionChanged.
            _isViewInitialized = true;
            DefaultLyricsPullDown.SelectedIndex = index;

            return true;
        }

        /// <summary>
        /// デフォルト歌詞リストを作成する。
        /// </summary>
        private bool CreateDefaultLyricsListByLanguageID(VSMLanguageID languageID)
        {
            // Cleared first, so a failure below leaves the list empty or partly filled; the false
            // return stops SetToUIDefaultLyrics before it reaches the pull-down.
            _defaultLyricsList.Clear();

            /* エフェクトマネージャを取得 */
            var effectManager = ((StyleViewModel)this.DataContext)?.GetEffectManagerInActivePart();
            if (effectManager == null)
            {
                return false;
            }

            /* 歌詞のリストが何個あるか取得 */
            int count = effectManager.GetLanguageDefaultLyricsListCount(languageID);
            // -1 marks a failed query; zero produces an empty list that still returns true, which
            // SetToUIDefaultLyrics then rejects.
            if (count == -1)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                /* 歌詞と歌詞に対する発音記号を取得 */
                string lyric = null;
                string phonetics = null;
                if (!effectManager.GetDefaultLyricsByIndex(languageID, i, out lyric, out phonetics))
                {
                    return false;
                }

                // An entry missing either part aborts the whole list instead of being skipped.
                if (string.IsNullOrEmpty(lyric) || string.IsNullOrEmpty(phonetics))
                {
                    return false;
                }

                /* 歌詞と歌詞に対する発音記号を連結し、UIのリストに追加できる形にしておく */
                _defaultLyricsList.Add(lyric + " [" + phonetics + "]");
            }

            return true;
        }

        /// <summary>
        /// デフォルト歌詞リストのうち、選択されている歌詞が何番目のインデックスかを取得する。
        /// </summary>
        private bool GetSelectedLyricsIndex(out int index)
        {
            // index stays -1 on every false return.
            index = -1;

            if (string.IsNullOrEmpty(_selectedLyric))
            {
                return false;
            }

            // Items are read from the pull-down, so this must run after ItemsSource has been set
            // to the new list.
            for (int i = 0; i < DefaultLyricsPullDown.Items.Count; i++)
            {
                string item = (string)DefaultLyricsPullDown.Items.GetItemAt(i);
                if (string.IsNullOrEmpty(item))
                {
                    return false;
                }

                // Prefix match, so the first entry whose text begins with the lyric wins; for
                // example, "la" matches "la [l a]".
                if (item.StartsWith(_selectedLyric))
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// デフォルト歌詞リストの1個に対応する正解の歌詞を取得する。
        /// </summary>
        private bool GetLyricByLyrics(string lyrics, out string lyric)
        {
            lyric = null;
            if (string.IsNullOrEmpty(lyrics))
            {
                return false;
            }

            /* 引数が例えば「へ [hE]」だったら「へ」を返す。 */
            string result = lyrics.Split('[')[0];
            // Empty when the string starts with '['.
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            // Drops the space that separates the lyric from the bracket.
            result = result.TrimEnd();
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            lyric = result;
            return true;
        }

        /// <summary>
        /// VSMへのパラメータ設定を行う。
        /// </summary>
        private bool SetParameterStr(VSMDefaultLyricParameterType type, string parameter)
        {
            if (_midiEffect == null)
            {
                return false;
            }

            /* エフェクトのパラメータの文字列を取得 */
            string parameterStr = null;
            // The current value must be readable and non-empty; an empty stored value makes the
            // write fail.
            if (!_midiEffect.GetParameterString(_midiEffect.GetParameterNameDefaultLyric(type), out parameterStr))
            {
                return false;
            }

            if (string.IsNullOrEmpty(parameterStr))
            {
                return false;
            }

            /* 文字列が異なっていなければ値を変更しない */
            if (parameterStr == parameter)
            {
                // An unchanged value counts as success without calling SetParameterString.
                return true;
            }

            return _midiEffect.SetParameterString(_midiEffect.GetParameterNameDefaultLyric(type), parameter);
        }

        /// <summary>
        /// 依存関係プロパティの変更の通知を受ける。(バイパス状態が変更された時のイベント)
        /// </summary>
        private void IsBypassCheckedPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            /* シーケンスを取得 */
            var sequence = (DataContext as StyleViewModel)?.Sequence;
            if (sequence == null)
            {
                return;
            }

            if (_midiEffect == null)
            {
                return;
            }

            // Checked means active, so the bypass flag is the inverse of the new value.
            bool parameterValue = !((bool)args.NewValue);
            // Equal values stop here, which keeps InitializeView's copy of the effect state from
            // being written back.
            if (_midiEffect.IsBypassed == parameterValue)
            {
                return;
            }

            using (var transaction = new Transaction(sequence, true))
            {
                /* エフェクト自体をバイパス状態変更 */
                _midiEffect.IsBypassed = parameterValue;
            }
        }
    }
}
