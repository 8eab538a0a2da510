/*
 * Backs the settings page: it loads stored preferences into bindable flags, and its commands write
 * those flags back to Config as "1" or "0" strings. Changes to the GBK, traditional-font and
 * activate-first options mark the view model dirty, so Dispose sends SettingsChanging once on
 * exit; docking and boot-up changes do not. Boot-up registration is handed to a separate install
 * process through a window message. That message is sent from a background task because it may
 * first wait several seconds for the process to start.
 */
#region

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using System.Threading;
using EvriVio.Client.Service;
#endregion

namespace EvriVio.Client.ViewModel
{
    class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// These defaults last only until Init, called from the constructor, replaces each one with
        /// the stored setting.
        /// </summary>
        private bool _isGBK = true;
        private bool _isChineseTraditionalFont = true;
        private bool _isBootUp = true;
        private bool _isActivateFontFirst = true;//联网优先激活单字体包

        /// <summary>
        /// Set by the GBK, traditional and activate-first handlers and never reset, so toggling an
        /// option back to its first value still counts as a change.
        /// </summary>
        private bool _hasDataRefreshChange = false;


        public SettingsViewModel()
        {
            FileClick = new RelayCommand(OpenFontDir, false);
            Update = new RelayCommand(CheckUpdate, false);
            GbkCheck = new RelayCommand(OnGBKCheck, false);
            Docking = new RelayCommand(OnWindowsDockingChange, false);
            BootUp = new RelayCommand(ChangeBootUp, false);
            ChineseTraditionalCheck = new RelayCommand(OnChineseTraditionalCheck, false);
            ActivateFirst = new RelayCommand(OnActivateFontFirstChange, false);

            // Init runs after the commands exist and raises PropertyChanged for every flag it
            // loads.
            Init();
        }

        public bool IsGBK
        {
            get { return _isGBK; }
            set
            {
                _isGBK = value;
                RaisePropertyChanged(() => IsGBK);
            }
        }

        public bool IsChineseTraditionalFont
        {
            get { return _isChineseTraditionalFont; }
            set
            {
                _isChineseTraditionalFont = value;
                RaisePropertyChanged(() => IsChineseTraditionalFont);
            }
        }

        public string FontFilePath
        {
            get { return LocalTemp.GetFontPath(); }
        }

        public string SoftVersion
        {
            // The Version key is read twice, and a missing key yields "0.0.0".
            get { return AppConfig.GetValue("Version") != null ? AppConfig.GetValue("Version") : "0.0.0"; }
        }

        /// <summary>
        /// Backed by the shared user instance rather than a field; OnWindowsDockingChange
        /// separately persists the value to Config.
        /// </summary>
        public bool WindowsDocking
        {
            set
            {
                FontPlusUser.GetInstance().WindowsDocking = value;
                RaisePropertyChanged(() => WindowsDocking);
            }
            get { return FontPlusUser.GetInstance().WindowsDocking; }
        }

        public bool IsBootUp
        {
            get { return _isBootUp; }
            set
            {
                _isBootUp = value;
                RaisePropertyChanged(() => IsBootUp);
            }
        }

        public bool IsActivateFontFirst
        {
            get { return _isActivateFontFirst; }
            set
            {
                _isActivateFontFirst = value;
                RaisePropertyChanged(() => IsActivateFontFirst);
            }
        }

        public RelayCommand GbkCheck { get; private set; }

        public RelayCommand BootUp { get; private set; }

        public RelayCommand FileClick { get; private set; }

        public RelayCommand Update { get; private set; }

        public RelayCommand Docking { get; private set; }

        public RelayCommand ChineseTraditionalCheck { get; private set; }

        public RelayCommand ActivateFirst { get; private set; }

