/*
 * Abstract WPF base for track lanes that takes over the view model's zoom dependency properties
 * through AddOwner. Canvas horizontal and vertical zoom values are copied straight into a shared
 * ScaleTransform, while slider vertical zoom changes go to a subclass hook. Subclasses also
 * provide the redraw handler, which is attached to and detached from the view model's
 * UpdateViewEvent, and canvas setup. DataContext must already be a TrackEditorViewModel when the
 * subscription methods run.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
public abstract class TrackControlLaneControlBase : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Starts at identity scale; the two canvas zoom callbacks overwrite ScaleX and ScaleY, so
    /// anything drawn through this transform follows the zoom.
    /// </summary>
    protected System.Windows.Media.ScaleTransform _scaleTransform = new System.Windows.Media.ScaleTransform(1.0d, 1.0d);

    public static readonly System.Windows.DependencyProperty SliderVerticalZoomProperty = TrackEditorViewModel.SliderVerticalZoomProperty.AddOwner (typeof(TrackControlLaneControlBase), new System.Windows.PropertyMetadata (0.0d, delegate(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
	    {
        var pitchLane = d as TrackControlLaneControlBase;
        // The old and new values arrive in e, so the subclass decides how to react.
        pitchLane.SliderVerticalZoomPropertyChenged(e);
	    }));

    protected abstract void SliderVerticalZoomPropertyChenged( System.Windows.DependencyPropertyChangedEventArgs args);


    protected double SliderVerticalZoom {
	    get { return (double)GetValue(SliderVerticalZoomProperty); }
	    set { SetValue(SliderVerticalZoomProperty, value); }
    }



    public static readonly System.Windows.DependencyProperty ViewCanvasHorizontalZoomProperty = TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TrackControlLaneControlBase), new System.Windows.PropertyMetadata(0.0d, delegate(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
	    {
        var control = d as TrackControlLaneControlBase;
        // A value of 2.0 makes content drawn through _scaleTransform twice as wide.
        control._scaleTransform.ScaleX = (double)e.NewValue;
	    }));


    /// <summary>
    /// Write-only wrapper: reads go through GetValue on the property itself.
    /// </summary>
    public double ViewCanvasHorizontalZoom {
	    set {
            this.SetValue(ViewCanvasHorizontalZoomProperty, value);
	    }
    }

    public static readonly System.Windows.DependencyProperty ViewCanvasVerticalZoomProperty = TrackEditorViewModel.ViewCanvasVerticalZoomProperty.AddOwner (typeof(TrackControlLaneControlBase), new System.Windows.PropertyMetadata (0.0d, delegate(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
	    {
        var control = d as TrackControlLaneControlBase;
        control._scaleTransform.ScaleY = (double)e.NewValue;
	    }));

    public double ViewCanvasVerticalZoom
    {
	    set {
            this.SetValue(ViewCanvasVerticalZoomProperty, value);
	    }
    }

    /// <summary>
    /// Registered without metadata, so it defaults to 0.0 and changes run no callback.
    /// </summary>
    public static readonly System.Windows.DependencyProperty DrawHeightProperty = System.Windows.DependencyProperty.Register ("DrawHeight", typeof(double), typeof(TrackControlLaneControlBase));

    protected double DrawHeight {
	    get { return (double)GetValue(DrawHeightProperty); }
	    set { SetValue(DrawHeightProperty, value); }
    }



    public Ralleria.VOCALOID.VSM.WIVSMTrack Track { get; set; }


    protected TrackControlLaneControlBase ()
    {
    }


    public void AddUpdateViewEvent()
    {
	    var vm = this.DataContext as TrackEditorViewModel;
	    if(vm == null) return;
	    // Calling this twice subscribes twice, so UpdateView would run twice per event.
	    vm.UpdateViewEvent += UpdateView;
    }
    public void RemoveUpdateViewEvent()
    {
	    var vm = this.DataContext as TrackEditorViewModel;
	    if(vm == null) return;
	    // Detaches only from the current DataContext, so a handler left on an earlier view model
	    // stays attached.
	    vm.UpdateViewEvent-= UpdateView;
    }

    protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags ,
	    UpdateObserverNotifyEventArgs observer = null, object addition = null);


    public abstract void InitDrawCanvas();
}
}
