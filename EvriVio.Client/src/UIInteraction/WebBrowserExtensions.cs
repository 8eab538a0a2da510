/*
 * Uses reflection to set Silent on the COM browser held in the WebBrowser's private
 * _axIWebBrowser2 field, which hides or shows script error dialogs. It returns without effect when
 * the field or its value is missing.
 */
using System.Reflection;
using System.Windows.Controls;

namespace EvriVio.Client.UIInteraction
{
    public static class WebBrowserExtensions
    {
        public static void SuppressScriptErrors(this WebBrowser webBrowser, bool hide)
        {
            var fiComWebBrowser = typeof (WebBrowser).GetField("_axIWebBrowser2",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            var objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
            if (objComWebBrowser == null) return;
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser,
                new object[] {hide});
        }
    }
}
