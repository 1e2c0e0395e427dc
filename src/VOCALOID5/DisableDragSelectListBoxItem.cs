/*
 * List box item that releases its parent's mouse capture when the pointer enters it, so a
 * held-button drag over items does not carry on from the parent.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class DisableDragSelectListBoxItem : ListBoxItem
    {
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);

            if (parent.IsMouseCaptured)
            {
                parent.ReleaseMouseCapture();
            }

            base.OnMouseEnter(e);
        }
    }
}
