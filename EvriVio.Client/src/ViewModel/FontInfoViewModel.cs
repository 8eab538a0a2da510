/*
 * Displays one font's details by turning a FontInfo's image addresses into bindable images and
 * collections. The constructor decides from the list counts which optional sections are shown, and
 * Init then fills the images and collections. Init hands four jobs to the thread pool. Each job
 * only posts its loading work back to the application dispatcher, so the loading itself runs on
 * the UI thread. The four jobs may finish in any order, and each bound property raises its change
 * notification when it is set.
 */
using EvriVio.Client.Entity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight;
using System.Threading;
using System;

namespace EvriVio.Client.ViewModel
{
    public class FontInfoViewModel : ViewModelBase
    {
        #region Field
        /// <summary>
        /// These flags start false and are only ever set to true by the constructor, so a section
        /// hidden at construction stays hidden.
        /// </summary>
        private bool _showIntroImg = false;
        private bool _showftAply = false;
        private bool _showWeight = false;
        private BitmapImage _coverImage = null;
        private BitmapImage _contentImage = null;
        private BitmapImage _punctuationImage = null;
        private BitmapImage _applyImage = null;
        #endregion
        #region Property
        /// <summary>
        /// 介绍图片集合
        /// </summary>
        public ObservableCollection<BitmapImage> IntroList { get; } = new ObservableCollection<BitmapImage>();
        /// <summary>
        /// 介绍书写示范集合
        /// </summary>
        public ObservableCollection<BitmapImage> FtApplyList { get; } = new ObservableCollection<BitmapImage>();
        /// <summary>
        /// 介绍字重集合
        /// </summary>
        public ObservableCollection<WeightFont> FontWeightList { get; } = new ObservableCollection<WeightFont>();
        /// <summary>
        /// 介绍适合应用场景集合
        /// </summary>
        public ObservableCollection<BitmapImage> ApplyImageList { get; } = new ObservableCollection<BitmapImage>();
        /// <summary>
        /// 展现给用户的字体信息
        /// </summary>
        public FontInfo FontInfo { get; set; }

        /// <summary>
        /// 字体的产品介绍
        /// </summary>
        public bool ShowIntroImg
        {
            get
            {
                return _showIntroImg;
            }
            // The setter raises PropertyChanged on every assignment, even when the value has not
            // changed; the image properties below do the same.
            set
            {
                _showIntroImg = value;
                RaisePropertyChanged(() => ShowIntroImg);
            }
        }

        /// <summary>
        /// 应用搭配
        /// </summary>
        public bool ShowftAply
        {
            get
            {
                return _showftAply;
            }
            set
            {
                _showftAply = value;
                RaisePropertyChanged(() => ShowftAply);
            }
        }

        /// <summary>
        /// 字重特色
        /// </summary>
        public bool ShowWeight
        {
            get
            {
                return _showWeight;
            }
            set
            {
                _showWeight = value;
                RaisePropertyChanged(() => ShowWeight);
            }
        }
        #region property
        public BitmapImage CoverImage
        {
            get
            {
                return _coverImage;
            }
            set
            {
                _coverImage = value;
                RaisePropertyChanged(() => CoverImage);
            }
        }
        public BitmapImage ContentImage
        {
            get
            {
                return _contentImage;
            }
            set
            {
                _contentImage = value;
                RaisePropertyChanged(() => ContentImage);
            }
        }
        public BitmapImage PunctuationImage
        {
            get
            {
                return _punctuationImage;
            }
            set
            {
                _punctuationImage = value;
                RaisePropertyChanged(() => PunctuationImage);
            }
        }
        public BitmapImage ApplyImage
        {
            get
            {
                return _applyImage;
            }
            set
            {
                _applyImage = value;
                RaisePropertyChanged(() => ApplyImage);
            }
        }
        #endregion
        #endregion

