/*
 * Drives the OCR result view, which holds a list of recognized glyphs, each carrying a result font
 * and recommended fonts. Choosing one glyph unchecks the rest, puts its result font into
 * ResultFontList and puts its recommendations into the inherited FontList. Every UI change is
 * queued to the thread pool and then posted to the WPF dispatcher, so the work runs later on the
 * UI thread rather than inside the caller. DisplayAreaChanging refreshes the size and state of the
 * shown fonts, and it runs after each selection and on every FontActivateRefresh message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.ViewModel.OCR
{
    public class OCRResultViewModel : FontListViewModel
    {
        /// <summary>
        /// Holds only the selected glyph's result font, which DisplayAreaChanging reads at index 0.
        /// </summary>
        public ObservableCollection<LanvaVex> ResultFontList { get; } = new ObservableCollection<LanvaVex>();

        public ObservableCollection<OCRFont> RecognizedFontList { get; } = new ObservableCollection<OCRFont>();

        /// <summary>
        /// OnMarkCheck runs inside each glyph's OnCheck handler after the font lists are switched;
        /// OnSetMarkLocation runs once the glyph list is rebuilt, before the first glyph is
        /// selected.
        /// </summary>
        public Action OnMarkCheck = null;
        public Action OnSetMarkLocation = null;

        public OCRResultViewModel(OCRMessage message)
        {
            CropImage = message.ImagePath;
            Add(message.FontList);

            // The message payload is ignored; the message only triggers a refresh of the shown
            // fonts.
            Messenger.Default.Register<object>(this, MessageToken.FontActivateRefresh, delegate(object sortMode)
            {
                DisplayAreaChanging();
            });
        }

        public string CropImage { get; set; }

        private void Add(List<OCRFont> list)
        {
            WaitCallback method = delegate(object a)
            {
                // Installing a dispatcher context on the pool thread makes Post run the delegate
                // on the UI thread, where the bound collections may be changed.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    try
                    {
                        CurrentFontSizeValue = FontPlusUser.GetInstance().BaseFontSizeValue;
                        RecognizedFontList.Clear();
                        list.ForEach(delegate (OCRFont f)
                        {
                            // Each handler captures its own glyph, so checking one glyph unchecks
                            // every other glyph and shows that glyph's fonts.
                            f.OnCheck += delegate
                            {
                                // 只留一个字被选中，其余的标记取消
                                foreach (OCRFont other in RecognizedFontList)
                                    if (other != f) other.IsChecked = false;
                                ChangeFontList(f);
                                OnMarkCheck?.Invoke();
                            };
                            RecognizedFontList.Add(f);
                        });

                        OnSetMarkLocation?.Invoke();
                        // The first glyph is checked and shown by default; an empty list makes the
                        // index throw, which is logged and skips the OCRImageEditClose message.
                        RecognizedFontList[0].IsChecked = true;
                        ChangeFontList(RecognizedFontList[0]);

                        Messenger.Default.Send<object>(this, MessageToken.OCRImageEditClose);
                    }
                    catch (Exception e)
                    {
                        LoggerHelper.WriteError(e.ToString(), "视图结果错误", "图片识别", ErrorLevel.一般, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);
            };

            ThreadPool.UnsafeQueueUserWorkItem(method, null);
        }

        private void ChangeFontList(OCRFont font)
        {
            WaitCallback method = delegate(object a)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    FontList.Clear();
                    ResultFontList.Clear();

                    ResultFontList.Add(font.ResultFont);
                    // The result and recommended fonts switch their displayed image to the OCR
                    // image before they are shown.
                    font.ResultFont.CurrentImage = font.ResultFont.FontImageOCR;
                    font.ResultFont.AggregationCollectionJust();

                    font.RecommendFontList.ForEach(delegate (LanvaVex f)
                    {
                        f.CurrentImage = f.FontImageOCR;
                        FontList.Add(f);
                    });

                    ScrollToTop?.Invoke();

                    DisplayAreaChanging();
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(method, null);
        }

        /// <summary>
        /// Reuses this instance for a new recognition without registering for the message again.
        /// </summary>
        public void SetResult(OCRMessage message)
        {
            CropImage = message.ImagePath;
            Add(message.FontList);
        }

        public void DisplayAreaChanging()
        {
            WaitCallback method = delegate(object a)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    // With no recommended fonts the pass stops here, before ResultFontList is
                    // read.
                    if (FontList.Count == 0)
                        return;

                    try
                    {
                        for (int i = 0; i < FontList.Count; i++)
                        {
                            FontList[i].SizeProportion = CurrentFontSizeValue;
                            FontList[i].AggregationCollectionJust();
                            FontList[i].GetFontActivateState();
                            FontList[i].IsLocalExist();

                            // Only fonts whose IsVipPaidFont is below zero are looked up, and the
                            // stored result lets later passes skip them once it is zero or above.
                            if (FontList[i].IsVipPaidFont < 0)
                                FontList[i].IsVipPaidFont = EnterpriseFontViewModel.VipFontExists(FontList[i].FontId);
                        }

                        // The result font is refreshed only when it has a positive id.
                        if (ResultFontList[0].FontId > 0)
                        {
                            ResultFontList[0].AggregationCollectionJust();
                            ResultFontList[0].IsLocalExist();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }, null);
            };

            ThreadPool.UnsafeQueueUserWorkItem(method, null);
        }

        /// <summary>
        /// 取字体的点赞数，服务器按字体id返回点赞数，取不到时为0
        /// </summary>
        public int GetFontPraiseCount(int fontId)
        {
            try
            {
                // The reply is a JSON object keyed by the font id as text, so for id 42 the count
                // is read from key "42"; a missing key gives 0, and only non-network failures are
                // logged.
                var counts = Newtonsoft.Json.Linq.JObject.Parse(Service.FontService.GetFontPraiseCount(fontId.ToString()));
                return counts[fontId.ToString()]?.ToObject<int>() ?? 0;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "获取字体点赞数错误", "字体识别", ErrorLevel.General, "", "");
                return 0;
            }
        }
    }
}
