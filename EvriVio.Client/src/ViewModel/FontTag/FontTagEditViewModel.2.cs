/*
 * Backs the window that creates or renames one of the user's tags. The parameterless and LanvaVex
 * constructors leave _id empty and set create mode; the id/name and SelfFontTag constructors fill
 * _id and set edit mode. In create mode, EditOver rejects a name already in SelfFontTagList, calls
 * FontTagCreate, inserts the new tag at the front of the cache, attaches the font through
 * CollectionAdd if one was given, and broadcasts FontTagCreate. In edit mode it calls FontTagEdit
 * and renames the cached tag. OnWindowClose is invoked on a successful save or on Cancel;
 * validation failures and error replies leave the window open.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View.FontTag;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;

namespace EvriVio.Client.ViewModel.FontTag
{
    /// <summary>
    /// 创建编辑标签窗口
    /// </summary>
    public class FontTagEditViewModel : ViewModelBase
    {
        /// <summary>
        /// 标签名称
        /// </summary>
        private string _fontTagName;

        /// <summary>
        /// Set only by the SelfFontTag constructor; the rename branch writes the new name back into
        /// it, or into the tag with the same id in SelfFontTagList when it is not set.
        /// </summary>
        private SelfFontTag _selfFontTag;

        /// <summary>
        /// Set only by the LanvaVex constructor; when present, a newly created tag gets this font
        /// attached straight away.
        /// </summary>
        private LanvaVex _font;

        /// <summary>
        /// Create mode with no font, so no font is attached after the tag is made.
        /// </summary>
        public FontTagEditViewModel()
        {
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
            TitleName = "创建标签";
        }

        /// <summary>
        /// Create mode; the given font is attached to the tag once it has been created.
        /// </summary>
        public FontTagEditViewModel(LanvaVex font)
        {
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
            TitleName = "创建标签";
            _font = font;
        }

        /// <summary>
        /// An empty id means create and any other value means edit; EditOver branches on this.
        /// </summary>
        private string _id = "";

        /// <summary>
        /// Edit mode without a tag object; after a rename the cached tag is looked up by this id.
        /// </summary>
        public FontTagEditViewModel(string id, string name)
        {
            TitleName = "编辑标签";
            _id = id;
            FontTagName = name;
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
        }

        /// <summary>
        /// Edit mode; the tag's id and name seed the fields, and a rename updates this same object.
        /// </summary>
        public FontTagEditViewModel(SelfFontTag fonttag)
        {
            TitleName = "编辑标签";
            _selfFontTag = fonttag;
            _id = fonttag.FontTagId;
            FontTagName = fonttag.FontTagName;
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
        }

        /// <summary>
        /// 标题名（创建/编辑）
        /// </summary>
        public string TitleName { get; set; }

        /// <summary>
        /// 标签名称
        /// </summary>
        public string FontTagName
        {
            get { return _fontTagName; }
            set
            {
                _fontTagName = value;
                // Raises the change notification for the FontTagName binding on each set.
                RaisePropertyChanged(() => FontTagName);
            }
        }

        /// <summary>
        /// 确定
        /// </summary>
        public RelayCommand Confirm { get; }

        /// <summary>
        /// Runs synchronously on the caller's thread and, unlike the collection dialog, does not
        /// wait for a positive FontId. It updates the cached tag before calling the server.
        /// </summary>
        private void CollectionAdd(SelfFontTag fontTag)
        {
            try
            {
                fontTag.FontIdList.Add(_font.FontId);
                fontTag.HasNew = true;
                // The new tag's single id is sent as the comma-list argument.
                FontTagService.AddFontToSelfFontTag(FontPlusUser.GetInstance().Token, _font.FontId, fontTag.FontTagId);
                LoggerHelper.WriteBehavior(InfoBehavior.SystemUse, "字体标签改变", _font.FontPsName.ToString(), fontTag.FontTagName, _font.FontName);
                _font.IsCollected = true;
            }
            catch (Exception ex)
            {
                if (!(ex.GetType()).Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.Source + ex, "新标签添加字体错误", "字体标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        private void EditOver()
        {
            // Validation rejects only null or empty names; a name of spaces passes.
            if (!Validation())
            {
                TransparentMessageBox.Show("名称不能为空", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            else
            {
                try
                {
                    JsonRoot msg = new JsonRoot();
                    if (string.IsNullOrEmpty(_id))
                    {
                        // The trimmed input is compared exactly with the cached names, so " A "
                        // counts as a duplicate of "A", but the untrimmed FontTagName is what gets
                        // sent.
                        if (FontPlusUser.GetInstance().SelfFontTagList.Exists(f => f.FontTagName == FontTagName.Trim()))
                        {
                            TransparentMessageBox.Show("标签名称重复", TransparentMessageBox.TranparentBoxType.Warn, 2000, App.ActiveWindow);
                            return;
                        }
                        msg = FontTagService.FontTagCreate(FontPlusUser.GetInstance().Token, FontTagName);
                        // errcode 0 is success; any other value shows the server message and keeps
                        // the window open.
                        if (msg.errcode == 0)
                        {
                            // If Data has no "id", nothing is cached or broadcast, but the window
                            // still closes.
                            var jo = JObject.Parse(msg.Data.ToString());
                            if (jo["id"] != null)
                            {
                                SelfFontTag selfFontTag = new SelfFontTag();
                                selfFontTag.FontTagId = jo["id"].ToString();
                                selfFontTag.FontTagName = FontTagName;
                                // The insert is skipped when a tag with this id is already cached,
                                // so the list never holds the same id twice from this path.
                                if (!FontPlusUser.GetInstance().SelfFontTagList.Exists(f => f.FontTagId == selfFontTag.FontTagId))
                                    FontPlusUser.GetInstance().SelfFontTagList.Insert(0, selfFontTag);
                                LoggerHelper.WriteBehavior(InfoBehavior.TagAdd, "标签建立", FontTagName, "", "");
                                if (_font != null)
                                {
                                    // _font is set only by the LanvaVex constructor.
                                    CollectionAdd(selfFontTag);
                                }
                                // The payload is the new tag object that was inserted or matched,
                                // so listeners get its id and name.
                                Messenger.Default.Send<object>(selfFontTag, MessageToken.FontTagCreate);
                            }
                        }
                        else
                        {
                            TransparentMessageBox.Show(msg.message, TransparentMessageBox.TranparentBoxType.Error);
                            return;
                        }
                    }
                    else
                    {
                        // Only the name is sent; the other optional arguments keep their empty
                        // defaults.
                        msg = FontTagService.FontTagEdit(FontPlusUser.GetInstance().Token, FontTagName, _id);
                        if (msg.errcode == 0)
                        {
                            // The tag object passed to the constructor is used first; otherwise
                            // the cached tag with the same id is used, and if none is found only
                            // the server copy is renamed.
                            var editedTag = _selfFontTag ?? FontPlusUser.GetInstance().SelfFontTagList.FirstOrDefault(f => f.FontTagId == _id);
                            if (editedTag != null)
                                editedTag.FontTagName = FontTagName;
                            LoggerHelper.WriteBehavior(InfoBehavior.TagChangeName, "标签编辑", FontTagName, "", "");
                        }
                        else
                        {
                            TransparentMessageBox.Show(msg.message, TransparentMessageBox.TranparentBoxType.Error);
                            return;
                        }
                    }
                    // Reached only after a successful create or edit; the error branches return
                    // early.
                    OnWindowClose?.Invoke();
                }
                catch (Exception ex)
                {
                    // Exceptions whose message contains either interface-error marker show
                    // ex.Source; all others are logged and shown with a generic retry message.
                    if (!ex.Message.Contains("接口返回错误") && !ex.Message.Contains("接口连接错误"))
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签编辑错误", "字体标签");
                        TransparentMessageBox.Show("操作异常，请重试！", TransparentMessageBox.TranparentBoxType.Error);
                    }
                    else
                    {
                        TransparentMessageBox.Show(ex.Source, TransparentMessageBox.TranparentBoxType.Error);
                    }
                }
            }
        }

        private bool Validation()
        {
            return !string.IsNullOrEmpty(FontTagName);
        }

        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand Cancel { get; }

        /// <summary>
        /// The owner sets this to close the window; Cancel and a successful save both invoke it.
        /// </summary>
        public Action OnWindowClose = null;
    }
}
