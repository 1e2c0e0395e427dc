/*
 * Shows a popup of effect buttons from which the user picks effects to add. The constructor marks
 * every type in the passed list as ADDED in EffectStatusList and hides that type's button, so an
 * effect can't be picked twice. Toggling a visible button switches its slot between SELECTED and
 * NULL. OK sets the view model's flags only when at least one slot is SELECTED, and Cancel only
 * clears IsCheckedPlusButton. EffectStatusList is the shared state that all handlers read and
 * write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public partial class AddEffectsPopupDisp : UserControl
    {
        /// <summary>
        /// Each slot is indexed by an effect type cast to int, so an enum value of 11 or more would
        /// throw when used as an index.
        /// </summary>
        public AddEffectListStatus[] EffectStatusList { get; set; } = new AddEffectListStatus[11];
        public AddEffectsPopupDisp(List<WEffectController.Type> typeList)
        {
            InitializeComponent();

            // The list is reset first so that only the types passed in end up marked ADDED.
            for (int i = 0; (i < this.EffectStatusList.Length); i++)
            {
                this.EffectStatusList[i] = AddEffectListStatus.NULL;
            }

            for (int i = 0; i < typeList.Count; i++)
            {
                // A type that appears twice in the list just writes ADDED again.
                this.EffectStatusList.SetValue(AddEffectListStatus.ADDED, (int)(typeList[i]));
            }

            // The handlers read each button's effect type back from its DataContext, so every
            // button needs a type here.
            AD_AutoPan.DataContext = WEffectController.Type.AUTOPAN;
            AD_Chorus.DataContext = WEffectController.Type.CHORUS;
            AD_Comp.DataContext = WEffectController.Type.COMP;
            AD_DeEsser.DataContext = WEffectController.Type.DEESSER;
            AD_Delay.DataContext = WEffectController.Type.DELAY;
            AD_Dist.DataContext = WEffectController.Type.DISTORTION;
            AD_EQ.DataContext = WEffectController.Type.EQ;
            AD_Gain.DataContext = WEffectController.Type.GAIN;
            AD_Phaser.DataContext = WEffectController.Type.PHASER;
            AD_Reverb.DataContext = WEffectController.Type.REVERB;
            AD_Tremoro.DataContext = WEffectController.Type.TREMOLO;

            // Only PushToggleButtons that are direct children of AddEffectPanel are checked, and
            // any of them left without a type makes the constructor throw.
            foreach (var pToggleButton in AddEffectPanel.Children.OfType<PushToggleButton>())
            {
                if (pToggleButton.DataContext == null)
                {
                    throw new ApplicationException("エフェクト種類が設定されていない");
                }
                else
                {
                    var effType = (WEffectController.Type)(pToggleButton?.DataContext);
                    pToggleButton.Visibility = this.EffectStatusList[(int)effType] == AddEffectListStatus.ADDED ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked, so the slot follows IsChecked: SELECTED when
        /// checked, NULL otherwise.
        /// </summary>
        private void OnCheckedAddEffectButton(object sender, RoutedEventArgs args)
        {
            var effectButton = sender as PushToggleButton;
            // A sender that is not a PushToggleButton becomes null here and throws as well.
            if (effectButton?.DataContext == null)
            {
                throw new ApplicationException("違うボタンのイベントかエフェクト種類が設定されていない");
            }
            else
            {
                var effType = (WEffectController.Type)(effectButton?.DataContext);
                // A hidden ADDED button should never raise this event, so reaching this branch
                // means the state is inconsistent.
                if (this.EffectStatusList[(int)effType] == AddEffectListStatus.ADDED)
                {
                    throw new ApplicationException("エフェクトが既に追加されている");
                }
                this.EffectStatusList[(int)effType] = effectButton.IsChecked == true ? AddEffectListStatus.SELECTED : AddEffectListStatus.NULL;
            }
        }

        private void OnClickedOKButton(object sender, RoutedEventArgs args)
        {
            var isSelectedAnyEffect = false;
            // The scan stops at the first SELECTED slot, because one selection is enough to
            // accept.
            for (int i = 0; i < this.EffectStatusList.Length; i++)
            {
                if (this.EffectStatusList[i] == AddEffectListStatus.SELECTED)
                {
                    isSelectedAnyEffect = true;
                    break;
                }
            }
            if (isSelectedAnyEffect == false)
            {
                return; // なにも選択されていないのでOKと結果を返さなくてもいい
            }

            // Without an AudioEffectViewModel as DataContext, OK does nothing.
            if (!(this.DataContext is AudioEffectViewModel audioEffectViewModelContext))
            {
                return;
            }
            audioEffectViewModelContext.IsSelectedOKButton = true;
            audioEffectViewModelContext.IsCheckedPlusButton = false;
        }

        private void OnClickedCancelButton(object sender, RoutedEventArgs args)
        {
            if (!(this.DataContext is AudioEffectViewModel audioEffectViewModelContext))
            {
                return;
            }
            audioEffectViewModelContext.IsCheckedPlusButton = false;
        }
    }
}
