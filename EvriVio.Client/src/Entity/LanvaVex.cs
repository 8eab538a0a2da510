/*
 * Holds one font's catalogue data and drives its download, installation and use from a list item.
 * Properties are filled from JSON fields or a database row, and LoadData reads the heavier fields
 * from the stored row later. The Replace command checks the login and a shared gate in
 * FontPlusUser.CurrentFont. For a cloud font it then works on a background task: FontDownload
 * fetches and unpacks the file, the font is installed or registered, TTFParser reads it and
 * FontReplacer receives it, with progress reported through SpeedOfProgress on a scale of 10. Other
 * commands collect, praise, add to the cart, expand a family or open web pages. Several setters
 * derive flags or the local file name from the values assigned to them.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Service;
using EvriVio.Client.Themes;
using EvriVio.Client.View;
using EvriVio.Client.View.FontTag;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvriVio.Client.Entity
{
    #region 实体字体
    /// <summary>
    /// 实体字体
    /// </summary>
    public class LanvaVex : ViewModelBase
    {
        /// <summary>
        /// Row this item was built from by Converter; LoadData reads the remaining columns from it
        /// on demand. It stays null for items made by deserialization or the plain constructor, and
        /// LoadData then does nothing.
        /// </summary>
        private DataRow SqlData = null;
        /// <summary>
        /// Set at the end of LoadData so the row is read at most once; Copy calls LoadData on the
        /// family head before copying from it and depends on this guard for repeat calls.
        /// </summary>
        private bool _hasLoadAllData = false;

        /// <summary>
        /// Selects the replace path: LocalFont goes through ReplaceLocalFont using TTF, and any
        /// other value downloads by FontId. FamilyFont also changes which drop-down FontCollected
        /// opens and makes AggregationCollectionJust recurse into FamilyList.
        /// </summary>
        FontType _currentFontType = Entity.FontType.CloudFont;
        public FontType CurrentFontType
        {
            get { return _currentFontType; }
            set
            {
                _currentFontType = value;
                this.RaisePropertyChanged(() => this.CurrentFontType);
            }
        }

        /// <summary>
        /// 字体ID
        /// </summary>
        [JsonProperty(PropertyName = "fontid")]
        public int FontId { get; set; } = -1;

        /// <summary>
        /// 字体名称
        /// </summary>
        [JsonProperty(PropertyName = "fontname")]
        public string FontName { get; set; } = "";

        /// <summary>
        /// 字体PS名称
        /// </summary>
        [JsonProperty(PropertyName = "ps_name")]
        public string FontPsName { get; set; } = "";

        /// <summary>
        /// 展示图片
        /// </summary>
        public string ShowImg { get; set; } = "";

        /// <summary>
        /// 标签
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public string Tags { get; set; } = "";

        private string _fontImage;
        /// <summary>
        /// //字体图片
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string FontImage
        {
            get
            {
                return _fontImage;
            }

            set
            {
                _fontImage = value;
            }
        }

        /// <summary>
        /// 字体夜览图片
        /// </summary>
        [JsonProperty(PropertyName = "night_image")]
        public string FontNightImage { get; set; }

        private string _fontDownloadUrl = "";
        /// <summary>
        /// 字体下载地址
        /// </summary>
        [JsonProperty(PropertyName = "download_url")]
        public string FontDownloadUrl
        {
            get
            {
                return _fontDownloadUrl;
            }

            set
            {
                _fontDownloadUrl = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // The file name on disk is the URL's base name plus the second-to-last path
                    // segment as extension, e.g. .../fonts/ttf/abc123.zip gives abc123.ttf. A
                    // value with no '/' makes the index -1 and throws IndexOutOfRangeException.
                    string[] underlines = value.Split('/');
                    //xml转ttf
                    _fontFileName = Path.GetFileNameWithoutExtension(value) + "." + underlines[underlines.Count() - 2];

                    //IE8
                    if (!CanInstall)
                    {
                        // When direct install is off, the stored name is the DES-encrypted name,
                        // URL-encoded, and the temp copy made by FontDownload and the
                        // TempFontFileNameList entry use that form. CanInstall is read at
                        // assignment time, and its own setter redoes this when it turns false
                        // later.
                        _fontFileName = HttpUtility.UrlEncode(EvriVio.FontLogic.Utils.Encrypt.EncryptDES(_fontFileName), Encoding.UTF8);
                    }
                }
            }
        }

        /// <summary>
        /// 粗细
        /// </summary>
        [JsonProperty(PropertyName = "font_weight")]
        public string FontWeight { get; set; }


        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string FontType { get; set; }


        /// <summary>
        /// 语种（1 全部、2 简体、3 简繁）
        /// </summary>
        [JsonProperty(PropertyName = "language")]
        public string FontLanguage { get; set; }

        private string _codeId = "";
        /// <summary>
        /// 编码：1 普通编码 2 Unicode（针对朝鲜语）3 英语 
        /// </summary>
        [JsonProperty(PropertyName = "codeid")]
        public string CodeId
        {
            get { return _codeId; }
            set
            {
                _codeId = value;
                this.RaisePropertyChanged(() => this.CodeId);
                // Only the value "3" changes IsGBKFont, and only to true; a later different CodeId
                // leaves it set.
                if (value == "3")
                {
                    IsGBKFont = true;
                }
            }
        }


        /// <summary>
        /// 是否GBK字体
        /// </summary>
        bool _isGBKFont = false;
        public bool IsGBKFont
        {
            get { return _isGBKFont; }
            set
            {
                _isGBKFont = value;
                this.RaisePropertyChanged(() => this.IsGBKFont);
            }
        }

        private string _marketing = "";
        /// <summary>
        /// 促销种类 m1 免费字体 m2 闪电字体 m3 推荐字体 m4 心动字体 m5 新品字体
        /// </summary>
        [JsonProperty(PropertyName = "marketing")]
        public string Marketing
        {
            get { return _marketing; }
            set
            {
                _marketing = value;
                this.RaisePropertyChanged(() => this.Marketing);
                // Each code is tested as a substring, so one value can carry several; e.g. "m3,m5"
                // sets IsFreeFont and IsNewFont. These flags are only set to true here, so a later
                // value without a code does not clear them. A null value makes Contains throw;
                // LoadData turns DBNull into an empty string before assigning.
                if (value.Contains("m3"))
                {
                    IsFreeFont = true;
                }
                if (value.Contains("m4"))
                {
                    IsHeartbeatFont = true;
                }
                if (value.Contains("m5"))
                {
                    IsNewFont = true;
                }
            }
        }

        private bool _isNewFont = false;
        /// <summary>
        /// 是否为新品字体
        /// </summary>
        public bool IsNewFont
        {
            get { return _isNewFont; }
            set
            {
                _isNewFont = value;
                this.RaisePropertyChanged(() => this.IsNewFont);
            }
        }

        private bool _isFreeFont = false;
        /// <summary>
        /// 是否为免费字体
        /// </summary>
        public bool IsFreeFont
        {
            get { return _isFreeFont; }
            set
            {
                _isFreeFont = value;
                this.RaisePropertyChanged(() => this.IsFreeFont);
            }
        }

        private bool _isRecommendFont = false;
        /// <summary>
        /// 是否为推荐字体
        /// </summary>
        public bool IsRecommendFont
        {
            get { return _isRecommendFont; }
            set
            {
                _isRecommendFont = value;
                this.RaisePropertyChanged(() => this.IsRecommendFont);
            }
        }

        private bool _isHeartbeatFont = false;
        /// <summary>
        /// 闪电字体角标（免费畅用）
        /// </summary>
        public bool IsHeartbeatFont
        {
            get { return _isHeartbeatFont; }
            set
            {
                _isHeartbeatFont = value;
                this.RaisePropertyChanged(() => this.IsHeartbeatFont);
            }
        }
        private string _is3d = "";
        /// <summary>
        /// 是否3D
        /// </summary>
        [JsonProperty(PropertyName = "is_3d")]
        public string Is3d
        {
            get { return _is3d; }
            set
            {
                _is3d = value;
                this.RaisePropertyChanged(() => this.Is3d);
                // One-way like CodeId: "1" sets Is3DFont true, and nothing in this setter sets it
                // back.
                if (value == "1")
                {
                    Is3DFont = true;
                }
            }
        }

        private bool _is3DFont = false;
        /// <summary>
        /// 是否3D字体
        /// </summary>
        public bool Is3DFont
        {
            get { return _is3DFont; }
            set
            {
                _is3DFont = value;
                this.RaisePropertyChanged(() => this.Is3DFont);
            }
        }

        /// <summary>
        /// 角标图片路径
        /// </summary>
        public string OtherImage { get; set; } = "";

        #region 2016-6-14 增加
        public bool IsInstall { get; set; } = false;

        /// <summary>
        /// Only the FontDownloadUrl and CanInstall setters write this field. It names the file
        /// looked up in the Windows fonts folder, the user font folder, the download folder and
        /// TempFontFileNameList.
        /// </summary>
        private string _fontFileName = "";

        //后加的字段
        private double _sizeProportion = 30;

        private BitmapScalingMode _scalingMode = BitmapScalingMode.Unspecified;

        private BitmapImage _currentSource = null;

        /// <summary>
        /// Path of the cached image file that CurrentSource was last decoded from, or empty when
        /// the image came from the URI loader.
        /// </summary>
        private string _currentLocalImagePath = "";
        private string _currentImage = "";

        /// <summary>
        /// Denominator for SpeedOfPercent: progress steps run from 0 to 10, so step 8 maps to 0.8.
        /// </summary>
        private int _maxSpeedOfProgress = 10;
        private int _speedOfProgress = 0;
        private double _speedPercent = 0;

        private bool _isChangingFont = false;

        /// <summary>
        /// Where the installed or cached font file was found. IsLocalInstall and IsLocalExist write
        /// it, and ReplaceFont uses it when the font already exists instead of downloading.
        /// </summary>
        private string _fontLocalPath = "";

        private bool _isExisted = false;

        private bool _isShowAuthorization = false;

        /// <summary>
        /// 0商用 1不商用 2不知
        /// </summary>
        [JsonProperty(PropertyName = "is_sell")]
        public string CanSell { get; set; } = "0";

        private bool _showShoppingButton = false;

        #region vip
        private double _vipSizeProportion = 30;
        #endregion


        private bool _isVipUser = false;

        private FontInfo _fontInfo;

        private bool _hasFontInfo = false;

        /// <summary>
        /// Defaults to true, and LoadData sets it from the is_install column. When false, the
        /// download goes to the temp folder under the encoded name and is not handed to the
        /// installer process.
        /// </summary>
        private bool _canInstall=true;

        [JsonProperty(PropertyName = "sort_name")]
        public string FontFamilyName
        {
            get { return _fontFamilyName;}
            set
            {
                _fontFamilyName = value;
                this.RaisePropertyChanged(() => this.FontFamilyName);
            }
        }


        private string _fontFamilyName = "";
        /// <summary>
        /// Members of a font family with the head first; GetPatriarch treats index 0 as the head.
        /// </summary>
        public ObservableCollection<LanvaVex> FamilyList { get; } = new ObservableCollection<LanvaVex>();

        private bool _isFamilyFont = false;
        /// <summary>
        /// 是否家族字体
        /// </summary>
        public bool IsFamilyFont
        {
            get { return _isFamilyFont; }
            set
            {
                _isFamilyFont = value;
                this.RaisePropertyChanged(() => this.IsFamilyFont);
            }
        }

        private bool _fontFamilyIsExpanded = false;
        public bool FontFamilyIsExpanded
        {
            get
            {
                return _fontFamilyIsExpanded;
            }

            set
            {
                _fontFamilyIsExpanded = value;
                this.RaisePropertyChanged(() => this.FontFamilyIsExpanded);
            }
        }

        /// <summary>
        /// 展开家族字体命令
        /// </summary>
        public RelayCommand Expand { get; }

        /// <summary>
        /// 更多信息
        /// </summary>
        [JsonProperty(PropertyName = "font_info")]
        public string InfoForDistinguish { get; set; } = "";

        private bool _canRetryInstalling = false;

        private string _otherFontDescription = "";
        /// <summary>
        /// 其他字体描述
        /// </summary>
        public string OtherFontDescription
        {
            get { return _otherFontDescription; }
            set
            {
                _otherFontDescription = value;
                this.RaisePropertyChanged(() => this.OtherFontDescription);
            }
        }
        #endregion

        #region Font

        /// <summary>
        /// 字体描述文本
        /// </summary> 
        private string _fontDisplayText;

        /// <summary>
        /// 字体系统名称
        /// </summary>
        private string _fontSystemName;

        /// <summary>
        /// 字体显示名称
        /// </summary> 
        private string _fontDisplayName;

        private SolidColorBrush _fontColor = new SolidColorBrush(Colors.Black);

        private double _fontSize = 22;

        private double _fontHeight = 30;


        #endregion
        

        #region 基本方法

        public LanvaVex()
        {
            // Every command is built with keepTargetAlive set to false, so MVVM Light keeps only a
            // weak reference to each action's target.
            Replace = new RelayCommand(ReplaceFont, false);
            Collect = new RelayCommand(FontCollected, false);
            // The web-page commands read their URL from FontPlusUser each time they run, not when
            // they are built.
            Authorization = new RelayCommand(() => UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().FontAuthorizationUrl), false);
            GoHeartbeat = new RelayCommand(() => UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().HeartbeatFontUrl), false);
            GoFreeDesc = new RelayCommand(() => UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().FreeFontDescUrl), false);
            RetryInstall = new RelayCommand(FontInstall, false);
            AddToCart = new RelayCommand(AddToShoppingCart, false);
            More = new RelayCommand(() => { GetFontInfoById(); }, false);
            Expand = new RelayCommand(FontFamilyExpand, false);
            Praise = new RelayCommand(FontPraise, false);
        }

        /// <summary>
        /// 重新换字命令
        /// </summary>
        public RelayCommand Replace { get; }

        /// <summary>
        /// 授权下载命令
        /// </summary>
        public RelayCommand Authorization { get; }

        /// <summary>
        /// 视觉化分析命令
        /// </summary>
        public RelayCommand GoHeartbeat { get; }

        /// <summary>
        /// 添加到购物车
        /// </summary>
        public RelayCommand AddToCart { get; }

        /// <summary>
        /// 更多字体信息
        /// </summary>
        public RelayCommand More { get; }

        /// <summary>
        /// 获取登记资料授权
        /// </summary>
        public RelayCommand GoFreeDesc { get; }

        /// <summary>
        /// 是否正在换字
        /// </summary>
        public bool IsChangingFont
        {
            get { return _isChangingFont; }
            set
            {
                _isChangingFont = value;
                this.RaisePropertyChanged(() => this.IsChangingFont);
                // Rechecked on every change because the cart button stays hidden while a replace
                // or install is running.
                IsShoppingButtonShowJust();
            }
        }

        /// <summary>
        /// 是否已安装，可激活字体
        /// </summary>
        public bool IsExisted
        {
            get { return _isExisted; }
            set
            {
                _isExisted = value;
                this.RaisePropertyChanged(() => this.IsExisted);
                // IsExisted is not part of the cart rule, but each assignment still refreshes
                // ShowShoppingButton and IsVipUser.
                IsShoppingButtonShowJust();
            }
        }

        /// <summary>
        /// 是否显示询问授权字符
        /// </summary>
        public bool IsShowAuthorization
        {
            get { return _isShowAuthorization; }
            set
            {
                _isShowAuthorization = value;
                this.RaisePropertyChanged(() => this.IsShowAuthorization);
            }
        }

        /// <summary>
        /// 可显示购物车
        /// </summary>
        public bool ShowShoppingButton
        {
            get { return _showShoppingButton; }
            set
            {
                _showShoppingButton = value;
                this.RaisePropertyChanged(() => this.ShowShoppingButton);
            }
        }

        #region VIP
        public double VipSizeProportion
        {
            get { return _vipSizeProportion; }
            set
            {
                _vipSizeProportion = value;
                this.RaisePropertyChanged(() => this.VipSizeProportion);
            }
        }
        #endregion

        /// <summary>
        /// 是否VIP用户
        /// </summary>
        public bool IsVipUser
        {
            get { return _isVipUser; }
            set
            {
                _isVipUser = value;
                this.RaisePropertyChanged(() => this.IsVipUser);
            }
        }

        /// <summary>
        /// 字体信息
        /// </summary>
        public FontInfo FontInfo
        {
            get { return _fontInfo; }
            set
            {
                _fontInfo = value;
                this.RaisePropertyChanged(() => this.FontInfo);
            }
        }

        /// <summary>
        /// 是否有字体信息
        /// </summary>
        public bool HasFontInfo
        {
            get { return _hasFontInfo; }
            set
            {
                _hasFontInfo = value;
                this.RaisePropertyChanged(() => this.HasFontInfo);
            }
        }

        /// <summary>
        /// 可以直接安装字体
        /// </summary>
        public bool CanInstall
        {
            get { return _canInstall; }
            set
            {
                _canInstall = value;
                this.RaisePropertyChanged(() => this.CanInstall);

                //IE8
                if (!value && !IsLocalInstall() && !string.IsNullOrEmpty(FontDownloadUrl))
                {
                    // Same derivation as the FontDownloadUrl setter, for when the URL arrived
                    // before CanInstall turned false; LoadData assigns them in that order. It is
                    // skipped when IsLocalInstall already finds the file under its plain name.
                    // Setting CanInstall back to true does not undo the encoding.
                    string[] underlines = FontDownloadUrl.Split('/');
                    //xml转ttf
                    _fontFileName = Path.GetFileNameWithoutExtension(FontDownloadUrl) + "." + underlines[underlines.Count() - 2];
                    _fontFileName = HttpUtility.UrlEncode(EvriVio.FontLogic.Utils.Encrypt.EncryptDES(_fontFileName), Encoding.UTF8);
                }
            }
        }
        private void ChangeTheme()
        {

        }
        /// <summary>
        /// 字体已安装
        /// </summary>
        /// <returns></returns>
        public bool IsLocalInstall()
        {
            // Checks in this order: the IsInstall flag, then IsExisted together with CanInstall,
            // then the Windows fonts folder, then the user font folder. Each file check that
            // succeeds also records _fontLocalPath.
            if (IsInstall)
                return true;
            else if (IsExisted && CanInstall)
                return true;
            else
            {
                // The folder is built from the WINDIR environment variable, e.g. C:\Windows gives
                // C:\Windows\fonts\abc123.ttf.
                string path = Path.Combine(string.Format(@"{0}\fonts", Environment.GetEnvironmentVariable("WINDIR")), _fontFileName);
                if (File.Exists(path))
                {
                    try
                    {
                        FileInfo fileinfo = new FileInfo(path);
                        // This compares for equality with Hidden rather than testing a flag, so a
                        // file whose attributes are exactly Hidden counts as not installed.
                        if (fileinfo.Attributes == FileAttributes.Hidden)
                            return false;
                        _fontLocalPath = path;
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    // Falls back to the per-user font folder from ValnoNix.GetUserFontPath when
                    // the Windows folder lacks the file.
                    var localFont = Path.Combine(EvriVio.FontLogic.Utils.ValnoNix.GetUserFontPath(), _fontFileName);

                    if (File.Exists(localFont))
                    {
                        _fontLocalPath = localFont;
                        return true;
                    }
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// 重新判断是否本地已存在字体文件
        /// </summary>
        public void IsLocalExist()
        {
            // IsLocalInstall returns true at once when IsInstall is already true, so a true result
            // here persists on later calls.
            IsInstall = IsLocalInstall();
            IsExisted = IsInstall;

            //IE8
            if (!CanInstall)
            {
                // For temp-stored fonts, presence comes from the list that ReplaceFont fills,
                // overriding the IsExisted value just set. A match points _fontLocalPath at the
                // copy in the temp folder.
                if (FontPlusUser.GetInstance().TempFontFileNameList.Contains(_fontFileName))
                {
                    _fontLocalPath = Path.Combine(FontLogic.Utils.LocalTemp.GetTempPath(), _fontFileName);
                    IsExisted = true;
                }
                else
                    IsExisted = false;
            }
        }

        /// <summary>
        /// 获取字体文件路径
        /// </summary>
        /// <returns></returns>
        private string GetFontPath()
        {
            // Installable fonts download into the font folder and the others into the temp folder,
            // the same places IsLocalInstall and IsLocalExist check.
            if (CanInstall)
                return FontLogic.Utils.LocalTemp.GetFontPath();
            else
                return FontLogic.Utils.LocalTemp.GetTempPath();
        }
        /// <summary>
        /// 下载字体文件
        /// </summary>
        /// <returns>字体文件路径</returns>
        internal string FontDownload()
        {
            // The target path uses the derived file name. If that file already exists, the
            // download is skipped, the path is returned and no progress steps are added.
            string fontpath = Path.Combine(GetFontPath(), _fontFileName);
            string file = Path.GetFileName(FontDownloadUrl);
            if (!File.Exists(fontpath))
            {
                //setps：8 10 字体文件下载 / 字体提取
                if (HardwareVersion.GetDiskFreeSpace() < 100)
                    throw new FontException("磁盘空间不足", "磁盘空间不足");
                file = Path.Combine(GetFontPath(), file);
                SpeedOfProgress++;
                // The archive is saved under its URL file name in the same folder, and an empty
                // result from HttpDownload is treated as a failed download.
                file = HttpUtils.HttpDownload(FontDownloadUrl, file, FontPlusUser.GetInstance().WebStaticResourcesUrl);
                if (string.IsNullOrEmpty(file))
                    throw new FontException("字体压缩包下载出错", "字体压缩包下载出错");
                EvriVio.FontLogic.Utils.LoggerHelper.WriteBehavior(FontLogic.Utils.InfoBehavior.InstallFont, "字体下载", FontName, FontPsName, "");
                SpeedOfProgress++;
                // ExtractZipFile returns the extracted font path or an empty string. On empty, the
                // archive is deleted, with errors ignored, before the exception, so a retry
                // downloads afresh.
                string zipextractpath = EvriVio.FontLogic.Utils.ValnoNix.ExtractZipFile(file, FontDownloadUrl, GetFontPath());
                if (string.IsNullOrEmpty(zipextractpath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                    throw new FontException("字体解压出错", "字体解压出错", FontDownloadUrl);
                }

                //IE8
                if (!CanInstall)
                {
                    // The extracted bytes are copied to fontpath under the encoded name and the
                    // extracted file is removed; any earlier copy at fontpath is deleted first,
                    // with errors ignored.
                    if (File.Exists(fontpath))
                    {
                        try
                        {
                            File.Delete(fontpath);
                        }
                        catch
                        {
                        }
                    }
                    using (FileStream fs = new FileStream(fontpath, FileMode.Create, FileAccess.Write))
                    {
                        BinaryWriter writer = new BinaryWriter(fs);
                        writer.Write(File.ReadAllBytes(zipextractpath));
                        File.Delete(zipextractpath);
                        writer.Flush();
                    }
                }
                else
                {
                    // For installable fonts the extracted file itself is returned, so the result
                    // can differ from the fontpath computed above.
                    fontpath = zipextractpath;
                }


                // A fresh download adds three steps (before download, after download, here), e.g.
                // progress 2 becomes 5.
                SpeedOfProgress++;
            }
            return fontpath;
        }

        private void ReplaceFont()
        {

            // Replacing needs a login; a dialog that closes with a false result cancels the
            // command.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow login = new LoginWindow();
                login.Owner = App.ActiveWindow;
                login.ShowDialog();
                if (login.DialogResult == false)
                    return;
            }
            // Two gates apply: this item's busy flag, and the shared FontPlusUser.CurrentFont,
            // which must be below 0 to start. The paths below set it to this font's id, or to 1
            // for local fonts, and put it back to -1 when they finish.
            if (IsChangingFont)
                return;

            if (FontPlusUser.GetInstance().CurrentFont >= 0)
                return;


            // Local fonts must already be present; they are replaced from the parsed TTF without a
            // download.
            if (_currentFontType == Entity.FontType.LocalFont)
            {
                if (!IsExisted)
                {
                    TransparentMessageBox.Show("此电脑未安装该字体", TransparentMessageBox.TranparentBoxType.Error, 3000);
                    return;
                }
                // Claims the shared gate before the local replace starts; ReplaceLocalFont
                // releases it.
                FontPlusUser.GetInstance().CurrentFont = 1;
                ReplaceLocalFont();
            }
            else
            {
                // The mouse position is read here on the calling thread before the work moves to a
                // task, then passed on to FontUsed and ErrorInit.
                Point point = Mouse.GetPosition(App.ActiveWindow);
                Task.Factory.StartNew(() =>
                {
                    // Snapshot of presence before any download; it becomes true once install
                    // finishes and is passed to ErrorInit on failure.
                    bool tempIsExist = IsExisted;
                    FontPlusUser.GetInstance().CurrentFont = FontId;
                    long downloadTime = 0;
                    long installTime = 0;
                    long totalTime = 0;
                    DateTime tempLastTime = DateTime.Now;
                    string softwareName = "";
                    try
                    {
                        // Progress for a fresh download: 1 here, 2 below, 3 to 5 inside
                        // FontDownload, 6 and 7 after install, 8 after parsing, then 10 at the
                        // end. A font already present jumps to 8, then 9 after parsing.
                        SpeedOfProgress = 0;
                        IsChangingFont = true;

                        #region 字体下载
                        SpeedOfProgress++;
                        string fontpath = "";
                        if (!IsExisted)
                        {
                            SpeedOfProgress++;
                            fontpath = FontDownload();
                            // Durations are milliseconds from tempLastTime. installTime subtracts
                            // downloadTime, and the report's changetime is the total minus both;
                            // e.g. download 1200 and install 300 with a total of 2000 give
                            // changetime 500.
                            downloadTime = Convert.ToInt64(DateTime.Now.Subtract(tempLastTime).TotalMilliseconds);

                            if (CanInstall)
                            {
                                // If the installer process is not running it is started, and this
                                // call does not hand it the font; otherwise the font path goes to
                                // the running process.
                                if (!EvriVio.FontLogic.Utils.ValnoNix.IsProcessRun("EvriVio.FontInstall"))
                                {
                                    EvriVio.FontLogic.Utils.ValnoNix.OpenInstallProcess();
                                }
                                else
                                {
                                    EvriVio.FontLogic.Utils.FontReplacer.FontInstallByProcess(fontpath);
                                }
                            }
                            else
                            {
                                // Temp-stored fonts are not installed; recording the file name
                                // lets IsLocalExist treat them as present later.
                                FontPlusUser.GetInstance().TempFontFileNameList.Add(_fontFileName);
                            }

                            // Activation runs in both branches, after the installer hand-off or
                            // the temp registration.
                            EvriVio.FontLogic.Utils.FontReplacer.ActiveFont(fontpath);
                            installTime = Convert.ToInt64(DateTime.Now.Subtract(tempLastTime).TotalMilliseconds - downloadTime);
                            // Shows the authorization hint for 5 seconds on a separate task, then
                            // rechecks the cart button, which stays hidden while the hint is up.
                            Task.Factory.StartNew(() =>
                            {
                                IsShowAuthorization = true;
                                System.Threading.Thread.Sleep(5000);
                                IsShowAuthorization = false;
                                IsShoppingButtonShowJust();
                            });
                            SpeedOfProgress++;
                            tempIsExist = true;
                            SpeedOfProgress++;
                        }
                        else
                        {
                            // The font is already present, so the path recorded by IsLocalInstall
                            // or IsLocalExist is reused and progress skips to step 8.
                            SpeedOfProgress = 8;
                            fontpath = _fontLocalPath;
                        }
                        #endregion

                        #region 字体解析

                        // The file is parsed on every cloud replace, even when TTF is already set,
                        // and FontPsName is replaced with the name read from the file.
                        TTFParser ttf = new TTFParser();
                        ttf.Parse(new FileInfo(fontpath));
                        TTF = ttf;
                        FontPsName = ttf.PostscriptName;
                        SpeedOfProgress++;

                        #endregion

                        #region 换字

                        // ReplaceFont returns the target software's name, and only the part before
                        // the first '-' is reported, e.g. "App-x64" gives "App".
                        softwareName = FontReplacer.ReplaceFont(ttf);
                        if (!string.IsNullOrEmpty(softwareName))
                        {
                            softwareName = softwareName.Split('-')[0];
                        }
                        // Refreshes IsInstall and IsExisted, now that the file may have been
                        // installed.
                        IsLocalExist();

                        totalTime = Convert.ToInt64(DateTime.Now.Subtract(tempLastTime).TotalMilliseconds);
                        // The shared gate is released before the 2-second pause, so another font
                        // can start while this item still shows full progress.
                        FontPlusUser.GetInstance().CurrentFont = -1;
                        // Holds the bar at 10 for 2 seconds before clearing IsChangingFont and
                        // sending FontUsed.
                        Task.Factory.StartNew(() =>
                        {
                            SpeedOfProgress = 10;
                            System.Threading.Thread.Sleep(2000);
                            IsChangingFont = false;
                            FontUsed(point);
                        });

                        #endregion

                        #region 字体交互成功

                        // Statistics are sent from a pool thread, so network delay does not hold
                        // up the replace task.
                        WaitCallback callback = new WaitCallback((object a) =>
                        {
                            try
                            {
                                // The usage event payload is a one-element JSON array, e.g.
                                // [{"eventcode":123,"eventvalue":1}].
                                string tempatics = JsonConvert.SerializeObject(new[] { new { eventcode = FontId, eventvalue = 1 } });
                                FontService.FontStatisticsByDownloadingAndUsing(FontId.ToString(), tempatics, FontPlusUser.GetInstance().Token);
                            // Time breakdown, e.g.
                            // {"downloadtime":1200,"installtime":300,"changetime":500}.
                            string stats = JsonConvert.SerializeObject(new
                            {
                                downloadtime = downloadTime,
                                installtime = installTime,
                                changetime = totalTime - downloadTime - installTime
                            });
                            FontService.FontStatisticsOfTime(totalTime, softwareName, stats, 1);
                            }
                            catch (Exception e)
                            {
                                // Messages that contain either interface-error marker are dropped;
                                // any other failure is logged as a warning.
                                if(!e.Message.Contains("接口返回错误") && !e.Message.Contains("接口连接错误"))
                                LoggerHelper.WriteError("字体交互成功后，数据收集失败，原因：" + e.ToString(), "用户埋点错误", "数据埋点",
                                    ErrorLevel.Warn, FontPlusUser.GetInstance().Token, "");
                            }

                        });
                        ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                        #endregion
                    }
                    catch (FontException e_font)
                    {
                        #region 字体交互失败
                        // FontException handling goes to a pool thread, which installs a
                        // dispatcher context and posts to the UI thread, because it can open
                        // message boxes.
                        WaitCallback callback = new WaitCallback((object a) =>
                        {
                            SynchronizationContext.SetSynchronizationContext(
                            new DispatcherSynchronizationContext(Application.Current.Dispatcher));

                            // Execute the message display on the UI thread
                            SynchronizationContext.Current.Post(pl =>
                            {
                                // The layer hint is a separate if and not part of the chain below,
                                // so a header like this is still logged by one of the later
                                // branches.
                                if (e_font.Header.Contains("图层"))
                                {
                                    SelfMessageBox.Show("请选择文字所在图层，即可更换字体", SelfMessageBox.MessageBoxType.Nomal);
                                }
                                // The no-supported-software header is matched exactly; it leads to
                                // collecting the user's software list instead of logging.
                                if (e_font.Header == "未发现支持的软件")
                                {
                                    UserSoftwareInfoCollect();
                                }
                                else if (e_font.Source.Contains("安装程序启动失败"))
                                {
                                    LoggerHelper.WriteError("字体交互失败，字体名称：" + FontName + "，原因：" + e_font.Source, "换字错误", "字体使用",
                                 ErrorLevel.Info, FontPlusUser.GetInstance().Token, "StartPath=" + System.Windows.Forms.Application.StartupPath + ",BaseDirectory=" + AppDomain.CurrentDomain.BaseDirectory);
                                }
                                else
                                {
                                    LoggerHelper.WriteError("字体交互失败，字体名称：" + FontName + "PS名称：" + FontPsName + "，\r\n原因：" + e_font.Source, "换字错误", "字体使用",
                                 ErrorLevel.Info, FontPlusUser.GetInstance().Token, e_font.Description);
                                }
                                // Cleanup runs here on the UI thread after the message. The
                                // general exception path below calls ErrorInit on the task thread.
                                ErrorInit(tempIsExist, point);
                            }, null);
                        });
                        ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        #region 字体交互失败
                        // Any other exception is logged with its full text and stack trace, and
                        // the same cleanup then runs directly.
                        LoggerHelper.WriteError("字体交互失败，字体名称：" + FontName + "，原因：" + ex.ToString() + ex.StackTrace, "换字错误", "字体使用",
                            ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");
                        ErrorInit(tempIsExist, point);
                        #endregion
                    }
                });
            }
        }
        /// <summary>
        /// Best-effort: every error is swallowed, and nothing is sent when the software list comes
        /// back empty.
        /// </summary>
        private void UserSoftwareInfoCollect()
        {
            try
            {
                string info = EvriVio.FontLogic.Intraction.FontInteraction.GetUserSoftwares();
                if (!string.IsNullOrEmpty(info))
                    FontService.GetUserSoftwares(info);
            }
            catch { }
        }
        /// <summary>
        /// Announces a finished attempt; ErrorInit calls it too, so the messages also go out after
        /// a failed attempt.
        /// </summary>
        private void FontUsed(Point point)
        {
            // MVVM Light delivers by message type, so the same token carries two separate
            // messages: this item to LanvaVex recipients, then the point to Point recipients.
            Messenger.Default.Send(this, EvriVio.Client.UIInteraction.MessageToken.FontUsed);
            LoggerHelper.WriteBehavior(InfoBehavior.Alternative, "字体替换", FontName, FontPsName, "");
            //主窗口刷新统计数
            Messenger.Default.Send(point, EvriVio.Client.UIInteraction.MessageToken.FontUsed);
        }
        /// <summary>
        /// Shared failure cleanup: it releases the shared gate, reports the usage event when FontId
        /// is above 0, sends FontUsed, clears IsChangingFont, sets progress to 10 and rechecks
        /// local presence.
        /// </summary>
        private void ErrorInit(bool tempIsExist, Point point)
        {
            FontPlusUser.GetInstance().CurrentFont = -1;

            try
            {
                // Usage is reported even though the replace failed, and statistics errors are
                // filtered as in the success path.
                if (FontId > 0)
                {
                    string statistics = JsonConvert.SerializeObject(new[] { new { eventcode = FontId, eventvalue = 1 } });
                    FontService.FontStatisticsByDownloadingAndUsing(FontId.ToString(), statistics, FontPlusUser.GetInstance().Token);
                }
            }
            catch (Exception e_2)
            {
                if(!e_2.Message.Contains("接口返回错误")&&!e_2.Message.Contains("接口连接错误"))
                LoggerHelper.WriteError("数据收集失败，原因：" + e_2.ToString(), "用户埋点错误", "数据埋点",
                  ErrorLevel.Warn, FontPlusUser.GetInstance().Token, "");
            }
            FontUsed(point);
            IsChangingFont = false;
            SpeedOfProgress = 10;
            // Presence comes from disk again, so a font that installed before a later step threw
            // keeps IsExisted true.
            IsLocalExist();
        }
        #endregion

        /// <summary>
        /// 收藏字体
        /// </summary>
        public void FontCollected()
        {
            // An id of 0 or below is looked up in the background without waiting, so the page
            // below is built with the id as it stands now.
            if (FontId <= 0)
            {
                Task.Factory.StartNew(() =>
                {
                    GetFontId();
                });
            }

            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow dialog = new LoginWindow();
                dialog.Owner = App.ActiveWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult == false)
                    return;
            }


            // Family items open their own drop-down. Both flags close CurrentPage when switched
            // from true to false.
            if (CurrentFontType == Entity.FontType.FamilyFont)
                IsFamilyFontShowDropDown = true;
            else
                IsShowDropDown = true;
            // Each call builds a new collection page and replaces CurrentPage.
            var commonBoard = new FontCollectionChangePage(this);
            CurrentPage = commonBoard;
        }

        #region
        /// <summary>
        /// 替换本地字体
        /// </summary>
        private void ReplaceLocalFont()
        {
            // The local replace uses the TTF set by CopyLocalFont and passes it to FontReplacer
            // without parsing again.
            Point point = Mouse.GetPosition(App.ActiveWindow);
            Task.Factory.StartNew(() =>
            {
                IsChangingFont = true;
                try
                {
                    DateTime tempLastTime = DateTime.Now;
                    long totalTime = 0;
                    // Local fonts skip download and install, so progress starts at 8 and the
                    // statistics report zero for both.
                    SpeedOfProgress = 8;
                    string softwareName = FontReplacer.ReplaceFont(TTF);
                    if (!string.IsNullOrEmpty(softwareName))
                    {
                        softwareName = softwareName.Split('-')[0];
                    }
                    EvriVio.FontLogic.Utils.LoggerHelper.WriteBehavior(FontLogic.Utils.InfoBehavior.LocalAlternative, "系统字体替换", FontName, FontPsName, "");
                    // The gate is released before the 2-second hold at 10, as in the cloud path.
                    FontPlusUser.GetInstance().CurrentFont = -1;
                    totalTime = Convert.ToInt64(DateTime.Now.Subtract(tempLastTime).TotalMilliseconds);
                    Task.Factory.StartNew(() =>
                    {
                        SpeedOfProgress = 10;
                        System.Threading.Thread.Sleep(2000);
                        IsChangingFont = false;
                        FontUsed(point);
                    });
                    WaitCallback callback = new WaitCallback((object a) =>
                    {
                        try
                        {
                            // GetFontId runs on the pool thread and can query the local database
                            // and the server for this font's id. The usage event goes out only
                            // once an id above 0 exists.
                            GetFontId();

                            string usetime = "";

                            if (FontId > 0)
                            {
                                string statistics = JsonConvert.SerializeObject(new[] { new { eventcode = FontId, eventvalue = 1 } });
                                FontService.FontStatisticsByDownloadingAndUsing(FontId.ToString(), statistics, FontPlusUser.GetInstance().Token);
                            }
                            usetime = JsonConvert.SerializeObject(new
                            {
                                downloadtime = 0,
                                installtime = 0,
                                changetime = totalTime
                            });
                            FontService.FontStatisticsOfTime(totalTime, softwareName, usetime, 1);
                        }
                        catch (Exception e_2)
                        {
                            if(!e_2.Message.Contains("接口返回错误") && !e_2.Message.Contains("接口连接错误"))
                            LoggerHelper.WriteError("字体交互成功后，数据收集失败，原因：" + e_2.ToString(), "用户埋点错误", "数据埋点",
                           ErrorLevel.Warn, FontPlusUser.GetInstance().Token, "");
                        }
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                }
                catch (FontException e_font)
                {
                    WaitCallback callback = new WaitCallback((object a) =>
                    {
                        SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(Application.Current.Dispatcher));

                        // Execute the message display on the UI thread
                        SynchronizationContext.Current.Post(pl =>
                        {
                            if (e_font.Header.Contains("图层"))
                            {
                                SelfMessageBox.Show("请选择文字所在图层，即可更换字体", SelfMessageBox.MessageBoxType.Nomal);
                            }
                            if (e_font.Header == "未发现支持的软件")
                            {
                                UserSoftwareInfoCollect();
                            }
                            else
                            {
                                LoggerHelper.WriteError("本地字体换字失败，字体名称：" + FontName + "PS名称：" + FontPsName + "，\r\n原因：" + e_font.Source, "换字错误", "字体使用",
                             ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");
                            }
                            // This path resets IsChangingFont and the gate on the UI thread
                            // without calling ErrorInit, so no FontUsed message is sent and
                            // SpeedOfProgress stays at 8.
                            IsChangingFont = false;
                            FontPlusUser.GetInstance().CurrentFont = -1;
                        }, null);
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError("本地字体换字失败，字体名称：" + FontName + "，原因：" + ex.ToString(), "换字错误", "字体使用",
                               ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");
                    // Other failures go through ErrorInit, with true passed as the presence
                    // snapshot.
                    ErrorInit(true, point);
                }
            });
        }


        #endregion

        /// <summary>
        /// True when any of the user's font tags lists fontId. Only -1 is rejected up front; other
        /// ids, 0 included, are searched.
        /// </summary>
        public static bool AggregationFontContains(int fontId)
        {
            bool isContains = false;
            if (fontId == -1)
                return false;
            foreach (var item in FontPlusUser.GetInstance().SelfFontTagList)
            {
                if (item.FontIdList.Contains(fontId))
                {
                    return true;
                }
            }
            return isContains;
        }
        #region 新的UI界面

        //后加的字段
        double _fontWidth = 310;

        /// <summary>
        /// Size passed to the image cache when CurrentSource is decoded; the FontSize setter drives
        /// it.
        /// </summary>
        public double SizeProportion
        {
            get { return _sizeProportion; }
            set
            {
                _sizeProportion = value;
                this.RaisePropertyChanged(() => this.SizeProportion);
                // VipSizeProportion follows this value but is capped at 30; e.g. 37.75 gives 30,
                // and 28.31 is copied as it is.
                if (_sizeProportion > 30)
                    VipSizeProportion = 30;
                else
                    VipSizeProportion = value;
            }
        }
        public BitmapScalingMode ScalingMode
        {
            get { return _scalingMode; }
            set
            {
                _scalingMode = value;
                this.RaisePropertyChanged(() => this.ScalingMode);
            }
        }

        public BitmapImage CurrentSource
        {
            get { return _currentSource; }
            set
            {
                _currentSource = value;
                this.RaisePropertyChanged(() => this.CurrentSource);
            }
        }



        public string CurrentImage
        {
            get { return _currentImage; }
            set
            {
                // The image loads before the field is stored, at the current _sizeProportion, so a
                // later SizeProportion change does not reload it. A null or empty value only
                // clears the field and leaves CurrentSource as it was.
                if (!string.IsNullOrEmpty(value))
                {
                    LoadCurrentSource(value);
                }
                _currentImage = value;
                this.RaisePropertyChanged(() => this.CurrentImage);
            }
        }


        ThemeType _currentTheme;
        public ThemeType CurrentTheme
        {
            get { return _currentTheme; }
            set
            {
                _currentTheme = value;
                ChangeTheme();
            }
        }


        public int SpeedOfProgress
        {
            get { return _speedOfProgress; }
            set
            {
                _speedOfProgress = value;
                this.RaisePropertyChanged(() => this.SpeedOfProgress);
                // Percent is recomputed only for values above 0, so resetting to 0 leaves the old
                // percent until the next step; e.g. 8 gives 0.8.
                if (value > 0)
                    SpeedOfPercent = (double)SpeedOfProgress / (double)_maxSpeedOfProgress;
            }
        }

        public double SpeedOfPercent
        {
            get { return _speedPercent; }
            set
            {
                _speedPercent = value;
                this.RaisePropertyChanged(() => this.SpeedOfPercent);

            }
        }
        #region 方法
        /// <summary>
        /// Sets CurrentSource for a path, preferring a cached local copy of the font's own day or
        /// night image and otherwise using the URI loader.
        /// </summary>
        private void LoadCurrentSource(string path)
        {
            #region
            //尝试两次找本地图片
            if (path == this.FontImage || path == FontNightImage)
            {
                // The cache is consulted only when IsLocalImageExist reports a copy. The file name
                // inside the image folder comes from LocalTemp.GetFileNameFromUrl.
                if (FontService.IsLocalImageExist(path, true))
                {
                    string imageName = Path.Combine(FontLogic.Utils.LocalTemp.GetImagePath(), FontLogic.Utils.LocalTemp.GetFileNameFromUrl(path));

                    MemoryStream ms = null;
                    try
                    {
                        ms = new MemoryStream(File.ReadAllBytes(imageName));
                        // An empty cached file is deleted, so later calls do not find it, and the
                        // URI load below runs instead.
                        if (ms.Length > 0)
                        {
                            CurrentSource = Client.UIInteraction.ImageCache.GetImageFromStream(ms, _sizeProportion, true);
                            ms.Close(); ms.Dispose();
                            _currentLocalImagePath = imageName;
                            return;
                        }
                        else
                        {
                            ms.Close(); ms.Dispose();
                            File.Delete(imageName);
                        }
                    }
                    catch
                    {
                        // On any read or decode error the stream is closed and the cache file
                        // removed, each step ignoring its own errors, and then the URI load runs.
                        try
                        {
                            try
                            {
                                ms.Close(); ms.Dispose();
                            }
                            catch { }
                            File.Delete(imageName);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            #endregion
            // The fallback decodes from the path at the current size. An empty
            // _currentLocalImagePath records that the image did not come from the cache.
            CurrentSource = Client.UIInteraction.ImageCache.GetImageFromUriName(path, _sizeProportion, true);
            _currentLocalImagePath = "";
        }

        /// <summary>
        /// 进度增加到指定值
        /// </summary>
        /// <param name="addvalue"></param>
        private void ProgressAddToValue(int addvalue)
        {
            // Moves from a pool thread to the UI dispatcher, then to a new task that sets the
            // value, so the change happens later and off the UI thread.
            WaitCallback callback = new WaitCallback((object a) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                new DispatcherSynchronizationContext(Application.Current.Dispatcher));

                // Execute the message display on the UI thread
                SynchronizationContext.Current.Post(pl =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        SpeedOfProgress = addvalue;
                    });
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }
        /// <summary>
        /// Same hop as ProgressAddToValue, but the current value is read when the task runs, not
        /// when this method is called.
        /// </summary>
        private void ProgressAdd(int addvalue = 1)
        {
            WaitCallback callback = new WaitCallback((object a) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                new DispatcherSynchronizationContext(Application.Current.Dispatcher));

                // Execute the message display on the UI thread
                SynchronizationContext.Current.Post(pl =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        SpeedOfProgress += addvalue;
                    });
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 补齐字体
        /// </summary>
        public void FontInstall()
        {
            // Runs the non-throwing install on a task, then sends FontCompletionRefresh whether or
            // not the install succeeded.
            Task.Factory.StartNew(() =>
            {
                FontInstall(false);
                Messenger.Default.Send(this, EvriVio.Client.UIInteraction.MessageToken.FontCompletionRefresh);
            });
        }
        /// <summary>
        /// 补齐字体
        /// </summary>
        public void FontInstall(bool throwerror)
        {
            try
            {
                // Install progress: 5 here, 6 before download, up to 9 after FontDownload and 10
                // at the end. A font already in the Windows fonts folder stays at 5.
                SpeedOfProgress = 5;
                IsChangingFont = true;
                CanRetryInstalling = false;

                // Only the Windows fonts folder is checked here, not the user font folder that
                // IsLocalInstall also searches.
                string path = Path.Combine(string.Format(@"{0}\fonts", Environment.GetEnvironmentVariable("WINDIR")), _fontFileName);
                if (!File.Exists(path))
                {
                    SpeedOfProgress++;
                    path = FontDownload();
                    // The font goes straight to FontInstallByProcess and is then activated,
                    // without the process-running check that ReplaceFont makes.
                    FontReplacer.FontInstallByProcess(path);
                    FontReplacer.ActiveFont(path);
                    SpeedOfProgress = 10;
                    IsExisted = true;
                }
                else
                {
                    IsExisted = true;
                }
                if (!IsExisted)
                    CanRetryInstalling = true;
                IsChangingFont = false;
            }
            catch (Exception e)
            {
                // On failure, retry is offered and IsChangingFont cleared. With throwerror the
                // error is rethrown as a plain Exception that carries the font name and the
                // original message.
                LoggerHelper.WriteError("字体补齐出错，字体名称：" + FontName + " 原因：" + e.ToString(), "字体补齐", "字体补齐", ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");

                CanRetryInstalling = true;
                IsChangingFont = false;
                if (throwerror)
                    throw new Exception("字体名称："+FontName+"错误原因" + e.Message);
            }
        }


        /// <summary>
        /// 加入收藏购物车
        /// </summary>
        private void AddToShoppingCart()
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow login = new LoginWindow();
                login.Owner = App.ActiveWindow;
                login.ShowDialog();

                if (login.DialogResult == false)
                    return;
            }
            try
            {
                // The cart animation point is sent at once, before and whatever the server result.
                Point point = Mouse.GetPosition(App.ActiveWindow);
                Messenger.Default.Send(point, EvriVio.Client.UIInteraction.MessageToken.AddToShoppingCart);
                // Ids already in the local cart list are not sent again, and the add itself runs
                // on a task.
                if (!FontPlusUser.GetInstance().ShoppingFontList.Contains(FontId))
                {
                    Task.Factory.StartNew(() =>
                   {
                       JsonRoot jsonRoot = Service.ShoppingService.AddToShoppingCart(FontPlusUser.GetInstance().Token, FontId.ToString());

                       // A non-zero errcode is shown as a warning and logged; only a zero errcode
                       // adds the id to the list.
                       if (jsonRoot.errcode != 0)
                       {
                           TransparentMessageBox.Show("字体添加失败，请稍候重试", TransparentMessageBox.TranparentBoxType.Warn);
                           LoggerHelper.WriteError("购物车添加字体失败 " + jsonRoot.errcode + " " + jsonRoot.message, "接口返回错误", "http接口", ErrorLevel.Info, FontPlusUser.GetInstance().Token, FontId.ToString());
                       }
                       else
                       {
                           FontPlusUser.GetInstance().ShoppingFontList.Add(FontId);
                           // Sent on the same token as the Point above; MVVM Light routes by
                           // message type, so int recipients receive this one.
                           Messenger.Default.Send(1, EvriVio.Client.UIInteraction.MessageToken.AddToShoppingCart);
                       }
                   });
                }
            }
            catch (Exception e)
            {
                // WebException failures are not logged, but each caught failure shows the warning.
                if (!e.GetType().Equals(typeof(WebException)) )
                    LoggerHelper.WriteError(e.ToString(), "购物车添加字体失败", "字体商城", ErrorLevel.Info, FontPlusUser.GetInstance().Token, "");

                TransparentMessageBox.Show("字体添加失败，请稍候重试", TransparentMessageBox.TranparentBoxType.Warn);
            }
        }

        /// <summary>
        /// 购物车图标显示条件
        /// </summary>
        private void IsShoppingButtonShowJust()
        {
            // The cart button shows only when CanSell is "1" and neither the authorization hint
            // nor a replace or install is running. Only then is IsVipUser refreshed, set from
            // whether VipLevel is non-empty.
            if (CanSell == "1" && !IsShowAuthorization && !IsChangingFont)
            {
                ShowShoppingButton = true;
                IsVipUser = !string.IsNullOrEmpty(FontPlusUser.GetInstance().VipLevel);
            }
            else
                ShowShoppingButton = false;
        }


        /// <summary>
        /// 本地数据中是否有该字体详情
        /// </summary>
        public void FontInfoJust()
        {
            // Leaves HasFontInfo unchanged when there is no row, no has_info column or an empty
            // value; "1" means true and any other value false.
            DataTable datatable = FontLogic.Service.LocalDB.GetFontDataById(FontId);
            if (datatable.Rows.Count == 0)
                return;
            if (!datatable.Columns.Contains("has_info"))
                return;
            try
            {
                if (!string.IsNullOrEmpty(datatable.Rows[0]["has_info"].ToString()))
                    HasFontInfo = datatable.Rows[0]["has_info"].ToString() == "1" ? true : false;
            }
            catch
            {
                HasFontInfo = false;
            }
        }

        /// <summary>
        /// 获取更多字体信息
        /// </summary>
        public void GetFontInfoById()
        {

            try
            {
                MemoryGC.ClearMemory();
                FontInfo = Service.FontService.GetFontInfo(FontId);

            }
            catch (Exception e)
            {
                // FontInfo is set to null on failure, so details from an earlier call are not
                // kept; WebException failures are not logged.
                FontInfo = null;
                if (!e.GetType().Equals(typeof(WebException)) )
                {
                    LoggerHelper.WriteError(e.ToString() + " \r\n" + e.Source, "获取字体详情错误", "字体展示", ErrorLevel.Info, "", "");
                }
            }
            // The FontInfo message goes out only when details were loaded.
            if (FontInfo != null)
            {
                Messenger.Default.Send(FontInfo, EvriVio.Client.UIInteraction.MessageToken.FontInfo);
            }
        }
        #endregion
        #endregion


        #region 字体基本信息

        /// <summary>
        /// 字体描述文本
        /// </summary>
        public string FontDisplayText
        {
            get { return _fontDisplayText; }
            set
            {
                _fontDisplayText = value;
                this.RaisePropertyChanged(() => this.FontDisplayText);
            }
        }

        /// <summary>
        /// 字体系统名称
        /// </summary>
        public string FontSystemName
        {
            get { return _fontSystemName; }
            set
            {
                _fontSystemName = value;
                this.RaisePropertyChanged(() => this.FontSystemName);
            }
        }

        /// <summary>
        /// 字体显示名称
        /// </summary>
        public string FontDisplayName
        {
            get { return _fontDisplayName; }
            set
            {
                _fontDisplayName = value;
                this.RaisePropertyChanged(() => this.FontDisplayName);
            }
        }

        /// <summary>
        /// 字体颜色
        /// </summary>
        public SolidColorBrush FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                this.RaisePropertyChanged(() => this.FontColor);
            }
        }

        /// <summary>
        /// 字号
        /// </summary>
        public double FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                this.RaisePropertyChanged(() => this.FontSize);
                // Cascade step: SizeProportion = size * 23 / 18, e.g. 22 gives 28.11. Setting
                // FontSize does not update FontHeight.
                SizeProportion = value * 23 / 18;
            }
        }
        /// <summary>
        /// 单行高度
        /// </summary>
        public double FontHeight
        {
            get { return _fontHeight; }
            set
            {
                _fontHeight = value;
                this.RaisePropertyChanged(() => this.FontHeight);
                // Height drives the whole chain. FontHeight 30 gives FontSize 22.16,
                // SizeProportion 28.31 and VipSizeProportion 28.31; FontHeight 40 gives 29.55,
                // 37.75 and a capped 30.
                FontSize = 0.7386363636363636 * FontHeight;
            }
        }

        /// <summary>
        /// 字体信息
        /// </summary>
        public EvriVio.FontLogic.Utils.TTFParser TTF { get; set; }
        #endregion

        #region 共有方法

        private bool _isShowInfoThumbnail = false;
        /// <summary>
        /// 是否显示浮动预览（鼠标停留在列表中的字体上时）
        /// </summary>
        public bool IsShowInfoThumbnail
        {
            get { return _isShowInfoThumbnail; }
            set
            {
                _isShowInfoThumbnail = value;
                this.RaisePropertyChanged(() => this.IsShowInfoThumbnail);
            }
        }

        /// <summary>
        /// 对象复制：origin 的可读属性按名称赋给 target 的同名可写属性
        /// </summary>
        public static void CopyValue(object origin, object target)
        {
            // Copies by property name through the setters, so target side effects run; e.g.
            // FontDownloadUrl re-derives the file name and Marketing sets its flags. Get-only
            // properties such as the commands and FamilyList are not writable and are skipped, as
            // are indexers. GetProperties gives no guaranteed order, so a setter that reads
            // another property may see it before or after that property is copied.
            PropertyInfo[] targetInfos = target.GetType().GetProperties();
            foreach (PropertyInfo info in origin.GetType().GetProperties())
            {
                PropertyInfo desc = targetInfos.FirstOrDefault(p => p.Name == info.Name);
                if (desc != null && desc.CanWrite && info.CanRead && info.GetIndexParameters().Length == 0)
                    desc.SetValue(target, info.GetValue(origin, null), null);
            }
        }

        /// <summary>
        /// 对象复制
        /// </summary>
        /// <param name="origin"></param>
        public void CopyValue(object origin)
        {
            PropertyInfo[] infos = origin.GetType().GetProperties();
            PropertyInfo[] infoDesc = this.GetType().GetProperties();

            for (int i = 0; i < infos.Length; i++)
            {
                if (infoDesc[i].CanWrite)
                    infoDesc[i].SetValue(this, infos[i].GetValue(origin, null), null);
            }
        }

        /// <summary>
        /// 家族复制
        /// </summary>
        /// <param name="patriarch"></param>
        public void Copy(LanvaVex patriarch)
        {
            // The head's data is loaded first, so its lazy fields such as the images, URL and
            // flags exist before the copy. This item then becomes a collapsed family item carrying
            // the head's family name.
            patriarch.LoadData();
            CopyValue(patriarch);
            CurrentFontType = Entity.FontType.FamilyFont;
            FontFamilyIsExpanded = false;
            IsFamilyFont = true;
            FontFamilyName = patriarch.FontFamilyName;
        }

        public void Copy(LanvaVex font, bool isCloudFont)
        {
            // With isCloudFont false only the copy is made, and the type and family state are left
            // as the copy set them.
            CopyValue(font);
            if (isCloudFont)
            {
                CurrentFontType = Entity.FontType.CloudFont;
                FontFamilyIsExpanded = false;
                IsFamilyFont = false;
            }
        }
        /// <summary>
        /// 本地字体复制
        /// </summary>
        /// <param name="localFont"></param>
        public void CopyLocalFont(LanvaVex localFont)
        {
            CurrentFontType = Entity.FontType.LocalFont;
            FontName = localFont.FontName;
            FontPsName = localFont.FontPsName;
            // Reads localFont.TTF, so it must be set; the system name comes from
            // LocalFontViewModel.JustFontFamily with the file path.
            FontSystemName = LocalFontViewModel.JustFontFamily(localFont.TTF, localFont.TTF.FilePath);
            // Joins family and subfamily, then removes every "Regular" and trims; e.g. Arial with
            // Regular gives "Arial", and Arial with Bold gives "Arial Bold".
            FontDisplayName = (localFont.TTF.FamilyName + " " + localFont.TTF.SubFamilyName).Replace("Regular", "").Trim();
            FontDisplayText = FontDisplayName;
            CurrentTheme = FontPlusUser.GetInstance().CurrentTheme;
            TTF = localFont.TTF;
            // Keeps this item's own id unless the source has one above 0.
            if (localFont.FontId > 0)
                FontId = localFont.FontId;
            // A local font is on disk, so IsExisted is set directly, which also refreshes the cart
            // button.
            IsExisted = true;
        }


        public LanvaVex GetPatriarch()
        {
            // The head is FamilyList[0]; an empty list throws.
            if (FamilyList.Count > 0)
                return FamilyList[0];
            else
                throw new Exception("没有家族字");
        }
        public void SetPatriarch()
        {
            var patriarch = GetPatriarch();
            Copy(patriarch);
            // After the head is copied into this item, every member is flagged as a family font.
            foreach (var item in FamilyList)
            {
                item.IsFamilyFont = true;
            }
        }

        private void FontFamilyExpand()
        {
            // Toggles the flag and sends this item under the FontFamilyExpand token.
            FontFamilyIsExpanded = !FontFamilyIsExpanded;
            Messenger.Default.Send(this, EvriVio.Client.UIInteraction.MessageToken.FontFamilyExpand);
        }
        /// <summary>
        /// 可以重试安装
        /// </summary>
        public bool CanRetryInstalling
        {
            get
            {
                return _canRetryInstalling;
            }

            set
            {
                _canRetryInstalling = value;
                this.RaisePropertyChanged(() => this.CanRetryInstalling);
            }
        }

        /// <summary>
        /// 重试安装字体
        /// </summary>
        public RelayCommand RetryInstall { get; }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            // Does nothing when there is no source row or after a first full load.
            if (SqlData == null)
                return;
            if (_hasLoadAllData)
                return;
            // The columns image, night_image, download_url and codeid are read without a column
            // check, so the row must have them; the other columns are optional.
            FontImage = Convert.ToString(SqlData["image"]);
            FontNightImage = Convert.ToString(SqlData["night_image"]);
            // The URL is assigned before is_install, so the file name is first derived under the
            // current CanInstall. The CanInstall setter then re-derives it if the column turns
            // direct install off.
            FontDownloadUrl = Convert.ToString(SqlData["download_url"]);
            if (SqlData.Table.Columns.Contains("marketing"))
                Marketing = SqlData["marketing"] == DBNull.Value ? "" : Convert.ToString(SqlData["marketing"]);
            if (SqlData.Table.Columns.Contains("is_3d"))
                Is3d = SqlData["is_3d"] == DBNull.Value ? "" : Convert.ToString(SqlData["is_3d"]);

            // A DBNull codeid becomes an empty string through ToString, which leaves IsGBKFont
            // unchanged.
            CodeId = SqlData["codeid"].ToString();
            // A DBNull is_sell becomes "0", which keeps the cart button hidden.
            if (SqlData.Table.Columns.Contains("is_sell"))
                CanSell = SqlData["is_sell"] == DBNull.Value ? "0" : SqlData["is_sell"].ToString();

            if (SqlData.Table.Columns.Contains("has_info"))
            {
                try
                {
                    // Same rule as FontInfoJust: an empty value leaves HasFontInfo as it is, "1"
                    // means true, any other value false, and a read error sets false.
                    if (!string.IsNullOrEmpty(SqlData["has_info"].ToString()))
                        HasFontInfo = SqlData["has_info"].ToString() == "1" ? true : false;
                }
                catch
                {
                    HasFontInfo = false;
                }
            }
            if (SqlData.Table.Columns.Contains("is_install"))
            {
                // Any value other than "1", DBNull included, turns direct install off.
                CanInstall = SqlData["is_install"].ToString() == "1" ? true : false;}

            if(SqlData.Table.Columns.Contains("sort_name"))
                FontFamilyName= SqlData["sort_name"].ToString();
            // The flag is set even when optional columns were absent, so later calls do not read
            // the row again.
            _hasLoadAllData = true;
        }
        #endregion

        public bool IsCollected
        {
            get { return _isCollected; }
            set
            {
                _isCollected = value;
                this.RaisePropertyChanged(() => this.IsCollected);
            }
        }

        public void AggregationCollectionJust()
        {
            // Both branches set this item's own IsCollected the same way. Family items also
            // refresh each member, and members that are families recurse further.
            if (CurrentFontType == Entity.FontType.FamilyFont)
            {
                IsCollected = AggregationFontContains(FontId);
                foreach (var item in FamilyList)
                {
                    item.AggregationCollectionJust();
                }
            }
            else
                IsCollected = AggregationFontContains(FontId);


        }


        bool _isCollected = false;
        /// <summary>
        /// 收藏命令
        /// </summary>
        public RelayCommand Collect { get; }

        private bool _isShowDropDown = false;
        /// <summary>
        /// 是否展示下拉面板
        /// </summary>
        public bool IsShowDropDown
        {
            get { return _isShowDropDown; }
            set
            {
                // Closing a drop-down that is showing tells the page it is closing. CurrentPage
                // must then be a FontCollectionChangePage, or the cast throws.
                if (_isShowDropDown && !value && CurrentPage != null)
                    ((FontCollectionChangePage)CurrentPage).OnClosePage();
                _isShowDropDown = value;
                this.RaisePropertyChanged(() => this.IsShowDropDown);
            }
        }
        private Page _currentPage = null;
        /// <summary>
        /// 当前显示页
        /// </summary>
        public Page CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                this.RaisePropertyChanged(() => this.CurrentPage);
            }
        }

        bool _isFamilyFontShowDropDown = false;
        public bool IsFamilyFontShowDropDown
        {
            get { return _isFamilyFontShowDropDown; }
            set
            {
                // Same closing rule as IsShowDropDown, for the family drop-down.
                if (_isFamilyFontShowDropDown && !value && CurrentPage != null)
                    ((FontCollectionChangePage)CurrentPage).OnClosePage();
                _isFamilyFontShowDropDown = value;
                this.RaisePropertyChanged(() => this.IsFamilyFontShowDropDown);
            }
        }

        public double FontWidth
        {
            get { return _fontWidth; }
            set
            {
                _fontWidth = value;
                this.RaisePropertyChanged(() => this.FontWidth);
            }
        }

        public void GetFontId()
        {
            // Nothing is done when the id is already known or there is no parsed file to take the
            // MD5 from.
            if (FontId > 0)
                return;
            if (TTF == null)
                return;
            try
            {
                // The local system database is asked first by MD5; the server is contacted only
                // when the local lookup returns 0 or less.
                int fontId = FontLogic.Service.LocalSysDB.SelectFontByMD5(TTF.MD5OfFile);
                if (fontId > 0)
                {
                    FontId = fontId;
                }
                else
                {
                    // The request is a one-element JSON array with the name, English name,
                    // PostScript name, version and MD5.
                    string mssage = Newtonsoft.Json.JsonConvert.SerializeObject(
                   new[]
                   {
                       new
                       {
                           font_name = FontName,
                           en_name=TTF.FontNameEng,
                           ps_name = FontPsName,
                           font_version=TTF.FontVersion,
                           md5 = TTF.MD5OfFile
                       }
                   });
                    string response = Service.FontService.SendLocalFont(mssage);
                    // The response is read as an object with a fonts array, and only the first
                    // entry's font_id is used. A missing key or an empty array leaves FontId
                    // unchanged.
                    var rootObject = Newtonsoft.Json.Linq.JObject.Parse(response);
                    if (rootObject["fonts"] != null)
                    {
                        var fonts = rootObject["fonts"];

                        if (fonts.Count() > 0)
                        {
                            if (fonts[0]["font_id"] != null)
                            {


                                // FontId is set before the local check, so when a row already
                                // exists the method ends with the new id kept.
                                FontId = Convert.ToInt32(fonts[0]["font_id"]);
                                DataTable dt = FontLogic.Service.LocalSysDB.GetData(FontId.ToString());
                                if (dt.Rows.Count > 0)
                                    return;
                                // Otherwise a new row describing this file, marked as not deleted,
                                // is inserted into the local system database.
                                DataRow drlocal = dt.NewRow();
                                drlocal["font_id"] = FontId;
                                drlocal["font_name"] = FontName;
                                drlocal["ps_name"] = FontPsName;
                                drlocal["font_en_name"] = TTF.FontNameEng;
                                drlocal["font_version"] = TTF.FontVersion;
                                drlocal["is_deleted"] = 0;
                                drlocal["font_md5"] = TTF.MD5OfFile;
                                drlocal["font_path"] = TTF.FilePath;
                                dt.Rows.Add(drlocal);
                                FontLogic.Service.LocalSysDB.InsertData(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Database, network and parse failures are all logged here, and FontId keeps
                // whatever value it had when the failure happened.
                EvriVio.FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "获取字体ID错误", "本地字库", EvriVio.FontLogic.Utils.ErrorLevel.Info, "", "");
            }
        }

        #region 我的字库、识别结果及激活状态
        /// <summary>
        /// 识别结果中的字体图片
        /// </summary>
        public string FontImageOCR { get; set; } = "";

        /// <summary>
        /// 是否企业已付费字体，负数为尚未查询
        /// </summary>
        public int IsVipPaidFont { get; set; } = -1;

        /// <summary>
        /// 是否会员字体
        /// </summary>
        [JsonProperty(PropertyName = "is_member")]
        public bool IsMemberFont { get; set; } = false;

        /// <summary>
        /// 用户云端字体的上传状态：0 未上传，1 上传中，2 已上传
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int FontStatus { get; set; } = 0;

        /// <summary>
        /// 字体文件MD5
        /// </summary>
        [JsonProperty(PropertyName = "md5")]
        public string FontMD5OfFile { get; set; } = "";

        /// <summary>
        /// 当前平台是否支持该字体
        /// </summary>
        [JsonProperty(PropertyName = "is_platform_support")]
        public bool IsPlatformSupport { get; set; } = true;

        public bool CanCollect { get; set; } = true;

        private int _isWebActivated = 0;
        /// <summary>
        /// 官网激活状态：1 已激活，0 未激活，-1 不适用
        /// </summary>
        public int IsWebActivated
        {
            get { return _isWebActivated; }
            set
            {
                _isWebActivated = value;
                this.RaisePropertyChanged(() => this.IsWebActivated);
            }
        }

        private bool _isUserCloudExist = false;
        /// <summary>
        /// 用户云端有该字体文件
        /// </summary>
        public bool IsUserCloudExist
        {
            get { return _isUserCloudExist; }
            set
            {
                _isUserCloudExist = value;
                this.RaisePropertyChanged(() => this.IsUserCloudExist);
            }
        }

        private bool _isShowButtonOfDeleteFontFromFontTag = true;
        public bool IsShowButtonOfDeleteFontFromFontTag
        {
            get { return _isShowButtonOfDeleteFontFromFontTag; }
            set
            {
                _isShowButtonOfDeleteFontFromFontTag = value;
                this.RaisePropertyChanged(() => this.IsShowButtonOfDeleteFontFromFontTag);
            }
        }

        private bool _isShowCollectButton = false;
        public bool IsShowCollectButton
        {
            get { return _isShowCollectButton; }
            set
            {
                _isShowCollectButton = value;
                this.RaisePropertyChanged(() => this.IsShowCollectButton);
            }
        }

        private bool _isShowFontInfo = false;
        public bool IsShowFontInfo
        {
            get { return _isShowFontInfo; }
            set
            {
                _isShowFontInfo = value;
                this.RaisePropertyChanged(() => this.IsShowFontInfo);
            }
        }

        private bool _isShowPraiseButton = false;
        public bool IsShowPraiseButton
        {
            get { return _isShowPraiseButton; }
            set
            {
                _isShowPraiseButton = value;
                this.RaisePropertyChanged(() => this.IsShowPraiseButton);
            }
        }

        private int _praiseCount = 0;
        /// <summary>
        /// 点赞数
        /// </summary>
        public int PraiseCount
        {
            get { return _praiseCount; }
            set
            {
                _praiseCount = value;
                this.RaisePropertyChanged(() => this.PraiseCount);
            }
        }

        private bool _isPraised = false;
        /// <summary>
        /// 当前用户已点赞
        /// </summary>
        public bool IsPraised
        {
            get { return _isPraised; }
            set
            {
                _isPraised = value;
                this.RaisePropertyChanged(() => this.IsPraised);
            }
        }

        /// <summary>
        /// 按当前用户的点赞列表设置 IsPraised
        /// </summary>
        public void GetFontPraiseState()
        {
            // Reads FontId at call time, so it must be called again after the id changes.
            IsPraised = FontPlusUser.GetInstance().PraiseFontidList.Contains(FontId);
        }

        /// <summary>
        /// 点赞、取消点赞命令
        /// </summary>
        public RelayCommand Praise { get; }

        /// <summary>
        /// 点赞或取消点赞：上报服务器后改变点赞状态、点赞数与用户的点赞列表
        /// </summary>
        public void FontPraise()
        {
            // Returns before any work when UserLoginJust reports no login.
            if (!MainViewModel.UserLoginJust()) return;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The server call comes first; the local list, the counter and the flag change
                    // only if it returns without throwing, so a failure leaves all three as they
                    // were.
                    if (IsPraised)
                    {
                        // Unpraise passes the id as the second argument and praise as the first;
                        // the other argument is empty.
                        FontService.SetFontPraise("", FontId.ToString());
                        FontPlusUser.GetInstance().PraiseFontidList.Remove(FontId);
                        PraiseCount--;
                    }
                    else
                    {
                        FontService.SetFontPraise(FontId.ToString(), "");
                        FontPlusUser.GetInstance().PraiseFontidList.Add(FontId);
                        PraiseCount++;
                    }
                    // The toggle runs after either branch, and PraiseCount moves by one in the
                    // matching direction, e.g. 12 becomes 13 on praise.
                    IsPraised = !IsPraised;
                }
                catch (Exception e)
                {
                    // WebException failures are not logged.
                    if (!e.GetType().Equals(typeof(WebException)))
                        EvriVio.FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "字体点赞错误", "字体点赞", EvriVio.FontLogic.Utils.ErrorLevel.Info, FontPlusUser.GetInstance().Token, FontId.ToString());
                }
            });
        }

        /// <summary>
        /// 按官网激活列表设置 IsWebActivated
        /// </summary>
        public void GetFontActivateState()
        {
            // Maps list membership to 1 or 0; this method does not produce -1.
            IsWebActivated = FontPlusUser.GetInstance().WebActivateFontList.Contains(FontId) ? 1 : 0;
        }

        /// <summary>
        /// 改变官网激活状态，state 为当前状态：0 未激活则激活，否则取消激活
        /// </summary>
        public void SetFontActivateState(int state)
        {
            try
            {
                // state is the current state: 0 activates, and any other value deactivates.
                // IsWebActivated is not changed here; GetFontActivateState derives it from the
                // list.
                if (state == 0)
                {
                    WebInteractionService.ActivateFonts(FontId.ToString(), "");
                    // The Contains check keeps the id from being added twice; deactivating removes
                    // one occurrence.
                    if (!FontPlusUser.GetInstance().WebActivateFontList.Contains(FontId))
                        FontPlusUser.GetInstance().WebActivateFontList.Add(FontId);
                }
                else
                {
                    WebInteractionService.ActivateFonts("", FontId.ToString());
                    FontPlusUser.GetInstance().WebActivateFontList.Remove(FontId);
                }
            }
            catch (Exception e)
            {
                EvriVio.FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "改变字体激活状态错误", "字体激活", EvriVio.FontLogic.Utils.ErrorLevel.Info, FontPlusUser.GetInstance().Token, FontId.ToString());
            }
        }

        /// <summary>
        /// 从本地字库读取促销种类
        /// </summary>
        public void GetFontMarketing()
        {
            // Ids of 0 or below are skipped, and a DBNull value leaves Marketing untouched, so
            // this can only add flags.
            if (FontId <= 0)
                return;
            try
            {
                DataTable dt = FontLogic.Service.LocalDB.GetFontDataById(FontId);
                if (dt.Rows.Count > 0 && dt.Columns.Contains("marketing") && dt.Rows[0]["marketing"] != DBNull.Value)
                    Marketing = Convert.ToString(dt.Rows[0]["marketing"]);
            }
            catch (Exception e)
            {
                EvriVio.FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "读取字体促销种类错误", "本地字库", EvriVio.FontLogic.Utils.ErrorLevel.Info, "", FontId.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 字体Item
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static LanvaVex Converter(DataRow dr, bool loadAllData)
        {
            // Only the id, name and PS name are read now; the row is kept so LoadData can fill the
            // rest now or later.
            LanvaVex font = new LanvaVex();
            font.SqlData = dr;
            // The fontid, fontname and ps_name columns must exist; a DBNull id becomes 0 and a
            // DBNull PS name becomes empty.
            font.FontId = dr["fontid"] == DBNull.Value ? 0 : Convert.ToInt32(dr["fontid"]);
            font.FontName = Convert.ToString(dr["fontname"]);

            font.FontPsName = dr["ps_name"] == DBNull.Value ? "" : Convert.ToString(dr["ps_name"]);

            // Passing false defers LoadData; Copy loads the family head before copying from it.
            if (loadAllData)
            {
                font.LoadData();
            }
            return font;
        }
        /// <summary>
        /// 字体Item
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static LanvaVex Converter(DataRow dr)
        {

            LanvaVex font = Converter(dr, true);
            return font;
        }

        /// <summary>
        /// 字体Item
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="themeType"></param>
        /// <param name="sizeProportion"></param>
        /// <returns></returns>
        public static LanvaVex Converter(DataRow dr, ThemeType themeType, double sizeProportion)
        {
            LanvaVex bitmapItem = Converter(dr, true);
            // Set after LoadData; it raises the SizeProportion change and sets VipSizeProportion,
            // capped at 30.
            bitmapItem.SizeProportion = sizeProportion;
            return bitmapItem;
        }
    }
    #endregion
}
