using System.Runtime.CompilerServices;

namespace HDRPanoEngineWrapper
{
    /// <summary>
    /// Thin pass-through to one native engine instance; tracker and stitcher state live in that
    /// instance, so all calls share it.
    /// </summary>
    public class CHDRPanoEngineWrapper
    {
        HDRPanoEngine.CHDRPanoEngine engine;

        public CHDRPanoEngineWrapper()
        {
            engine = new HDRPanoEngine.CHDRPanoEngine();
        }

        public void AddImageToStitcher(byte[] jpegData, int distanceX, int distanceY)
        {
            engine.AddImageToStitcher(jpegData, distanceX, distanceY);
        }

        public bool CaptureTracker()
        {
            return engine.CaptureTracker();
        }

        public byte[] GetPreviewImage()
        {
            return engine.GetPreviewImage();
        }

        public byte[] GetStitchedImage()
        {
            return engine.GetStitchedImage();
        }

        public int GetStitcherProgress(out bool previewAvailable)
        {
            // Passing false queries progress without cancelling the running stitch.
            return engine.GetStitcherProgress(false, out previewAvailable);
        }

        public void CancelStitching()
        {
            // Passing true is what distinguishes cancel from a plain progress query.
            engine.GetStitcherProgress(true, out _);
        }

        public void InitStitcher(int captureWidth, int captureHeight, int focalLength, int direction)
        {
            engine.InitStitcher(captureWidth, captureHeight, focalLength, direction);
        }

        public void InitTracker(int viewfinderWidth, int viewfinderHeight)
        {
            engine.InitTracker(viewfinderWidth, viewfinderHeight);
        }

        /// <summary>
        /// Merges the three exposures in the engine. The merged data is written into imageDataNormal in
        /// place (the only way out for it); the result size comes back in resultWidth/resultHeight and
        /// the return is the engine's, 0 on success.
        /// </summary>
        public int RunHDR(byte[] imageDataNormal, byte[] imageDataUnder, byte[] imageDataOver, int inWidth, int inHeight,
            out int resultWidth, out int resultHeight)
        {
            return engine.RunHDR(imageDataNormal, imageDataUnder, imageDataOver, inWidth, inHeight,
                out resultWidth, out resultHeight);
        }

        public int RunStitcher()
        {
            return engine.RunStitcher();
        }

        public bool RunTracker(byte[] imageData, out int distanceX, out int distanceY)
        {
            return engine.RunTracker(imageData, out distanceX, out distanceY);
        }

        public bool FlushZMediaLIb()
        {
            // A new flusher is created per call and is independent of the engine instance.
            HDRPanoEngine.ZMediaLibFlusher flusher = new HDRPanoEngine.ZMediaLibFlusher();
            return flusher.FlushMediaLib();
        }
    }
}
