/*
 * Turns a System.Drawing Bitmap from a binding into a WPF BitmapImage by encoding it as PNG into a
 * memory stream and decoding that stream; a value that is not a Bitmap gives null, and converting
 * back is not supported.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class BitmapimageConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-Bitmap or null value leaves host null, so no image is returned.
            Bitmap host = (value as Bitmap);
            if (host == null)
            {
                return null;
            }
            using (MemoryStream memory = new MemoryStream())
            {
                host.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream positioned at its end, so it is rewound before the
                // decoder reads it.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream now, so the image stays usable after
                // the using block disposes the memory stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
