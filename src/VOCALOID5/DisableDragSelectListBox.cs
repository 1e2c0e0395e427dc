using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// A ListBox whose items are DisableDragSelectListBoxItem, so dragging over the list does
    /// not select item after item.
    /// </summary>
    public class DisableDragSelectListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DisableDragSelectListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DisableDragSelectListBoxItem;
        }
    }
}
