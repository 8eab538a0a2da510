/*
 * Shows one SelfFontTag's fonts in a list and handles the actions on it: editing the tag,
 * collecting a font, removing a font from the tag, uploading one font and removing a font from the
 * user's uploaded set. The tag comes in through the FontTag dependency property, and every list
 * action works on list.SelectedItem cast to LanvaVex. The host wires the public Action fields,
 * which run after an expand toggle, after the tag is left with no fonts, and after a single upload
 * is started. Removal from the uploaded set runs on a pool thread, then posts back to the WPF
 * dispatcher to update every tag in the user's SelfFontTagList and broadcast MVVM Light messages.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel.FontTag;
using EvriVio.FontLogic;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontTagDetailUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontTagDetailUserControl : UserControl
    {
        public FontTagDetailUserControl()
        {
            InitializeComponent();
        }

        


        /// <summary>
        /// The default SelfFontTag in the metadata is one instance shared by every control whose
        /// FontTag has not been set. It is registered as attached but read and written through the
        /// instance wrapper below.
        /// </summary>
        private static readonly DependencyProperty _selfFontTag = DependencyProperty.RegisterAttached("FontTag", typeof(SelfFontTag), typeof(FontTagDetailUserControl), new PropertyMetadata(new SelfFontTag()));

        public SelfFontTag FontTag
        {
            get { return (SelfFontTag)GetValue(_selfFontTag); }
            set { SetValue(_selfFontTag, value); }
        }


        /// <summary>
        /// FontDel_Click tests the tag's own CanSetting, not this control property.
        /// </summary>
        public static readonly DependencyProperty _canSetting = DependencyProperty.RegisterAttached("CanSetting", typeof(bool), typeof(FontTagDetailUserControl), new PropertyMetadata(false));

        public bool CanSetting
        {
            get { return (bool)GetValue(_canSetting); }
            set { SetValue(_canSetting, value); }
        }


        /// <summary>
        /// Runs on both Checked and Unchecked of the header, so the host is told of every expand or
        /// collapse.
        /// </summary>
        public Action OnExpandChanged = null;

        /// <summary>
        /// Runs only when deleting a font leaves the tag's FontList empty.
        /// </summary>
        public Action OnFontCollectChanged = null;

        /// <summary>
        /// IsDefault is a string, and only the value "1" marks a default tag. A default tag gets a
        /// warning. Any other tag opens the edit window modally, and ShowDialog returns only once
        /// that window closes.
        /// </summary>
        private void Edit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(this.FontTag.IsDefault=="1")
            {
                TransparentMessageBox.Show("默认标签不可编辑", TransparentMessageBox.TranparentBoxType.Warn);

            }
            else
            {
                FontTagEditWindow ftew = new FontTagEditWindow(this.FontTag);
                ftew.ShowDialog();
            }

                
        }

        private void Edit_Click2(object sender, RoutedEventArgs e)
        {
            if (list.SelectedItem != null)
            {
                // The context menu is closed before FontCollected runs on the selected font.
                this.list.ContextMenu.IsOpen = false;
                LanvaVex font = this.list.SelectedItem as LanvaVex;
                font.FontCollected();

            }
        }

        /// <summary>
        /// Does nothing unless the tag allows setting and a font is selected.
        /// </summary>
        private void FontDel_Click(object sender, RoutedEventArgs e)
        {
            if (!FontTag.CanSetting)
                return;
            if (list.SelectedItem != null)
            {
                LanvaVex fromFont = this.list.SelectedItem as LanvaVex;
                this.FontTag.DeleteFont(fromFont);
                // An emptied tag is hidden and the host is notified so it can refresh. A tag that
                // still has fonts stays shown with no callback.
                if(this.FontTag.FontList.Count==0)
                {
                    this.FontTag.IsShow = false;
                    this.OnFontCollectChanged?.Invoke();
                }
            }
        }

        private void List_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Invoked only after both upload messages have been sent.
        /// </summary>
        public Action OnFontSingleUpload = null;

        private void HeaderSite_Checked(object sender, RoutedEventArgs e)
        {
            OnExpandChanged?.Invoke();
        }

        private void HeaderSite_Unchecked(object sender, RoutedEventArgs e)
        {
            OnExpandChanged?.Invoke();
        }


        /// <summary>
        /// Needs a login and a selected font. The font must have a row in LocalSysDB under its
        /// FontId and a TTF whose file exists on disk. Either failure shows the same warning and
        /// stops.
        /// </summary>
        private void UploadSingle_Click(object sender, RoutedEventArgs e)
        {

            if (!MyFontViewModel.LoginJust()) return;
            if (this.list.SelectedItem != null)
            {
                LanvaVex fromFont = this.list.SelectedItem as LanvaVex;
                DataTable fontObj = LocalSysDB.GetData(fromFont.FontId.ToString());
                if (fontObj.Rows.Count == 0)
                {
                    TransparentMessageBox.Show("此电脑未安装该字体", TransparentMessageBox.TranparentBoxType.Warn);
                    return;
                }
                else
                {
                    if(fromFont.TTF == null || !File.Exists(fromFont.TTF.FilePath))
                    {
                        TransparentMessageBox.Show("此电脑未安装该字体", TransparentMessageBox.TranparentBoxType.Warn);
                        return;
                    }
                    // The upload flow is started before UploadFont (true, as the page's own upload
                    // sends it) and before the count of 1 goes to OnUploadingFontForUI.
                    FontTagService.StartUploadFlow(fromFont.FontId.ToString());
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.UploadFont);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(1, MessageToken.OnUploadingFontForUI);
                    this.OnFontSingleUpload?.Invoke();
                }
            }
        }

        private void DeleteFromUploaded_Click(object sender, RoutedEventArgs e)
        {
            if (!MyFontViewModel.LoginJust()) return;
            if (list.SelectedItem != null)
            {
                try
                {
                    LanvaVex font = this.list.SelectedItem as LanvaVex;

                    // The confirmation runs on the UI thread before any work is queued. Declining
                    // returns with nothing changed.
                    if (SelfMessageBox.Show("字体删除后将无法多端使用，且不会出现在标签中", SelfMessageBox.MessageBoxType.YesAndNo) == false)
                        return;

                    ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a=> 
                    {
                        // A failed removal (network or server error) is logged here and leaves the
                        // local lists as they are; thrown on this pool thread it would end the
                        // process.
                        try
                        {
                            FontTagService.RemoveFontFromUploadedList(font.FontId.ToString());
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError(ex.ToString(), "删除已上传字体错误", "我的字库", ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");
                            return;
                        }
                        // Installing a dispatcher context on this pool thread makes the Post below
                        // run its lambda on the UI thread. The tag lists it changes are edited
                        // there.
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl=> 
                        {
                            FontPlusUser.GetInstance().SelfFontTagList.ForEach(tag =>
                            {
                                // For each tag holding the id, the first matching entry is removed
                                // from FontIdList and from FontList, and the tag is flagged
                                // HasNew. Tags without the id are untouched.
                                int index = tag.FontIdList.FindIndex(f=>f== font.FontId);
                                if (index >= 0)
                                {
                                    tag.FontIdList.RemoveAt(index);
                                    // The index is found on a ToList copy and then used to remove
                                    // by position from FontList itself.
                                    int listIndex = tag.FontList.ToList().FindIndex(f2=>f2.FontId== font.FontId);
                                    if (listIndex >= 0)
                                    {
                                        tag.FontList.RemoveAt(listIndex);
                                    }
                                    tag.HasNew = true;
                                }
                            });
                            // Both messages carry the FontId and are sent only after every tag
                            // list has been updated.
                            Messenger.Default.Send<int>(font.FontId, MessageToken.ChangeFontCollected);
                            Messenger.Default.Send<int>(font.FontId, MessageToken.DeleteFontFronUserCloud);
                        },null);
                    }), null);
                }
                catch (Exception exc)
                {
                    // Only exceptions thrown on this thread reach here, meaning the confirmation
                    // and the queueing; the queued removal logs its own failure.
                    LoggerHelper.WriteError(exc.ToString(), "删除已上传字体错误", "我的字库", ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");
                }
            }
        }
    }
}
