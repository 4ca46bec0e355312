/*
 * A term string stored as element text, with its Count as an attribute.
 */
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    public class Term
    {
        [XmlText]
        public string Name { get; set; }
        [XmlAttribute]
        public int Count { get; set; }
    }
}
