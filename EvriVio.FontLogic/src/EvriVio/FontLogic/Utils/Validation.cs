using System.Linq;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public class Validation
    {
        /// <summary>
        /// 是否只由数字 0-9 组成（空字符串不是）
        /// </summary>
        public static bool IsNumberic(string str)
        {
            return !string.IsNullOrEmpty(str) && str.All(c => c >= '0' && c <= '9');
        }
    }
}
