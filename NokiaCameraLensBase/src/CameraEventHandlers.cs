namespace Nokia.CameraLensBase
{
    /// <summary>
    /// Handler for auto focus events.
    /// </summary>
    public delegate void AutoFocusEventHandler(object sender, AutoFocusEventArgs e);

    /// <summary>
    /// Handler for image captured events.
    /// </summary>
    public delegate void ImageCapturedEventhandler(object sender, ImageCapturedEventArgs e);
}
