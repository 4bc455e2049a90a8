/*
 * A banner control that starts collapsed, slides in when Show is called, can then animate in a
 * second text and schedule its own hiding, and raises BannerHidden once the hide storyboard has
 * finished. The two private in-process flags gate Show and Hide so that repeated calls do not
 * restart an animation that is already running. Each flag is cleared by the other method or by its
 * storyboard's Completed handler. On every layout pass, when portrait support is enabled, the
 * banner and text sizes are set for the current orientation. The hide animation's end value is
 * kept equal to the negative banner height. The expected order is Show, then
 * ShowSecondTextAndSetDelay while the banner is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Nokia.CameraLensBase.Device;
using Nokia.CameraLensBase.RightToLeft;

namespace Nokia.CameraLensBase
{
    public partial class Banner : UserControl
    {
        /// <summary>
        /// Both properties are registered without metadata, so they have no default value and no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty Text1Property =
            DependencyProperty.Register(
                "Text1", 
                typeof(string), 
                typeof(Banner), 
                null
                );
        public static readonly DependencyProperty Text2Property =
            DependencyProperty.Register(
                "Text2", 
                typeof(string), 
                typeof(Banner), 
                null
                );

        /// <summary>
        /// Pixel sizes applied by OnLayoutUpdated: the maximum text block widths and the banner
        /// heights for each orientation, plus the extra bottom space added to an expanded portrait
        /// banner.
        /// </summary>
        private const int textBlockLandscapeMaxWidth = 624;
        private const int textBlockPortraitMaxWidth = 408;
        private const int landscapeHeight = 54;
        private const int portraitHeight = 72;
        private const int portraitBottomExtraMargin = 10;

        /// <summary>
        /// Time in milliseconds before the scheduled Hide runs. It is given to
        /// Helpers.ExecuteWithDelay together with the show animation's duration.
        /// </summary>
        private int delayToHide = 3 * 1000;
        public int DelayToHide
        {
            get { return delayToHide; }
            set { delayToHide = value; }
        }
        /// <summary>
        /// ShowSecondTextAndSetDelay sets this and acts only while it is false. Because it is
        /// public, a caller must set it back to false before the second text can be shown again.
        /// </summary>
        public bool SecondBannerShown = false;

        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set
            {
                // Set the value.
                SetValue(Text1Property, value);
            }
        }

        /// <summary>
        /// Clearing the flag lets a later Show call start the show storyboard again.
        /// </summary>
        private void storyboardShowBanner_Completed(object sender, EventArgs e)
        {
            IsShowingInProcess = false;
        }

        public string Text2
        {
            get { return (string) GetValue(Text2Property); }
            set
            {
                SetValue(Text2Property, value);
            }
        }

        /// <summary>
        /// OnLayoutUpdated changes no sizes unless IsPortraitSupported is true.
        /// IsPortraitExpandingSupported lets the portrait banner grow beyond its fixed height to
        /// fit taller text.
        /// </summary>
        public bool IsPortraitSupported = false;
        public bool IsPortraitExpandingSupported = false;

        /// <summary>
        /// Show clears the hiding flag and Hide clears the showing flag, so each method can
        /// interrupt the other but not repeat itself.
        /// </summary>
        private bool IsHidingInProcess = false;
        private bool IsShowingInProcess = false;

        public Banner()
        {
            this.InitializeComponent();
            this.Visibility = System.Windows.Visibility.Collapsed;
            RightToLeftUtils.InvertIfRightToLeftCulture(this);
            // Sizing runs again on every layout pass, so orientation changes and text height
            // changes are picked up without an explicit call.
            this.LayoutUpdated += OnLayoutUpdated;
        }

        public event EventHandler BannerHidden;

        public void Show()
        {
            // A call while a show is already running is ignored. A call during hiding goes ahead
            // and stops the hide storyboard.
            if( !IsShowingInProcess )
            {
                IsHidingInProcess = false;
                IsShowingInProcess = true;
                Visibility = System.Windows.Visibility.Visible;
                
                // Stop possible hiding.
                storyboardHideBanner.Stop();

                // Put the startup translation on and show the banner.
                storyboardShowBanner.Begin(); 
            }
        }

        /// <summary>
        /// The hide delay also covers the show animation, e.g. 3000 plus a 300 ms animation hides
        /// after 3300 ms.
        /// </summary>
        public void ShowSecondTextAndSetDelay()
        {
            // Requires the banner to be visible, which Show ensures, and acts only once until
            // SecondBannerShown is reset.
            if( Visibility == System.Windows.Visibility.Visible &&
                SecondBannerShown == false )
            {
                storyboardShowSecondText.Begin();
                SecondBannerShown = true;
                // The Hide call is scheduled without being cancelled later. If a hide is already
                // running when it fires, the hiding flag turns it into a no-op.
                Helpers.ExecuteWithDelay ( () => { Hide(); },
                    DelayToHide + (int)animationShowBanner.Duration.TimeSpan.TotalMilliseconds );
            }
        }

        public void Hide()
        {
            // Repeated calls while the hide storyboard runs are ignored.
            if (!IsHidingInProcess)
            {
                IsHidingInProcess = true;
                IsShowingInProcess = false;

                //Pause showing storyboards
                storyboardShowBanner.Pause();
                storyboardShowSecondText.Pause();

                //Start to hide banner
                storyboardHideBanner.Begin();
            }
        }

        public double GetHeight()
        {
            // Returns the explicit Height that OnLayoutUpdated assigns, not the rendered
            // ActualHeight.
            return LayoutRoot.Height;
        }

        private void storyboardHideBanner_Completed(object sender, EventArgs e)
        {
            IsHidingInProcess = false;
            // The banner is collapsed only after the slide-out animation has finished, so that the
            // animation stays visible.
            this.Visibility = System.Windows.Visibility.Collapsed;

            if( BannerHidden != null )
            {
                BannerHidden( this, new EventArgs() );
            }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (IsPortraitSupported)
            {
                if (Screen.IsPortrait)
                {
                    // Set minimal height for one-text portrait state. 
                    LayoutRoot.MinHeight = portraitHeight;
                    gridBanner.MinHeight = portraitHeight;

                    // Example: with text block heights of 90 and 40 and expanding enabled, 90
                    // exceeds 72, so the height becomes 100 and the hide animation ends at -100.
                    // Otherwise the banner stays 72 tall.
                    int height = this.getActualHeight();
                    if (IsPortraitExpandingSupported && height > portraitHeight)
                    {
                        height += portraitBottomExtraMargin;
                        LayoutRoot.Height = height;
                        gridBanner.Height = height;
                        // Setting the hide animation's end value to the negative height makes it
                        // move the banner by exactly its current height.
                        animationHideBanner.To = -height;
                    }
                    else
                    {
                        LayoutRoot.Height = portraitHeight;
                        gridBanner.Height = portraitHeight;
                        animationHideBanner.To = -portraitHeight;   
                    }

                    textBlockText1.MaxWidth = textBlockPortraitMaxWidth;
                    textBlockText2.MaxWidth = textBlockPortraitMaxWidth;   
                }
                else //landscape 
                {
                    // Set landscape sizes. 
                    LayoutRoot.MinHeight = landscapeHeight;
                    gridBanner.MinHeight = landscapeHeight;
                    LayoutRoot.Height = landscapeHeight;
                    gridBanner.Height = landscapeHeight;
                    animationHideBanner.To = -landscapeHeight;
                    textBlockText1.MaxWidth = textBlockLandscapeMaxWidth;
                    textBlockText2.MaxWidth = textBlockLandscapeMaxWidth;
                }
            }
        }

        private int getActualHeight()
        {
            // Takes the taller of the two text blocks, truncating any fraction when converting to
            // int.
            return (int)Math.Max(textBlockText1.ActualHeight, textBlockText2.ActualHeight);
        }
    }
}
