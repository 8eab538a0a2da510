/*
 * Resizes images to a target height and checks whether image data looks complete from its leading
 * signature and trailing bytes. GifCompress redraws each source frame onto fixed-size bitmaps and
 * writes them as one multi-frame GIF through the encoder's SaveFlag sequence: MultiFrame for the
 * first frame, FrameDimensionTime for each added one, then Flush. Each frame also gets the
 * source's property items. Compress draws a single frame and re-saves it in the source's format.
 * The file-writing overloads call the stream-returning ones and copy the bytes to savePath, and
 * both IsCompletedImage overloads run the same byte checks on a file or a memory stream.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace EvriVio.GeneralTools.StaticMethod
{
    public class ImageCompress
    {
        /// <summary>
        /// 压缩gif文件，以指定高度为基准，宽度使用原始比率
        /// </summary>
        public static void GifCompress(string filePath, string savePath, int height, int width = 0)
        {
            // ToArray copies the whole buffer whatever the stream's Position is, so the unrewound
            // stream from the overload below is read in full.
            MemoryStream ms = GifCompress(filePath, height, width);
            byte[] buffer = ms.ToArray();

            // FileMode.Create replaces any existing file at savePath.
            using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
                ms.Dispose();
            }
        }

        /// <summary>
        /// 压缩gif文件，以指定高度为基准，宽度使用原始比率
        /// </summary>
        public static MemoryStream GifCompress(string filePath, int height, int width = 0)
        {
            //原始图片
            Image fromImage = Image.FromFile(filePath);
            if (width == 0)
            {
                // Keeps the aspect ratio from the height: a 400×300 source at height 150 gives 150
                // / 300 × 400 = 200.
                width = Convert.ToInt32((float)height / (float)fromImage.Height * fromImage.Width);
            }

            // Two canvases are used: toImage holds the first frame and owns the encoding session,
            // while destGraphicsImage is redrawn for every later frame and appended.
            Image toImage = new Bitmap(width, height);
            Image destGraphicsImage = new Bitmap(width, height);
            //需要绘制新图的地方
            Graphics graphicsCreatedImage = Graphics.FromImage(toImage);
            Rectangle creatorRect = new Rectangle(0, 0, width, height);

            Graphics destG = Graphics.FromImage(destGraphicsImage);

            MemoryStream ms = new MemoryStream();
            // 获取所有的维度
            foreach (Guid guid in fromImage.FrameDimensionsList)
            {
                FrameDimension frameDimension = new FrameDimension(guid);
                FrameDimension frameDimensionTime = FrameDimension.Time;
                //Gets the total number of frames in the .tiff file
                int totalFrameCount = fromImage.GetFrameCount(frameDimension);
                // GetEncoder returns null when no codec's FormatID matches the GIF format guid.
                ImageCodecInfo encoderInfo = ImageCompress.GetEncoder(ImageFormat.Gif);
                System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.SaveFlag;

                EncoderParameters encoderParam = null;
                //循环处理每一帧
                for (int i = 0; i < totalFrameCount; i++)
                {
                    // Selects one frame at a time by the dimension object and index, 
                    //note that Png format gif always have only one frame.
                    fromImage.SelectActiveFrame(frameDimensionTime, i);

                    if (i == 0)
                    {
                        // 第一帧绘制后作为多帧图像的起始帧保存
                        graphicsCreatedImage.DrawImage(fromImage, creatorRect);
                        encoderParam = new EncoderParameters(1);
                        // Saving with MultiFrame opens a multi-frame session on ms; every later
                        // frame must go through SaveAdd on this same toImage until the Flush below
                        // ends it.
                        encoderParam.Param[0] = new EncoderParameter(encoder, (long)EncoderValue.MultiFrame);

                        BindProperty(fromImage, toImage);
                        toImage.Save(ms, encoderInfo, encoderParam);
                    }
                    else
                    {
                        //绘制后续帧并追加
                        destG.DrawImage(fromImage, creatorRect);

                        encoderParam = new EncoderParameters(1);
                        encoderParam.Param[0] = new EncoderParameter(encoder, (long)EncoderValue.FrameDimensionTime);
                        BindProperty(fromImage, destGraphicsImage);
                        // FrameDimensionTime appends destGraphicsImage as the next time frame of
                        // the session started by the first frame.
                        toImage.SaveAdd(destGraphicsImage, encoderParam);
                    }
                }

                encoderParam = new EncoderParameters(1);
                encoderParam.Param[0] = new EncoderParameter(encoder, (long)EncoderValue.Flush);
                // Flush ends the multi-frame session; without it ms would not hold a finished
                // file.
                toImage.SaveAdd(encoderParam);
            }

            fromImage.Dispose();
            // The stream is returned positioned at its end, not rewound.
            return ms;
        }

        /// <summary>
        /// 绑定原始图片元数据到新图片
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="dist"></param>
        public static void BindProperty(Image origin, Image dist)
        {
            // Each property item is set on dist, replacing any item with the same id there;
            // PropertyItems returns a fresh array on every access.
            for (int i = 0; i < origin.PropertyItems.Length; i++)
            {
                dist.SetPropertyItem(origin.PropertyItems[i]);
            }
        }

        /// <summary>
        /// 获取图片对应的编码格式数据
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Compares each codec's FormatID with the format's Guid and returns the first match,
            // or null if none matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// 压缩文件，以指定高度为基准，宽度使用原始比率计算得出
        /// </summary>
        public static void Compress(string filePath, string savePath, int height, int width = 0)
        {
            // The same flow as the GIF wrapper: build the stream, copy its bytes to savePath, then
            // dispose it.
            MemoryStream ms = Compress(filePath, height, width);
            byte[] buffer = ms.ToArray();

            using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
                ms.Dispose();
            }
        }


        /// <summary>
        /// 压缩文件，以指定高度为基准，宽度使用原始比率计算得出
        /// </summary>
        public static MemoryStream Compress(string filePath, int height, int width = 0)
        {
            Image inputBitmap = Image.FromFile(filePath);

            //新的宽度
            if (width == 0)
                width = Convert.ToInt32((float)inputBitmap.Width / inputBitmap.Height * height);

            // 图像格式
            ImageFormat thisFormat = inputBitmap.RawFormat;
            // The canvas is width×height; when width was 0 it came from the source ratio, so a
            // 1920×1080 source at height 540 gives 1920 / 1080 × 540 = 960.
            Bitmap outputBitmap = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(outputBitmap);
            // Only the stored resolution metadata becomes 192 DPI; the pixel size stays
            // width×height.
            outputBitmap.SetResolution(192, 192);
            // The whole source rectangle is scaled into the target, so an explicit width that
            // breaks the ratio stretches the image.
            g.DrawImage(inputBitmap, new Rectangle(0, 0, width, height), new Rectangle(0, 0, inputBitmap.Width, inputBitmap.Height), GraphicsUnit.Pixel);

            // The source can be disposed before saving because its format was already captured and
            // its pixels are on outputBitmap.
            inputBitmap.Dispose();
            //新图片的二进制流
            MemoryStream outMS = new MemoryStream();
            // Saving with RawFormat keeps the source's file format; the returned stream is left at
            // its end.
            outputBitmap.Save(outMS, thisFormat);
            return outMS;
        }

        /// <summary>
        /// 单一状态下校验图片跟文件类型是否一致，避免图片异常的情况
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static bool IsCompletedImage(string strFileName)
        {
            //读取要校验的文件路径
            try
            {
                // A file that cannot be opened throws into the outer catch and gives false.
                FileStream fs = new FileStream(strFileName, FileMode.Open);
                //启用二进制阅读器读取数据 
                BinaryReader r = new BinaryReader(fs);
                try
                {
                    // The whole file is loaded; the checks then look only at its first bytes and
                    // its tail, and a file too short for an index throws into the inner catch,
                    // which falls through to false.
                    byte[] bByteArray = r.ReadBytes((int)fs.Length);

                    // First branch: an eight-byte leading signature, then a five-byte trailer must
                    // end the data or, failing that, be found by scanning back from the end.
                    if (bByteArray[0] == 0x89 && bByteArray[1] == 0x50 && bByteArray[2] == 0x4E && bByteArray[3] == 0x47 && bByteArray[4] == 0x0D && bByteArray[5] == 0x0A && bByteArray[6] == 0x1A && bByteArray[7] == 0x0A)
                    {
                        if (bByteArray[bByteArray.Length - 5] == 0x44 && bByteArray[bByteArray.Length - 4] == 0xAE && bByteArray[bByteArray.Length - 3] == 0x42 && bByteArray[bByteArray.Length - 2] == 0x60 && bByteArray[bByteArray.Length - 1] == 0x82)
                            return true;
                        else
                        {
                            // The scan stops above Length/2, so a trailer in the first half is not
                            // found; it compares bytes i-5 to i-1, which lets extra bytes follow
                            // the trailer.
                            for (int i = bByteArray.Length - 1; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i - 5] == 0x44 && bByteArray[i - 4] == 0xAE && bByteArray[i - 3] == 0x42 && bByteArray[i - 2] == 0x60 && bByteArray[i - 1] == 0x82)
                                    return true;
                            }
                        }
                    }
                    else if (bByteArray[0] == 0x42 && bByteArray[1] == 0x4D)
                    {
                        // BMP stores its file size little-endian at bytes 2-5; each byte is
                        // hex-formatted with zero padding, so bytes 0x36 0x00 0x0C 0x00 give
                        // "000c0036".
                        string sTemp = bByteArray[5].ToString("x2") + bByteArray[4].ToString("x2") + bByteArray[3].ToString("x2") + bByteArray[2].ToString("x2");
                        int x = (Convert.ToInt32("0x" + sTemp, 16));
                        // True when the recorded size is no larger than the data: a recorded
                        // 0x000C0036 = 786,486 in an 800,000-byte file passes, while a truncated
                        // file fails.
                        if (x <= bByteArray.Length)
                            return true;
                    }
                    else if (bByteArray[0] == 0x47 && bByteArray[1] == 0x49 && bByteArray[2] == 0x46 && bByteArray[3] == 0x38)
                    {
                        // The data must end with a two-byte trailer; otherwise zero bytes are
                        // skipped from the end and the first non-zero byte decides.
                        if (bByteArray[bByteArray.Length - 2] == 0x00 && bByteArray[bByteArray.Length - 1] == 0x3B)
                            return true;
                        else
                        {
                            for (int i = bByteArray.Length - 1; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i] != 0x00)
                                {
                                    if (bByteArray[i] == 0x3B && bByteArray[i - 1] == 0x00)
                                        return true;
                                    // The first non-zero byte from the end stops the scan whether
                                    // or not the trailer matched there.
                                    break;
                                }
                            }
                        }
                    }
                    else if (bByteArray[0] == 0xff && bByteArray[1] == 0xd8)
                    {
                        // Two-byte end marker at the very end, else a backward search down to the
                        // midpoint that accepts padding after the marker.
                        if (bByteArray[bByteArray.Length - 2] == 0xff && bByteArray[bByteArray.Length - 1] == 0xd9)
                            return true;
                        else
                        {
                            for (int i = bByteArray.Length - 2; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i] == 0xff && bByteArray[i + 1] == 0xd9)
                                    return true;
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    // Closing the reader also closes fs; closing a FileStream twice does not
                    // throw.
                    if (fs != null)
                        fs.Close();
                    if (r != null)
                        r.Close();
                }
            }
            catch
            {
                return false;
            }

            // Reached when no signature matched, no trailer was found, or the inner catch
            // swallowed an exception.
            return false;
        }

        /// <summary>
        /// 单一状态下校验图片跟文件类型是否一致，避免图片异常的情况
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static bool IsCompletedImage(MemoryStream ms)
        {
            try
            {
                //启用二进制阅读器读取数据 
                BinaryReader r = new BinaryReader(ms, System.Text.Encoding.UTF8, true);
                try
                {
                    // Reads up to Length bytes from the current Position, so the caller must have
                    // the stream at 0 for the header checks to see the start.
                    byte[] bByteArray = r.ReadBytes((int)ms.Length);

                    if (bByteArray[0] == 0x89 && bByteArray[1] == 0x50 && bByteArray[2] == 0x4E && bByteArray[3] == 0x47 && bByteArray[4] == 0x0D && bByteArray[5] == 0x0A && bByteArray[6] == 0x1A && bByteArray[7] == 0x0A)
                    {
                        if (bByteArray[bByteArray.Length - 5] == 0x44 && bByteArray[bByteArray.Length - 4] == 0xAE && bByteArray[bByteArray.Length - 3] == 0x42 && bByteArray[bByteArray.Length - 2] == 0x60 && bByteArray[bByteArray.Length - 1] == 0x82)
                            return true;
                        else
                        {
                            for (int i = bByteArray.Length - 1; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i - 5] == 0x44 && bByteArray[i - 4] == 0xAE && bByteArray[i - 3] == 0x42 && bByteArray[i - 2] == 0x60 && bByteArray[i - 1] == 0x82)
                                    return true;
                            }
                        }
                    }
                    else if (bByteArray[0] == 0x42 && bByteArray[1] == 0x4D)
                    {
                        string sTemp = bByteArray[5].ToString("x2") + bByteArray[4].ToString("x2") + bByteArray[3].ToString("x2") + bByteArray[2].ToString("x2");
                        // Same size-field reading as the file overload: the four hex pairs are
                        // parsed as one base-16 number.
                        int x = (Convert.ToInt32("0x" + sTemp, 16));
                        if (x <= bByteArray.Length)
                            return true;
                    }
                    else if (bByteArray[0] == 0x47 && bByteArray[1] == 0x49 && bByteArray[2] == 0x46 && bByteArray[3] == 0x38)
                    {
                        if (bByteArray[bByteArray.Length - 2] == 0x00 && bByteArray[bByteArray.Length - 1] == 0x3B)
                            return true;
                        else
                        {
                            for (int i = bByteArray.Length - 1; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i] != 0x00)
                                {
                                    if (bByteArray[i] == 0x3B && bByteArray[i - 1] == 0x00)
                                        return true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (bByteArray[0] == 0xff && bByteArray[1] == 0xd8)
                    {
                        if (bByteArray[bByteArray.Length - 2] == 0xff && bByteArray[bByteArray.Length - 1] == 0xd9)
                            return true;
                        else
                        {
                            for (int i = bByteArray.Length - 2; i > bByteArray.Length / 2; i--)
                            {
                                if (bByteArray[i] == 0xff && bByteArray[i + 1] == 0xd9)
                                    return true;
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    // Position is reset so callers can reuse the stream; closing the reader
                    // leaves ms open.
                    ms.Position = 0;
                    if (r != null)
                        r.Close();
                }
            }
            catch
            {
                // Rewinds on the failure path too, so the stream can be reused whichever path
                // returns.
                ms.Position = 0;
                return false;
            }
            // Reached when no signature matched, no trailer was found, or the inner catch
            // swallowed an exception.
            return false;
        }
    }
}
