namespace Nokia.CameraLensBase.MultiJpeg
{
    using System;

    /// <summary>
    /// Handler for image fetched events.
    /// </summary>
    public delegate void ImageFetchedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Mode in which a multi image is handled.
    /// </summary>
    public enum MultiImageMode
    {
        /// <summary>
        /// The numeric values are explicit, so changing them changes any stored value.
        /// </summary>
        Save = 0,
        Open = 1,
    }
}
