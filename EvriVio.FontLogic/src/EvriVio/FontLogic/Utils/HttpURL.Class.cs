/*
 * Pairs a request URL, which defaults to Service.Proxy.BaseUrl, with a parameter string that
 * starts empty.
 */
namespace EvriVio.FontLogic.Utils
{
    public class HttpURL
    {
        public string Url { get; set; } = Service.Proxy.BaseUrl;
        public string Parameters { get; set; } = "";
    }
}
