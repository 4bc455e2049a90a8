/*
 * Paging data source over a collection of gallery items, which hands the scroller one item at a
 * time by integer index. An ImagePathItem is never returned directly. On each access its path is
 * loaded as an application resource, decoded into a fresh BitmapImage and wrapped in a new
 * ImageItem, so going back to an item decodes it again. setCollection must be called before any
 * other member, since items stays null until then.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Nokia.CameraLensBase.CustomControls.FakeGalleryModels
{
    public class ItemsDataSource<T> : IPagingScrollViewerDataSource
    {
        public ItemsDataSource()
        {

        }

        private object selectedItem;
        /// <summary>
        /// 当前选择项，可设置滚动条选择显示的项。
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }

        private ObservableCollection<T> items;

        private int selectedItemIndex;
        /// <summary>
        /// 当前选择项的索引
        /// </summary>
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                selectedItemIndex = value;
                // The index is not range-checked here. A value outside the collection throws from
                // the collection indexer, after selectedItemIndex has already been stored.
                if (items[selectedItemIndex] is ImagePathItem)
                {
                    SelectedItem = GetImageByPath((items[selectedItemIndex] as ImagePathItem).ImagePath);
                }
                else
                {
                    SelectedItem = items[selectedItemIndex];
                }
            }
        }

        /// <summary>
        /// 总项数
        /// </summary>
        public int ItemsCount
        {
            get { return items.Count; }
        }

        /// <summary>
        ///  设置数据源
        /// </summary>
        public void setCollection(ObservableCollection<T> collection)
        {
            items = collection;
            // An empty collection clears the selection instead of reading items[0].
            if (items.Count > 0)
            {
                if (items[0] is ImagePathItem)
                {
                    SelectedItem = GetImageByPath((items[0] as ImagePathItem).ImagePath);
                }
                else
                {
                    SelectedItem = items[0];
                }
            }
            else
                SelectedItem = null;

        }


        /// <summary>
        /// The path is treated as relative to the application package, and the resource stream is
        /// disposed as soon as SetSource returns.
        /// </summary>
        private Object GetImageByPath(string path)
        {
            StreamResourceInfo sr = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            BitmapImage image = new BitmapImage();
            using (sr.Stream)
            {
                image.SetSource(sr.Stream);
            }
            return new ImageItem() { Image = image };
        }


        /// <summary>
        /// 返回前一个数据项
        /// </summary>
        public virtual Object GetPrevious(object relativeTo)
        {

            // relativeTo must be a boxed int index, and any other type throws on the cast. An
            // index of 0 or below has no previous item and yields null.
            int index = (int)relativeTo;
            if (index <= 0)
            {

                return null;
            }
            index--;
            // Forces a garbage collection whenever the new index is a multiple of 3, for example
            // when stepping back from 4 to 3.
            if (index % 3 == 0)
            {
                GC.Collect();
            }
            if (items[index] is ImagePathItem)
            {
                return GetImageByPath((items[index] as ImagePathItem).ImagePath);
            }
            else
            {
                return items[index];
            }
        }

        /// <summary>
        /// 返回后一个数据项
        /// </summary>
        public virtual Object GetNext(object relativeTo)
        {
            int index = (int)relativeTo;
            // With 5 items, relativeTo 4 gives 4 + 1 >= 5, so the last item has no next item and
            // null is returned. Negative indexes also yield null.
            if (index < 0 || index + 1 >= items.Count)
            {
                return null;
            }
            index++;
            if (index % 3 == 0)
            {
                GC.Collect();
            }
            if (items[index] is ImagePathItem)
            {
                return GetImageByPath((items[index] as ImagePathItem).ImagePath);
            }
            else
            {
                return items[index];
            }
        }
    }
}
