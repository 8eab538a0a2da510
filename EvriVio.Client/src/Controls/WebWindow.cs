/*
 * Creates a WebBrowser, adds it to the given grid and sets an OprateBasic built around this
 * wrapper as its ObjectForScripting, which page script reaches through window.external. Hide
 * collapses the browser but leaves it in the grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// 网页视图：把一个WebBrowser放入宿主Grid中
    /// </summary>
    public class WebWindow
    {
        /// <summary>
        /// 网页浏览控件
        /// </summary>
        public WebBrowser WebBrowser { get; private set; }

        public WebWindow(Grid host)
        {
            WebBrowser = new WebBrowser();
            host.Children.Add(WebBrowser);
            WebBrowser.ObjectForScripting = new View.Member.OprateBasic(this);
        }

        /// <summary>
        /// 隐藏网页
        /// </summary>
        public void Hide()
        {
            WebBrowser.Visibility = Visibility.Collapsed;
        }
    }
}
