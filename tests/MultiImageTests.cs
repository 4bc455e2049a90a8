using System.IO;
using Nokia.CameraLensBase.MultiJpeg;
using Xunit;

namespace CameraLens.Tests
{
    public class MultiImageTests
    {
        [Fact]
        public void SavedContainerOpensWithEachImageAndThumbnail()
        {
            byte[][] images = { new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 6, 7, 8 } };
            byte[][] thumbs = { new byte[] { 9, 10 }, new byte[] { 11, 12, 13, 14 } };
            var stream = new MemoryStream();
            var writer = MultiImage.Load(stream, MultiImageMode.Save);
            writer.Add(images[0], thumbs[0]);
            writer.Add(images[1], thumbs[1]);
            writer.Flush();

            var reader = MultiImage.Load(new MemoryStream(stream.ToArray()), MultiImageMode.Open);

            Assert.Equal(2, reader.Count());
            Assert.Equal(images[0], reader.ExtractImageByIndex(0));
            Assert.Equal(images[1], reader.ExtractImageByIndex(1));
            Assert.Equal(thumbs, reader.ExtractThumbnails());
        }
    }
}