        private void Init()
        {
            // FontScope and HasChineseTraditional count as on only when exactly "1", but
            // IsShowWebActiveFont counts as on for anything except "0". So a missing value turns
            // GBK off but activate-first on.
            IsGBK = Config.GetInstance().FontScope == "1";
            IsChineseTraditionalFont = Config.GetInstance().HasChineseTraditional == "1";
            IsActivateFontFirst = Config.GetInstance().IsShowWebActiveFont == "0" ? false : true;

            // Boot-up state comes from the registry check on the Update executable beside the
            // application, not from Config.
            if (Register.IsBootUpExist(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe")))
            {
                IsBootUp = true;
            }
            else
            {
                IsBootUp = false;
            }
        }

        public void Dispose()
        {
            // Nothing is sent unless a handler set the dirty flag; the message carries this view
            // model as its content.
            if (_hasDataRefreshChange)
            {
                Messenger.Default.Send<object>(this, MessageToken.SettingsChanging);
            }
        }

        private void OnGBKCheck()
        {
            // Copies the current property value into Config as "1" or "0"; the traditional and
            // docking handlers follow the same pattern.
            if (IsGBK)
            {
                Config.GetInstance().FontScope = "1";
            }
            else
            {
                Config.GetInstance().FontScope = "0";
            }
            this._hasDataRefreshChange = true;
        }

        private void OnChineseTraditionalCheck()
        {
            if (IsChineseTraditionalFont)
            {
                Config.GetInstance().HasChineseTraditional = "1";
            }
            else
            {
                Config.GetInstance().HasChineseTraditional = "0";
            }
            this._hasDataRefreshChange = true;
        }

        private void OpenFontDir()
        {
            try
            {
                // The quotes keep a path containing spaces as one argument; any failure is logged
                // at Common level instead of thrown.
                Process.Start("\"" + LocalTemp.GetFontPath() + "\"");
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "打开字体文件夹失败", "设置页面", ErrorLevel.Common);
            }
        }

        /// <summary>
        /// Static and blocking for up to about three seconds. A true isbootup sends the given path,
        /// and false sends an empty message.
        /// </summary>
        internal static void RegisterToBootup(string path,bool isbootup)
        {
            try
            {
                // When no EvriVio.FontInstall process is found, OpenInstallProcess is called and
                // the process is polled once a second, at most three times, before the message is
                // sent.
                int time = 3;
                if (!ValnoNix.IsProcessRun("EvriVio.FontInstall"))
                {
                    ValnoNix.OpenInstallProcess();
                    do
                    {
                        // If the process appears after the first sleep, time is 2 and the loop
                        // ends; if it never appears, three sleeps pass and the message is still
                        // sent.
                        time--;
                        Thread.Sleep(1000);
                        
                    } while (!(ValnoNix.IsProcessRun("EvriVio.FontInstall")) && time > 0);
                }
                FontReplacer.CopyDataMessageClass msg = new FontReplacer.CopyDataMessageClass();
                msg.CopyDataMessageType = FontReplacer.CopyDataMessageType.RegForceBootUpStartType;
                if (isbootup)
                    msg.Message = path;
                else
                    msg.Message = "";//空字符串代表取消开机自启动。
                // The serialized message gets a fixed prefix and is delivered to the window found
                // by that name.
                FontReplacer.SendMessageByWindowName("EvriVioInstallMainWindow", "@@Founder@@" + JsonConvert.SerializeObject(msg));
            }
            catch(Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString() + "\r\n" + ex.Source.ToString(), "开机自启注册错误", "设置页面", ErrorLevel.Middle);
            }
        }

        private void ChangeBootUp()
        {
            // Runs the registration on the thread pool so its wait does not freeze the UI.
            // IsBootUp is read when the task runs. The task is not awaited, and errors are handled
            // inside RegisterToBootup.
            TaskFactory tf = new TaskFactory();
            Task t = tf.StartNew(() =>
            {
                SettingsViewModel.RegisterToBootup(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe"), IsBootUp); 
            });
        }

        private void CheckUpdate()
        {
            // Shows the update check modally, owned by the active window, so this command returns
            // only after it closes.
            var window = new UpdateCheckWindow();
            window.Owner = App.ActiveWindow;
            window.ShowDialog();
        }

        /// <summary>
        /// 窗口Docking设置变动
        /// </summary>
        private void OnWindowsDockingChange()
        {
            // Only persists the docking flag; it does not set the dirty flag, so no change message
            // follows.
            if (WindowsDocking)
            {
                Config.GetInstance().WindowsDocking = "1";
            }
            else
            {
                Config.GetInstance().WindowsDocking = "0";
            }
            
        }

       //关联单字体变动
        private void OnActivateFontFirstChange()
        {
            // Without a token the user is sent to log in and the frame goes back, leaving the
            // stored preference untouched; the check box, already flipped by the click, is set
            // back to it.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                IsActivateFontFirst = Config.GetInstance().IsShowWebActiveFont == "0" ? false : true;
                LoginViewModel.UserLoginJust(LoginOrigin.Default);
                Messenger.Default.Send(0, MessageToken.FrameGoBack);
            }
            else
            {
                try
                {
                    // With a token, the choice is stored in Config first and then passed to
                    // MainService. An exception from either step is ignored, and the dirty flag is
                    // set regardless.
                    if (IsActivateFontFirst) 
                          Config.GetInstance().IsShowWebActiveFont = "1";
                    else Config.GetInstance().IsShowWebActiveFont = "0";
                    MainService.SetUserSettings(Config.GetInstance().IsShowWebActiveFont);
                }
                catch
                {
                }
                _hasDataRefreshChange = true;
            }
        }



    }
}
