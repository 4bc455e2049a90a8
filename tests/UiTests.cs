/*
 * UiTest is the base for UI tests: when a test instance is created it records the application's
 * root visual and UI culture, and its Dispose restores them and resets the host to 480×800 at
 * scale 100. Find and Orient are shared helpers for reaching named template parts and switching
 * the page frame. UiTests builds each user control on its own, reaches its named parts through
 * Find, drives it directly or with TouchScreen gestures, and asserts on properties, transforms and
 * raised events. Because xUnit creates and disposes a test class instance for each test, every
 * test starts from the recorded state whatever the previous one changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Expression.Shapes;
using Microsoft.Phone.Controls;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.UserControls;
using Xunit;

namespace CameraLens.Tests
{
    /// <summary>
    /// The application, its screen and the UI culture are global: each UI test puts them back.
    /// </summary>
    [Collection("UI")]
    public abstract class UiTest : IDisposable
    {
        /// <summary>
        /// Field initializers run when xUnit constructs the instance, before the test body, so they
        /// capture the state that Dispose later restores.
        /// </summary>
        readonly UIElement rootVisual = Application.Current.RootVisual;
        readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        protected static T Find<T>(FrameworkElement view, string name)
        {
            // FindName returns object: the cast throws when the named element is of another type,
            // and a missing name yields null for a reference type T.
            return (T)view.FindName(name);
        }

        protected static void Orient(PageOrientation orientation)
        {
            // None stands for having no frame, so the root visual becomes null; any other
            // orientation gets a fresh PhoneApplicationFrame.
            Application.Current.RootVisual = orientation == PageOrientation.None ? null : new PhoneApplicationFrame { Orientation = orientation };
        }

        public void Dispose()
        {
            Application.Current.RootVisual = rootVisual;
            CultureInfo.CurrentUICulture = culture;
            // Host sizes are not recorded but reset to fixed portrait defaults, the starting point
            // that the screen tests in both files assume.
            var screen = Application.Current.Host.Content;
            screen.ActualWidth = 480;
            screen.ActualHeight = 800;
            screen.ScaleFactor = 100;
        }
    }

    public class UiTests : UiTest
    {
        [Fact]
        public async Task BannerShowsItsTextsTheSecondOnceAndHidesAfterTheDelay()
        {
            var banner = new Banner { Text1 = "first", Text2 = "second", DelayToHide = 20 };
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline inside
            // the BannerHidden handler.
            var hidden = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            banner.BannerHidden += (s, e) => hidden.TrySetResult(true);
            var slide = (TranslateTransform)Find<Grid>(banner, "gridBanner").RenderTransform;
            var text1 = Find<TextBlock>(banner, "textBlockText1");
            var text2 = Find<TextBlock>(banner, "textBlockText2");
            // The texts reach their TextBlocks at construction and again on each later change.
            Assert.Equal(("first", "second"), (text1.Text, text2.Text));
            banner.Text1 = "changed";
            Assert.Equal("changed", text1.Text);
            // Before Show, asking for the second text does nothing: SecondBannerShown stays false.
            banner.ShowSecondTextAndSetDelay();
            Assert.False(banner.SecondBannerShown);

            banner.Show();
            Assert.Equal(Visibility.Visible, banner.Visibility);
            Assert.Equal(0, slide.Y);
            banner.ShowSecondTextAndSetDelay();
            // The second text replaces the first, so the opacities swap to 0 and 1.
            Assert.Equal((0.0, 1.0), (text1.Opacity, text2.Opacity));
            // The hidden event races a 5 s delay, so if the event never comes the test fails
            // instead of hanging.
            Assert.Same(hidden.Task, await Task.WhenAny(hidden.Task, Task.Delay(5000)));
            Assert.Equal(Visibility.Collapsed, banner.Visibility);
            // Once hidden, the grid is parked at -54, one banner height above its shown position.
            Assert.Equal(-54, slide.Y);

            banner.Show();
            // A new Show returns to the first text, and a second request then leaves the first
            // text at full opacity, so the second text is shown only once.
            Assert.Equal((1.0, 0.0), (text1.Opacity, text2.Opacity));
            banner.ShowSecondTextAndSetDelay();
            Assert.Equal(1, text1.Opacity);
        }

        [Theory]
        [InlineData(true, PageOrientation.PortraitUp, true, 72, 408)]
        [InlineData(true, PageOrientation.LandscapeLeft, true, 54, 624)]
        [InlineData(false, PageOrientation.LandscapeLeft, false, 54, 624)]
        public void BannerTakesTheSizesOfItsOrientationAndHidesByThem(bool portrait, PageOrientation orientation, bool expanding, double height, double maxWidth)
        {
            Orient(orientation);
            var banner = new Banner { IsPortraitSupported = portrait, IsPortraitExpandingSupported = expanding };
            var text = Find<TextBlock>(banner, "textBlockText1");
            // A layout pass runs before the sizes are read.
            banner.UpdateLayout();
            // The portrait sizes 72 and 408 apply only with both flags set and a PortraitUp frame;
            // in landscape the sizes are 54 and 624 whichever flags are set.
            Assert.Equal(height, banner.GetHeight());
            Assert.Equal(maxWidth, text.MaxWidth);

            int hidden = 0;
            banner.BannerHidden += (s, e) => hidden++;
            banner.Show();
            banner.Hide();
            Assert.Equal(Visibility.Collapsed, banner.Visibility);
            Assert.Equal(1, hidden);
            // Hide collapses the banner, raises BannerHidden once and moves the grid up by its own
            // height, for example -72 in portrait.
            Assert.Equal(-height, ((TranslateTransform)Find<Grid>(banner, "gridBanner").RenderTransform).Y);
        }

        [Fact]
        public void AboutPageTextsLandInTheirBlocks()
        {
            var page = new BaseAboutPage
            {
                VersionText = "1.2", ServiceTermsText = "terms", PrivacyPolicyText = "privacy", CopyrightText = "(c)",
                NokiaCopyrightText = "nokia", ThirdPartyCopyrightText = "others", ExtraLegalText = "legal",
            };
            var expected = new Dictionary<string, string>
            {
                { "VersionBlock", "1.2" }, { "ServiceTermsBlock", "terms" }, { "PrivacyPolicyBlock", "privacy" }, { "CopyrightBlock", "(c)" },
                { "NokiaCopyrightBlock", "nokia" }, { "ThirdPartyCopyrightBlock", "others" }, { "ExtraLegalTextBlock", "legal" },
            };
            foreach (var block in expected)
            {
                // Some blocks are TextBlocks and others HyperlinkButtons: the pattern match reads
                // Text from the former and falls back to the button's Content, so the loop works
                // without knowing which kind each name is.
                object shown = page.FindName(block.Key) is TextBlock text ? text.Text : Find<HyperlinkButton>(page, block.Key).Content;
                Assert.Equal(block.Value, shown);
            }
            page.SetExtraLegalTextFlowDirection(FlowDirection.RightToLeft);
            Assert.Equal(FlowDirection.RightToLeft, Find<TextBlock>(page, "ExtraLegalTextBlock").FlowDirection);
        }

        [Fact]
        public void MenuRunsThePickedEntryClosesAndClearsThePick()
        {
            var menu = new ApplicationBarExtensionMenu();
            var picked = new List<string>();
            int changes = 0;
            // OpenChanged counts every change, both opening and closing.
            menu.OpenChanged += (s, e) => changes++;
            menu.AddEntry("a", () => picked.Add("a"));
            menu.AddEntry("b", () => picked.Add("b"));
            var list = Find<ListBox>(menu, "List");
            // Entries appear in ItemsSource as menu item objects, in the order they were added.
            var entries = list.ItemsSource.Cast<ApplicationBarExtensionMenuItem>().ToList();
            Assert.Equal(new[] { "a", "b" }, entries.Select(e => e.Title));
            Assert.False(menu.IsOpen);

            menu.Show();
            Assert.True(menu.IsOpen);
            Assert.Equal(1, changes);
            // Picking an item in the ListBox runs its action, closes the menu (the second
            // OpenChanged) and clears the selection.
            list.SelectedItem = entries[1];
            Assert.Equal(new[] { "b" }, picked);
            Assert.False(menu.IsOpen);
            Assert.Equal(2, changes);
            Assert.Null(list.SelectedItem);

            menu.Show();
            // The cleared selection lets the same entry be picked again: selecting it a second
            // time runs its action once more.
            list.SelectedItem = entries[1];
            Assert.Equal(new[] { "b", "b" }, picked);
        }

        /// <summary>
        /// The view's 300 px track with 4 steps: 100 px a step.
        /// </summary>
        static ImageSlider Slider(out Grid root, out TranslateTransform highlight)
        {
            // Count 4 gives selections 0 to 3, and UpdateLayout sizes the track before any gesture
            // is measured.
            var slider = new ImageSlider { Count = 4 };
            slider.UpdateLayout();
            root = Find<Grid>(slider, "ImagePickerRoot");
            highlight = Find<TranslateTransform>(slider, "HighlightTranslate");
            return slider;
        }

        [Fact]
        public void SliderDragSnapsToTheNearestStepAndATapSelects()
        {
            var slider = Slider(out Grid root, out TranslateTransform highlight);
            int changed = 0;
            slider.SelectionChanged += (s, e) => changed++;
            // A drag to y 160 is 1.6 steps, which snaps to the nearest step 2, so the highlight
            // sits at 2 × 100 = 200.
            TouchScreen.Manipulate(root, new Point(0, 160));
            Assert.Equal(2, slider.CurrentSelection);
            Assert.Equal(200, highlight.Y);
            Assert.Equal(2, changed);

            // A tap at y 90 is 0.9 steps, which rounds to 1, so the highlight sits at 100 and one
            // more SelectionChanged is raised.
            TouchScreen.Tap(root, new Point(0, 90));
            Assert.Equal(1, slider.CurrentSelection);
            Assert.Equal(100, highlight.Y);
            Assert.Equal(3, changed);
        }

        [Fact]
        public void SliderClampsToItsTrackAndMovesQuietlyWhenSetInCode()
        {
            var slider = Slider(out Grid root, out TranslateTransform highlight);
            var scale = Find<ScaleTransform>(slider, "TrackScale");
            int changed = 0;
            slider.SelectionChanged += (s, e) => changed++;
            // A drag far past the end at 1000 is clamped to the last step, 3, at 300, with a
            // single event.
            TouchScreen.Manipulate(root, new Point(0, 1000));
            Assert.Equal(3, slider.CurrentSelection);
            Assert.Equal(300, highlight.Y);
            // The track scale matches selection/(Count-1): 3/3 = 1 here, and 2/3 after selecting 2
            // below.
            Assert.Equal(1, scale.ScaleY, 6);
            Assert.Equal(1, changed);

            // Setting the selection in code clamps -5 to 0 and raises no SelectionChanged.
            slider.SetCurrentSelection(-5);
            Assert.Equal(0, slider.CurrentSelection);
            Assert.Equal(0, highlight.Y);
            // A tap at 40 rounds to step 0, which is already selected, so no event is raised.
            TouchScreen.Tap(root, new Point(0, 40));
            Assert.Equal(1, changed);

            slider.SetCurrentSelection(2);
            Assert.Equal(200, highlight.Y);
            Assert.Equal(2 / 3.0, scale.ScaleY, 6);
            Assert.Equal(1, changed);
            // Changing Count sends the selection and highlight back to 0.
            slider.Count = 6;
            Assert.Equal(0, slider.CurrentSelection);
            Assert.Equal(0, highlight.Y);
        }

        [Fact]
        public void SliderDoneButtonRaisesDoneOnceUntilEnabled()
        {
            var slider = new ImageSlider();
            var button = Find<RoundButton>(slider, "DoneButton");
            int done = 0;
            slider.Done += (s, e) => done++;
            TouchScreen.Tap(button, new Point());
            TouchScreen.Tap(button, new Point());
            // The first tap raises Done and blocks later taps until EnableButton is called, so the
            // second tap is ignored.
            Assert.Equal(1, done);
            slider.EnableButton();
            TouchScreen.Tap(button, new Point());
            Assert.Equal(2, done);
        }

        [Fact]
        public void ProgressBarReachesThePercentageAndResets()
        {
            var bar = new Nokia.CameraLensBase.UserControls.ProgressBar();
            bar.SetPercentage(50);
            // Before a width is set, setting a percentage has no effect.
            Assert.Equal(0, bar.GetPercentage());
            bar.SetWidth(480);
            bar.SetPercentage(25);
            Assert.Equal(480, bar.GetWidth());
            // The fill is that percentage of the set width: 25% of 480 = 120.
            Assert.Equal(120, Find<Rectangle>(bar, "ProgresBarElement").Width);
            Assert.Equal(25, bar.GetPercentage());
            bar.Reset();
            Assert.Equal(0, bar.GetPercentage());
        }

        [Fact]
        public void EllipseTurnsTheRingToTheProgress()
        {
            // Progress below VisibleAfterProgress hides the fill arc.
            var ellipse = new ProgressEllipse { VisibleAfterProgress = 10 };
            var fill = Find<Arc>(ellipse, "ArcInline");
            ellipse.SetProgress(33);
            // The angle is progress × 3.6 with the fraction dropped: 33 × 3.6 = 118.8 gives 118,
            // 60 gives 216 and 100 gives 360.
            Assert.Equal(118, fill.EndAngle);

            ellipse.SetProgress(5);
            // At 5, below the threshold of 10, the fill is collapsed and its angle reset to 0.
            Assert.Equal(Visibility.Collapsed, fill.Visibility);
            Assert.Equal(0, fill.EndAngle);
            ellipse.SetProgress(60);
            Assert.Equal(Visibility.Visible, fill.Visibility);
            Assert.Equal(1, fill.Opacity);
            Assert.Equal(216, fill.EndAngle);

            ellipse.SetProgress(100);
            Assert.Equal(360, fill.EndAngle);
            // At full progress all three arcs turn transparent.
            Assert.All(new[] { "ArcInline", "ArcInlineBackground", "ArcOutline" }, name => Assert.Equal(0, Find<Arc>(ellipse, name).Opacity));
        }

        [Fact]
        public void EllipseShowsHidesAndStaysInsideTheViewfinder()
        {
            var ellipse = new ProgressEllipse { Visibility = Visibility.Collapsed };
            int faded = 0;
            ellipse.FadeOutAnimationCompleted += (s, e) => faded++;
            ellipse.Show();
            Assert.Equal(Visibility.Visible, ellipse.Visibility);
            // Show makes the ellipse visible and the outline fully opaque.
            Assert.Equal(1, Find<Arc>(ellipse, "ArcOutline").Opacity);
            ellipse.SetProgress(50);
            Assert.Equal(1, Find<Arc>(ellipse, "ArcInline").Opacity);
            ellipse.Hide();
            // Hide collapses the ellipse, resets the fill angle to 0 and raises
            // FadeOutAnimationCompleted once.
            Assert.Equal(Visibility.Collapsed, ellipse.Visibility);
            Assert.Equal(0, Find<Arc>(ellipse, "ArcInline").EndAngle);
            Assert.Equal(1, faded);

            ellipse.AlignToPoint(new Point(20, 700), new Size(480, 640));
            // The point's y of 700 is past the 640 px viewfinder, yet the top margin is 540, so
            // the ellipse is kept inside the viewfinder and aligned to the left.
            Assert.Equal(new Thickness(0, 540, 0, 0), ellipse.Margin);
            Assert.Equal(HorizontalAlignment.Left, ellipse.HorizontalAlignment);
            ellipse.AlignToCenter();
            // Centring clears the margin set by AlignToPoint.
            Assert.Equal(new Thickness(), ellipse.Margin);
            Assert.Equal(VerticalAlignment.Center, ellipse.VerticalAlignment);
        }

        [Fact]
        public void ViewfinderShowsTheDeviceUntilDisposed()
        {
            var viewfinder = new BaseViewfinder();
            var device = new object();
            viewfinder.Initialize(device);
            // Initialize fills the rectangle with a VideoBrush whose Source is the given device
            // object.
            Assert.Same(device, ((VideoBrush)viewfinder.ViewfinderRectangle.Fill).Source);
            viewfinder.Dispose();
            // Dispose removes the brush, leaving Fill null.
            Assert.Null(viewfinder.ViewfinderRectangle.Fill);
        }
    }
}