        #region Ctor
        /// <summary>
        /// The constructor reads the list counts right away, so ft_apply and font_list must be
        /// non-null when it is called. Only intro_img is replaced with an empty list when null, and
        /// that list is stored on the caller's FontInfo.
        /// </summary>
        public FontInfoViewModel(FontInfo fontInfo)
        {
            this.FontInfo = fontInfo;
            if (fontInfo.intro_img == null)
                fontInfo.intro_img = new List<string>();
            // For example, three intro images give Count 3, so ShowIntroImg becomes true, while an
            // empty ft_apply leaves ShowftAply false.
            if (fontInfo.intro_img.Count != 0)
                ShowIntroImg = true;
            if (fontInfo.ft_apply.Count != 0)
                ShowftAply = true;
            if (fontInfo.font_list.Count != 0)
                ShowWeight = true;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Wraps a single image so that replacing it raises a change notification for ImageUrl.
        /// </summary>
        public class ImageForFontInfo : ViewModelBase
        {
            public BitmapImage ImageUrl
            {
                get
                {
                    return _image;
                }
                set
                {
                    _image = value;
                    RaisePropertyChanged(()=> ImageUrl);
                }
            }
            private BitmapImage _image = null;
        }

        /// <summary>
        /// The image is loaded through ImageCache from the given address and appended to the list
        /// as returned.
        /// </summary>
        private void Add(ObservableCollection<BitmapImage> list,string url)
        {
            BitmapImage bitImg = new BitmapImage();
            bitImg = EvriVio.Client.UIInteraction.ImageCache.LoadLocalImageSource(url);
            list.Add(bitImg);
        }
        /// <summary>
        /// Init never clears the collections, so each call appends again; calling it twice would
        /// show every intro, apply and weight image twice.
        /// </summary>
        public void Init()
        {
            ThreadPool.UnsafeQueueUserWorkItem((a) =>
            {
                // The worker thread has no synchronization context of its own, so one bound to the
                // application dispatcher is installed and then used to marshal the work back.
                // ObservableCollection changes and BitmapImage assignments then happen on the UI
                // thread.
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    FontInfo.intro_img.ForEach((i) =>
                    {
                        Add(IntroList, i);
                    });
                    FontInfo.ft_apply.ForEach((ft) =>
                    {
                        Add(FtApplyList,ft);
                    });
                    // A weight entry's ImageUrl is loaded only when it is still null, so an image
                    // already loaded on the shared WeightFont object is reused rather than fetched
                    // again.
                    FontInfo.font_list.ForEach((WeightFont f) =>
                    {
                        if (f.ImageUrl == null)
                        {
                            f.ImageUrl = EvriVio.Client.UIInteraction.ImageCache.LoadLocalImageSource(f.image, 20,true);
                        }
                        FontWeightList.Add(f);
                    });
                    // With no cover address, the packed FontInfoBack.png resource is used instead.
                    // If creating it throws, the exception is swallowed and CoverImage keeps its
                    // previous value, which is null on a first call.
                    if (string.IsNullOrEmpty(FontInfo.cover_img))
                    {
                        try
                        {
                            CoverImage = new BitmapImage(new Uri("pack://application:,,,/Image/FontInfoBack.png"));
                        }
                        catch
                        { }
                    }
                    else
                    {
                        CoverImage = EvriVio.Client.UIInteraction.ImageCache.LoadLocalImageSource(FontInfo.cover_img);
                    }
                }, null);
            }, null);
            // The content, punctuation and apply images are queued as separate work items, so each
            // one is posted and assigned independently of the first batch.
            ThreadPool.UnsafeQueueUserWorkItem((b) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl2 =>
                {
                    ContentImage = EvriVio.Client.UIInteraction.ImageCache.LoadLocalImageSource(FontInfo.content_img);
                }, null);
            }, null);
            ThreadPool.UnsafeQueueUserWorkItem((c) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl2 =>
                {
                    PunctuationImage = EvriVio.Client.UIInteraction.ImageCache.LoadLocalImageSource(FontInfo.punctuation);
                }, null);
            }, null);
            ThreadPool.UnsafeQueueUserWorkItem((b) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post( pl2 =>
                {
                    // The apply_img_new list takes priority. For example, two entries there add
                    // two images, and apply_img is then ignored.
                    if (FontInfo.apply_img_new.Count > 0)
                    {
                        FontInfo.apply_img_new.ForEach((apply) =>
                        {
                            Add(ApplyImageList, apply);
                        });
                    }
                    else
                    {
                        // The single legacy apply_img address is used only when apply_img_new is
                        // empty, and it always adds exactly one item.
                        Add(ApplyImageList, FontInfo.apply_img);
                    }
                }, null);
            }, null);
        }
        #endregion
    }
}
