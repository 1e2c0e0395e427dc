/*
 * Lets a list view start a drag-and-drop copy of the item pressed under the mouse. Pressing the
 * left button records the start point and the item under the cursor. Moving the mouse with the
 * button held, past the system minimum drag distance, triggers the drag. The list raises its
 * drag-will-begin notice and is marked as dragging. The selected media's clip gets its part
 * loaded, and the drag starts with the media type as the data format. Releasing the button or
 * finishing a drag clears the stored item, so a single press starts at most one drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    internal class MediaDragBehavior : Behavior<DisableDragSelectListView>
    {
        private DisableDragSelectListView _dragSource;
        private Object _dragData;
        private Point _dragStart;

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += ListBoxOnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove += ListBoxOnPreviewMouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp += ListBoxOnPreviewMouseLeftButtonUp;
        }

        private void ListBoxOnPreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            _dragStart = mouseButtonEventArgs.GetPosition(null);
            _dragSource = sender as DisableDragSelectListView;
            if (_dragSource == null)
                return;

            int index = IndexUnderDragCursor;
            // An index of -1 means no row is under the cursor. In that case null is stored and no
            // drag follows.
            _dragData = (index != -1) ? _dragSource.Items.GetItemAt(index) : null;
            
        }

        private void ListBoxOnPreviewMouseMove(Object sender, MouseEventArgs e)
        {
            if (_dragData == null)
                return;

            Point currentPos = e.GetPosition(null);
            Vector diff = _dragStart - currentPos;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DisableDragSelectListView lb = sender as DisableDragSelectListView;
                    if (lb == null)
                        return;

                    lb.RaiseDragWillBegin(lb);

                    _dragSource.IsDraggingItem = true;

                    // The data format comes from the selected item, while the payload is the item
                    // found under the cursor at press time.
                    MediaInfo media = lb.SelectedItem as MediaInfo;
                    if (media?.Clip == null)
                        return;

                    if (String.IsNullOrEmpty(media.Type))
                        return;
                    String dataFormat = media.Type;

                    // Get MidiPart or Audio for preview play at MediaDiv during drag and drop.
                    if (media.Clip.MidiPart == null && media.Clip.AudioPart == null)
                        media.Clip.ReadPart();

                    DataObject dragData = new DataObject(dataFormat, _dragData);

                    // DoDragDrop blocks until the drop ends, so clearing _dragData afterward stops
                    // a second drag from the same press.
                    DragDrop.DoDragDrop(_dragSource, dragData, DragDropEffects.Copy);

                    _dragData = null;               // 2重にドラッグしないようにクリア
                }
            }
        }

        private void ListBoxOnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            _dragData = null;                   // クリックのときにそのまま放置される可能性もあるので、クリックした時点でクリアしておこう。
        }

        /// <summary>
        /// Scans the generated containers and returns the first one whose IsMouseOver is set. Rows
        /// without a container are skipped.
        /// </summary>
        private int IndexUnderDragCursor
        {
            get
            {
                int index = -1;
                for (int i = 0; i < this.AssociatedObject.Items.Count; ++i)
                {
                    ListBoxItem listBoxItem = this.AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    if (listBoxItem != null && listBoxItem.IsMouseOver)
                    {
                        index = i;
                        break;
                    }
                }
                return index;
            }
        }
    }
}
