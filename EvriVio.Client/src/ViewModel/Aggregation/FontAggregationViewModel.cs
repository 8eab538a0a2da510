/*
 * A font list view model for a single aggregation. On construction it fetches that aggregation's
 * fonts on a pool thread and posts the parsed list back to the UI thread. It can also release the
 * aggregation, add or remove single fonts, and refetch the list when one of its fonts changes.
 * Each background method installs a dispatcher synchronization context on its pool thread, so Post
 * runs the FontList changes on the UI thread. Fetch errors are caught on the pool thread and
 * rethrown inside the posted callback, where they are logged.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using NSoup;
using NSoup.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 字体合集列表视图
    /// </summary>
    public class FontAggregationViewModel : FontListViewModel
    {
        public FontAggregationViewModel(string aggregationID, AggregationMode mode)
        {
            this.AggregationId = aggregationID;
            _mode = mode;

            this.ShowCloud = new RelayCommand(() =>
            {
                // Sends this view model as the message body, tagged with the CloudFontShown token,
                // to any registered receiver.
                Messenger.Default.Send<object>(this, MessageToken.CloudFontShown);
            });
            this.Release = new RelayCommand(ReleaseAggregation);

            // Init must run after AggregationId is assigned, because the queued fetch reads it.
            Init();
        }

        #region Property


        public string AggregationId { get; set; }
        public RelayCommand ShowCloud { get; }
        /// <summary>
        /// 发布该合集
        /// </summary>
        public RelayCommand Release { get; }
        AggregationMode _mode = AggregationMode.Collect;
        #endregion


        #region Method
        void Init()
        {
            void showValue(object a)
            {
                // The pool thread gets a dispatcher context, so the Post below applies the result
                // on the UI thread, where FontList may be changed.
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                string strFonts = null;
                // The fetch error is carried into the UI callback rather than thrown here, so
                // fetch and parse failures share one log path.
                Exception fetchError = null;
                try
                {
                    strFonts = AggregationService.GetFontsOfAggregation(AggregationId);
                }
                catch (Exception ex)
                {
                    fetchError = ex;
                }

                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    try
                    {
                        // Clearing comes before the fetch result is checked, so a failed first
                        // load leaves the list empty.
                        FontList.Clear();
                        // Rethrowing through ExceptionDispatchInfo keeps the original exception
                        // type and stack trace for the handler below.
                        if (fetchError != null)
                            ExceptionDispatchInfo.Capture(fetchError).Throw();
                        List<LanvaVex> lstFonts = JsonConvert.DeserializeObject<List<LanvaVex>>(strFonts);
                        Add(lstFonts);
                        DisplayAreaChanging();
                    }
                    catch (Exception ex)
                    {
                        // Web exceptions are dropped silently; any other failure is logged with
                        // the aggregation id prefixed to the exception text.
                        if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                            LoggerHelper.WriteError(AggregationId + ex.ToString(), "合集字体显示错误", "字体合集");
                    }
                }, null);
            }

            ThreadPool.UnsafeQueueUserWorkItem(showValue, null);
        }

        /// <summary>
        /// 发布自己的合集，合集取自自己发布的合集列表
        /// </summary>
        void ReleaseAggregation()
        {
            // Only an aggregation found in the user's own release list and marked CanRelease is
            // sent; otherwise the method returns without showing any message.
            FontAggregation aggregation = FontPlusUser.GetInstance().MyReleaseList.FirstOrDefault(a => a.AggregationId == AggregationId);
            if (aggregation == null || !aggregation.CanRelease)
                return;
            string message = AggregationService.ReleaseFontTag(aggregation.AggregationId, aggregation.AggregationName, aggregation.collect_desc, aggregation.img);
            // An empty string from ReleaseFontTag means success; any other text is treated as the
            // error message to show.
            if (message != "")
                TransparentMessageBox.Show(message, TransparentMessageBox.TranparentBoxType.Error);
            else
                TransparentMessageBox.Show("发布成功", TransparentMessageBox.TranparentBoxType.Correct);
        }

        void FontChangeFromAggregation(LanvaVex font)
        {
            var fonts = FontList.Where(d => d.FontId == font.FontId);
        }

        void RemoveFont(LanvaVex font)
        {
            // The pool thread only posts back, so the removal happens later on the UI thread,
            // after this method has returned.
            ThreadPool.UnsafeQueueUserWorkItem((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                SynchronizationContext.Current.Post((pl) =>
                {
                    FontList.Remove(font);
                    // DataEmpty is recomputed after the removal, so removing the last font flips
                    // it to true.
                    DataEmpty = FontList.Count <= 0;
                }, null);
            }, null);
        }

        /// <summary>
        /// 收藏字体
        /// </summary>
        public void AddFont(LanvaVex font)
        {
            ThreadPool.UnsafeQueueUserWorkItem((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                SynchronizationContext.Current.Post((pl) =>
                {
                    // The font is flagged as collected before it enters the list, and DataEmpty is
                    // cleared because the list now has at least one entry.
                    font.IsCollected = true;
                    FontList.Add(font);
                    DataEmpty = false;
                }, null);
            }, null);
        }
        /// <summary>
        /// 合集有变化时更新视图
        /// </summary>
        public void UpdateFonts(int fontid)
        {
            ThreadPool.UnsafeQueueUserWorkItem((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                string strFonts = null;
                Exception fetchError = null;
                try
                {
                    // The membership check runs synchronously on the UI thread through Invoke. If
                    // no font in the list has this id (for example, fontid 42 is absent), the
                    // lambda returns here, so nothing is fetched or posted.
                    if (!System.Windows.Application.Current.Dispatcher.Invoke(() => this.FontList.FirstOrDefault(f => f.FontId == fontid) != null))
                        return;
                    strFonts = AggregationService.GetFontsOfAggregation(AggregationId);
                }
                catch (Exception ex)
                {
                    fetchError = ex;
                }

                SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        if (fetchError != null)
                            ExceptionDispatchInfo.Capture(fetchError).Throw();
                        List<LanvaVex> lstFonts = JsonConvert.DeserializeObject<List<LanvaVex>>(strFonts);

                        // Unlike Init, the list is cleared only after the new data parses. A
                        // failed refresh therefore leaves the old fonts in place.
                        FontList.Clear();

                        Add(lstFonts);
                        DisplayAreaChanging();
                    }
                    catch (Exception ex)
                    {
                        // Every failure is logged here, web exceptions included, with the user
                        // token and the aggregation id as request content.
                        LoggerHelper.WriteError(ex.ToString(), "合集字体显示错误", "字体合集", userToken: FontPlusUser.GetInstance().Token, request_content: AggregationId);
                    }
                }, null);
            }, null);
        }


        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Drops any int and string message registrations that the Messenger holds for this
            // instance.
            Messenger.Default.Unregister<int>(this);
            Messenger.Default.Unregister<string>(this);
        }
        #endregion
    }
}
