/*
 * A user's font tag, filled from the server's id, name, is_default and fonts fields, with its
 * display state kept alongside. FontIdList holds the tag's font IDs, while FontList and
 * FontTempList hold the font objects being shown and those waiting for paging. DeleteFont and
 * SelfFontTagDel call FontTagService with the user's token. They update local state only after
 * that call returns, and then announce the change through Messenger.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 用户的字体标签。IsDefault："0"/"1" 服务器上的标签，"998"/"9998" 最近常用，"9999" 本地字体，"10000" 全部
    /// </summary>
    public class SelfFontTag : ViewModelBase
    {
        /// <summary>
        /// 标签号
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string FontTagId { get; set; } = "";

        private string _fontTagName = "";
        /// <summary>
        /// 标签名称
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string FontTagName
        {
            get { return _fontTagName; }
            set
            {
                _fontTagName = value;
                this.RaisePropertyChanged(() => FontTagName);
            }
        }

        /// <summary>
        /// 标签种类
        /// </summary>
        [JsonProperty(PropertyName = "is_default")]
        public string IsDefault { get; set; } = "0";

        /// <summary>
        /// 标签内的字体ID
        /// </summary>
        [JsonProperty(PropertyName = "fonts")]
        public List<int> FontIdList { get; set; } = new List<int>();

        /// <summary>
        /// 可否编辑、删除及删除其中的字体
        /// </summary>
        public bool CanSetting { get; set; } = true;

        /// <summary>
        /// 标签内的字体有变化，需重新加载
        /// </summary>
        public bool HasNew { get; set; } = true;

        private bool _isShow = true;
        public bool IsShow
        {
            get { return _isShow; }
            set
            {
                _isShow = value;
                this.RaisePropertyChanged(() => IsShow);
            }
        }

        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                this.RaisePropertyChanged(() => IsExpanded);
            }
        }

        private bool _isChecked = false;
        /// <summary>
        /// 选中状态，改变时通知 OnTagChecked
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                this.RaisePropertyChanged(() => IsChecked);
                // OnTagChecked fires after the change notification on every set, even when the
                // value does not change, and receives the new value.
                OnTagChecked?.Invoke(value);
            }
        }

        public event Action<bool> OnTagChecked;

        /// <summary>
        /// 显示中的字体
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<LanvaVex> FontList { get { return _fontList ?? (_fontList = new ObservableCollection<LanvaVex>()); } }
        // 字体集合在首次使用时才创建（LanvaVex 带有WPF字段）
        private ObservableCollection<LanvaVex> _fontList;

        /// <summary>
        /// 待分页显示的字体
        /// </summary>
        [JsonIgnore]
        public List<LanvaVex> FontTempList { get { return _fontTempList ?? (_fontTempList = new List<LanvaVex>()); } set { _fontTempList = value; } }
        private List<LanvaVex> _fontTempList;

        public int CurrentPage { get; set; } = 0;
        public int PageCount { get; set; } = 20;
        public int TotalPage { get; set; } = 0;

        /// <summary>
        /// 从标签中删除字体
        /// </summary>
        public void DeleteFont(LanvaVex font)
        {
            try
            {
                // The server call comes first; if it throws, nothing local changes and the error
                // is logged. Remove drops only the first matching ID and the matching font object.
                // Listeners on ChangeFontCollected then receive the font ID as an int.
                FontTagService.DeleteFontFromSelfFontTag(FontPlusUser.GetInstance().Token, font.FontId, FontTagId);
                FontIdList.Remove(font.FontId);
                FontList.Remove(font);
                Messenger.Default.Send<int>(font.FontId, MessageToken.ChangeFontCollected);
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "删除标签内字体错误", "字体标签", ErrorLevel.Info, FontPlusUser.GetInstance().Token, FontTagId);
            }
        }

        /// <summary>
        /// 删除标签，确认后从服务器和缓存中删除，成功时返回true
        /// </summary>
        public bool SelfFontTagDel()
        {
            // Show returns true only for Yes, so both No and closing the box return false without
            // touching the server.
            if (SelfMessageBox.Show("确定删除标签“" + FontTagName + "”吗？", SelfMessageBox.MessageBoxType.YesAndNo) != true)
                return false;
            try
            {
                FontTagService.FontTagDelete(FontPlusUser.GetInstance().Token, FontTagId);
                // Removes every tag in the shared list that has this ID, not just this instance,
                // then broadcasts the ID as a string on FontTagDel.
                FontPlusUser.GetInstance().SelfFontTagList.RemoveAll(t => t.FontTagId == FontTagId);
                Messenger.Default.Send<string>(FontTagId, MessageToken.FontTagDel);
                return true;
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "删除标签错误", "字体标签", ErrorLevel.Info, FontPlusUser.GetInstance().Token, FontTagId);
                return false;
            }
        }
    }
}
