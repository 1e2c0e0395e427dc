using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// Text box for renaming a part in place, like TrackNameTextBox for tracks: it selects all of
    /// its text on focus, renames the part and hides itself on losing keyboard focus, and moves
    /// focus away on Return.
    /// </summary>
    public class RenamePartTextBox : EnableIMETextBox
    {
        public WIVSMPart Part { get; set; }

        public RenamePartTextBox()
        {
            this.GotFocus += OnGotFocus;
            this.LostKeyboardFocus += OnLostKeyboardFocus;
            this.KeyDown += OnKeyDown;
        }

        private void OnGotFocus(object sender, RoutedEventArgs args)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                (sender as TextBox)?.SelectAll();
            });
        }

        private void OnLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs args)
        {
            this.Visibility = Visibility.Hidden;
            if (Part == null)
            {
                return;
            }

            TrackEditorViewModel vm = (((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv)?.DataContext as TrackEditorViewModel);
            if (vm?.Sequence != null && Part.Name != Text)
            {
                using (var transaction = new Transaction(vm.Sequence, true))
                {
                    transaction.Result = Part.SetName(Text);
                }
            }
            Part = null;
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if (args.Key == System.Windows.Input.Key.Return)
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }
    }
}
