/*
 * Drives font recognition from an image. OCRImportImageJust checks login, file type, size and
 * pixel dimensions, then copies the image to a temp path; ShowOCRImageEditWindow opens the crop
 * window and broadcasts that path. ImageOCR zips the cropped image, uploads it and registers a
 * recognition job. It then starts _ocrTimer, which polls the job's result URL every rate seconds
 * for at most expire polls. Each tick reports failure (-1) or no result (0) through OnResult, or
 * posts an OCRMessage through Messenger on the UI thread; GoResult resends it. FontOCRStatus on
 * the user singleton moves from 0 at creation to 1 when a job starts and -1 on Close.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.Client.View.OCR;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel.OCR
{
    /// <summary>
    /// OCR剪切图片
    /// </summary>
    public class OCRImageEditViewModel : ViewModelBase
    {
        /// <summary>
        /// A DispatcherTimer, so ticks run on the dispatcher thread that created this view model,
        /// not on the task that starts it.
        /// </summary>
        DispatcherTimer _ocrTimer = new DispatcherTimer();
        /// <summary>
        /// Polls left for the current job; ImageOCR replaces the default 30 with the server's
        /// expire value and each tick takes one.
        /// </summary>
        int _ocrTimesOut = 30;
        /// <summary>
        /// Result address from the recognition service; each tick downloads it.
        /// </summary>
        string _ocrUrl = "";

        public string EditBaseImage { get; set; } = "";

        /// <summary>
        /// Path of the image sent for recognition; ImageOCR sets it and each result message carries
        /// it.
        /// </summary>
        public string CropImage { get; set; } = "";

        /// <summary>
        /// Last result built by a tick; ShowOCRResult resends this object.
        /// </summary>
        OCRMessage _message = null;

        /// <summary>
        /// OCR结果处理
        /// </summary>
        public Action<int> OnResult = null;

        /// <summary>
        /// OCR剪切图片构造
        /// </summary>
        public OCRImageEditViewModel()
        {
            GoResult = new RelayCommand(ShowOCRResult);
            _ocrTimer.Tick += new EventHandler(OCRTimer_Tick);
            // Creating the view model resets the user's OCR status to 0.
            FontPlusUser.GetInstance().FontOCRStatus = 0;
        }

        public RelayCommand GoResult { get; }

        /// <summary>
        /// Stops polling and restores the default budget and empty URL, so a later ImageOCR starts
        /// from a known state.
        /// </summary>
        public void Clear()
        {
            _ocrTimer.Stop();
            _ocrTimesOut = 30;
            _ocrUrl = "";
        }

        /// <summary>
        /// The budget is checked before polling. Example: expire 3 lets ticks poll at 3, 2 and 1,
        /// and the fourth tick sees 0, stops the timer and reports -1.
        /// </summary>
        private void OCRTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_ocrTimesOut <= 0)
                {
                    _ocrTimer.Stop();
                    OnResult?.Invoke(-1);
                    return;
                }
                _ocrTimesOut--;
                string msg = "";
                //循环识别
                try
                {

                    // A result that is not ready arrives as a WebException and is handled in the
                    // catch below.
                    Stream stream = HttpUtils.HttpDownloadToStream(_ocrUrl);
                    // Any response ends polling. An empty body reports 0.
                    _ocrTimer.Stop();
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    msg = reader.ReadToEnd();
                    stream.Close();
                    reader.Close();
                    if (string.IsNullOrEmpty(msg))
                    {
                        stream.Close();
                        reader.Close();
                        OnResult?.Invoke(0);
                        return;
                    }



                }
                catch (Exception e1)
                {
                    try
                    {
                        // Only a WebException is inspected, and a 404 returns with the timer still
                        // running. A null Response throws inside this try and is logged. Every
                        // case except 404 stops the timer and reports -1.
                        if (e1.GetType().Equals(typeof(WebException)))
                        {
                            var webException = e1 as WebException;
                            var response = webException.Response as HttpWebResponse;

                            //404 不做处理 继续识别
                            if (response.StatusCode == HttpStatusCode.NotFound)
                                return;

                            LoggerHelper.WriteError(e1.ToString(), "图片识别错误", "图片识别", ErrorLevel.一般);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "图片识别错误", "图片识别", ErrorLevel.一般);
                    }
                    _ocrTimer.Stop();
                    OnResult?.Invoke(-1);
                    return;
                }

                // A null or empty font list reports 0.
                var fonts = JsonConvert.DeserializeObject<List<OCRFont>>(msg);
                if (fonts == null || fonts.Count == 0)
                {
                    OnResult?.Invoke(0);
                    return;
                }
                // Font post-processing runs on the thread pool to keep the dispatcher free. A
                // DispatcherSynchronizationContext for the application's dispatcher is installed
                // on the worker thread and Post queues the send, so Messenger recipients run on
                // the UI thread.
                WaitCallback callback = new WaitCallback((object t) =>
                {
                    fonts.ForEach(l => {
                        l.GetRecognizedData();
                        l.GetRecommendFontData();
                    });

                    _message = new OCRMessage();
                    _message.FontList = fonts;
                    // Status 2 marks a result from polling; ShowOCRResult resends the same message
                    // with status 9.
                    _message.OCRStatus = 2;
                    _message.ImagePath = CropImage;
                    System.Threading.SynchronizationContext.SetSynchronizationContext
                        (new System.Windows.Threading.DispatcherSynchronizationContext
                        (Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(
                        (pl) =>
                        {
                            Messenger.Default.Send(_message, MessageToken.OCRResult);
                        }, null);

                });
                ThreadPool.QueueUserWorkItem(callback);
            }
            catch (Exception ex)
            {
                // Any other failure in a tick reports -1 and resets the polling state through
                // Clear.
                OnResult?.Invoke(-1);
                LoggerHelper.WriteError(ex.ToString(), "图片识别错误", "图片识别", ErrorLevel.一般, FontPlusUser.GetInstance().Token);
                Clear();
            }

        }

        /// <summary>
        /// Marks the user's OCR as started, then does the compression, upload and job request on a
        /// background task. Any exception there reports -1 and calls Clear. The zip path swaps the
        /// extension, for example C:\t\a.png becomes C:\t\a.zip.
        /// </summary>
        public void ImageOCR(string imgPath)
        {
            FontPlusUser.GetInstance().FontOCRStatus = 1;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    CropImage = imgPath;

                    //文件上传
                    string zipPath = imgPath.Replace(Path.GetExtension(imgPath), ".zip");
                    double zipResult = ValnoNix.ZipFile(imgPath, zipPath, "", "");
                    // A result of zero or below from ZipFile counts as failure and takes the catch
                    // below.
                    if (zipResult <= 0)
                    {
                        throw new Exception("文件压缩异常");
                    }

                    ALiYunOssUpload.GetInstance().SendOCRImageToService(zipPath);

                    // The archive is uploaded first; the job request then passes only the
                    // archive's file name.
                    var ocrResult = OCRService.SendOCRImageToService(Path.GetFileName(zipPath));
                    // rate gives the seconds between polls and expire the number of polls; the
                    // timer starts only after both and the URL are set.
                    _ocrTimer.Interval = new TimeSpan(0, 0, ocrResult.rate);
                    _ocrTimesOut = ocrResult.expire;
                    _ocrUrl = ocrResult.result_url;
                    _ocrTimer.Start();

                    try
                    {
                        // The archive is removed once the job is registered; a failed delete is
                        // ignored so polling continues.
                        File.Delete(zipPath);
                    }
                    catch
                    {

                    }

                }
                catch (Exception ex)
                {
                    OnResult?.Invoke(-1);
                    LoggerHelper.WriteError(ex.ToString(), "图片识别错误", "图片识别", ErrorLevel.一般, FontPlusUser.GetInstance().Token);
                    Clear();
                }
            });

        }

        /// <summary>
        /// Resends the last result with status 9 for recipients of OCRResult.
        /// </summary>
        private void ShowOCRResult()
        {
            _message.OCRStatus = 9;
            Messenger.Default.Send(_message, MessageToken.OCRResult);
        }

        /// <summary>
        /// ocr窗口关闭时
        /// </summary>
        public void Close()
        {
            // Stops polling and marks the user's OCR state as closed with -1.
            _ocrTimer.Stop();
            _ocrTimer.IsEnabled = false;
            FontPlusUser.GetInstance().FontOCRStatus = -1;
        }

        /// <summary>
        /// Returns true at once when a token exists. Otherwise it shows the login dialog modally
        /// and returns false only when DialogResult is explicitly false, so a null result counts as
        /// success.
        /// </summary>
        public static bool LoginJust()
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow lw = new LoginWindow(LoginOrigin.Default)
                {
                    Owner = App.ActiveWindow
                };
                lw.ShowDialog();
                if (lw.DialogResult.HasValue && !lw.DialogResult.GetValueOrDefault())
                {
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the checks in order: login, extension, file size, then pixel size. On success
        /// filepath is replaced with the temp copy's path. errorMsg is set on every failure except
        /// a failed login, which leaves it unchanged.
        /// </summary>
        public static bool OCRImportImageJust(ref string filepath,ref string errorMsg) 
        {
            if (!LoginJust())
                return false;

            // The extension check ignores case, so .PNG, .jpg and .Jpeg all pass.
            if (Path.GetExtension(filepath).ToLower() != ".png" && Path.GetExtension(filepath).ToLower() != ".jpg"
                && Path.GetExtension(filepath).ToLower() != ".jpeg")
            {
                errorMsg = "图片格式错误，请重新上传！";
                return false;
            }


            FileStream stream = null;
            try
            {
                using (stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // 10485760 bytes is 10 MiB. Each outcome reports the size in whole KiB, so
                    // 1,500,000 bytes gives "1464". The last argument is 0 for a rejected image
                    // and 1 for an accepted one.
                    if (stream.Length > 10485760)
                    {
                        errorMsg = "图片文件过大，请重新上传！";
                        OCRService.GetOCRImageInfo((stream.Length / 1024).ToString(),
                            Path.GetExtension(filepath).ToLower(), 0, 0, 0);

                        stream.Dispose();
                        stream.Close();
                        return false;
                    }

                    // The stream is decoded as a BitmapImage only to read its pixel width and
                    // height.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = stream;
                    image.EndInit();

                    // Each side must lie between 100 and 5000 pixels inclusive, so 5000×100 passes
                    // and 99 on either side fails.
                    if (image.PixelWidth > 5000 || image.PixelHeight > 5000)
                    {
                        errorMsg = "图片尺寸过大，请重新上传！";
                        OCRService.GetOCRImageInfo((stream.Length / 1024).ToString(),
                            Path.GetExtension(filepath).ToLower(), image.PixelWidth, image.PixelHeight, 0);

                        stream.Dispose();
                        stream.Close();
                        return false;
                    }

                    if (image.PixelWidth < 100 || image.PixelHeight < 100)
                    {
                        errorMsg = "图片尺寸过小，请重新上传！";
                        OCRService.GetOCRImageInfo((stream.Length / 1024).ToString(),
                            Path.GetExtension(filepath).ToLower(), image.PixelWidth, image.PixelHeight, 0);

                        stream.Dispose();
                        stream.Close();
                        return false;
                    }

                    OCRService.GetOCRImageInfo((stream.Length / 1024).ToString(),
                        Path.GetExtension(filepath).ToLower(), image.PixelWidth, image.PixelHeight, 1);

                    // The copy gets a new GUID name in the temp folder with the original
                    // extension.
                    filepath = Path.Combine(LocalTemp.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(filepath));
                    using (FileStream localStream = new FileStream(filepath, FileMode.OpenOrCreate))
                    {
                        // Decoding moved the stream position, so it is rewound; the file is then
                        // copied in 1024-byte chunks until Read returns 0.
                        stream.Position = 0;
                        byte[] byteImage = new byte[1024];
                        int curSize = stream.Read(byteImage, 0, byteImage.Length);
                        while (curSize > 0)
                        {
                            localStream.Write(byteImage, 0, curSize);
                            curSize = stream.Read(byteImage, 0, byteImage.Length);
                        }

                        localStream.Dispose();
                        localStream.Close();
                    }

                    stream.Dispose();
                    stream.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "图片识别错误", "图片识别", ErrorLevel.一般, FontPlusUser.GetInstance().Token);
                errorMsg = "图片识别错误，请重新上传！";
                // stream is declared outside the using block so the catch can still dispose it
                // after an error.
                if (stream != null)
                {
                    stream.Dispose();

                    stream.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Opens the crop window without blocking, then broadcasts the image path under
        /// OCRImageEdit.
        /// </summary>
        public static void ShowOCRImageEditWindow(string filepath)
        {
            OCRImageEditWindow cropWindow = new OCRImageEditWindow();
            cropWindow.Show();
            Messenger.Default.Send(filepath, MessageToken.OCRImageEdit);
        }
    }
}
