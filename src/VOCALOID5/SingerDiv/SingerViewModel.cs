/*
 * Collects voice banks from App.DatabaseManager into a name-sorted master list, plus sorted
 * group-name and language tag lists, and exposes a filtered VoiceList for the singer panel.
 * InitializeSingerView builds those lists only on its first call per instance; every call then
 * recomputes ActivePartVoice, which is set only when exactly one MIDI part is selected.
 * SearchVoiceByWord narrows a copy of the master list. SetVoiceBankToActivePart writes the chosen
 * bank's CompID to the selected parts inside one Transaction. Once ConnectUpdateViewModel has
 * subscribed it to the main view model, incoming notifications are turned into UpdateViewEvent
 * raises whose flag names what changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.VOCALOID5.SingerDiv
{
    /// <summary>
    /// SingerDivのViewModel
    /// EN: Singer div view model.
    /// </summary>
    public class SingerViewModel : DependencyObject
    {
        #region Fields

        /// <summary>
        /// Set to true before InitializeLists runs, so later InitializeSingerView calls do not
        /// retry after a failed build.
        /// </summary>
        private bool _isFirstInitializedLists = false;

        #endregion

        #region Delegate

        /// <summary>
        /// Update UI.
        /// </summary>
        public UpdateViewModelDelegate UpdateViewModel;

        #endregion

        #region Events

        /// <summary>
        /// Raised with an UpdateViewTypeFlag; for Model the observer's event args are passed as a
        /// third argument.
        /// </summary>
        public event UpdateViewEventHandler UpdateViewEvent;

        #endregion

        #region Properties

        #region Model
        /// <summary>
        /// Resolved on each read through the main window's MainViewModel; null if the application,
        /// window or DataContext is missing.
        /// </summary>
        public WIVSMSequence Sequence
        {
            get { return ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence; }
        }

        public WIVSMMidiPart ActivePart
        {
            // Null both when no part is active and when the active part is not a WIVSMMidiPart.
            get { return ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.ActivePart as WIVSMMidiPart; }
        }

        /// <summary>
        /// Written only by InitializeActivePartVoice and reset to null at the start of each call.
        /// </summary>
        public VoiceBank ActivePartVoice { get; set; } = null;

        /// <summary>
        /// The list the view shows. SearchVoiceByWord clears it and then assigns a new instance, so
        /// anything still holding the old instance sees an empty list.
        /// </summary>
        public List<VoiceBank> VoiceList { get; set; } = new List<VoiceBank>();

        #endregion

        #region Vm

        #region SingerDiv
        public List<string> SingerTagList
        {
            get { return (List<string>)GetValue(SingerTagListProperty); }
            set { SetValue(SingerTagListProperty, value); }
        }
        /// <summary>
        /// The metadata default is a single List created at registration, so every instance reads
        /// that same object until CreateTagList assigns its own list.
        /// </summary>
        public  static readonly DependencyProperty SingerTagListProperty = 
            DependencyProperty.Register("SingerTagList", typeof(List<string>), typeof(SingerViewModel), new PropertyMetadata(new List<string>()));

        public List<string> LanguageTagList
        {
            get { return (List<string>)GetValue(LanguageTagListProperty); }
            set { SetValue(LanguageTagListProperty, value); }
        }
        public static readonly DependencyProperty LanguageTagListProperty = 
            DependencyProperty.Register("LanguageTagList", typeof(List<string>), typeof(SingerViewModel), new PropertyMetadata(new List<string>()));

        public string VoiceInfoVoiceName
        {
            get { return (string)GetValue(VoiceInfoVoiceNameProperty); }
            set { SetValue(VoiceInfoVoiceNameProperty, value); }
        }
        /// <summary>
        /// No default is given, so this reads null until it is set.
        /// </summary>
        public static readonly DependencyProperty VoiceInfoVoiceNameProperty = 
            DependencyProperty.Register("VoiceInfoVoiceName", typeof(string), typeof(SingerViewModel));

        #endregion

        #endregion

        #endregion

        #region Public

        /// <summary>
        /// Set UpdateWindowのEventHandler
        /// </summary>
        /// <param name="mainvm">Window/Dialog ViewModel</param>
        public void ConnectUpdateViewModel(MainViewModel mainvm)
        {
            // A null view model is ignored: no handler is attached and the delegate keeps its
            // previous value.
            if (mainvm == null)
            {
                return;
            }

            // Subscribing is not guarded, so connecting twice to the same view model makes each
            // notification arrive twice.
            UpdateViewModel = mainvm.UpdateViewModel;

            // Create eventHandler
            mainvm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// Singer Viewの初期設定
        /// EN: Initialize singer view.
        /// </summary>
        public bool InitializeSingerView()
        {
            // Tag and voice lists come from the database only once; later calls refresh just the
            // active part's voice.
            if (!_isFirstInitializedLists)
            {
                _isFirstInitializedLists = true;
                if (!InitializeLists())
                {
                    return false;
                }
            }

            // Runs on every call, even if the list build above failed on an earlier call.
            if (!InitializeActivePartVoice())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 歌手取得
        /// EN: Get singer by midipart.
        /// </summary>
        /// <param name="midiPart">歌手を取得したいMidiPart</param>
        /// <returns>on failed of success</returns>
        public VoiceBank GetVoiceBankByMidiPart(WIVSMMidiPart midiPart)
        {
            // Null is returned for a missing part, no database, an empty VoiceBankID, or an ID the
            // database does not resolve.
            if (midiPart == null || App.DatabaseManager == null)
            {
                return null;
            }

            string voiceBankId = midiPart.VoiceBankID;
            if (string.IsNullOrEmpty(voiceBankId))
            {
                return null;
            }

            VoiceBank voice = App.DatabaseManager.GetVoiceBankByCompID(voiceBankId);

            if (voice == null)
            {
                return null;
            }

            return voice;
        }

        /// <summary>
        /// 歌手をMidiPartに設定
        /// </summary>
        /// <param name="voice">設定する歌手</param>
        /// <returns>on failed of success</returns>
        public bool SetVoiceBankToActivePart(VoiceBank voice)
        {
            if (voice == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(voice.CompID))
            {
                return false;
            }

            // With no active MIDI part, nothing is written and the call still reports success.
            if (ActivePart == null)
            {
                return true;
            }

            // The target parts are the selection held by the style div's view model, not
            // ActivePart, so several parts can be changed at once.
            List<WIVSMMidiPart> selectedParts = ((Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext as StyleDiv.StyleViewModel)?.Sequence?.SelectedMidiParts;

            if (selectedParts == null)
            {
               return false;
            }

            // An empty selection writes nothing and counts as success.
            if (selectedParts.Count == 0)
            {
                return true;
            }

            var styleManager = App.StyleManager;
            // All writes share one transaction, and Result holds the outcome of the latest write.
            // An early return on failure still leaves the using block, so the transaction is
            // disposed with Result false.
            using (Transaction transaction = new Transaction(Sequence, true))
            {
                foreach (var midiPart in selectedParts)
                {
                    transaction.Result = midiPart.SetVoiceBankID(voice.CompID);
                    if (!transaction.Result)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 検索
        /// EN: Search by word.
        /// </summary>
        /// <param name="searchWord">検索文字列</param>
        /// <returns>on failed of success</returns>
        public bool SearchVoiceByWord(string searchWord)
        {
            // A null VoiceList or search word fails before anything is cleared.
            if (VoiceList == null
                || searchWord == null)
            {
                return false;
            }

            // If SearchByWord returns null, VoiceList is left null and false is returned.
            VoiceList.Clear();
            VoiceList = SearchByWord(searchWord);

            if (VoiceList == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 逆順ソート
        /// EN: sortVoiceListReverse
        /// </summary>
        public void SortVoiceListReverse()
        {
            // Both lists are reversed in place, so a later search, which copies the master list,
            // keeps the reversed order.
            _allVoiceList.Reverse();
            VoiceList.Reverse();
        }

        /// <summary>
        /// 全ボイスリスト取得
        /// </summary>
        public List<VoiceBank> GetAllVoiceList()
        {
            // A copy is returned so that removals made by SearchByWord do not shrink the master
            // list.
            return new List<VoiceBank>(_allVoiceList);
        }
        #endregion

        #region Private

        #region Fields

        /// <summary>
        /// The master list, sorted by name, that searches start from; it is refilled by
        /// CreateVoiceList.
        /// </summary>
        private List<VoiceBank> _allVoiceList = new List<VoiceBank>();

        #endregion

        #region Constructor

        public SingerViewModel()
        {
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Get notified from somewhere of event.
        /// </summary>
        /// <param name="kind">Kind.</param>
        /// <param name="addition">Addition.</param>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            // The addition argument's meaning depends on kind: an update observer, a part, or a
            // boxed UpdateEventType.
            switch (kind)
            {

                case UpdateViewModelKind.UpdateObserver:   // Model was Updated
                    // Each UpdateObserver notification attaches another Notified handler, so the
                    // same observer delivered twice will call OnUpdateObserverNotified twice per
                    // change.
                    Convenient
                        .CastWithNullCheck<WIVSMUpdateObserver>(addition, "更新付加情報が間違っている")
                        .Notified += OnUpdateObserverNotified;
                    break;

                case UpdateViewModelKind.ActivePart:
                    // Only a part whose type is not Midi is ignored; a null addition or one that
                    // is not a WIVSMPart still raises ActivePart.
                    if (addition != null
                        && addition as WIVSMPart is WIVSMPart xpart
                        && xpart.Type != VSMPartType.Midi)
                    {
                        break;
                    }
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePart);
                    break;

                case UpdateViewModelKind.Selection:     // Update Selection
                    // The cast unboxes addition, so it must be a boxed UpdateEventType (any other
                    // boxed type throws); only Part raises PartSelection.
                    if (addition != null
                        && (UpdateEventType)addition is UpdateEventType part
                        && part == UpdateEventType.Part)
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelection);
                    }
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// WIVSMUpdateObserverから呼ばれる
        /// </summary>
        /// <param name="args">更新情報</param>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            System.Type type = args.ObjectsType;
            VSMNotifyType notifyType = args.NotifyType;

            // Track-level style-name and singer changes get their own flags. For example,
            // DidUpdateSinger on a WIVSMMidiTrack raises Singer and then Model.
            if (type == typeof(WIVSMMidiTrack))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidUpdateStyleName:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Style);
                        break;

                    case VSMNotifyType.DidUpdateSinger:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Singer);
                        break;

                    default:
                        break;
                }
            }

            // Model is raised for every notification, after any specific flag, with the args
            // attached.
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args);

        }

        #endregion

        #region Calculation

        /// <summary>
        /// Tags are built before voices; a tag failure skips the voice list entirely.
        /// </summary>
        private bool InitializeLists()
        {
            // Create tag list.
            if (!CreateTagList())
            {
                return false;
            }

            // Create voice list.
            if (!CreateVoiceList())
            {
                return false;
            }

            return true;
        }

        private bool InitializeActivePartVoice()
        {
            ActivePartVoice = null;
            // The count comes from the active part's own sequence; zero or several selected parts
            // leave ActivePartVoice null and return true.
            if (ActivePart?.Sequence?.SelectedMidiParts?.Count == 1)
            {
                // The bank is looked up from ActivePart itself, not from the single selected part.
                ActivePartVoice = GetVoiceBankByMidiPart(ActivePart);
                if (ActivePartVoice == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create tag list.
        /// </summary>
        /// <returns>on failed of success</returns>
        private bool CreateTagList()
        {
            // The current list is emptied and then replaced; a null result from the builder leaves
            // the property null and fails.
            SingerTagList.Clear();

            // Create singer list.
            SingerTagList = CreateSingerTagList();
            if (SingerTagList == null)
            {
                return false;
            }

            LanguageTagList.Clear();

            // Create language list.
            LanguageTagList = CreateLanguageTagList();
            if (LanguageTagList == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create singer tag list.
        /// </summary>
        private List<string> CreateSingerTagList()
        {
            if (App.DatabaseManager == null)
            {
                return null;
            }

            List<string> tagList = new List<string>();

            // Banks are read by ulong index from 0 up to NumVoiceBanks.
            for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; i++)
            {
                VoiceBank voice = App.DatabaseManager.GetVoiceBankByIndex(i);

                // One null bank or empty GroupName fails the whole tag list rather than skipping
                // that entry.
                if (voice == null)
                {
                    return null;
                }

                string tag = voice.GroupName;
                if (string.IsNullOrEmpty(tag))
                {
                    return null;
                }

                // Duplicates are dropped with a case-sensitive match while sorting ignores case,
                // so "Pop" and "pop" both stay and end up next to each other.
                if (!tagList.Contains(tag))
                {
                    tagList.Add(tag);
                }
            }

            tagList.Sort(StringComparer.OrdinalIgnoreCase);
            return tagList;
        }

        private List<string> CreateLanguageTagList()
        {
            if (App.DatabaseManager == null)
            {
                return null;
            }

            List<string> tagList = new List<string>();
            for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; i++)
            {
                // The numeric LangID is cast to VSMLanguageID and turned into display text, giving
                // one tag per distinct string.
                string tag = LanguageInfo.GetLanguageString((VSMLanguageID)App.DatabaseManager.GetVoiceBankByIndex(i).LangID);
                if (!tagList.Contains(tag))
                {
                    tagList.Add(tag);
                }
            }

            tagList.Sort(StringComparer.OrdinalIgnoreCase);
            return tagList;
        }

        private bool CreateVoiceList()
        {
            // The master list is emptied first, so a failed rebuild leaves it empty rather than
            // stale.
            _allVoiceList.Clear();
            List<VoiceBank> allBanks = GetAllVoiceBanks();
            if (allBanks == null)
            {
                return false;
            }
            _allVoiceList.AddRange(allBanks);

            VoiceList.Clear();
            // VoiceList starts as a copy of the whole master list, in name order.
            VoiceList.AddRange(GetAllVoiceList());
            if(VoiceList == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 全ボイスバンク取得
        /// EN: Get all voice banks and sort(name).
        /// </summary>
        /// <returns>リスト</returns>
        private List<VoiceBank> GetAllVoiceBanks()
        {
            if (App.DatabaseManager == null)
            {
                return null;
            }

            List<VoiceBank> banks = new List<VoiceBank>();
            // Any null bank at an index fails the whole load.
            for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; i++)
            {
                VoiceBank voice = App.DatabaseManager.GetVoiceBankByIndex(i);

                if (voice == null)
                {
                    return null;
                }

                banks.Add(voice);
            }

            // Sorting can fail too, for instance on an empty name, in which case null is returned.
            return SortVoiceList(banks);
        }

        /// <summary>
        /// ボイスをソート
        /// EN: Sort voice list.
        /// </summary>
        /// <param name="banks">バンクリスト</param>
        private List<VoiceBank> SortVoiceList(List<VoiceBank> banks)
        {
            if (banks == null)
            {
                return null;
            }

            // Sort list with new list.
            List<string> voiceNameList = new List<string>();
            // Names are collected first; a null bank or an empty name anywhere aborts the sort
            // with null.
            foreach (VoiceBank bank in banks)
            {
                if (bank == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(bank.Name))
                {
                    return null;
                }
                voiceNameList.Add(bank.Name);
            }

            if (voiceNameList == null)
            {
                return null;
            }

            // Names sort case-insensitively, e.g. "alice", "Bob", "Carl" in that order.
            voiceNameList.Sort(StringComparer.OrdinalIgnoreCase);

            List<VoiceBank> foundList = new List<VoiceBank>();

            // Re-create the list which is same with sorted new list.
            foreach (string item in voiceNameList)
            {
                foreach (VoiceBank voice in banks)
                {
                    if (voice == null)
                    {
                        return null;
                    }

                    if (string.IsNullOrEmpty(voice.Name))
                    {
                        return null;
                    }

                    if (voice.Name == item && !foundList.Contains(voice))
                    {
                        foundList.Add(voice);
                        break;
                    }
                }
            }

            return foundList;
        }

        /// <summary>
        /// 検索
        /// EN: Search by word.
        /// </summary>
        /// <param name="searchWord">検索文字列</param>
        /// <returns>検索結果リスト</returns>
        private List<VoiceBank> SearchByWord(string searchWord)
        {
            if (searchWord == null)
            {
                return null;
            }

            // Filtering works on a copy, leaving the master list untouched.
            List<VoiceBank> foundList = GetAllVoiceList();
            if (foundList == null)
            {
                return null;
            }
            if (foundList.Count == 0)
            {
                return foundList;
            }

            searchWord = searchWord.ToLower();
            searchWord = searchWord.Replace("\u3000", " ");
            searchWord = searchWord.Trim();

            // Split(' ') yields empty entries for repeated spaces or an all-space input; an empty
            // word is contained in every name, so it removes nothing.
            string[] words = searchWord.Split(' ');

            // Each word narrows the previous result, so a bank survives only if its lowercased
            // name contains all the words: "miku en" keeps names containing both "miku" and "en".
            foreach (string word in words)
            {
                // Iterating backwards lets RemoveAt run without skipping the element that shifts
                // into the removed slot.
                for (int i = foundList.Count - 1; i >= 0; i--)
                {
                    VoiceBank voice = foundList[i];
                    if (voice == null)
                    {
                        return null;
                    }

                    // A bank with an empty name fails the whole search rather than just being
                    // dropped.
                    if (string.IsNullOrEmpty(voice.Name))
                    {
                        return null;
                    }

                    if (!(voice.Name.ToLower().Contains(word)))
                    {
                        foundList.RemoveAt(i);
                    }
                }
            }

            return foundList;
        }

        #endregion
        #endregion
    }
}
