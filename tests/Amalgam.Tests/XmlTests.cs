/*
 * Checks that XmlSerializer reads the example preprocessed issues, and one preprocessed source
 * snapshot, into the Amalgam.Xml types with their counts and terms intact.
 */
using Amalgam.Xml;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace Amalgam.Tests
{
    public class XmlTests
    {
        private static T Read<T>(string file)
        {
            using (var reader = XmlReader.Create(Path.Combine(AppContext.BaseDirectory, "example", file)))
            {
                // Deserialize returns object, so the result is cast; the reader is disposed once
                // it returns.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        [Fact]
        public void XmlSerializerReadsPreprocessedIssuesAndSourceFiles()
        {
            var issues = Read<PreprocessedIssues>("preprocessed_issues.xml");
            var first = issues.Issues.First();
            Assert.Equal(4, issues.IssueCount);
            Assert.Equal(1, first.Number);
            Assert.Equal(new[] { "crash", "expression", "empty" }, first.Title.Terms.Select(t => t.Name));
            // TermCount is 9, more than the three title terms, so it counts terms beyond the
            // title.
            Assert.Equal(9, first.TermCount);

            var source = Read<PreprocessedSourceFiles>(Path.Combine("source", "calc-278e2a5.preprocessed_source.xml"));
            var parser = source.Files.Single(f => f.Name == "src/Parser.cs");
            Assert.Equal(5, source.FileCount);
            Assert.Equal(5, parser.Comments.TermCount);
            // An element without terms yields an empty list rather than null, since Assert.Empty
            // throws on null.
            Assert.Empty(parser.EnumNames.Terms);
        }
    }
}
