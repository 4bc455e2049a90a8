// Stand-in for the native HDRPanoEngine's media-library flusher (a WinRT component on the phone).
// There is no native media-library cache here, so there is nothing to flush.

namespace HDRPanoEngine
{
    public class ZMediaLibFlusher
    {
        public bool FlushMediaLib()
        {
            return true;
        }
    }
}
