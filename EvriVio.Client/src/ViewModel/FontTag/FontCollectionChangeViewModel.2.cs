/*
 * Backs a dialog where the user ticks which of their own tags a font belongs to. FontCollected
 * fills CollectList from the cached SelfFontTagList and saves each tag's starting checked state in
 * _baseList, keyed by tag id. Confirm compares the ticks with that snapshot, updates the cached
 * tag lists right away, then sends the full set of checked tag ids to the server on a background
 * task. Revoke restores the snapshot. FontCollected must run before Confirm or Revoke, because
 * both read _baseList by tag id and the dictionary indexer throws for a missing key.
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriVio.Client.ViewModel.FontTag
{
    public class FontCollectionChangeViewModel : ViewModelBase
    {
        /// <summary>
        /// The font being tagged; every command reads its FontId, and Confirm sets its IsCollected
        /// flag.
        /// </summary>
        private LanvaVex _font;

        /// <summary>
        /// 收藏信息列表
        /// </summary>
        public ObservableCollection<FontCollect> CollectList { get; } = new ObservableCollection<FontCollect>();

        /// <summary>
        /// 旧收藏信息，取消时用
        /// </summary>
        private Dictionary<string, bool> _baseList = new Dictionary<string, bool>();

        /// <summary>
        /// Only the commands are set up here; CollectList stays empty until FontCollected is
        /// called.
        /// </summary>
        public FontCollectionChangeViewModel(LanvaVex font)
        {
            _font = font;
            Confirm = new RelayCommand(CollectionConfirm);
            AddFontTag = new RelayCommand(FontTagAdded);
            Revoke = new RelayCommand(CollectRevoked);
        }

        public void FontCollected()
        {
            // Both collections are cleared together so the snapshot stays aligned with the rows
            // when the dialog is reopened.
            CollectList.Clear();
            _baseList.Clear();

            // Where(d => true) keeps every tag; a row starts checked when that tag's FontIdList
            // already holds the font's id.
            var collectList = FontPlusUser.GetInstance().SelfFontTagList.Where(d => true).Select(
                d => new FontCollect()
                {
                    FontTagId = d.FontTagId,
                    FontTagName = d.FontTagName,
                    IsChecked = d.FontIdList.Contains(_font.FontId)
                });

            // Dictionary.Add throws if two cached tags share a FontTagId.
            collectList.ToList().ForEach(f =>
            {
                _baseList.Add(f.FontTagId, f.IsChecked);
                CollectList.Add(f);
            });
        }

        /// <summary>
        /// 修改收藏
        /// </summary>
        public RelayCommand Confirm { get; }

        /// <summary>
        /// The cached tag lists are changed right away on the calling thread; the server call runs
        /// later on a task.
        /// </summary>
        public void CollectionConfirm()
        {
            // Nothing is sent when every tick matches the snapshot.
            if (!HasChanged()) return;
            try
            {
                string collectIds = "";
                string collectNames = "";
                foreach (var collect in CollectList)
                {
                    // This is null for a row whose tag is not cached; such a row still adds its id
                    // to collectIds but changes no local list.
                    SelfFontTag selfTag = FontPlusUser.GetInstance().SelfFontTagList.FirstOrDefault(s => s.FontTagId == collect.FontTagId);
                    if (collect.IsChecked)
                    {
                        // The ids are joined with a trailing comma. For example, checked tags 3
                        // and 7 give "3,7,", and the Trim below turns that into "3,7".
                        collectIds = collectIds + collect.FontTagId + ",";
                        collectNames = collectNames + collect.FontTagName + ",";
                        if (selfTag != null)
                        {
                            // The check keeps the font id from being added twice to a tag it
                            // already belongs to.
                            if (!selfTag.FontIdList.Contains(_font.FontId))
                            {
                                selfTag.FontIdList.Add(_font.FontId);
                                selfTag.HasNew = true;
                            }
                        }
                    }
                    else
                    {
                        if (selfTag != null)
                        {
                            int idIndex = selfTag.FontIdList.FindIndex(f => f == _font.FontId);
                            // If the font was not in this tag, the row is skipped without marking
                            // the tag as changed.
                            if (idIndex <= -1) continue;

                            selfTag.FontIdList.RemoveAt(idIndex);
                            // The index is found on a ToList copy and then used on FontList
                            // itself; this relies on the copy keeping the same order.
                            int index = selfTag.FontList.ToList().FindIndex(f2 => f2.FontId == _font.FontId);
                            if (index >= 0)
                            {
                                selfTag.FontList.RemoveAt(index);
                            }
                            selfTag.HasNew = true;
                        }
                    }
                }
                collectIds = collectIds.Trim(',');
                collectNames = collectNames.Trim(',');
                // Runs on a task so the wait loop below does not block the UI thread.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Waits for FontId to become positive, checking up to 3 times at 500 ms
                        // each, about 1.5 s in all, before giving up with a warning.
                        int times = 0;
                        while (_font.FontId <= 0 && times < 3)
                        {
                            times++;
                            Thread.Sleep(500);
                        }
                        if (_font.FontId > 0)
                        {
                            // The whole checked set is sent, not just the changes; if no tag is
                            // checked, collectIds is an empty string.
                            FontTagService.AddFontToSelfFontTag(FontPlusUser.GetInstance().Token, _font.FontId, collectIds);
                            LoggerHelper.WriteBehavior(InfoBehavior.SystemUse, "字体标签改变", _font.FontPsName.ToString(), collectNames, _font.FontName);
                            Messenger.Default.Send<int>(_font.FontId, MessageToken.ChangeFontCollected);
                            // IsCollected is only ever set to true here; unticking every tag does
                            // not reset it.
                            if (collectIds.Length > 0) _font.IsCollected = true;
                        }
                        else
                            TransparentMessageBox.Show("设置失败", TransparentMessageBox.TranparentBoxType.Warn);
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the task only go to the console; the outer catch covers
                        // just the synchronous part.
                        Console.WriteLine(ex.ToString());
                    }

                });
            }
            catch (Exception ex)
            {
                if (!(ex.GetType()).Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.Source + ex, "添加/取消标签错误", "字体标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// Returns true at the first row whose tick differs from the snapshot; has is never
        /// changed, so the end result is false.
        /// </summary>
        private bool HasChanged()
        {
            bool has = false;
            foreach (var c in CollectList)
            {
                if (_baseList[c.FontTagId] != c.IsChecked) return true;
            }
            return has;
        }

        /// <summary>
        /// 新建标签
        /// </summary>
        public RelayCommand AddFontTag { get; }

        /// <summary>
        /// 标签添加回调
        /// </summary>
        public Action OnClose = null;

        /// <summary>
        /// The font is passed to the edit window only when it has a positive FontId, so a new tag
        /// can have the font attached at once.
        /// </summary>
        private void FontTagAdded()
        {
            FontTagEditWindow fteWindow;
            if (_font.FontId > 0)
            {
                fteWindow = new FontTagEditWindow(_font);
            }
            else
            {
                fteWindow = new FontTagEditWindow();
            }
            // OnClose runs before the modal window opens, so the host can dismiss this dialog
            // first.
            OnClose?.Invoke();
            fteWindow.ShowDialog();
        }

        /// <summary>
        /// 撤销修改
        /// </summary>
        public RelayCommand Revoke { get; }

        private void CollectRevoked()
        {
            foreach (var c in CollectList)
            {
                // Each row goes back to the state saved by FontCollected.
                c.IsChecked = _baseList[c.FontTagId];
            }
            // With only one tag, that row ends up checked whatever its saved state was.
            if (CollectList.Count == 1)
            {
                CollectList[0].IsChecked = true;
            }
        }
    }
}
