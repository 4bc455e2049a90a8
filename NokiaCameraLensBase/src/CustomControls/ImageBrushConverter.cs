using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nokia.CameraLensBase.CustomControls
{
    public class ImageBrushConverter : IValueConverter
    {
        /// <summary>
        /// Convert the bitmapimage into imagebrush. The image is bound to the imagebrush's property
        /// and the converted imagebrush is returned back.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for any value that is neither null nor a BitmapImage.
            BitmapImage thumb = (BitmapImage)value;
            ImageBrush thumbnailBrush = new ImageBrush();

            // A null image still yields an empty brush, so the binding target never receives null.
            if (thumb != null)
            {
                thumbnailBrush.ImageSource = thumb;
            }

            return thumbnailBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
