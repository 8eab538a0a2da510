// Stand-in for NSoup.Nodes.Document: the parsed page, handing on to HtmlAgilityPack.
namespace NSoup.Nodes
{
    public class Document : Element
    {
        public Document(HtmlAgilityPack.HtmlDocument doc) : base(doc.DocumentNode)
        {
        }

        /// <summary>
        /// The body element; an empty one when the page has none.
        /// </summary>
        public Element Body
        {
            get
            {
                HtmlAgilityPack.HtmlNode body = Node.SelectSingleNode("//body");
                return new Element(body ?? HtmlAgilityPack.HtmlNode.CreateNode("<body></body>"));
            }
        }
    }
}
