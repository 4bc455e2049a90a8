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
        const int W = 32, H = 24;
        static readonly byte[] Scene = new byte[W * 2 * H * 2];

        static EngineTests()
        {
            new Random(1).NextBytes(Scene);
        }

        // A viewfinder frame of the scene moved by (x, y) pixels.
        static byte[] Frame(int x, int y)
        {
            byte[] frame = new byte[W * H];
            for (int r = 0; r < H; r++)
                Array.Copy(Scene, (r + 8 - y) * W * 2 + 8 - x, frame, r * W, W);
            return frame;
        }

        static byte[] Jpeg(int w, int h, byte r, byte g, byte b)
        {
            byte[] rgb = new byte[w * h * 3];
            for (int i = 0; i < rgb.Length; i += 3)
            {
                rgb[i] = r;
                rgb[i + 1] = g;
                rgb[i + 2] = b;
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgb, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
                return stream.ToArray();
            }
        }

        static CHDRPanoEngineWrapper Stitched()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitStitcher(16, 12, 30, 0);
            engine.AddImageToStitcher(Jpeg(16, 12, 255, 0, 0), 0, 0);
            engine.AddImageToStitcher(Jpeg(16, 12, 0, 255, 0), 8, 0);
            engine.AddImageToStitcher(Jpeg(16, 12, 0, 0, 255), 8, 2);
            Assert.Equal(0, engine.RunStitcher());
            return engine;
        }

        [Fact]
        public void TrackingGivesTheDistanceMoved()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitTracker(W, H);
            Assert.False(engine.RunTracker(Frame(0, 0), out _, out _));
            Assert.True(engine.RunTracker(Frame(3, -2), out int dx, out int dy));
            Assert.Equal((3, -2), (dx, dy));
        }

        [Fact]
        public void TrackedDistanceAddsUpUntilCaptured()
        {
            var engine = new CHDRPanoEngineWrapper();
            engine.InitTracker(W, H);
            engine.RunTracker(Frame(0, 0), out _, out _);
            engine.RunTracker(Frame(4, 0), out _, out _);
            engine.RunTracker(Frame(7, 1), out int dx, out int dy);
            Assert.Equal((7, 1), (dx, dy));
            Assert.True(engine.CaptureTracker());
            engine.RunTracker(Frame(5, 1), out dx, out dy);
            Assert.Equal((-2, 0), (dx, dy));
        }

        [Fact]
        public void StitchingComposesTheImagesAtTheirDistances()
        {
            var engine = Stitched();
            Assert.Equal(100, engine.GetStitcherProgress(out bool previewAvailable));
            Assert.True(previewAvailable);
            var stitched = ImageResult.FromMemory(engine.GetStitchedImage(), StbImageSharp.ColorComponents.RedGreenBlue);
            var preview = ImageResult.FromMemory(engine.GetPreviewImage(), StbImageSharp.ColorComponents.RedGreenBlue);
            Assert.Equal((32, 14), (stitched.Width, stitched.Height));
            Assert.Equal((32, 14), (preview.Width, preview.Height));
            int last = (8 * 32 + 26) * 3;
            Assert.True(stitched.Data[last + 2] > 200 && stitched.Data[last] < 60, "the last image is blue at its place");
        }

        [Fact]
        public void CancelDropsTheStitch()
        {
            var engine = Stitched();
            engine.CancelStitching();
            Assert.Equal(0, engine.GetStitcherProgress(out bool previewAvailable));
            Assert.False(previewAvailable);
            Assert.Null(engine.GetStitchedImage());
            Assert.NotEqual(0, engine.RunStitcher());
        }

        [Fact]
        public void HdrMergesIntoTheNormalBuffer()
        {
            byte[] normal = { 255, 128 }, under = { 120, 128 }, over = { 255, 128 };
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
