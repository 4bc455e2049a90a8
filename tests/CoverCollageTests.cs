/*
 * Tests a six-tile cover collage on a 3552x1998 canvas, along with the isolated-storage image
 * helpers and a block copy. Jpeg builds small plain-colour JPEGs to use as tiles, and StoredJpeg
 * reads back the size of a stored file. The Storage collection keeps these tests from running in
 * parallel with the others in that collection.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.MultiJpeg;
using Nokia.CameraLensBase.WinPRTWrappers;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;

namespace CameraLens.Tests
{
    [Collection("Storage")]
    public class CoverCollageTests
    {
        static readonly int[] Colours = { 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0x00FFFF, 0xFF00FF };

        /// <summary>
        /// A small JPEG of one plain 0xRRGGBB colour.
        /// </summary>
        static MemoryStream Jpeg(int colour)
        {
            var rgb = new byte[16 * 9 * 3];
            for (int i = 0; i < rgb.Length; i++)
            {
                // Bytes go red, green, blue in turn: i%3 of 0, 1, 2 shifts by 16, 8, 0, and the
                // byte cast keeps the low eight bits. So 0xFFFF00 gives FF, FF, 00 for every
                // pixel.
                rgb[i] = (byte)(colour >> (16 - i % 3 * 8));
            }
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(rgb, 16, 9, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
            // A new stream over the bytes starts at position 0, whereas the written stream is left
            // at its end.
            return new MemoryStream(stream.ToArray());
        }

        static ImageInfo StoredJpeg(string name)
        {
            return ImageInfo.FromStream(new MemoryStream(IsoStorage.GetImageFromIsolatedStorage(name))).Value;
        }

        [Fact]
        public void TilesLandInTheirRectangles()
        {
            var collage = new CoverCollageImage();
            for (int n = 0; n < 6; n++)
            {
                // Tile 2 goes through isolated storage first and is added from what
                // SaveImageToIsoStorage returns, so two ways of adding are checked.
                Assert.True(n == 2
                    ? collage.AddImage(IsoStorage.SaveImageToIsoStorage(Jpeg(Colours[n])), n)
                    : collage.AddImage(Jpeg(Colours[n]), n));
            }

            int[] pixels = collage.GetWriteableBitmap().Pixels;
            for (int n = 0; n < 6; n++)
            {
                Rect tile = collage.GetTileRect(n);
                // This reads the tile's centre pixel, indexed as row times canvas width plus
                // column. Alpha must be opaque, and each colour byte must lie within 8 of the
                // source to allow for JPEG loss.
                int pixel = pixels[(int)(tile.Y + tile.Height / 2) * collage.Width + (int)(tile.X + tile.Width / 2)];
                Assert.Equal(0xFF, (pixel >> 24) & 0xFF);
                for (int shift = 0; shift < 24; shift += 8)
                {
                    Assert.InRange(((pixel >> shift) & 0xFF) - ((Colours[n] >> shift) & 0xFF), -8, 8);
                }
            }
            // Gaps right of tile 0, below tile 1 and between tiles 2 and 3.
            Assert.Equal(0, pixels[500 * collage.Width + 2498]);
            Assert.Equal(0, pixels[946 * collage.Width + 2700]);
            Assert.Equal(0, pixels[1200 * collage.Width + 3034]);
        }

        [Fact]
        public void CanvasSavesAsFullSizeJpeg()
        {
            var collage = new CoverCollageImage();
            collage.AddImage(Jpeg(Colours[1]), 1);
            string name = "cover-" + Guid.NewGuid() + ".jpg";

            // The saved canvas keeps its full 3552x1998 size.
            Assert.True(collage.SaveCanvasToFile(name));

            ImageInfo info = StoredJpeg(name);
            Assert.Equal(3552, info.Width);
            Assert.Equal(1998, info.Height);
            IsoStorage.DeleteFileFromIsolatedStorage(name);
        }

        [Fact]
        public void TileRectsAndTapsFollowTheLayout()
        {
            var collage = new CoverCollageImage();

            // Tiles 1 and 5 end at the right edge (2516+1036=3552), and tile 5 also ends at the
            // bottom (1499+499=1998). x 2498 lies in the gap right of tile 0, so that tap finds no
            // tile.
            Assert.Equal(new Rect(2516, 0, 1036, 928), collage.GetTileRect(1));
            Assert.Equal(new Rect(3052, 1499, 500, 499), collage.GetTileRect(5));
            Assert.Equal(2, collage.IndexTapped(new Point(2600, 1000)));
            Assert.Equal(-1, collage.IndexTapped(new Point(2498, 10)));
        }

        [Fact]
        public void IndexListSpreadsTilesOverTheList()
        {
            // Ten entries are spread over the six tiles as shown; with five entries, every tile
            // gets entry 0.
            Assert.Equal(new[] { 4, 0, 2, 5, 8, 9 }, CoverCollageImage.IndexList(10));
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, CoverCollageImage.IndexList(5));
        }

        [Fact]
        public void TileOutsideTheCoverOrNoJpegIsRefused()
        {
            var collage = new CoverCollageImage();

            // Indices must run from 0 to 5, and bytes that are not a JPEG are refused as well.
            Assert.False(collage.AddImage(Jpeg(Colours[0]), 6));
            Assert.False(collage.AddImage(Jpeg(Colours[0]), -1));
            Assert.False(collage.AddImage(new MemoryStream(new byte[] { 1, 2, 3, 4 }), 3));
        }

        [Fact]
        public void CopyMovesExactlyTheAskedBlock()
        {
            int[] source = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            int[] destination = new int[12];

            // A 2x2 block is taken from a 4x3 source at column 1, row 1, and placed in a 4x3
            // destination at column 2, row 0. Source 6, 7 and 10, 11 land at indices 2, 3 and 6,
            // 7, and the rest stays 0.
            ImageProcessingAlgorithms.Instance().Copy(ref source, 4, 3, 1, 1, ref destination, 4, 3, 2, 0, 2, 2);

            Assert.Equal(new[] { 0, 0, 6, 7, 0, 0, 10, 11, 0, 0, 0, 0 }, destination);
        }

        [Fact]
        public void BitmapSavesToStorageAsJpegOfTheAskedSize()
        {
            // An 8x6 bitmap is stored scaled to 4x3, and a null bitmap yields an empty name.
            string name = IsoStorage.SaveImageToIsoStorageAsJpeg(new WriteableBitmap(8, 6), 4, 3);

            ImageInfo info = StoredJpeg(name);
            Assert.Equal(4, info.Width);
            Assert.Equal(3, info.Height);
            Assert.Equal("", IsoStorage.SaveImageToIsoStorageAsJpeg(null, 4, 3));
        }
    }
}
