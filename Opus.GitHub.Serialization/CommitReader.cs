/*
 * Reads commit records from a JSON file by delegating to the generic DataReader.
 */
using System.Collections.Generic;

namespace Opus.GitHub.Serialization
{
    public class CommitReader : DataReader<Commit>
    {
        public override IEnumerable<Commit> ReadFrom(string commitInfoFile)
        {
            return base.ReadFrom(commitInfoFile);
        }
    }
}
