/*
 * Code-behind for the media panel: it turns the four tag list boxes and the search box into a
 * query, runs it through the view model and refills the tag lists and media list from the result.
 * Search text and tag selection are kept apart: typing clears tag selections, selecting a tag
 * empties the search box, and both paths end in ReloadMediaDivision. Each category's toggle button
 * stores a checked flag that picks descending or ascending tag order, and a reload reapplies that
 * order. Selecting or clicking a media item may play a preview wav, a double click pastes the clip
 * into a track, and the view model's UpdateViewEvent asks for reloads and resets from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Collections;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    public partial class MediaDivision : UserControl
    {
        public MediaDivision()
        {
            InitializeComponent();
            // Lets the view model ask this panel for a reload or reset through UpdateView.
            _vm.UpdateViewEvent += UpdateView;
        }

        #region event method
        /// <summary>
        /// No reload is made here directly; it is left to the list boxes' selection-change
        /// handling.
        /// </summary>
        private void ClearTagButton_Click(object sender, RoutedEventArgs e)
        {
            var alltags = MediaTag.AllTagTypes;
            foreach (var tagType in alltags)
            {
                TagTypeToListBox(tagType).UnselectAll();
            }
        }

        private void OnTextChangedSearchTextBox(object sender, TextChangedEventArgs e)
        {
            // Acts when there is text, or when the box was emptied with no tag selected; clearing
            // the text while tags are selected does nothing, so the tag result stays. Clearing
            // selections here can re-enter OnSelectionChangedTagListBox, which then sees search
            // text and skips its own reload.
            if (HasSearchText() || !HasSelectedTag())
            {
                var alltags = MediaTag.AllTagTypes;
                foreach (var tagType in alltags)
                {
                    var tagListBox = TagTypeToListBox(tagType);
                    if (tagListBox == null)
                        continue;

                    if (tagListBox.SelectedItems.Count != 0)
                        tagListBox.SelectedItems.Clear();
                }
                ReloadMediaDivision();
            }
        }
        private void OnSelectionChangedTagListBox(object sender, SelectionChangedEventArgs e)
        {
            // Acts when a tag is selected, or when nothing is selected and the box is empty;
            // removing the last tag while text is present leaves the text search in place.
            // Emptying the box can re-enter OnTextChangedSearchTextBox, whose condition fails
            // while a tag is selected, so it does not reload again.
            if (HasSelectedTag() || !HasSearchText())
            {
                // タグが一つでも選択されていたら、検索文字列は無視
                SearchTextBox.Text = string.Empty;

                ReloadMediaDivision();
            }
        }

        /// <summary>
        /// Any TagType other than the four listed counts as unchecked, which gives ascending order
        /// in ReloadMediaDivision.
        /// </summary>
        private bool TagTypeToIsChecked(TagType tagType)
        {
            switch (tagType)
            {
                case TagType.kSingerGroup:
                    return _isCheckedSingerGroup;
                case TagType.kLanguage:
                    return _isCheckedLanguage;
                case TagType.kType:
                    return _isCheckedType;
                case TagType.kGenre:
                    return _isCheckedGenre;
            }

            return false;
        }

        /// <summary>
        /// These flags mirror the toggle buttons so ReloadMediaDivision can reapply the same order
        /// after it replaces the tag lists.
        /// </summary>
        private bool _isCheckedSingerGroup = false;
        private bool _isCheckedLanguage = false;
        private bool _isCheckedType = false;
        private bool _isCheckedGenre = false;
        /// <summary>
        /// Checked sorts descending, unchecked ascending; the flag is stored before sorting so a
        /// later reload keeps the same order.
        /// </summary>
        private void OnCheckedSingerGroupsTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedSingerGroup = true;
            SortTagListByCheckedEvent(TagType.kSingerGroup, MediaViewModel.SortOrder.Desc); 
        }
        private void OnCheckedLanguageTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedLanguage = true;
            SortTagListByCheckedEvent(TagType.kLanguage, MediaViewModel.SortOrder.Desc);
        }
        private void OnCheckedTypeTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedType = true;
            SortTagListByCheckedEvent(TagType.kType, MediaViewModel.SortOrder.Desc);
        }
        private void OnCheckedGenreTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedGenre = true;
            SortTagListByCheckedEvent(TagType.kGenre, MediaViewModel.SortOrder.Desc);
        }
        private void OnUnCheckedSingerGroupsTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedSingerGroup = false;
            SortTagListByCheckedEvent(TagType.kSingerGroup, MediaViewModel.SortOrder.Asc);
        }
        private void OnUnCheckedLanguageTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedLanguage = false;
            SortTagListByCheckedEvent(TagType.kLanguage, MediaViewModel.SortOrder.Asc);
        }
        private void OnUnCheckedTypeTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedType = false;
            SortTagListByCheckedEvent(TagType.kType, MediaViewModel.SortOrder.Asc);
        }
        private void OnUnCheckedGenreTagToggleButton(object sender, RoutedEventArgs e)
        {
            _isCheckedGenre = false;
            SortTagListByCheckedEvent(TagType.kGenre, MediaViewModel.SortOrder.Asc);
        }

        /// <summary>
        /// Stops any preview first, and loads the clip's parts only when neither a MIDI nor an
        /// audio part is present, before pasting it.
        /// </summary>
        private void OnMediaListDoubleClick(object sender, RoutedEventArgs e)
        {
            App.AudioEngine?.StopGuideAudio();
            // Returns quietly when the sender is not a MediaListControl, nothing is selected or
            // the item has no clip.
            MediaInfo selectedItem = (sender as MediaListControl)?.MediaListView?.SelectedItem as MediaInfo;
            var clip = selectedItem?.Clip;
            if (clip == null) return;
            if(clip.MidiPart == null && clip.AudioPart == null)
            {
                clip.ReadPart();
            }
            _vm.PasteClipToTrack(clip);
        }

        private void OnMediaListSelect(object sender, RoutedEventArgs e)
        {
            Preview(sender);
        }

        private void OnMediaListClick(object sender, RoutedEventArgs e)
        {
            Preview(sender);
        }

        /// <summary>
        /// Plays only while the preview button is on. For a clip at D/clip it looks in D/audio for
        /// the preview file and, if that file is missing, plays the first wav found in that folder.
        /// </summary>
        private void Preview(object sender)
        {
            MediaInfo selectedItem = (sender as MediaListControl)?.MediaListView?.SelectedItem as MediaInfo;
            var clip = selectedItem?.Clip;

            if (clip == null) return;

            if (_vm.IsCheckedPreviewButton)
            {
                var clipPath = clip.ClipPath;
                if (string.IsNullOrEmpty(clipPath)) return;
                var audioPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(clipPath), "audio");
                if (string.IsNullOrEmpty(audioPath)) return;
                if (System.IO.Directory.Exists(audioPath))
                {
                    var filePath = System.IO.Path.Combine(audioPath, MediaViewModel.PreviewFile);
                    if (System.IO.File.Exists(filePath))
                    {
                        App.AudioEngine.MediaGuideAudio(filePath);
                    }
                    else
                    {
                        // ボイスライブラリプラグインでインストールされる.vocaloid5voiceファイルにはpreview.wavが含まれない
                        // (挿入された際はpreview.wavは作成されるので対応しなくて良い)
                        // とりあえず、かわりとしてaudioディレクトリから最初に見つかったwavを再生することにした
                        string[] files = System.IO.Directory.GetFiles(audioPath, "*.wav");
                        // Directory.GetFiles gives no order guarantee, so which wav plays when
                        // there are several depends on the file system.
                        if (files != null && files.Length > 0)
                        {
                            var filepath = files[0];
                            if (string.IsNullOrEmpty(filepath))
                                return;

                            if (App.AudioEngine == null)
                                return;

                            App.AudioEngine.MediaGuideAudio(filepath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops any preview audio before a drag of a media item begins.
        /// </summary>
        private void OnMediaListDragWillBegin(object sender, RoutedEventArgs e)
        {
            App.AudioEngine?.StopGuideAudio();
        }
        #endregion
        #region other method
        /// <summary>
        /// Maps each key to its display name: None maps to an empty string and minor keys carry an
        /// m suffix. Enharmonic pairs such as MajorCSharp and MajorDFlat keep their own spellings.
        /// </summary>
        public static ReadOnlyDictionary<VMM.Key, string> PartKeyDictionary
             = new ReadOnlyDictionary<VMM.Key, string>(new Dictionary<VMM.Key, string>
             {
                 {VMM.Key.None, ""},
                 {VMM.Key.MajorCFlat, "C♭"},
                 {VMM.Key.MajorC, "C"},
                 {VMM.Key.MajorCSharp, "C♯"},
                 {VMM.Key.MajorDFlat, "D♭"},
                 {VMM.Key.MajorD, "D"},
                 {VMM.Key.MajorEFlat, "E♭"},
                 {VMM.Key.MajorE, "E"},
                 {VMM.Key.MajorF, "F"},
                 {VMM.Key.MajorFSharp, "F♯"},
                 {VMM.Key.MajorGFlat, "G♭"},
                 {VMM.Key.MajorG, "G"},
                 {VMM.Key.MajorAFlat, "A♭"},
                 {VMM.Key.MajorA, "A"},
                 {VMM.Key.MajorBFlat, "B♭"},
                 {VMM.Key.MajorB, "B"},

                 {VMM.Key.MinorC, "Cm"},
                 {VMM.Key.MinorCSharp, "C♯m"},
                 {VMM.Key.MinorD, "Dm"},
                 {VMM.Key.MinorDSharp, "D♯m"},
                 {VMM.Key.MinorEFlat, "E♭m"},
                 {VMM.Key.MinorE, "Em"},
                 {VMM.Key.MinorF, "Fm"},
                 {VMM.Key.MinorFSharp, "F♯m"},
                 {VMM.Key.MinorG, "Gm"},
                 {VMM.Key.MinorGSharp, "G♯m"},
                 {VMM.Key.MinorAFlat, "A♭m"},
                 {VMM.Key.MinorA, "Am"},
                 {VMM.Key.MinorASharp, "A♯m"},
                 {VMM.Key.MinorBFlat, "B♭m"},
                 {VMM.Key.MinorB, "Bm"}
             });
        /// <summary>
        /// Pairs each key with an integer, None with 0; enharmonic pairs such as MajorFSharp and
        /// MajorGFlat share a value. Within each mode the entries run from B downward.
        /// </summary>
        public static ReadOnlyCollection<KeyValuePair<VMM.Key, int>> PopupParameterList
            = new List<KeyValuePair<VMM.Key, int>>
            {
                new KeyValuePair<VMM.Key, int>(VMM.Key.None, 0),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorB, 1),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorBFlat, 12),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorA, 11),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorAFlat, 10),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorG, 9),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorGFlat, 8),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorFSharp, 8),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorF, 7),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorE, 6),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorEFlat, 5),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorD, 4),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorDFlat, 3),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorCSharp, 3),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorC, 2),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MajorCFlat, 1),

                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorB, 4),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorBFlat, 3),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorASharp, 3),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorA, 2),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorAFlat, 1),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorGSharp, 1),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorG, 12),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorFSharp, 11),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorF, 10),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorE, 9),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorEFlat, 8),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorDSharp, 8),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorD, 7),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorCSharp, 6),
                new KeyValuePair<VMM.Key, int>(VMM.Key.MinorC, 5)
            }.AsReadOnly();

        /// <summary>
        /// Each branch compares for equality, so a value that combines several flags matches none
        /// of them and is ignored. LoadVMMFile rebuilds the whole panel, while DetailSortChanged
        /// only repaints the media list.
        /// </summary>
        private void UpdateView(object sender,
            UpdateViewTypeFlag typeFlags,
            VSM.UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                // Do nothing
            }
            else if (typeFlags == UpdateViewTypeFlag.LoadVMMFile)
            {
                ReloadMediaDivision();
            }
            else if (typeFlags == UpdateViewTypeFlag.DetailSortChanged)
            {
                MediaListControl.RefreshMediaListView();
            }
            else if (typeFlags == UpdateViewTypeFlag.SoundFinished)
            {
                // The false-then-true pair leaves preview on after passing through off; the insert
                // key choice goes back to its first entry and the name sort button is unchecked.
                _vm.IsCheckedPreviewButton = false;
                _vm.IsCheckedPreviewButton = true;
                _vm.MediaInsertKeySelectedIndex = 0;
                MediaListHeader.SetMediaSortButtonCheckedStatus(MediaListHeader.ButtonType.NAME, false);
            }
        }
        #endregion

        #region helper method
        private bool HasSearchText()
        {
            var searchtext = SearchTextBox?.Text;
            // A missing box or null text counts as no search text; only the exact empty string
            // counts as empty, so whitespace counts as text.
            return (searchtext != null) ? !searchtext.Equals(string.Empty) : false;
        }
        private bool HasSelectedTag()
        {
            var alltags = MediaTag.AllTagTypes;
            foreach (var tagType in alltags)
            {
                var tagListBox = TagTypeToListBox(tagType);
                if (tagListBox == null)
                    continue;

                if (tagListBox.SelectedItems.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for any other TagType; HasSelectedTag and OnTextChangedSearchTextBox skip
        /// such entries.
        /// </summary>
        private ListBox TagTypeToListBox(TagType tagType)
        {
            switch (tagType)
            {
                case TagType.kSingerGroup:
                    return SingerGroupsTagListBox;
                case TagType.kLanguage:
                    return LanguageTagListBox;
                case TagType.kType:
                    return TypeTagListBox;
                case TagType.kGenre:
                    return GenreTagListBox;
            }
            return null;
        }

        /// <summary>
        /// Runs in a fixed order: collect each box's selected tags with empty strings dropped,
        /// search, refill and resort each tag list, sort the media, clear the selection, then swap
        /// in the new media list and repaint. visibleTags is indexed by the enum's integer value,
        /// so it must hold one set per TagType at those positions.
        /// </summary>
        private void ReloadMediaDivision()
        {
            var tagSets = new List<MediaTagSet>();

            foreach (TagType tagType in MediaTag.AllTagTypes)
            {
                var tagLisBox = TagTypeToListBox(tagType);
                IEnumerable<string> items = tagLisBox.SelectedItems.Cast<string>().Where(x => !string.IsNullOrEmpty(x));
                tagSets.Add(new MediaTagSet(tagType, new HashSet<string>(items)));
            }

            // Passes null as the text when the search box is absent.
            var searchResult = _vm.SearchWithSelectedTags(tagSets, SearchTextBox?.Text);

            foreach (TagType tagType in MediaTag.AllTagTypes)
            {
                var tags = new List<string>(searchResult.visibleTags[(int)tagType].items);
                var sortOrder = TagTypeToIsChecked(tagType)
                    ? MediaViewModel.SortOrder.Desc
                    : MediaViewModel.SortOrder.Asc;
                var tagList = _vm.TagTypeToTagList(tagType);
                // The list returned by TagTypeToTagList is cleared and refilled in place rather
                // than replaced; the sort call that follows reapplies the checked order and
                // refreshes the box.
                tagList.Clear();
                tagList.AddRange(tags);
                SortTagListByCheckedEvent(tagType, sortOrder);
            }

            MediaViewModel.SortMediaListWithRule(searchResult.visibleMediaList, _vm.Rule);

            // Selection is cleared before the media list contents change.
            MediaListControl.ResetMediaListSelection();
            
            _vm.MediaList.Clear();
            _vm.MediaList.AddRange(searchResult.visibleMediaList);

            MediaListControl.RefreshMediaListView();
        }

        /// <summary>
        /// The view model sorts its list, and Items.Refresh makes the list box read it again so the
        /// new order appears.
        /// </summary>
        private void SortTagListByCheckedEvent(TagType tagType, MediaViewModel.SortOrder sortOrder)
        {
            _vm.SortTagList(tagType, sortOrder);
            TagTypeToListBox(tagType).Items.Refresh();
        }
        #endregion

    }
}
