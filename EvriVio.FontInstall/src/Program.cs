/*
 * Entry point: runs the WPF app with the encrypted arguments, or exits with code 9997 when none
 * are given.
 */
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using System;
using System.Linq;

namespace EvriVio.Install
{
    internal class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Count() > 0)
            {
                var app = new App(args);
                // Loads the App.xaml definitions before Run, because the app is created by hand.
                app.InitializeComponent();
                app.Run();
            }
            else
            {
                Environment.Exit(9997);
            }
        }
    }
}
