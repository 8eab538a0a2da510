/*
 * Exercises ImageCompress on generated images. SavePng writes a solid-colour PNG of a given size
 * to a temp file. Compress is checked to scale to a target height while keeping the aspect ratio
 * and PNG format, and IsCompletedImage is checked to accept whole PNG and BMP data and reject the
 * same data cut short.
 */
using EvriVio.GeneralTools.StaticMethod;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace EvriVio.Tests
{
    public class ImageCompressTests
    {
        /// <summary>
        /// Fills the whole bitmap with one colour so the encoded file has fixed content; the caller
        /// deletes the returned path.
        /// </summary>
        static string SavePng(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.SteelBlue);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void CompressScalesToTheHeightKeepingRatioAndFormat()
        {
            var path = SavePng(40, 20);
            using (var image = Image.FromStream(new MemoryStream(ImageCompress.Compress(path, 10).ToArray())))
            {
                // 40x20 scaled to height 10 gives width 40 * 10 / 20 = 20.
                Assert.Equal(new Size(20, 10), image.Size);
                Assert.Equal(ImageFormat.Png, image.RawFormat);
            }
            File.Delete(path);
        }

        [Fact]
        public void IsCompletedImageRejectsATruncatedPng()
        {
            var path = SavePng(8, 8);
            var bytes = File.ReadAllBytes(path);
            Assert.True(ImageCompress.IsCompletedImage(new MemoryStream(bytes)));
            // Dropping the last 12 bytes removes the PNG's closing IEND chunk: its 4-byte length,
            // 4-byte type and 4-byte CRC.
            Assert.False(ImageCompress.IsCompletedImage(new MemoryStream(bytes, 0, bytes.Length - 12)));
            File.Delete(path);
        }

        [Fact]
        public void IsCompletedImageRejectsABmpCutShortOfTheSizeInItsHeader()
        {
            // 256 x 256 at 24 bits: 196662 bytes, 0x00030036, whose size bytes 00 and 03 are below 0x10
            var ms = new MemoryStream();
            using (var bitmap = new Bitmap(256, 256, PixelFormat.Format24bppRgb))
                bitmap.Save(ms, ImageFormat.Bmp);
            var bytes = ms.ToArray();
            Assert.True(ImageCompress.IsCompletedImage(new MemoryStream(bytes)));
            // 100000 bytes is roughly half of the 196662 bytes the header declares.
            Assert.False(ImageCompress.IsCompletedImage(new MemoryStream(bytes, 0, 100000)));
        }
    }
}
