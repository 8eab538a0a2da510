// Stand-in for NSoup.Nodes.Attributes: an element's attributes, read by name ("" when missing).
namespace NSoup.Nodes
{
    public class Attributes
    {
        private readonly HtmlAgilityPack.HtmlAttributeCollection _attributes;

        public Attributes(HtmlAgilityPack.HtmlAttributeCollection attributes)
        {
            _attributes = attributes;
        }

        public string this[string key]
        {
            get
            {
                HtmlAgilityPack.HtmlAttribute attribute = _attributes[key];
                return attribute == null ? "" : HtmlAgilityPack.HtmlEntity.DeEntitize(attribute.Value);
            }
        }
    }
}
