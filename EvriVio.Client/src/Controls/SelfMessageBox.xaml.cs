/*
 * Modal message box whose result is Yes, No or Cancel. The static Show overloads all lead into
 * ShowBox, which builds the window on the UI thread, opens it with ShowDialog and then reads back
 * _result. _result starts as Cancel and only the two click handlers change it, so closing the
 * window any other way gives Cancel. The bool? overloads turn Yes into true and anything else into
 * false.
 */
using System;
using System.Windows;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// SelfMessageBox.xaml 的交互逻辑
    /// 模态消息框：右侧按钮为“是”，左侧按钮为“否”，直接关闭为“取消”
    /// </summary>
    public partial class SelfMessageBox : Window
    {
        /// <summary>
        /// Only Nomal and ReverseYesOrNo change the constructor's layout; YesAndNo and YesNoCancel
        /// set up the same buttons.
        /// </summary>
        public enum MessageBoxType
        {
            //仅确定按钮
            Nomal,
            //是、否
            YesAndNo,
            //是、否，回车默认为否
            ReverseYesOrNo,
            //是、否，关闭为取消
            YesNoCancel
        }

        /// <summary>
        /// 点击结果，未点击按钮关闭时为Cancel
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.Cancel;

        public SelfMessageBox(string message, string subMessage, string noText, string yesText, MessageBoxType type)
        {
            InitializeComponent();
            messageText.Text = message;
            subText.Text = subMessage;
            subText.Visibility = string.IsNullOrEmpty(subMessage) ? Visibility.Collapsed : Visibility.Visible;
            noBt.Content = noText;
            yesBt.Content = yesText;
            noBt.Visibility = type == MessageBoxType.Nomal ? Visibility.Collapsed : Visibility.Visible;
            // ReverseYesOrNo makes the No button the default, so pressing Enter answers No; every
            // other type leaves Yes as the default button.
            noBt.IsDefault = type == MessageBoxType.ReverseYesOrNo;
            yesBt.IsDefault = !noBt.IsDefault;
        }

        public static bool? Show(string message, MessageBoxType type)
        {
            return Show(message, "", type);
        }

        public static bool? Show(string message, string subMessage, MessageBoxType type)
        {
            // Returns true only when Yes was clicked; No and Cancel both give false, so these
            // overloads never return null.
            return ShowBox(message, subMessage, "取消", "确定", type, App.ActiveWindow) == MessageBoxResult.Yes;
        }

        public static bool? Show(string message, MessageBoxType type, string noText, string yesText)
        {
            return Show(message, type, noText, yesText, App.ActiveWindow);
        }

        public static bool? Show(string message, MessageBoxType type, string noText, string yesText, Window owner)
        {
            return ShowBox(message, "", noText, yesText, type, owner) == MessageBoxResult.Yes;
        }

        public static MessageBoxResult Show(string message, string subMessage, string noText, string yesText, MessageBoxType type)
        {
            return ShowBox(message, subMessage, noText, yesText, type, App.ActiveWindow);
        }

        /// <summary>
        /// 在界面线程上显示模态框
        /// </summary>
        private static MessageBoxResult ShowBox(string message, string subMessage, string noText, string yesText, MessageBoxType type, Window owner)
        {
            // Dispatcher.Invoke runs synchronously, so a caller on a background thread waits until
            // the box closes. The owner is attached only while that window is visible; otherwise
            // the box opens without an owner.
            return Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
            {
                SelfMessageBox box = new SelfMessageBox(message, subMessage, noText, yesText, type);
                if (owner != null && owner.IsVisible)
                    box.Owner = owner;
                box.ShowDialog();
                return box._result;
            }));
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            Close();
        }
    }
}
