/*
 * Drives a circular progress indicator built from XAML storyboards and arc shapes. Show fades it
 * in from transparent, and SetProgress animates the inner arc's end angle toward the percentage
 * converted to degrees. Reaching 100 runs a fill-and-fade-out. When the fade-out completes, the
 * control collapses, resets the arc to 0 and raises FadeOutAnimationCompleted. AlignToCenter and
 * AlignToPoint position it within its parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Nokia.CameraLensBase.UserControls
{
    /// <summary>
    /// A progress ellipse. Shows the progress of an operation.
    /// </summary>
    public partial class ProgressEllipse : UserControl
    {
        public EventHandler FadeOutAnimationCompleted;

        /// <summary>
        /// Progress values below this keep the fill hidden; with the default of 0, any non-negative
        /// progress shows it.
        /// </summary>
        public int VisibleAfterProgress { get; set; }

        public ProgressEllipse()
        {
            InitializeComponent();
            VisibleAfterProgress = 0;
        }

        public void MakeOnePulseEffect()
        {
            this.BounceAnimation.Begin();
        }

        public void StartOpacityBlinking()
        {
            OpacityPulseAnimation.Begin();
        }

        public void StopOpacityBlinking()
        {
            OpacityPulseAnimation.Stop();
            // Restores full outline opacity after the pulse animation stops.
            ArcOutline.Opacity = 1.0;
        }

        public void Hide()
        {
            FadeOutAnimation.Begin();
        }

        private void FadeOutAnimation_Completed(object sender, System.EventArgs e)
        {
            Visibility = System.Windows.Visibility.Collapsed;
            // Resetting the angle means the next Show starts with an empty arc.
            ArcInline.EndAngle = 0;
            if (FadeOutAnimationCompleted != null)
            {
                this.FadeOutAnimationCompleted(this, new EventArgs());
            }
        }

        public void Show()
        {
            ArcOutline.Opacity = 0;
            ArcInlineBackground.Opacity = 0;
            ArcInline.Opacity = 0;

            Visibility = System.Windows.Visibility.Visible;
            // Pausing the fade-out keeps a pending hide from completing and collapsing the control
            // while it fades back in.
            FadeOutAnimation.Pause();
            FadeInAnimation.Begin();
        }

        private int ProgressInDegrees(int percentage)
        {
            // Integer arithmetic truncates: 25 gives 90, and 99 gives 356 (35640 / 100).
            return percentage * 360 / 100;
        }

        public void SetProgress(int progress)
        {
            if (progress < VisibleAfterProgress)
            {
                ArcInline.EndAngle = 0;
                ArcInline.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (progress >= 100)
            {
                // At 100 this is 360, a full circle, animated by the fill-and-fade-out storyboard.
                FadeOutProgressAnimator.To = ProgressInDegrees(progress);
                FillAndFadeOutAnimation.Begin();
            }
            else
            {
                if (ArcInline.Visibility == System.Windows.Visibility.Collapsed || ArcInline.Opacity == 0)
                {
                    // A fill that was hidden, or made transparent by Show, reappears at half a turn
                    // and fades in while it animates to the real angle.
                    ArcInline.EndAngle = 180;
                    ArcInline.Opacity = 0;
                    ArcInline.Visibility = System.Windows.Visibility.Visible;
                    FadeInFillAnimation.Begin();
                }

                ProgressAnimator.To = ProgressInDegrees(progress);
                ProgressAnimation.Begin();
            }
        }

        /// <summary>
        /// Align the progressEllipse to center of the screen
        /// </summary>
        public void AlignToCenter()
        {
            this.Margin = new Thickness(0, 0, 0, 0);
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        /// <summary>
        /// Align the progress ellipse to the given point
        /// </summary>
        /// <param name="pos"></param>
        public void AlignToPoint(Point pos, Size viewFinderSize)
        {
            Thickness marginArc = new Thickness();
            // Centres the ellipse on the point, then clamps it inside the viewfinder. With a
            // 640-wide viewfinder and a 100-wide layout root, X 620 gives 570, which is capped to
            // 540, and X 30 gives -20, which is raised to 0.
            marginArc.Left = Math.Min(viewFinderSize.Width - this.LayoutRoot.Width, Math.Max(0, pos.X - this.LayoutRoot.Width / 2));
            marginArc.Top = Math.Min(viewFinderSize.Height - this.LayoutRoot.Height, Math.Max(0, pos.Y - this.LayoutRoot.Height / 2));

            this.Margin = marginArc;

            // Left and Top alignment make the margin an offset from the parent's top-left corner.
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        }
    }
}
