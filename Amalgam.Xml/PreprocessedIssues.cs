/*
 * Root element for one project's issues, written as Project with one Issue child per entry; its
 * issue and term totals are recomputed from the list on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    [XmlRoot("Project")]
    public class PreprocessedIssues
    {
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// The empty setter lets XmlSerializer write this computed attribute; any value read back
        /// in is dropped.
        /// </summary>
        [XmlAttribute]
        public int IssueCount { get { return Issues.Count(); } set { } }
        [XmlAttribute]
        public int TermCount { get { return Issues.Sum(i => i.TermCount); } set { } }
        [XmlElement("Issue")]
        public List<Issue> Issues { get; set; }
    }
}
