/*
 * Holds the state behind the voice-style panel: a name-sorted list of every style preset from
 * App.StyleManager, the genre, sub-genre and colour tag lists built from it, the current search
 * result, and bindable text for a selected style. Notifications from MainViewModel and from
 * sequence observers arrive through UpdateViewModelChanged and OnObserverNotified. They are passed
 * on to the views as UpdateViewEvent flags and to the audio-effect side through UpdateAudioEffect.
 * Applying a style writes its name and effects into each selected MIDI part inside one
 * Transaction. Saving works the other way, copying the active part's effects and the chosen tags
 * into a MutableStyle. AllStylePresetList starts empty, so searches and same-name lookups find
 * nothing until UpdateAllStyleListAndTagLists has loaded the presets.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using Style = Ralleria.VOCALOID.VSStyle.Style;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    //-----------------------------------------------------------------------
    // スタイル
    //-----------------------------------------------------------------------
    public class StyleViewModel : DependencyObject
    {
        //-----------------------------------------------------------------------
        // プロパティ
        //-----------------------------------------------------------------------
        public WIVSMSequence Sequence { get { return ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence; } }

        /// <summary>
        /// Both Sequence above and this property are read again from the main window's
        /// MainViewModel on every access, so they always follow the current project without caching
        /// here. Each yields null when there is no main window or its DataContext is not a
        /// MainViewModel; this one also yields null when the active part is not a WIVSMMidiPart.
        /// </summary>
        public WIVSMMidiPart ActivePart { get { return ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.ActivePart as WIVSMMidiPart; } }

        /// <summary>
        /// コントロールの有効/無効の切り替え（カスタマイズボタン）
        /// </summary>
        public static readonly DependencyProperty IsEnabledCustomizeButtonProperty = DependencyProperty.Register("IsEnabledCustomizeButton", typeof(bool), typeof(StyleViewModel));
        /// <summary>
        /// Wraps the registered dependency property; no default is given, so it reads as the bool
        /// default false until something sets it.
        /// </summary>
        public bool IsEnabledCustomizeButton
        {
            get { return (bool)GetValue(IsEnabledCustomizeButtonProperty); }
            set { SetValue(IsEnabledCustomizeButtonProperty, value); }
        }

        /// <summary>
        /// スタイルカスタマイズ画面の表示の切り替え
        /// </summary>
        public static readonly DependencyProperty IsShowStyleCustomizeProperty = DependencyProperty.Register("IsShowStyleCustomize", typeof(bool), typeof(StyleViewModel));
        /// <summary>
        /// Reset to false in UpdateViewModelChanged whenever the Sequence notification arrives.
        /// </summary>
        public bool IsShowStyleCustomize
        {
            get { return (bool)GetValue(IsShowStyleCustomizeProperty); }
            set { SetValue(IsShowStyleCustomizeProperty, value); }
        }

        /// <summary>
        /// トラック名
        /// </summary>
        public static readonly DependencyProperty PartNameProperty = DependencyProperty.Register("PartName", typeof(string), typeof(StyleViewModel));

        /// <summary>
        /// シンガー名
        /// </summary>
        public static readonly DependencyProperty SingerNameProperty = DependencyProperty.Register("SingerName", typeof(string), typeof(StyleViewModel));

        //-----------------------------------------------------------------------
        // ジャンルタグリストプロパティ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty GenreListProperty = DependencyProperty.Register("GenreList", typeof(List<string>), typeof(StyleViewModel), new PropertyMetadata(new List<string>()));
        /// <summary>
        /// The default list passed to PropertyMetadata is one instance created at registration.
        /// Until CreateTagLists assigns a new list, every StyleViewModel reads that same default
        /// object, and the same holds for the other list properties below.
        /// </summary>
        public List<string> GenreList
        {
            get { return GetValue(GenreListProperty) as List<string>; }
            set { SetValue(GenreListProperty, value); }
        }

        //-----------------------------------------------------------------------
        // サブジャンルタグリストプロパティ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty SubGenreListProperty = DependencyProperty.Register("SubGenreList", typeof(List<string>), typeof(StyleViewModel), new PropertyMetadata(new List<string>()));
        /// <summary>
        /// Distinct sub-genre tags from all cached presets; SearchStyleFromTag compares selected
        /// tags against each style's SubGenre entries.
        /// </summary>
        public List<string> SubGenreList
        {
            get { return GetValue(SubGenreListProperty) as List<string>; }
            set { SetValue(SubGenreListProperty, value); }
        }

        //-----------------------------------------------------------------------
        // 色タグリストプロパティ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty ColorListProperty = DependencyProperty.Register("ColorList", typeof(List<string>), typeof(StyleViewModel), new PropertyMetadata(new List<string>()));
        /// <summary>
        /// Distinct colour tags from all cached presets; SearchStyleFromTag compares selected tags
        /// against each style's Color entries.
        /// </summary>
        public List<string> ColorList
        {
            get { return GetValue(ColorListProperty) as List<string>; }
            set { SetValue(ColorListProperty, value); }
        }

        //-----------------------------------------------------------------------
        // ジャンルリスト
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty SingingSkillGenreListProperty = DependencyProperty.Register("SingingSkillGenreList", typeof(List<string>), typeof(StyleViewModel), new PropertyMetadata(new List<string>()));
        /// <summary>
        /// Filled from App.LuaManager.GetGenreTags by UpdateAllSingingSkillList rather than from
        /// the style presets, and kept sorted ignoring case.
        /// </summary>
        public List<string> SingingSkillGenreList
        {
            get { return GetValue(SingingSkillGenreListProperty) as List<string>; }
            set { SetValue(SingingSkillGenreListProperty, value); }
        }

        //-----------------------------------------------------------------------
        // 歌唱スキル名
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty SingingSkillNameListProperty = DependencyProperty.Register("SingingSkillNameList", typeof(List<string>), typeof(StyleViewModel), new PropertyMetadata(new List<string>()));
        /// <summary>
        /// Filled from App.LuaManager.GetSingingSkillNames by UpdateAllSingingSkillList, sorted the
        /// same way as the genre list.
        /// </summary>
        public List<string> SingingSkillNameList
        {
            get { return GetValue(SingingSkillNameListProperty) as List<string>; }
            set { SetValue(SingingSkillNameListProperty, value); }
        }

        //-----------------------------------------------------------------------
        // StyleInfoUc
        //-----------------------------------------------------------------------

        //-----------------------------------------------------------------------
        // スタイル名
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoStyleNameProperty = DependencyProperty.Register("StyleInfoStyleName", typeof(string), typeof(StyleViewModel));
        /// <summary>
        /// The StyleInfo strings below are bindable text for the style information view. No method
        /// in this class writes them, so each holds null until it is set from outside.
        /// </summary>
        public string StyleInfoStyleName
        {
            get { return GetValue(StyleInfoStyleNameProperty) as string; }
            set { SetValue(StyleInfoStyleNameProperty, value); }
        }

        //-----------------------------------------------------------------------
        // エクスプレッション
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoExpressionProperty = DependencyProperty.Register("StyleInfoExpression", typeof(string), typeof(StyleViewModel));
        public string StyleInfoExpression
        {
            get { return GetValue(StyleInfoExpressionProperty) as string; }
            set { SetValue(StyleInfoExpressionProperty, value); }
        }

        //-----------------------------------------------------------------------
        // オーディオエフェクト
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoAudioEffectProperty = DependencyProperty.Register("StyleInfoAudioEffect", typeof(string), typeof(StyleViewModel));
        public string StyleInfoAudioEffect
        {
            get { return GetValue(StyleInfoAudioEffectProperty) as string; }
            set { SetValue(StyleInfoAudioEffectProperty, value); }
        }

        //-----------------------------------------------------------------------
        // ベンダーのタイトル
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoVendorTitleProperty = DependencyProperty.Register("StyleInfoVendorTitle", typeof(string), typeof(StyleViewModel));
        public string StyleInfoVendorTitle
        {
            get { return GetValue(StyleInfoVendorTitleProperty) as string; }
            set { SetValue(StyleInfoVendorTitleProperty, value); }
        }

        //-----------------------------------------------------------------------
        // ベンダー名
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoVendorNameProperty = DependencyProperty.Register("StyleInfoVendorName", typeof(string), typeof(StyleViewModel));
        public string StyleInfoVendorName
        {
            get { return GetValue(StyleInfoVendorNameProperty) as string; }
            set { SetValue(StyleInfoVendorNameProperty, value); }
        }

        //-----------------------------------------------------------------------
        // ジャンルのタイトル
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoGenreTitleProperty = DependencyProperty.Register("StyleInfoGenreTitle", typeof(string), typeof(StyleViewModel));
        public string StyleInfoGenreTitle
        {
            get { return GetValue(StyleInfoGenreTitleProperty) as string; }
            set { SetValue(StyleInfoGenreTitleProperty, value); }
        }

        //-----------------------------------------------------------------------
        // ジャンルのタグ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoGenreTagProperty = DependencyProperty.Register("StyleInfoGenreTag", typeof(string), typeof(StyleViewModel));
        public string StyleInfoGenreTag
        {
            get { return GetValue(StyleInfoGenreTagProperty) as string; }
            set { SetValue(StyleInfoGenreTagProperty, value); }
        }

        //-----------------------------------------------------------------------
        // サブジャンルのタイトル
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoSubGenreTitleProperty = DependencyProperty.Register("StyleInfoSubGenreTitle", typeof(string), typeof(StyleViewModel));
        public string StyleInfoSubGenreTitle
        {
            get { return GetValue(StyleInfoSubGenreTitleProperty) as string; }
            set { SetValue(StyleInfoSubGenreTitleProperty, value); }
        }

        //-----------------------------------------------------------------------
        // サブジャンルのタグ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoSubGenreTagProperty = DependencyProperty.Register("StyleInfoSubGenreTag", typeof(string), typeof(StyleViewModel));
        public string StyleInfoSubGenreTag
        {
            get { return GetValue(StyleInfoSubGenreTagProperty) as string; }
            set { SetValue(StyleInfoSubGenreTagProperty, value); }
        }

        //-----------------------------------------------------------------------
        // 色のタイトル
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoColorTitleProperty = DependencyProperty.Register("StyleInfoColorTitle", typeof(string), typeof(StyleViewModel));
        public string StyleInfoColorTitle
        {
            get { return GetValue(StyleInfoColorTitleProperty) as string; }
            set { SetValue(StyleInfoColorTitleProperty, value); }
        }
        
        //-----------------------------------------------------------------------
        // 色のタグ
        //-----------------------------------------------------------------------
        public static readonly DependencyProperty StyleInfoColorTagProperty = DependencyProperty.Register("StyleInfoColorTag", typeof(string), typeof(StyleViewModel));
        public string StyleInfoColorTag
        {
            get { return GetValue(StyleInfoColorTagProperty) as string; }
            set { SetValue(StyleInfoColorTagProperty, value); }
        }

        //-----------------------------------------------------------------------
        // コンストラクタ
        //-----------------------------------------------------------------------
        public StyleViewModel()
        {
        }

        //---------------------------------------------------------------------
        // VOCALOID5.UC.csからVOCALOID側ViewModelへの操作イベント
        //---------------------------------------------------------------------
        public event BreathBypassDidChangedEventHandler BreathBypassDidChangedEvent;
        /// <summary>
        /// Forwards a bypass toggle to whichever handler subscribed to BreathBypassDidChangedEvent;
        /// with no subscriber the call does nothing.
        /// </summary>
        public void OnClickBreathBypass(bool isBypassed)
        {
            BreathBypassDidChangedEvent?.Invoke(isBypassed);
        }

        //---------------------------------------------------------------------
        // VOCALOID側ViewModelから本ViewModelへの操作通知イベント＆通知するメソッド
        //---------------------------------------------------------------------
        public event UpdateViewEventHandler UpdateViewEvent;
        /// <summary>
        /// Lets outside code raise UpdateViewEvent with the same arguments this class uses
        /// internally; observer and addition default to null, so a caller that only needs a flag
        /// can leave them out.
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        //-----------------------------------------------------------------------
        // 変数
        //-----------------------------------------------------------------------

        //-----------------------------------------------------------------------
        // スタイル情報
        //-----------------------------------------------------------------------
        private bool _isNeedUpdateAllStylePresetListAndTagLists = true;
        /// <summary>
        /// Master copy of every preset, sorted by name. Only UpdateAllStyleListAndTagLists fills
        /// it, and it is handed out only as copies through GetAllStylePresetList. The flag above
        /// starts true, so the first reload call loads it.
        /// </summary>
        private List<Style> AllStylePresetList = new List<Style>();
        /// <summary>
        /// Result of the last word or tag search; each search clears the current list and then
        /// replaces the property with a new list object.
        /// </summary>
        public List<Style> StyleSearchPresetList { get; set; } = new List<Style>();
        public List<Style> StyleCustomizePresetList { get; set; } = new List<Style>();

        //-----------------------------------------------------------------------
        // 更新通知イベント
        //-----------------------------------------------------------------------
        public UpdateAudioEffectDelegate UpdateAudioEffect;
        /// <summary>
        /// Taken from MainViewModel in ConnectUpdateViewModel. UpdateAudioEffect above is not set
        /// in this class, and every call through either delegate uses ?.Invoke, so notifications
        /// meant for it are skipped while it is null.
        /// </summary>
        public UpdateViewModelDelegate UpdateViewModel;
        /// <summary>
        /// Links this view model to MainViewModel by storing its UpdateViewModel delegate and
        /// subscribing to UpdateViewModelEvent. A null argument leaves both untouched, and each
        /// call adds one more subscription.
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel mainvm)
        {
            if (mainvm == null)
            {
                return;
            }

            UpdateViewModel = mainvm.UpdateViewModel;
            mainvm.UpdateViewModelEvent += UpdateViewModelChanged;
        }
        /// <summary>
        /// Dispatches MainViewModel notifications. UpdateObserver hooks OnObserverNotified onto the
        /// new observer and hands it to the audio side. Sequence refreshes the views, passes the
        /// new sequence on and resets IsShowStyleCustomize. ActivePart refreshes for MIDI parts,
        /// ClosingSequence clears the audio side's target with null, and Selection reacts only to
        /// part selection. Other kinds do nothing.
        /// </summary>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserver:
                    if (addition is WIVSMUpdateObserver observer)
                    {
                        observer.Notified += OnObserverNotified;
                        UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UpdateObserver, observer);
                    }
                    break;
                case UpdateViewModelKind.Sequence:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence);
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.Sequence, Sequence);
                    IsShowStyleCustomize = false;
                    break;
                case UpdateViewModelKind.ActivePart:
                    // Example: addition null runs UpdateActiveMidiPart, a part of type Midi runs
                    // it, and a part of any other type is ignored.
                    if (!(addition is WIVSMPart part) || part.Type == VSMPartType.Midi)
                    {
                        UpdateActiveMidiPart();
                    }
                    break;
                case UpdateViewModelKind.ClosingSequence:
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, null);
                    break;
                case UpdateViewModelKind.Selection:
                    if (addition != null)
                    {
                        // The unboxing cast needs addition to be a boxed UpdateEventType; any
                        // other non-null type throws InvalidCastException here.
                        UpdateEventType type = (UpdateEventType)addition;
                        if (type.Equals(UpdateEventType.Part))
                        {
                            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelection, null, null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Callback for model changes from an observer. Only WIVSMMidiTrack notifications about a
        /// style-name or singer change get their own Style or Singer flag, raised first. Every
        /// notification, including those two, then raises a Model flag that carries the original
        /// args, so views can inspect the details.
        /// </summary>
        private void OnObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            Type type = args.ObjectsType;
            VSMNotifyType notifyType = args.NotifyType;

            if (type == typeof(WIVSMMidiTrack))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidUpdateStyleName:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Style, null, null);
                        break;
                    case VSMNotifyType.DidUpdateSinger:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Singer, null, null);
                        break;
                }
            }

            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args);
        }

        //---------------------------------------------------------------------
        // スタートアップ
        //---------------------------------------------------------------------
        public void SetUpdateAllStylePresetListAndTagListsFlag(bool isNeedUpdateAllStylePresetListAndTagLists)
        {
            // True makes the next UpdateAllStyleListAndTagLists call reload presets and tags;
            // false makes it return true without touching them.
            _isNeedUpdateAllStylePresetListAndTagLists = isNeedUpdateAllStylePresetListAndTagLists;
        }

        /// <summary>
        /// Reloads presets and tag lists only when the flag is set, and returns true when nothing
        /// needed reloading. The flag is cleared before any work. A failure (no StyleManager, a
        /// null list, or a failed tag build) therefore returns false once, and later calls return
        /// true without retrying until the flag is set again.
        /// </summary>
        public bool UpdateAllStyleListAndTagLists()
        {
            if (_isNeedUpdateAllStylePresetListAndTagLists)
            {
                _isNeedUpdateAllStylePresetListAndTagLists = false;

                if (App.StyleManager == null)
                {
                    return false;
                }

                // SortStyleList sorts GetAllStyles' list in place and returns that same object,
                // which is then copied into AllStylePresetList.
                List<Style> sortedList = SortStyleList(App.StyleManager.GetAllStyles());
                if (sortedList == null)
                {
                    return false;
                }

                // Clear plus AddRange keeps the same list object, so copies handed out earlier by
                // GetAllStylePresetList keep their old content.
                AllStylePresetList.Clear();
                AllStylePresetList.AddRange(sortedList);

                // The tag lists are built from AllStylePresetList, so this step must follow the
                // copy above.
                if (!CreateTagLists())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null when no MIDI part is active or the part has no effect manager. The save path reads
        /// the effects to store from here.
        /// </summary>
        public WIVSMEffectManager GetEffectManagerInActivePart()
        {
            return ActivePart?.EffectManager;
        }

        /// <summary>
        /// Handles an active-part change. The audio side first receives the new part's effect
        /// manager, which is null when no MIDI part is active. The three view flags then follow in
        /// a fixed order.
        /// </summary>
        public void UpdateActiveMidiPart()
        {
            UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, ActivePart?.EffectManager);

            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePart);
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeStyleSelectView);  // ActivePartが更新された後、InitializeStyleSelectView()
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeStyleCustomizeView);
        }

        /// <summary>
        /// Genres first, then names. Each list keeps its previous content when LuaManager returns
        /// something that is not a List&lt;string&gt;.
        /// </summary>
        public void UpdateAllSingingSkillList()
        {
            UpdateSingingSkillGenreList();
            UpdateSingingSkillNameList();
        }

        //-----------------------------------------------------------------------
        // 下ペイン：スタイル検索
        //-----------------------------------------------------------------------
        public bool SearchStyleFromWord(string searchWord)
        {
            // A null word or a missing StyleManager returns false and leaves the last search
            // result untouched.
            if (searchWord == null)
            {
                return false;
            }

            if (App.StyleManager == null)
            {
                return false;
            }

            // The search runs on a copy, so StyleManager cannot reorder or shrink the master list
            // through it.
            List<Style> list = GetAllStylePresetList();

            // Cleared before searching, so when the search returns null the result stays empty
            // instead of showing the previous hits.
            StyleSearchPresetList.Clear();

            List<Style> foundList = App.StyleManager.SearchStyleByWordWithStyleList(list, searchWord);
            if (foundList == null)
            {
                return false;
            }
            // The list that StyleManager returned is itself stored as the new result.
            StyleSearchPresetList = foundList;

            return true;
        }

        /// <summary>
        /// A style passes when, for each non-empty tag group, at least one of its own entries
        /// equals at least one selected tag exactly (case-sensitive). Groups combine with AND, and
        /// an empty group imposes no limit. Example: subGenreTags ["Ballad"] and colorTags
        /// ["Red","Blue"]; a style with sub-genre "Ballad" and colour "Blue" passes, the same style
        /// coloured "Green" fails, and two empty lists let every preset pass.
        /// </summary>
        public bool SearchStyleFromTag(List<string> subGenreTags, List<string> colorTags)
        {
            if (subGenreTags == null || colorTags == null)
            {
                return false;
            }

            if (App.StyleManager == null)
            {
                return false;
            }

            List<Style> list = GetAllStylePresetList();

            StyleSearchPresetList.Clear();

            List<Style> tempStyleSearchPresetList = new List<Style>();
            // With no cached presets the loop is skipped, and an empty list still replaces the
            // result, with true returned.
            if ((list?.Count ?? 0) > 0)
            {
                foreach (Style style in list)
                {
                    bool check = true;

                    if ((check))
                    {
                        if (subGenreTags.Count > 0)
                        {
                            // Reset to false only when tags were selected. A match sets it back to
                            // true. The break leaves only the inner index loop, so remaining tags
                            // are still scanned but cannot clear the match.
                            check = false;
                            foreach (string tag in subGenreTags)
                            {
                                for (ulong i = 0; i < style.NumSubGenre; i++)
                                {
                                    string tgt = style.SubGenre(i);
                                    // Null or empty entries on the style are skipped, so an empty
                                    // selected tag can never match.
                                    if (!string.IsNullOrEmpty(tgt))
                                    {
                                        if (tgt == tag)
                                        {
                                            check = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The colour test runs only for styles that passed the sub-genre test, which
                    // gives the AND between the groups.
                    if ((check))
                    {
                        if (colorTags.Count > 0)
                        {
                            // Same any-of rule as for sub-genres, applied to the style's Color
                            // entries.
                            check = false;
                            foreach (string tag in colorTags)
                            {
                                for (ulong i = 0; i < style.NumColor; i++)
                                {
                                    string tgt = style.Color(i);
                                    if (!string.IsNullOrEmpty(tgt))
                                    {
                                        if (tgt == tag)
                                        {
                                            check = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (check)
                    {
                        tempStyleSearchPresetList.Add(style);
                    }
                }
            }

            StyleSearchPresetList = tempStyleSearchPresetList;

            return true;
        }

        /// <summary>
        /// Applies the style to every selected MIDI part, not only the active one; ActivePart
        /// serves only as a guard. A null style or any failing step returns false. With no
        /// sequence, no active part or no selection list it returns true and changes nothing.
        /// </summary>
        public bool SetStyleData(Style style)
        {
            if (style == null)
            {
                return false;
            }

            if (Sequence == null || ActivePart == null)
            {
                return true;
            }

            List<WIVSMMidiPart> selectedMidiPartList = Sequence.SelectedMidiParts;
            if (selectedMidiPartList == null)
            {
                return true;
            }

            // All parts are changed inside one Transaction. Result records each step's outcome,
            // and the using block disposes the transaction on every exit, including the early
            // returns after a failed step.
            using (Transaction transaction = new Transaction(Sequence, true))
            {
                for (int i = 0; i < selectedMidiPartList.Count; i++)
                {
                    if (selectedMidiPartList[i] == null)
                    {
                        return false;
                    }

                    // For each part the order is name, MIDI effects, then audio effects. The first
                    // failure ends the loop, so later selected parts are not touched.
                    transaction.Result = SetStyleName(selectedMidiPartList[i], style);
                    if (!transaction.Result)
                    {
                        return false;
                    }
                    transaction.Result = SetStyleEffect(selectedMidiPartList[i], style, VSStyleEffectType.Midi);
                    if (!transaction.Result)
                    {
                        return false;
                    }
                    transaction.Result = SetStyleEffect(selectedMidiPartList[i], style, VSStyleEffectType.Audio);
                    if (!transaction.Result)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first User-type preset whose Name equals styleName exactly; presets of other
        /// types with that name are ignored. A null entry met before a match ends the scan with
        /// null. Only presets loaded by the last reload are seen. Example: [Factory "Soft", User
        /// "Soft"] with "Soft" gives the user one; "soft" gives null.
        /// </summary>
        public Style GetSameNameUserStyleInAllStylePresetList(string styleName)
        {
            if (string.IsNullOrEmpty(styleName))
            {
                return null;
            }

            Style sameNameStyle = null;
            for (int i = 0; i < AllStylePresetList.Count; i++)
            {
                if (AllStylePresetList[i] == null)
                {
                    return null;
                }

                if (AllStylePresetList[i].Type == VSStyleType.User)
                {
                    if (styleName == AllStylePresetList[i].Name)
                    {
                        sameNameStyle = AllStylePresetList[i];
                        break;
                    }
                }
            }

            return sameNameStyle;
        }

        /// <summary>
        /// SaveAs stores through MutableStyle.Save. OverWrite writes over the existing same-named
        /// user preset, located through its Id.
        /// </summary>
        public enum SaveType
        {
            SaveAs,
            OverWrite
        }

        /// <summary>
        /// Builds a MutableStyle from the name, the given sub-genre and colour tags and the active
        /// part's MIDI and audio effects, then stores it. Success needs an active part, non-null
        /// tag lists, a non-empty name, a built style, a non-null UserStyle and error None. Empty
        /// tag lists are accepted. The cached preset list is not reloaded here.
        /// </summary>
        public bool SaveStyle(SaveType saveType, string styleName, List<string> subGenres, List<string> colors)
        {
            if (ActivePart == null)
            {
                return false;
            }

            if (subGenres == null)
            {
                return false;
            }

            if (colors == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(styleName))
            {
                return false;
            }

            MutableStyle mutableStyle = App.StyleManager.CreateMutableStyle();
            if (mutableStyle == null)
            {
                return false;
            }

            if (!SetMutableStyle(mutableStyle, styleName, subGenres, colors))
            {
                return false;
            }

            // error starts at None and is passed by ref, so only a value that the save call writes
            // can change the outcome.
            VSStyleError error = VSStyleError.None;
            UserStyle userStyle = null;
            switch (saveType)
            {
                case SaveType.SaveAs:
                    userStyle = mutableStyle.Save(true, ref error);
                    break;
                case SaveType.OverWrite:
                    // OverWrite needs a same-named user preset already in the cached list; without
                    // one, nothing is written and false is returned.
                    Style sameNameUserStyle = GetSameNameUserStyleInAllStylePresetList(styleName);
                    if (sameNameUserStyle == null)
                    {
                        return false;
                    }

                    if (sameNameUserStyle.Type != VSStyleType.User)
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(sameNameUserStyle.Id))
                    {
                        return false;
                    }

                    userStyle = mutableStyle.Overwrite(sameNameUserStyle.Id, true, ref error);
                    break;
                default:
                    return false;
            }

            // A null result and a reported error both count as failure, checked in that order.
            if (userStyle == null)
            {
                return false;
            }

            if (error != VSStyleError.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the modal save dialog, owned by the main window, with this instance as its
        /// DataContext. Returns false only when there is no active part, no main window, or
        /// Initialize fails. A cancelled dialog still returns true; only an accepted one raises the
        /// two save-refresh flags.
        /// </summary>
        public bool OpenStyleSaveDialog()
        {
            if (ActivePart == null)
            {
                return false;
            }

            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if (window == null)
            {
                return false;
            }

            StyleSaveDlg dialog = new StyleSaveDlg();
            dialog.Owner = window;
            dialog.DataContext = this;

            if (!dialog.Initialize())
            {
                return false;
            }

            if (dialog.ShowDialog() == true)
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SaveStylePresetStyleSelectView);
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SaveStylePresetStyleCustomizeView);
            }

            return true;
        }

        //-----------------------------------------------------------------------
        // スタイルマネージャーから取得メソッド
        //-----------------------------------------------------------------------
        public List<Effect> GetEffectsInStyle(Style style, VSStyleEffectType type)
        {
            // Returns null for a null style, an unknown type or any null effect entry. Otherwise
            // it returns a new list in style order, which may be empty.
            if (style == null)
            {
                return null;
            }

            // Both kinds are stored as Effect. SetStyleEffect and SetActivePartEffect cast the
            // entries back to VSStyle.AudioEffect or MidiEffect using the same type value.
            List<Effect> tempEffects = new List<Effect>();

            switch (type)
            {
                case VSStyleEffectType.Audio:
                    {
                        // i holds the count read once and j is the index; a style with three audio
                        // effects is read at indexes 0, 1 and 2.
                        for (ulong i = style.NumAudioEffect, j = 0; j < i; j++)
                        {
                            VSStyle.AudioEffect effect = style.AudioEffect(j);
                            if (effect == null)
                            {
                                return null;
                            }

                            tempEffects.Add(effect);
                        }
                        break;
                    }
                case VSStyleEffectType.Midi:
                    {
                        for (ulong i = style.NumMidiEffect, j = 0; j < i; j++)
                        {
                            MidiEffect effect = style.MidiEffect(j);
                            if (effect == null)
                            {
                                return null;
                            }

                            tempEffects.Add(effect);
                        }
                        break;
                    }
                default:
                    return null;
            }

            return tempEffects;
        }

        /// <summary>
        /// Reverses the master list and the current search result in place, so a second call
        /// restores the original order. Copies taken earlier keep their order, and the next reload
        /// sorts ascending again.
        /// </summary>
        public void SortStylePresetListReverse()
        {
            AllStylePresetList.Reverse();
            StyleSearchPresetList.Reverse();
        }

        /// <summary>
        /// Each caller gets its own list object, so sorting, filtering or clearing it leaves the
        /// master list as it is.
        /// </summary>
        public List<Style> GetAllStylePresetList()
        {
            // 浅いコピー。（List<Style>のメンバー構造体は参照を保持しているから深いコピーは微妙。（2023.02.06））
            return new List<Style>(AllStylePresetList);
        }



        /// <summary>
        /// Sorts the given list in place by name and returns that same object; null in gives null
        /// out.
        /// </summary>
        public List<Style> SortStyleList(List<Style> styleList)
        {
            if (styleList == null)
            {
                return null;
            }

            styleList.Sort(CompareStyleListName);

            return styleList;
        }



        /// <summary>
        /// Orders names ordinally while ignoring case: "alto" comes before "Bass", whereas a plain
        /// ordinal compare would put "Bass" first because 'B' (66) is below 'a' (97). A null on
        /// either side compares as equal.
        /// </summary>
        private int CompareStyleListName(Style styleX, Style styleY)
        {
            if (styleX == null || styleY == null)
            {
                return 0;
            }
            return string.Compare(styleX.Name, styleY.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the genre, sub-genre and colour lists in that order. Each new list replaces its
        /// property, so the change reaches bindings. The old list is cleared first, so a failed
        /// build leaves that property empty and skips the ones after it.
        /// </summary>
        private bool CreateTagLists()
        {
            GenreList.Clear();
            List<string> genreList = CreateGenreTagList();
            if (genreList == null)
            {
                return false;
            }
            GenreList = genreList;

            SubGenreList.Clear();
            List<string> subGenreList = CreateSubGenreTagList();
            if (subGenreList == null)
            {
                return false;
            }
            SubGenreList = subGenreList;

            ColorList.Clear();
            List<string> colorList = CreateColorTagList();
            if (colorList == null)
            {
                return false;
            }
            ColorList = colorList;

            return true;
        }

        //-----------------------------------------------------------------------
        // ジャンル、サブジャンル、色タグのリスト
        //-----------------------------------------------------------------------
        private List<string> CreateGenreTagList()
        {
            // Collects distinct genre tags from all cached presets. A null preset or an empty tag
            // aborts with null, which fails the whole reload. Duplicates are removed
            // case-sensitively but the sort ignores case, so "Rock" and "rock" both stay, next to
            // each other in no fixed order.
            List<string> genreTagList = new List<string>();

            ulong count;

            foreach (Style style in AllStylePresetList)
            {
                if (style == null)
                {
                    return null;
                }

                for (count = 0; count < style.NumGenre; count++)
                {
                    string genreTag = style.Genre(count);
                    if (string.IsNullOrEmpty(genreTag))
                    {
                        return null;
                    }

                    if (!genreTagList.Contains(genreTag))
                    {
                        genreTagList.Add(genreTag);
                    }
                }
            }

            genreTagList.Sort(StringComparer.OrdinalIgnoreCase); // IComparerみたいだから、どこかでキャストしてる。（2023.03.09）

            return genreTagList;
        }

        private List<string> CreateSubGenreTagList()
        {
            // Same steps as the genre list, over each style's SubGenre entries.
            List<string> subGenreTagList = new List<string>();

            ulong count;

            foreach (Style style in AllStylePresetList)
            {
                if (style == null)
                {
                    return null;
                }

                for (count = 0; count < style.NumSubGenre; count++)
                {
                    string subGenreTag = style.SubGenre(count);
                    if (string.IsNullOrEmpty(subGenreTag))
                    {
                        return null;
                    }

                    if (!subGenreTagList.Contains(subGenreTag))
                    {
                        subGenreTagList.Add(subGenreTag);
                    }
                }
            }

            subGenreTagList.Sort(StringComparer.OrdinalIgnoreCase); // IComparerみたいだから、どこかでキャストしてる。（2023.03.09）

            return subGenreTagList;
        }

        private List<string> CreateColorTagList()
        {
            // Same steps as the genre list, over each style's Color entries.
            List<string> colorTagList = new List<string>();

            ulong count;

            foreach (Style style in AllStylePresetList)
            {
                if (style == null)
                {
                    return null;
                }

                for (count = 0; count < style.NumColor; count++)
                {
                    string colorTag = style.Color(count);
                    if (string.IsNullOrEmpty(colorTag))
                    {
                        return null;
                    }

                    if (!colorTagList.Contains(colorTag))
                    {
                        colorTagList.Add(colorTag);
                    }
                }
            }

            colorTagList.Sort(StringComparer.OrdinalIgnoreCase); // IComparerみたいだから、どこかでキャストしてる。（2023.03.09）

            return colorTagList;
        }

        //-----------------------------------------------------------------------
        // Vocaloid Designerから取得メソッド
        //-----------------------------------------------------------------------
        private bool SetStyleName(WIVSMMidiPart part, Style style)
        {
            // Only the name is written to the part; a style with an empty name fails.
            if (part == null || style == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(style.Name))
            {
                return false;
            }

            part.StyleName = style.Name;

            return true;
        }

        //-----------------------------------------------------------------------
        // effectをactivePWのeffectManagerに設定する。
        //-----------------------------------------------------------------------

        private bool SetStyleEffect(WIVSMMidiPart part, Style style, VSStyleEffectType type)
        {
            // Replaces one kind of the part's effects with the style's. Fails when the part, its
            // effect manager or the style is null, or when the style's effects cannot be read.
            if (part == null || part.EffectManager == null || style == null)
            {
                return false;
            }

            List<Effect> effects = GetEffectsInStyle(style, type);
            if (effects == null)
            {
                return false;
            }

            switch (type)
            {
                case VSStyleEffectType.Audio:
                    {
                        // Removes the effect at index 0 until none remain, so the chain is empty
                        // before inserting. A null effect or a failed removal returns false with
                        // the part partly cleared.
                        for (; 0 < part.EffectManager.NumAudioEffect;)
                        {
                            WIVSMAudioEffect effect = part.EffectManager.GetAudioEffect(0);
                            if (effect == null)
                            {
                                return false;
                            }

                            if (!part.EffectManager.RemoveAudioEffect(effect))
                            {
                                return false;
                            }
                        }

                        // Each style audio effect is inserted by Id at its own index, so the part
                        // ends in the style's order. Its settings are then copied with
                        // SetAudioEffectByStyle.
                        for (int i = 0; i < effects.Count; i++)
                        {
                            if (effects[i] == null)
                            {
                                return false;
                            }

                            if (string.IsNullOrEmpty(effects[i].Id))
                            {
                                return false;
                            }

                            WIVSMAudioEffect inserted = part.EffectManager.InsertAudioEffect((ulong)i, effects[i].Id);
                            if (inserted == null)
                            {
                                return false;
                            }

                            if (!part.EffectManager.SetAudioEffectByStyle((VSStyle.AudioEffect)effects[i], inserted))
                            {
                                return false;
                            }
                        }
                        break;
                    }
                case VSStyleEffectType.Midi:
                    {
                        // MIDI effects are neither removed nor inserted here. The part's effect at
                        // index i takes style effect i's settings, and an index where
                        // GetMidiEffect returns null is skipped. Example: a style with 3 MIDI
                        // effects on a part with 2 updates indexes 0 and 1 only. A voice bank
                        // found by the part's VoiceBankID is required.
                        VoiceBank voiceBank = App.DatabaseManager?.GetVoiceBankByCompID(part.VoiceBankID);
                        if (voiceBank == null)
                        {
                            return false;
                        }

                        for (int i = 0; i < effects.Count; i++)
                        {
                            WIVSMMidiEffect midiEffect = part.EffectManager.GetMidiEffect((ulong)i);
                            if (midiEffect != null)
                            {
                                if (!part.EffectManager.SetMidiEffectByStyle(voiceBank, (MidiEffect)effects[i], midiEffect, true))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Clears every effect of one kind by removing index 0 until the count reaches zero.
        /// Returns false for a null part or manager, a null effect, a failed removal, or an unknown
        /// type.
        /// </summary>
        private bool RemoveActivePartEffect(WIVSMMidiPart activePart, VSStyleEffectType type)
        {
            if (activePart == null || activePart.EffectManager == null)
            {
                return false;
            }
            switch (type)
            {
                case VSStyleEffectType.Audio:
                    {
                        for (; 0 < activePart.EffectManager.NumAudioEffect;)
                        {
                            WIVSMAudioEffect effect = activePart.EffectManager.GetAudioEffect(0);
                            if (effect == null)
                            {
                                return false;
                            }

                            if (!activePart.EffectManager.RemoveAudioEffect(effect))
                            {
                                return false;
                            }
                        }

                        break;
                    }

                case VSStyleEffectType.Midi:
                    {
                        for (; 0 < activePart.EffectManager.NumMidiEffect;)
                        {
                            WIVSMMidiEffect effect = activePart.EffectManager.GetMidiEffect(0);
                            if (effect == null)
                            {
                                return false;
                            }

                            if (!activePart.EffectManager.RemoveMidiEffect(effect))
                            {
                                return false;
                            }
                        }
                        break;
                    }

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts each effect by Id at index i and copies its settings. For MIDI effects the voice
        /// bank is looked up per effect and false is passed as the last argument, where
        /// SetStyleEffect passes true. Nothing is removed here.
        /// </summary>
        private bool SetActivePartEffect(WIVSMMidiPart activePart, List<Effect> effects, VSStyleEffectType type)
        {
            if (activePart == null || activePart.EffectManager == null || effects == null)
            {
                return false;
            }

            for (int i = 0; i < effects.Count; i++)
            {
                if (effects[i] == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(effects[i].Id))
                {
                    return false;
                }

                switch (type)
                {
                    case VSStyleEffectType.Audio:
                        WIVSMAudioEffect audioEffect = activePart.EffectManager.InsertAudioEffect((ulong)i, effects[i].Id);
                        if (audioEffect == null)
                        {
                            return false;
                        }

                        if (!activePart.EffectManager.SetAudioEffectByStyle((VSStyle.AudioEffect)effects[i], audioEffect))
                        {
                            return false;
                        }
                        break;
                    case VSStyleEffectType.Midi:
                        WIVSMMidiEffect midiEffect = activePart.EffectManager.InsertMidiEffect((ulong)i, effects[i].Id);
                        if (midiEffect == null)
                        {
                            return false;
                        }

                        VoiceBank voiceBank = App.DatabaseManager.GetVoiceBankByCompID(activePart.VoiceBankID);
                        if (voiceBank == null)
                        {
                            return false;
                        }

                        if (!activePart.EffectManager.SetMidiEffectByStyle(voiceBank, (MidiEffect)effects[i], midiEffect, false))
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null when no MIDI part is active; otherwise the result of GetVoiceBankByMidiPart.
        /// </summary>
        public VoiceBank GetActivePartVoiceBank()
        {
            if (ActivePart == null)
            {
                return null;
            }

            return GetVoiceBankByMidiPart(ActivePart);
        }


        /// <summary>
        /// Returns null for a null part, a missing DatabaseManager, an empty VoiceBankID or an ID
        /// with no bank; otherwise returns the bank found.
        /// </summary>
        private VoiceBank GetVoiceBankByMidiPart(WIVSMMidiPart midiPart)
        {
            if (midiPart == null)
            {
                return null;
            }

            if (App.DatabaseManager == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(midiPart.VoiceBankID))
            {
                return null;
            }

            VoiceBank voiceBank = App.DatabaseManager.GetVoiceBankByCompID(midiPart.VoiceBankID);
            if (voiceBank == null)
            {
                return null;
            }

            return voiceBank;
        }

        /// <summary>
        /// An empty voice-bank name is returned as null, so callers need only one null check.
        /// </summary>
        public string GetActivePartSingerName()
        {
            VoiceBank voiceBank = GetActivePartVoiceBank();
            if (voiceBank == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(voiceBank.Name))
            {
                return null;
            }

            return voiceBank.Name;
        }

        //-----------------------------------------------------------------------
        // mutable path
        //-----------------------------------------------------------------------
        private bool SetMutableStyle(MutableStyle mutableStyle, string styleName, List<string> subGenres, List<string> colors)
        {
            // Fills a fresh MutableStyle in a fixed order: name, sub-genre tags, colour tags, then
            // effects. Any failing step returns false, and SaveStyle then stores nothing. Genre
            // tags are not set on this path.
            if (mutableStyle == null)
            {
                return false;
            }

            if (subGenres == null)
            {
                return false;
            }

            if (colors == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(styleName))
            {
                return false;
            }

            if (!SetMutableStyleStyleName(mutableStyle, styleName))
            {
                return false;
            }

            if (!SetMutableStyleSubGenreTagByStringList(mutableStyle, subGenres))
            {
                return false;
            }

            if (!SetMutableStyleColorTagByStringList(mutableStyle, colors))
            {
                return false;
            }

            if (!SetMutableStyleEffects(mutableStyle))
            {
                return false;
            }

            return true;
        }

        private bool SetMutableStyleStyleName(MutableStyle mutableStyle, string name)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            mutableStyle.Name = name;

            return true;
        }

        /// <summary>
        /// Refuses a style that already has genres, so tags are never added onto existing ones. An
        /// empty tag or a failed AddGenre stops with false, and the tags added before it remain on
        /// the style.
        /// </summary>
        private bool SetMutableStyleGenreTagByStringList(MutableStyle mutableStyle, List<string> genreTagList)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (genreTagList == null)
            {
                return false;
            }

            if (0 < mutableStyle.NumGenre)
            {
                return false;
            }

            for (int i = 0; i < genreTagList.Count; i++)
            {
                if (string.IsNullOrEmpty(genreTagList[i]))
                {
                    return false;
                }

                if (!mutableStyle.AddGenre(genreTagList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private bool SetMutableStyleSubGenreTagByStringList(MutableStyle mutableStyle, List<string> subGenreList)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (subGenreList == null)
            {
                return false;
            }

            // Same guard as for genres: only a style with no sub-genres yet is accepted.
            if (0 < mutableStyle.NumSubGenre)
            {
                return false;
            }

            for (int i = 0; i < subGenreList.Count; i++)
            {
                if (string.IsNullOrEmpty(subGenreList[i]))
                {
                    return false;
                }

                if (!mutableStyle.AddSubGenre(subGenreList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private bool SetMutableStyleColorTagByStringList(MutableStyle mutableStyle, List<string> colorTagList)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (colorTagList == null)
            {
                return false;
            }

            // Same guard: only a style with no colours yet is accepted.
            if (0 < mutableStyle.NumColor)
            {
                return false;
            }

            for (int i = 0; i < colorTagList.Count; i++)
            {
                if (string.IsNullOrEmpty(colorTagList[i]))
                {
                    return false;
                }

                if (!mutableStyle.AddColor(colorTagList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// MIDI effects are copied before audio effects; either one failing aborts the save.
        /// </summary>
        private bool SetMutableStyleEffects(MutableStyle mutableStyle)
        {
            if (!SetMutableStyleMidiEffect(mutableStyle))
            {
                return false;
            }

            if (!SetMutableStyleAudioEffect(mutableStyle))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the active part's MIDI effects into the style at the same indexes. The style must
        /// have no MIDI effects yet. Each effect first gets a "Bypass" parameter, then each value
        /// under its own name with its type kept (Int, Float or String). Any other type, a null
        /// value or a missing Id fails the save.
        /// </summary>
        private bool SetMutableStyleMidiEffect(MutableStyle mutableStyle)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (0 < mutableStyle.NumMidiEffect)
            {
                return false;
            }

            WIVSMEffectManager effectManager = GetEffectManagerInActivePart();
            if (effectManager == null)
            {
                return false;
            }

            for (ulong i = effectManager.NumMidiEffect, j = 0; j < i; j++)
            {
                WIVSMMidiEffect midiEffect = effectManager.GetMidiEffect(j);
                if (midiEffect == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(midiEffect.Id))
                {
                    return false;
                }

                MutableMidiEffect mutableMidiEffect = mutableStyle.InsertMidiEffect(j, midiEffect.Id);
                if (mutableMidiEffect == null)
                {
                    return false;
                }


                if (!SetBypassToMutableEffect(midiEffect, mutableMidiEffect))
                {
                    return false;
                }

                // k is the value count and l the index; an effect with two values adds indexes 0
                // and 1 after the Bypass parameter.
                for (ulong k = midiEffect.NumValue, l = 0; l < k; l++)
                {
                    WIVSMEffectValue effectValue = midiEffect.GetValueByIndex(l);
                    if (effectValue == null)
                    {
                        return false;
                    }

                    MutableParameter tempParam = mutableMidiEffect.AddParameter(effectValue.Name);
                    if (tempParam == null)
                    {
                        return false;
                    }

                    switch (effectValue.Type)
                    {
                        case VSMEffectValueType.Int:
                            tempParam.ValueInt = effectValue.RawInt;
                            break;
                        case VSMEffectValueType.Float:
                            tempParam.ValueFloat = effectValue.RawFloat;
                            break;
                        case VSMEffectValueType.String:
                            tempParam.ValueString = effectValue.RawString;
                            break;
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same shape as the MIDI copy, but the values are converted by
        /// SetParameterToMutableAudioEffect instead of being copied by type.
        /// </summary>
        private bool SetMutableStyleAudioEffect(MutableStyle mutableStyle)
        {
            if (mutableStyle == null)
            {
                return false;
            }

            if (0 < mutableStyle.NumAudioEffect)
            {
                return false;
            }

            WIVSMEffectManager effectManager = GetEffectManagerInActivePart();
            if (effectManager == null)
            {
                return false;
            }

            for (ulong i = effectManager.NumAudioEffect, j = 0; j < i; j++)
            {
                WIVSMAudioEffect audioEffect = effectManager.GetAudioEffect(j);
                if (audioEffect == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(audioEffect.Id))
                {
                    return false;
                }

                MutableAudioEffect mutableAudioEffect = mutableStyle.InsertAudioEffect(j, audioEffect.Id);
                if (mutableAudioEffect == null)
                {
                    return false;
                }

                if (!SetBypassToMutableEffect(audioEffect, mutableAudioEffect))
                {
                    return false;
                }

                if (!SetParameterToMutableAudioEffect(effectManager, audioEffect, audioEffect.Id, mutableAudioEffect))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used for both MIDI and audio effects: bypass is stored as the integer parameter
        /// "Bypass", 1 when bypassed and 0 otherwise.
        /// </summary>
        private bool SetBypassToMutableEffect(WIVSMEffect effect, MutableEffect mutableEffect)
        {
            if (effect == null || mutableEffect == null)
            {
                return false;
            }

            MutableParameter tempBypassParam = mutableEffect.AddParameter("Bypass");
            if (tempBypassParam == null)
            {
                return false;
            }

            if (effect.IsBypassed)
            {
                tempBypassParam.ValueInt = 1;
            }
            else
            {
                tempBypassParam.ValueInt = 0;
            }

            return true;
        }

        /// <summary>
        /// Every value must be Float. Each raw float is turned into an integer by the part effect
        /// block's ToPlain for this effect Id (guid) and value name, then stored as ValueInt. A
        /// non-float value, an empty name or a missing WPartEffectBlock fails the save.
        /// </summary>
        private bool SetParameterToMutableAudioEffect(WIVSMEffectManager effectManager, WIVSMAudioEffect audioEffect, string guid, MutableAudioEffect mutableAudioEffect)
        {
            if (effectManager == null || audioEffect == null || mutableAudioEffect == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }

            for (ulong count = audioEffect.NumValue, i = 0; i < count; i++)
            {
                WIVSMEffectValue effectValue = audioEffect.GetValueByIndex(i);
                if (effectValue == null)
                {
                    return false;
                }

                if (effectValue.Type != VSMEffectValueType.Float)
                {
                    return false;
                }

                string name = effectValue.Name;
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                float raw = effectValue.RawFloat;

                // The block is looked up from App.EffectEngine through the effect manager's
                // Parent; the as cast yields null when the block is of another type.
                WPartEffectBlock partEffectBlock = App.EffectEngine.EffectBlockOf(effectManager.Parent) as WPartEffectBlock;
                if (partEffectBlock == null)
                {
                    return false;
                }

                int plain = partEffectBlock.ToPlain(guid, name, raw);
                MutableParameter tempParam = mutableAudioEffect.AddParameter(name);
                if (tempParam == null)
                {
                    return false;
                }

                tempParam.ValueInt = plain;
            }

            return true;
        }

        /// <summary>
        /// Sorting changes the list LuaManager returned, and that same object then becomes the
        /// property value; a result that is not a List&lt;string&gt; leaves the old list in place.
        /// </summary>
        private void UpdateSingingSkillGenreList()
        {
            if (App.LuaManager.GetGenreTags() is List<string> getResult)
            {
                getResult.Sort(StringComparer.OrdinalIgnoreCase); // IComparerみたいだから、どこかでキャストしてる。（2023.03.09）
                SingingSkillGenreList.Clear();
                SingingSkillGenreList = getResult;
            }
        }

        /// <summary>
        /// Same steps as the genre list, for singing-skill names.
        /// </summary>
        private void UpdateSingingSkillNameList()
        {
            if (App.LuaManager.GetSingingSkillNames() is List<string> getResult)
            {
                getResult.Sort(StringComparer.OrdinalIgnoreCase); // IComparerみたいだから、どこかでキャストしてる。（2023.03.09）
                SingingSkillNameList.Clear();
                SingingSkillNameList = getResult;
            }
        }
    }
}
