/*
 * Converts an attack/release effect icon into an image for display. When the icon's ImagePath is
 * null or names no existing file, it returns a 256 by 256 transparent placeholder with "No Image"
 * drawn on it. Otherwise it loads the file decoded at 132 by 132.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ImageSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an AttackReleaseEffectIcon gives a null path and gets the
            // placeholder.
            string imagePath = (value as AttackReleaseEffectIcon)?.ImagePath;
            if (imagePath == null || !File.Exists(imagePath))
            {
                var wid = 256;
                var hgt = 256;
                // 256 by 256 pixels at four bytes each make 262,144 bytes. They are all zero,
                // which in Pbgra32 is fully transparent.
                byte[] data = new byte[wid * hgt * sizeof(int)];

                // The stride is wid * 4, one row of 1,024 bytes, matching the buffer layout.
                BitmapSource image = BitmapSource.Create(wid, hgt, 96.0, 96.0, PixelFormats.Pbgra32, null, data, wid * 4);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    dc.DrawImage(image, new Rect(0, 0, wid, hgt));
                    // White 32-point text is drawn over the empty bitmap at (10, 10).
                    dc.DrawText(
                        new FormattedText(
                            "No Image", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                            new Typeface("Segoe UI"), 32, Brushes.White), new Point(10, 10) );
                }
                return new DrawingImage(dv.Drawing);
            }

            BitmapImage myBitmapImage = new BitmapImage();

            myBitmapImage.BeginInit();
            // The path goes straight into a Uri, so it has to be an absolute path for this
            // constructor to accept it.
            myBitmapImage.UriSource = new Uri(imagePath);
            // Setting both decode dimensions forces 132 by 132 pixels whatever the file's aspect
            // ratio, and decoding small saves memory.
            myBitmapImage.DecodePixelHeight = 132;
            myBitmapImage.DecodePixelWidth = 132;
            myBitmapImage.EndInit();

            return myBitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: ConvertBack throws, so bindings using it must not write back.
            throw new NotImplementedException();
        }
    }
}
