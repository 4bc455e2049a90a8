using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Nokia.CameraLensBase.RightToLeft;

namespace Nokia.CameraLensBase.UserControls
{
    /// <summary>
    /// A progress bar. Shows the progress of an operation.
    /// </summary>
    public partial class ProgressBar : UserControl
    {
        public const int DefaultAnimationDurationMilliSeconds = 500;

        public ProgressBar()
        {
            InitializeComponent();
            // Runs once at construction, so a UI culture change afterwards does not flip an
            // existing bar.
            RightToLeftUtils.InvertIfRightToLeftCulture(this);
        }
        
        /// <summary>
        /// Sets both the control and its grid, because GetWidth reads the grid and not the control.
        /// </summary>
        public void SetWidth(double pixelWidth)
        {
            Width = pixelWidth;
            LayoutRoot.Width = pixelWidth;
        }

        /// <summary>
        /// Hides UserControl.Background so the brush lands on the grid behind the filled rectangle.
        /// </summary>
        public new Brush Background
        {
            get
            {
                return LayoutRoot.Background;
            }

            set
            {
                LayoutRoot.Background = value;
            }
        }

        /// <summary>
        /// Returns the width of the progressbar.
        /// </summary>
        /// <returns>The absolute number of pixels on screen.</returns>
        public double GetWidth()
        {
            return LayoutRoot.Width;
        }

        /// <summary>
        /// Returns the width of the progressbar as percentage from the max width.
        /// </summary>
        /// <returns></returns>
        public double GetPercentage()
        {
            try
            {
                // With no layout yet ActualWidth is 0, and double division would give infinity or
                // NaN rather than throw, so this check is what returns 0.
                if (ActualWidth == 0)
                {
                    return 0;
                }

                // Example: a 120 px element in a 480 px control gives 25.
                return ProgresBarElement.Width * 100.0d / ActualWidth;
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Resets the progressbar to normal.
        /// 
        /// Call this method before using SetPercentageFast if the progress is being reset to 0. Otherwise the progressbar will
        /// become really slow.
        /// 
        /// Note: Currently SetPercentage and SetPercentageFast don't animate towards 0 percent from any value other than 0.
        /// </summary>
        public void Reset()
        {
            // Queued on the dispatcher so it runs after any SetPercentage already queued and can
            // be called from any thread.
            Dispatcher.BeginInvoke(() =>
                {
                    if (ProgressAnimation.GetCurrentState() == ClockState.Active)
                    {
                        ProgressAnimation.Stop();
                    }

                    // An active animation holds Width at its animated value, so it is stopped
                    // first or this assignment would not show.
                    ProgresBarElement.Width = 0;
                });
        }

        private void SetAnimationProperties(int percentage, int durationms)
        {
            // The target is in pixels of the current ActualWidth; 50 on a 480 px bar gives 240. A
            // resize after the call does not rescale it.
            WidthAnimation.To = percentage / 100.0d * ActualWidth;
            WidthAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(durationms));
        }

        /// <summary>
        /// Update the progress bar to the wanted width.
        /// </summary>
        /// <param name="percentage">The percentage that the progressbar should be according to it's current state. 100 = Full updated.</param>
        /// <param name="durationms">The duration of the update animation in milliseconds. The default is 500.</param>
        public void SetPercentage(int percentage, int durationms)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    if (ProgressAnimation.GetCurrentState() == ClockState.Active)
                    {
                        // Pause, retarget, resume: the running animation heads for the new target
                        // without restarting the storyboard.
                        ProgressAnimation.Pause();
                        SetAnimationProperties(percentage, durationms);
                        ProgressAnimation.Resume();
                    }
                    else
                    {
                        SetAnimationProperties(percentage, durationms);
                        ProgressAnimation.Begin();
                    }
                });
        }

        /// <summary>
        /// Update the progress bar to the wanted width.
        /// </summary>
        /// <param name="percentage">The percentage that the progressbar should be according to it's current state. 100 = Full updated.</param>
        public void SetPercentage(int percentage)
        {
            SetPercentage(percentage, DefaultAnimationDurationMilliSeconds);
        }
    }
}
