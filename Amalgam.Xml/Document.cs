/*
 * Wraps a list of terms in one XML element whose TermCount attribute adds up their counts, so
 * counts of 3 and 2 give 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    public class Document
    {
        [XmlAttribute]
        public int TermCount { get { return Terms.Sum(t => t.Count); } set { } }
        [XmlElement("Term")]
        public List<Term> Terms { get; set; }
    }
}
