/*
 * Holds the lookup table of a multi-image stream: the cover length, one length per image and per
 * thumbnail, and the position where the table starts. Write appends the cover length (8 bytes),
 * the image count (4 bytes), all image lengths, all thumbnail lengths (8 bytes each), the table
 * offset (8 bytes) and an 8-byte end marker of four two-byte chars. Read walks the same layout
 * back from the end of the stream and rejects any value that would point outside the file. Image
 * and thumbnail offsets are derived by summing lengths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nokia.CameraLensBase.MultiJpeg
{
    internal class MultiImageTable
    {
        /// <summary>
        /// Set only in the constructor, and only to false, so every offset is based on
        /// CoverImageLen rather than the reserved 0x200000 bytes.
        /// </summary>
        public bool CoverImageSupported { get; private set; }
        public long CoverImageLenAllocated { get; private set; }
        public long CoverImageLen { get; set; }
        public List<long> ImageLengths { get; private set; }
        public List<long> ThumbLengths { get; private set; }
        public long LookupTableOffset { get; set; }
        public int ImagesNumber { get; set; }

        public MultiImageTable()
        {
            CoverImageSupported = false;
            CoverImageLenAllocated = 0x200000;
            CoverImageLen = 0;
            ImageLengths = new List<long>();
            ThumbLengths = new List<long>();
            ImagesNumber = 0;            
            LookupTableOffset = 0;
        }

        public bool Read(Stream stream)
        {
            var len = (int)stream.Length;
            // The trailing offset and marker need 16 bytes, so a shorter stream cannot hold a
            // table.
            if (len < sizeof(long) * 2)
            {
                return false;
            }
            var tableEnd = len - sizeof(long) * 2;

            var buffer = new byte[sizeof(long)];
            var current = 0;
            int count = 0;
            // The marker is the last 8 bytes: four chars of 2 bytes each, checked at offsets 0, 2,
            // 4 and 6.
            stream.Seek(len - sizeof(int) * 2, SeekOrigin.Begin);
            while ((count = stream.Read(buffer, current, sizeof(long) - current)) > 0)
            {
                current += count;
            }
            bool isTableSupported = (System.BitConverter.ToChar(buffer, 0) == 'M');
            isTableSupported = ((System.BitConverter.ToChar(buffer, 2) == 'P') && isTableSupported);
            isTableSupported = ((System.BitConverter.ToChar(buffer, 4) == 'F') && isTableSupported);
            isTableSupported = ((System.BitConverter.ToChar(buffer, 6) == 'P') && isTableSupported);
            if (isTableSupported == false)
            {
                return isTableSupported;
            }

            var buffertableoffset = new byte[sizeof(long)];
            current = 0;
            stream.Seek(len - sizeof(long) * 2, SeekOrigin.Begin);
            while ((count = stream.Read(buffertableoffset, current, sizeof(long) - current)) > 0)
            {
                current += count;
            }

            LookupTableOffset = System.BitConverter.ToInt64(buffertableoffset, 0);
            // The table must start early enough to hold the 12 bytes of cover length and count
            // before the trailing 16. With a 1000-byte stream, the offset may be at most 972.
            if (LookupTableOffset < 0 || LookupTableOffset > tableEnd - sizeof(long) - sizeof(int))
            {
                return false;
            }

            var bufferlookup = new byte[sizeof(long)];
            current = 0;
            stream.Seek(LookupTableOffset, SeekOrigin.Begin);
            while ((count = stream.Read(bufferlookup, current, sizeof(long) - current)) > 0)
            {
                current += count;
            }

            // Only the first 4 of the 8 cover-length bytes are taken as the value. The next read
            // continues directly after all 8 bytes.
            CoverImageLen = System.BitConverter.ToInt32(bufferlookup, 0);
            if (CoverImageLen < 0 || CoverImageLen > LookupTableOffset)
            {
                return false;
            }

            var bufferfiles = new byte[sizeof(int)];
            current = 0;
            while ((count = stream.Read(bufferfiles, current, sizeof(int) - current)) > 0)
            {
                current += count;
            }

            ImagesNumber = System.BitConverter.ToInt32(bufferfiles, 0);
            // Each image needs two 8-byte lengths, so the count is capped by the room left. With
            // the table at 900 in a 1000-byte stream, (984 - 900 - 12) / 16 allows at most 4.
            if (ImagesNumber < 0
                || ImagesNumber > (tableEnd - LookupTableOffset - sizeof(long) - sizeof(int)) / (sizeof(long) * 2))
            {
                return false;
            }

            // dataEnd tracks where the data described so far ends, starting after the cover, so
            // that no length can reach past the start of the table.
            long dataEnd = CoverImageSupported ? CoverImageLenAllocated : CoverImageLen;

            for (int i = 0; i < ImagesNumber; ++i)
            {
                var bufferImageLen = new byte[sizeof(long)];
                current = 0;
                while ((count = stream.Read(bufferImageLen, current, sizeof(long) - current)) > 0)
                {
                    current += count;
                }
                var imageLength = System.BitConverter.ToInt64(bufferImageLen, 0);
                if (imageLength < 0 || imageLength > LookupTableOffset - dataEnd)
                {
                    return false;
                }
                dataEnd += imageLength;
                ImageLengths.Add(imageLength);
            }

            for (int i = 0; i < ImagesNumber; ++i)
            {
                var bufferThumbLen = new byte[sizeof(long)];
                current = 0;
                while ((count = stream.Read(bufferThumbLen, current, sizeof(long) - current)) > 0)
                {
                    current += count;
                }
                var thumbLength = System.BitConverter.ToInt64(bufferThumbLen, 0);
                // Thumbnails continue the same running total after the images, so images and
                // thumbnails together must fit before the table.
                if (thumbLength < 0 || thumbLength > LookupTableOffset - dataEnd)
                {
                    return false;
                }
                dataEnd += thumbLength;
                ThumbLengths.Add(thumbLength);
            }

            return true;
        }

        public void Write(Stream resultfs)
        {
            // The count is written as a 4-byte int while the lengths are 8-byte longs, which
            // matches what Read expects.
            var coverlen = System.BitConverter.GetBytes(CoverImageLen);
            foreach (var i in coverlen)
            {
                resultfs.WriteByte(i);
            }

            var count = System.BitConverter.GetBytes(ImageLengths.Count());
            foreach (var i in count)
            {
                resultfs.WriteByte(i);
            }

            foreach (var i in ImageLengths)
            {
                var lengthBytes = System.BitConverter.GetBytes(i);
                foreach (var j in lengthBytes)
                {
                    resultfs.WriteByte(j);
                }
            }

            foreach (var i in ThumbLengths)
            {
                var lengthBytes = System.BitConverter.GetBytes(i);
                foreach (var j in lengthBytes)
                {
                    resultfs.WriteByte(j);
                }
            }

            // Read uses this value to find the table again, so it must equal the position where
            // the table begins.
            var lookuptableoffset = System.BitConverter.GetBytes(LookupTableOffset);
            foreach (var i in lookuptableoffset)
            {
                resultfs.WriteByte(i);
            }

            var end = new char[] { 'M', 'P', 'F', 'P' };
            foreach (var i in end)
            {
                var chs = System.BitConverter.GetBytes(i);
                resultfs.WriteByte(chs[0]);
                resultfs.WriteByte(chs[1]);
            }            
        }

        /// <summary>
        /// Sums the lengths before index and adds the cover. With CoverImageLen 10 and lengths 100,
        /// 200 and 50, index 2 gives 310 and index 3 gives 360. index may equal the image count but
        /// not exceed it.
        /// </summary>
        public long GetImageOffset(int index)
        {
            long imageOffset = 0;
            for (int i = 0; i < index; i++)
            {
                imageOffset += ImageLengths[i];
            }
            return CoverImageSupported ? CoverImageLenAllocated + imageOffset : CoverImageLen + imageOffset;
        }

        /// <summary>
        /// Thumbnails start right after the last image, which is the same value as
        /// GetImageOffset(ImageLengths.Count).
        /// </summary>
        public long GetThumbsOffset()
        {
            return CoverImageSupported ? CoverImageLenAllocated + ImageLengths.Sum() : CoverImageLen + ImageLengths.Sum();
        }        
   }
}
