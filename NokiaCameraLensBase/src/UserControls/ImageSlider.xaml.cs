/*
 * A vertical slider control that maps a position along a track to one of Count evenly spaced
 * slots, raising SelectionChanged when the chosen slot changes and Done when its button is
 * pressed. Dragging moves the highlight offset (HighlightTranslate.Y) freely within the track and
 * switches the selection to the nearest slot as it passes. Releasing animates the highlight onto
 * that slot's exact offset. Tapping jumps straight to the nearest slot. Each place that moves the
 * highlight also sets TrackScale.ScaleY to the offset divided by the track height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace Nokia.CameraLensBase.UserControls
{
    public partial class ImageSlider : UserControl
    {
        /// <summary>
        /// Pixels between adjacent slots: track height over Count - 1, so slot 0 sits at offset 0
        /// and the last slot at the full height; e.g. height 300 and Count 4 give 100.
        /// </summary>
        float slotHeight;
        
        public event EventHandler SelectionChanged;
        public event EventHandler Done;

        public int CurrentSelection { get; set; }
       
        private int _count;

        public int Count
        {
            get { return _count; }
            // Assigning Count resets the selection and highlight to the top through Init.
            set
            {
                _count = value;
                this.Init(_count);
            }
        }

        public ImageSource IconImage
        {
            get { return DoneButton.Image; }
            set { DoneButton.Image = value; }
        }

        public ImageSlider()
        {
            this.CurrentSelection = 0;
            InitializeComponent();
            this.LayoutUpdated += ImagePicker_LayoutUpdated;
        }

        /// <summary>
        /// Runs on every layout pass, so slotHeight follows the track's current ActualHeight.
        /// </summary>
        void ImagePicker_LayoutUpdated(object sender, EventArgs e)
        {
            this.InitSizes();
        }


        public void EnableButton()
        {
            this.DoneButton.IsEnabled = true;
        }

        public void DisableButton()
        {
            this.DoneButton.IsEnabled = false;
        }

        void InitSizes()
        {
            slotHeight = (float)ImagePickerScaleTrack.ActualHeight / (Count - 1);
        }

        public void Init(int num)
        {
            // Writes the backing field rather than Count, since the Count setter calls Init again.
            this._count = num;
            // The selection is reset without raising SelectionChanged.
            this.CurrentSelection = 0;
            this.InitSizes();
            HighlightTranslate.Y = 0;
            TrackScale.ScaleY = (float)(HighlightTranslate.Y / ImagePickerScaleTrack.ActualHeight);
        }

        private void SetSelection(int sel)
        {
            sel = Math.Min(Math.Max(sel, 0), Count - 1);
            this.CurrentSelection = sel;
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new EventArgs());
            }
        }

        private void TapSelection(int sel)
        {
            // Clamps into 0..Count - 1, so an out-of-range slot from a tap lands on the first or
            // last slot.
            sel = Math.Min(Math.Max(sel, 0), Count - 1);
            this.CurrentSelection = sel;
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Moves the highlight to the slot's exact offset without raising SelectionChanged;
        /// UpdateLayout applies the new transforms immediately.
        /// </summary>
        public void SetCurrentSelection(int sel)
        {
            sel = Math.Min(Math.Max(sel, 0), Count - 1);
            this.CurrentSelection = sel;
            this.HighlightTranslate.Y = this.CurrentSelection * (this.ImagePickerScaleTrack.ActualHeight / (Count - 1f));
            this.TrackScale.ScaleY = (float)(this.HighlightTranslate.Y / this.ImagePickerScaleTrack.ActualHeight);
            this.ImagePickerRoot.UpdateLayout();
        }

        private void Scroller_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Each delta is added to the stored offset and clamped to 0..track height, so
            // successive deltas accumulate in HighlightTranslate.Y.
            float offsetDetectTop = Math.Min(Math.Max((float)this.HighlightTranslate.Y + (float)e.DeltaManipulation.Translation.Y, 0.0f), (float)this.ImagePickerScaleTrack.ActualHeight);
            // Nearest slot by rounding, e.g. offset 160 with slotHeight 100 gives 1.6, rounded to
            // 2.
            int curNewSel = Convert.ToInt32(Math.Round(offsetDetectTop / slotHeight));

            if (curNewSel != this.CurrentSelection)
            {
                this.SetSelection(curNewSel);   
            }

            this.HighlightTranslate.Y = offsetDetectTop;
            this.TrackScale.ScaleY = (float)(this.HighlightTranslate.Y / this.ImagePickerScaleTrack.ActualHeight);
        }

        private void Scroller_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tap's Y relative to ImagePickerRoot is divided by slotHeight and rounded to a
            // slot index.
            int curNewSel = Convert.ToInt32(Math.Round(e.GetPosition(ImagePickerRoot).Y / slotHeight));

            if (curNewSel != this.CurrentSelection)
            {
                this.TapSelection(curNewSel);
            }

            // The highlight snaps to the selected slot's offset even when the selection did not
            // change.
            this.HighlightTranslate.Y = this.CurrentSelection * (this.ImagePickerScaleTrack.ActualHeight / (Count - 1f));
            this.TrackScale.ScaleY = (float)(this.HighlightTranslate.Y / this.ImagePickerScaleTrack.ActualHeight);
        }

        private void Scroller_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }

        private void Scroller_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            double desiredYPos = this.HighlightTranslate.Y;
            double minYPos = this.CurrentSelection * (this.ImagePickerScaleTrack.ActualHeight / (Count - 1f));
                       
            // Only starts the snap animation when the highlight rests more than 2 pixels from the
            // slot's offset.
            if (Math.Abs(desiredYPos - minYPos) > 2.0)
            {
                float yPos = CurrentSelection * ((float)this.ImagePickerScaleTrack.ActualHeight / (Count - 1.0f));

                SliderAnimationSettings.From = HighlightTranslate.Y;
                SliderAnimationSettings.To = yPos;

                TrackScaleAnimationSettings.From = this.TrackScale.ScaleY;
                TrackScaleAnimationSettings.To = (float)(yPos / this.ImagePickerScaleTrack.ActualHeight);

                SliderAnimation.Begin();
            }          
        }

        #region Animation

        private void SliderAnimation_Completed(object sender, EventArgs e)
        {
            // Raises SelectionChanged again for the settled slot once the snap animation finishes.
            this.SetSelection(this.CurrentSelection);
        }
        #endregion

        private void RoundButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled after Done until EnableButton is called.
            this.DoneButton.IsEnabled = false;
            if (this.Done != null)
            {
                this.Done(this, new EventArgs());
            }
        }
    }
}
