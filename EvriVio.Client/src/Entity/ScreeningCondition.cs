/*
 * Deserialization target for screening data: JSON "tags" fills CategoryList with ScreeningCategory
 * groups, and "show_list" fills TabList. Both start as empty collections, so an absent key leaves
 * them empty rather than null.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows;

namespace EvriVio.Client.Entity
{
    public class ScreeningCondition
    {
        /// <summary>
        /// 标签类别
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public ObservableCollection<ScreeningCategory> CategoryList { get; set; } = new ObservableCollection<ScreeningCategory>();
        /// <summary>
        /// 展示tab
        /// </summary>
        [JsonProperty(PropertyName = "show_list")]
        public ObservableCollection<ScreeningKeyValuePair> TabList { get; set; } = new ObservableCollection<ScreeningKeyValuePair>();
    }
}
