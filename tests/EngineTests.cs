/*
 * Tests an engine wrapper for viewfinder tracking, panorama stitching and HDR merging against a
 * fixed random grey scene. Frame cuts a window of the scene at a camera offset. Stitched pans over
 * three offsets, giving the stitcher each tracked distance with a JPEG of the frame and capturing
 * the tracker after each one. Later tests then examine the finished stitch.
 */
using System;
using System.IO;
using HDRPanoEngineWrapper;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;

namespace CameraLens.Tests
{
    public class EngineTests
    {
        const int W = 32, H = 24, SceneWidth = 176, SceneHeight = 96;
        static readonly byte[] Scene = new byte[SceneWidth * SceneHeight];

        static EngineTests()
        {
            // Seed 1 makes the scene the same on every run.
            new Random(1).NextBytes(Scene);
        }

        // A w*h viewfinder frame of the scene with the camera at (x, y).
        static byte[] Frame(int x, int y, int w = W, int h = H)
        {
            // The window starts 8 pixels into the scene, so offsets down to -8 stay inside. (44,
            // 3) at 120x80 reaches column 8+44+120=172 and row 8+3+80=91, both within 176x96.
            byte[] frame = new byte[w * h];
            for (int r = 0; r < h; r++)
                Array.Copy(Scene, (r + 8 + y) * SceneWidth + 8 + x, frame, r * w, w);
            return frame;
        }

        // Pans a 120x80 viewfinder over the scene, tracking each frame and adding it to the stitcher
        // with the tracker's distance, as a lens does.
        static CHDRPanoEngineWrapper Stitched()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitTracker(120, 80);
            engine.InitStitcher(120, 80, 30, 0);
            // This first run only sets the reference frame.
            engine.RunTracker(Frame(0, 0, 120, 80), out _, out _);
            foreach (var (x, y) in new[] { (0, 0), (24, 6), (44, 3) })
            {
                byte[] frame = Frame(x, y, 120, 80);
                engine.RunTracker(frame, out int dx, out int dy);
                using (var stream = new MemoryStream())
                {
                    new ImageWriter().WriteJpg(frame, 120, 80, StbImageWriteSharp.ColorComponents.Grey, stream, 90);
                    engine.AddImageToStitcher(stream.ToArray(), dx, dy);
                }
                // Capturing makes this frame the new reference, so each next dx, dy is the step
                // from the frame added last.
                engine.CaptureTracker();
            }
            // A result of 0 means the stitch succeeded.
            Assert.Equal(0, engine.RunStitcher());
            return engine;
        }

        [Fact]
        public void TrackingGivesTheDistanceMoved()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitTracker(W, H);
            // With no reference yet, the first run returns false.
            Assert.False(engine.RunTracker(Frame(0, 0), out _, out _));
            Assert.True(engine.RunTracker(Frame(-8, 6), out int dx, out int dy));
            Assert.Equal((-8, 6), (dx, dy));
        }

        [Fact]
        public void TrackedDistanceAddsUpUntilCaptured()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitTracker(W, H);
            engine.RunTracker(Frame(0, 0), out _, out _);
            engine.RunTracker(Frame(4, 0), out _, out _);
            // Distance is measured from the reference frame, not the previous one: (7, 1) rather
            // than (3, 1). After capturing at (7, 1), the frame at (5, 1) gives (-2, 0).
            engine.RunTracker(Frame(7, 1), out int dx, out int dy);
            Assert.Equal((7, 1), (dx, dy));
            Assert.True(engine.CaptureTracker());
            engine.RunTracker(Frame(5, 1), out dx, out dy);
            Assert.Equal((-2, 0), (dx, dy));
        }

        [Fact]
        public void StitchingTheTrackedFramesRebuildsTheScene()
        {
            var engine = Stitched();
            Assert.Equal(100, engine.GetStitcherProgress(out bool previewAvailable));
            Assert.True(previewAvailable);
            var stitched = ImageResult.FromMemory(engine.GetStitchedImage(), StbImageSharp.ColorComponents.Grey);
            var preview = ImageResult.FromMemory(engine.GetPreviewImage(), StbImageSharp.ColorComponents.Grey);
            // The stitch spans the offsets: x 0 to 44 plus 120 makes 164 wide, and y 0 to 6 plus
            // 80 makes 86 high.
            Assert.Equal((164, 86), (stitched.Width, stitched.Height));
            Assert.Equal((164, 86), (preview.Width, preview.Height));
            // The last frame, at (44, 3), lies over the others: it shows the scene there.
            long difference = 0;
            // The mean absolute difference over the last frame's area, stitched at (44, 3) and
            // compared with the scene at its 8-pixel margin, must be at most 20.
            for (int r = 0; r < 80; r++)
                for (int c = 0; c < 120; c++)
                    difference += Math.Abs(stitched.Data[(3 + r) * 164 + 44 + c] - Scene[(8 + 3 + r) * SceneWidth + 8 + 44 + c]);
            Assert.InRange(difference / (80 * 120), 0, 20);
        }

        [Fact]
        public void CancelDropsTheStitch()
        {
            var engine = Stitched();
            engine.CancelStitching();
            // After cancelling, no progress, preview or image remains, and stitching again returns
            // non-zero.
            Assert.Equal(0, engine.GetStitcherProgress(out bool previewAvailable));
            Assert.False(previewAvailable);
            Assert.Null(engine.GetStitchedImage());
            Assert.NotEqual(0, engine.RunStitcher());
        }

        [Fact]
        public void HdrMergesIntoTheNormalBuffer()
        {
            byte[] normal = { 255, 128 }, under = { 120, 128 }, over = { 255, 128 };
            // The merge writes into normal: its first byte drops to near the under-exposed 120,
            // while the equal second byte stays 128. The result is 0 with a 1x1 size.
            int result = new CHDRPanoEngineWrapper().RunHDR(normal, under, over, 1, 1, out int w, out int h);
            Assert.Equal((0, 1, 1), (result, w, h));
            Assert.InRange(normal[0], 118, 125);
            Assert.Equal(128, normal[1]);
        }

        [Fact]
        public void FlushZMediaLibSucceeds()
        {
            Assert.True(new CHDRPanoEngineWrapper().FlushZMediaLIb());
        }
    }
}
