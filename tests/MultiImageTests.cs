/*
 * Round-trips small byte arrays through the multi-image container. A writer loaded in Save mode
 * gets image and thumbnail pairs added and then flushed. A second instance loaded in Open mode
 * over the same bytes or storage file reads them back by index, all thumbnails at once, or
 * asynchronously through the ImageFetched event. Storage files get GUID names, so no two tests
 * share a file. Refusals show up as null results or false returns, including for a saved file
 * whose trailing bytes are overwritten afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Nokia.CameraLensBase.MultiJpeg;
using Xunit;

namespace CameraLens.Tests
{
    /// <summary>
    /// Sharing the Storage collection with StorageTests keeps these isolated-storage writes from
    /// running in parallel with that class's store wipes.
    /// </summary>
    [Collection("Storage")]
    public class MultiImageTests
    {
        /// <summary>
        /// The images differ in length (5 and 3 bytes) and so do the thumbnails (2 and 4), so a
        /// mixed-up length or offset returns a visibly wrong slice.
        /// </summary>
        static readonly byte[][] Images = { new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 6, 7, 8 } };
        static readonly byte[][] Thumbs = { new byte[] { 9, 10 }, new byte[] { 11, 12, 13, 14 } };

        /// <summary>
        /// Writes the two images with their thumbnails to a new isolated-storage file.
        /// </summary>
        static string SavedFile()
        {
            // A fresh GUID per call keeps files from separate tests distinct within the shared
            // isolated store.
            string name = "multi-" + Guid.NewGuid() + ".mpo";
            var writer = MultiImage.Load(name, MultiImageMode.Save);
            writer.Add(Images[0], Thumbs[0]);
            writer.Add(Images[1], Thumbs[1]);
            // Flush comes after every Add, and the tests only open the file after this call
            // returns.
            writer.Flush();
            return name;
        }

        [Fact]
        public void SavedContainerOpensWithEachImageAndThumbnail()
        {
            var stream = new MemoryStream();
            var writer = MultiImage.Load(stream, MultiImageMode.Save);
            writer.Add(Images[0], Thumbs[0]);
            writer.Add(Images[1], Thumbs[1]);
            writer.Flush();

            // The reader gets a new stream over a copy of the saved bytes, starting at position
            // zero and independent of the writer's stream.
            var reader = MultiImage.Load(new MemoryStream(stream.ToArray()), MultiImageMode.Open);

            Assert.Equal(2, reader.Count());
            Assert.Equal(Images[0], reader.ExtractImageByIndex(0));
            Assert.Equal(Images[1], reader.ExtractImageByIndex(1));
            // ExtractThumbnails returns every thumbnail in the order it was added, compared
            // element by element with Thumbs.
            Assert.Equal(Thumbs, reader.ExtractThumbnails());
        }

        [Fact]
        public void ContainerFileInStorageOpensWithEachImageAndThumbnail()
        {
            var reader = MultiImage.Load(SavedFile(), MultiImageMode.Open);

            Assert.Equal(2, reader.Count());
            Assert.Equal(Images[1], reader.ExtractImageByIndex(1));
            Assert.Equal(Thumbs, reader.ExtractThumbnails());
        }

        [Fact]
        public async Task ImagesFetchedAtOnceOrBesideSyncReadsEachComeWithTheirOwnBytesAndIndex()
        {
            // Image i is 4096 + i bytes, all of value i, so both its length and its content
            // identify its index; for example image 5 is 4101 bytes of 5, and its thumbnail is the
            // single byte 5.
            string name = "multi-" + Guid.NewGuid() + ".mpo";
            var writer = MultiImage.Load(name, MultiImageMode.Save);
            for (int i = 0; i < 12; i++)
                writer.Add(Enumerable.Repeat((byte)i, 4096 + i).ToArray(), new byte[] { (byte)i });
            writer.Flush();
            var reader = MultiImage.Load(name, MultiImageMode.Open);
            var fetched = new ConcurrentQueue<MultiImageEventArgs>();
            // The field is null until the first round begins, and the handler reads it each time
            // it fires, so it completes whichever source the current round created.
            TaskCompletionSource<bool> done = null;
            reader.ImageFetched += (sender, e) =>
            {
                fetched.Enqueue((MultiImageEventArgs)e);
                // The twelfth event completes the round; TrySetResult just returns false if the
                // source is already completed.
                if (fetched.Count == 12)
                    done.TrySetResult(true);
            };

            // Twenty rounds repeat the overlap between queued asynchronous fetches and the
            // synchronous reads below.
            for (int round = 0; round < 20; round++)
            {
                fetched.Clear();
                done = new TaskCompletionSource<bool>();
                for (int i = 0; i < 12; i++)
                    Assert.True(reader.ExtractImageByIndexAsync(i));
                var until = DateTime.Now.AddSeconds(10);
                // While the async fetches are outstanding, synchronous reads cycle through indices
                // 0 to 11 and check each result, stopping once all twelve events are in or ten
                // seconds pass.
                for (int i = 0; !done.Task.IsCompleted && DateTime.Now < until; i = (i + 1) % 12)
                    Assert.Equal(Enumerable.Repeat((byte)i, 4096 + i), reader.ExtractImageByIndex(i));
                // WaitAsync throws TimeoutException if fewer than twelve events arrive within ten
                // seconds, which fails the test.
                await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The sorted indices must be exactly 0 to 11, so each image is delivered once,
                // with no duplicates or gaps.
                Assert.Equal(Enumerable.Range(0, 12), fetched.Select(args => args.Index).Order());
                foreach (var args in fetched)
                    Assert.Equal(Enumerable.Repeat((byte)args.Index, 4096 + args.Index), args.ImageBuffer);
            }
        }

        [Fact]
        public void IndexOutsideTheContainerMissingFileOrSavingOverDataIsRefused()
        {
            var reader = MultiImage.Load(SavedFile(), MultiImageMode.Open);

            // The container holds only indices 0 and 1, so 2 and -1 both yield null.
            Assert.Null(reader.ExtractImageByIndex(2));
            Assert.Null(reader.ExtractImageByIndex(-1));
            Assert.False(reader.ExtractImageByIndexAsync(2));
            // Loading in Save mode over a stream that already holds data returns null instead of a
            // writer.
            Assert.Null(MultiImage.Load(new MemoryStream(Images[0]), MultiImageMode.Save));
            Assert.Null(MultiImage.Load("missing.mpo", MultiImageMode.Open));
        }

        /// <summary>
        /// The file ends with the table (cover length, count, two image and two thumbnail
        /// lengths), the table offset and the marker; fromEnd picks the 8 bytes overwritten.
        /// </summary>
        [Theory]
        [InlineData(8, 0L)]
        [InlineData(16, 1000L)]
        [InlineData(48, 1000L)]
        public void DamagedTrailerOrTableDoesNotOpen(int fromEnd, long value)
        {
            string name = SavedFile();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(name, FileMode.Open, FileAccess.ReadWrite))
            {
                // The offset is negative from SeekOrigin.End; with fromEnd 16 the write covers the
                // eight bytes just before the final eight and leaves those untouched.
                stream.Seek(-fromEnd, SeekOrigin.End);
                // BitConverter writes the long as eight binary bytes in the machine's byte order.
                stream.Write(BitConverter.GetBytes(value), 0, sizeof(long));
            }

            // Each of these damaged files must make Open-mode loading return null rather than a
            // reader.
            Assert.Null(MultiImage.Load(name, MultiImageMode.Open));
        }
    }
}
