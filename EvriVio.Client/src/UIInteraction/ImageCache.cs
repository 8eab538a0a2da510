/*
 * Builds WPF BitmapImage objects from streams, URIs, local files and System.Drawing bitmaps. The
 * LoadLocalImageSource overloads try a copy in the local image folder first and fall back to
 * loading by URI. That cached copy is found through FontService.IsLocalImageExist, and its file
 * name comes from LocalTemp.GetFileNameFromUrl. LoadImageSourceWithoutExtension downloads into the
 * same folder using the same naming. The sized overloads scale the decode length by the user's DPI
 * over 96, and load errors are either logged through LoggerHelper or ignored.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Utils;

namespace EvriVio.Client.UIInteraction
{
    internal class ImageCache
    {
        /// <summary>
        /// Decodes so the height, or the width when isheight is false, is length units at the
        /// user's DPI; for example, length 32 at SelfDPI 144 gives 32 * 144 / 96 = 48 pixels.
        /// </summary>
        public static BitmapImage GetImageFromStream(Stream stream, double length, bool isheight = true)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            // OnLoad reads all pixel data during EndInit, so the image does not keep reading from
            // the stream afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.None;

            if (isheight)
                image.DecodePixelHeight = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96d));
            else
                image.DecodePixelWidth = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96d));
            image.EndInit();


            return image.Clone();
        }

        /// <summary>
        /// Uses the same DPI-scaled decode as the stream overload, but reads from a URI.
        /// </summary>
        public static BitmapImage GetImageFromUriName(string uriName, double length, bool isheight = true)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new System.Uri(uriName);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;
                if (isheight)
                    image.DecodePixelHeight = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96d));
                else
                    image.DecodePixelWidth = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96d));
                image.EndInit();
                return image.Clone();
                

            }
            catch (Exception ex1)
            {
                // On failure the error is logged with the user's token, and the image is reloaded
                // from the same URI without scaling.
                LoggerHelper.WriteError(ex1.ToString() + ex1.Message, "图片显示错误", "主程序", ErrorLevel.Low,
                    FontPlusUser.GetInstance().Token, uriName);
                return new BitmapImage(new System.Uri(uriName));
            }
        }

        /// <summary>
        /// The stream is rewound first because a caller may already have read from it.
        /// </summary>
        public static BitmapImage GetImageFromStream(Stream stream)
        {
            if (stream.Position > 0)
            {
                stream.Position = 0;
            }
            var image = new BitmapImage();
            try
            {
                
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;
                image.StreamSource = stream;
                image.EndInit();
                // Freezing makes the image read-only, which lets it be used from threads other
                // than the one that created it.
                image.Freeze();
                
                return image.Clone();
                
            }
            catch (Exception ex)
            {
            }
            return image.Clone();
        }

        /// <summary>
        /// The file is read fully into memory, so the image never holds the file open.
        /// </summary>
        public static BitmapImage GetImageFromLocalPath(string localPath)
        {
            var image = new BitmapImage();
            try
            {
                var ms = new MemoryStream(File.ReadAllBytes(localPath)); //读取图片内容到字节流
                image.BeginInit();
                image.StreamSource = ms;

                image.CacheOption = BitmapCacheOption.OnLoad;
                // IgnoreColorProfile skips any embedded colour profile while decoding.
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.EndInit();

                // Closing the stream here is possible only because OnLoad has already decoded
                // every pixel during EndInit.
                ms.Close();
                ms.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the error is logged without a token, and the path is loaded directly
                // as a URI instead.
                LoggerHelper.WriteError(ex.ToString(), "图片显示错误", "主程序", ErrorLevel.Low, "", localPath);
                return new BitmapImage(new System.Uri(localPath));
            }
            return image.Clone();
        }

        /// <summary>
        /// Loads from a URI and ignores colour profiles; an error is logged, and a clone of the
        /// image object is still returned.
        /// </summary>
        public static BitmapImage GetImageFromUriName(string uriName)
        {
            var image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new System.Uri(uriName);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.EndInit();
                
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(), "图片显示错误", "主程序", ErrorLevel.Low, "", uriName);
            }
            return image.Clone();
        }

        /// <summary>
        /// Same as the overload above, except the caller chooses the create options.
        /// </summary>
        public static BitmapImage GetImageFromUriName(string uriName, BitmapCreateOptions bitmapCreateOptions)
        {
            var image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new System.Uri(uriName);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = bitmapCreateOptions;
                image.EndInit();
                
            }
            catch (Exception ex1)
            {
                LoggerHelper.WriteError(ex1.ToString(), "图片显示错误", "主程序", ErrorLevel.Low, "", uriName);
            }
            return image.Clone();
        }

        /// <summary>
        /// Resolves a path in steps. An empty path gives an empty image. A path without an
        /// extension is first downloaded into the cache, and if that fails an empty image is
        /// returned. A cached file is used when it exists and is not empty. Only paths with an
        /// extension fall back to loading by URI.
        /// </summary>
        public static BitmapImage LoadLocalImageSource(string path)
        {
            var image = new BitmapImage();
            if (string.IsNullOrEmpty(path))
                return image;
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
            {
                if (!LoadImageSourceWithoutExtension(path))
                    return image;
                
            }

            if (FontService.IsLocalImageExist(path, false))
            {
                // Maps the path to its file in the local image folder, using the same naming that
                // LoadImageSourceWithoutExtension uses when it writes.
                var localPath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    ms = new MemoryStream(File.ReadAllBytes(localPath));
                    // An empty cached file is treated as unusable: it is deleted so a later call
                    // can fetch it again, and control moves on to the fallback below.
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms);
                        return image;
                        
                    }
                        
                    else
                    {
                        ms.Close();
                        ms.Dispose();
                        File.Delete(localPath);
                    }
                }
                catch (Exception ex)
                {
                    // Read errors are ignored, and control falls through to the fallback below.
                    var asd = ex.ToString();
                }
            }

            // Paths without an extension are never loaded by URI, so when their cache entry is
            // missing or empty an empty image is returned.
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
                return new BitmapImage();
            image = GetImageFromUriName(path);
            return image;
        }


        /// <summary>
        /// Uses the same cache-then-URI order as the overload above, but decodes at a DPI-scaled
        /// height or width. It has no download step for paths without an extension.
        /// </summary>
        public static BitmapImage LoadLocalImageSource(string path, double length, bool isheight = true)
        {
            var image = new BitmapImage();
            if (string.IsNullOrEmpty(path))
                return image;
            if (FontService.IsLocalImageExist(path, false))
            {
                var localPath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    ms = new MemoryStream(File.ReadAllBytes(localPath));
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms, length, isheight);
                        return image;
                    }
                    else
                    {
                        ms.Close();
                        ms.Dispose();
                        File.Delete(localPath);
                    }
                }
                catch (Exception ex)
                {
                    var asd = ex.ToString();
                }
            }
            image = GetImageFromUriName(path, length, isheight);
            return image;
        }

        /// <summary>
        /// Writes the result into the caller's variable. An empty path leaves that variable
        /// unchanged. Otherwise a missing, empty or unreadable cached copy leads to a URI load that
        /// ignores colour profiles.
        /// </summary>
        public static void LoadLocalImageSource(string path, ref BitmapImage image)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (FontService.IsLocalImageExist(path, false))
            {
                var localPath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    ms = new MemoryStream(File.ReadAllBytes(localPath));
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms);
                        return;
                    }
                    ms.Close();
                    ms.Dispose();
                    File.Delete(localPath);
                }
                catch (Exception ex)
                {
                    var asd = ex.ToString();
                }
            }
            image = GetImageFromUriName(
                path,
                BitmapCreateOptions
                    .IgnoreColorProfile);
        }

        /// <summary>
        ///     在GetImageFromUrl时已知道url路径是含有图片的参数，重新获取系统图片
        /// </summary>
        /// <param name="urlpath"></param>
        /// <returns></returns>
        public static bool LoadImageSourceWithoutExtension(string urlpath)
        {
            // Downloads only when no cached file exists, re-encodes the image as PNG through
            // System.Drawing, and copies it to the cache in 1024-byte chunks. Returns true when
            // the file was already there or has just been written.
            var localPath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(urlpath));
            var ms = new MemoryStream();
            Stream sessionStream=null;
            try
            {
                if (!File.Exists(localPath))
                {
                    sessionStream = HttpUtils.HttpDownloadToStream(urlpath);
                    var bitmap = new Bitmap(sessionStream);
                    bitmap.Save(ms, ImageFormat.Png);
                    var fs = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    var buffer = new byte[1024];
                    // Saving leaves the stream positioned at its end, so it must be rewound before
                    // the copy loop can read anything.
                    ms.Seek(0, SeekOrigin.Begin);
                    var bytesRead = ms.Read(buffer, 0, buffer.Length);
                    // Read returns 0 at the end of the stream, which ends the loop; a short last
                    // chunk is written with its real length.
                    while (bytesRead > 0)
                    {
                        fs.Write(buffer, 0, bytesRead);
                        bytesRead = ms.Read(buffer, 0, buffer.Length);
                    }
                    fs.Close();
                    fs.Dispose();
                    sessionStream.Close();
                    sessionStream.Dispose();
                }
                ms.Close();
                ms.Dispose();
                return true;

            }
            catch
            {
                // On any failure the partly written cache file is deleted so existence checks do
                // not find it, and errors during this cleanup are ignored.
                try
                {
                    ms.Close();
                    ms.Dispose();
                    File.Delete(localPath);
                }
                catch
                { }

                return false;
            }
        }

        /// <summary>
        /// Imported to free the GDI bitmap handle that GetHbitmap creates.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        ///     Bitmap转BitmapSource
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(Bitmap bmp)
        {
            BitmapSource bs;
            var hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap allocates a GDI object that garbage collection does not release. The
                // finally block frees it whether the conversion succeeds or not, and a failed
                // conversion returns null.
                hBitmap = bmp.GetHbitmap();
                bs = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                bs = null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                    DeleteObject(hBitmap);
            }


            return bs;
        }

        /// <summary>
        ///     Bitmap转换到BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            // Get Bitmap from System.Drawing.Image to MemoryStream;
            var ms = new MemoryStream();
            // Encodes the bitmap to PNG in memory and rewinds the stream so the BitmapImage
            // decodes from the start; this method does not close the stream.
            bitmap.Save(ms, ImageFormat.Png);
            ms.Seek(0, SeekOrigin.Begin);

            // MemoryStream to BitmapImage;
            var bImage = new BitmapImage();
            bImage.BeginInit();
            bImage.StreamSource = ms;
            bImage.EndInit();
            return bImage;
        }
    }
}
