#region using

using System.Windows;
using System.Windows.Controls;

using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VOCALOID5.Controls;

#endregion

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public partial class StyleDivision : UserControl
    {
        #region イベントハンドラ

        public StyleDivision()
        {
            InitializeComponent();
            // Joined here rather than when the tab is first shown, so the part effect view hears
            // the update observer that the main view model announces at start.
            _vm.UpdateAudioEffect += xStyleCustomize.xAudioEffectView._vm.UpdateAudioEffect;
            xStyleCustomize.xAudioEffectView._vm.NotifyResponse = NotifyResponseType.MidiPart;
        }

        /// <summary>
        /// スタイルビューの表示状態が切り替わった時に発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnStyleDivisionIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Leaving this view clears the search list selection, so a stale choice is not kept
            // when the view is shown again.
            if (!xStyleDivision.IsVisible)
            {
                // "スタイル検索/変換"ビューから別のビューに表示を切り替えた時

                // "スタイル検索/変換"ビューで選択したスタイル名をDisableDragSelectListBoxのSelectedItemで解除する
                if (null == xStyleSearch?.StyleListBox)
                    return;
                if (xStyleSearch.StyleListBox.SelectedItem != null)
                {
                    xStyleSearch.StyleListBox.SelectedItem = null;
                }
            }
        }
        #endregion
    }
}
