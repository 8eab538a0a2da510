namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 用户信息中的取值
    /// </summary>
    public class UserMessageSchema
    {
        /// <summary>
        /// 会员活动类型（FontPlusUser.MemberActivityType，来自登录信息的 trial_type）
        /// </summary>
        public enum MemberActivityType
        {
            /// <summary>
            /// 老用户，不符合活动要求
            /// </summary>
            NotActive = 3
        }
    }
}
