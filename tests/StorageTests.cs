/*
 * Exercises picture albums, the queued LiveStorage image groups, the IsoStorage helpers and
 * persistent settings against a temporary storage root. The constructor points CAMERALENS_STORAGE
 * at a new temp directory and wipes isolated storage, cached settings and the static LiveStorage
 * lists. Dispose wipes them again before deleting the directory, so no test sees another test's
 * files or counters. A restart is simulated by calling IsolatedStorageSettings.Unload between
 * steps. Several checks build expected names from today's date, since saved names embed it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.MediaLibrary;
using Nokia.CameraLensBase.MultiJpeg;
using Nokia.CameraLensBase.Settings;
using Windows.Storage;
using Xunit;

namespace CameraLens.Tests
{
    /// <summary>
    /// Albums, saves, settings and isolated storage; each test starts as a fresh install with its
    /// own storage root.
    /// </summary>
    [Collection("Storage")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public StorageTests()
        {
            // The variable is set before the directory is created and Reinstall runs, so the first
            // wipe already happens with this root in place.
            Environment.SetEnvironmentVariable("CAMERALENS_STORAGE", root);
            Directory.CreateDirectory(root);
            Reinstall();
        }

        public void Dispose()
        {
            // Reinstall runs before the variable is cleared and the directory deleted, so the
            // final wipe still happens under this test's root.
            Reinstall();
            Environment.SetEnvironmentVariable("CAMERALENS_STORAGE", null);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Empties the isolated store, drops cached settings and clears the static image and
        /// thumbnail lists, which would otherwise carry over between tests. Only then does it
        /// reload LiveStorage state from the now-empty storage.
        /// </summary>
        private static void Reinstall()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
            IsolatedStorageSettings.Unload();
            LiveStorage.ImageFiles.Clear();
            LiveStorage.ThumbnailFiles.Clear();
            LiveStorage.UpdateInformationFromIsolatedStorage();
        }

        /// <summary>
        /// Image i holds {10, i}, its thumbnail {20, i}.
        /// </summary>
        private class ImageData : IImageData
        {
            public Stream ImageInMemoryStream(int index) => new MemoryStream(new byte[] { 10, (byte)index });

            public Stream ThumbnailInMemoryStream(int index) => new MemoryStream(new byte[] { 20, (byte)index });

            public void SaveBackingData(Stream stream)
            {
                // Disposes the stream it is handed, so callers get it back closed.
                using (stream)
                {
                    stream.Write(new byte[] { 30, 31 }, 0, 2);
                }
            }
        }

        private static MemoryStream Bytes(params byte[] bytes) => new MemoryStream(bytes);

        /// <summary>
        /// Reads exactly stream.Length bytes, so the stream the task yields must support Length; it
        /// is disposed afterwards.
        /// </summary>
        private static async Task<byte[]> Read(Task<Stream> open)
        {
            using (var stream = await open)
            {
                return new BinaryReader(stream).ReadBytes((int)stream.Length);
            }
        }

        [Theory]
        [InlineData("Camera Roll")]
        [InlineData("Lens Album")]
        public async Task AlbumSavesImageWithThumbnailAndBackingData(string albumName)
        {
            var album = new PictureAlbum("lens", albumName);
            string image = await album.AddImageAsync(Bytes(1, 2, 3));
            string thumbnail = await album.AddThumbnailAsync(Bytes(4));
            string data = await album.AddBackingDataAsync(Bytes(5, 6));

            // An image name is WP_, today's yyyyMMdd date, the time as three two-digit groups and
            // the album prefix; a shot at 14:05:09 ends in _14_05_09_lens.jpg.
            Assert.Matches("^WP_" + DateTime.Now.ToString("yyyyMMdd") + @"_\d\d_\d\d_\d\d_lens\.jpg$", image);
            // The thumbnail and backing data take the last image's name with the extension swapped
            // to jpgtn and NPO, which pairs them with it.
            Assert.Equal(Path.ChangeExtension(image, "jpgtn"), thumbnail);
            Assert.Equal(Path.ChangeExtension(image, "NPO"), data);
            // "Camera Roll" maps to the camera roll known folder, while any other album name is a
            // subfolder of the pictures library.
            var folder = albumName == "Camera Roll" ? KnownFolders.CameraRoll : await KnownFolders.PicturesLibrary.GetFolderAsync(albumName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder.Path, image)));
            Assert.Equal(new byte[] { 4 }, await Read(album.GetThumbnailAsync(image)));
            Assert.Equal(new byte[] { 5, 6 }, await Read(album.GetBackingDataAsync(image)));
        }

        [Fact]
        public async Task SecondImageInTheSameSecondGetsUniqueNameAndIsLatest()
        {
            var album = new PictureAlbum("lens");
            // Waits until the first half of a second, so both saves below most likely fall within
            // the same second and force a name clash.
            SpinWait.SpinUntil(() => DateTime.Now.Millisecond < 500);
            string first = await album.AddImageAsync(Bytes(1));
            string second = await album.AddImageAsync(Bytes(2));

            // The second name begins with the first name minus its extension, so the clash yields
            // a new name while the first file keeps its bytes {1}.
            Assert.StartsWith(Path.GetFileNameWithoutExtension(first), second);
            Assert.Equal(new byte[] { 1 }, await Read(album.GetFileAsync(first)));
            Assert.Equal(second, (await album.LatestFile()).Name);
        }

        [Fact]
        public async Task NewAlbumAfterRestartPairsThumbnailAndBackingDataWithLastImage()
        {
            // Unload between the save and the new album stands for a restart; the next thumbnail
            // and backing data must still pair with that image's name.
            string image = await new PictureAlbum("lens").AddImageAsync(Bytes(1));
            IsolatedStorageSettings.Unload();
            var album = new PictureAlbum("lens");

            Assert.Equal(Path.ChangeExtension(image, "jpgtn"), await album.AddThumbnailAsync(Bytes(2)));
            Assert.Equal(Path.ChangeExtension(image, "NPO"), await album.AddBackingDataAsync(Bytes(3)));
        }

        [Fact]
        public async Task ImageSetsSaveCoverImageAndBackingDataThatReplaceOverwrites()
        {
            var album = new PictureAlbum("lens", "Sets");
            // With index 1 this saves image {10, 1}, thumbnail {20, 1} and the backing data {30,
            // 31} written by SaveBackingData; the first returned entry is the image name.
            string[] set = await album.AddImageSetAsync(new ImageData(), 1);
            // AddImageSetOnlyAsync saves the image and backing data but no thumbnail, so
            // GetThumbnailAsync later returns null for it.
            string only = await album.AddImageSetOnlyAsync(new ImageData(), 2);

            Assert.Equal(new byte[] { 10, 1 }, await Read(album.GetImageAsync(set[0])));
            Assert.Equal(new byte[] { 20, 1 }, await Read(album.GetThumbnailAsync(set[0])));
            Assert.Equal(new byte[] { 30, 31 }, await Read(album.GetBackingDataAsync(set[0])));
            Assert.Equal(new byte[] { 10, 2 }, await Read(album.GetImageAsync(only)));
            Assert.Equal(new byte[] { 30, 31 }, await Read(album.GetBackingDataAsync(only)));
            Assert.Null(await album.GetThumbnailAsync(only));
            // Each Replace call keeps the name set[0] and overwrites one of its three files.
            await album.ReplaceImageAsync(Bytes(7), set[0]);
            await album.ReplaceThumbnailAsync(Bytes(8), set[0]);
            await album.ReplaceBackingDataAsync(Bytes(9), set[0]);
            Assert.Equal(new byte[] { 7 }, await Read(album.GetImageAsync(set[0])));
            Assert.Equal(new byte[] { 8 }, await Read(album.GetThumbnailAsync(set[0])));
            Assert.Equal(new byte[] { 9 }, await Read(album.GetBackingDataAsync(set[0])));
        }

        [Fact]
        public async Task RefreshCountsImagesAndFilesThatDeletingRemoves()
        {
            // The set is saved by one album instance and counted by another, so the counts come
            // from RefreshAsync, not from the saving instance.
            string image = (await new PictureAlbum("lens", "Album").AddImageSetAsync(new ImageData()))[0];
            var album = new PictureAlbum("lens", "Album");
            bool deletedEvent = false;
            album.AlbumDeleted += (sender, e) => deletedEvent = true;

            await album.RefreshAsync();
            Assert.Equal(1, album.ImageCount);
            // One image set gives one image and three files: image, thumbnail and backing data.
            Assert.Equal(3, album.FileCount);
            await album.DeleteAlbumFile(image);
            Assert.Null(await album.GetImageAsync(image));
            // DeleteAlbumFiles clears whatever remains after the single-file delete, leaving
            // FileCount at zero after the next refresh.
            Assert.True(await album.DeleteAlbumFiles());
            await album.RefreshAsync();
            Assert.Equal(0, album.FileCount);
            // DeleteAlbum raises AlbumDeleted and removes the folder, so looking it up afterwards
            // throws FileNotFoundException.
            Assert.True(await album.DeleteAlbum());
            Assert.True(deletedEvent);
            await Assert.ThrowsAsync<FileNotFoundException>(() => KnownFolders.PicturesLibrary.GetFolderAsync("Album"));
        }

        [Fact]
        public async Task EmptyAlbumAndNullStreamThrowTheirExceptions()
        {
            var album = new PictureAlbum("lens");
            var empty = await Assert.ThrowsAnyAsync<Exception>(() => album.LatestFile());
            var nullStream = await Assert.ThrowsAnyAsync<Exception>(() => album.AddImageAsync(null));

            // The exception types are compared by name only.
            Assert.Equal("PictureAlbumEmptyException", empty.GetType().Name);
            Assert.Equal("PictureAlbumNullFileStreamException", nullStream.GetType().Name);
            // The failed null-stream save must leave no file in the camera roll.
            Assert.Empty(Directory.GetFiles(KnownFolders.CameraRoll.Path));
        }

        /// <summary>
        /// Saves a two-byte image {v, v} and a one-byte thumbnail {v} to isolated storage,
        /// registers both with LiveStorage with the given newItem flag and returns both names.
        /// </summary>
        private static string[] Queue(byte value, bool newItem = true)
        {
            string image = IsoStorage.SaveImageToIsoStorage(Bytes(value, value));
            string thumbnail = IsoStorage.SaveImageToIsoStorage(Bytes(value));
            LiveStorage.AddImageFile(image, newItem);
            LiveStorage.AddThumbnailFile(thumbnail, newItem);
            return new[] { image, thumbnail };
        }

        private static byte[] CameraRollFile(string number)
        {
            // Saved names are NWP_, today's yyMMdd date and a four-digit number, so "0002" is the
            // day's third picture.
            return File.ReadAllBytes(Path.Combine(KnownFolders.CameraRoll.Path, "NWP_" + DateTime.Today.ToString("yyMMdd") + "_" + number + ".jpg"));
        }

        [Fact]
        public void SaveImagesNumbersTodaysPicturesInCameraRollAcrossRestarts()
        {
            // Three groups are queued, the second with newItem false, and all three are saved in
            // queue order as 0000 to 0002.
            var queued = Queue(1).Concat(Queue(2, false)).Concat(Queue(3)).ToList();
            LiveStorage.SaveImages();
            // After the simulated restart the fourth picture still gets 0003, so the day's counter
            // survives.
            IsolatedStorageSettings.Unload();
            LiveStorage.UpdateInformationFromIsolatedStorage();
            Queue(4);
            LiveStorage.SaveImages();

            for (byte i = 1; i <= 4; i++)
            {
                // Picture i lands at number i - 1; image {4, 4}, for example, is 0003.
                Assert.Equal(new[] { i, i }, CameraRollFile("000" + (i - 1)));
            }
            Assert.False(LiveStorage.HasImages());
            // Saving deletes every queued image and thumbnail from isolated storage.
            Assert.All(queued, name => Assert.Null(IsoStorage.GetImageFromIsolatedStorage(name)));
        }

        [Fact]
        public void NumberingFromAnEarlierDayRestartsAtZero()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // A stored date of yesterday with index 6 makes the next save start again at 0000
            // instead of continuing from 6.
            settings["date"] = DateTime.Today.AddDays(-1);
            settings["index"] = 6;
            settings.Save();
            IsolatedStorageSettings.Unload();
            LiveStorage.UpdateInformationFromIsolatedStorage();
            Queue(1);
            LiveStorage.SaveImages();

            Assert.Equal(new byte[] { 1, 1 }, CameraRollFile("0000"));
        }

        [Fact]
        public void StackLimitHandsOldestGroupToBackgroundSave()
        {
            Queue(1);
            // A single group is within the limit, so nothing is handed off and the result is
            // false; the second group makes it true.
            Assert.False(LiveStorage.EnforceStackLimit());
            string newest = Queue(2)[0];
            Assert.True(LiveStorage.EnforceStackLimit());

            // The first save of a day stores the date last of all.
            Assert.True(SpinWait.SpinUntil(() => IsolatedStorageSettings.ApplicationSettings.Contains("date"), 10000));
            // The oldest group becomes camera-roll picture 0000.
            Assert.Equal(new byte[] { 1, 1 }, CameraRollFile("0000"));
            // ImageFiles holds groups of names; Single().Single() requires exactly one group
            // holding exactly one image, the newest.
            Assert.Equal(newest, LiveStorage.ImageFiles.Single().Single());
        }

        [Fact]
        public void SaveImageToSavedPicturesWritesSavedPictures()
        {
            string queued = IsoStorage.SaveImageToIsoStorage(Bytes(1));
            // One overload takes a name already in isolated storage, the other a name plus bytes;
            // both write to the saved pictures folder under that name.
            LiveStorage.SaveImageToSavedPictures(queued);
            LiveStorage.SaveImageToSavedPictures("given.jpg", new byte[] { 2 });

            string folder = KnownFolders.SavedPictures.Path;
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(folder, queued)));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(folder, "given.jpg")));
        }

        [Fact]
        public void TimesAppUsedSurvivesRestart()
        {
            // TimesAppUsed starts at 0 after Reinstall, so adding 3 and reading it back after
            // Unload gives 3.
            LiveStorage.TimesAppUsed = LiveStorage.TimesAppUsed + 3;
            IsolatedStorageSettings.Unload();

            Assert.Equal(3, LiveStorage.TimesAppUsed);
        }

        [Fact]
        public void IsoStorageHelpersSaveReadAndDelete()
        {
            string saved = IsoStorage.SaveImageToIsoStorage(Bytes(1, 2));
            using (Stream created = IsoStorage.CreateFile("created"))
            {
                created.WriteByte(3);
            }
            var given = new MemoryStream();
            given.WriteByte(9);

            // SaveImageToIsoStorage picks the name itself, ending in .jpg.
            Assert.EndsWith(".jpg", saved);
            Assert.Equal(new byte[] { 1, 2 }, IsoStorage.GetImageFromIsolatedStorage(saved));
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, IsoStorage.GetImagesFromIsolatedStorage(new List<string> { saved, "created" }));
            // The file's bytes are written after what the given stream already holds, so {9}
            // followed by {3} gives {9, 3}.
            Assert.Equal(new byte[] { 9, 3 }, IsoStorage.GetImageMemoryStreamFromIsoStorage("created", given).ToArray());
            IsoStorage.DeleteFileFromIsolatedStorage(saved);
            // A missing name in the list does not stop the remaining deletions, so "created" is
            // gone as well.
            IsoStorage.DeleteFilesFromIsolatedStorage(new List<string> { "missing", "created" });
            Assert.Null(IsoStorage.GetImageFromIsolatedStorage(saved));
            Assert.Null(IsoStorage.GetImageFromIsolatedStorage("created"));
        }

        [Fact]
        public void IsoStorageHelpersReportFailuresThroughTheirResult()
        {
            string saved = IsoStorage.SaveImageToIsoStorage(Bytes(1));
            var closed = new MemoryStream();
            closed.Dispose();

            // One missing name makes the whole batch read return null rather than a partial list,
            // and a null list does the same.
            Assert.Null(IsoStorage.GetImagesFromIsolatedStorage(new List<string> { saved, "missing" }));
            Assert.Null(IsoStorage.GetImagesFromIsolatedStorage(null));
            Assert.Null(IsoStorage.GetImageMemoryStreamFromIsoStorage("missing", new MemoryStream()));
            // Saving from a disposed stream is reported by returning an empty string instead of
            // throwing.
            Assert.Equal("", IsoStorage.SaveImageToIsoStorage(closed));
            // Deleting a name that does not exist returns without throwing.
            IsoStorage.DeleteFileFromIsolatedStorage("missing");
        }

        [Fact]
        public void PersistentSettingGivesDefaultThenValueSavedByAnotherInstance()
        {
            // Both instances use the key "shot"; each caches its value, so the reader keeps its
            // default after the writer saves until ForceRefresh reloads it.
            var reader = new PersistentSetting<DateTime>("shot", DateTime.MinValue);
            var writer = new PersistentSetting<DateTime>("shot", DateTime.MinValue);

            Assert.Equal(DateTime.MinValue, reader.Value);
            writer.Value = new DateTime(2024, 3, 5);
            Assert.Equal(DateTime.MinValue, reader.Value);
            reader.ForceRefresh();
            Assert.Equal(new DateTime(2024, 3, 5), reader.Value);
        }
    }
}
