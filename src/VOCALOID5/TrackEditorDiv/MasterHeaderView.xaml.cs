/*
 * Code-behind for the master track header. Once it loads with a TrackEditorViewModel, it
 * subscribes to that model's view updates and attaches the idle and height-change mouse behaviors.
 * Updates flagged Sequence or MasterTrackHeight recompute TrackHeight from the model's sequence.
 */
using System.Windows;
using System.Windows.Interop;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public partial class MasterHeaderView : HeaderViewBase
    {
        /// <summary>
        /// Registered so XAML can bind to the height; the private setter below is the only place
        /// this class writes it.
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty =
            DependencyProperty.Register("TrackHeight", typeof(double), typeof(MasterHeaderView));
        private double TrackHeight
        {
            set { SetValue(TrackHeightProperty, value); }
        }

        public MasterHeaderView()
        {
            InitializeComponent();
            Loaded += MasterHeaderViewLoaded;
        }
        private void MasterHeaderViewLoaded(object sender, RoutedEventArgs args)
        {
            if (DataContext is not TrackEditorViewModel vm) { return; }
            vm.UpdateViewEvent += UpdateView;
            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
            behaviors.Add(new MasterHeaderViewIdleBehavior());
            behaviors.Add(new MasterHeaderViewTrackHeightChangeBehavior());
            // Removing the handler after success keeps a later Loaded from adding the update
            // handler and both behaviors a second time. The early return above leaves it
            // subscribed, so a later Loaded can try again.
            Loaded -= MasterHeaderViewLoaded;
        }

        public bool CheckHeaderBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, xHeaderPanel);
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }
            if (DataContext is not TrackEditorViewModel vm) { return; }

            // The switch matches exact values only, so any other flag value is ignored here.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Sequence:
                case UpdateViewTypeFlag.MasterTrackHeight:
                    UpdateTrackHeight(vm);
                    break;
            }
        }
        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            var sequence = vm.Sequence;
            // The height is zero when there is no sequence or the master volume track is folded;
            // otherwise it is the stored height, e.g. unfolded at 80 gives 80.
            TrackHeight = (sequence == null) ? 0 : (sequence.IsMasterVolumeTrackFolded ? 0 : sequence.HeightMasterVolumeTrack);
        }
    }
}
