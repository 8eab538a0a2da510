/*
 * Backs the settings page with the GBK font scope, start-at-boot, window docking, font folder and
 * version values. The constructor binds each command to a handler and then calls Init to load the
 * stored state. The GBK and docking handlers store the current flag in Config as "1" or "0". Boot
 * registration runs on a background task that hands the updater path to the install process by
 * window message. Dispose sends a cloud font refresh only if the GBK handler ran.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace EvriVio.Client.ViewModel
{
    class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel()
        {
            FileClick=new RelayCommand(this.OpenFontDir);
            Update = new RelayCommand(CheckUpdate);
            GbkCheck = new RelayCommand(OnGBKCheck);
            Docking = new RelayCommand(OnWindowsDockingChange);
            BootUp = new RelayCommand(this.ChangeBootUp);
            Init();
        }
        /// <summary>
        /// Starts false; Init sets it true only when the stored scope is "1".
        /// </summary>
        private bool _isGBK = false;
        public bool IsGBK
        {
            get { return _isGBK; }
            set { _isGBK = value; this.RaisePropertyChanged(() => IsGBK); }
        }
        public string FontFilePath
        {
            get { return LocalTemp.GetFontPath(); }
        }
        public string SoftVersion
        {
            // Falls back to "0.0.0" when the config has no Version entry.
            get { return AppConfig.GetValue("Version")!=null ? AppConfig.GetValue("Version") : "0.0.0"; }
        }
        public bool WindowsDocking
        {
            get { return FontPlusUser.GetInstance().WindowsDocking;}
            set { FontPlusUser.GetInstance().WindowsDocking = value; this.RaisePropertyChanged(() => WindowsDocking); }
        }
        /// <summary>
        /// The initial true is always overwritten by Init, which checks whether the updater is
        /// registered for boot.
        /// </summary>
        private bool _isBootUp=true;
        public bool IsBootUp
        {
            get { return _isBootUp; }
            set { _isBootUp = value; this.RaisePropertyChanged(() => IsBootUp); }
        }
        public RelayCommand GbkCheck { get; private set; }
        public RelayCommand BootUp { get; private set; }
        public RelayCommand FileClick { get; private set; }
        public RelayCommand Update { get; private set; }
        public RelayCommand Docking { get; private set; }

        private void Init(){
            // Any scope value other than "1" leaves IsGBK false.
            if (Config.GetInstance().FontScope == "1")
            {
                IsGBK = true;
            }
            if (Register.IsBootUpExist(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe")))
            {
                IsBootUp = true;
            }
            else {
                IsBootUp = false;
            }
        }
        /// <summary>
        /// Set by any run of the GBK handler, even if the flag ends where it started, so Dispose
        /// may refresh when nothing really changed.
        /// </summary>
        private bool _hasGBKChange = false;
        public void Dispose()
        {
            //发送消息去刷新云端字体栏目
            if (_hasGBKChange)
            {
                Messenger.Default.Send<object>(this, MessageToken.CloudFontRefresh);
            }
        }
        private void OnGBKCheck() {
            if (IsGBK)
            {
                Config.GetInstance().FontScope="1";
            }
            else {
                Config.GetInstance().FontScope="0";
            }
            _hasGBKChange = true;
        }
        private void OpenFontDir() {
            try
            {
                // The path is wrapped in quotes so a folder path containing spaces reaches the
                // shell as one argument.
                System.Diagnostics.Process.Start("\"" + LocalTemp.GetFontPath() + "\"");
            }
            catch(Exception ex){
                LoggerHelper.WriteError(ex.ToString(), "打开字体文件夹失败",
                    "设置页面", ErrorLevel.Common, "", "");
            }
        }
        /// <summary>
        /// 设置或取消开机自启动
        /// </summary>
        internal static void RegisterToBootup(string path, bool isbootup)
        {
            try
            {
                // Retry budget: after starting the install process it waits up to three one-second
                // sleeps (3→2→1→0), stopping early once the process is seen.
                int capaticty = 3;
                if (!FounderFile.IsProcessRun("EvriVio.FontInstall"))
                {
                    FounderFile.OpenInstallProcess();
                    do
                    {
                        capaticty--;
                        System.Threading.Thread.Sleep(1000);
                    } while (!FounderFile.IsProcessRun("EvriVio.FontInstall") && capaticty > 0);
                }
                var msg = new FontReplacer.CopyDataMessageClass();
                // An empty message asks for the boot entry to be removed, and the updater path
                // asks for it to be set.
                msg.CopyDataMessageType = FontReplacer.CopyDataMessageType.InstallRegist;
                if (isbootup)
                    msg.Message = path;
                else
                    msg.Message = "";
                // The payload is the "@@Founder@@" prefix plus the JSON message, sent by window
                // name; the send is tried even if the process never appeared.
                FontReplacer.SendMessageByWindowName("EvriVioInstallMainWindow", "@@Founder@@" + JsonConvert.SerializeObject(msg));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString() + "\r\n" + ex.Source.ToString(), "开机自启注册错误",
               "设置页面", ErrorLevel.Serious, "", "");
            }
        }
        private void ChangeBootUp()
        {

            // Runs off the UI thread because the registration can sleep for up to three seconds.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                RegisterToBootup(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe"),
                    IsBootUp);
            });
        }
        private void CheckUpdate() {
            var w = new View.UpdateCheckWindow();
            // Shown modally over the active window.
            w.Owner = App.ActiveWindow;
            w.ShowDialog();
        }
        private void OnWindowsDockingChange() {
            // The flag itself lives on the user object; this only saves it to Config.
            if (WindowsDocking) {
                Config.GetInstance().WindowsDocking = "1";
            }else {
                Config.GetInstance().WindowsDocking = "0";
            }
        }
    }
}
