/*
 * Reads issue records from a JSON file by delegating to the generic DataReader.
 */
using System.Collections.Generic;

namespace Opus.GitHub.Serialization
{
    public class IssueReader : DataReader<Issue>
    {
        public override IEnumerable<Issue> ReadFrom(string issueInfoFile)
        {
            return base.ReadFrom(issueInfoFile);
        }
    }
}
