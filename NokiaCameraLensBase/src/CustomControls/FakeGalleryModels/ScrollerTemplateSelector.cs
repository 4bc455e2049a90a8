/*
 * Content controls that choose their own ContentTemplate from the content they are given: each
 * time Content changes, SelectTemplate runs and its result replaces ContentTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nokia.CameraLensBase.CustomControls.FakeGalleryModels
{
    public abstract class DataTemplateSelector : ContentControl
    {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The base picks no template, so ContentTemplate is cleared unless a subclass
            // overrides this method.
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            this.ContentTemplate = this.SelectTemplate(newContent, this);
        }
    }

    public class ScrollerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate Other { get; set; }

        public override DataTemplate
                SelectTemplate(object item, DependencyObject container)
        {
            // Both image item kinds share ImageTemplate, while anything else, including
            // ViewFinderItem and null content, gets Other.
            if ((item is ImageItem) ||
                (item is ImagePathItem))
            {
                return ImageTemplate;
            }
            return Other;

        }
    }
}
