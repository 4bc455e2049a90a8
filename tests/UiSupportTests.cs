/*
 * Tests for the gallery data source, template and brush selection, the shutter sound, screen
 * metrics, right-to-left culture handling and delayed actions. Each test builds the object under
 * test directly, drives it through public members and asserts the visible result. The class
 * derives from UiTest, so the root visual, UI culture and host screen sizes that a test changes
 * are put back after it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.CustomControls;
using Nokia.CameraLensBase.CustomControls.FakeGalleryModels;
using Nokia.CameraLensBase.Device;
using Nokia.CameraLensBase.RightToLeft;
using StbImageWriteSharp;
using Xunit;

namespace CameraLens.Tests
{
    public class UiSupportTests : UiTest
    {
        [Fact]
        public void GalleryPagesThroughItsItemsLoadingImagePaths()
        {
            // The folder and a real JPEG must exist under the base directory so that loading the
            // path gives a decoded bitmap whose width can be checked.
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "gallery"));
            using (var file = File.Create(Path.Combine(AppContext.BaseDirectory, "gallery", "a.jpg")))
            {
                // A 4×2 RGB image needs 4*2*3 = 24 zero-filled bytes, at three bytes a pixel; the
                // width 4 is what the assertion on PixelWidth reads back.
                new ImageWriter().WriteJpg(new byte[4 * 2 * 3], 4, 2, ColorComponents.RedGreenBlue, file, 90);
            }
            var collection = new ItemsCollection();
            var viewfinder = new ViewFinderItem();
            collection.AddViewFinderItem(viewfinder);
            collection.AddImagePath("gallery/a.jpg");
            collection.AddImagePath("gallery/a.jpg");
            // The viewfinder was added first, yet after two paths it sits at index 2, so image
            // paths are placed ahead of it.
            Assert.Same(viewfinder, collection.Items[2]);

            var source = new ItemsDataSource<ItemBase>();
            source.setCollection(collection.Items);
            // The count covers both image paths and the viewfinder: 2 + 1 = 3.
            Assert.Equal(3, source.ItemsCount);
            // With no index set, the selected item is the ImageItem decoded from the JPEG written
            // above, and its width of 4 shows the file was really loaded.
            Assert.Equal(4, ((ImageItem)source.SelectedItem).Image.PixelWidth);
            // GetNext(i) and GetPrevious(i) give the neighbour of index i and null past either
            // end: next of 0 is the second image, next of 1 is the viewfinder, and next of 2 and
            // previous of 0 are null.
            Assert.IsType<ImageItem>(source.GetNext(0));
            Assert.Same(viewfinder, source.GetNext(1));
            Assert.Null(source.GetNext(2));
            Assert.Null(source.GetPrevious(0));
            Assert.IsType<ImageItem>(source.GetPrevious(2));
            // Setting the index moves SelectedItem to the item at that position.
            source.SelectedItemIndex = 2;
            Assert.Same(viewfinder, source.SelectedItem);
        }

        [Fact]
        public void ImagesGetTheImageTemplateAndBrush()
        {
            var image = new DataTemplate();
            var other = new DataTemplate();
            var selector = new ScrollerTemplateSelector { ImageTemplate = image, Other = other };
            // The selector picks the template from the type of Content: an ImagePathItem gets
            // ImageTemplate and the viewfinder item gets Other.
            selector.Content = new ImagePathItem();
            Assert.Same(image, selector.ContentTemplate);
            selector.Content = new ViewFinderItem();
            Assert.Same(other, selector.ContentTemplate);

            var bitmap = new BitmapImage();
            var converter = new ImageBrushConverter();
            Assert.Same(bitmap, ((ImageBrush)converter.Convert(bitmap, typeof(Brush), null, null)).ImageSource);
            // A null value still yields a brush, with a null ImageSource, rather than null.
            Assert.Null(((ImageBrush)converter.Convert(null, typeof(Brush), null, null)).ImageSource);
        }

        [Fact]
        public void ShutterSoundLoadsFromAWavAndPlays()
        {
            // A 16-bit mono 8 kHz PCM wave with no samples.
            var wav = new MemoryStream(Encoding.Latin1.GetBytes("RIFF\x24\0\0\0WAVEfmt \x10\0\0\0\x01\0\x01\0\x40\x1F\0\0\x80\x3E\0\0\x02\0\x10\0data\0\0\0\0"));
            // The sound is set from a stream resource before Play; the test passes when neither
            // call throws, even though the wave holds no samples.
            CaptureSoundPlayer.Instance.SetShutterSound(new StreamResourceInfo(wav, "audio/wav"));
            // Play has an event handler's (sender, args) shape, and a null sender is accepted.
            CaptureSoundPlayer.Instance.Play(null, EventArgs.Empty);
        }

        [Theory]
        [InlineData(PageOrientation.LandscapeRight, 800, 480)]
        [InlineData(PageOrientation.PortraitUp, 480, 800)]
        [InlineData(PageOrientation.None, 480, 800)]
        public void ScreenSizeFollowsTheFrameOrientation(PageOrientation orientation, double width, double height)
        {
            // Orient sets a frame with this orientation, or no frame at all for None.
            Orient(orientation);
            Assert.Equal(orientation, Screen.Orientation);
            // Landscape swaps the 480×800 portrait size to 800×480, and with no frame the portrait
            // size is reported, yet IsPortrait is true only for PortraitUp.
            Assert.Equal(width, Screen.Width);
            Assert.Equal(height, Screen.Height);
            Assert.Equal(orientation == PageOrientation.PortraitUp, Screen.IsPortrait);
        }

        [Theory]
        [InlineData(800, 100, 800, 480)]
        [InlineData(800, 160, 1280, 768)]
        [InlineData(853, 150, 1280, 720)]
        public void DisplayResolutionComesFromTheScaleFactor(double hostHeight, int scale, double width, double height)
        {
            // These host values are global; UiTest.Dispose puts them back to 480×800 at scale 100.
            Application.Current.Host.Content.ActualHeight = hostHeight;
            Application.Current.Host.Content.ScaleFactor = scale;
            // The expected sizes match the host size times ScaleFactor/100 with the host width at
            // 480: 800 at 160 gives 1280×768, and 853 at 150 gives 1279.5, expected as 1280.
            Assert.Equal(new Size(width, height), Screen.DisplayResolution);
        }

        [Fact]
        public void OnlyArabicSaudiMirrorsTheControls()
        {
            // A fresh ProgressBar is built after each culture switch, so its flow direction comes
            // from the culture current when it was created.
            CultureInfo.CurrentUICulture = new CultureInfo("ar-SA");
            Assert.Equal(FlowDirection.RightToLeft, new Nokia.CameraLensBase.UserControls.ProgressBar().FlowDirection);
            Assert.Equal(FlowDirection.RightToLeft, RightToLeftUtilsBinding.TextFlowDirection);
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Assert.Equal(FlowDirection.LeftToRight, new Nokia.CameraLensBase.UserControls.ProgressBar().FlowDirection);
            Assert.Equal(FlowDirection.LeftToRight, RightToLeftUtilsBinding.TextFlowDirection);
        }

        [Fact]
        public async Task DelayedActionRunsAfterTheDelayWithoutBlocking()
        {
            // The completion source records the elapsed milliseconds at the moment the action
            // runs, so the test can await it instead of sleeping.
            var ran = new TaskCompletionSource<long>();
            var watch = Stopwatch.StartNew();
            Helpers.ExecuteWithDelay(() => ran.TrySetResult(watch.ElapsedMilliseconds), 50);
            // Checked right after scheduling: ExecuteWithDelay returns before the action has run.
            Assert.False(ran.Task.IsCompleted);
            // The 5 s timeout stops a never-run action from hanging the test, and the lower bound
            // of 45 rather than 50 allows 5 ms of timer slack.
            Assert.True(await ran.Task.WaitAsync(TimeSpan.FromSeconds(5)) >= 45);
        }
    }
}
