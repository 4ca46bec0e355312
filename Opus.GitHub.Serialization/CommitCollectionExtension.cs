/*
 * Resolves commits in a sequence by SHA and relates them to issues. GetBySha finds one commit by
 * exact SHA. GetClosingCommitForIssue resolves each of an issue's commit ids through GetBySha and
 * returns the latest of them. GetVersionPriorToIssue takes the earlier of that commit's date and
 * the issue's creation time as a cut-off. If no closing commit can be resolved, it uses the
 * creation time instead. It then returns the newest commit dated strictly before the cut-off.
 * Misses surface as InvalidOperationException, and GetVersionPriorToIssue relies on that type to
 * fall back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opus.GitHub.Serialization
{
    public static class CommitCollectionExtension
    {
        public static Commit GetBySha(this IEnumerable<Commit> commitList, string sha)
        {
            if (commitList == null)
            {
                throw new ArgumentNullException(nameof(commitList), $"Argument \"{nameof(commitList)}\" cannot be null.");
            }
            if (string.IsNullOrWhiteSpace(sha))
            {
                throw new ArgumentNullException(nameof(sha), $"Argument \"{nameof(sha)}\" cannot be null or empty.");
            }

            try
            {
                // First throws InvalidOperationException on no match or an empty list. That is
                // rethrown with the SHA in the message and the original as the inner exception.
                // The comparison is ordinal and case-sensitive.
                return commitList.First(c => c.SHA == sha);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException($"No commit found with SHA {sha}.", e);
            }
        }

        public static Commit GetClosingCommitForIssue(this IEnumerable<Commit> commitList, Issue issue)
        {
            if (commitList == null)
            {
                throw new ArgumentNullException(nameof(commitList), $"Argument \"{nameof(commitList)}\" cannot be null.");
            }
            if (issue == null)
            {
                throw new ArgumentNullException(nameof(issue), $"Argument \"{nameof(issue)}\" cannot be null.");
            }
            if (!issue.HasCommitInfo)
            {
                throw new InvalidOperationException($"No closing commit found for issue #{issue.Number}.");
            }

            var closingCommits = new List<Commit>();
            // An id that is absent from commitList makes GetBySha throw, so one unfetched commit
            // aborts the whole lookup.
            foreach (string cId in issue.CommitIds)
            {
                var commit = commitList.GetBySha(cId);
                closingCommits.Add(commit);
            }

            // If we don't have any closing commits available, the closing commit was probably not captured
            // in the GetCommitsInRange().
            if (closingCommits.Count() == 0)
            {
                var commitListString = issue.CommitIds.Aggregate(string.Empty, (string acc, string sha) => $"{acc} {sha.Abbreviate()};");
                throw new InvalidOperationException($"Closing commit(s) for issue #{issue.Number} not fetched: {commitListString}.");
            }

            // Sorts by the "o" date text. OrderByDescending is stable, so equal dates keep the
            // order of the issue's commit ids.
            return closingCommits.OrderByDescending(c => c.CommitDate).First();
        }

        public static Commit GetVersionPriorToIssue(this IEnumerable<Commit> commitList, Issue issue)
        {
            if (commitList == null)
            {
                throw new ArgumentNullException(nameof(commitList), $"Argument \"{nameof(commitList)}\" cannot be null.");
            }
            if (issue == null)
            {
                throw new ArgumentNullException(nameof(issue), $"Argument \"{nameof(issue)}\" cannot be null.");
            }

            DateTime issueAppearanceDate;
            try
            {
                // Any InvalidOperationException from this call, such as no commit ids or an id not
                // in the list, leads to the catch below.
                var closingCommit = commitList.GetClosingCommitForIssue(issue);

                // The issue was either created or closed before the closing commit.
                // We're picking the earlier one, because we want the version prior to the issue.
                issueAppearanceDate = closingCommit.Date < issue.CreatedAt
                    ? closingCommit.Date
                    : issue.CreatedAt;
            }
            catch (InvalidOperationException)
            {
                // This issue did not have any closing commits.
                issueAppearanceDate = issue.CreatedAt;
            }

            // The comparison is strict. If the issue is created at 10:00 and the closing commit is
            // at 09:30, the cut-off is 09:30. A commit at 09:00 qualifies, but one at exactly
            // 09:30 does not.
            var commitsBeforeIssue = commitList.Where(c => c.Date < issueAppearanceDate);
            if (commitsBeforeIssue.Count() == 0)
            {
                throw new InvalidOperationException($"No commits prior to {issue.CreatedAt} (issue #{issue.Number}) were fetched.");
            }

            // Newest of the earlier commits, ordered by the same date text as above.
            return commitsBeforeIssue.OrderByDescending(c => c.CommitDate).First();
        }
    }
}
