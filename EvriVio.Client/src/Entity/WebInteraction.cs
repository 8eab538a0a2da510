/*
 * Turns web messages into client actions and keeps the list of fonts the web side asked to
 * activate. WebInfoAnalysis starts a background data update and parses the message. It routes a
 * missing login or a mismatched account through WebInteractionCheck, rebuilds the activation order
 * with SelfWebActivateFontCollation, and opens the requested page through Messenger. The collation
 * methods read web font-id groups from WebInteractionService and local rows from LocalDB, and
 * write the ordered ids, each followed by a comma, into WebActivateSQL. The family-aware one also
 * fills the shared FontPlusUser WebActivateFontList, from which SelfActivateFontDownloading
 * downloads up to 30 fonts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using EvriVio.FontLogic.Service;
using EvriVio.Client.Service;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;

namespace EvriVio.Client.Entity
{
    public class WebInteraction
    {
        /// <summary>
        /// Ordered font ids, each followed by a comma, as built by the collation methods. It stays
        /// empty until one of them succeeds.
        /// </summary>
        public string WebActivateSQL { get; set; } = "";

        /// <summary>
        /// One local font row. In SelfWebActivateFontCollation, the first row of each sort_name
        /// also serves as the family group, with its members split between UnActivateList and
        /// ActivateList.
        /// </summary>
        public class SelfWebActivateFontClass
        {
            public string Fontid;
            public string SortName;
            public int Heat;
            public string Codeid;
            public string Weight;
            public List<SelfWebActivateFontClass> UnActivateList = new List<SelfWebActivateFontClass>();
            public List<SelfWebActivateFontClass> ActivateList = new List<SelfWebActivateFontClass>();
        }
        /// <summary>
        /// Moves the member with activateFontid from UnActivateList to ActivateList. If it is not
        /// there, because it was never in the family or was already moved, nothing changes, so a
        /// repeated id is activated once.
        /// </summary>
        void AddActivateFontToList(SelfWebActivateFontClass font, string activateFontid)
        {
            if (font.UnActivateList.Count == 0)
                return;
            var arridx = font.UnActivateList.FindIndex((f) => { return f.Fontid == activateFontid; });
            if (arridx >= 0)
            {
                var fontClass = font.UnActivateList[arridx];
                font.ActivateList.Add(fontClass);
                // RemoveAll clears every pending entry with that id, even if the family holds it
                // on more than one row.
                font.UnActivateList.RemoveAll((uf) => { return uf.Fontid == activateFontid; });
            }


        }
        //请求激活字体列表整理
        public void SelfWebActivateFontCollationWithoutFamily(bool hasSettings = true)
        {
            // Without a login token nothing is requested and WebActivateSQL keeps its value.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                return;

            try
            {
                List<WebInteractionService.WebActivateFontService> webFontList = WebInteractionService.GetSelfWebFontFromService();
                // With no web groups but a non-empty WebActivateSQL, the method goes on; the loops
                // below add nothing, so WebActivateSQL is reset to an empty string.
                if (webFontList.Count == 0 && WebActivateSQL.Length == 0)
                {
                    return;
                }


                DataTable tb = LocalDB.GetFontDataForActivate("default_sort desc,is_sort_default desc", hasSettings); //获取MyGESP库字体信息
                DataView dv = tb.DefaultView;
                List<string> notInDBFidList = new List<string>();
                StringBuilder sb = new StringBuilder();
                // Keyed by fontid. When the table holds a fontid more than once, the first row in
                // the query's sort order wins.
                Dictionary<string, SelfWebActivateFontClass> fontClassDict = new Dictionary<string, SelfWebActivateFontClass>();
                foreach (DataRowView item in dv)
                {
                    SelfWebActivateFontClass fontClass = new SelfWebActivateFontClass();
                    fontClass.Fontid = Convert.ToString(item["fontid"]);
                    fontClass.SortName = item["sort_name"].ToString();
                    fontClass.Heat = Convert.ToInt32(item["heat"]);
                    fontClass.Codeid = item["codeid"].ToString();
                    fontClass.Weight = item["font_weight"].ToString();
                    if (!fontClassDict.ContainsKey(fontClass.Fontid))
                    {
                        fontClassDict.Add(fontClass.Fontid, fontClass);
                    }

                }

                for (int i = 0; i < webFontList.Count; i++)
                {
                    // Each web group is a comma-separated id list. Ids without a local row are
                    // held back and appended after every group.
                    string[] fidItems = webFontList[i].fid.Split(',');
                    Dictionary<string, SelfWebActivateFontClass> fontDict = new Dictionary<string, SelfWebActivateFontClass>();
                    foreach (string item in fidItems)
                    {
                        // A fid repeated inside one group makes Add throw outside the inner try,
                        // which ends the method in the outer handler and leaves WebActivateSQL
                        // unchanged.
                        if (fontClassDict.ContainsKey(item))
                            fontDict.Add(item, fontClassDict[item]);
                        else
                        {
                            notInDBFidList.Add(item);
                        }
                    }
                    try
                    {
                        // Sorts the group by ascending Heat. Example: group "12,7,99" with heats
                        // 12→50 and 7→10, and 99 missing locally, yields "7,12," here and "99," at
                        // the very end.
                        fontDict = fontDict.OrderBy(s => s.Value.Heat).ToDictionary(p => p.Key, q => q.Value);
                        foreach (string item in fontDict.Keys)
                        {
                            sb.Append(item + ",");
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }

                }

                foreach (string item in notInDBFidList)
                {
                    sb.Append(item + ",");
                }

                WebActivateSQL = sb.ToString();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "激活字体排序算法错误", "字体激活", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        } //Version4 此版includeNotlocalfont，现把include not in db fonts,special for enterprise
        /// <summary>
        /// Works from the same inputs as the method above, but groups fonts by sort_name family.
        /// Each activated id brings its family into the output, and families are ordered per web
        /// group by the heat of their first row. Unless isEnterprise is set, the family's other
        /// fonts follow its activated ones.
        /// </summary>
        public void SelfWebActivateFontCollation(bool refreshPage = false,bool isEnterprise = false)
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                return;

            try
            {
                List<WebInteractionService.WebActivateFontService> webFontList = WebInteractionService.GetSelfWebFontFromService();
                // Unlike the method above, the early exit checks the persisted
                // SelfWebActivateFontSQL, not WebActivateSQL.
                if (webFontList.Count == 0 && FontPlusUser.GetInstance().SelfWebActivateFontSQL.Length == 0)
                {
                    return;
                }


                // !isEnterprise is passed as the query's hasSettings argument.
                DataTable tb = LocalDB.GetFontDataForActivate("default_sort desc,is_sort_default desc", !isEnterprise); //获取MyGESP库字体信息
                DataView dv = tb.DefaultView;
                Dictionary<string, SelfWebActivateFontClass> resDict = new Dictionary<string, SelfWebActivateFontClass>();
                List<string> notInDBFidList = new List<string>();
                StringBuilder sb = new StringBuilder();
                // Keyed by sort_name. The first row of a family is its group object, and every row
                // of the family, that first one included, starts in its UnActivateList.
                Dictionary<string, SelfWebActivateFontClass> fontClassDict = new Dictionary<string, SelfWebActivateFontClass>();
                Dictionary<string, string> fidToValue = new Dictionary<string, string>();
                foreach (DataRowView item in dv)
                {
                    
                    SelfWebActivateFontClass fontClass = new SelfWebActivateFontClass();
                    fontClass.Fontid = Convert.ToString(item["fontid"]);
                    fontClass.SortName = item["sort_name"].ToString();
                    fontClass.Heat = Convert.ToInt32(item["heat"]);
                    fontClass.Codeid = item["codeid"].ToString();
                    fontClass.Weight = item["font_weight"].ToString();
                    if (!fontClassDict.ContainsKey(fontClass.SortName))
                    {
                        fontClassDict.Add(fontClass.SortName, fontClass);
                    }

                    fontClassDict[fontClass.SortName].UnActivateList.Add(fontClass);
                    // When a fontid appears in several rows, only the first row's sort_name is
                    // kept, following the table's sort order.
                    if (!fidToValue.ContainsKey(fontClass.Fontid))
                        fidToValue.Add(fontClass.Fontid, fontClass.SortName);
                }

                for (int i = 0; i < webFontList.Count; i++)
                {
                    string[] fidItems = webFontList[i].fid.Split(',');
                    Dictionary<string, SelfWebActivateFontClass> fontDict = new Dictionary<string, SelfWebActivateFontClass>();
                    foreach (string fid in fidItems)
                    {
                        string value;
                        if (fidToValue.ContainsKey(fid))
                            value = fidToValue[fid];
                        else
                        {
                            // Ids without a local row skip grouping. They are added to
                            // WebActivateFontList at the end, but never to the id string.
                            notInDBFidList.Add(fid);
                            continue;
                        }

                        SelfWebActivateFontClass activeClass = new SelfWebActivateFontClass();
                        activeClass.Fontid = fid;
                        try
                        {
                            // A family already placed by an earlier web group keeps its position;
                            // the id just moves into its ActivateList.
                            if (resDict.ContainsKey(value))
                            {
                                SelfWebActivateFontClass sfont = resDict[value];
                                
                                AddActivateFontToList(sfont, fid);
                                continue;

                            }
                            else
                            {
                                // The same applies to a family already met earlier in this group.
                                if (fontDict.ContainsKey(value))
                                {
                                    SelfWebActivateFontClass sfont = fontDict[value];
                                    AddActivateFontToList(sfont, fid);

                                    continue;
                                }
                                // First id of a family in this group: a new entry carrying this
                                // id, but the family's first-row Heat, Codeid and Weight, is
                                // activated, and the id leaves the pending list.
                                SelfWebActivateFontClass font = fontClassDict[value];
                                activeClass.SortName = font.SortName;
                                activeClass.Heat = font.Heat;
                                activeClass.Codeid = font.Codeid;
                                activeClass.Weight = font.Weight;
                                font.ActivateList.Add(activeClass);

                                fontDict.Add(value, font);
                                font.UnActivateList.RemoveAll((uf) => { return uf.Fontid == fid; });

                            }

                        }
                        catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                    }
                    try
                    {
                        // This group's families are ordered by ascending Heat and appended to
                        // resDict. Their keys cannot clash with resDict, because families already
                        // there were handled above.
                        fontDict = fontDict.OrderBy(s => s.Value.Heat).ToDictionary(p => p.Key, q => q.Value);
                        foreach (string item in fontDict.Keys)
                        {
                            resDict.Add(item, fontDict[item]);
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }

                }
                // The shared list is rebuilt on every run that reaches this point.
                FontPlusUser.GetInstance().WebActivateFontList.Clear();
                // Example: family A has rows 1 (heat 5, first), 2 and 3; family B has row 4 (heat
                // 2); the web group is "2,4,3". A activates 2 and 3 with 1 pending, and B
                // activates 4. B sorts first, so a non-enterprise run builds "4,", then A's 2 and
                // 3 in Weight/Codeid order, then "1,".
                foreach (SelfWebActivateFontClass font in resDict.Values)
                {
                    // OrderBy is stable, so the second call makes Weight the main key and Codeid
                    // the tie-breaker; both are compared as strings.
                    if (font.ActivateList.Count > 1)
                        font.ActivateList = font.ActivateList.OrderBy(a1 => a1.Codeid).OrderBy(a2 => a2.Weight).ToList();
                    foreach (SelfWebActivateFontClass subFont in font.ActivateList)
                    {
                        int fid = Convert.ToInt32(subFont.Fontid);
                        if (FontPlusUser.GetInstance().WebActivateFontList.Contains(fid))
                            break;
                        FontPlusUser.GetInstance().WebActivateFontList.Add(fid);
                        sb.Append(subFont.Fontid + ",");
                    }
                    // Enterprise runs list only activated ids.
                    if (!isEnterprise)
                    {
                        foreach (SelfWebActivateFontClass subFont in font.UnActivateList)
                        {
                            sb.Append(subFont.Fontid + ",");
                        }
                    }


                }

                WebActivateSQL = sb.ToString();
                // Computed before SelfWebActivateFontSQL is overwritten. Only a difference in
                // string length counts as a change.
                bool change = FontPlusUser.GetInstance().SelfWebActivateFontSQL.Length != WebActivateSQL.Length;
                // For enterprise runs, the persisted string, and with it the early-exit check,
                // keeps its old value.
                if(!isEnterprise)
                    FontPlusUser.GetInstance().SelfWebActivateFontSQL = sb.ToString();
                foreach (string fidStr in notInDBFidList)
                {
                    int fid = Convert.ToInt32(fidStr);
                    if (!FontPlusUser.GetInstance().WebActivateFontList.Contains(fid))
                        FontPlusUser.GetInstance().WebActivateFontList.Add(fid);
                }

                // Uses & on two bools. The refresh message goes out only when the caller asked for
                // it and the length differed.
                if (refreshPage & change)
                {
                    Messenger.Default.Send<object>(this, MessageToken.FontActivateRefresh);
                }

            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "激活字体排序算法错误", "字体激活", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// Returns true only when there is a token and the user id matches. For a different account
        /// it closes the activation window and offers to switch; on consent it logs out and
        /// broadcasts the old token. It still returns false in that case, so the caller stops.
        /// </summary>
        bool WebInteractionCheck(string uid)
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                return false;
            //未使用网站用户登录
            else if (FontPlusUser.GetInstance().UserId != uid)
            {
                Messenger.Default.Send<object>(null, MessageToken.CloseActivateWindow);
                bool? res = global::EvriVio.Client.Controls.SelfMessageBox.Show("您当前登录账号与示例字库官网登录帐号不一致，是否切换帐号？", Controls.SelfMessageBox.MessageBoxType.YesAndNo, "暂不切换", "立即切换");

                if (res == true)
                {
                    string oldToken = FontPlusUser.GetInstance().Token;
                    FontPlusUser.GetInstance().UserLogout();
                    Messenger.Default.Send<object>(oldToken, MessageToken.UserLogout);
                }
                return false;

            }
            return true;
        }
        /// <summary>
        /// Asks the update service whether local data is stale. "1" applies an incremental update,
        /// "2" passes a whole-file URL and MD5 to UpdateDbFile, and any other value changes
        /// nothing.
        /// </summary>
        void DataUpdating()
        {
            try
            {
                Service.DataUpdateService.DataInfo info = DataUpdateService.GetInitializationData(Config.GetInstance().DataVersion, Config.GetInstance().TagVersion, FontPlusUser.GetInstance().Token);
                if (info.data_expire == "1")
                {
                    ViewModel.DataUpdateViewModel.UpdateData(info);
                    LoggerHelper.WriteBehavior(InfoBehavior.DataUpdating, "增量更新", Config.GetInstance().DataVersion, "", "");
                }
                else if (info.data_expire == "2")   //字库全量更新
                {
                    if (ViewModel.DataUpdateViewModel.UpdateDbFile(info.data_url, info.data_md5))
                    {
                        LoggerHelper.WriteBehavior(InfoBehavior.DataUpdating, "全量更新", Config.GetInstance().DataVersion, "", "");
                        // DataVersion advances only when the full replacement reports success.
                        Config.GetInstance().DataVersion = info.data_version;
                    }
                    else
                        return;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "增量更新错误", "字体激活", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }
        //指令分解，交互处理
        public void WebInfoAnalysis(string msg)
        {
            try
            {
                // Started without being awaited, so the update runs alongside the rest of this
                // method.
                Task.Factory.StartNew(() => {
                    DataUpdating();
                });

                var service = WebInteractionService.WebInfoAnalysis(msg);
                // A negative open_type means the message carries no action.
                if (service.open_type < 0)
                    return;
                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                {
                    // With no login, the request is remembered with its uid and the login view
                    // opens; nothing else runs now.
                    FontPlusUser.GetInstance().HasWebInteraction = true;
                    FontPlusUser.GetInstance().WebInteractionOfUid = service.uid;
                    ViewModel.LoginViewModel.UserLoginJust(ViewModel.LoginOrigin.Default);
                    return;
                }
                if (!WebInteractionCheck(service.uid))
                    return;
                // Rebuilds the activation list without the refresh message; case 1 below sends it
                // unconditionally.
                SelfWebActivateFontCollation (false);//重新获取
                // The flag is only set here, never reset.
                if(FontPlusUser.GetInstance().WebActivateFontList.Count>0)
                    Config.GetInstance().IsShowWebActiveFont = "1";
                switch (service.open_type)    //打开类型: 1 字体激活 2导航搜索 3账户管理
                {
                    case 1:
                        Messenger.Default.Send<object>(this, MessageToken.FontActivateRefresh);
                        break;
                    case 2:
                        ViewModel.SearchPageInfo info = new ViewModel.SearchPageInfo { LastPage = "" };
                        info.SearchMode = ViewModel.SearchPageMode.SearchFontById;
                        info.Msg = service.fid;
                        Messenger.Default.Send<ViewModel.SearchPageInfo>(info, MessageToken.ShowFontSearch);
                        break;
                    case 3:
                        Messenger.Default.Send<object>(null, MessageToken.ShowMember);
                        FontPlusUser.GetInstance().UserRefresh();
                        break;
                }
            }
            catch(Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "激活交互错误", "字体激活", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        //web激活字体下载
        public void SelfActivateFontDownloading()
        {
            // Without web-activated ids nothing downloads, even if recommended ids exist.
            if (FontPlusUser.GetInstance().WebActivateFontList.Count == 0)
                return;
            List<int> ids = new List<int>();
            List<LanvaVex> fontList = new List<LanvaVex>();
            try
            {
                // Recommended ids come first, then at most the first 30 web-activated ids not
                // already present; e.g. 45 activated ids contribute only their first 30.
                FontPlusUser.GetInstance().RecommendFontIdList.ForEach(id => ids.Add(id));
                int min = FontPlusUser.GetInstance().WebActivateFontList.Count > 30 ? 30 : FontPlusUser.GetInstance().WebActivateFontList.Count;
                for (int i = 0; i < min; i++)
                {
                    if (!ids.Contains(FontPlusUser.GetInstance().WebActivateFontList[i]))
                        ids.Add(FontPlusUser.GetInstance().WebActivateFontList[i]);
                }
                DataTable tb = LocalDB.GetFontDataByIds(ids, "fontid");
                foreach (DataRow row in tb.Rows)
                {
                    LanvaVex font = LanvaVex.Converter(row, true);

                    fontList.Add(font);
                }

                foreach (LanvaVex font in fontList)
                {
                    // Checked before each download, so a logout or app exit stops the loop between
                    // fonts.
                    if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                        return;
                    if (!App.IsOpen)
                        return; //程序关闭时终止下载
                    font.IsLocalExist();
                    // Member fonts are skipped when MemberJust() returns a negative value.
                    if (font.IsMemberFont && FontPlusUser.GetInstance().MemberJust() < 0)
                        continue;
                    string filepath = font.FontDownload();
                    // Blocks the calling thread for two seconds between downloads.
                    System.Threading.Thread.Sleep(2000);
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
        }



    }

}
