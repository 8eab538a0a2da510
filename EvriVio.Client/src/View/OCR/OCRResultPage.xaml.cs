/*
 * Shows a recognition result: the cropped image with up to three marker buttons at the centers of
 * recognized characters, a list of candidate fonts, and a bottom bar that sets the preview font
 * size. The constructor builds the view model from the message and wires its events, one messenger
 * subscription and a 300 ms timer. The timer runs between Loaded and Unloaded and keeps the font
 * info buttons of the list current. Several handlers queue a pool work item that posts back to the
 * UI dispatcher, so their UI changes run later on the UI thread rather than inside the raising
 * call. ShowResult feeds a new message to the same view model.
 */
using EvriVio.Client.ViewModel.OCR;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.FontLogic.Utils;
using System.Windows.Media.Imaging;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Controls;
using System.Windows;
using System.Windows.Threading;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// OCRResultPage.xaml 的交互逻辑
    /// </summary>
    public partial class OCRResultPage : Page
    {
        OCRResultViewModel vm;
        DispatcherTimer _fontInfoTimer = new System.Windows.Threading.DispatcherTimer();//每隔一定时间获取字体信息

        public OCRResultPage(OCRMessage message)
        {
            InitializeComponent();
            vm = new OCRResultViewModel(message);
            DataContext = vm;
            // The font id in the message is ignored; any collection change only triggers a redraw
            // of the preview, posted to the UI thread and skipped while the page is not loaded.
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) => { try { System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new System.Threading.WaitCallback((a) => { new DispatcherSynchronizationContext(Application.Current.Dispatcher).Post(new System.Threading.SendOrPostCallback((pl) => { if (this.IsLoaded) vm.DisplayAreaChanging(); }), null); }), null); } catch { } });//字体收藏，预览状态修改

            // The size is always stored, but the preview is only redrawn while the page is loaded.
            this.pageBottom.FontSizeChanged += (fontsize) =>
            {
                this.vm.CurrentFontSizeValue = fontsize;
                if (this.IsLoaded) vm.DisplayAreaChanging();
            };

            // Order matters: marker i shows RecognizedFontList[i], and the page code indexes
            // exactly three markers, 0 to 2.
            list.Add(markBt0);
            list.Add(markBt1);
            list.Add(markBt2);
            vm.OnSetMarkLocation += SetMarkButtonLocation;
            vm.OnMarkCheck += OnTabMarkCheck;
            // Scrolls the first font into view on the UI thread; an empty list is skipped and any
            // exception is swallowed.
            vm.ScrollToTop += () =>
                {
                    System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new System.Threading.WaitCallback((a) =>
                        {
                            System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                            System.Threading.SynchronizationContext.Current.Post(new System.Threading.SendOrPostCallback((pl) =>
                                {
                                    try
                                    {
                                        var count=vm.FontList.Count;
                                        if(count>0) fontlist.ScrollIntoView( vm.FontList[0]);
                                    }
                                    catch
                                    {
                                    }
                                }), null);
                        }), null);
                };

            // Loaded and Unloaded tie the polling timer to the page's presence in the visual tree,
            // so a page loaded again starts polling again.
            this.Loaded += OCRResultPage_Loaded;
            this.Unloaded += OCRResultPage_Unloaded;

            _fontInfoTimer.Tick += new EventHandler(ReadDataTimer_Tick);
            // Fires every 300 ms.
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
        }

       

        /// <summary>
        /// 识别没成功页面关闭时关闭轮询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OCRResultPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the bottom bar and stops polling; the handlers stay attached, so a later
            // Loaded restarts the timer.
            this.pageBottom.Clear();
            this._fontInfoTimer.Stop();
        }

        void OCRResultPage_Loaded(object sender, RoutedEventArgs e)
        {
            _fontInfoTimer.Start();
        }

        void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsLoaded)
            {
                vm.SettingFontInfoButton(this.fontlist);
            }
        }

        /// <summary>
        /// Filled with the three markers in the constructor.
        /// </summary>
        List<OCRMarkButtonUserControl> list = new List<OCRMarkButtonUserControl>();
        /// <summary>
        /// 设置标记按钮鼠标离开状态
        /// </summary>
        void OnTabMarkCheck()
        {
            // Runs on the UI thread after the current work: the marker whose font is checked gets
            // MarkCheck true and ZIndex 2 so it draws above the others, which get false and ZIndex
            // 1.
            System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new System.Threading.WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(new System.Threading.SendOrPostCallback((pl) =>
                        {
                            try
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    // Stopping at the first collapsed marker works because
                                    // SetMarkButtonLocation collapses only the markers past the
                                    // end of the recognized list, so the visible markers always
                                    // come first.
                                    if (list[i].Visibility == Visibility.Collapsed) break;//一个页面上没有三个字的时候只会有第一个Visible
                                    if (list[i].ResultFont.IsChecked)
                                    {
                                        list[i].MarkCheck = true;
                                        Canvas.SetZIndex(list[i], 2);
                                    }
                                    else
                                    {
                                        list[i].MarkCheck = false;
                                        Canvas.SetZIndex(list[i], 1);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are logged with the current user token instead of being
                                // rethrown.
                                LoggerHelper.WriteError(ex.ToString(), "视图错误", "图片识别", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                            }
                        }), null);
                }),null);
            ;}


        /// <summary>
        /// 设置标记按钮位置
        /// </summary>
        void SetMarkButtonLocation()
        {
            // Loads the cropped image, fits it inside imgGrid with its aspect ratio kept, centers
            // it, then places each marker at the center of its character box.
            BitmapImage bitmap = ImageCache.GetImageFromLocalPath(vm.CropImage);
            this.img.Source = bitmap;

            double width = 0;
            double height = 0;

            // Example: an 800x400 bitmap gives preRatio 2; in a 400x400 grid 1 < 2, so the image
            // becomes 400 wide and 200 high, and start is (0, 100). This relies on imgGrid having
            // explicit Width and Height, since unset WPF sizes are NaN.
            double preRatio = bitmap.Width / bitmap.Height;
            if (((float)imgGrid.Width / imgGrid.Height) < preRatio)//当宽高比例较大时
            {
                img.Width = width = imgGrid.Width;
                img.Height = height = width / preRatio;
            }
            else
            {
                img.Height = height = imgGrid.Height;
                img.Width = width = height * preRatio;
            }

            Point start = new Point((imgGrid.Width - width) / 2, (imgGrid.Height - height) / 2);
            img.SetValue(Image.MarginProperty, new Thickness(start.X, start.Y, 0, 0));

            for (int i = 0; i < 3; i++)
            {
                // Markers beyond the number of recognized fonts are hidden; with fewer than three
                // results, the later markers stay collapsed.
                if (vm.RecognizedFontList.Count - 1 < i)
                {
                    list[i].Visibility = Visibility.Collapsed;
                    continue;
                }

                list[i].SetFont(vm.RecognizedFontList[i]);

                // Box center in pixels, scaled to the displayed size and offset by start.
                // Continuing the example with PixelWidth 800 and PixelHeight 400, Left 100 and
                // Right 200 give 150 * 0.5 = 75, and Top 40 and Bottom 80 give 60 * 0.5 + 100 =
                // 130.
                double x = (list[i].ResultFont.Left + list[i].ResultFont.Right) / 2 * (width / bitmap.PixelWidth) + start.X;
                double y = (list[i].ResultFont.Top + list[i].ResultFont.Bottom) / 2 * (height / bitmap.PixelHeight) + start.Y;
                // If the marker would run past the grid's right edge, it is flipped to draw
                // leftward and moved 100 to the left; with a 400 wide grid, x 300 becomes
                // RightToLeft at x 200.
                if (x + 160 > imgGrid.Width)
                {
                    list[i].MarkFlowDirection = FlowDirection.RightToLeft;
                    x = x - 100;
                }
                else
                {
                    list[i].MarkFlowDirection = FlowDirection.LeftToRight;
                }
                list[i].Margin = new Thickness(x, y, 0, 0);
                list[i].Visibility = Visibility.Visible;
            }

            // The first marker starts checked and on top whatever the results are.
            list[0].MarkCheck = true;
            Canvas.SetZIndex(list[0], 2);
        }

        public void ShowResult(OCRMessage message)
        {
            vm.SetResult(message);
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Same import path as on the import page, so a new image can be recognized from the
            // result page.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.jpg;*.png;*.jpeg";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string imagePath = openFileDialog.FileName;
                string errorMessage = "";

                if (OCRImageEditViewModel.OCRImportImageJust(ref imagePath, ref errorMessage))
                {
                    OCRImageEditViewModel.ShowOCRImageEditWindow(imagePath);
                }
                else
                {
                    SelfMessageBox.Show(errorMessage, SelfMessageBox.MessageBoxType.Nomal);
                }
            }
        }

        /// <summary>
        /// 显示收藏，评价，查看字体信息
        /// </summary>
        private void Resultlist_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Acts only on the first result font, so ResultFontList must not be empty. The praise
            // count is fetched only when the stored value is below 1, and the collect and info
            // buttons appear only when the font allows them.
            var font = this.vm.ResultFontList[0];
            font.IsShowPraiseButton = true;
            font.GetFontPraiseState();
            if (font.PraiseCount < 1)
            {
                font.PraiseCount = vm.GetFontPraiseCount(font.FontId);
            }
            if (font.CanCollect)
            {
                font.IsShowCollectButton = true;
            }
            if (font.HasFontInfo)
            {
                font.IsShowFontInfo = true;
            }
        }

        private void Resultlist_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hides all three extras on the first result font without checking whether they were
            // shown.
            this.vm.ResultFontList[0].IsShowPraiseButton = false;
            this.vm.ResultFontList[0].IsShowCollectButton = false;
            this.vm.ResultFontList[0].IsShowFontInfo = false;
        }
    }
}
