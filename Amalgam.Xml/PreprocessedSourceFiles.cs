/*
 * Root element for one project's source files, sharing the Project root name with the issue set
 * but holding File children; both totals are derived from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    [XmlRoot("Project")]
    public class PreprocessedSourceFiles
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public int FileCount { get { return Files.Count(); } set { } }
        /// <summary>
        /// Each file's total needs all of that file's sections to be set, so one null section
        /// throws here.
        /// </summary>
        [XmlAttribute]
        public int TermCount { get { return Files.Sum(f => f.TermCount); } set { } }
        [XmlElement("File")]
        public List<SourceFile> Files { get; set; }
    }
}
