/*
 * Mirrors the bottom strip, but above the owner. Its top sits its own content height above the
 * owner's top, and a double-click on it reaches the owner as a double-click on the top border.
 */
using MetroRadiance.Interop.Win32;

namespace MetroRadiance.Chrome.Primitives
{
	internal class TopChromeWindow : ChromeWindow
	{
		public TopChromeWindow()
		{
			this.SizeToContent = System.Windows.SizeToContent.Height;
		}

		protected override int GetLeft(Interop.Dpi dpi)
			=> this.Owner.Left.DpiRoundX(dpi) - this.Offset.Left.DpiRoundX(this.CurrentDpi);

		/// <summary>
		/// Height is taken at CurrentDpi. If rounding changes nothing, a strip 6 high over an owner
		/// at Top 100 starts at 94.
		/// </summary>
		protected override int GetTop(Interop.Dpi dpi)
			=> this.Owner.Top.DpiRoundY(dpi) - this.GetHeight(this.CurrentDpi);

		protected override int GetWidth(Interop.Dpi dpi)
			=> this.Owner.ActualWidth.DpiRoundX(dpi) + this.Offset.Left.DpiRoundX(this.CurrentDpi) + this.Offset.Right.DpiRoundX(this.CurrentDpi);

		protected override int GetHeight(Interop.Dpi dpi)
			=> this.GetContentSizeOrDefault(x => x.ActualHeight).DpiRoundY(dpi);

		protected override System.IntPtr? WndProcOverride(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
		{
			if (msg == (int)WindowsMessages.WM_LBUTTONDBLCLK)
			{
				// ON top
				User32.SendMessage(this.Owner.Handle, WindowsMessages.WM_NCLBUTTONDBLCLK, (System.IntPtr)HitTestValues.HTTOP, System.IntPtr.Zero);
			}

			return null;
		}
	}
}
