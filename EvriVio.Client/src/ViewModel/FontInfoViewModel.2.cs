/*
 * Builds a WPF view model for one font's detail page from a FontInfo record. The constructor fills
 * in a missing intro image list and switches on the visibility flag of each section whose list is
 * non-empty. Init then fills the image collections and the single image properties. Each load is
 * queued on the thread pool but posted straight back to the application dispatcher, so every
 * collection change and property change, with its binding notification, happens on the UI thread.
 * Init runs after construction, and because posting is asynchronous the images appear some time
 * after Init returns.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;



namespace EvriVio.Client.ViewModel
{
    public class FontInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The three flags start false and are raised only in the constructor, so a section stays
        /// hidden unless its source list has entries.
        /// </summary>
        private bool _showIntroImg = false;

        private bool _showftAply = false;

        private bool _showWeight = false;

        /// <summary>
        /// The four image fields stay null until Init's posted callbacks assign them.
        /// </summary>
        private BitmapImage _coverImage = null;

        private BitmapImage _contentImage = null;

        private BitmapImage _punctuationImage = null;

        private BitmapImage _applyImage = null;

        public ObservableCollection<BitmapImage> IntroList { get; } = new ObservableCollection<BitmapImage>();

        public ObservableCollection<BitmapImage> FtApplyList { get; } = new ObservableCollection<BitmapImage>();

        public ObservableCollection<WeightFont> FontWeightList { get; } = new ObservableCollection<WeightFont>();

        /// <summary>
        /// If intro_img is null it is replaced with an empty list before the count checks, and that
        /// same list is later enumerated by Init. For example, a font with two apply images and no
        /// weights ends with ShowftAply true and ShowWeight false.
        /// </summary>
        public FontInfoViewModel(FontInfo fontInfo)
        {
            FontInfo = fontInfo;

            if (fontInfo.intro_img == null) { fontInfo.intro_img = new List<string>(); }

            if (fontInfo.intro_img.Count != 0) { ShowIntroImg = true; }
            if (fontInfo.ft_apply.Count != 0) { ShowftAply = true; }
            if (fontInfo.font_list.Count != 0) { ShowWeight = true; }
        }

        /// <summary>
        /// Model属性
        /// </summary>
        public FontInfo FontInfo { get; set; }

        /// <summary>
        /// 是否显示介绍图片
        /// </summary>
        public bool ShowIntroImg { get { return _showIntroImg; }
            set { _showIntroImg = value; RaisePropertyChanged<bool>(() => ShowIntroImg); } }

        /// <summary>
        /// 是否显示字体应用
        /// </summary>
        public bool ShowftAply { get { return _showftAply; }
            set { _showftAply = value; RaisePropertyChanged<bool>(() => ShowftAply); } }

        /// <summary>
        /// 是否显示现在体同系列
        /// </summary>
        public bool ShowWeight { get { return _showWeight; }
            set { _showWeight = value; RaisePropertyChanged<bool>(() => ShowWeight); } }


        #region 图片部分
        /// <summary>
        /// 封面图片
        /// </summary>
        public BitmapImage CoverImage { get { return _coverImage; } set { _coverImage = value; RaisePropertyChanged<BitmapImage>(() => CoverImage); } }

        /// <summary>
        /// 详情图片
        /// </summary>
        public BitmapImage ContentImage { get { return _contentImage; } set { _contentImage = value; RaisePropertyChanged<BitmapImage>(() => ContentImage); } }

        /// <summary>
		/// 标点图片
		/// </summary>
        public BitmapImage PunctuationImage { get { return _punctuationImage; } set { _punctuationImage = value; RaisePropertyChanged<BitmapImage>(() => PunctuationImage); } }

        /// <summary>
        /// 应用图片
        /// </summary>
        public BitmapImage ApplyImage { get { return _applyImage; } set { _applyImage = value; RaisePropertyChanged<BitmapImage>(() => ApplyImage); } }


        /// <summary>
        /// A small bindable wrapper around one image, whose setter raises change notification for
        /// ImageUrl.
        /// </summary>
        public class ImageForFontInfo: ViewModelBase
        {

            private System.Windows.Media.Imaging.BitmapImage _image = null;
            public System.Windows.Media.Imaging.BitmapImage ImageUrl
            {
                get => _image;
                set { _image = value; RaisePropertyChanged(() => ImageUrl); }
            }
        }
        #endregion

        /// <summary>
        /// Loads the image for url through ImageCache with the argument 310, as the punctuation and
        /// apply images also do, and appends it. Since the calls are made in sequence, the list
        /// order follows the URL order.
        /// </summary>
        private void Add(ObservableCollection<BitmapImage> list, string url)
        {
            BitmapImage image = new BitmapImage();

            image = ImageCache.LoadLocalImageSource(url,310);

            list.Add(image);
        }

        /// <summary>
        /// Each of the four work items does only a dispatcher hop. The pool thread installs a
        /// DispatcherSynchronizationContext for Application.Current.Dispatcher and posts its lambda
        /// there, so the ImageCache calls and the collection adds run on the UI thread. Because the
        /// four items are queued separately, the order in which their posts arrive is not fixed.
        /// </summary>
        public void Init()
        {
            WaitCallback waitCallback = (a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    FontInfo.intro_img.ForEach(i =>
                    {
                        Add(IntroList, i);
                    });
                    FontInfo.ft_apply.ForEach(ft =>
                    {
                        Add(FtApplyList, ft);
                    });

                    // A weight entry that already holds an ImageUrl keeps it. Only entries with a
                    // null ImageUrl are loaded, with the arguments 20 and true, before being added
                    // to FontWeightList.
                    FontInfo.font_list.ForEach(f =>
                    {
                        if (f.ImageUrl == null)
                        {
                            f.ImageUrl = ImageCache.LoadLocalImageSource(f.image, 20, true);
                        }

                        FontWeightList.Add(f);
                    });

                    // With no cover_img, a packaged fallback image from the application resources
                    // is used. If creating it throws, the exception is swallowed and CoverImage
                    // stays null.
                    if (string.IsNullOrEmpty(FontInfo.cover_img))
                    {
                        try
                        {
                            CoverImage = new BitmapImage(new Uri("pack://application:,,,/Image/FontInfoBack.png"));
                        }
                        catch { }
                    }
                    else
                    {
                        CoverImage = ImageCache.LoadLocalImageSource(FontInfo.cover_img);
                    }

                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback, null);

            // Content, punctuation and apply images each get their own work item, so each property
            // is set by its own posted callback.
            WaitCallback waitCallback2 = b =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl2 =>
                {
                    ContentImage = ImageCache.LoadLocalImageSource(FontInfo.content_img);

                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback2, null);

            WaitCallback waitCallback3 = c =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl2 =>
                {
                    PunctuationImage = ImageCache.LoadLocalImageSource(FontInfo.punctuation,310);

                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback3, null);

            WaitCallback waitCallback4 = d =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl2 =>
                {
                    ApplyImage = ImageCache.LoadLocalImageSource(FontInfo.apply_img, 310);

                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback4, null);
        }
    }
}
