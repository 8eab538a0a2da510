/*
 * Checks that an object survives XmlUtil serialization to XML and back, keeping Chinese text and
 * an int intact.
 */
using EvriVio.GeneralTools.StaticMethod;
using Xunit;

namespace EvriVio.Tests
{
    public class XmlUtilTests
    {
        public class Item
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void SerializeThenDeserializeGivesTheSameObject()
        {
            var xml = XmlUtil.Serializer(typeof(Item), new Item { Name = "字体", Size = 12 });
            // Deserialize returns object, hence the cast.
            var back = (Item)XmlUtil.Deserialize(typeof(Item), xml);
            Assert.Equal("字体", back.Name);
            Assert.Equal(12, back.Size);
        }
    }
}
