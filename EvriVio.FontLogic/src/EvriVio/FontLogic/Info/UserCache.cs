/*
 * Stores login details as JSON in UserCache.dat under the user path, encrypted with the DES
 * helper. GetUser returns null when the file is missing. It falls back to the older AES format,
 * flagging IsOldAes, when the DES-decrypted text is not valid JSON. Any other failure is logged
 * and returns null. SaveUserInfoToCache clears the password unless it is remembered, records the
 * logout flag and writes the file with DES. IsOldAes is never written to disk.
 */
using System;
using System.IO;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;

namespace EvriVio.FontLogic.Info
{
    /// <summary>
    /// 本地保存的登录信息（用户目录下的 UserCache.dat，DES 加密的 JSON）
    /// </summary>
    public class UserCache
    {
        // 旧版缓存用 AES 加密，此处为占位密钥
        private const string OldAesKey = "CHANGEME";

        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginName { get; set; } = "";

        /// <summary>
        /// 登录密码（不记住密码时为空）
        /// </summary>
        public string LoingPassword { get; set; } = "";

        /// <summary>
        /// 登录令牌
        /// </summary>
        public string Token { get; set; } = "";

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool AutoLogin { get; set; }

        /// <summary>
        /// 用户已注销退出
        /// </summary>
        public bool IsLoggedOut { get; set; }

        /// <summary>
        /// 缓存是旧版 AES 格式（重新保存即转为新格式）
        /// </summary>
        [JsonIgnore]
        public bool IsOldAes { get; set; }

        /// <summary>
        /// The path is rebuilt on each call from the user path.
        /// </summary>
        private static string CachePath()
        {
            return Path.Combine(LocalTemp.GetUserPath(), "UserCache.dat");
        }

        /// <summary>
        /// 读取本地登录信息，没有或无法读取时返回 null
        /// </summary>
        public static UserCache GetUser()
        {
            try
            {
                if (!File.Exists(CachePath()))
                    return null;
                string text = File.ReadAllText(CachePath());
                try
                {
                    // Only a JsonException starts the AES fallback. An exception from DecryptDES
                    // itself goes to the outer catch and returns null.
                    return JsonConvert.DeserializeObject<UserCache>(Encrypt.DecryptDES(text));
                }
                catch (JsonException)
                {
                    // The same constant is passed as both key arguments. A failure here also ends
                    // in the outer catch.
                    UserCache cache = JsonConvert.DeserializeObject<UserCache>(Encrypt.AESDecrypt(text, OldAesKey, OldAesKey));
                    if (cache != null)
                        cache.IsOldAes = true;
                    return cache;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "读取登录缓存出错", "用户登录", ErrorLevel.Info, "", "");
                return null;
            }
        }

        /// <summary>
        /// 保存登录信息
        /// </summary>
        /// <param name="cache">登录信息</param>
        /// <param name="remember">记住密码，否则不保存密码</param>
        /// <param name="loggedOut">是否为注销退出</param>
        public static void SaveUserInfoToCache(UserCache cache, bool remember, bool loggedOut = false)
        {
            try
            {
                // A null argument saves a default entry, but the caller's variable still points to
                // null.
                cache = cache ?? new UserCache();
                // Mutates the caller's object, so its password is cleared in memory too, not only
                // in the file.
                if (!remember)
                    cache.LoingPassword = "";
                cache.IsLoggedOut = loggedOut;
                File.WriteAllText(CachePath(), Encrypt.EncryptDES(JsonConvert.SerializeObject(cache)));
                // Cleared only after a successful write; if the write throws, the flag keeps its
                // value.
                cache.IsOldAes = false;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "保存登录缓存出错", "用户登录", ErrorLevel.Info, "", "");
            }
        }
    }
}
