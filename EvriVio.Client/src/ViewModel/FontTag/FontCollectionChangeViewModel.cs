/*
 * Lets the user choose which of their own font tags contain one font. FontCollected builds
 * CollectList from the user's SelfFontTagList and keeps each tag's starting checked state in
 * _baseList. Confirm compares the checkboxes with that snapshot, updates the in-memory tags at
 * once, and then sends the full set of checked tag ids to the server on a background task. Revoke
 * restores the snapshot. FontCollected must run before Confirm or Revoke, because both look up
 * _baseList by tag id.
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
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EvriVio.Client.ViewModel.FontTag
{
    public class FontCollectionChangeViewModel : ViewModelBase
    {
        /// <summary>
        /// The font whose tag membership is edited; its FontId may not yet be positive, which is
        /// why CollectionConfirm waits for it.
        /// </summary>
        private LanvaVex _font;

        /// <summary>
        /// Maps each tag id to whether the font was in that tag when FontCollected last ran; its
        /// keys match the FontTagIds in CollectList.
        /// </summary>
        private Dictionary<string, bool> _baseList = new Dictionary<string, bool>();

        public ObservableCollection<FontCollect> CollectList { get; } = new ObservableCollection<FontCollect>();
        /// <summary>
        /// Called by FontTagAdded just before the tag dialog opens, so the owner can close this
        /// view.
        /// </summary>
        public Action OnClose = null;

        public FontCollectionChangeViewModel(LanvaVex font)
        {
            _font = font;
            Confirm = new RelayCommand(CollectionConfirm);
            AddFontTag = new RelayCommand(FontTagAdded);
            Revoke = new RelayCommand(CollectRevoked);
        }

        /// <summary>
        /// Clears and rebuilds both collections, checking a tag when its FontIdList holds the
        /// font's id. Example: tags A{1,5} and B{2} with font 5 give A checked and B unchecked. A
        /// duplicate tag id makes Dictionary.Add throw.
        /// </summary>
        public void FontCollected()
        {
            CollectList.Clear();
            _baseList.Clear();
            var list = FontPlusUser.GetInstance().SelfFontTagList.Where(d => true).
                Select(d => new FontCollect { FontTagId = d.FontTagId, FontTagName = d.FontTagName, IsChecked = d.FontIdList.Contains(_font.FontId) });
            list.ToList().ForEach(f=> 
            {
                _baseList.Add(f.FontTagId, f.IsChecked);
                CollectList.Add(f);
            });
        }

        public RelayCommand Confirm { get; }

        /// <summary>
        /// Returns at once when no checkbox differs from the snapshot. Otherwise local tag lists
        /// are changed first on the calling thread, so the UI reflects the choice before the server
        /// call finishes in the background.
        /// </summary>
        public void CollectionConfirm()
        {
            if (!HasChanged())
            {
                return;
            }
            else
            {
                try
                {
                    string collectIds = "";
                    string collectNames = "";
                    foreach(var collect in CollectList)
                    {
                        // The tag can be missing from SelfFontTagList; then only the id and name
                        // strings reflect the checkbox.
                        var tag = FontPlusUser.GetInstance().SelfFontTagList.FirstOrDefault(s => s.FontTagId == collect.FontTagId);
                        if (collect.IsChecked)
                        {
                            // Every checked tag is listed, not only newly checked ones, so the
                            // server gets the whole membership. Example: A and C checked give
                            // "A,C," and then "A,C" after the trim.
                            collectIds += collect.FontTagId+",";
                            collectNames += collect.FontTagName + ",";

                            if (tag != null)
                            {
                                // The Contains check stops a tag that was already checked from
                                // getting the id twice.
                                if (!tag.FontIdList.Contains(_font.FontId))
                                {
                                    tag.FontIdList.Add(_font.FontId);
                                    tag.HasNew = true;
                                }
                            }
                        }
                        else
                        {
                            if (tag != null)
                            {
                                // The id is removed from both FontIdList and FontList so the two
                                // stay consistent; FontList is only touched when it holds the
                                // font.
                                int index = tag.FontIdList.FindIndex(f => f == _font.FontId);
                                if (index >= 0)
                                {
                                    tag.FontIdList.RemoveAt(index);

                                    var findex = tag.FontList.ToList().FindIndex(f2 => f2.FontId == _font.FontId);
                                    if (findex >= 0)
                                    {
                                        tag.FontList.RemoveAt(findex);
                                    }
                                    tag.HasNew = true;
                                }
                            }
                                
                        }
                    }
                    // With every box unchecked this leaves an empty string, and an empty id set is
                    // sent.
                    collectIds = collectIds.Trim(',');
                    collectNames = collectNames.Trim(',');
                    Task.Factory.StartNew(() => 
                    {
                        try
                        {
                            //通知服务器
                            int starttime = 0;
                            // Polls up to 3 times at 500 ms, about 1.5 s in all, for the font to
                            // get a positive id.
                            while (_font.FontId <= 0 && starttime < 3)
                            {
                                starttime++;
                                Thread.Sleep(500);
                            }
                            if (_font.FontId>0)
                            {
                                FontTagService.AddFontToSelfFontTag(FontPlusUser.GetInstance().Token, _font.FontId, collectIds);
                                // Listeners are notified with the font id only after the server
                                // call returns without throwing. IsCollected below is only ever
                                // raised here, never cleared.
                                Messenger.Default.Send(_font.FontId, MessageToken.ChangeFontCollected);
                                LoggerHelper.WriteBehavior(InfoBehavior.添加本地标签, "字体标签改变", _font.FontPsName.ToString(), collectNames, _font.FontName);

                                //更新已收藏情况
                                if (collectIds.Length > 0)
                                    _font.IsCollected = true;
                            }
                            else
                                TransparentMessageBox.Show("设置失败", TransparentMessageBox.TranparentBoxType.Warn);
                        }
                        catch(Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    });
                }
                catch (Exception e)
                {
                    // WebExceptions are not logged; any other exception is logged with the user's
                    // token.
                    if (!e.GetType().Equals(typeof(System.Net.WebException)))
                        LoggerHelper.WriteError(e.Source + e.ToString(), "添加/取消标签错误", "字体标签", ErrorLevel.一般, FontPlusUser.GetInstance().Token);
                }
            }
        }

        /// <summary>
        /// Returns true at the first tag whose box differs from its snapshot value; an id missing
        /// from _baseList throws KeyNotFoundException.
        /// </summary>
        private bool HasChanged()
        {
            bool changed = false;
            foreach(var c in CollectList)
            {
                if (_baseList[c.FontTagId] != c.IsChecked)
                    return true;
            }
            return changed;
        }

        

        public RelayCommand AddFontTag { get; }

        /// <summary>
        /// With a positive FontId the dialog receives the font, so a tag created there will contain
        /// it; otherwise it opens in plain create mode.
        /// </summary>
        private void FontTagAdded()
        {
            FontTagEditWindow window;
            if (_font.FontId > 0)
            {
                window = new FontTagEditWindow(_font);
            }
            else
            {
                window = new FontTagEditWindow();
            }

            // OnClose runs before ShowDialog, which blocks until the dialog is closed.
            OnClose?.Invoke();
            window.ShowDialog();
        }

        public RelayCommand Revoke { get; }

        /// <summary>
        /// Puts every checkbox back to its snapshot value, but when there is exactly one tag it is
        /// forced to checked whatever the snapshot held.
        /// </summary>
        private void CollectRevoked()
        {
            foreach (var c in CollectList)
            {
                c.IsChecked = _baseList[c.FontTagId];
            }
            if (CollectList.Count == 1)
            {
                CollectList[0].IsChecked = true;
            }
        }
    }
}
