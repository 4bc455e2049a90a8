/*
 * Gallery item types used by the fake gallery: a view-finder placeholder, an item holding a
 * decoded BitmapImage, and an item holding a resource path that ItemsDataSource decodes into an
 * ImageItem when that item is requested.
 */
using System.Windows.Media.Imaging;

namespace Nokia.CameraLensBase.CustomControls.FakeGalleryModels
{
    public class ViewFinderItem : ItemBase
    {
    }

    public class ImageItem : ItemBase
    {
        private BitmapImage image;

        public BitmapImage Image
        {
            get { return image; }
            set
            {
                // Raises the change notification on every assignment, even when the same value is
                // set again.
                image = value;
                Notify();
            }
        }

        private void Notify()
        {
            NotifyPropertyChanged("Image");
        }
    }

    public class ImagePathItem : ItemBase
    {
        private string imagePath;

        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                Notify();
            }
        }

        private void Notify()
        {
            NotifyPropertyChanged("ImagePath");
        }
    }
}
