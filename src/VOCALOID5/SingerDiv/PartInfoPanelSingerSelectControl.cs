/*
 * Keeps the singer, style and part name of the active part current in a part-info panel, working
 * from the update event of the SingerViewModel it finds as DataContext. On its first Loaded event
 * the control subscribes to that event, runs one full rebuild and then unhooks its own Loaded
 * handler. After that, each update flag leads to one of three things: a full re-initialization, a
 * refresh of the active part's singer or style, or, for targeted notices, a refresh chosen by the
 * notify type for the one MIDI part that equals the active part.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.SingerDiv
{
    /// <summary>
    /// パート情報画面のアクティブパートのシンガー名はこのクラスが担当
    /// </summary>
    public class PartInfoPanelSingerSelectControl : PartInfoPanelControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PartInfoPanelSingerSelectControl() : base()
        {
            // Loaded can fire again when a WPF element is re-attached to a loaded tree, so
            // OnLoaded removes itself and the view-model subscription is made only once.
            Loaded += OnLoaded;
        }

        #region ビュー更新

        /// <summary>
        /// UserControlがWindow上に配置された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(
            object sender,
            RoutedEventArgs e)
        {
            // If DataContext is not a SingerViewModel at load time, no subscription is made and
            // later view-model updates never reach this control.
            var vm = DataContext as SingerViewModel;
            if (vm != null)
            {
                vm.UpdateViewEvent += UpdateView;
            }
            // The initial rebuild goes through UpdateView, which returns without change when
            // DataContext is not a SingerViewModel.
            UpdateView(this, UpdateViewTypeFlag.LoadedReconstruct);
            Loaded -= OnLoaded;
        }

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
            // None carries no work, so the method returns before the DataContext lookup.
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }
            var svm = DataContext as SingerViewModel;
            if (svm == null)
            {
                return;
            }
            // activePart may be null here. Update and UpdateStyle pass it on as it is, while
            // UpdateTarget stops on null.
            var activePart = svm?.ActivePart;
            // Observer情報取得
            switch (typeFlags)
            {
                // Reconstruct and LoadedReconstruct share one branch, so a load behaves like any
                // full rebuild.
                case UpdateViewTypeFlag.Reconstruct:
                case UpdateViewTypeFlag.LoadedReconstruct:
                    // 全残り初期化
                    InitializePartInfo();
                    break;
                case UpdateViewTypeFlag.Update:
                    UpdateSingerName(activePart);
                    break;
                case UpdateViewTypeFlag.UpdateStyle:
                    UpdateStyleName(activePart);
                    break;
                case UpdateViewTypeFlag.UpdateTarget:
                    // Targeted notices are acted on only with an active part and only when
                    // ObjectsType is WIVSMMidiPart. The loop looks for the object equal to the
                    // active part and acts on NotifyType for that object alone.
                    if (activePart == null)
                    {
                        break;
                    }
                    // パートフラグが立っている場合
                    if (observer.ObjectsType == typeof(VSM.WIVSMMidiPart))
                    {
                        foreach (var o in observer.Objects)
                        {
                            var midiPart = o as VSM.WIVSMMidiPart;
                            if (midiPart != null && activePart.Equals(midiPart))
                            {
                                // シンガー更新
                                if (observer.NotifyType == VSM.VSMNotifyType.DidUpdateSinger)
                                {
                                    // Every break inside this block leaves the foreach at once,
                                    // including the one after the if chain. So only the first
                                    // matching part is handled, whether or not its update
                                    // succeeds, and the return values only decide which break is
                                    // taken. Notify types other than these three fall straight to
                                    // that final break.
                                    if (!UpdateSingerName(midiPart))
                                    {
                                        break;
                                    }
                                }
                                // スタイル名更新
                                else if (observer.NotifyType == VSM.VSMNotifyType.DidUpdateStyleName)
                                {
                                    if (!UpdateStyleName(midiPart))
                                    {
                                        break;
                                    }
                                }
                                // 名前更新
                                else if (observer.NotifyType == VSM.VSMNotifyType.DidUpdateName)
                                {
                                    if (!UpdatePartName(midiPart))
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

        #endregion
    }
}
