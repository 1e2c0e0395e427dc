/*
 * Keeps a strip sized to its content's width just past the owner's right edge, at the owner's left
 * plus its width. It spans the owner's full height and uses no Offset.
 */
using MetroRadiance.Interop.Win32;

namespace MetroRadiance.Chrome.Primitives
{
	internal class RightChromeWindow : ChromeWindow
	{
		public RightChromeWindow()
		{
			this.SizeToContent = System.Windows.SizeToContent.Width;
		}

		protected override int GetLeft(Interop.Dpi dpi)
			=> this.Owner.Left.DpiRoundX(dpi) + this.Owner.ActualWidth.DpiRoundX(dpi);

		protected override int GetTop(Interop.Dpi dpi)
			=> this.Owner.Top.DpiRoundY(dpi);

		protected override int GetWidth(Interop.Dpi dpi)
			=> this.GetContentSizeOrDefault(x => x.ActualWidth).DpiRoundX(dpi);

		protected override int GetHeight(Interop.Dpi dpi)
			=> this.Owner.ActualHeight.DpiRoundY(dpi);
	}
}
