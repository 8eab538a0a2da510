/*
 * Carries one error report for the server. The constructor copies the caller's token, message,
 * tag, module, level and the optional request, response and replacement-software strings into
 * settable properties. LoggerHelper.WriteError builds one and passes it to
 * Service.Proxy.BugFeedback on a thread-pool thread.
 */
using EvriVio.GeneralTools.StaticMethod;

namespace EvriVio.FontLogic.Utils
{
    public class BugToWeb
    {
        public BugToWeb(string token, string error_info, string error_tag, string module, ErrorLevel errorLevel, string request_content = "", string response_content = "", string replaceSoftName = "", string replaceSoftVersion = "")
        {
            Token = token;
            ExceptionMessage = error_info;
            ErrorTag = error_tag;
            Module = module;
            ErrorLevel = errorLevel;
            RequestContent = request_content;
            ResponseContent = response_content;
            ReplaceSoftName = replaceSoftName;
            ReplaceSoftVersion = replaceSoftVersion;
            // OtherInfo is filled once, at construction, from HardwareVersion.GetPhisicalMemory
            // and Register.Get45PlusFromRegistry, so every report carries that snapshot.
            OtherInfo = "Memory:" + HardwareVersion.GetPhisicalMemory() + "  DonetVersion:" + Register.Get45PlusFromRegistry();
        }
        public string Token { get; set; }
        public string ExceptionMessage { get; set; }
        public string ErrorTag { get; set; }
        public string Module { get; set; }
        public ErrorLevel ErrorLevel { get; set; }
        public string RequestContent { get; set; }
        public string ResponseContent { get; set; }
        public string ReplaceSoftName { get; set; }
        public string ReplaceSoftVersion { get; set; }
        public string OtherInfo { get; set; } = "";
    }
}
