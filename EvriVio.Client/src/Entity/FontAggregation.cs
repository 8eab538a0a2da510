/*
 * Holds one font collection as a bindable object that Json.NET fills from the JSON keys named on
 * its properties, and most setters raise property-change notifications for the UI. The commands it
 * exposes turn user actions into Messenger messages that carry either this instance or its id, so
 * the receivers do the actual work. The static LoadImages fills the cover and author images for a
 * range of list rows through ImageCache. Unfollowing shows a confirmation, calls
 * AggregationService, then updates local state and broadcasts the change. The instance also
 * registers for the logout message and drops its detail page reference when it arrives.
 */
using EvriVio.Client.Service;
using EvriVio.Client.View.Aggregation;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using EvriVio.Client.UIInteraction;
using System.Runtime.CompilerServices;
using EvriVio.Client.Controls;
using System.Windows;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 字体合集key实体
    /// </summary>
    public class FontAggregation : ViewModelBase
    {
        /// <summary>
        /// Backing fields start as empty strings, null images, zero counts and a true release flag,
        /// so bindings have values before JSON sets them.
        /// </summary>
        private string _aggregationName = "";
        private BitmapImage _coverImage = null;
        private string _ispublish = "";
        private string _addTime = "";
        /// <summary>
        /// Only the is_publish setter changes this flag in this class, and it only ever sets it to
        /// false.
        /// </summary>
        private bool _canRelease = true;
        private int _fontNum = 0;
        private int _followNum = 0;
        private string _userId = "";
        private string _userName = "";
        private string _userHead = "";
        private BitmapImage _uerHeadImage = null;

        /// <summary>
        /// The commands are created once here and exposed as get-only properties, so each instance
        /// keeps the same command objects for its whole lifetime.
        /// </summary>
        public FontAggregation()
        {
            ConcernDel = new RelayCommand(ConcernDelete);

            // More, SelfMore and RecommandMore send the same pair of messages and differ only in
            // the type string. The instance always goes out on AggregationDetail before the type
            // string goes out on AggregationDetailType.
            More = new RelayCommand(() =>
            {
                Messenger.Default.Send<object>(this, MessageToken.AggregationDetail);
                Messenger.Default.Send<object>("Concern", MessageToken.AggregationDetailType);//关注的合集
            });

            SelfMore = new RelayCommand(() =>
            {
                Messenger.Default.Send<object>(this, MessageToken.AggregationDetail);
                Messenger.Default.Send<object>("Release", MessageToken.AggregationDetailType);//发布的合集
            });

            RecommandMore = new RelayCommand(() =>
            {
                Messenger.Default.Send<object>(this, MessageToken.AggregationDetail);
                Messenger.Default.Send<object>("Recommand", MessageToken.AggregationDetailType);//发布的推荐
            });

            //退出登录处理
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {
                // On logout only the reference to the detail page is dropped; unlike
                // ConcernDelete, the page's Clear is not called here.
                if (DetailPage != null)
                {
                    try
                    {
                        DetailPage = null;
                    }
                    catch { }
                }
            });

            Release = new RelayCommand(FontCollectionRelease);

            Share = new RelayCommand(() =>
            {
                // Share sends only AggregationId, not the instance, so a receiver must look up
                // anything else it needs.
                Messenger.Default.Send<string>(AggregationId, MessageToken.AggregationShare);
            });
        }

        #region  Properties
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string AggregationId { get; set; }

        /// <summary>
        /// 分享地址
        /// </summary>
        public string Url { get; set; } = "";

        /// <summary>
        /// 合集名称
        /// </summary>
        [JsonProperty(PropertyName = "collect_name")]
        public string AggregationName
        {
            get
            {
                return _aggregationName;
            }
            set
            {
                _aggregationName = value;
                this.RaisePropertyChanged(() => AggregationName);
            }
        }

        /// <summary>
        /// 合集简介
        /// </summary>
        [JsonProperty(PropertyName = "collect_desc")]
        public string collect_desc { get; set; }

        /// <summary>
        /// 是否为默认合集0-默认合集；1-用户合集
        /// </summary>
        [JsonProperty(PropertyName = "is_default")]
        public string is_default { get; set; }

        /// <summary>
        /// 是否加密，0-公开；1-加密；加密合集超过3天未发布的字体合集取消加密
        /// </summary>
        [JsonProperty(PropertyName = "is_encrypt")]
        public string is_encrypt { get; set; }

        /// <summary>
        /// 封面
        /// </summary>
        [JsonProperty(PropertyName = "img")]
        public string img { get; set; } = "";

        /// <summary>
        /// 封面
        /// </summary>
        public BitmapImage CoverImage
        {
            get
            {
                return _coverImage;
            }
            set
            {
                _coverImage = value;
                this.RaisePropertyChanged(() => CoverImage);
            }
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        [JsonProperty(PropertyName = "is_edit")]
        public int is_edit { get; set; } = 1;

        /// <summary>
        /// 发布状态 （ 0 ： 草稿， 1 ： 审核中， 2 ： 审核通过， 3 ： 驳回）
        /// </summary>
        [JsonProperty(PropertyName = "is_publish")]
        public string is_publish
        {
            get { return _ispublish; }
            set
            {
                _ispublish = value;
                // Only "1" (in review) and "2" (approved) disable release. "0" or "3" leave
                // CanRelease unchanged, so a later "3" after a "1" still leaves it false. The
                // setter raises no notification for is_publish itself.
                if (value == "1" || value == "2")
                {
                    CanRelease = false;
                }
            }
        }

        /// <summary>
        /// 添加时间
        /// </summary>
        [JsonProperty(PropertyName = "add_time")]
        public string AddTime
        {
            get { return _addTime; }
            set
            {
                // A null or empty value is ignored entirely: the previous text stays and no change
                // notification is raised.
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        DateTime dt = new DateTime();
                        // TryParse uses the current culture. Text it can parse is reduced to the
                        // date part in yyyy-MM-dd form and any time portion is dropped, while
                        // unparsable text is stored exactly as received.
                        if (DateTime.TryParse(value, out dt))
                            _addTime = dt.ToString("yyyy-MM-dd");
                        else
                            _addTime = value;
                    }
                    catch
                    {
                        _addTime = value;
                    }

                    this.RaisePropertyChanged(() => AddTime);
                }
            }
        }

        [JsonProperty(PropertyName = "info_url")]
        public string info_url { get; set; } = "";

        /// <summary>
        /// 驳回原因
        /// </summary>
        [JsonProperty(PropertyName = "reason")]
        public string reason { get; set; }

        /// <summary>
        ///  1 : pc客户端， 2 : web， 3 : mac客户端， 4 : ios客户端， 5 : android客户端
        /// </summary>
        [JsonProperty(PropertyName = "platform_type")]
        public string platform_type { get; set; }

        /// <summary>
        /// 浏览数
        /// </summary>
        [JsonProperty(PropertyName = "visits")]
        public int VisitNum { get; set; } = 0;

        /// <summary>
        /// 字体List
        /// </summary>
        private List<int> _fontList = new List<int>();

        /// <summary>
        /// 字体List
        /// </summary>
        [JsonProperty(PropertyName = "fonts")]
        public List<int> FontIdList
        {
            get
            {
                return _fontList;
            }
            set
            {
                // Only replacing the list raises a notification; adding or removing ids in the
                // existing list does not.
                _fontList = value;
                this.RaisePropertyChanged(() => FontIdList);
            }
        }
        /// <summary>
        /// 是否可发布
        /// </summary>
        public bool CanRelease
        {
            get
            {
                return _canRelease;
            }
            set
            {
                _canRelease = value;
                this.RaisePropertyChanged(() => CanRelease);
            }
        }

        /// <summary>
        /// 合集字体数
        /// </summary>
        [JsonProperty(PropertyName = "font_num")]
        public int FontNum
        {
            get
            {
                return _fontNum;
            }
            set
            {
                _fontNum = value;
                this.RaisePropertyChanged(() => FontNum);
            }
        }

        /// <summary>
        /// 合集收藏数
        /// </summary>
        [JsonProperty(PropertyName = "follow_num")]
        public int FollowNum
        {
            get
            {
                return _followNum;
            }
            set
            {
                _followNum = value;
                this.RaisePropertyChanged(() => FollowNum);
            }
        }

        /// <summary>
        /// 发布合集的用户ID
        /// </summary>
        [JsonProperty(PropertyName = "user_id")]
        public string UserID
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
                this.RaisePropertyChanged(() => UserID);
            }
        }

        /// <summary>
        /// 用户名称
        /// </summary>
        [JsonProperty(PropertyName = "user_name")]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                this.RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// 用户头像
        /// </summary>
        [JsonProperty(PropertyName = "user_head")]
        public string UserHead
        {
            get
            {
                return _userHead;
            }
            set
            {
                _userHead = value;
                this.RaisePropertyChanged(() => UserHead);
            }
        }

        /// <summary>
        /// 用户头像BitmapImage
        /// </summary>
        public BitmapImage UserHeadImage
        {
            get
            {
                return _uerHeadImage;
            }
            set
            {
                _uerHeadImage = value;
                this.RaisePropertyChanged(() => UserHeadImage);
            }
        }

        /// <summary>
        /// 显示区域（第 begin 行到第 end 行之前）内的合集加载封面和头像；已加载的图片不重复加载，封面地址为空的合集跳过
        /// </summary>
        public static void LoadImages(IList<FontAggregation> list, double begin, double end)
        {
            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even one. For
            // example, begin 2.5 gives 2 and end 5.7 gives 6, so rows 2 to 5 are processed. The
            // caller must keep the rounded end within list.Count, or indexing past the end throws.
            for (var i = Convert.ToInt32(begin); i < Convert.ToInt32(end); i++)
            {
                // An image with no StreamSource counts as not loaded and is built again. A cover
                // that already has a stream is kept and is not reloaded.
                if (list[i].CoverImage == null || list[i].CoverImage.StreamSource == null)
                {
                    // This continue skips the rest of the loop body, so a row with an empty cover
                    // address also gets no author image loaded on this pass.
                    if (string.IsNullOrEmpty(list[i].img)) continue;
                    BitmapImage bimg = new BitmapImage();
                    // A fresh BitmapImage is passed by ref so the helper can fill it or swap in
                    // another instance. Whatever comes back is assigned through the property,
                    // which raises the change notification.
                    ImageCache.LoadLocalImageSource(list[i].img, ref bimg);
                    list[i].CoverImage = bimg;
                }
                // Unlike the cover, the author image has no empty-address check, so it is
                // attempted even when UserHead is empty.
                if (list[i].UserHeadImage == null || list[i].UserHeadImage.StreamSource == null)
                {
                    BitmapImage bimg = new BitmapImage();
                    ImageCache.LoadLocalImageSource(list[i].UserHead, ref bimg);
                    list[i].UserHeadImage = bimg;
                }
            }
        }

        public FontAggregationPage AgPage { get; set; } = null;

        /// <summary>
        /// This page is cleared when the user unfollows and set to null on logout. Code that uses
        /// it must allow for null.
        /// </summary>
        public AggregationDetailPage DetailPage { get; set; } = null;

        public RelayCommand Check { get; }

        /// <summary>
        /// 取消关注
        /// </summary>
        public RelayCommand ConcernDel { get; }

        /// <summary>
        /// 更多
        /// </summary>
        public RelayCommand More { get; }

        public RelayCommand SelfMore { get; }

        public RelayCommand RecommandMore { get; }

        /// <summary>
        /// 发布
        /// </summary>
        public RelayCommand Release { get; }

        public RelayCommand Share { get; }

        #endregion

        #region methods
        /// <summary>
        /// 发布字体合集
        /// </summary>
        private void FontCollectionRelease()
        {
            // Publishing only sends this instance on AggregationRelease; the receiver of that
            // message carries out the release.
            Messenger.Default.Send<object>(this, MessageToken.AggregationRelease);
        }

        private void ConcernDelete()
        {
            // Only an explicit true continues. A false or null result from the dialog leaves
            // everything unchanged.
            var result = SelfMessageBox.Show("确认取消关注？", SelfMessageBox.MessageBoxType.YesAndNo);
            if (result == true)
            {
                // If the service call fails, the local removal, log entry and message below are
                // skipped, so the client keeps showing the collection as followed.
                try
                {
                    AggregationService.AggregationConcern(FontPlusUser.GetInstance().Token, AggregationId, "0");
                }
                catch
                {
                    return;
                }

                // The detail page is cleared before the collection is removed from the follow
                // list, so an open detail view stops showing it.
                if (DetailPage != null)
                    DetailPage.Clear();

                LoggerHelper.WriteBehavior(InfoBehavior.AggregationConcern, "合集取消关注", AggregationName, "", "");
                // Remove looks the item up with the list's equality check, so only an entry that
                // matches this object is removed.
                FontPlusUser.GetInstance().MyConcernList.Remove(this);

                // The id is broadcast last, so receivers see the follow list with this collection
                // already removed.
                Messenger.Default.Send<string>(AggregationId, MessageToken.AggregationMyConcernDel);
            }
        }

        #endregion
    }
}
