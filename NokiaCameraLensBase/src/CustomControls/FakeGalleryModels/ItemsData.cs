/*
 * Keeps an observable list of gallery items for binding, with image-path items inserted ahead of
 * the final item, such as a viewfinder item. Item types share a base that raises property-change
 * events.
 */
using System;

namespace Nokia.CameraLensBase.CustomControls.FakeGalleryModels
{
    public class ItemsCollection
    {
        public System.Collections.ObjectModel.ObservableCollection<ItemBase> Items { get; private set; }
        public ItemsCollection()
        {
            Items = new System.Collections.ObjectModel.ObservableCollection<ItemBase>();
        }
        public void AddViewFinderItem(ViewFinderItem item)
        {
            Items.Add(item);
        }
        public void AddImagePath(string path)
        {
            var item = new ImagePathItem { ImagePath = path };
            // Inserts at Count - 1, so the last item stays last: with [A, V], B goes to index 1,
            // giving [A, B, V]. An empty list gives index -1, which Insert rejects with an
            // exception.
            Items.Insert(Items.Count - 1, item);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class ItemBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Subclasses call this to raise PropertyChanged; the null check skips raising it when
        /// nothing is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
