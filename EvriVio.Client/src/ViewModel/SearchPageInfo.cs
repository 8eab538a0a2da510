/*
 * Holds the search page's state while a details page is shown: the last page, a browsing message
 * and the search mode.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Windows;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Windows.Controls;
using WpfAnimatedGif;
using NSoup;
using NSoup.Nodes;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 用于保存搜索页信息，以便从详情页返回时被搜索页获取到
    /// </summary>
    public class SearchPageInfo
    {
        public String LastPage { get; set; }
        //保存浏览时查看详情这类信息
        public String Msg { get; set; }
        /// <summary>
        /// A new instance starts in Default mode until a caller sets another mode.
        /// </summary>
        public SearchPageMode SearchMode { get; set; } = SearchPageMode.Default;

    }
}
