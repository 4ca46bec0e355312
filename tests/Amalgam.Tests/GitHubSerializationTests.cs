/*
 * Tests that CommitReader and IssueReader turn GitHub-style JSON into commits and issues, and that
 * the commit array's lookups find commits for an issue. Each test writes its JSON to a fresh temp
 * file and reads it back. Commits are identified by 40-character SHAs made of one repeated letter,
 * so the expected values are easy to spot.
 */
using Opus.GitHub.Serialization;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Amalgam.Tests
{
    public class GitHubSerializationTests
    {
        /// <summary>
        /// With one repeated character, the seven-character ShortId is the same character seven
        /// times.
        /// </summary>
        private static string Sha(char c) => new string(c, 40);

        private static string WriteJson(string json)
        {
            var file = Path.GetTempFileName();
            // The JSON is written with single quotes so it fits in C# verbatim strings, and is
            // swapped to double quotes here. Any single quote in a value would be swapped as well.
            File.WriteAllText(file, json.Replace('\'', '"'));
            return file;
        }

        private static Commit[] ReadCommits()
        {
            // The first commit touches a .cs file, the second only a text file, and the third has
            // no "files" key at all.
            return new CommitReader().ReadFrom(WriteJson(@"[
  {'sha': '" + Sha('a') + @"', 'date': '2024-01-01T09:00:00Z', 'message': 'Initial commit', 'url': 'u',
   'files': [{'sha': 's1', 'filename': 'src/Parser.cs'}, {'sha': 's2', 'filename': 'README.md'}]},
  {'sha': '" + Sha('b') + @"', 'date': '2024-01-06T10:00:00Z', 'message': 'Fix crash', 'url': 'u',
   'files': [{'sha': 's3', 'filename': 'docs/notes.txt'}]},
  {'sha': '" + Sha('c') + @"', 'date': '2024-01-07T10:00:00Z', 'message': 'Fix crash again', 'url': 'u'}]")).ToArray();
        }

        private static Issue ReadIssue(string commitIds)
        {
            // commitIds is spliced in raw, so callers pass quoted, comma-separated SHAs, or an
            // empty string for none.
            return new IssueReader().ReadFrom(WriteJson(@"[{'number': 1, 'title': 'Crash', 'body': 'b',
  'created_at': '2024-01-05T08:00:00Z', 'closed_at': '2024-01-07T11:00:00Z',
  'commit_ids': [" + commitIds + @"], 'labels': [{'name': 'Type: Bug'}]}]")).Single();
        }

        [Fact]
        public void CommitReaderReadsTheCommitFields()
        {
            var commits = ReadCommits();

            Assert.Equal(3, commits.Length);
            Assert.Equal("aaaaaaa", commits[0].ShortId);
            // The trailing 'Z' makes the date read back with UTC kind.
            Assert.Equal(new DateTime(2024, 1, 1, 9, 0, 0, DateTimeKind.Utc), commits[0].Date);
            Assert.Equal("Initial commit", commits[0].Message);
            Assert.Equal(new[] { "src/Parser.cs", "README.md" }, commits[0].Files.Select(f => f.FileName));
            Assert.True(commits[0].ModifiesCSharpFile);
            Assert.False(commits[1].ModifiesCSharpFile);
            // A commit without a "files" array reports no file info instead of failing to read.
            Assert.False(commits[2].HasFileInfo);
        }

        [Fact]
        public void IssueReaderReadsTheIssueFields()
        {
            var issue = ReadIssue("'" + Sha('b') + "'");

            Assert.Equal(1, issue.Number);
            Assert.Equal("Crash", issue.Title);
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0, DateTimeKind.Utc), issue.CreatedAt);
            Assert.Equal(new[] { Sha('b') }, issue.CommitIds);
            // The label "Type: Bug" is expected to count as a bug label.
            Assert.True(issue.HasBugLabel);
            Assert.True(issue.HasCommitInfo);
        }

        [Fact]
        public void CommitCollectionFindsCommitsForAnIssue()
        {
            var commits = ReadCommits();
            // The issue names c first, then b; c also carries the latest date of the two.
            var issue = ReadIssue("'" + Sha('c') + "', '" + Sha('b') + "'");

            Assert.Same(commits[1], commits.GetBySha(Sha('b')));
            Assert.Same(commits[2], commits.GetClosingCommitForIssue(issue));
            // Created before its closing commits, so the version before the creation is taken.
            Assert.Same(commits[0], commits.GetVersionPriorToIssue(issue));

            // A SHA with no matching commit throws, and the message names that SHA.
            var missing = Assert.Throws<InvalidOperationException>(() => commits.GetBySha(Sha('d')));
            Assert.Contains(Sha('d'), missing.Message);
            // An issue with no commit ids has no closing commit, which throws.
            Assert.Throws<InvalidOperationException>(() => commits.GetClosingCommitForIssue(ReadIssue("")));
        }
    }
}
