/*
 * Lets a generic dictionary round-trip through XmlSerializer by writing each entry as an item
 * element that holds a key element and a value element, each filled by an XmlSerializer for that
 * type. WriteXml emits only the item elements, and ReadXml reads them back into this instance with
 * Add.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace SLPhotos.Codes
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>: Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // IsEmptyElement must be read before Read moves past the wrapper element; for an empty
            // element nothing follows, so the method returns with no entries added.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key =(TKey) keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value =(TValue) valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws on a key that is already present, so duplicate keys in the XML stop
                // the read.
                this.Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace between items so the loop test sees either the next item or the
                // closing element.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
