using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Devices;

namespace Nokia.CameraLensBase
{
    /// <summary>
    /// Base viewfinder control
    /// </summary>
    public class BaseViewfinder : UserControl
    {
        /// <summary>
        /// Gets the viewfinder rectangle.
        /// </summary>
        /// <value>
        /// The viewfinder rectangle.
        /// </value>
        public Rectangle ViewfinderRectangle { get; private set; }

        /// <summary>
        /// Gets the viewfinder video brush.
        /// </summary>
        /// <value>
        /// The viewfinder video brush.
        /// </value>
        private VideoBrush ViewfinderVideoBrush { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewfinder" /> class.
        /// </summary>
        public BaseViewfinder()
        {
            this.ViewfinderVideoBrush = new VideoBrush();
            this.ViewfinderRectangle = new Rectangle();
        }

        /// <summary>
        /// Bind the viewfinder object to a capture device
        /// </summary>
        /// <param name="captureDevice">The capture device to bind to.</param>
        public virtual void Initialize(object captureDevice)
        {
            // The brush is only attached as the fill after the source is set, so the rectangle
            // never shows an unsourced brush.
            this.ViewfinderVideoBrush.SetSource(captureDevice);
            this.ViewfinderRectangle.Fill = this.ViewfinderVideoBrush;
        }

        /// <summary>
        /// Dispose and release all acquired resources
        /// </summary>
        public virtual void Dispose()
        {
            // Only detaches the brush from the rectangle; Initialize can attach it again with a
            // new device.
            this.ViewfinderRectangle.Fill = null;
        }
    }
}
