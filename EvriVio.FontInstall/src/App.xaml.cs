/*
 * Starts the installer app, replacing each command-line argument in place with its DES-decrypted
 * form and publishing the array through the static Args. Any unhandled exception on the UI thread
 * is logged and ends the app.
 */
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using System;
using System.Linq;
using System.Windows;

namespace EvriVio.Install
{
    public partial class App : Application
    {
        /// <summary>
        /// Starts as an empty array, so readers get no null when the app was built without
        /// arguments.
        /// </summary>
        public static string[] Args { get; set; } = new string[0];

        /// <summary>
        /// Chains to the parameterless constructor first, so the exception handler is attached
        /// before decryption runs.
        /// </summary>
        public App(string[] args) : this()
        {
            for (var i = 0; i < args.Count(); i++)
            {
                args[i] = Encrypt.DecryptDES(args[i]);
            }
            Args = args;
        }

        public App()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LoggerHelper.WriteError("Install Error : " + e.ToString() + " " + e.Exception.Message + "\r\n" + e.Exception.StackTrace + "\r\n" + e.Exception.ToString(), "");
            Application.Current.Shutdown();
            // Marking the exception handled stops WPF from crashing after the shutdown request.
            e.Handled = true;
        }
    }
}
