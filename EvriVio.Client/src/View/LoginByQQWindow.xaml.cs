/*
 * Window that hosts a web page in a WebWindow and, after each page load, parses the body HTML for
 * an attribute on the body element named by Parameter. When that attribute holds a non-empty
 * string, the window hides, passes the string to OnHasJsonStr and closes. Navigation starts on
 * Loaded with the URL chosen by the constructor, and closing clears the browser's authentication
 * cache.
 */
using EvriVio.Client.Controls;
using mshtml;
using NSoup;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;

namespace EvriVio.Client.View
{
    /// <summary>
    /// LoginByQQWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginByQQWindow : Window
    {
        /// <summary>
        /// Name of the body attribute to read; the parameterless constructor sets it to
        /// PersonLoginData.
        /// </summary>
        public string Parameter { get; set; } = "";
        /// <summary>
        /// 网页视图内部容器
        /// </summary>
        private WebWindow _web;
        private string _url = "";


        /// <summary>
        /// 有返回个人用户信息JSON字符串
        /// </summary>
        public Action<String> OnHasJsonStr = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginByQQWindow()
        {
            InitializeComponent();
            Parameter = "PersonLoginData";
            // The web view is placed in webGrid and its load handler is attached before
            // Window_Loaded starts any navigation.
            _web = new WebWindow(webGrid);
            _web.WebBrowser.LoadCompleted += webBrowser_LoadCompleted;
            _url = "https://account.example/index.php/ThirdBind/thirdLogin/type/qq/platform/ziku/register_type/pc/source_type/fontclient";
        }

        public LoginByQQWindow(string url,string parameter)
        {
            InitializeComponent();
            Parameter = parameter;
            _web = new WebWindow(webGrid);
            _web.WebBrowser.LoadCompleted += webBrowser_LoadCompleted;
            _url = url;
        }

        #region 逻辑协作处理
        /// <summary>
        /// 网页加载完成获取想要的内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            //获取网页内容

            var content = (_web.WebBrowser.Document as HTMLDocument).body.outerHTML;
            // Uses innerHTML when outerHTML comes back empty.
            if (string.IsNullOrEmpty(content))
            {
                content = (_web.WebBrowser.Document as HTMLDocument).body.innerHTML;
            }

            var doc = NSoupClient.Parse(content);
            var jsonStr = doc.Body.Attributes[Parameter];
            // A page without the attribute leaves the window open, so each later navigation is
            // checked again.
            if (!string.IsNullOrEmpty(jsonStr))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The window is hidden before the callback runs, and it closes only after the
                    // callback returns.
                    this.Hide();
                    _web.Hide();

                    OnHasJsonStr?.Invoke(jsonStr);

                    this.Close();
                }));
            }
        }

        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// 关闭时，删除缓存的网页内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If no page was ever loaded there is no document whose cache needs clearing.
            if (_web.WebBrowser.Document == null) return;
            var doc = (HTMLDocument)_web.WebBrowser.Document;

            doc.execCommand("ClearAuthenticationCache", false, null);
        }

        /// <summary>
        /// 隐藏窗口
        /// </summary>
        public void HideWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Hide();
            }));
        }
        #endregion


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty URL means the browser never navigates.
            if (!string.IsNullOrEmpty(_url))
                _web.WebBrowser.Navigate(_url);
        }
    }
}
