/*
 * A ListView subclass and its item container change WPF's mouse handling so that holding the
 * button and moving across rows does not drag the selection along. MediaListControl wraps that
 * list and re-raises its input as bubbling routed events: Select on each selection change,
 * DoubleClick, DragWillBegin, and a delayed Click. A single click is reported only after the
 * system double-click time has passed, and is dropped if a double click was stamped within that
 * window or if ClickEventController rejects the selected index. The drag flag lives on the list
 * view and is reset on selection changes and button releases. Helpers read a single selected item,
 * refresh the rows and clear the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    public class DisableDragSelectListViewItem : ListViewItem
    {
        protected override void OnMouseEnter(MouseEventArgs args)
        {
            // OnMouseEnterでのドラッグ選択移動を無効にする
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
            // While the owner list holds mouse capture, entering an item can move the selection to
            // it; releasing capture here stops the selection from following the pointer row by
            // row.
            if (owner.IsMouseCaptured)
            {
                owner.ReleaseMouseCapture();
            }

            base.OnMouseEnter(args);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            // ドラッグ選択中のマウスキャプチャを無効にする
            CaptureMouse();

            base.OnMouseLeftButtonDown(args);
        }
    }

    /// <summary>
    /// List view that generates DisableDragSelectListViewItem containers and carries the drag flag
    /// and its own DragWillBegin event.
    /// </summary>
    public class DisableDragSelectListView : ListView
    {
        /// <summary>
        /// MediaListControl reads and writes this through its private IsDraggingItem property.
        /// </summary>
        public bool IsDraggingItem { get; set; }

        public static readonly RoutedEvent DragWillBeginEvent = EventManager.RegisterRoutedEvent("DragWillBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DisableDragSelectListView));

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DisableDragSelectListViewItem();
        }

        /// <summary>
        /// Items that already are DisableDragSelectListViewItem serve as their own rows; any other
        /// item gets a fresh container from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is DisableDragSelectListViewItem);
        }

        public event RoutedEventHandler DragWillBegin
        {
            add { AddHandler(DragWillBeginEvent, value); }
            remove { RemoveHandler(DragWillBeginEvent, value); }
        }

        /// <summary>
        /// Raises this list's DragWillBegin with the given source; being bubbling, it travels up
        /// through the list's ancestors.
        /// </summary>
        public void RaiseDragWillBegin(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(DragWillBeginEvent, sender);
            RaiseEvent(args);
        }
    }
}

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// MediaListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MediaListControl : UserControl
    {
        private bool IsDraggingItem
        {
            get { return MediaListView.IsDraggingItem; }
            set { MediaListView.IsDraggingItem = value; }
        }

        /// <summary>
        /// DoubleClick, Click, Select and DragWillBegin below are bubbling routed events owned by
        /// MediaListControl, so any ancestor can handle them.
        /// </summary>
        public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaListControl));
        public event RoutedEventHandler DoubleClick
        {
            add { AddHandler(DoubleClickEvent, value); }
            remove { RemoveHandler(DoubleClickEvent, value); }
        }
        private void RaiseDoubleClickEvent(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(DoubleClickEvent, sender);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaListControl));
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        private void RaiseClickEvent(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent, sender);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent SelectEvent = EventManager.RegisterRoutedEvent("Select", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaListControl));
        public event RoutedEventHandler Select
        {
            add { AddHandler(SelectEvent, value); }
            remove { RemoveHandler(SelectEvent, value); }
        }
        private void RaiseSelectEvent(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(SelectEvent, sender);
            RaiseEvent(args);
        }

        /// <summary>
        /// Distinct from the list view's event of the same name; OnListViewDragWillBegin re-raises
        /// that inner event as this one, with this control as its source.
        /// </summary>
        public static readonly RoutedEvent DragWillBeginEvent = EventManager.RegisterRoutedEvent("DragWillBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaListControl));
        public event RoutedEventHandler DragWillBegin
        {
            add { AddHandler(DragWillBeginEvent, value); }
            remove { RemoveHandler(DragWillBeginEvent, value); }
        }
        public void RaiseDragWillBegin(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(DragWillBeginEvent, sender);
            RaiseEvent(args);
        }

        /// <summary>
        /// Filters delayed single clicks against the selection indices that
        /// OnSelectionChangedMediaListView feeds it.
        /// </summary>
        ClickEventController _clickEventController = new ClickEventController();
        /// <summary>
        /// Time of the latest double click; it is default(DateTime) before the first one, which
        /// lies far from any real click, so early clicks pass the time test.
        /// </summary>
        System.DateTime _doubleClickFireDate;

        public MediaListControl()
        {
            this.InitializeComponent();
        }

        private void OnListViewDragWillBegin(object sender, RoutedEventArgs e)
        {
            RaiseDragWillBegin(this);
        }

        private void OnSelectionChangedMediaListView(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change clears a pending drag.
            IsDraggingItem = false;

            // Records the new index, which is -1 when nothing is selected, for later
            // ValidClickEvent checks.
            _clickEventController.AppendSelectEvent(MediaListView.SelectedIndex);

            RaiseSelectEvent(sender);
        }

        private void OnListViewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.DateTime fireDate = System.DateTime.Now;

            IsDraggingItem = false;

            // The system double-click interval in milliseconds, read through Windows Forms.
            var doubleClickEvent = System.Windows.Forms.SystemInformation.DoubleClickTime;
            // Created without a due time and started by Change below; the callback runs on a
            // thread-pool thread, so the check is queued to the UI thread by BeginInvoke.
            var timer = new System.Threading.Timer((state) =>
            {
                this.Dispatcher.BeginInvoke((System.Action)(() =>
                {

                    // With a 500 ms interval, a release at t=0 followed by a double click at t=120
                    // gives 120, not above 500, so Click is suppressed; Abs is needed because the
                    // double click is stamped after the first release. A lone click 2 s after the
                    // last double click gives 2000 > 500 and fires if ValidClickEvent accepts the
                    // index.
                    if (System.Math.Abs(_doubleClickFireDate.Subtract(fireDate).TotalMilliseconds) > doubleClickEvent &&
                        _clickEventController.ValidClickEvent(MediaListView.SelectedIndex))
                    {
                        RaiseClickEvent(sender);
                    }
                })); 
               
            });
            // Due time equals the double-click interval and a period of -1 fires once, so the
            // decision waits until a second click could have arrived.
            timer.Change(doubleClickEvent, -1);

        }

        private void OnListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This stamp must be taken before the pending timer callback runs so that the callback
            // can suppress the single click.
            _doubleClickFireDate = System.DateTime.Now;

            e.Handled = true;

            RaiseDoubleClickEvent(sender);
        }

        public object GetMediaListSelectedItem()
        {
            // Returns null for no selection, for a multiple selection, and when the list or its
            // selection collection is null.
            if (MediaListView?.SelectedItems?.Count != 1)
            {
                return null;
            }
            return MediaListView.SelectedItem;
        }

        public void RefreshMediaListView()
        {
            // Regenerates the rows from the current items so changed item data shows without
            // replacing the collection.
            MediaListView.Items.Refresh();
        }

        public void ResetMediaListSelection()
        {
            // Clearing the selection raises SelectionChanged, which records index -1 and raises
            // Select.
            if (MediaListView.SelectedItem != null)
            {
                MediaListView.SelectedItem = null;
            }
        }
    }
}
