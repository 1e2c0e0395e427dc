/*
 * Drives the style-customize panel. On first load it takes a StyleViewModel from DataContext,
 * subscribes to its view-update event, and fills the style-name drop-down and the Expression child
 * view. UpdateView then dispatches on the notification flag. It refills the preset list after a
 * save or delete, and it reacts to track removal, singer or style-name changes, effect value edits
 * and bypass toggles that concern the active part. Picking a name in the drop-down writes that
 * style into the view model through SetStyleData. The _isViewInitialized flag is shared between
 * code that clears the drop-down's selection itself and OnChangedStyleName, so that the selection
 * change raised by such a clearing is skipped instead of being applied as a user pick.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;

using Style = Ralleria.VOCALOID.VSStyle.Style;

#endregion

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public partial class StyleCustomize : UserControl
    {
        #region プロパティ

        /// <summary>
        /// スタイルカスタマイズ部分のビューモデルクラス
        /// </summary>
        private StyleViewModel _vm = null;

        /// <summary>
        /// スタイルカスタマイズ部分の表示が初期化中かどうかのフラグ
        /// </summary>
        private bool _isViewInitialized = false;

        #endregion

        #region イベントハンドラ

        public StyleCustomize()
        {
            InitializeComponent();

            // DataContext is read in the Loaded handler instead of here. The handler detaches
            // itself, so the subscription and first fill run once per control.
            Loaded += new RoutedEventHandler(OnStyleCustomizeLoaded);
        }

        /// <summary>
        /// スタイルカスタマイズビューを読みこんだ時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnStyleCustomizeLoaded(object sender, RoutedEventArgs args)
        {
            // _vm is used below without a null check, so DataContext must already be a
            // StyleViewModel when the control loads.
            _vm = this.DataContext as StyleViewModel;
            _vm.UpdateViewEvent += UpdateView;
            // The tab's content is loaded only when it is first shown, after the part was chosen.
            UpdateViewInitializeStyleCustomizeView();

            // Without this, each later Loaded (raised again when the control is put back into the
            // visual tree) would add another UpdateView subscription.
            Loaded -= OnStyleCustomizeLoaded;
        }

        /// <summary>
        /// スタイルカスタマイズビューを見るかどうかを切り替える時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsVisibleChangedStyleCustomize(object sender,
                                                    DependencyPropertyChangedEventArgs e)
        {
            // Both branches need the main window, so nothing happens when it is missing or not a
            // MainWindow.
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            if (null == mainWindow)
                return;

            // Showing this view clears the search list's selection and calls
            // SetStyleViewMinHeight(true); hiding it clears the drop-down's selection and calls
            // SetStyleViewMinHeight(false).
            if (IsVisible)
            {
                // スタイルカスタマイズビューに表示を切り替えた時、
                // スタイル検索ビューのDisableDragSelectListBoxのSelectedItemを初期化する
                if (null == mainWindow?.xStyleDiv?.xStyleSearch?.StyleListBox)
                    return;

                DisableDragSelectListBox targetListBox = mainWindow.xStyleDiv.xStyleSearch.StyleListBox;
                if (null == targetListBox)
                    return;

                if (targetListBox.SelectedItem != null)
                {
                    targetListBox.SelectedItem = null;
                }

                mainWindow.SetStyleViewMinHeight(true);
            }
            else if (!IsVisible)
            {
                // スタイルカスタマイズビューから別ビューに表示を切り替えた時、
                // スタイル名プルダウンリストで選択されたスタイル名を解除する
                if (StyleNamePullDownList.SelectedItem != null)
                {
                    // The SelectionChanged raised here reaches OnChangedStyleName with a null
                    // item, which returns before touching the view model.
                    StyleNamePullDownList.SelectedItem = null;
                }

                mainWindow.SetStyleViewMinHeight(false);
            }
        }

        /// <summary>
        /// スタイル名の選択が変更した時に行われるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnChangedStyleName(object sender, SelectionChangedEventArgs args)
        {
            if (null == StyleNamePullDownList)
                return;

            Style _selectedStyle = (Style)StyleNamePullDownList.SelectedItem;

            // A true flag means InitializeStyleNamePullDownList or UpdateStyleNamePullDownList
            // just set SelectedIndex to -1. The flag is reset and this one change is swallowed, so
            // the part's style is not overwritten.
            if (_isViewInitialized)
            {
                _isViewInitialized = false;
                return;
            }

            if (_selectedStyle == null)
                return;

            // A false result from SetStyleData surfaces as an ApplicationException thrown out of
            // the selection handler.
            if (false == _vm.SetStyleData(_selectedStyle))
            {
                throw new System.ApplicationException("スタイルデータ書き替えに失敗");
            }
        }

        /// <summary>
        /// ビュー更新通知を受信したときのイベント
        /// <para> ※引数のobserverには、通知したオブジェクトが格納されていますので
        /// 必要なものはキャストして使用してください。 </para>
        /// <para> ※引数のaddition には、event 引数に付け足したい何らかの値や
        /// インスタンスが格納されていますので、
        /// 使いたい型にキャストして使用してください。</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="typeFlags">通知タイプ</param>
        /// <param name="observer">オブザーバー</param>
        /// <param name="addition">付加情報</param>
        private void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        {
            // None and ActivePart need no handling; any flag not listed in the switch falls to
            // default and is ignored as well.
            if (typeFlags == UpdateViewTypeFlag.None)
                return;

            if (typeFlags == UpdateViewTypeFlag.ActivePart)
                return;

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.InitializeStyleCustomizeView:
                    UpdateViewInitializeStyleCustomizeView();
                    break;

                case UpdateViewTypeFlag.SaveStyle:
                    UpdateViewSaveStyle();
                    break;

                case UpdateViewTypeFlag.DeleteStyle:
                    UpdateViewDeleteStyle();
                    break;

                case UpdateViewTypeFlag.ObserveNotifyEvent:
                    // observer is dereferenced without a check, so senders of ObserveNotifyEvent
                    // must pass it. Its ObjectsType picks which branch reads observer.Objects.
                    if (observer.ObjectsType == typeof(WIVSMMidiTrack))
                    {
                        // The relevant track is the active part's parent. If it is among the
                        // removed tracks, the view model's active part is refreshed and the scan
                        // stops.
                        WIVSMMidiTrack track = _vm?.ActivePart?.Parent;
                        if (null == track)
                        {
                            break;
                        }
                        if (observer.NotifyType == VSMNotifyType.DidRemove)
                        {
                            foreach (var target in observer.Objects)
                            {
                                var removedTrack = target as WIVSMMidiTrack;
                                if (removedTrack != null && removedTrack.Equals(track))
                                {
                                    _vm.UpdateActiveMidiPart();
                                    break;
                                }
                            }
                        }
                    }
                    else if (observer.ObjectsType == typeof(WIVSMMidiPart))
                    {
                        if (_vm?.ActivePart == null)
                        {
                            break;
                        }

                        foreach (var target in observer.Objects)
                        {
                            var midiPart = target as WIVSMMidiPart;

                            // Only a notification that includes the active part matters. Singer
                            // and style-name updates return from the whole handler after their
                            // refresh, and any other notify type just ends the scan.
                            if (midiPart != null && _vm.ActivePart.Equals(midiPart))
                            {
                                if (observer.NotifyType == VSMNotifyType.DidUpdateSinger)
                                {
                                    if (false == UpdateViewSingerChanged())
                                        return;
                                    return;
                                }
                                else if (observer.NotifyType == VSMNotifyType.DidUpdateStyleName)
                                {
                                    if (false == UpdateViewStyleNameChanged())
                                        return;
                                    return;
                                }
                                break;
                            }
                        }
                    }
                    else if (observer.ObjectsType == typeof(WIVSMEffectValue))
                    {
                        foreach (var target in observer.Objects)
                        {
                            var effectValue = target as WIVSMEffectValue;
                            // The loop stops at the first value with no parent or a non-MIDI
                            // parent, so later values in the same notification are not handled.
                            // Each MIDI value with DidUpdateValue refreshes the Expression view,
                            // and a failed refresh ends the handler.
                            if (effectValue?.Parent == null)
                                break;

                            if (effectValue.Parent.Type != VSMEffectType.Midi)
                            {
                                break;
                            }

                            var targetEffect = effectValue.Parent as WIVSMMidiEffect;
                            if (targetEffect == null)
                                return;

                            if (observer.NotifyType == VSMNotifyType.DidUpdateValue)
                            {
                                if (false == UpdateViewEffectValueChanged(targetEffect, effectValue))
                                    return;
                            }
                        }
                    }
                    else if (observer.ObjectsType == typeof(WIVSMMidiEffect))
                    {
                        // A bypass toggle rebuilds the Expression view, passing true only when
                        // exactly one part is selected. For example, 1 selected part gives
                        // InitializeView(true), and 0 or 3 give InitializeView(false).
                        if (observer.NotifyType == VSMNotifyType.DidUpdateEffectBypass)
                        {
                            if (null != _vm?.ActivePart)
                            {
                                List<WIVSMMidiPart> selectedMidiParts = _vm.Sequence?.SelectedMidiParts;
                                if (null == selectedMidiParts)
                                    return;

                                if (1 == selectedMidiParts.Count)
                                {
                                    Expression.InitializeView(true);
                                }
                                else
                                {
                                    Expression.InitializeView(false);
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// スタイルカスタマイズ部分の表示を初期化する時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewInitializeStyleCustomizeView()
        {
            // Each step returns false at its first failure and leaves the later controls
            // unchanged. Without a selection list nothing at all is touched.
            List<WIVSMMidiPart> selectedMidiParts = _vm.Sequence?.SelectedMidiParts;
            if (null == selectedMidiParts)
                return false;

            // The list is cleared and refilled in place instead of being replaced, so anything
            // holding this list object sees the new presets.
            _vm.StyleCustomizePresetList.Clear();
            _vm.StyleCustomizePresetList.AddRange(_vm.GetAllStylePresetList());
            if (null == _vm.StyleCustomizePresetList)
                return false;

            // The drop-down is enabled only when there is an active part.
            if (false == InitializeStyleNamePullDownList(_vm.ActivePart != null))
            {
                return false;
            }

            if (false == Expression.InitializeView(selectedMidiParts.Count == 1))
            {
                return false;
            }

            // Saving is offered only for a single selected part. With zero or several selected,
            // the button is disabled.
            SaveButton.IsEnabled = (selectedMidiParts.Count == 1) ? true : false;

            return true;
        }

        /// <summary>
        /// スタイルを保存した時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewSaveStyle()
        {
            // Same refill as on initialize; Items.Refresh then rebuilds the drop-down items from
            // the refilled list.
            _vm.StyleCustomizePresetList.Clear();
            _vm.StyleCustomizePresetList.AddRange(_vm.GetAllStylePresetList());
            if (null == _vm.StyleCustomizePresetList)
                return false;

            StyleNamePullDownList.Items.Refresh(); // 更新の都合でここで構築し直し
            return true;
        }

        /// <summary>
        /// スタイルを削除した時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewDeleteStyle()
        {
            // Does the same as UpdateViewSaveStyle, for the DeleteStyle flag.
            _vm.StyleCustomizePresetList.Clear();
            _vm.StyleCustomizePresetList.AddRange(_vm.GetAllStylePresetList());
            if (null == _vm.StyleCustomizePresetList)
                return false;

            StyleNamePullDownList.Items.Refresh(); // 更新の都合でここで構築し直し
            return true;
        }

        /// <summary>
        /// シンガーが変更された時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewSingerChanged()
        {
            if (null == _vm?.ActivePart)
                return false;

            List<WIVSMMidiPart> selectedMidiParts = _vm.Sequence?.SelectedMidiParts;
            if (null == selectedMidiParts)
                return false;

            // With zero or several parts selected there is nothing to push to the effects, and
            // this still counts as success.
            if (selectedMidiParts.Count != 1)
                return true;

            if (false == Expression.UpdateSingerToMidiEffects())
                return false;

            return true;
        }

        /// <summary>
        /// スタイル名が変更された時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewStyleNameChanged()
        {
            // The drop-down is synced first. If the part has no style name this returns false and
            // the Expression view is left as it was.
            if (false == UpdateStyleNamePullDownList())
                return false;

            if (null == _vm?.ActivePart)
                return false;

            List<WIVSMMidiPart> selectedMidiParts = _vm.Sequence?.SelectedMidiParts;
            if (null == selectedMidiParts)
                return false;

            if (false == Expression.InitializeView(selectedMidiParts.Count == 1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// エフェクト値が変更された時のイベント
        /// </summary>
        /// <returns></returns>
        private bool UpdateViewEffectValueChanged(WIVSMMidiEffect midiEffect, WIVSMEffectValue effectValue)
        {
            if (midiEffect == null || effectValue == null)
                return false;

            if (null == _vm?.ActivePart || null == _vm?.Sequence)
                return false;

            List<WIVSMMidiPart> selectedMidiParts = _vm.Sequence.SelectedMidiParts;
            if (null == selectedMidiParts)
                return false;

            // Unlike the singer case, several selected parts count as failure here. The false
            // result makes UpdateView skip the remaining values of that notification.
            if (selectedMidiParts.Count != 1)
                return false;

            if (false == Expression.UpdateView(midiEffect, effectValue))
                return false;

            return true;
        }

        /// <summary>
        /// スタイルネーム一覧の表示を初期化する
        /// </summary>
        /// <param name="hasActivePart"></param>
        /// <returns></returns>
        private bool InitializeStyleNamePullDownList(bool hasActivePart)
        {
            StyleNamePullDownList.IsEnabled = hasActivePart;

            // Without an active part, any selection is cleared under the flag so the resulting
            // SelectionChanged is not taken as a pick. When SelectedIndex is already -1 no event
            // would fire, so the flag stays unset; otherwise it would swallow the next real pick.
            if (hasActivePart)
            {
                if (false == UpdateStyleNamePullDownList())
                {
                    return false;
                }
            }
            else if (StyleNamePullDownList.SelectedIndex != -1)
            {
                _isViewInitialized = true;
                StyleNamePullDownList.SelectedIndex = -1;
                StyleNamePullDownList.Items.Refresh(); // 更新の都合でここで構築し直し
            }

            return true;
        }

        /// <summary>
        /// スタイルネーム一覧を更新する
        /// </summary>
        /// <returns></returns>
        private bool UpdateStyleNamePullDownList()
        {
            if (_vm?.ActivePart == null)
                return false;

            // An active part without a style name is a failure, and the drop-down is not
            // refreshed.
            string styleName = _vm.ActivePart.StyleName;
            if (string.IsNullOrEmpty(styleName))
                return false;

            // 差分チェック
            Style selectedStyle = (Style)StyleNamePullDownList.SelectedItem;
            // The selection is compared with the part's StyleName. If "A" is selected while the
            // part holds "B", the selection is cleared under the flag so nothing is written back.
            // A match or an empty selection is kept, and the items are refreshed either way.
            if (selectedStyle != null)
            {
                if (string.IsNullOrEmpty(selectedStyle.Name))
                    return false;

                if (selectedStyle.Name != styleName)
                {
                    _isViewInitialized = true;
                    StyleNamePullDownList.SelectedIndex = -1;
                }
            }

            StyleNamePullDownList.Items.Refresh(); // 更新の都合でここで構築し直し

            return true;
        }

        #endregion
    }
}
