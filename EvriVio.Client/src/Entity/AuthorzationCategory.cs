/*
 * Authorization category read from ShoppingService JSON together with its brand list.
 * GetCategories replaces the shared AuthorzationList on FontPlusUser, while GetBrandData replaces
 * the brand list of one instance. Both log failures and swallow them instead of throwing.
 */
using EvriVio.Client.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 授权类别及其品牌，数据来自 ShoppingService
    /// </summary>
    public class AuthorzationCategory : ViewModelBase
    {
        [JsonProperty(PropertyName = "id")]
        public int AuthorzationID { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string AuthorzationName { get; set; } = "";

        [JsonProperty(PropertyName = "image")]
        public string AuthorzationImageUrl { get; set; } = "";

        [JsonProperty(PropertyName = "brands")]
        public List<AuthorzationBrand> BrandList { get; set; } = new List<AuthorzationBrand>();

        private BitmapImage _coverImage;
        [JsonIgnore]
        public BitmapImage CoverImage
        {
            get { return _coverImage; }
            set
            {
                _coverImage = value;
                this.RaisePropertyChanged(() => CoverImage);
            }
        }

        /// <summary>
        /// 取授权类别到 FontPlusUser.AuthorzationList，message 为取到的类别数；出错时返回false
        /// </summary>
        public static bool GetCategories(ref int message)
        {
            try
            {
                // A null deserialization result becomes an empty list, so this never stores null
                // into AuthorzationList, and message can be 0 even on success.
                List<AuthorzationCategory> list = JsonConvert.DeserializeObject<List<AuthorzationCategory>>(ShoppingService.GetAuthorzationData());
                FontPlusUser.GetInstance().AuthorzationList = list ?? new List<AuthorzationCategory>();
                message = FontPlusUser.GetInstance().AuthorzationList.Count;
                return true;
            }
            catch (Exception e)
            {
                // On failure both message and the previous AuthorzationList stay as they were, and
                // the caller only sees false.
                LoggerHelper.WriteError(e.ToString(), "获取授权类别错误", "购物车", ErrorLevel.Info, FontPlusUser.GetInstance().Token);
                return false;
            }
        }

        /// <summary>
        /// 取该授权类别的品牌
        /// </summary>
        public void GetBrandData(int authID)
        {
            try
            {
                // The brands are fetched for the authID argument, not for this instance's
                // AuthorzationID. If the request or the parse throws, the existing BrandList is
                // kept.
                BrandList = JsonConvert.DeserializeObject<List<AuthorzationBrand>>(ShoppingService.GetAuthorzationBrandData(authID)) ?? new List<AuthorzationBrand>();
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "获取授权品牌错误", "购物车", ErrorLevel.Info, FontPlusUser.GetInstance().Token);
            }
        }
    }
}
