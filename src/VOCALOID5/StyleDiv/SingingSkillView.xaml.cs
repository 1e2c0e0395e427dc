/*
 * Keeps a singing-skill panel and the singing-skill MIDI effect of the active part in step, in
 * both directions. InitializeView clears and refills the panel from the effect, and UpdateView
 * refreshes single controls when one effect parameter changes. User actions such as slider
 * release, checkbox toggle and list selection write back to the effect through LuaManager lookups
 * and Transaction scopes. The search box and the genre list are two mutually exclusive filters
 * over the skill-name list. Two bool fields stop handlers from reacting to changes the code makes
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv {
    public partial class SingingSkillView : UserControl {
        /// <summary>
        /// Set just before code clears the search box or the genre selection, so the TextChanged or
        /// SelectionChanged handler raised by that change skips its filtering once and resets the
        /// flag.
        /// </summary>
        private bool _changedSearchMethod = false;
        /// <summary>
        /// Set after the user picks a skill from the list. UpdateView's name branch passes it on so
        /// the list selection is kept rather than cleared, then resets it.
        /// </summary>
        private bool _calledAfterSelectionChangeMethod = false;

        public SingingSkillView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// With exist false, the controls are disabled and cleared and nothing is loaded. With
        /// exist true, the controls are enabled, cleared, then filled in order: bypass, skill name,
        /// genre list, skill list, then both sliders. The first step that fails stops the chain, so
        /// later controls keep their cleared or old values.
        /// </summary>
        public void InitializeView(bool exist) {
            if (!this.SetPartsEnable(exist))
                return;
            if (!this.SetToUINull())
                return;
            if (exist) {
                WIVSMMidiEffect midiEffect = ((StyleViewModel)this.DataContext)?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.SingingSkill);
                if (midiEffect == null)
                    return;
                if (!this.SetToUIBypass(midiEffect))
                    return;
                if (!this.SetToUISingingSkillName(midiEffect, false))
                    return;
                if (!this.SetToUIGenreList())
                    return;
                if (!this.SetToUISkillList())
                    return;
                if (!this.SetToUISkillSlider(midiEffect))
                    return;
                this.SetToUIAmountSlider(midiEffect);
            } else {
                return;
            }
        }

        /// <summary>
        /// Handles a single changed effect value. It returns false unless the effect is the
        /// manager's singing-skill effect and the value has a non-empty name matching the Name,
        /// Skill or Amount parameter. A Name change refreshes the label and both sliders, while a
        /// Skill or Amount change refreshes only its slider.
        /// </summary>
        public bool UpdateView(WIVSMEffectManager effectManager, WIVSMMidiEffect midiEffect, WIVSMEffectValue effectValue) {
            bool flag1 = effectManager == null || midiEffect == null || effectValue == null;
            if (flag1)
                return false;
            bool flag2 = string.IsNullOrEmpty(midiEffect.Id);
            if (flag2)
                return false;
            // Drops notifications from any other MIDI effect in the same manager.
            bool flag3 = midiEffect.Id != effectManager.GetMidiEffectID(VSMMidiEffectType.SingingSkill);
            if (flag3)
                return false;
            string str = effectValue.Name;
            bool flag4 = string.IsNullOrEmpty(str);
            if (flag4)
                return false;
            bool flag5 = str == midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Name);
            if (flag5) {
                // Passing the flag keeps the list selection when the name change came from the
                // user's own pick. Otherwise a differing name clears the selection.
                if (!this.SetToUISingingSkillName(midiEffect, this._calledAfterSelectionChangeMethod))
                    return false;
                bool calledAfterSelectionChangeMethod = this._calledAfterSelectionChangeMethod;
                if (calledAfterSelectionChangeMethod)
                    this._calledAfterSelectionChangeMethod = false;
                if (!this.SetToUISkillSlider(midiEffect))
                    return false;
                if (!this.SetToUIAmountSlider(midiEffect))
                    return false;
            } else {
                bool flag6 = str == midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Skill);
                if (flag6) {
                    if (!this.SetToUISkillSlider(midiEffect))
                        return false;
                } else {
                    bool flag7 = str == midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Amount);
                    if (flag7) {
                        if (!this.SetToUIAmountSlider(midiEffect))
                            return false;
                    } else {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Commits only on mouse release, so dragging does not write every step. The cast
        /// truncates, so a value of 37.8 is written as 37. SetParameterInt skips the write if the
        /// value is unchanged.
        /// </summary>
        private void OnUserPreviewMouseUpSliderSkill(object sender, RoutedEventArgs e) {
            int parameter = (int)this.SkillSlider.Value;
            bool flag = !this.SetParameterInt(VSMSingingSkillParameterType.Skill, parameter);
            if (flag)
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
        }

        private void OnUserPreviewMouseUpSliderAmount(object sender, RoutedEventArgs e) {
            int parameter = (int)this.AmountSlider.Value;
            bool flag = !this.SetParameterInt(VSMSingingSkillParameterType.Amount, parameter);
            if (flag)
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
        }

        /// <summary>
        /// Clears the text search first (flagging the TextChanged it raises), then filters the
        /// skill list by the selected genres. When code cleared the selection, the flag is consumed
        /// instead and nothing is filtered.
        /// </summary>
        private void OnSelectionChangedGenreList(object sender, SelectionChangedEventArgs e) {
            if (this._changedSearchMethod) {
                this._changedSearchMethod = false;
            } else {
                this.ClearSearchByText();
                string str = (string)this.SingingSkillListBox.SelectedItem;
                this.SearchSingingSkillByGenre();
            }
        }

        /// <summary>
        /// Mirror of the genre handler: clears the genre selection first, then filters by text, so
        /// only one filter is ever active.
        /// </summary>
        private void OnTextChangedSearchBox(object sender, TextChangedEventArgs e) {
            if (this._changedSearchMethod) {
                this._changedSearchMethod = false;
            } else {
                this.ClearSearchByGenre();
                string str = (string)this.SingingSkillListBox.SelectedItem;
                this.SearchSingingSkillByText();
            }
        }

        /// <summary>
        /// Returns quietly on a null selection. That is what lets other methods clear the selection
        /// without a guard flag.
        /// </summary>
        private void OnSelectionChangedSingingSkillList(object sender, SelectionChangedEventArgs e) {
            if (this.SingingSkillListBox?.SelectedItem == null)
                return;
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            WIVSMMidiEffect midiEffect = dataContext?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.SingingSkill);
            if (midiEffect == null)
                return;
            LuaManager luaManager = App.LuaManager;
            if (luaManager == null)
                return;
            string str1 = (string)this.SingingSkillListBox.SelectedItem;
            if (string.IsNullOrEmpty(str1))
                return;
            // The list shows display names, but the effect stores a GUID. An empty lookup result
            // leaves the effect untouched.
            string guid = luaManager.GetGuidBySingingSkillName(str1);
            if (string.IsNullOrEmpty(guid))
                return;
            // The name, the Lua script path and the execution timing are set inside one
            // transaction. Each step's outcome is recorded on transaction.Result, and the first
            // failure throws.
            using (Transaction transaction = new Transaction(dataContext.Sequence, true)) {
                transaction.Result = this.SetParameterStr(VSMSingingSkillParameterType.Name, guid);
                if (!transaction.Result)
                    throw new ApplicationException("VSMへのパラメータ設定に失敗");
                transaction.Result = luaManager.SetScriptFilePathToMidiEffectSingingSkill(midiEffect);
                if (!transaction.Result)
                    throw new ApplicationException("スクリプト(Lua)ファイルパスの設定に失敗");
                transaction.Result = luaManager.SetTimingToMidiEffectSingingSkill(midiEffect);
                if (!transaction.Result)
                    throw new ApplicationException("実行タイミングの設定に失敗");
            }
            this._calledAfterSelectionChangeMethod = true;
        }

        /// <summary>
        /// The checkbox means "active": checked writes IsBypassed false and unchecked writes true,
        /// matching SetToUIBypass.
        /// </summary>
        private void OnCheckedxCheckBox(object sender, RoutedEventArgs e) {
            bool flag = !this.SetBypass(false);
            if (flag)
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
        }

        private void OnUncheckedxCheckBox(object sender, RoutedEventArgs e) {
            bool flag = !this.SetBypass(true);
            if (flag)
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
        }

        /// <summary>
        /// Reverses the genre list in place and refreshes the ListBox. Because lists are loaded in
        /// ascending case-insensitive order, each click flips between ascending and descending.
        /// </summary>
        private void OnClickGenreToggleButton(object sender, RoutedEventArgs e) {
            StyleViewModel dataContext = this.DataContext as StyleViewModel;
            if (dataContext == null)
                return;
            dataContext.SingingSkillGenreList.Reverse();
            this.GenreListBox.Items.Refresh();
        }

        private void OnClickSingingSkillToggleButton(object sender, RoutedEventArgs e) {
            StyleViewModel dataContext = this.DataContext as StyleViewModel;
            if (dataContext == null)
                return;
            dataContext.SingingSkillNameList.Reverse();
            this.SingingSkillListBox.Items.Refresh();
        }

        /// <summary>
        /// Always returns true. The bool return only lets InitializeView chain it with the other
        /// steps.
        /// </summary>
        private bool SetPartsEnable(bool enable) {
            this.SearchBox.IsEnabled = enable;
            this.GenreListBox.IsEnabled = enable;
            this.SingingSkillListBox.IsEnabled = enable;
            this.SkillSlider.IsEnabled = enable;
            this.AmountSlider.IsEnabled = enable;
            return true;
        }

        /// <summary>
        /// Resets the search text, both selections, both backing lists and the name label. It
        /// returns false if the search text is null, the view model is missing or the genre or
        /// skill ListBox is null.
        /// </summary>
        private bool SetToUINull() {
            if (this.SearchBox.Text == null)
                return false;
            // Clearing a non-empty box raises TextChanged, so the flag is set first to stop that
            // handler from clearing the genre selection and filtering.
            if (this.SearchBox.Text != "") {
                this._changedSearchMethod = true;
                this.SearchBox.Text = "";
            }

            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            StyleViewModel viewModel = dataContext;
            if (viewModel == null)
                return false;
            if (this.GenreListBox == null)
                return false;
            if (this.GenreListBox.SelectedItem != null) {
                this._changedSearchMethod = true;
                this.GenreListBox.SelectedItem = (object)null;
            }

            viewModel.SingingSkillGenreList.Clear();
            if (this.SingingSkillListBox == null)
                return false;
            // No flag is needed here, because the skill-list handler returns at once on a null
            // selection.
            if (this.SingingSkillListBox.SelectedItem != null)
                this.SingingSkillListBox.SelectedItem = (object)null;
            viewModel.SingingSkillNameList.Clear();
            this.SingingSkillName.Text = "";
            return true;
        }

        /// <summary>
        /// Reads the GUID stored in the Name parameter, maps it to a display name through
        /// LuaManager, and shows it. It returns false if the read fails or no name is found.
        /// </summary>
        private bool SetToUISingingSkillName(WIVSMMidiEffect midiEffect, bool calledAfterSelectionChangedMethod) {
            if (midiEffect == null)
                return false;
            string parameter = (string)null;
            bool flag = !midiEffect.GetParameterString(midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Name), out parameter);
            if (flag)
                return false;
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            LuaManager luaManager = App.LuaManager;
            if (luaManager == null)
                return false;
            string skillName = luaManager.GetSingingSkillNameByGuid(parameter);
            if (string.IsNullOrEmpty(skillName))
                return false;
            // When the effect changed from elsewhere (undo or load, for example) and the shown
            // name differs, the list selection is cleared so it does not point at a skill the
            // effect no longer uses.
            if (!calledAfterSelectionChangedMethod && this.SingingSkillName.Text != skillName && this.SingingSkillListBox.SelectedItem != null)
                this.SingingSkillListBox.SelectedItem = (object)null;
            this.SingingSkillName.Text = skillName;
            return true;
        }

        /// <summary>
        /// Replaces the view model's genre list with a freshly sorted copy from GetAllGenres. It
        /// returns false if either source is missing.
        /// </summary>
        private bool SetToUIGenreList() {
            List<string> genreTags = this.GetAllGenres();
            if (genreTags == null)
                return false;
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            StyleViewModel viewModel = dataContext;
            if (viewModel == null)
                return false;
            viewModel.SingingSkillGenreList.Clear();
            // Assigns a new list reference rather than filling the existing one.
            viewModel.SingingSkillGenreList = genreTags;
            return true;
        }

        private bool SetToUISkillList() {
            List<string> singingSkillList = this.GetAllSingingSkillNames();
            if (singingSkillList == null)
                return false;
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            StyleViewModel viewModel = dataContext;
            if (viewModel == null)
                return false;
            viewModel.SingingSkillNameList.Clear();
            viewModel.SingingSkillNameList = singingSkillList;
            return true;
        }

        /// <summary>
        /// Reads the Skill integer from the effect and shows it as the slider's double value.
        /// </summary>
        private bool SetToUISkillSlider(WIVSMMidiEffect midiEffect) {
            if (midiEffect == null)
                return false;
            int parameter = 0;
            bool flag = !midiEffect.GetParameterInt(midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Skill), out parameter);
            if (flag)
                return false;
            this.SkillSlider.Value = (double)parameter;
            return true;
        }

        private bool SetToUIAmountSlider(WIVSMMidiEffect midiEffect) {
            if (midiEffect == null)
                return false;
            int parameter = 0;
            bool flag = !midiEffect.GetParameterInt(midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Amount), out parameter);
            if (flag)
                return false;
            this.AmountSlider.Value = (double)parameter;
            return true;
        }

        private bool SetToUIBypass(WIVSMMidiEffect midiEffect) {
            if (midiEffect == null)
                return false;
            // Inverted on purpose: checked means the effect is running, not bypassed.
            this.xCheckBox.IsChecked = new bool?(!midiEffect.IsBypassed);
            return true;
        }

        /// <summary>
        /// Returns null when there is no LuaManager or no genre tags. Otherwise it sorts the
        /// returned list in place, case-insensitively by ordinal value.
        /// </summary>
        private List<string> GetAllGenres() {
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            LuaManager luaManager = App.LuaManager;
            if (luaManager == null)
                return null;
            List<string> genreTags = luaManager.GetGenreTags();
            if (genreTags == null)
                return null;
            genreTags.Sort((IComparer<string>)StringComparer.OrdinalIgnoreCase);
            return genreTags;
        }

        private List<string> GetAllSingingSkillNames() {
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            LuaManager luaManager = App.LuaManager;
            if (luaManager == null)
                return null;
            List<string> singingSkillNames = luaManager.GetSingingSkillNames();
            if (singingSkillNames == null)
                return null;
            singingSkillNames.Sort((IComparer<string>)StringComparer.OrdinalIgnoreCase);
            return singingSkillNames;
        }

        /// <summary>
        /// Writes a string parameter only when it differs from the current value. It returns false
        /// when the effect is missing, the read fails, or the current value is empty.
        /// </summary>
        private bool SetParameterStr(VSMSingingSkillParameterType type, string parameter) {
            WIVSMMidiEffect midiEffect = ((StyleViewModel)this.DataContext)?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.SingingSkill);
            if (midiEffect == null)
                return false;
            string parameter1 = (string)null;
            bool flag1 = !midiEffect.GetParameterString(midiEffect.GetParameterNameSingingSkill(type), out parameter1);
            if (flag1)
                return false;
            bool flag2 = string.IsNullOrEmpty(parameter1);
            if (flag2)
                return false;
            // An identical value counts as success without calling SetParameterString.
            bool flag3 = parameter1 == parameter;
            return flag3 || midiEffect.SetParameterString(midiEffect.GetParameterNameSingingSkill(type), parameter);
        }

        /// <summary>
        /// Reads the current integer first. When the new value equals it, no transaction is opened
        /// and true is returned.
        /// </summary>
        private bool SetParameterInt(VSMSingingSkillParameterType type, int parameter) {
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            WIVSMMidiEffect midiEffect = dataContext?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.SingingSkill);
            if (midiEffect == null)
                return false;
            int parameter1 = 0;
            bool flag1 = !midiEffect.GetParameterInt(midiEffect.GetParameterNameSingingSkill(type), out parameter1);
            if (flag1)
                return false;
            bool flag2 = parameter1 != parameter;
            if (flag2) {
                using (Transaction transaction = new Transaction(dataContext.Sequence, true)) {
                    transaction.Result = midiEffect.SetParameterInt(midiEffect.GetParameterNameSingingSkill(type), parameter);
                    // A failed write returns false from inside the using block, so the transaction
                    // is still disposed with Result false.
                    if (!transaction.Result)
                        return false;
                }
            }
            return true;
        }

        private bool SetBypass(bool isBypassed) {
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            WIVSMMidiEffect midiEffect = dataContext?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.SingingSkill);
            if (midiEffect == null)
                return false;
            // Opens a transaction only when the bypass state actually changes.
            bool flag = midiEffect.IsBypassed != isBypassed;
            if (flag) {
                using (Transaction transaction = new Transaction(dataContext.Sequence, true))
                    midiEffect.IsBypassed = isBypassed;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when the box is already empty, so no TextChanged is raised and the flag is
        /// not left set.
        /// </summary>
        private void ClearSearchByText() {
            if (this.SearchBox.Text == null || this.SearchBox.Text == "")
                return;
            this._changedSearchMethod = true;
            this.SearchBox.Text = "";
        }

        /// <summary>
        /// Same rule for the genre list: the flag is set only when there is a selection whose
        /// clearing will raise SelectionChanged.
        /// </summary>
        private void ClearSearchByGenre() {
            if (this.GenreListBox.SelectedItems == null || this.GenreListBox.SelectedItems.Count == 0)
                return;
            this._changedSearchMethod = true;
            this.GenreListBox.SelectedItems.Clear();
        }

        /// <summary>
        /// Filters the full sorted name list by the search text and publishes the result. Every
        /// space-separated word must appear as a case-insensitive substring. For example, "soft
        /// vib" keeps a name containing both "soft" and "vib".
        /// </summary>
        private bool SearchSingingSkillByText() {
            List<string> singingSkillNames = this.GetAllSingingSkillNames();
            if (singingSkillNames == null)
                return false;
            string text = this.SearchBox.Text;
            if (text == null)
                return false;
            string lower = text.ToLower();
            // Full-width (ideographic) spaces are turned into ASCII spaces so that text typed with
            // either kind splits the same way.
            string str1 = lower.Replace("　", " ");
            string str2 = str1.Trim();
            // Empty text trims to "", which splits into one empty word. Contains("") is always
            // true, so the whole list is kept. Runs of spaces also yield empty words, which remove
            // nothing.
            foreach (string str3 in str2.Split(' '))
            {
                // Iterates backwards so RemoveAt does not shift the items still to be checked.
                for (int index = singingSkillNames.Count - 1; index >= 0; --index)
                {
                    if (!singingSkillNames[index].ToLower().Contains(str3))
                        singingSkillNames.RemoveAt(index);
                }
            }
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            StyleViewModel viewModel = dataContext;
            if (viewModel == null)
                return false;
            viewModel.SingingSkillNameList.Clear();
            viewModel.SingingSkillNameList = singingSkillNames;
            return true;
        }

        /// <summary>
        /// Starts from every skill name and, for each selected genre, removes names that lack that
        /// tag. Only names carrying all selected genres remain. With no genre selected, nothing is
        /// removed and the full list is shown.
        /// </summary>
        private bool SearchSingingSkillByGenre() {
            List<string> singingSkillNames = this.GetAllSingingSkillNames();
            if (singingSkillNames == null)
                return false;
            StyleViewModel dataContext = (StyleViewModel)this.DataContext;
            LuaManager luaManager = App.LuaManager;
            if (luaManager == null)
                return false;
            for (int index1 = 0; index1 < this.GenreListBox.SelectedItems.Count; ++index1)
            {
                for (int index2 = singingSkillNames.Count - 1; 0 <= index2; --index2)
                {
                    string str = singingSkillNames[index2];
                    // Any empty name, empty genre or failed tag lookup returns false before the
                    // view model is updated, so the list on screen is left as it was.
                    if (string.IsNullOrEmpty(str))
                        return false;
                    string parameter = this.GenreListBox.SelectedItems[index1].ToString();
                    if (string.IsNullOrEmpty(parameter))
                        return false;
                    bool hasSelectedTag = false;
                    // The LuaManager method is called under its own spelling. A false return means
                    // the lookup failed, and hasSelectedTag then carries the answer for this name
                    // and genre.
                    if (!luaManager.HasSelectedGanreTag(str, parameter, out hasSelectedTag))
                        return false;
                    if (!hasSelectedTag)
                        singingSkillNames.RemoveAt(index2);
                }
            }
            // Publishes the filtered list by replacing the view model's reference, as the text
            // search does.
            dataContext.SingingSkillNameList.Clear();
            dataContext.SingingSkillNameList = singingSkillNames;
            return true;
        }
    }
}
