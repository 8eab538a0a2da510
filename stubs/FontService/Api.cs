// Stand-in for the font web service: the answers to the paths Proxy (004) posts to, computed from
// the request, the catalogue and the in-memory state (users, tags and collections, cart, orders,
// uploads, OCR tickets, praise). Each answer is the founder_data of the JsonRoot envelope.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvriVio.Stubs.FontService
{
    public partial class Server
    {
        private class User
        {
            public string Uid, Phone, Password, Nick, OpenId, IsAgree = "0", Activate = "1", VipType = "common";
            public int Downloads, TagVersion = 1, FollowVersion = 1;
            public List<int> Cart = new List<int>(), Recent = new List<int>(), Uploading = new List<int>(), Uploaded = new List<int>(), Praise = new List<int>(), Activated = new List<int>(), Follows = new List<int>();
            /// <summary>The user's own local fonts (ids above 2000000), as sendLocalFonts sent them (font_name, ps_name, md5).</summary>
            public Dictionary<int, JToken> Local = new Dictionary<int, JToken>();
        }

        /// <summary>A user's font tag; once released it is also a public collection.</summary>
        private class Collect
        {
            public int Id, Visits;
            public User Owner;
            public string Name, Desc = "", Img = "", IsDefault = "0", IsEncrypt = "0", EncryptStr = "", Mark = "", AddTime = DateTime.Now.ToString("yyyy-MM-dd");
            public bool Published;
            public List<int> Fonts = new List<int>();
        }

        private const int PageSize = 20;
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private readonly List<Collect> _collects = new List<Collect>();
        private readonly Dictionary<string, List<int>> _searches = new Dictionary<string, List<int>>();
        private readonly Dictionary<string, JArray> _ocr = new Dictionary<string, JArray>();
        private readonly Dictionary<string, string> _discerns = new Dictionary<string, string>();
        private readonly Dictionary<int, int> _praise = new Dictionary<int, int>();
        private readonly Dictionary<string, int> _localFonts = new Dictionary<string, int>();
        private readonly List<JObject> _orders = new List<JObject>();
        private readonly string _aesKey = Guid.NewGuid().ToString("N").Substring(0, 16), _aesIv = Guid.NewGuid().ToString("N").Substring(0, 16);
        private int _nextId = 1000;

        private JToken Call(string name, NameValueCollection f)
        {
            User u;
            switch (name)
            {
                // 启动与公用数据
                case "getBaseInfo":
                    return new JObject
                    {
                        ["server_ip"] = "127.0.0.1", ["activate_url"] = BaseUrl + "/files/activate/", ["setup_url"] = BaseUrl + "/files/setup/",
                        ["activate_secret_key"] = new JObject { ["key"] = _aesKey, ["iv"] = _aesIv }, ["file_down_url"] = BaseUrl + "/files/",
                        ["heartbeat_url"] = Page("heartbeat"), ["freefont_url"] = Page("freefont"), ["questionnaire"] = BaseUrl + "/files/img/questionnaire.png", ["privacyper"] = Page("privacy"),
                        ["member_server"] = Page("member"), ["member_rights"] = Page("member_rights"), ["qq_login_url"] = Page("qq_login"), ["weixin_login_url"] = Page("weixin_login"),
                        ["shop_url"] = Page("shop"), ["register_agree_url"] = Page("register_agree"), ["help_url"] = Page("help"), ["forget_pwd"] = Page("forget_pwd"),
                        ["coll_list"] = Page("coll_list"), ["coll_info"] = Page("coll_info"), ["coll_share"] = Page("coll_share"), ["qq_group"] = BaseUrl + "/files/img/qq_group.png",
                        ["member_group"] = BaseUrl + "/files/img/member_group.png", ["brand_license"] = Page("brand_license"), ["custom_content"] = new JObject()
                    };
                case "getBaseData":
                    {
                        // 1：本地已是当前版本，增量更新（无变化的行）；2：全量下载字库
                        bool current = f["data_version"] == (string)_catalogue["version"];
                        return new JObject
                        {
                            ["data_version"] = _catalogue["version"], ["data_url"] = BaseUrl + "/files/data/" + (current ? "update.zip" : "fonts.zip"),
                            ["data_md5"] = current ? _updateMd5 : _libraryMd5, ["data_expire"] = current ? "1" : "2",
                            ["tag_expire"] = f["tag_version"] == (string)_catalogue["tag_version"] ? "2" : "1",
                            ["recommend_url"] = BaseUrl + "/files/recommend.json", ["recommend_expire"] = 60
                        };
                    }
                case "getTagV2":
                    return Conditions();
                case "version":
                    // 没有比当前目录更新的版本：time 为空即无更新，content 是本版本的说明
                    return new JObject { ["time"] = "", ["download_url"] = "", ["content"] = "版本 " + Need(f, "version") };
                case "searchRecommend":
                    return new JObject { ["recommend"] = _catalogue["search_recommend"] };
                case "userTrialActivity":
                    // 新用户与老用户的会员活动：体验 7 天，活动至 30 天后止；open_member 是开通会员的提示，其支付页是一张普通页面，买不成；图片都是空白占位图
                    return new JArray(new[] { "new_user", "old_user", "open_member" }.Select(n => new JObject(new[] { "popup_url", "popup_register_url", "popup_result_url", "bind_tel_url", "click_font_url", "nav_url", "nav_button_url", "member_nav_url", "member_nav_button_url" }
                        .Select(k => new JProperty(k, BaseUrl + "/files/img/" + n + "_" + k + ".png"))) { ["name"] = n, ["day"] = 7, ["end_date"] = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"), ["user_center_url"] = n == "open_member" ? Page("member_pay") : "" }));

                // 注册与登录
                case "getCode":
                    {
                        string phone = Need(f, "phone");
                        if (phone.Length != 11 || !phone.All(char.IsDigit)) throw new ApiError(11, "手机号格式错误");
                        // The code is only kept in Codes and printed to the console; no message
                        // goes to the phone.
                        string code = new Random().Next(100000, 1000000).ToString();
                        Codes[phone] = code;
                        Console.WriteLine("Verification code for " + phone + ": " + code);
                        return new JObject();
                    }
                case "register":
                    {
                        string phone = Need(f, "phone");
                        CheckCode(phone, Need(f, "captcha"));
                        if (_users.ContainsKey(phone)) throw new ApiError(13, "该手机号已注册");
                        u = NewUser(phone, Need(f, "password"), null);
                        return UserInfo(u, NewToken(u));
                    }
                case "login":
                    if (!string.IsNullOrEmpty(f["token"]) && _tokens.ContainsKey(f["token"]))
                        return UserInfo(_tokens[f["token"]], f["token"]);
                    if (!_users.TryGetValue(Need(f, "username"), out u) || u.Password != Need(f, "password"))
                        throw new ApiError(14, "账号或密码错误");
                    return UserInfo(u, NewToken(u));
                case "modifyInfo":
                    u = Auth(f);
                    CheckCode(Need(f, "phone"), Need(f, "captcha"));
                    if (_users.ContainsKey(f["phone"])) throw new ApiError(13, "该手机号已注册");
                    _users.Remove(u.Phone);
                    u.Phone = f["phone"];
                    _users[u.Phone] = u;
                    return UserInfo(u, f["token"]);
                case "agreement":
                    Auth(f).IsAgree = "1";
                    return null;
                case "getWxQrCode":
                    return new JObject { ["url"] = BaseUrl + "/files/img/qrcode.png", ["ticket"] = Guid.NewGuid().ToString("N"), ["rate"] = 2, ["expire"] = 60 };
                case "checkWxLogin":
                    Need(f, "ticket");
                    // Every poll gets error 15 (waiting for a scan), whatever the ticket, so a
                    // WeChat login never completes here.
                    throw new ApiError(15, "等待扫码");
                case "getUserData":
                    u = Auth(f);
                    return new JObject { ["dowload_num"] = u.Downloads, ["collection_num"] = Tags(u).Sum(c => c.Fonts.Count), ["group_num"] = u.Follows.Count };
                case "userExtend":
                    u = Auth(f);
                    return new JObject { ["vip_type"] = u.VipType, ["user_expire"] = "", ["coupon_num"] = 0, ["special_info"] = "" };
                case "userTrial":
                    Auth(f);
                    // Every trial request is refused once the token check passes.
                    throw new ApiError(30, "试用申请需要支付确认");

                // 字体与搜索
                case "getInfo":
                    {
                        JObject font = Font(Int(Need(f, "fontid")));
                        return new JObject
                        {
                            ["fontid"] = font["fontid"], ["font_name"] = font["fontname"], ["cover_img"] = FontJson(font)["image"], ["content_img"] = FontJson(font)["image"],
                            ["made_time"] = "", ["describe"] = font["describe"], ["designer"] = font["designer"], ["provider"] = "", ["video"] = "", ["apply_img"] = "",
                            ["tags"] = font["tags"], ["type_info"] = font["type"], ["language"] = font["language"], ["punctuation"] = "",
                            ["intro_img"] = new JArray(), ["ft_apply"] = new JArray(),
                            ["font_list"] = new JArray(_fonts.Where(x => (string)x["sort_name"] == (string)font["sort_name"]).Select(x => new JObject { ["name"] = x["fontname"], ["image"] = FontJson(x)["image"] }))
                        };
                    }
                case "getFontsImg":
                    {
                        string text = HttpUtility.UrlEncode(f["text"] ?? "");
                        return new JObject { ["lists"] = new JArray(Ids(Need(f, "font_ids")).Select(Font).Select(x => new JObject
                        {
                            ["fontid"] = x["fontid"], ["image"] = BaseUrl + "/files/img/" + x["fontid"] + "_text.png?text=" + text, ["night_image"] = BaseUrl + "/files/img/" + x["fontid"] + "_text_night.png?text=" + text
                        })) };
                    }
                case "getSearch":
                    {
                        string key = Need(f, "text").Trim().ToLowerInvariant();
                        List<int> ids = _fonts.Where(x => new[] { "fontname", "ps_name", "sort_name", "keyword" }.Any(c => ((string)x[c]).ToLowerInvariant().Contains(key))
                            || _catalogue["classes"].SelectMany(c => c["data"]).Any(t => (string)t["tagname"] == key && ((string)x["tags"]).Split(',').Contains((string)t["tagid"])))
                            .OrderBy(x => (int)x["heat"]).Select(x => (int)x["fontid"]).ToList();
                        string encrypt = Guid.NewGuid().ToString("N");
                        _searches[encrypt] = ids;
                        // page 是发起搜索的页面（如 cloud），答第一页，其余页凭 encrypt 取
                        return new JObject { ["fids"] = Page(ids, 1), ["page_count"] = (ids.Count + PageSize - 1) / PageSize, ["encrypt"] = encrypt };
                    }
                case "searchPage":
                    if (!_searches.ContainsKey(Need(f, "encrypt"))) throw new ApiError(41, "搜索已过期");
                    return new JObject { ["fids"] = Page(_searches[f["encrypt"]], Int(Need(f, "page"))) };
                case "praiseInfo":
                    return new JObject(Ids(Need(f, "font_ids")).Distinct().Select(id => new JProperty(id.ToString(), _praise.TryGetValue(id, out int n) ? n : 0)));
                case "praise":
                    u = Auth(f);
                    foreach (int id in Ids(f["praise_ids"]).Where(id => id > 0 && !u.Praise.Contains(id))) { u.Praise.Add(id); _praise[id] = (_praise.TryGetValue(id, out int n) ? n : 0) + 1; }
                    foreach (int id in Ids(f["un_praise_ids"]).Where(u.Praise.Contains)) { u.Praise.Remove(id); _praise[id]--; }
                    return null;
                case "myPraise":
                    return new JObject { ["fonts"] = new JArray(Auth(f).Praise) };
                case "getUseFonts":
                    u = Auth(f);
                    return new JObject { ["active"] = string.Join(",", u.Recent), ["active_info"] = FontsJson(u.Recent) };
                case "fontDown":
                    u = Auth(f);
                    foreach (int id in Ids(Need(f, "download_ids"))) { u.Downloads++; u.Recent.Remove(id); u.Recent.Insert(0, id); }
                    return null;
                case "fontActivate":
                    u = Auth(f);
                    u.Activated = u.Activated.Union(Ids(f["add_fonts"])).Except(Ids(f["un_add_fonts"])).ToList();
                    return null;
                case "userSetup":
                    Auth(f).Activate = Need(f, "activate");
                    return null;
                case "sendLocalFonts":
                    u = Auth(f);
                    return new JObject { ["fonts"] = new JArray(JArray.Parse(HttpUtility.UrlDecode(Need(f, "font_info"), Encoding.UTF8)).Select(x => new JObject { ["font_id"] = LocalFontId(u, x) })) };
                case "discern":
                    {
                        // 记下这次识别，补齐结果凭 unique_id 上报
                        string uniqueId = Guid.NewGuid().ToString("N");
                        _discerns[uniqueId] = Need(f, "file_name");
                        List<string> names = (f["discern_fonts"] ?? "").Split(',').Concat((f["un_discern_fonts"] ?? "").Split(',')).Where(s => s != "").ToList();
                        return new JObject { ["unique_id"] = uniqueId, ["fonts"] = FontsJson(_fonts.Where(x => names.Contains((string)x["ps_name"]) || names.Contains((string)x["fontname"])).Select(x => (int)x["fontid"])) };
                    }
                case "discernResult":
                    if (!_discerns.Remove(Need(f, "unique_id"))) throw new ApiError(42, "识别记录不存在: " + f["unique_id"]);
                    return null;

                // 标签（我的字体）
                case "getMyTag":
                    u = Auth(f);
                    return new JObject { ["tag_version"] = u.TagVersion.ToString(), ["is_new"] = f["tag_version"] == u.TagVersion.ToString() ? "0" : "1", ["tag"] = new JArray(Tags(u).Select(CollectJson)) };
                case "createCollect":
                    {
                        u = Auth(f);
                        string tagName = Need(f, "collect_name").Trim();
                        if (Tags(u).Any(c => c.Name == tagName)) throw new ApiError(20, "已存在该分类标签");
                        Collect tag = new Collect { Id = ++_nextId, Owner = u, Name = tagName };
                        _collects.Add(tag);
                        u.TagVersion++;
                        return new JObject { ["id"] = tag.Id };
                    }
                case "modifyCollect":
                    {
                        Collect tag = OwnTag(f, "id");
                        tag.Name = Need(f, "collect_name");
                        tag.Desc = string.IsNullOrEmpty(f["desc"]) ? tag.Desc : f["desc"];
                        tag.IsEncrypt = string.IsNullOrEmpty(f["is_encrypt"]) ? tag.IsEncrypt : f["is_encrypt"];
                        tag.EncryptStr = string.IsNullOrEmpty(f["encrypt_str"]) ? tag.EncryptStr : f["encrypt_str"];
                        tag.Img = string.IsNullOrEmpty(f["collect_img"]) ? tag.Img : f["collect_img"];
                        tag.Owner.TagVersion++;
                        return new JObject { ["id"] = tag.Id };
                    }
                case "deleCollect":
                    {
                        Collect tag = OwnTag(f, "id");
                        if (tag.IsDefault == "1") throw new ApiError(21, "默认标签不能删除");
                        _collects.Remove(tag);
                        tag.Owner.TagVersion++;
                        return null;
                    }
                case "addLike":
                case "deleteLike":
                    {
                        u = Auth(f);
                        int fontId = Int(Need(f, "font_id"));
                        // 目录中的字体，或用户自己的本地字体（sendLocalFonts 给的 id）
                        if (!u.Local.ContainsKey(fontId)) Font(fontId);
                        // addLike 给出字体应在的全部标签（"" 即不在任何标签），deleteLike 给出要移出的标签
                        List<Collect> given = (name == "addLike" ? f["collect_id"] ?? "" : Need(f, "collect_id")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => OwnTag(u, id)).ToList();
                        foreach (Collect tag in name == "addLike" ? Tags(u).ToList() : given)
                        {
                            if (name == "deleteLike" || !given.Contains(tag)) tag.Fonts.Remove(fontId);
                            else if (!tag.Fonts.Contains(fontId)) tag.Fonts.Insert(0, fontId);
                        }
                        u.TagVersion++;
                        return null;
                    }
                case "getTagInfo":
                    {
                        Collect tag = OwnTag(f, "tag_id");
                        // 不给页码时答全部字体
                        int page = string.IsNullOrEmpty(f["page"]) ? 0 : Math.Max(1, Int(f["page"]));
                        JObject info = CollectJson(tag);
                        info["fonts"] = TagFontsJson(tag.Owner, page == 0 ? tag.Fonts : tag.Fonts.Skip((page - 1) * PageSize).Take(PageSize));
                        info["page_count"] = (tag.Fonts.Count + PageSize - 1) / PageSize;
                        return new JObject { ["tag_info"] = new JArray(info) };
                    }
                case "tagSort":
                    {
                        u = Auth(f);
                        List<Collect> order = Need(f, "tagIds").Split(',').Select(id => OwnTag(u, id)).ToList();
                        _collects.RemoveAll(order.Contains);
                        _collects.AddRange(order);
                        u.TagVersion++;
                        return null;
                    }

                // 合集
                case "pubCollect":
                    {
                        Collect tag = OwnTag(f, "id");
                        if (tag.Fonts.Count == 0) throw new ApiError(22, "合集中没有字体");
                        tag.Name = Need(f, "collect_name");
                        tag.Desc = f["collect_desc"] ?? "";
                        tag.IsEncrypt = f["is_encrypt"] == "1" ? "1" : "0";
                        tag.EncryptStr = f["encrypt_str"] ?? "";
                        tag.Img = string.IsNullOrEmpty(f["img"]) ? BaseUrl + "/files/img/collect" + tag.Id + ".png" : f["img"];
                        tag.Mark = f["tag_id"] ?? "";
                        tag.Published = true;
                        return new JObject { ["id"] = tag.Id, ["info_url"] = Page("coll_info") + "?id=" + tag.Id };
                    }
                case "getMyPublishCollect":
                    u = Auth(f);
                    // 用户有字体的标签都可发布：pubCollect 之前 is_publish 为 "0"（草稿）
                    return new JObject { ["collection"] = new JArray(Tags(u).Where(c => c.Fonts.Count > 0 || c.Published).Select(CollectJson)) };
                case "getCollectList":
                    {
                        List<Collect> list = _collects.Where(c => c.Published && c.IsEncrypt != "1").OrderByDescending(c => c.Visits).ToList();
                        int page = Math.Max(1, Int(f["page"] ?? "1"));
                        return new JObject { ["collection"] = new JArray(list.Skip((page - 1) * PageSize).Take(PageSize).Select(CollectJson)), ["page_count"] = (list.Count + PageSize - 1) / PageSize };
                    }
                case "searchCollection":
                    {
                        string key = Need(f, "text");
                        return new JObject { ["collection"] = new JArray(_collects.Where(c => c.Published && c.IsEncrypt != "1" && (c.Name.Contains(key) || c.Desc.Contains(key))).Select(CollectJson)) };
                    }
                case "getCollectInfo":
                    {
                        Collect c = _collects.FirstOrDefault(x => x.Published && x.Id.ToString() == Need(f, "encipher_id"));
                        if (c == null) throw new ApiError(23, "合集不存在");
                        c.Visits++;
                        return new JObject { ["font_ids"] = FontsJson(c.Fonts) };
                    }
                case "getCollectTag":
                    return new JObject { ["data"] = _catalogue["marks"] };
                case "followCollect":
                    {
                        u = Auth(f);
                        Collect c = _collects.FirstOrDefault(x => x.Published && x.Id.ToString() == Need(f, "collect_id"));
                        if (c == null) throw new ApiError(23, "合集不存在");
                        u.Follows.Remove(c.Id);
                        if (f["type"] != "0") u.Follows.Add(c.Id);
                        u.FollowVersion++;
                        return null;
                    }
                case "getMyCollect":
                    u = Auth(f);
                    return new JObject
                    {
                        ["follow_version"] = u.FollowVersion.ToString(), ["is_new"] = f["collect_version"] == u.FollowVersion.ToString() ? "0" : "1",
                        ["follow"] = new JArray(u.Follows.Select(id => CollectJson(_collects.First(c => c.Id == id)))), ["collection"] = new JArray(Tags(u).Select(CollectJson))
                    };
                case "checkCollectUpdate":
                    u = Auth(f);
                    return new JObject { ["is_new"] = Need(f, "collect_version") == u.FollowVersion.ToString() ? "0" : "1" };

                // 购物车、授权与订单（订单始终未支付）
                case "addCarts":
                    u = Auth(f);
                    u.Cart = u.Cart.Union(Ids(Need(f, "fids")).Select(id => Font(id).Value<int>("fontid"))).ToList();
                    return Cart(u);
                case "delCarts":
                    u = Auth(f);
                    u.Cart = u.Cart.Except(Ids(Need(f, "fids"))).ToList();
                    return Cart(u);
                case "getCarts":
                    return Cart(Auth(f));
                case "getAuth":
                    return new JArray(_catalogue["auth"].Select(a => new JObject { ["id"] = a["id"], ["name"] = a["name"], ["image"] = BaseUrl + "/files/img/auth" + a["id"] + ".png", ["brands"] = Brands(a["brands"]) }));
                case "getBrand":
                    {
                        JToken auth = _catalogue["auth"].FirstOrDefault(a => (string)a["id"] == Need(f, "auth_id"));
                        if (auth == null) throw new ApiError(31, "授权类别不存在");
                        return Brands(auth["brands"]);
                    }
                case "getAllBrand":
                    return Brands(_catalogue["auth"].SelectMany(a => a["brands"]));
                case "getPrice":
                    {
                        Auth(f);
                        List<int> ids = Ids(Need(f, "fids"));
                        int price = (int)Brand(Need(f, "brand_id"))["price"] * ids.Count;
                        return new JObject { ["price"] = price, ["total_price"] = price, ["favorable_price"] = price, ["fids"] = string.Join(",", ids) };
                    }
                case "subOrder":
                    {
                        u = Auth(f);
                        List<int> ids = Ids(Need(f, "fids"));
                        // carts_error 为 1：有字体已在该用户未支付的订单中
                        string cartsError = _orders.Any(o => (string)o["uid"] == u.Uid && Ids((string)o["fids"]).Intersect(ids).Any()) ? "1" : "0";
                        JObject order = new JObject { ["order_id"] = "SO" + (++_nextId), ["uid"] = u.Uid, ["fids"] = string.Join(",", ids), ["price"] = (int)Brand(Need(f, "brand_id"))["price"] * ids.Count, ["status"] = "unpaid" };
                        _orders.Add(order);
                        return new JObject { ["order_id"] = order["order_id"], ["jump_url"] = Page("pay") + "?order=" + order["order_id"], ["carts_error"] = cartsError, ["status"] = "unpaid" };
                    }
                case "getUnpaid":
                    u = Auth(f);
                    return new JObject { ["num"] = _orders.Count(o => (string)o["uid"] == u.Uid && (string)o["status"] == "unpaid"), ["expire"] = 30 };

                // 企业会员：授权字体取自目录的 enterprise（只有测试自己的调用能让用户成为企业会员）
                case "eVipInfo":
                case "eVipInfoV2":
                    {
                        u = Enterprise(f);
                        JToken e = _catalogue["enterprise"];
                        return new JObject
                        {
                            ["content"] = e["company"] + "的企业商用授权", ["font_ids"] = e["font_ids"], ["unfont_ids"] = e["unfont_ids"], ["fonts"] = new JArray(), ["unfonts"] = new JArray(),
                            ["download_url"] = BaseUrl + "/files/evip/" + u.Uid + ".zip", ["unfont_download_url"] = ""
                        };
                    }
                case "eVipTag":
                    {
                        Enterprise(f);
                        // 企业自己的一类标签：其已授权字体的风格
                        List<string> tags = Ids((string)_catalogue["enterprise"]["font_ids"]).SelectMany(id => ((string)Font(id)["tags"]).Split(',')).ToList();
                        JArray data = new JArray(_catalogue["classes"][0]["data"].Where(t => tags.Contains((string)t["tagid"])).Select(t => t.DeepClone()));
                        return new JObject { ["tags"] = new JArray(new JObject { ["classname"] = "企业字体", ["classkey"] = "evip", ["data"] = data }), ["show_list"] = new JArray() };
                    }

                // 上传到用户云
                case "ossPassword":
                    {
                        // ALiYunOssUpload 用 secret_key 解出 oss_info：上传到 Aliyun.OSS 替身的存储设置
                        string key = Guid.NewGuid().ToString("N").Substring(0, 8);
                        string config = new JObject { ["keyId"] = "stand-in", ["keySecret"] = "stand-in", ["endPoint"] = BaseUrl, ["securityToken"] = "", ["bucket"] = "fontservice", ["ossPath"] = "fonts", ["aiFontPath"] = "ocr" }.ToString(Formatting.None);
                        return new JObject { ["secret_key"] = key, ["oss_info"] = OssEncrypt(config, key) };
                    }
                case "uploadingFont":
                    u = Auth(f);
                    u.Uploading = u.Uploading.Union(Ids(Need(f, "font_ids"))).ToList();
                    return null;
                case "isUpload":
                    u = Auth(f);
                    foreach (int id in Ids(Need(f, "font_ids")).Where(u.Uploading.Contains).ToList()) { u.Uploading.Remove(id); u.Uploaded.Add(id); }
                    return null;
                case "uploadingList":
                    return new JObject { ["fonts"] = new JArray(Auth(f).Uploading) };
                case "myUpFonts":
                    return new JObject { ["fonts"] = new JArray(Auth(f).Uploaded.Take(Int(f["page"] ?? "1") * PageSize)) };
                case "delUpFonts":
                    u = Auth(f);
                    u.Uploading = u.Uploading.Except(Ids(Need(f, "font_ids"))).ToList();
                    return null;
                case "delLocalFonts":
                    u = Auth(f);
                    u.Uploaded = u.Uploaded.Except(Ids(Need(f, "font_ids"))).ToList();
                    return null;

                // 图片识别：以目录中的字体作答
                case "aIFontImg":
                    {
                        Auth(f);
                        string ticket = Guid.NewGuid().ToString("N");
                        string file = Need(f, "ossFile");
                        // The three fonts are picked by a hash of each PostScript name joined with
                        // the file name, not by looking at the image. Where string hashes are
                        // randomised per process, the pick can change between runs.
                        List<int> ids = _fonts.OrderBy(x => Math.Abs(((string)x["ps_name"] + file).GetHashCode() % 97)).Take(3).Select(x => (int)x["fontid"]).ToList();
                        _ocr[ticket] = new JArray(new JObject
                        {
                            ["chinesestr"] = "示例文字", ["fonts"] = FontsJson(ids), ["recommend_data"] = new JArray(ids.Skip(1)),
                            ["left"] = 0, ["top"] = 0, ["right"] = 100, ["bottom"] = 40
                        });
                        return new JObject { ["ticket"] = ticket, ["result_url"] = BaseUrl + "/files/ocr/" + ticket + ".json", ["rate"] = 1, ["expire"] = 30 };
                    }
                case "aIFontResult":
                    Auth(f);
                    if (!_ocr.ContainsKey(Need(f, "ticket"))) throw new ApiError(60, "识别任务不存在");
                    return _ocr[f["ticket"]];

                // 统计与反馈：核对必填项后收下（clientError 不核对，否则其报错又引出新的报错）
                case "plusDuration":
                    Need(f, "duration");
                    return null;
                case "InstallLog":
                    Need(f, "type");
                    return null;
                case "getSoftware":
                    Need(f, "soft_info");
                    return null;
                case "OpenClient":
                    Need(f, "par");
                    return null;
                case "fontDuration":
                case "aIImgLog":
                case "clickOrder":
                    Auth(f);
                    return null;
                case "plusInstall":
                case "plusView":
                case "clientError":
                    return null;
            }
            throw new ApiError(404, "接口不存在: " + name);
        }

        private string Page(string name)
        {
            return BaseUrl + "/pages/" + name;
        }

        private static string Need(NameValueCollection f, string key)
        {
            if (string.IsNullOrEmpty(f[key])) throw new ApiError(2, "缺少参数: " + key);
            return f[key];
        }

        private static int Int(string value)
        {
            int i;
            if (!int.TryParse(value, out i)) throw new ApiError(2, "参数错误: " + value);
            return i;
        }

        private static List<int> Ids(string csv)
        {
            return (csv ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Int).ToList();
        }

        private static string Page(List<int> ids, int page)
        {
            return string.Join(",", ids.Skip((page - 1) * PageSize).Take(PageSize));
        }

        private User Auth(NameValueCollection f)
        {
            User u;
            if (!_tokens.TryGetValue(Need(f, "token"), out u)) throw new ApiError(3, "登录已失效，请重新登录", "120");
            return u;
        }

        private User Enterprise(NameValueCollection f)
        {
            User u = Auth(f);
            if (u.VipType != "evip") throw new ApiError(50, "非企业会员");
            return u;
        }

        /// <summary>
        /// Makes the user holding this token an enterprise (evip) user. Like a payment, no request or
        /// setting reaches this: only a test's own call does.
        /// </summary>
        public void MakeEnterpriseUser(string token)
        {
            lock (_lock)
                _tokens[token].VipType = "evip";
        }

        /// <summary>A user with the default tag; a QQ user (openId) has no phone until one is bound, and has agreed to the protocol.</summary>
        private User NewUser(string phone, string password, string openId)
        {
            User u = new User { Uid = (++_nextId).ToString(), Phone = phone, Password = password, OpenId = openId, Nick = openId == null ? "用户" + phone.Substring(phone.Length - 4) : "QQ用户" };
            // The QQ user is an old account that agreed to the protocol long ago
            if (openId != null) u.IsAgree = "1";
            _users[phone] = u;
            _collects.Add(new Collect { Id = ++_nextId, Owner = u, Name = "我的收藏", IsDefault = "1" });
            return u;
        }

        /// <summary>
        /// The QQ sign-in page: its body carries in the attribute PersonLoginData the login answer of the
        /// stand-in's QQ user, an account the service knew before (no phone), as LoginByQQWindow reads it.
        /// </summary>
        private string QqLoginPage()
        {
            User u = _users.Values.FirstOrDefault(x => x.OpenId != null) ?? NewUser("", null, Guid.NewGuid().ToString("N"));
            return "<html><body PersonLoginData=\"" + HttpUtility.HtmlAttributeEncode(UserInfo(u, NewToken(u)).ToString(Formatting.None)) + "\">QQ 登录</body></html>";
        }

        private void CheckCode(string phone, string code)
        {
            if (!Codes.ContainsKey(phone) || Codes[phone] != code) throw new ApiError(12, "验证码错误");
            Codes.Remove(phone);
        }

        private string NewToken(User u)
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = u;
            return token;
        }

        private JObject UserInfo(User u, string token)
        {
            return new JObject
            {
                ["token"] = token, ["uid"] = u.Uid, ["uname"] = u.Phone, ["nick_name"] = u.Nick, ["telephone"] = u.Phone,
                ["email"] = "", ["head"] = BaseUrl + "/files/img/head" + u.Uid + ".png", ["is_agree"] = u.IsAgree, ["type"] = "1", ["is_first"] = "0",
                ["myinfo_url"] = Page("myinfo"), ["update_pwd_url"] = Page("update_pwd"), ["shop_url"] = Page("shop"), ["my_order"] = Page("my_order"),
                ["vip_type"] = u.VipType, ["vip_company"] = u.VipType == "evip" ? _catalogue["enterprise"]["company"] : "", ["expire"] = 30,
                // 新用户：在此注册的；老用户：服务原有的（QQ 用户）。会员购买页与升级页只是普通页面，买不成
                ["trial_type"] = u.OpenId == null ? 1 : 2, ["zjw_user_buy"] = Page("member_buy"), ["vip_url"] = Page("vip_upgrade")
            };
        }

        private IEnumerable<Collect> Tags(User u)
        {
            return _collects.Where(c => c.Owner == u);
        }

        private Collect OwnTag(NameValueCollection f, string key)
        {
            return OwnTag(Auth(f), Need(f, key));
        }

        private Collect OwnTag(User u, string id)
        {
            Collect tag = _collects.FirstOrDefault(c => c.Owner == u && c.Id.ToString() == id);
            if (tag == null) throw new ApiError(24, "标签不存在: " + id);
            return tag;
        }

        /// <summary>A tag or collection as the client's FontAggregation and SelfFontTag read it.</summary>
        private JObject CollectJson(Collect c)
        {
            return new JObject
            {
                ["id"] = c.Id.ToString(), ["collect_name"] = c.Name, ["name"] = c.Name, ["collect_desc"] = c.Desc, ["is_default"] = c.IsDefault, ["is_encrypt"] = c.IsEncrypt,
                ["img"] = c.Img, ["is_edit"] = "1", ["is_publish"] = c.Published ? "1" : "0", ["add_time"] = c.AddTime, ["info_url"] = Page("coll_info") + "?id=" + c.Id,
                ["reason"] = "", ["platform_type"] = "1", ["visits"] = c.Visits, ["fonts"] = new JArray(c.Fonts), ["font_num"] = c.Fonts.Count,
                ["follow_num"] = _users.Values.Count(x => x.Follows.Contains(c.Id)), ["tag_id"] = c.Mark,
                ["user_id"] = c.Owner.Uid, ["user_name"] = c.Owner.Nick, ["user_head"] = BaseUrl + "/files/img/head" + c.Owner.Uid + ".png"
            };
        }

        private JObject Cart(User u)
        {
            return new JObject { ["fids"] = string.Join(",", u.Cart), ["fonts"] = FontsJson(u.Cart), ["num"] = u.Cart.Count };
        }

        private JArray Brands(IEnumerable<JToken> brands)
        {
            return new JArray(brands.Select(b => new JObject { ["id"] = b["id"], ["name"] = b["name"], ["image"] = BaseUrl + "/files/img/brand" + b["id"] + ".png", ["price"] = b["price"] }));
        }

        private JToken Brand(string id)
        {
            JToken brand = _catalogue["auth"].SelectMany(a => a["brands"]).FirstOrDefault(b => (string)b["id"] == id);
            if (brand == null) throw new ApiError(31, "授权品牌不存在");
            return brand;
        }

        /// <summary>A local font's id: the catalogue's when its PostScript name is there, else one kept for its MD5, above 2000000 as
        /// the client's upload (MyFontViewModel.GetFontsToBeUpload) expects of a user's own fonts.</summary>
        private int LocalFontId(User u, JToken font)
        {
            JObject known = _fonts.FirstOrDefault(x => (string)x["ps_name"] == (string)font["ps_name"]);
            if (known != null) return (int)known["fontid"];
            string key = (string)font["md5"] ?? (string)font["ps_name"] ?? "";
            if (!_localFonts.ContainsKey(key)) _localFonts[key] = 2000000 + _localFonts.Count + 1;
            u.Local[_localFonts[key]] = font;
            return _localFonts[key];
        }

        /// <summary>A tag's fonts as LanvaVex reads them: the catalogue's, and the owner's own local fonts with their name, PostScript
        /// name, MD5 and upload status (0 not uploaded, 1 uploading, 2 uploaded).</summary>
        private JArray TagFontsJson(User u, IEnumerable<int> ids)
        {
            return new JArray(ids.Select(id => !u.Local.TryGetValue(id, out JToken l) ? FontsJson(new[] { id }).FirstOrDefault() : new JObject
            {
                ["fontid"] = id, ["fontname"] = l["font_name"], ["ps_name"] = l["ps_name"], ["md5"] = l["md5"],
                ["status"] = u.Uploaded.Contains(id) ? 2 : u.Uploading.Contains(id) ? 1 : 0
            }).Where(x => x != null));
        }

        // The salts ALiYunOssUpload (004) appends to secret_key for the key and iv; the service must use the same values.
        private const string OssKeySalt = "<KEY_SALT>", OssIvSalt = "<IV_SALT>";

        /// <summary>oss_info as ALiYunOssUpload.AESDecrypt reads it: AES-CBC of the settings JSON, in base64.</summary>
        private static string OssEncrypt(string text, string key)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Bytes16(key + OssKeySalt);
                aes.IV = Bytes16(key + OssIvSalt);
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>The first 16 UTF-8 bytes of the text, zero-padded, as the client sizes its AES key and iv.</summary>
        private static byte[] Bytes16(string text)
        {
            byte[] bytes = new byte[16], source = Encoding.UTF8.GetBytes(text);
            Array.Copy(source, bytes, Math.Min(16, source.Length));
            return bytes;
        }

        /// <summary>
        /// The per-user files the client fetches by the AES-encrypted user id (key and iv from
        /// getBaseInfo): the web-activated fonts, or the user's settings.
        /// </summary>
        private JObject UserFile(string encryptedUid, bool activate)
        {
            string uid;
            try
            {
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(_aesKey);
                    aes.IV = Encoding.UTF8.GetBytes(_aesIv);
                    byte[] data = Convert.FromBase64String(encryptedUid);
                    uid = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception) { return null; }
            User u = _users.Values.FirstOrDefault(x => x.Uid == uid);
            if (u == null) return null;
            return activate
                ? new JObject { ["zjfontcool"] = new JArray(u.Activated.Select(id => new JObject { ["fid"] = id.ToString(), ["batchno"] = "1" })) }
                : new JObject { ["activate"] = u.Activate };
        }
    }
}
