/*
 * Keeps a strip sized to its content's height directly below its owner window, widened on each
 * side by Offset, and turns a double-click on it into a double-click on the owner's bottom border.
 */
using MetroRadiance.Interop.Win32;

namespace MetroRadiance.Chrome.Primitives
{
	internal class BottomChromeWindow : ChromeWindow
	{
		public BottomChromeWindow()
		{
			this.SizeToContent = System.Windows.SizeToContent.Height;
		}

		/// <summary>
		/// Offset is rounded with CurrentDpi, but the owner's bounds are rounded with the given
		/// dpi. If rounding changes nothing, owner Left 100 and Offset.Left 8 give 92.
		/// </summary>
		protected override int GetLeft(Interop.Dpi dpi)
			=> this.Owner.Left.DpiRoundX(dpi) - this.Offset.Left.DpiRoundX(this.CurrentDpi);

		protected override int GetTop(Interop.Dpi dpi)
			=> this.Owner.Top.DpiRoundY(dpi) + this.Owner.ActualHeight.DpiRoundY(dpi);

		protected override int GetWidth(Interop.Dpi dpi)
			=> this.Owner.ActualWidth.DpiRoundX(dpi) + this.Offset.Left.DpiRoundX(this.CurrentDpi) + this.Offset.Right.DpiRoundX(this.CurrentDpi);

		protected override int GetHeight(Interop.Dpi dpi)
			=> this.GetContentSizeOrDefault(x => x.ActualHeight).DpiRoundY(dpi);

		protected override System.IntPtr? WndProcOverride(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
		{
			if (msg == (int)WindowsMessages.WM_LBUTTONDBLCLK)
			{
				// ON bottom
				User32.SendMessage(this.Owner.Handle, WindowsMessages.WM_NCLBUTTONDBLCLK, (System.IntPtr)HitTestValues.HTBOTTOM, System.IntPtr.Zero);
			}

			return null;
		}
	}
}
