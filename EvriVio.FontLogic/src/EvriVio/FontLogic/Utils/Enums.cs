/*
 * Defines the shared enumerations for host application kinds, client actions, log and error
 * levels, results of host calls, and font language. Most members take implicit consecutive values
 * from zero, so their numbers depend on position. Several names alias an earlier member and share
 * its number. FontLanguageType instead fixes Chinese = 0, Western = 2 and None = 99.
 */
namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 业务处理类型
    /// </summary>
    public enum E_SoftType { SI_Null, SI_Word, SI_PowerPoint, SI_Illustrator, SI_PhotoShop, SI_CorelDraw, SI_AfterEffect, SI_FeiXiang }
    /// <summary>
    /// 外部操作对于客户端产生的操作
    /// </summary>
    public enum InfoBehavior { Default, OpenClient, Login, Logout, CloseClient, FontDownload, FontReplace, FontReplaceBySystem, FontCollect, SearchByKeyword, SearchByCondition, Aggregation, Concern, Update, LocalCollect, FontCustom, RecentlyFont, FontTagCreate, FontTagEdit, FontTagDelete,
        RecentlyCommonUse, Search, AriseFontPreview, BI_COLLECTLOCALFONT, DataUpdating, SystemUse, 添加本地标签,
        Alternative, LocalAlternative, InstallFont, AllUpdate, FullDownloadFontLib, FeaturedFirstUpdate, HomeDataSyncFromEncrypt,
        Fetch_Draft, FontCopy, member_out,
        /// <summary>
        /// Each alias carries the same number as the member it names, so TagAdd == FontTagCreate is
        /// true, and ToString on such a value may print either name.
        /// </summary>
        AggregationConcern = Concern, TagAdd = FontTagCreate, 新建本地标签 = FontTagCreate, TagChangeName = FontTagEdit, 本地编辑标签 = FontTagEdit }
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType { Error, Behavior, UserUsed }
    /// <summary>
    /// 操作软件调用方法的反馈
    /// </summary>
    public enum E_ReturnValue
    {
        /// <summary>
        /// RV_Success = 0 is followed by a fixed run of four results per host (not existing, not
        /// installed, create failed, failed); inserting a member shifts every later value.
        /// </summary>
        RV_Success, RV_WordNotExist, RV_WordNotInstall, RV_WordCreateFail, RV_WordFail,
        RV_PptNotExist, RV_PptNotInstall, RV_PptCreateFail, RV_PptFail,
        RV_IllustratorNotExist, RV_IllustratorNotInstall, RV_IllustratorCreateFail, RV_IllustratorFail,
        RV_PhotoShopNotExist, RV_PhotoShopNotInstall, RV_PhotoShopCreateFail, RV_PhotoShopFail,
        RV_CorelDrawNotExist, RV_CorelDrawNotInstall, RV_CorelDrawCreateFail, RV_CorelDrawFail,
        RV_FeiXiangNotExist, RV_FeiXiangNotInstall, RV_FeiXiangCreateFail, RV_FeiXiangFail,
        RV_EveryNotExist, RV_FontNameNull, RV_SubFontNameNull, RV_PSFontNameNull, RV_DonotInteract,
        RV_Fail
    }
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// Error is 0, Warn 1 and Info 2; every alias below resolves to one of these, so
        /// Enum.Parse("Critical") returns Error.
        /// </summary>
        Error, Warn, Info,
        // The callers' other names for the three levels.
        Serious = Error, Tragedy = Error, Errors = Error, 一级错误 = Error, Critical = Error, ERROR = Error, HIGH = Error,
        Important = Error, Crucial = Error, HighLevelError = Error, 严重 = Error, 顶级 = Error, System = Error,
        Normal = Warn, Middle = Warn, General = Warn, 一般 = Warn, general = Warn, Default = Warn, Medium = Warn, MIDDLE = Warn,
        Warning = Warn, Common = Warn, 可能错误 = Warn, 普通 = Warn, GeneralError = Warn,
        Information = Info, Low = Info, OnlyLog = Info, Debug = Info, Minor = Info, Infomation = Info, Filter = Info, Ignore = Info
    }

    /// <summary>
    /// 字体语言类型
    /// </summary>
    public enum FontLanguageType { Chinese, Western = 2, None = 99 }
}
