/*
 * Keeps a strip sized to its content's width flush against the owner's left edge, spanning the
 * owner's full height. Its left is the owner's left minus its own width at CurrentDpi.
 */
using MetroRadiance.Interop.Win32;

namespace MetroRadiance.Chrome.Primitives
{
	internal class LeftChromeWindow : ChromeWindow
	{
		public LeftChromeWindow()
		{
			this.SizeToContent = System.Windows.SizeToContent.Width;
		}

		protected override int GetLeft(Interop.Dpi dpi)
			=> this.Owner.Left.DpiRoundX(dpi) - this.GetWidth(this.CurrentDpi);

		protected override int GetTop(Interop.Dpi dpi)
			=> this.Owner.Top.DpiRoundY(dpi);

		protected override int GetWidth(Interop.Dpi dpi)
			=> this.GetContentSizeOrDefault(x => x.ActualWidth).DpiRoundX(dpi);

		protected override int GetHeight(Interop.Dpi dpi)
			=> this.Owner.ActualHeight.DpiRoundY(dpi);
	}
}
