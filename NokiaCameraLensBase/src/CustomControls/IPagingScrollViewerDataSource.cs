namespace Nokia.CameraLensBase.CustomControls
{
    /// <summary>
    /// Data source for a scroll viewer that pages through items one at a time.
    /// </summary>
    public interface IPagingScrollViewerDataSource
    {
        /// <summary>
        /// Null or item semantics at the ends are left to the implementation.
        /// </summary>
        object GetNext(object relativeTo);

        object GetPrevious(object relativeTo);

        object SelectedItem { get; set; }

        int SelectedItemIndex { get; set; }

        int ItemsCount { get; }
    }
}
