/*
 * Offers one static helper that re-encodes a System.Drawing Bitmap as PNG and decodes it into a
 * WPF BitmapImage, the same steps the binding converter takes but callable directly from code.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public static class ImageConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage convertBitToBitmap(Bitmap value)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                value.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinding after Save lets the decoder read from the start, and OnLoad below
                // loads the image fully before the stream is disposed.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }       

       


    }
}
