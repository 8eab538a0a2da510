// Stand-in for NSoup.Nodes.Element: an HTML element, handing on to HtmlAgilityPack.
namespace NSoup.Nodes
{
    public class Element
    {
        protected HtmlAgilityPack.HtmlNode Node { get; private set; }

        public Element(HtmlAgilityPack.HtmlNode node)
        {
            Node = node;
        }

        public Attributes Attributes
        {
            get { return new Attributes(Node.Attributes); }
        }
    }
}
