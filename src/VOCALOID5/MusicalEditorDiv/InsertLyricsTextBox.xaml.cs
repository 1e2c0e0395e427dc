/*
 * Selects all of the lyric text box's text whenever it gets focus. The selection is queued on the
 * dispatcher, so it runs after focus handling completes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// InsertLyricsTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class InsertLyricsTextBox : EnableIMETextBox
    {
        public InsertLyricsTextBox()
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
