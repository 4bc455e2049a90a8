/*
 * Static helpers that read, write and delete files in the application's isolated storage. Each
 * call opens the application's user store itself, so no state is kept between calls. Most methods
 * catch every exception and report failure through their return value: null for reads, an empty
 * string for saves, and nothing at all for deletes. Saved images get a random GUID name with a
 * .jpg extension, and callers keep that name to read or delete the file later.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;


namespace Nokia.CameraLensBase
{
    public static class IsoStorage
    {
        /// <summary>
        /// Each path is deleted on its own, so one failure doesn't stop the rest; a null list
        /// throws inside the outer try and is swallowed too.
        /// </summary>
        public static void DeleteFilesFromIsolatedStorage(List<string> lstFilePaths)
        {
            try
            {
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (var filePath in lstFilePaths)
                    {
                        try
                        {
                            iStore.DeleteFile(filePath);
                        }
                        catch (Exception)
                        {
                            //"File could not be delete"
                        }
                    }
                }
            }
            catch (Exception)
            {
                //"IsolatedStorageFile could not be find"
            }
        }

        public static void DeleteFileFromIsolatedStorage(string filePath)
        {
            try
            {
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    iStore.DeleteFile(filePath);
                }
            }
            catch (Exception)
            {
                //"File not found"
            }
        }

        /// <summary>
        /// Returns the whole file in one array sized from the stream length, or null if the file
        /// can't be opened or read.
        /// </summary>
        public static byte[] GetImageFromIsolatedStorage(string imagePath)
        {
            try
            {
                var data = new byte[0];
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var iStoreStream = iStore.OpenFile(imagePath, FileMode.Open, FileAccess.Read))
                    {
                        data = new byte[iStoreStream.Length];
                        iStoreStream.Read(data, 0, data.Length);
                        iStoreStream.Close();
                    }
                }
                return data;
            }
            catch (Exception)
            {
                //"Cannot find the file"
            }
            return null;
        }

        /// <summary>
        /// Names the file with a bare GUID string and no extension; unlike the save helpers,
        /// failures here are not caught.
        /// </summary>
        public static Stream CreateFile()
        {
            string uniqueName = Guid.NewGuid().ToString();
            return CreateFile(uniqueName);
        }

        public static Stream CreateFile(string filename)
        {
            using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return iStore.CreateFile(filename);
            }
        }

        /// <summary>
        /// Null input gives null, and if any one path fails the whole call returns null rather than
        /// the images read so far, so a returned list matches the input order one to one.
        /// </summary>
        public static List<byte[]> GetImagesFromIsolatedStorage(List<string> lstImagePaths)
        {
            try
            {
                if (lstImagePaths == null)
                    return null;

                var lstImageBytes = new List<byte[]>();
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (var imagePath in lstImagePaths)
                    {
                        using (var iStoreStream = iStore.OpenFile(imagePath, FileMode.Open, FileAccess.Read))
                        {
                            var retVal = new byte[iStoreStream.Length];
                            iStoreStream.Read(retVal, 0, retVal.Length);
                            iStoreStream.Close();

                            lstImageBytes.Add(retVal);
                        }
                    }
                }
                return lstImageBytes;
            }
            catch (Exception ex)
            {
                //"Cannot find the file"
            }
            return null;
        }

        /// <summary>
        /// Copies from the stream's current position in 1024-byte chunks until a read returns
        /// nothing or the counted bytes reach the stream length; the source is not rewound first.
        /// Returns the new file name, or an empty string on any failure.
        /// </summary>
        public static string SaveImageToIsoStorage(Stream imageStream)
        {
            string imagePath;
            try
            {
                imagePath = String.Format("{0}.jpg", Guid.NewGuid().ToString());
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var iStoreStream = iStore.OpenFile(imagePath, FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[1024];
                        var byteCount = -1;
                        while (byteCount < imageStream.Length)
                        {
                            var readCount = imageStream.Read(buffer, 0, buffer.Length);
                            if (readCount <= 0)
                                break;

                            iStoreStream.Write(buffer, 0, readCount);
                            byteCount += readCount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                imagePath = "";
            }

            return imagePath;
        }

        /// <summary>
        /// Encodes the bitmap at the requested size, with orientation 0 and quality 100, into a new
        /// GUID-named .jpg file; returns that name, or an empty string if encoding or file access
        /// fails.
        /// </summary>
        public static string SaveImageToIsoStorageAsJpeg(WriteableBitmap bitmapImage, int newWidth, int newHeight)
        {
            string imagePath = "";
            try
            {
                imagePath = String.Format("{0}.jpg", Guid.NewGuid().ToString());
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var iStoreStream = iStore.OpenFile(imagePath, FileMode.Create, FileAccess.Write))
                    {
                        bitmapImage.SaveJpeg(iStoreStream, newWidth, newHeight, 0, 100);
                    }
                }
            }
            catch (Exception ex)
            {
                imagePath = "";
            }

            return imagePath;
        }

        /// <summary>
        /// Appends the file's bytes to aStream when one is given, otherwise to a new MemoryStream.
        /// CopyTo leaves the position at the end, so callers must rewind before reading. On failure
        /// the result is null even when the caller passed its own stream.
        /// </summary>
        public static MemoryStream GetImageMemoryStreamFromIsoStorage(string fileName, MemoryStream aStream = null)
        {
            MemoryStream outputStream = null;

            if(aStream == null)
            {
                outputStream = new MemoryStream();
            }
            else
            {
                outputStream = aStream;
            }

            try
            {
                using (var iStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var iStoreStream = iStore.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        iStoreStream.CopyTo(outputStream);
                    }
                }
            }
            catch (Exception)
            {
                outputStream = null;
            }

            return outputStream;
        }
    }


}
