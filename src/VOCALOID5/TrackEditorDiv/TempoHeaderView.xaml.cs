/*
 * Header for the tempo track. Once loaded with a TrackEditorViewModel, it subscribes to view
 * updates and attaches an idle behavior and a height-drag behavior. On Sequence or
 * TempoTrackHeight updates, it writes the tempo track's current height into the TrackHeight
 * dependency property. CheckHeaderBottomEdge lets the behaviors find the drag zone at the panel's
 * bottom edge.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// テンポヘッダビュー
    /// </summary>
    public partial class TempoHeaderView : HeaderViewBase {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TempoHeaderView() {
            InitializeComponent();
            Loaded += TempoHeaderViewLoaded;
        }

        /// <summary>
        /// Runs the setup once. Without a TrackEditorViewModel it stays subscribed and tries again
        /// on the next Loaded.
        /// </summary>
        private void TempoHeaderViewLoaded(object sender, RoutedEventArgs args) {
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null) { return; }

            vm.UpdateViewEvent += UpdateView;

            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
            behaviors.Add(new TempoHeaderViewIdleBehavior());
            behaviors.Add(new TempoHeaderViewTrackHeightChangeBehavior());

            Loaded -= TempoHeaderViewLoaded;
        }

        #region 依存関係プロパティ
        /// <summary>
        /// トラックの高さ
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty =
            DependencyProperty.Register("TrackHeight", typeof(double), typeof(TempoHeaderView));
        #endregion

        #region 固有プロパティ
        /// <summary>
        /// テンポトラックの高さ
        /// </summary>
        private double TrackHeight {
            // Write-only from inside the class. Readers go through TrackHeightProperty.
            set { SetValue(TrackHeightProperty, value); }
        }
        #endregion

        /// <summary>
        /// ヘッダー下端部にいるか
        /// </summary>
        /// <param name="pt">チェックする座標</param>
        /// <returns>下端部にいるか</returns>
        public bool CheckHeaderBottomEdge(Point pt) {
            // Delegates to the base class's bottom-edge test, applied to the header panel.
            return CheckPanelBottomEdge(pt, xHeaderPanel);
        }
        #region 表示更新イベントコールバック
        /// <summary>
        /// 表示更新
        /// </summary>
        /// <param name="sender">ソース</param>
        /// <param name="typeFlags">更新領域</param>
        /// <param name="observer">更新情報</param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null) {
            if (typeFlags == UpdateViewTypeFlag.None) { return; }

            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null) { return; }

            // Matches exact flag values, so any combined or other value is ignored.
            switch (typeFlags) {
            case UpdateViewTypeFlag.Sequence:
            case UpdateViewTypeFlag.TempoTrackHeight:
                UpdateTrackHeight(vm);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// テンポトラックの高さ更新
        /// </summary>
        /// <param name="vm">テンポヘッダビューモデル</param>
        private void UpdateTrackHeight(TrackEditorViewModel vm) {
            WIVSMSequence sequence = vm?.Sequence;
            // A folded tempo track, or no sequence at all, gives 0. An unfolded track with
            // HeightTempoTrack 60 gives 60.
            TrackHeight = sequence != null ? (sequence.IsTempoTrackFolded) ? 0 : sequence.HeightTempoTrack : 0;
        }
        #endregion
    }
}
