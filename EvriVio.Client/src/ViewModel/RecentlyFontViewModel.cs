/*
 * Builds and maintains the "recently used fonts" list in this view model. The list draws on three
 * sources: preview and copy usage logs keyed by PostScript name, a comma-separated font-id list
 * cached as the newest RecentlyCommonUse behavior log, and a server fetch that runs only when
 * neither source yields local rows. Both lookups resolve names or ids through the in-memory font
 * list on the FontPlusUser singleton and the local database. Init and FontUsed do their work on a
 * pool thread, then post every FontList change to the WPF dispatcher. Messenger events drive both:
 * login and logout call Init, and a font-used event calls FontUsed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// Extends FontListViewModel. FontList, MergeFamilyFont, FontExpand and DisplayAreaChanging
    /// come from that base class and are used here only on the dispatcher thread.
    /// </summary>
    public class RecentlyFontViewModel :FontListViewModel
    {
        /// <summary>
        /// Registers three Messenger handlers with this instance as recipient. Login and logout
        /// both call Init, which only redraws once FontList holds entries, so neither event clears
        /// or reloads a filled list.
        /// </summary>
        public RecentlyFontViewModel()
        {
            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontUsed,
                                                    (LanvaVex font) =>
                                                    {
                                                        FontUsed(font);
                                                    });
            Messenger.Default.Register<object>(this, MessageToken.UserLogin,
                                       (sender) =>
                                       {
                                           Init();

                                       });

            Messenger.Default.Register<object>(this, MessageToken.UserLogout,
                                               (sender) =>
                                               {
                                                   Init();

                                               });

        }

        /// <summary>
        /// Resolves a PostScript name to a font. It checks the user's in-memory LocalFontList first
        /// and falls back to the local database's ps_name column, converting only the first
        /// matching row. It returns null when neither source has the name.
        /// </summary>
        private static LanvaVex SearchFontByPsName(string psName)
        {
            var findFont = FontPlusUser.GetInstance().LocalFontList.Find(f => f.FontPsName == psName);
            if (findFont != null)
            {
                return findFont;
            }
            else
            {
                var fontData = LocalDB.GetFontDataByIds(psName, "ps_name");
                if (fontData.Rows.Count > 0)
                {
                    findFont = LanvaVex.Converter(fontData.Rows[0]);
                    return findFont;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns at most 10 fonts. Logged fonts come first, newest use first. For example, if 6
        /// logged names resolve to fonts, up to 4 more are taken in order from the cached or server
        /// id list, skipping any that match an existing entry by id or PostScript name. On an
        /// exception the fonts collected so far are returned.
        /// </summary>
        public static List<LanvaVex> GetRecentlyFont()
        {
            List<LanvaVex> fonts = new List<LanvaVex>();
            try
            {
                // Preview and copy logs are pooled into one list, so a font counts as used through
                // either action.
                var usedLogs = LoggerHelper.Read(LogType.UserUsed, InfoBehavior.AriseFontPreview);
                var copy_logs = LoggerHelper.Read(LogType.UserUsed, InfoBehavior.FontCopy);
                copy_logs.ForEach(l => { usedLogs.Add(l); });
                // One log per PostScript name (Parameter2), then the newest 50. The survivor per
                // name is its newest log, so the time ordering uses each name's latest use.
                usedLogs = usedLogs.ToLookup(p => p.Parameter2).Select(l => l.OrderByDescending(f => f.Time).First()).OrderByDescending(f => f.Time).Take(50).ToList();

                var psNames = usedLogs.Select(l=>l.Parameter2).ToList();

                // Names that resolve to no font are dropped, so even 50 distinct logged names can
                // give fewer than 10 fonts.
                psNames.ForEach(psname =>
                {
                    var fontInfo = SearchFontByPsName(psname);
                    if (fontInfo != null)
                    {
                        fonts.Add(fontInfo);
                    }
                });

                //排序后取10个返回
                if (fonts.Count >= 10)
                {

                    return fonts.Take(10).ToList();
                }

                //本地记录数量不足10个时,从服务端获取最近用字体用最近常用字体补齐

                DataTable recentlyFontInfos = new DataTable();

                // Parameter1 of the newest RecentlyCommonUse log holds font ids separated by
                // commas. Trim(',') removes only leading and trailing commas before the id lookup.
                var behaviors = LoggerHelper.Read(LogType.Behavior, InfoBehavior.RecentlyCommonUse);
                if (behaviors.Count > 0)
                {
                    var newestBehavior = behaviors.OrderByDescending(l => l.Time).ToList();
                    string existingFontIds = newestBehavior[0].Parameter1;
                    recentlyFontInfos = LocalDB.GetFontDataByIds(existingFontIds.Trim(','), "fontid");
                    // The first column is made the primary key, so rows can be identified by that
                    // column's value.
                    recentlyFontInfos.PrimaryKey = new DataColumn[] { recentlyFontInfos.Columns[0] };
                }

                // The server list is stored on the user singleton. It is logged only when the
                // local database has rows for it, so later calls read the cached ids from the log
                // instead of calling the server.
                if (recentlyFontInfos.Rows.Count == 0)
                {
                    ///去服务端获取
                    FontPlusUser.GetInstance().UserRecentlyFontList = LoginService.GetUserLatestFont(FontPlusUser.GetInstance().Token);
                    if (FontPlusUser.GetInstance().UserRecentlyFontList.Length > 0)
                    {
                        recentlyFontInfos = LocalDB.GetFontDataByIds(FontPlusUser.GetInstance().UserRecentlyFontList, "fontid");
                        if (recentlyFontInfos.Rows.Count > 0)
                        {
                            LoggerHelper.WriteBehavior(InfoBehavior.RecentlyCommonUse, "获取最近常用字体", FontPlusUser.GetInstance().UserRecentlyFontList);
                        }
                    }
                }

                if (recentlyFontInfos.Rows.Count > 0)
                {
                    // Rows are read through DefaultView in the order the database query returned
                    // them.
                    var view = recentlyFontInfos.DefaultView;
                    // Top-up rows fill only the shortfall to 10 and skip fonts already listed.
                    int count = view.Count;
                    for (int i = 0; i < count && fonts.Count < 10; i++)
                    {
                        var topUpFont = LanvaVex.Converter(view[i].Row);
                        if (!fonts.Any(f => f.FontId == topUpFont.FontId || f.FontPsName == topUpFont.FontPsName))
                        {
                            fonts.Add(topUpFont);
                        }
                    }
                }
    
            }
            catch (System.Exception ex)
            {
                // Failures are logged with the user's token and do not propagate, so callers
                // always get a list back.
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "最近常用", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }
            finally
            { }

            return fonts;
        }

        /// <summary>
        /// A list that is already filled is only redrawn, not reloaded. Loading runs on a pool
        /// thread and posts the list updates to the WPF dispatcher, because FontList is bound to the UI.
        /// </summary>
        public void Init()
        {
            if (FontList.Count > 0)
            {
                DisplayAreaChanging();
                return;
            }
            // The callback runs on a thread-pool thread. It sets a dispatcher-bound
            // synchronization context there, so the Post below runs its list changes on the UI
            // thread while the database and server work stays off it.
            System.Threading.WaitCallback initData = new System.Threading.WaitCallback(
                (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    {
                        try
                        {
                            DataTable recentlyFontInfos = new DataTable();

                            //read(mouseDown 点击字库展开字体、word中应用到PreviewItems中的字体)
                            var usedLogs = LoggerHelper.Read(LogType.UserUsed, InfoBehavior.AriseFontPreview);
                            // One log per name, the first in read order; keeps up to 200
                            // names and reads only preview logs, not copy logs.
                            usedLogs = usedLogs.ToLookup(p => p.Parameter2).Select(l => l.First()).OrderByDescending(f => f.Time).Take(200).ToList();
                            var psNames = usedLogs.Select(l => l.Parameter2).ToList();

                            if (psNames.Count > 0)
                            {
                                // Only preview logs feed this query, unlike GetRecentlyFont, which
                                // also pools copy logs. The primary key on the first column lets
                                // the Merge below match rows by key, so a font present in both
                                // sources yields one row.
                                recentlyFontInfos = LocalDB.GetFontDataByIds(psNames, "ps_name");
                                recentlyFontInfos.PrimaryKey = new DataColumn[] { recentlyFontInfos.Columns[0] };
                            }
                            var behaviors = LoggerHelper.Read(LogType.Behavior, InfoBehavior.RecentlyCommonUse);
                            if (behaviors.Count > 0)
                            {
                                // Only the newest behavior log is used, which is the same id cache
                                // read by GetRecentlyFont.
                                string existingFontIds = behaviors.OrderByDescending(l => l.Time).ToList()[0].Parameter1;
                                DataTable behaviorFonts = LocalDB.GetFontDataByIds(existingFontIds.Trim(','), "fontid");
                                behaviorFonts.PrimaryKey = new DataColumn[] { behaviorFonts.Columns[0] };
                                if (behaviorFonts.Rows.Count > 0)
                                {
                                    // Merge adds the cached-id fonts to the fonts found by name,
                                    // so the list shows both used fonts and recently common ones.
                                    recentlyFontInfos.Merge(behaviorFonts);
                                }
                            }

                            // The server is asked only when neither the logs nor the cached ids
                            // produced any local rows.
                            if (recentlyFontInfos.Rows.Count == 0)
                            {
                                ///去服务端获取
                                FontPlusUser.GetInstance().UserRecentlyFontList = LoginService.GetUserLatestFont(FontPlusUser.GetInstance().Token);
                                if (FontPlusUser.GetInstance().UserRecentlyFontList.Length > 0)
                                {
                                    recentlyFontInfos = LocalDB.GetFontDataByIds(FontPlusUser.GetInstance().UserRecentlyFontList, "fontid");
                                    if (recentlyFontInfos.Rows.Count > 0)
                                    {
                                        LoggerHelper.WriteBehavior(InfoBehavior.RecentlyCommonUse, "获取最近常用字体", FontPlusUser.GetInstance().UserRecentlyFontList);
                                    }
                                }
                            }

                            // Everything touching FontList from here on runs on the dispatcher,
                            // because the list is bound to the UI.
                            System.Threading.SynchronizationContext.Current.Post((pl) =>
                            {
                                try
                                {
                                    if (recentlyFontInfos.Rows.Count > 0)
                                    {
                                        MergeFamilyFont(recentlyFontInfos, true);
                                    }

                                    // When the whole result collapses into a single family group,
                                    // that group is opened automatically by setting its expanded
                                    // flag and calling FontExpand.
                                    if (FontList.Count == 1 && FontList[0].CurrentFontType == FontType.FamilyFont)
                                    {
                                        FontList[0].FontFamilyIsExpanded = true;
                                        FontExpand(FontList[0]);
                                    }
                                    DisplayAreaChanging();
                                }
                                catch (System.Exception ex)
                                {
                                    FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "最近常用", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                                }
                            }, null);
                        }
                        catch (System.Exception ex)
                        {
                            // Errors before the Post are logged here. Errors inside the posted
                            // delegate are caught and logged separately on the dispatcher thread.
                            FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "最近常用", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                        }
                    }
                });
            System.Threading.ThreadPool.UnsafeQueueUserWorkItem(initData, null);
        }

        /// <summary>
        /// Moves a just-used font to the top of FontList. It queues to the pool and immediately
        /// posts to the dispatcher, so every list mutation runs on the UI thread.
        /// </summary>
        private void FontUsed(LanvaVex font)
        {
            System.Threading.WaitCallback initData = new System.Threading.WaitCallback(
                (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        // The handler works on a copy of the incoming font, and clears the
                        // recommendation and authorization flags only on that copy.
                        var fontuse = new LanvaVex();
                        fontuse.Copy(font, true);
                        //点击下载过来的字体过来的为数据
                        fontuse.IsRecommendFont = false;
                        fontuse.IsShowAuthorization = false;

                        // Matches on family name, and only when both names are non-empty, so fonts
                        // without a family name fall to the single-font branch below.
                        var finfo = from d in FontList
                                    where d.FontFamilyName == fontuse.FontFamilyName && !string.IsNullOrEmpty(d.FontFamilyName) && !string.IsNullOrEmpty(fontuse.FontFamilyName)
                                    select d;
                        var IsFamilyFontExpand = false;
                        if (finfo.Count() > 0)
                        {
                            var existFamilyFonts = from t in finfo
                                                   where t.CurrentFontType == FontType.FamilyFont
                                                   select t;
                            //本来有几种情况,字库下没有用过字型字体(1).有1个(2).有多个;字库下有用过字型字体(1).用过的开始 (2).用过的字型在中间
                            var familyFont = new LanvaVex { CurrentFontType = FontType.FamilyFont };
                            if (existFamilyFonts.Count() > 0)
                            {
                                var existFamilyFont = existFamilyFonts.First();
                                familyFont = existFamilyFont;
                                // Inside an existing family group, the used font is moved to index
                                // 0 of FamilyList if already present, otherwise the copy is
                                // inserted there.
                                var nfont = existFamilyFont.FamilyList.FirstOrDefault(f => f.FontId == fontuse.FontId);

                                if (nfont != null)
                                {
                                    familyFont.FamilyList.Move(familyFont.FamilyList.IndexOf(nfont), 0);
                                }
                                else
                                {
                                    familyFont.FamilyList.Insert(0, fontuse);
                                }
                                // An expanded group is collapsed through FontExpand before it is
                                // removed. It is reopened after reinsertion at the top, via the
                                // IsFamilyFontExpand flag.
                                if (existFamilyFont.FontFamilyIsExpanded)
                                {
                                    IsFamilyFontExpand = true;
                                    existFamilyFont.FontFamilyIsExpanded = false;
                                    FontExpand(existFamilyFont);
                                }
                                FontList.Remove(existFamilyFont);
                            }
                            else
                            {
                                // If the only family-name match is this same font, it is moved to
                                // the top with no group created. The early return skips the
                                // DisplayAreaChanging call at the end.
                                if (fontuse.FontId == finfo.First().FontId)
                                {
                                    fontuse.IsFamilyFont = false;
                                    FontList.Move(FontList.IndexOf(finfo.First()), 0);
                                    return;
                                }

                                // A new group is formed from the used font and the first matching
                                // single font. That match is then removed, so it appears only
                                // inside the group.
                                familyFont.FamilyList.Add(fontuse);
                                familyFont.FamilyList.Add(finfo.First());
                                //对列表中匹配的字体进行归类后移除
                                FontList.Remove(finfo.First());
                            }
                            familyFont.SetPatriarch();
                            // SetPatriarch runs before the group is inserted at index 0 of
                            // FontList.
                            FontList.Insert(0, familyFont);
                            if (IsFamilyFontExpand)
                            {
                                familyFont.FontFamilyIsExpanded = true;
                                FontExpand(familyFont);
                            }
                        }
                        else
                        {
                            //点击字库下的字体列表向最近字库添加单一字体
                            fontuse.IsFamilyFont = false;
                            // With no family match, the font is looked up by id. An existing entry
                            // is flagged IsExisted and moved to index 0; otherwise the copy is
                            // flagged and inserted there.
                            var familyFonts = from d in FontList
                                              where d.FontId == fontuse.FontId
                                              select d;
                            if (familyFonts.Count() > 0)
                            {
                                //字库中存在
                                familyFonts.First().IsExisted = true;
                                FontList.Move(FontList.IndexOf(familyFonts.First()), 0);
                            }
                            else
                            {
                                fontuse.IsExisted = true;
                                FontList.Insert(0, fontuse);
                            }
                        }

                        DisplayAreaChanging();
                    }, null);
                });
            System.Threading.ThreadPool.UnsafeQueueUserWorkItem(initData, null);
        }

        /// <summary>
        /// Fetches the server's recent-font list only when no RecentlyCommonUse log exists yet. It
        /// writes the log even when the list is empty, so later reads find a log and skip the
        /// server.
        /// </summary>
        public static void GetUserRecentlyFontList()
        {
            try
            {
                var behaviors = LoggerHelper.Read(LogType.Behavior, InfoBehavior.RecentlyCommonUse);
                if (behaviors.Count == 0)
                {
                    ///去服务端获取
                    FontPlusUser.GetInstance().UserRecentlyFontList = LoginService.GetUserLatestFont(FontPlusUser.GetInstance().Token);
                    
                    LoggerHelper.WriteBehavior(InfoBehavior.RecentlyCommonUse, "获取最近常用字体", FontPlusUser.GetInstance().UserRecentlyFontList);
                }
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "最近常用", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }
        }
    }
}
