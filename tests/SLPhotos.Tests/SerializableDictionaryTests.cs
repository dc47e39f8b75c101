/*
 * Round-trips a SerializableDictionary<string, int> through XmlSerializer: the XML must have a
 * "dictionary" root with one "item" per entry, each holding "key" and "value" in insertion order,
 * and reading it back must give the same pairs.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SLPhotos.Codes;
using Xunit;

namespace SLPhotos.Tests
{
    public class SerializableDictionaryTests
    {
        [Fact]
        public void WritesItemsWithKeyAndValueAndReadsThemBack()
        {
            var d = new SerializableDictionary<string, int> { ["streetfan"] = 130, ["lakeside"] = 5 };
            var xs = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var w = new StringWriter();
            xs.Serialize(w, d);

            var root = XElement.Parse(w.ToString());
            Assert.Equal("dictionary", root.Name.LocalName);
            Assert.Equal(new[] { "streetfan=130", "lakeside=5" },
                root.Elements("item").Select(i => i.Element("key").Value + "=" + i.Element("value").Value));

            var back = (SerializableDictionary<string, int>)xs.Deserialize(new StringReader(w.ToString()));
            // Both sides are sorted by key so the check does not hang on enumeration order.
            Assert.Equal(d.OrderBy(p => p.Key), back.OrderBy(p => p.Key));
        }
    }
}
