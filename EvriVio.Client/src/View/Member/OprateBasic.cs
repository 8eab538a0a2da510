/*
 * A COM-visible bridge whose methods forward calls to the MemberPayWindow given to its
 * constructor. When it is built with a WebWindow instead, those forwarding calls do nothing
 * because the pay window reference stays null. SetWebSize reports the screen's scale factor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Controls;
using System.Windows.Threading;
using EvriVio.Client.ViewModel;
using static EvriVio.Client.Service.MainService;
using System.Windows.Ink;
using EvriVio.Client.Entity;


namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// ComVisible(true) exposes the public members of this public class through COM.
    /// </summary>
    [ComVisible(true)]
    public class OprateBasic
    {
        MemberPayWindow instance = null;

        WebWindow webWindow = null;



        public OprateBasic(MemberPayWindow instance)
        {
            this.instance = instance;
        }

        public OprateBasic(WebWindow webWindow)
        {
             this.webWindow = webWindow;
        }



        /// <summary>
        /// Each forwarding method checks for null, because only one of the two constructors sets
        /// the pay window.
        /// </summary>
        public void GoMemberPage()
        {
            if (instance != null)
                instance.GoMemberPage();
        }
        public void MemberPayed()
        {
            if (instance != null)
                instance.MemberPayed();
        }
        /// <summary>
        /// Divides the desktop's horizontal DPI, read through a Graphics object for window handle
        /// zero, by 96; for example, 144 DPI returns 1.5.
        /// </summary>
        public double SetWebSize()
        {

            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            return g.DpiX / 96f;
        }
        public void AgreeMemberAgreement()
        {
            if (instance != null)
                instance.AgreeMemberAgreement();
        }

    }
}
