/*
 * Pairs an issue number with title and body term lists, and TermCount adds both totals, so neither
 * may be null.
 */
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    public class Issue
    {
        [XmlAttribute]
        public int Number { get; set; }
        [XmlAttribute]
        public int TermCount { get { return Title.TermCount + Body.TermCount; } set { } }
        public Document Title { get; set; }
        public Document Body { get; set; }
    }
}
