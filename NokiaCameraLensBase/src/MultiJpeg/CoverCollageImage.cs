/*
 * Builds a 3552x1998 collage canvas from six JPEG tiles: one large tile on the left and, on the
 * right, one wide tile above a 2x2 grid of small ones, with 36-pixel gaps between them. AddImage
 * decodes each JPEG at a fixed size for its tile and copies a region into that tile's rectangle on
 * a shared WriteableBitmap, which the first call creates. GetTileRect and IndexTapped use the same
 * rectangles, so drawing and hit-testing agree. The static IndexList picks which six items of a
 * longer image list go into the tiles, and SaveCanvasToFile writes the finished canvas as a JPEG.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;
using Windows.Storage.Streams;
using System.IO.IsolatedStorage;
using System.Windows;
using Nokia.CameraLensBase.WinPRTWrappers;

namespace Nokia.CameraLensBase.MultiJpeg
{
    public class CoverCollageImage : IDisposable
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int BorderWidth { get; private set; }
        /// <summary>
        /// Both this count and _maxTileNumber describe the same tile indexes 0 to 5; GetTileRect
        /// and the index lists use this one, AddImage the other.
        /// </summary>
        private const int _coverImageAmount = 6;
        private readonly int _maxTileNumber;
        private Rect _img0;
        private Rect _img1;
        private Rect _img2;
        private Rect _img3;
        private Rect _img4;
        private Rect _img5;
        /// <summary>
        /// Shared canvas; null until the first AddImage and again after Dispose, which only drops
        /// this reference.
        /// </summary>
        private WriteableBitmap _wb;

        public void Dispose()
        {
            _wb = null;
        }

        public CoverCollageImage()
        {
            _maxTileNumber = 5;
            BorderWidth = 36;
            Width = 3552;
            Height = 1998;
            _wb = null;
            // Layout in canvas pixels: tile 0 is 2480x1998 at the origin, tile 1 is 1036x928 at
            // (2516, 0), and tiles 2 to 5 are 500x499 at (2516, 964), (3052, 964), (2516, 1499)
            // and (3052, 1499). The right column ends at x 3552 and the bottom row at y 1998, so
            // tiles and 36-pixel gaps fill the canvas exactly.
            _img0 = new Rect(0,
                                    0,
                                    2480,
                                    Height);            
            // Height/4 is integer division, giving 499, so this height is 1998 - 998 - 72 = 928,
            // which leaves room for two 499-pixel rows and two gaps beneath tile 1.
            _img1 = new Rect(_img0.Width + BorderWidth,
                                    0,
                                    Width - _img0.Width - BorderWidth,
                                    Height - Height/4 * 2 - BorderWidth*2);
            _img2 = new Rect(_img0.Width + BorderWidth,
                                    _img1.Height + BorderWidth,
                                    (_img1.Width - BorderWidth)/2,
                                    Height/4);
            _img3 = new Rect(_img2.X + _img2.Width + BorderWidth,
                                    _img1.Height + BorderWidth,
                                    _img2.Width,
                                    _img2.Height);
            _img4 = new Rect(_img0.Width + BorderWidth,
                                    _img2.Y + _img2.Height + BorderWidth,
                                    _img2.Width,
                                    _img2.Height);
            _img5 = new Rect(_img4.X + _img4.Width + BorderWidth,
                                    _img3.Y + _img3.Height + BorderWidth,
                                    _img2.Width,
                                    _img2.Height);
        }

        /// <summary>
        /// Returns null for a non-positive size or when the stream doesn't decode as a JPEG, but
        /// lets an out-of-memory failure during allocation reach the caller.
        /// </summary>
        private WriteableBitmap LoadWriteableBitmap(Stream stream, int pixelWidth, int pixelHeight)
        {
            if (pixelHeight <= 0 || pixelWidth <= 0)
            {
                return null;
            }

            WriteableBitmap wb;
            try
            {
                wb = new WriteableBitmap(pixelWidth, pixelHeight);
            }
            catch (OutOfMemoryException ex)
            {
                throw ex;
            }

            try
            {
                wb.LoadJpeg(stream);
            }
            catch 
            {
                return null;
            }

            return wb;
        }
        
        /// <summary>
        /// Returns false for an index outside 0 to 5 or for an image that won't decode; in the
        /// second case the canvas has already been created.
        /// </summary>
        public bool AddImage(Stream stream, int number)
        {
            if (number > _maxTileNumber || number < 0)
            {
                return false;
            }
            if (_wb == null)
            {
                _wb = new WriteableBitmap(Width, Height);
            }

            WriteableBitmap wb;
            int[] sourcePixels;
            // Taken once before the switch; WriteableBitmap.Pixels is the bitmap's live pixel
            // array, so writes to it show in the canvas.
            int[] destinationPixels = _wb.Pixels;
            switch(number)
            {
                case 0:
                {
                    // Tile 0 decodes at the full canvas size, tile 1 at 1776x999 (half the canvas
                    // each way), and tiles 2 to 5 at 888x499 (a quarter of its width and height,
                    // with the half pixel dropped).
                    wb = LoadWriteableBitmap(stream, Width, Height);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;

                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                                                                             539, 0, ref destinationPixels, Width, Height,
                                                                             (int)_img0.X, (int)_img0.Y, (int)_img0.Width, (int)_img0.Height);
                    break;
                }
                case 1:
                {
                    wb = LoadWriteableBitmap(stream, 1776, 999);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;

                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                        369, 39, ref destinationPixels, Width, Height,
                        (int)_img1.X, (int)_img1.Y, (int)_img1.Width, (int)_img1.Height);
                    break;
                }
                case 2:
                {
                    wb = LoadWriteableBitmap(stream, 888, 499);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;

                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                        194, 0, ref destinationPixels, Width, Height,
                        (int)_img2.X, (int)_img2.Y, (int)_img2.Width, (int)_img2.Height);
                    break;
                }
                case 3:
                {
                    wb = LoadWriteableBitmap(stream, 888, 499);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;

                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                        194, 0, ref destinationPixels, Width, Height,
                        (int)_img3.X, (int)_img3.Y, (int)_img3.Width, (int)_img3.Height);
                    break;
                }
                case 4:
                {
                    wb = LoadWriteableBitmap(stream, 888, 499);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;
                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                        194, 0, ref destinationPixels, Width, Height,
                        (int)_img4.X, (int)_img4.Y, (int)_img4.Width, (int)_img4.Height);
                    break;
                }
                case 5:
                {
                    wb = LoadWriteableBitmap(stream, 888, 499);
                    if (wb == null)
                    {
                        return false;
                    }

                    sourcePixels = wb.Pixels;
                    WinPRTWrappers.ImageProcessingAlgorithms.Instance().Copy(ref sourcePixels, wb.PixelWidth, wb.PixelHeight,
                        194, 0, ref destinationPixels, Width, Height,
                        (int)_img5.X, (int)_img5.Y, (int)_img5.Width, (int)_img5.Height);
                    break;
                }
            }

            // Forces a collection after each tile to reclaim the temporary bitmap, which at full
            // canvas size is 3552x1998 pixels of 4 bytes each, about 28 MB, before the next one is
            // decoded.
            GC.Collect();
            return true;
        }

        /// <summary>
        /// Checks the index before opening the file, so an out-of-range index returns false without
        /// touching storage, while a missing file throws instead of returning false.
        /// </summary>
        public bool AddImage(string filename, int number)
        {
            if (number > _maxTileNumber || number < 0)
            {
                return false;
            }

            bool retVal = false;
            using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = iStore.OpenFile(filename, FileMode.Open, FileAccess.Read))
                {
                    retVal = AddImage(stream, number);
                }
            }
            return retVal;
        }

        public WriteableBitmap GetWriteableBitmap()
        {
            return _wb;
        }

        /// <summary>
        /// Needs at least one successful AddImage first, otherwise _wb is null and the save throws.
        /// Writes at quality 90 and returns true whenever it doesn't throw.
        /// </summary>
        public bool SaveCanvasToFile(string filename)
        {
            using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var stream = iStore.OpenFile(filename, FileMode.Create, FileAccess.ReadWrite);
                _wb.SaveJpeg(stream, Width, Height,0,90);
                stream.Close();
            }

            return true;
        }

       /// <summary>
       /// Returns a copy of the tile's rectangle in canvas pixels, or an empty Rect for an index
       /// outside 0 to 5.
       /// </summary>
       public Rect GetTileRect(int index)
       {
            if (index >= 0 && index < _coverImageAmount)
           {
                Rect? tile = null;
                switch(index)
                {
                    case 0:
                    {
                        tile = new Rect(_img0.X, _img0.Y, _img0.Width, _img0.Height);
                        break;
                    }
                    case 1:
                    {
                        tile = new Rect(_img1.X, _img1.Y, _img1.Width, _img1.Height);
                        break;
                    }
                    case 2:
                    {
                        tile = new Rect(_img2.X, _img2.Y, _img2.Width, _img2.Height);
                        break;
                    }
                    case 3:
                    {
                        tile = new Rect(_img3.X, _img3.Y, _img3.Width, _img3.Height);
                        break;
                    }
                    case 4:
                    {
                        tile = new Rect(_img4.X, _img4.Y, _img4.Width, _img4.Height);
                        break;
                    }
                    case 5:
                    {
                        tile = new Rect(_img5.X, _img5.Y, _img5.Width, _img5.Height);
                        break;
                    }
                }

                return tile.HasValue ? tile.Value : new Rect();
           }

            return new Rect();
       }

       /// <summary>
       /// Expects the point in canvas pixel coordinates. Tiles don't overlap, so the order of
       /// checks doesn't matter, and a point in a gap, e.g. (2500, 100) between tiles 0 and 1,
       /// returns -1.
       /// </summary>
       public int IndexTapped(System.Windows.Point tapPoint)
       {
           if(_img0.Contains(tapPoint))
           {
               return 0;
           } 
           
           if(_img1.Contains(tapPoint))
           {
               return 1;
           } 
           
           if(_img2.Contains(tapPoint))
           {
               return 2;
           }
            
           if(_img3.Contains(tapPoint))
           {
               return 3;
           }
            
           if(_img4.Contains(tapPoint))
           {
               return 4;
           }
            
           if(_img5.Contains(tapPoint))
           {
               return 5;
           }

            return -1;
       }

       /// <summary>
       /// Entry i is the list index shown in tile i. For a 10-item list this gives 4, 0, 2, 5, 8,
       /// 9; for fewer than six items every entry is 0.
       /// </summary>
       public static List<int> IndexList(int length)
       {
           var returnList = new List<int>();
           for (int i = 0; i < _coverImageAmount; i++)
           {
               returnList.Add(ListImageIndexForIndexInList(i, length));
           }
           return returnList;
       }

       /// <summary>
       /// Tile 0 gets the middle item, tile 1 the first, tile 5 the last, tile 2 the midpoint of
       /// the lower half, and tiles 3 and 4 midpoints of two parts of the upper half. For length
       /// 10: lastIndex 9 and middle 4; tile 3 uses MiddleBetween(5, 4 + (8 - 4 + 1) / 2 = 6) = 5,
       /// and tile 4 uses MiddleBetween(7, 9) = 8. An index of 6 or more, or a list under six
       /// items, gives 0.
       /// </summary>
       public static int ListImageIndexForIndexInList(int index, int length)
       {
           if (length < _coverImageAmount || index >= _coverImageAmount)
           {
               return 0;
           }
           int retInt = 0;

           int lastIndex = length - 1;
           int middle = lastIndex / 2;

           switch (index)
           {
               case 0:
                   {
                       retInt = middle;
                       break;
                   }
               case 1:
                   {
                       retInt = 0;
                       break;
                   }
               case 2:
                   {
                       retInt = MiddleBetween(0, middle);
                       break;
                   }
               case 3:
                   {
                       retInt = MiddleBetween(middle + 1, middle + ((length - 2) - middle + 1) / 2);
                       break;
                   }
               case 4:
                   {
                       retInt = MiddleBetween(middle + ((length - 2) - middle + 1) / 2 + 1, lastIndex);
                       break;
                   }
               case 5:
                   {
                       retInt = lastIndex;
                       break;
                   }
           }

           return retInt;
       }

       /// <summary>
       /// Rounds half up to pick the point strictly between the two ends: (0, 4) gives 0 + round(3
       /// / 2) = 2 and (7, 9) gives 8, while equal or adjacent ends give num1.
       /// </summary>
       private static int MiddleBetween(int num1, int num2)
       {
           if (num1 == num2)
           {
               return num1;
           }

           double delta = num2 - num1 - 1;
           if (delta < 1)
           {
               return num1;
           }

           return (int)(delta / 2.0 + 0.5) + num1;
       }
    }

}
