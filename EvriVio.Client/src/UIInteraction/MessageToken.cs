/*
 * String tokens for MvvmLight's Messenger. A recipient gets a message only when it registered for
 * the same message type and a token equal to the one passed to Send. Each value here is its own
 * field name, so all values differ and no two tokens can deliver to each other's listeners.
 * Payload types are not fixed here, so sender and receiver must agree on the type for each token.
 */
namespace EvriVio.Client.UIInteraction
{
    /// <summary>
    /// Messenger 消息的令牌，每个令牌是唯一的字符串
    /// </summary>
    public static class MessageToken
    {
        /// <summary>
        /// These are static readonly rather than const, so they cannot be used as switch case
        /// labels or attribute arguments; compare them with == instead.
        /// </summary>
        public static readonly string AddLocalFont = "AddLocalFont";
        public static readonly string AddToShoppingCart = "AddToShoppingCart";
        public static readonly string AggregationDetail = "AggregationDetail";
        public static readonly string AggregationDetailType = "AggregationDetailType";
        public static readonly string AggregationMyConcernDel = "AggregationMyConcernDel";
        public static readonly string AggregationRelease = "AggregationRelease";
        public static readonly string AggregationShare = "AggregationShare";
        /// <summary>
        /// SelfFontTag.DeleteFont sends the removed font's ID as an int with this token, so a
        /// listener must register with Register&lt;int&gt; to receive it.
        /// </summary>
        public static readonly string ChangeFontCollected = "ChangeFontCollected";
        public static readonly string CloseActivateWindow = "CloseActivateWindow";
        public static readonly string CloseWindow = "CloseWindow";
        public static readonly string CloudFontDefault = "CloudFontDefault";
        public static readonly string CloudFontRefresh = "CloudFontRefresh";
        public static readonly string CloudFontShown = "CloudFontShown";
        public static readonly string CollapseFontSearch = "CollapseFontSearch";
        public static readonly string ConcernChange = "ConcernChange";
        /// <summary>
        /// Each value repeats its field name exactly, spelling included, so a listener that
        /// registers with a literal string must copy it letter for letter.
        /// </summary>
        public static readonly string DeleteFontFronUserCloud = "DeleteFontFronUserCloud";
        public static readonly string EnterpriseFontDefault = "EnterpriseFontDefault";
        public static readonly string FontActivateRefresh = "FontActivateRefresh";
        public static readonly string FontCompletionRefresh = "FontCompletionRefresh";
        public static readonly string FontFamilyExpand = "FontFamilyExpand";
        public static readonly string FontInfo = "FontInfo";
        public static readonly string FontInstall = "FontInstall";
        public static readonly string FontSampleChapterChange = "FontSampleChapterChange";
        public static readonly string FontTagChange = "FontTagChange";
        public static readonly string FontTagCreate = "FontTagCreate";
        /// <summary>
        /// SelfFontTag.SelfFontTagDel sends the deleted tag's ID as a string with this token, after
        /// removing that tag from FontPlusUser.SelfFontTagList.
        /// </summary>
        public static readonly string FontTagDel = "FontTagDel";
        public static readonly string FontTagEdit = "FontTagEdit";
        public static readonly string FontTagMove = "FontTagMove";
        public static readonly string FontUsed = "FontUsed";
        public static readonly string FrameGoBack = "FrameGoBack";
        public static readonly string HideWindow = "HideWindow";
        public static readonly string MemberFontDefault = "MemberFontDefault";
        public static readonly string MemberUserDataRefresh = "MemberUserDataRefresh";
        public static readonly string MyFontDefault = "MyFontDefault";
        public static readonly string MyFontUnloaded = "MyFontUnloaded";
        public static readonly string OCRImageEdit = "OCRImageEdit";
        public static readonly string OCRImageEditClose = "OCRImageEditClose";
        public static readonly string OCRResult = "OCRResult";
        public static readonly string OnUploadingFontForUI = "OnUploadingFontForUI";
        public static readonly string RefreshAllFontsOfFontTag = "RefreshAllFontsOfFontTag";
        public static readonly string RefreshFeaturedFirst = "RefreshFeaturedFirst";
        public static readonly string ScreeningConditionRefresh = "ScreeningConditionRefresh";
        public static readonly string SetWindowLocation = "SetWindowLocation";
        public static readonly string SettingsChanging = "SettingsChanging";
        public static readonly string ShoppingOrderWaitting = "ShoppingOrderWaitting";
        public static readonly string ShowAuthorzationList = "ShowAuthorzationList";
        public static readonly string ShowAuthorzationOrderPage = "ShowAuthorzationOrderPage";
        public static readonly string ShowFontSearch = "ShowFontSearch";
        public static readonly string ShowMember = "ShowMember";
        public static readonly string ShowOCRImportPage = "ShowOCRImportPage";
        public static readonly string ShowResizeRectangle = "ShowResizeRectangle";
        public static readonly string ShowScreeningConditions = "ShowScreeningConditions";
        public static readonly string ShowSettings = "ShowSettings";
        public static readonly string ShowShoppingCartPage = "ShowShoppingCartPage";
        public static readonly string ShowWindowMask = "ShowWindowMask";
        public static readonly string SystemFontChanged = "SystemFontChanged";
        public static readonly string UploadFont = "UploadFont";
        public static readonly string UserCenter = "UserCenter";
        public static readonly string UserLogin = "UserLogin";
        public static readonly string UserLogout = "UserLogout";
        /// <summary>
        /// FontPlusUser.UserRefresh sends the int 1 with this token, but only when the MemberJust
        /// code differs before and after the user is reloaded.
        /// </summary>
        public static readonly string UserRefresh = "UserRefresh";
        public static readonly string VipExplain = "VipExplain";
    }
}
