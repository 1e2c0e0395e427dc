/*
 * Code-behind for a style search view. On load it takes a StyleViewModel from the DataContext,
 * subscribes to its update events and fills the style list. Text search and tag search exclude
 * each other: typing clears the tag selections and picking tags clears the text, while a shared
 * flag makes the change event that this clearing raises return once. Selecting a style writes its
 * titles, name, active effects, vendor and tags into the view model's info fields and then hands
 * the style to the view model. Notifications for a new document or for a saved or deleted preset
 * rebuild the lists and re-apply whichever search is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using System.Windows;
using Style = Ralleria.VOCALOID.VSStyle.Style;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public partial class StyleSearch
    {
        /// <summary>
        /// Assigned only in OnStyleSearchLoaded; the click and search handlers use it without a
        /// null check, so they rely on Loaded having found a StyleViewModel.
        /// </summary>
        private StyleViewModel _vm;
        /// <summary>
        /// Set just before one search input clears the other, so that the change event raised by
        /// that clearing returns early once and resets the flag instead of running a second search.
        /// </summary>
        private bool _searchMethodChange = false;

        //
        // StyleInfo title
        //
        private const string _styleInfoTitleVendor = "VENDOR";
        /// <summary>
        /// Together with the vendor title above, these labels reach the view model only while a
        /// style is selected; UpdateStyleInfoTitles writes empty strings for no selection.
        /// </summary>
        private const string _styleInfoTitleGenre = "GENRE";
        private const string _styleInfoTitleSubGenre = "TYPE";
        private const string _styleInfoTitleColor = "COLOR";


        public StyleSearch()
        {
            InitializeComponent();
        }

        private void OnStyleSearchLoaded(object sender, RoutedEventArgs args)
        {
            // If the DataContext is not a StyleViewModel, _vm stays null and nothing is subscribed
            // or filled.
            _vm = this.DataContext as StyleViewModel;
            if (_vm != null)
            {
                // From here on, the view model's UpdateViewEvent drives UpdateView.
                _vm.UpdateViewEvent += UpdateView;
                // The tab's content is loaded only when it is first shown, after the part was chosen.
                UpdateViewInitializeStyleSelectView();
                UpdateView(this, UpdateViewTypeFlag.PartSelection);
            }
        }

        private void OnSubGenreToggleButtonClick(object sender, RoutedEventArgs args)
        {
            // Flips the display order of the sub genre tags; Items.Refresh makes the ListBox
            // redraw in the new order.
            _vm.SubGenreList.Reverse();
            SubGenreListBox.Items.Refresh();
        }

        private void OnColorToggleButtonClick(object sender, RoutedEventArgs args)
        {
            _vm.ColorList.Reverse();
            ColorListBox.Items.Refresh();
        }

        private void OnStyleToggleButtonClick(object sender, RoutedEventArgs args)
        {
            // The style order is flipped inside the view model, and the refresh redraws the list
            // to match.
            _vm.SortStylePresetListReverse();
            StyleListBox.Items.Refresh();
        }

        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            // This change came from OnTagSelectionChanged clearing the text, so no word search
            // runs for it.
            if (_searchMethodChange)
            {
                _searchMethodChange = false;
                return;
            }

            // Clearing the tag selections switches to word search; the flag is set first so the
            // tag handler ignores the change this clearing raises.
            if (SubGenreListBox.SelectedItems.Count != 0)
            {
                _searchMethodChange = true;
                SubGenreListBox.SelectedItems.Clear();
            }

            if (ColorListBox.SelectedItems.Count != 0)
            {
                _searchMethodChange = true;
                ColorListBox.SelectedItems.Clear();
            }

            // When the search fails, the list and the selection are left as they were.
            if (!_vm.SearchStyleFromWord(SearchTextBox.Text))
            {
                return;
            }

            // Re-reads the ItemsSource binding so the list shows the view model's new search
            // result.
            var bindingExpression = StyleListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            bindingExpression?.UpdateTarget();
            // Clearing the selection raises a selection change; in OnStyleSelectionChanged a null
            // style empties every info field and skips SetStyleData.
            if (StyleListBox.SelectedItem != null)
            {
                StyleListBox.SelectedItem = null;
            }
        }

        private void OnTagSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // This change came from OnSearchTextBoxTextChanged clearing the tags, so no tag search
            // runs for it.
            if (_searchMethodChange)
            {
                _searchMethodChange = false;
                return;
            }

            // The flag is set only when there is text to clear, because assigning an empty string
            // to an already empty box raises no text change that would reset it.
            if (!SearchTextBox.Text.Equals(""))
            {
                _searchMethodChange = true;
                SearchTextBox.Text = "";
            }

            List<string> selectedSubGenreTags;
            List<string> selectedColorTags;
            // A false result means a selected tag was null or empty; the search is then skipped.
            if (!GetSelectedTagLists(out selectedSubGenreTags, out selectedColorTags))
            {
                return;
            }

            if ((selectedSubGenreTags == null) || (selectedColorTags == null))
            {
                return;
            }

            // An empty selection in either list is still passed on; how that filters is decided by
            // SearchStyleFromTag.
            if (!_vm.SearchStyleFromTag(selectedSubGenreTags, selectedColorTags))
            {
                return;
            }

            var bindingExpression = StyleListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            bindingExpression?.UpdateTarget();
            if (StyleListBox.SelectedItem != null)
            {
                StyleListBox.SelectedItem = null;
            }
        }

        private void OnStyleSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (StyleListBox == null)
            {
                return;
            }
            // SelectedItem is null when the selection was cleared, and the cast then yields null.
            var style = (Style)StyleListBox.SelectedItem;

            // Info is updated before the null check so that a cleared selection also clears the
            // displayed info.
            if (!UpdateStyleInfo(style)) { return; }
            if (style == null) { return; }
            // Reached only for a real style whose info was written without failure.
            _vm.SetStyleData(style);
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == 0) return;
            if (_vm == null) return;

            // The switch compares the whole value, so only a value equal to a listed member is
            // handled; any other value, including a combination of members, returns through
            // default.
            switch ((typeFlags))
            {
                case UpdateViewTypeFlag.UpdateView:
                case UpdateViewTypeFlag.UpdateDocWindowTitle:
                    return;

                // EditorMode
                case UpdateViewTypeFlag.UpdateEditorModeAll:
                case UpdateViewTypeFlag.UpdateEditorModeArticulation:
                    // Counts as 0 when there is no sequence or no selection list. For example, 2
                    // selected parts hide an open customize panel and disable the button, 1
                    // enables it, and 0 disables it without touching the panel.
                    int selectCount = _vm.Sequence?.SelectedMidiParts?.Count ?? 0;
                    if (1 < selectCount && _vm.IsShowStyleCustomize)
                    {
                        _vm.IsShowStyleCustomize = false;
                    }
                    _vm.IsEnabledCustomizeButton = (1 == selectCount);
                    return;

                case UpdateViewTypeFlag.NewDocument:
                    {
                        UpdateViewInitializeStyleSelectView();
                    }
                    return;

                case UpdateViewTypeFlag.SaveStylePreset:
                    {
                        UpdateViewSaveStyle();
                    }
                    return;

                case UpdateViewTypeFlag.DeleteStylePreset:
                    {
                        UpdateViewDeleteStyle();
                    }
                    return;

                case UpdateViewTypeFlag.MidiPartChangeProperties:
                    // Only notifications about MIDI parts are of interest here.
                    if (observer.ObjectsType != typeof(WIVSMMidiPart))
                    {
                        return;
                    }

                    if (_vm.ActivePart == null)
                    {
                        return;
                    }

                    // Looks for the active part among the changed objects; only a
                    // DidUpdateStyleName notice for it leads to the selection check, and every
                    // other path ends in a return.
                    foreach (var o in observer.Objects)
                    {
                        var part = o as WIVSMMidiPart;
                        if (part != null && _vm.ActivePart.Equals(part))
                        {
                            // By the style reset of changing the performance, style selection should not change
                            if (observer.NotifyType != VSMNotifyType.DidUpdateStyleName)
                            {
                                break;
                            }
                            if (!UpdateViewModelUpdatedDidUpdateStyleName())
                            {
                                break;
                            }
                            return;
                        }
                    }
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Used on load and on a new document. It rebuilds all lists, re-applies the current
        /// search, redraws the list and drops the selection, so the info fields go blank.
        /// </summary>
        private bool UpdateViewInitializeStyleSelectView()
        {
            if (!_vm.UpdateAllStyleListAndTagLists())
            {
                return false;
            }

            if (!UpdateStyleSearchPresetList()) { return false; }

            StyleListBox.Items.Refresh();
            if (StyleListBox.SelectedItem != null)
            {
                StyleListBox.SelectedItem = null;
            }

            return true;
        }

        /// <summary>
        /// Unlike the initial fill, this sets the view model's update flag before rebuilding and
        /// keeps the current selection.
        /// </summary>
        private bool UpdateViewSaveStyle()
        {
            _vm.SetUpdateAllStylePresetListAndTagListsFlag(true);
            if (!_vm.UpdateAllStyleListAndTagLists())
            {
                return false;
            }

            if (!UpdateStyleSearchPresetList()) { return false; }

            StyleListBox.Items.Refresh();

            return true;
        }

        /// <summary>
        /// Follows the same steps as UpdateViewSaveStyle, run after a preset was deleted.
        /// </summary>
        private bool UpdateViewDeleteStyle()
        {
            _vm.SetUpdateAllStylePresetListAndTagListsFlag(true);
            if (!_vm.UpdateAllStyleListAndTagLists())
            {
                return false;
            }

            if (!UpdateStyleSearchPresetList()) { return false; }

            StyleListBox.Items.Refresh();

            return true;
        }

        /// <summary>
        /// Keeps the list selection in step with the active part's style. For example, if the
        /// part's style is "A" and the list shows "B", the selection is cleared. With no selection
        /// it returns true and changes nothing.
        /// </summary>
        private bool UpdateViewModelUpdatedDidUpdateStyleName()
        {
            if (_vm?.ActivePart == null) { return false; }
            string activePartStyleName = _vm.ActivePart.StyleName;
            if (string.IsNullOrEmpty(activePartStyleName))
            {
                return false;
            }

            var currentListBoxItem = (Style)StyleListBox.SelectedItem;
            if (currentListBoxItem != null)
            {
                if (string.IsNullOrEmpty(currentListBoxItem.Name))
                {
                    return false;
                }

                if (activePartStyleName != currentListBoxItem.Name)
                {
                    StyleListBox.SelectedItem = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Text search wins when the box holds text. Otherwise the selected tags are searched, and
        /// with no tags at all the full preset list is shown.
        /// </summary>
        private bool UpdateStyleSearchPresetList()
        {
            // Needs the named controls to exist and the text to be non-null before any search
            // runs.
            if (SearchTextBox?.Text == null) { return false; }
            if ((SubGenreListBox == null) || (ColorListBox == null)) { return false; }

            if (SearchTextBox.Text != string.Empty)
            {
                if (!_vm.SearchStyleFromWord(SearchTextBox.Text)) { return false; }
            }
            else
            {
                List<string> selectedSubGenreTags;
                List<string> selectedColorTags;
                if (!GetSelectedTagLists(out selectedSubGenreTags, out selectedColorTags))
                {
                    return false;
                }

                if ((selectedSubGenreTags == null) || (selectedColorTags == null))
                {
                    return false;
                }

                if ((selectedSubGenreTags.Count > 0) || (selectedColorTags.Count > 0))
                {
                    if (!_vm.SearchStyleFromTag(selectedSubGenreTags, selectedColorTags))
                    {
                        return false;
                    }
                }
                else
                {
                    // Refills the existing list instance in place with every preset rather than
                    // replacing it with a new list.
                    _vm.StyleSearchPresetList.Clear();
                    _vm.StyleSearchPresetList.AddRange(_vm.GetAllStylePresetList());
                }
            }

            if (_vm.StyleSearchPresetList == null) { return false; }

            // Makes the ListBox read the refreshed result list.
            var bindingExpression = StyleListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            bindingExpression?.UpdateTarget();

            return true;
        }

        /// <summary>
        /// On false both out lists stay null. With nothing selected they come back as empty lists.
        /// Items are cast to string, so the tag list boxes must hold strings.
        /// </summary>
        private bool GetSelectedTagLists(out List<string> selectedSubGenreTags, out List<string> selectedColorTags)
        {
            selectedSubGenreTags = null;
            selectedColorTags = null;

            if ((SubGenreListBox == null) || (ColorListBox == null)) { return false; }

            var subGenreTags = new List<string>();
            if (SubGenreListBox.SelectedItems != null)
            {
                for (int ii = 0; ii < SubGenreListBox.SelectedItems.Count; ii++)
                {
                    // One null or empty tag rejects the whole selection, not just that entry.
                    var tag = (string)SubGenreListBox.SelectedItems[ii];
                    if (string.IsNullOrEmpty(tag))
                    {
                        return false;
                    }
                    
                    subGenreTags.Add(tag);
                }
            }

            var colorTags = new List<string>();
            if (ColorListBox.SelectedItems != null)
            {
                for (int ii = 0; ii < ColorListBox.SelectedItems.Count; ii++)
                {
                    var tag = (string)ColorListBox.SelectedItems[ii];
                    if (string.IsNullOrEmpty(tag))
                    {
                        return false;
                    }
                    
                    colorTags.Add(tag);
                }
            }

            selectedSubGenreTags = subGenreTags;
            selectedColorTags = colorTags;
            return true;
        }

        /// <summary>
        /// Runs the six updaters in order and stops at the first failure, so the fields after it
        /// keep their previous values. With a null style every updater writes empty strings and
        /// succeeds.
        /// </summary>
        private bool UpdateStyleInfo(Style style)
        {
            if (!UpdateStyleInfoTitles(style)) { return false; }
            if (!UpdateStyleInfoStyleName(style)) { return false; }
            if (!UpdateStyleInfoMidiEffect(style)) { return false; }
            if (!UpdateStyleInfoAudioEffect(style)) { return false; }
            if (!UpdateStyleInfoVendorName(style)) { return false; }
            if (!UpdateStyleInfoTags(style)) { return false; }

            return true;
        }

        private bool UpdateStyleInfoTitles(Style style)
        {
            string vendorTtile = "";
            string genreTitle = "";
            string subGenreTitle = "";
            string colorTitle = "";
            if (style != null)
            {
                vendorTtile = _styleInfoTitleVendor;
                genreTitle = _styleInfoTitleGenre;
                subGenreTitle = _styleInfoTitleSubGenre;
                colorTitle = _styleInfoTitleColor;
            }
            _vm.StyleInfoVendorTitle = vendorTtile;
            _vm.StyleInfoGenreTitle = genreTitle;
            _vm.StyleInfoSubGenreTitle = subGenreTitle;
            _vm.StyleInfoColorTitle = colorTitle;
            return true;
        }

        /// <summary>
        /// A selected style with an empty name fails here, so effects, vendor and tags are not
        /// refreshed.
        /// </summary>
        private bool UpdateStyleInfoStyleName(Style style)
        {
            var styleName = "";
            if (style != null)
            {
                if (string.IsNullOrEmpty(style.Name))
                {
                    return false;
                }
                styleName = style.Name;
            }
            _vm.StyleInfoStyleName = styleName;
            return true;
        }

        /// <summary>
        /// Shows the ids of the style's MIDI effects that are not bypassed, joined with ", ". For
        /// example, ids A and B give "A, B".
        /// </summary>
        private bool UpdateStyleInfoMidiEffect(Style style)
        {
            var expressions = "";
            if (style != null)
            {
                List<Effect> midiEffects = _vm.GetEffectsInStyle(style, VSStyleEffectType.Midi);
                if (midiEffects == null)
                {
                    return false;
                }

                // A null list here means some effect or its bypass check failed, and the whole
                // field update is aborted.
                List<Effect> notBypassedMidiEffects = GetNotBypassedEffects(midiEffects);
                if (notBypassedMidiEffects == null)
                {
                    return false;
                }

                foreach (var midiEffect in notBypassedMidiEffects)
                {
                    if (midiEffect == null)
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(midiEffect.Id))
                    {
                        return false;
                    }

                    // The separator goes only between entries, so a single effect shows just its
                    // id.
                    if (expressions != "")
                    {
                        expressions += (", ");
                    }
                    expressions += (midiEffect.Id);
                }
            }

            _vm.StyleInfoExpression = expressions;
            return true;
        }

        /// <summary>
        /// Same steps as the MIDI updater, but each audio effect is shown by the name that
        /// App.EffectEngine.CollectedEffectName returns for its id.
        /// </summary>
        private bool UpdateStyleInfoAudioEffect(Style style)
        {
            var audioEffects = "";
            if (style != null)
            {
                List<Effect> audioEffects_DSP = _vm.GetEffectsInStyle(style, VSStyleEffectType.Audio);
                if (audioEffects_DSP == null)
                {
                    return false;
                }

                List<Effect> notBypassedAudioEffects = GetNotBypassedEffects(audioEffects_DSP);
                if (notBypassedAudioEffects == null)
                {
                    return false;
                }

                foreach (var audioEffect in notBypassedAudioEffects)
                {
                    if (audioEffect == null)
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(audioEffect.Id))
                    {
                        return false;
                    }

                    // An id with no name found aborts the update, leaving the previous audio
                    // effect text.
                    var name = App.EffectEngine.CollectedEffectName(audioEffect.Id);
                    if (string.IsNullOrEmpty(name))
                    {
                        return false;
                    }

                    if (audioEffects != "")
                    {
                        audioEffects += (", ");
                    }
                    audioEffects += (name);
                }
            }

            _vm.StyleInfoAudioEffect = audioEffects;
            return true;
        }

        /// <summary>
        /// Keeps the input order. It returns null if the input or any element is null or any bypass
        /// check fails, and an empty list if every effect is bypassed.
        /// </summary>
        private List<Effect> GetNotBypassedEffects(List<Effect> effects)
        {
            if (effects == null)
            {
                return null;
            }

            var retList = new List<Effect>();
            foreach (var midiEffect in effects)
            {
                if (midiEffect == null)
                {
                    return null;
                }

                bool isBypassed = false;
                if (!CheckEffectBypassStatus(midiEffect, out isBypassed))
                {
                    return null;
                }

                if (!isBypassed)
                {
                    retList.Add(midiEffect);
                }
            }

            return retList;
        }

        /// <summary>
        /// Scans the parameters for the first one named "Bypass". It must be of Int type; a value
        /// of 1 means bypassed and any other value means active. With no such parameter the effect
        /// counts as active.
        /// </summary>
        private bool CheckEffectBypassStatus(Effect effect, out bool isBypassed)
        {
            isBypassed = false;
            if (effect == null)
            {
                return false;
            }

            ulong paramNum = effect.NumParameter;
            for (ulong paramIndex = 0; paramIndex < paramNum; paramIndex++)
            {
                // Each parameter before the bypass one must exist and have a name, or the check
                // fails; parameters after it are not read.
                var parameter = effect.Parameter(paramIndex);
                if (parameter == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(parameter.Name))
                {
                    return false;
                }

                if (parameter.Name == "Bypass")
                {
                    if (parameter.Type != VSStyleEffectParameterType.Int)
                    {
                        return false;
                    }

                    if (parameter.ValueInt != 1)
                    {
                        break;
                    }
                    isBypassed = true;
                    break;
                }
            }

            return true;
        }

        private bool UpdateStyleInfoVendorName(Style style)
        {
            var vendor = "";
            // The vendor is shown only for presets of type VSStyleType.System.
            if ((style != null) && (style.Type == VSStyleType.System) && !string.IsNullOrEmpty(style.Vendor))
            {
                vendor = style.Vendor;
            }
            // For a null style, another type, or an empty vendor, the field is set to an empty
            // string.
            _vm.StyleInfoVendorName = vendor;
            return true;
        }

        /// <summary>
        /// Joins the genres, sub genres and colors, each with ", ". For example, genres "a", "b"
        /// and "c" give "a, b, c".
        /// </summary>
        private bool UpdateStyleInfoTags(Style style)
        {
            string genreTag = "";
            string subGenreTag = "";
            string color = "";

            if (style != null)
            {
                var numGenre = style.NumGenre;
                for (ulong ii = 0; ii < numGenre; ii++)
                {
                    var genreStr = style.Genre(ii);
                    if (string.IsNullOrEmpty(genreStr))
                    {
                        return false;
                    }

                    // The last index gets no separator. With a count of 0 the loop body never
                    // runs, so numGenre - 1 is not reached for an unsigned 0.
                    if (ii == numGenre - 1)
                    {
                        genreTag += genreStr;
                    }
                    else
                    {
                        genreTag += genreStr + ", ";
                    }
                }

                var numSubGenre = style.NumSubGenre;
                for (ulong ii = 0; ii < numSubGenre; ii++)
                {
                    var subGenreStr = style.SubGenre(ii);
                    if (string.IsNullOrEmpty(subGenreStr))
                    {
                        return false;
                    }

                    if (ii == numSubGenre - 1)
                    {
                        subGenreTag += subGenreStr;
                    }
                    else
                    {
                        subGenreTag += subGenreStr + ", ";
                    }
                }

                var numSrcColor = style.NumColor;
                for (ulong ii = 0; ii < numSrcColor; ii++)
                {
                    var srcColor = style.Color(ii);
                    if (string.IsNullOrEmpty(srcColor))
                    {
                        return false;
                    }

                    if (ii == numSrcColor - 1)
                    {
                        color += srcColor;
                    }
                    else
                    {
                        color += srcColor + ", ";
                    }
                }
            }

            // The three tags are written only here, so an empty entry in any list leaves all three
            // fields unchanged.
            _vm.StyleInfoGenreTag = genreTag;
            _vm.StyleInfoSubGenreTag = subGenreTag;
            _vm.StyleInfoColorTag = color;
            return true;
        }
    }
}
