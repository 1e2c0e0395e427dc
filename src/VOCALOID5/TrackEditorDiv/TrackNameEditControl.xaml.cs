/*
 * A text box that holds a track and selects all its text on focus. When keyboard focus leaves, it
 * writes the text to the track's name inside a sequence transaction and then disables its parent
 * element. Return moves focus to the next element, which ends the edit through that handler.
 * TrackNameEditControl hosts the box, passes it the track and registers itself as the parent, so a
 * committed edit disables the control.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	public class TrackNameTextBox : EnableIMETextBox
	{
		public WIVSMTrack Track { get; set; }

		public UIElement ParentElement
			{ private get; set; }

		public TrackNameTextBox()
		{
			this.GotFocus += OnTrackNameTextBoxGotFocus;
			this.LostKeyboardFocus += OnTrackNameTextBoxLostKeyboardFocus;
			this.KeyDown += OnTrackNameTextBoxKeyDown;
		}

		private void OnTrackNameTextBoxGotFocus(object sender, RoutedEventArgs args)
		{
			// Queued through the dispatcher, so SelectAll runs after the current focus event
			// processing instead of inside GotFocus.
			Dispatcher.InvokeAsync( () =>
			{
				Task.Delay(0);
				(sender as TextBox)?.SelectAll();
			});
		}

		private void OnTrackNameTextBoxLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs args)
		{
			// Without a track, or without a reachable sequence, nothing is written and the parent
			// stays enabled.
			if( Track == null )
			{
				return;
			}

			TrackEditorViewModel vm = (((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv)?.DataContext as TrackEditorViewModel);
			if (vm?.Sequence == null)
			{
				return;
			}

			// The name is assigned inside a transaction on the sequence, and only when it differs
			// from Text.
			using (new Transaction(vm.Sequence, true))
			{
				if (Track.Name != Text)
				{
					Track.Name = Text;
				}
			}

			if (ParentElement != null)
			{
				ParentElement.IsEnabled = false;
			}
		}

		private void OnTrackNameTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
		{
			if (args.Key == System.Windows.Input.Key.Return || args.Key == System.Windows.Input.Key.Return)
			{
				this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
			}
		}
	}

	/// <summary>
	/// TrackNameEditControl.xaml の相互作用ロジック
	/// </summary>
	public partial class TrackNameEditControl
	{
		public string Text
		{
			set
			{
				this.SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Set-only. It forwards to the inner text box and is ignored when the box does not exist
		/// yet.
		/// </summary>
		public WIVSMTrack Track
		{
			set
			{
				if (this.xTextBox != null)
				{
					this.xTextBox.Track = value;
				}
			}
		}

		public TrackNameEditControl()
		{
			this.InitializeComponent();
			// Lets the box disable this control once an edit is committed.
			this.xTextBox.ParentElement = this;
		}

		//See: https://social.msdn.microsoft.com/Forums/vstudio/en-US/d2307f5d-37a6-44c4-9743-f024d1c6e10d/reference-a-xaml-element-from-its-code-behind-in-a-custom-userdefined-control?forum=wpf
		public static readonly System.Windows.DependencyProperty TextProperty = System.Windows.DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(TrackNameEditControl));
	}
}
