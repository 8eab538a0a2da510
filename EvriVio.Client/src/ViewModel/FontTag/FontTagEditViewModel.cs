/*
 * Backs the dialog that creates or renames a user's font tag. The constructor used sets the mode:
 * with no id it creates a tag, optionally adding a given font to it, and with an id or a
 * SelfFontTag it renames. Confirm runs EditOver, which validates the name and then calls
 * FontTagService. It updates SelfFontTagList or the tag object to match the reply and broadcasts
 * the tag through Messenger. OnWindowClose is invoked only after a successful server reply or by
 * Cancel, so the dialog stays open after an error.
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
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;

namespace EvriVio.Client.ViewModel.FontTag
{
    public class FontTagEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the view to close the window; Cancel and a successful Confirm invoke it.
        /// </summary>
        public Action OnWindowClose = null;
        public FontTagEditViewModel()
        {
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
            TitleName = "创建标签";
        }

        /// <summary>
        /// Create mode that also remembers the font, so EditOver adds it to the new tag.
        /// </summary>
        public FontTagEditViewModel(LanvaVex font)
        {
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
            TitleName = "创建标签";
            _font=font;
        }

        public FontTagEditViewModel(string id,string name)
        {
            TitleName = "编辑标签";
            _id = id;
            // Uses the tag from SelfFontTagList when one has this id. Otherwise it uses a new
            // detached SelfFontTag, so a rename still has an object to update and broadcast.
            _selfFontTag = FontPlusUser.GetInstance().SelfFontTagList.Find(f => f.FontTagId == id) ?? new SelfFontTag { FontTagId = id, FontTagName = name };
            FontTagName = name;
            Confirm = new RelayCommand(EditOver);
            Cancel = new RelayCommand(() => { OnWindowClose?.Invoke(); });
        }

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
        /// An empty id selects create mode in EditOver; only the edit constructors set it.
        /// </summary>
        private string _id = "";

        public string TitleName { get; set; }

        private string _fontTagName;

        private SelfFontTag _selfFontTag;

        public string FontTagName
        {
            get { return _fontTagName; }
            set
            {
                _fontTagName = value;
                RaisePropertyChanged(() => FontTagName);
            }
        }

        public RelayCommand Confirm { get; }

        /// <summary>
        /// Adds the font to the new tag locally, then sends every tag that now holds the font.
        /// EditOver inserts the tag into SelfFontTagList before calling this, so the query includes
        /// it. Example: font already in A plus new tag N sends "A,N". Needs a non-null _font, which
        /// EditOver checks.
        /// </summary>
        private void CollectionAdd(SelfFontTag fontTag)
        {
            try
            {
                //加入标签
                fontTag.FontIdList.Add(_font.FontId);
                fontTag.HasNew = true;

                // addLike 收到的是字体应在的全部标签（同 FontCollectionChangeViewModel），新标签之外的也要带上
                FontTagService.AddFontToSelfFontTag(FontPlusUser.GetInstance().Token, _font.FontId,
                    string.Join(",", FontPlusUser.GetInstance().SelfFontTagList.Where(t => t.FontIdList.Contains(_font.FontId)).Select(t => t.FontTagId)));
                LoggerHelper.WriteBehavior(InfoBehavior.添加本地标签, "字体标签改变", _font.FontPsName.ToString(), fontTag.FontTagName, _font.FontName);
                //更新已收藏情况
                _font.IsCollected = true;
            }
            catch (Exception e)
            {
                // WebExceptions are left unlogged; anything else is logged with the user's token.
                if (!e.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(e.Source + e.ToString(), "新标签添加字体错误", "字体标签", ErrorLevel.一般, FontPlusUser.GetInstance().Token);
            }
        }

        private LanvaVex _font;

        /// <summary>
        /// Runs validation, then the create or rename branch. The branches return early on a
        /// duplicate name or a nonzero errcode so the dialog stays open.
        /// </summary>
        private void EditOver()
        {
            if (!Validation())
            {
                TransparentMessageBox.Show("标签格式错误", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            else
            {
                try
                {
                    JsonRoot jr = new JsonRoot();
                    if (string.IsNullOrEmpty(_id))
                    {
                        // Duplicate names are checked only when creating, by exact and
                        // case-sensitive comparison of the trimmed input with stored names.
                        if (FontPlusUser.GetInstance().SelfFontTagList.Exists(f => f.FontTagName == FontTagName.Trim()))
                        {
                            TransparentMessageBox.Show("已存在该分类标签", TransparentMessageBox.TranparentBoxType.Warn, 2000, App.ActiveWindow);
                            return;
                        }
                        
                        // The name is sent to the server and stored in the new tag untrimmed; only
                        // the checks use the trimmed form.
                        jr = FontTagService.FontTagCreate(FontPlusUser.GetInstance().Token, FontTagName);
                        if (jr.errcode == 0)
                        {
                            // Data is parsed as a JSON object; if it has no "id" key nothing is
                            // added or broadcast, but the window still closes.
                            var data = Newtonsoft.Json.Linq.JObject.Parse(jr.Data.ToString());

                            if (data["id"] != null)
                            {
                                var st = new SelfFontTag { FontTagId = data["id"].ToString(), FontTagName = FontTagName };
                                // The id check avoids a second entry if the tag is already listed.
                                // Insert at index 1 places the new tag second, and on an empty
                                // list it throws into the generic error path.
                                if (!FontPlusUser.GetInstance().SelfFontTagList.Exists(f => f.FontTagId == st.FontTagId))
                                    FontPlusUser.GetInstance().SelfFontTagList.Insert(1, st);
                                LoggerHelper.WriteBehavior(InfoBehavior.新建本地标签, "标签建立", FontTagName);
                                if (_font != null)
                                {
                                    CollectionAdd(st);
                                }
                                // Broadcast after the list and the font's membership are updated,
                                // so listeners see the final state.
                                Messenger.Default.Send<object>(st, MessageToken.FontTagCreate);
                            }
                        }
                        else
                        {
                            TransparentMessageBox.Show(jr.message, TransparentMessageBox.TranparentBoxType.Error);
                            return;
                        }
                    }
                    else
                    {
                        jr = FontTagService.FontTagEdit(FontPlusUser.GetInstance().Token, FontTagName, _id);
                        if (jr.errcode == 0)
                        {
                            // The local name changes only after errcode 0, so a rejected rename
                            // leaves the old name in place.
                            _selfFontTag.FontTagName = FontTagName;
                            Messenger.Default.Send<object>(_selfFontTag, MessageToken.FontTagEdit);
                            LoggerHelper.WriteBehavior(InfoBehavior.本地编辑标签, "标签编辑", _selfFontTag.FontTagName);
                        }
                        else
                        {
                            TransparentMessageBox.Show(jr.message, TransparentMessageBox.TranparentBoxType.Error);
                            return;
                        }
                    }
                    OnWindowClose?.Invoke();
                }
                catch (Exception e)
                {
                    // Exceptions whose message holds either service-error marker show their
                    // Source; all others are logged and a generic retry message is shown.
                    if (!e.Message.Contains("接口返回错误") && !e.Message.Contains("接口连接错误"))
                    {
                        LoggerHelper.WriteError(e.ToString(), "标签编辑错误", "字体标签", ErrorLevel.一般);
                        TransparentMessageBox.Show("操作异常，请重试！", TransparentMessageBox.TranparentBoxType.Error);
                    }
                    else
                    {
                        TransparentMessageBox.Show(e.Source, TransparentMessageBox.TranparentBoxType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Passes only when the name has at least one non-whitespace character; "   " fails.
        /// </summary>
        private bool Validation()
        {
            if (string.IsNullOrEmpty(FontTagName) || string.IsNullOrEmpty(FontTagName.Trim()))
                return false;
            return true;
        }

        public RelayCommand Cancel { get; }
    }
}
