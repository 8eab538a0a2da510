/*
 * Runs a web login inside an embedded browser and passes the JSON it returns to the caller. The
 * constructor wraps webGrid in a WebWindow and hooks its LoadCompleted event. Window_Loaded
 * navigates to the stored URL. After each page load the body HTML is parsed with NSoup and the
 * body attribute named by Parameter is read. The first non-empty value hides the window, is handed
 * to OnHasJsonStr, and closes the window. Closing clears the browser's authentication cache, so
 * the next login starts without saved credentials.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Properties;
using GalaSoft.MvvmLight.Messaging;
using mshtml;
using NSoup;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EvriVio.Client.View
{
    /// <summary>
    /// LoginByQQWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginByQQWindow : Window
    {

        //字段
        WebWindow _web;

        /// <summary>
        /// 
        /// </summary>
        public LoginByQQWindow()
        {
            InitializeComponent();
            // The default attribute name that webBrowser_LoadCompleted looks up on the returned
            // page's body.
            Parameter = "PersonLoginData";
            _web = new WebWindow(webGrid);
            _web.WebBrowser.LoadCompleted += webBrowser_LoadCompleted;
            // Only stored here, because navigation waits until Window_Loaded.
            _url = "https://auth.example/index.php/ThirdBind/thirdLogin/type/qq/platform/ziku/register_type/pc/source_type/client";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameter"></param>
        public LoginByQQWindow(string url, string parameter)
        {
            InitializeComponent();
            Parameter = parameter;
            _web = new WebWindow(webGrid);
            _web.WebBrowser.LoadCompleted += webBrowser_LoadCompleted;
            _url = url;

        }

        /// <summary>
        /// 返回数据的属性节点
        /// </summary>
        public string Parameter { get; set; } = "";

        /// <summary>
        /// 登录网址
        /// </summary>
        private string _url = "";

        /// <summary>
        /// 完成
        /// </summary>
        public Action<string> OnHasJsonStr = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // outerHTML is read first, and innerHTML is used when it comes back null or empty.
            string reshtml = ((HTMLDocument)_web.WebBrowser.Document).body.outerHTML;

            if (string.IsNullOrEmpty(reshtml))
            {
                reshtml = ((HTMLDocument)_web.WebBrowser.Document).body.innerHTML;
            }

            //解析返回数据
            NSoup.Nodes.Document doc = NSoupClient.Parse(reshtml);
            // Parameter names the body attribute that carries the result, so callers of the
            // two-argument constructor choose which attribute holds their data.
            string jsonStr = doc.Body.Attributes[Parameter];

            // A page without the attribute leaves the window open, so every redirect in the flow
            // is checked until one carries the data.
            if (!string.IsNullOrEmpty(jsonStr))
            {
                // Invoke marshals the work onto the window's UI thread. The window and browser are
                // hidden before the callback runs, and Close comes after it, so the callback runs
                // while this window still exists.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Hide();

                    _web.Hide();

                    // The callback is optional, and without it the window just closes.
                    if (OnHasJsonStr != null)
                        OnHasJsonStr(jsonStr);

                    Close();

                }));


            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //清理缓存
            if (_web.WebBrowser.Document == null)
                return;

            // ClearAuthenticationCache clears the credentials the browser cached for this session.
            // A null Document means nothing was loaded, so there is nothing to clear.
            HTMLDocument doc = (HTMLDocument)_web.WebBrowser.Document;
            ((DispHTMLDocument)doc).execCommand("ClearAuthenticationCache", false, null);

        }

        /// <summary>
        /// 隐藏窗体
        /// </summary>
        public void HideWindow()
        {
            // Routed through the Dispatcher so code on other threads can call it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Hide();
            }));

        }

        /// <summary>
        /// 初始化化访问数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty URL leaves the browser blank, and the window waits for a manual close.
            if (!string.IsNullOrEmpty(_url))
                _web.WebBrowser.Navigate(_url);
        }

    }
}
