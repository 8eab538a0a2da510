// Stand-in for NSoup (the .NET port of jsoup): NSoupClient.Parse parses HTML with HtmlAgilityPack.
using NSoup.Nodes;

namespace NSoup
{
    public static class NSoupClient
    {
        public static Document Parse(string html)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html ?? "");
            return new Document(doc);
        }
    }
}
