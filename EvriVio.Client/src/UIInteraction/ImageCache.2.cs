/*
 * Loads WPF BitmapImages from streams, URIs and an on-disk cache, decoding each fully into memory
 * so the source can be released. The LoadLocalImageSource overloads first check FontService for a
 * cached copy under the LocalTemp image folder. They read that file into a MemoryStream and decode
 * it through GetImageFromStream, and they delete a zero-length cached file. Otherwise they fall
 * back to the GetImageFromUriName overloads. Sized variants set a decode height or width scaled by
 * the user's DPI. Before lookup, URLs without a file extension are downloaded and re-encoded as
 * PNG into the cache by LoadImageSourceWithoutExtension.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using EvriVio.Client.Entity;
using EvriVio.Client.NetUtil;
using EvriVio.Client.Service;
using EvriVio.FontPlusTools;
using EvriVio.FontLogic.Utils.Cryption;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using Newtonsoft.Json.Converters;
using System.Windows.Interop;

namespace EvriVio.Client.UIInteraction
{
    class ImageCache
    {
        /// <summary>
        /// 根据流按控件大小来获取图像
        /// </summary>
        /// <param name="stream">流</param>
        /// <param name="length">长度</param>
        /// <returns></returns>
        public static BitmapImage GetImageFromStream(Stream stream, double length, bool isheight = true)
        {
            BitmapImage image = new BitmapImage();

            image.BeginInit();
            image.StreamSource = stream;
            // OnLoad decodes the whole stream during EndInit, so the caller may close the stream
            // afterwards; what is returned is a clone of the loaded image.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.None;

            //isheight = false取宽度为长度，否则取高度
            if (isheight)
                image.DecodePixelHeight = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96.0));
            else
                image.DecodePixelWidth = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96.0));

            // Only one decode dimension is set, so WPF keeps the aspect ratio. Length is in 96-DPI
            // units, e.g. length 100 with SelfDPI 144 decodes to 150 pixels.
            image.EndInit();
            return image.Clone();
        }

        /// <summary>
        /// Same DPI-scaled decode as the stream version, but reading from a URI.
        /// </summary>
        public static BitmapImage GetImageFromUriName(string uriName, double length, bool isheight = true)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(uriName);

                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;

                if (isheight)
                    image.DecodePixelHeight = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96.0));
                else
                    image.DecodePixelWidth = Convert.ToInt32(length * (FontPlusUser.GetInstance().SelfDPI / 96.0));

                image.EndInit();
                return image.Clone();
            }
            catch (Exception ex)
            {

                // On failure the error is logged and an unsized image for the same URI is
                // returned. That constructor is outside the try, so an exception it throws reaches
                // the caller.
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString() + ex.Message, "图片显示错误", "主程序", ErrorLevel.Medium, "", uriName);
                return new BitmapImage(new Uri(uriName));
            }
        }

        #region 根据URI名批量获图

        /// <summary>
        /// Decodes the whole stream at native size and freezes it. If decoding throws, the
        /// exception is swallowed and a clone of the unfinished image is returned.
        /// </summary>
        public static BitmapImage GetImageFromStream(Stream stream)
        {
            BitmapImage image = new BitmapImage()
            {
            };
            try
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;

                image.StreamSource = stream;

                image.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                image.Freeze();
            }
            catch (Exception ex)
            {

            }

            return image.Clone();
        }

        /// <summary>
        /// Loads from a URI at native size while ignoring any embedded color profile; errors are
        /// logged and a clone of the unfinished image is returned.
        /// </summary>
        public static BitmapImage GetImageFromUriName(string uriName)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new Uri(uriName);
                image.CacheOption = BitmapCacheOption.OnLoad;
                //ignore ICC profile
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.EndInit();
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "图片显示错误", "主程序", ErrorLevel.Medium, "", uriName);
            }

            return image.Clone();
        }

        /// <summary>
        /// 根据URI名批量获图
        /// </summary>
        /// <param name="uriName"></param>
        /// <returns></returns>
        public static BitmapImage GetImageFromUriName(string uriName, BitmapCreateOptions bitmapCreateOptions)
        {
            // Like the overload above, but the caller chooses the create options; the ref overload
            // of LoadLocalImageSource passes IgnoreColorProfile.
            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new Uri(uriName);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = bitmapCreateOptions;
                image.EndInit();
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "图片显示错误", "主程序", ErrorLevel.Medium, "", uriName);
            }

            return image.Clone();
        }
        #endregion

        #region 单张获图
        /// <summary>
        /// 加载本地图片
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static BitmapImage LoadLocalImageSource(string path)
        {
            BitmapImage image = new BitmapImage();

            // A null or empty path yields an empty BitmapImage.
            if (String.IsNullOrEmpty(path))
                return image;


            // An extensionless path must first be downloaded into the cache as PNG; if that step
            // fails, the empty image is returned.
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
            {
                if (!LoadImageSourceWithoutExtension(path))
                    return image;
            }


            if (FontService.IsLocalImageExist(path))
            {
                string localpath = System.IO.Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    // The cached file is read fully into memory, so the file is no longer held
                    // open while the image decodes.
                    ms = new MemoryStream(System.IO.File.ReadAllBytes(localpath));
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms);
                        return image;
                    }
                    // A zero-length cached file is deleted, so the next call does not reuse it.
                    // Any exception in this block is swallowed, and control falls through to the
                    // URI load.
                    ms.Close();
                    ms.Dispose();
                    System.IO.File.Delete(localpath);
                }
                catch (Exception ex)
                {
                    string message = ex.ToString();
                }
            }

            // Extensionless paths are served only from the cache: if the cached copy was empty or
            // unreadable, an empty image is returned rather than loading the URL directly.
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
                return new BitmapImage();

            image = GetImageFromUriName(path);
            GC.Collect();
            return image;
        }

        /// <summary>
        /// Sized version of the method above. It uses the same cache lookup and empty-file cleanup
        /// but skips the extensionless download step, and both the cached and URI paths decode to
        /// the DPI-scaled length.
        /// </summary>
        public static BitmapImage LoadLocalImageSource(string path, double length, bool isheight = true)
        {
            BitmapImage image = new BitmapImage();

            if (String.IsNullOrEmpty(path))
                return image;

            if (FontService.IsLocalImageExist(path))
            {
                string localpath = System.IO.Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    ms = new MemoryStream(System.IO.File.ReadAllBytes(localpath));
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms, length, isheight);
                        GC.Collect();
                        return image;
                    }
                    ms.Close();
                    ms.Dispose();
                    System.IO.File.Delete(localpath);
                }
                catch (Exception ex)
                {
                    string message = ex.ToString();
                }
            }

            image = GetImageFromUriName(path, length, isheight);
            GC.Collect();
            return image;
        }

        //添加方法解决字体详情界面字体图片加载卡顿问题
        public static void LoadLocalImageSource(string path, ref BitmapImage image)
        {

            // For an empty path the caller's image is left as it was; otherwise it is replaced by
            // the cached image or by the URI-loaded one, which ignores color profiles.
            if (String.IsNullOrEmpty(path))
            {
                return;
            }


            if (FontService.IsLocalImageExist(path))
            {
                string localpath = System.IO.Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));
                MemoryStream ms = null;
                try
                {
                    ms = new MemoryStream(System.IO.File.ReadAllBytes(localpath));
                    if (ms.Length > 0)
                    {
                        image = GetImageFromStream(ms);
                        GC.Collect();
                        return;
                    }
                    ms.Close();
                    ms.Dispose();
                    System.IO.File.Delete(localpath);
                }
                catch (Exception ex)
                {
                    string message = ex.ToString();
                }
            }

            // Reached when no cached file exists, when the cached file was empty (and deleted), or
            // when reading it threw.
            image = GetImageFromUriName(path, BitmapCreateOptions.IgnoreColorProfile);
            GC.Collect();

        }
        #endregion

        #region Test without extension in url path
        /// <summary>
        /// Returns true when the cache file already exists or was written successfully. The image
        /// itself is not returned, only stored on disk for the callers' cache lookup.
        /// </summary>
        public static bool LoadImageSourceWithoutExtension(string urlpath)
        {
            string localpath = System.IO.Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(urlpath));
            MemoryStream ms = new MemoryStream();
            try
            {
                // Downloads only when no cached file exists, so an existing file, even an empty
                // one, counts as success.
                if (!System.IO.File.Exists(localpath))
                {
                    //临时加载图片到内存
                    Stream souresStream = HttpUtils.HttpDownloadToStream(urlpath);
                    // System.Drawing decodes the downloaded bytes and re-encodes them as PNG, so
                    // the cached file holds PNG data whatever the source format was.
                    System.Drawing.Image sourcesImg = new System.Drawing.Bitmap(souresStream);
                    sourcesImg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                    //将图片缓存到磁盘中
                    var savingStream = new FileStream(localpath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    byte[] bytes = new byte[1024];
                    // Save leaves the memory stream positioned at its end, so it is rewound before
                    // being copied in 1024-byte chunks. Append mode creates the file here because
                    // it was just found missing.
                    ms.Seek(0, SeekOrigin.Begin);
                    int x = ms.Read(bytes, 0, bytes.Length);
                    while (x > 0)
                    {
                        savingStream.Write(bytes, 0, x);
                        x = ms.Read(bytes, 0, bytes.Length);
                    }

                    savingStream.Close();
                    savingStream.Dispose();
                    souresStream.Close();
                    souresStream.Dispose();
                }
                ms.Close();
                ms.Dispose();

                return true;
            }
            catch
            {
                // On any failure the memory stream is closed and the possibly partial cache file
                // is deleted, ignoring further errors, so a broken file is not later read as a
                // cache hit.
                try
                {
                    ms.Close();
                    ms.Dispose();
                    System.IO.File.Delete(localpath);
                }
                catch { }
                return false;
            }
        }
        #endregion
    }
}
