/*
 * Packs several image byte buffers and their thumbnails into one stream and reads them back
 * through a lookup table stored at its end: the cover area, the images in order, the thumbnails in
 * order, then the table. Writing needs this order: Load in Save mode, Add once per image, then
 * Flush, which writes the buffered thumbnails and the table and closes the stream. Reading uses
 * Load in Open mode, which parses the table, followed by the Extract methods. The async one
 * reports through ImageFetched, and every read seeks and reads under a lock on the shared stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Nokia.CameraLensBase.MultiJpeg
{
    public class MultiImage
    {
        /// <summary>
        /// The one stream used by all reads and writes, which also serves as the lock object for
        /// concurrent extraction.
        /// </summary>
        private Stream _stream;
        private MultiImageTable _lookupTable;

        public event ImageFetchedEventHandler ImageFetched;

        public string Filename { get; private set; }

        /// <summary>
        /// Thumbnails passed to Add wait here until Flush, because in the stream they must follow
        /// the last image.
        /// </summary>
        private List<byte[]> _thumbsStackBuffer;

        private MultiImage()
        {
            
        }

        /// <summary>
        /// Returns null instead of an instance when loading fails, so callers must check the
        /// result.
        /// </summary>
        public static MultiImage Load(string filename, MultiImageMode mode)
        {
            var image = new MultiImage();
            var success = image.LoadFromFile(filename, mode);
            if (success == false)
            {
                return null;
            }

            return image;
        }

        public static MultiImage Load(Stream stream, MultiImageMode mode)
        {
            var image = new MultiImage();
            var success = image.LoadFromStream(stream, mode);
            if (success == false)
            {
                return null;
            }

            return image;
        }

        private bool LoadFromFile(string filename, MultiImageMode mode)
        {
            var success = true;
            Filename = filename;

            _lookupTable = new MultiImageTable();
            _thumbsStackBuffer = new List<byte[]>();

            // Save mode opens or creates the file for reading and writing and reads no table. The
            // table therefore starts empty, and Add writes from the start of the data area.
            if (mode == MultiImageMode.Save)
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    _stream = iso.OpenFile(filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);                    
                }
            }
            else
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Open mode fails without opening anything when the file does not exist, and
                    // closes the stream again if the table cannot be parsed.
                    if (!iso.FileExists(filename))
                    {
                        return false;
                    }
                    _stream = iso.OpenFile(filename,System.IO.FileMode.Open,System.IO.FileAccess.Read);                    
                }
                success = LoadTable();
                if (!success)
                {
                    _stream.Close();
                }
            }

            return success;
        }
        
        private bool LoadFromStream(Stream stream, MultiImageMode mode)
        {
            // A stream opened for saving must be empty, since Add places data at offsets that
            // assume nothing is stored yet.
            if (mode == MultiImageMode.Save
                && stream.Length > 0)
            {
                return false;
            }

            var success = true;
            _stream = stream;
            _lookupTable = new MultiImageTable();
            _thumbsStackBuffer = new List<byte[]>();

            if (mode == MultiImageMode.Open)
            {
                success = LoadTable();
            }

            return success;
        }

        private bool LoadTable()
        {
            return _lookupTable.Read(_stream);
        }

        public bool Add(byte[] imageBuffer, byte[] thumbBuffer)
        {
            _thumbsStackBuffer.Add(thumbBuffer);

            // CoverImageSupported is only ever set to false in MultiImageTable, so the offset is
            // CoverImageLen plus the images already added. With lengths 100 and 200 and no cover,
            // the new image starts at 300.
            var offset = _lookupTable.CoverImageSupported ? _lookupTable.CoverImageLenAllocated + _lookupTable.ImageLengths.Sum() : _lookupTable.CoverImageLen + _lookupTable.ImageLengths.Sum();            
            _stream.Seek(offset, SeekOrigin.Begin);
            _stream.Write(imageBuffer, 0, imageBuffer.Length);
            _lookupTable.ImageLengths.Add(imageBuffer.Length);
            _lookupTable.ImagesNumber = _lookupTable.ImageLengths.Count();
            // The image count and table offset are updated after each write so the table is
            // consistent when Flush writes it.
            _lookupTable.LookupTableOffset = _stream.Length;
            
            return true;
        }

        public void Flush()
        {
            // Each thumbnail goes right after all images and the thumbnails before it. For
            // example, images totalling 300 and a first thumbnail of 40 put the second thumbnail
            // at 340.
            foreach (var bytes in _thumbsStackBuffer)
            {
                long thumbsOffset = _lookupTable.CoverImageSupported ? _lookupTable.CoverImageLenAllocated + _lookupTable.ImageLengths.Sum() + _lookupTable.ThumbLengths.Sum() : _lookupTable.CoverImageLen + _lookupTable.ImageLengths.Sum() + _lookupTable.ThumbLengths.Sum();
                _stream.Seek(thumbsOffset, SeekOrigin.Begin);
                _stream.Write(bytes, 0, bytes.Length);
                _lookupTable.ThumbLengths.Add(bytes.Length);
                _lookupTable.LookupTableOffset = _stream.Length;
            }

            // The table is written at the stream's current position, right after the last bytes
            // written. The stream is then closed, so later reads or writes on this instance would
            // hit a closed stream.
            _lookupTable.Write(_stream);
            _stream.Close();
            
        }

        public List<byte[]> ExtractThumbnails()
        {
            var thumbsList = new List<byte[]>();

            var offset = _lookupTable.GetThumbsOffset();

            // Workers fetching images read the same stream under this lock.
            lock (_stream)
            {
                // Thumbnails are contiguous, so each read starts where the previous one ended. The
                // inner loop repeats until the buffer is full or the stream ends.
                for (int i = 0; i < _lookupTable.ImagesNumber; ++i)
                {
                    _stream.Seek(offset, SeekOrigin.Begin);
                    var buffer = new byte[_lookupTable.ThumbLengths[i]];
                    var current = 0;
                    int count;
                    while ((count = _stream.Read(buffer, current, (int)_lookupTable.ThumbLengths[i] - current)) > 0)
                    {
                       current += count;
                    }
                    thumbsList.Add(buffer);
                    offset += _lookupTable.ThumbLengths[i];
                }
            }

            return thumbsList;
        }

        public byte[] ExtractImageByIndex(int index)
        {
            //validate index
            if (index < 0 || index >= _lookupTable.ImagesNumber)
            {
                return null;
            }

            // The length comes from the start of the next image. For the last image, index + 1
            // equals ImagesNumber and GetImageOffset sums all image lengths, which gives the start
            // of the thumbnails.
            var offset = _lookupTable.GetImageOffset(index);
            var offsetEnd = _lookupTable.GetImageOffset(index + 1);            
            var length = offsetEnd - offset;

            var buffer = new byte[length];
            var current = 0;

            // Workers fetching images read the same stream under this lock.
            lock (_stream)
            {
                _stream.Seek(offset, SeekOrigin.Begin);
                
                int count;
                while ((count = _stream.Read(buffer, current, (int)length - current)) > 0)
                {
                    current += count;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Returns false for a bad index without starting any work. Otherwise the bytes arrive
        /// later through ImageFetched as MultiImageEventArgs carrying the buffer and the index.
        /// </summary>
        public bool ExtractImageByIndexAsync(int index)
        {
            //validate index
            if (index < 0 || index >= _lookupTable.ImagesNumber)
            {
                return false;
            }

            var bw = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            bw.DoWork += BackgroundWorkerDoWork;
            bw.ProgressChanged += BackgroundWorkerProgressChanged;
            bw.RunWorkerAsync(index);

            return true;
        }

        /// <summary>
        /// Runs on a worker thread, and the index was range-checked by ExtractImageByIndexAsync
        /// before the worker started.
        /// </summary>
        void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;                        
            var index = (int)e.Argument;

            var offset = _lookupTable.GetImageOffset(index);
            var offsetEnd = _lookupTable.GetImageOffset(index+1);
            var length = offsetEnd - offset;                        
            var buffer = new byte[length];

            // The workers share the stream, so each one's seek and read must not interleave.
            lock (_stream)
            {
                _stream.Seek(offset, SeekOrigin.Begin);
                // Waiting on the handle keeps the read blocking inside the worker thread. A read may
                // return fewer bytes than asked, so it repeats until the buffer is full or the
                // stream ends.
                var current = 0;
                int count;
                do
                {
                    var aSyncResult = _stream.BeginRead(buffer, current, (int)length - current, null, buffer);
                    aSyncResult.AsyncWaitHandle.WaitOne();
                    count = _stream.EndRead(aSyncResult);
                    current += count;
                } while (count > 0 && current < length);
            }
                        
            var multiImageEventArgs = new MultiImageEventArgs(buffer,index);
            // The buffer travels as progress state. ProgressChanged, which BackgroundWorker raises
            // through the synchronization context captured at start, forwards it to ImageFetched.
            bw.ReportProgress(100, multiImageEventArgs);
        }

        void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {   
            var multiImageEventArgs = e.UserState as MultiImageEventArgs;
            OnImageFetched(multiImageEventArgs);
        }

        /// <summary>
        /// Copying the delegate first means a subscriber removed on another thread cannot leave a
        /// null handler between the check and the call.
        /// </summary>
        public void OnImageFetched(EventArgs e)
        {
            var handler = ImageFetched;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The number of images recorded in the table, set by LoadTable in Open mode or by each
        /// call to Add.
        /// </summary>
        public int Count()
        {
            return _lookupTable.ImagesNumber;
        }
    }
}
