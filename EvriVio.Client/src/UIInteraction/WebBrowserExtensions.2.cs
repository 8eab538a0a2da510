/*
 * Connects a WPF WebBrowser page with host code. JavaScriptHelper is COM-visible so an instance
 * can serve as the browser's scripting object; each of its public methods forwards to a delegate
 * or event the host assigns. The extension method silences script error dialogs by reaching the
 * native browser through reflection.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using EvriVio.FontLogic.Utils;

namespace EvriVio.Client.UIInteraction
{
    [ComVisibleAttribute(true)]
    public class JavaScriptHelper
    {
        //监听的函数
        public Action<string> Share = null;
        public Action Release = null;

        public delegate String ConcernInit(string id);
        public event ConcernInit ConcertState = null;

        public delegate String ConcernStateChange(string id);
        public event ConcernStateChange ConcernChanged = null;




        public JavaScriptHelper()
        { }

        /// <summary>
        /// Returns the ConcernChanged handler's result, or null when no handler is attached.
        /// </summary>
        public string ConcernChanging(string msg)
        {
            if (ConcernChanged != null)
                return ConcernChanged(msg);
            return null;

        }

        public void AggregationSharing(string id)
        {
            if (Share != null)
                Share(id);

        }

        public void AggregationRelease()
        {
            if (Release != null)
                Release();

        }

        public string GetConcernState(string id)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var _ConcertState = this.ConcertState;
            if (_ConcertState != null) //对ConcertState进行此的检查
            {
                string flag = _ConcertState(id);
                return flag;
            }
            else
                return null;
        }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Reads the private _axIWebBrowser2 field of the WPF WebBrowser and sets the native
        /// browser's Silent property. It returns quietly if the field or its COM object is missing.
        /// </summary>
        public static void SuppressScriptErrors(this WebBrowser webBrowser, bool hide)
        {
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;

            object objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
            if (objComWebBrowser == null) return;

            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }
    }
}
