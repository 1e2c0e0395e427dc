/*
 * Base for behaviors attached to MasterHeaderView. It caches the view model from the DataContext
 * on attach and clears it on detach. Mode, press point and track height are kept in static fields
 * shared by every instance.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class MasterHeaderViewBehaviorBase : System.Windows.Interactivity.Behavior<MasterHeaderView>
	{
		protected enum BehaviorMode : ushort
		{
			Idle,
			TrackHeightChange,
		}

		protected static BehaviorMode _s_Mode = BehaviorMode.Idle;
		protected static Point _s_PtButtonDown;
		protected static double _s_TrackHeight;

		protected TrackEditorViewModel _vm;

		protected override void OnAttached()
		{
			base.OnAttached();
			// A direct cast, so a DataContext of another type throws InvalidCastException, while a
			// null DataContext leaves _vm null.
			_vm = (TrackEditorViewModel)this.AssociatedObject.DataContext;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			_vm = null;
		}
	}
}
