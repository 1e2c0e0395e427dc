/*
 * Selects all of the text box's text whenever it gets focus. The selection is queued on the
 * dispatcher, so it runs after the focus handling has finished.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// FloatingTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatingTextBox : EnableIMETextBox
    {
        public FloatingTextBox()
        {
            this.GotFocus += (sender, e) =>
            {
                this.Dispatcher.InvokeAsync(() => 
                {
                    System.Threading.Tasks.Task.Delay(0);
                    ((TextBox)sender).SelectAll();
                });
            };
        }

        /// <summary>
        /// Adds another GotFocus handler that, like the constructor's, selects all text once focus
        /// arrives.
        /// </summary>
        public void SelectAllText()
        {
            this.GotFocus += (sender, e) =>
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    System.Threading.Tasks.Task.Delay(0);
                    ((TextBox)sender).SelectAll();
                });
            };

        }
    }
}
