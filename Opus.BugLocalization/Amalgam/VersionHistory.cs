/*
 * Scores a file by its history of bug-fixing commits made before a bug report. scoreH narrows the
 * commits through chained filters: the message looks like a fix, the file path is listed, the time
 * is no later than the report, and optionally the commit falls within a k-day window. It then sums
 * a per-commit score that decays with the commit's age relative to the window length. The small
 * filter classes wrap those tests as delegates for the LINQ calls.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opus.BugLocalization.Amalgam
{
    public static partial class VersionHistory
    {
        /// <summary>
        /// This is a case-insensitive exact match of the whole path string against each listed
        /// path, so a path that differs only in separators or a leading folder does not match.
        /// </summary>
        internal static bool touches(string file, Commit commit)
        {
            return SeqModule.Map(new PathNormalizer(), commit.FileList).Contains(file.ToLower());
        }

        /// <summary>
        /// With t as the commit's age in days when the report opened, the exponent simplifies to
        /// 12·t/k, so the score is 1/(1+e^(12t/k)): t = 0 gives 0.5, t = k/2 gives about 0.0025,
        /// and t = k gives about 0.000006.
        /// </summary>
        internal static double scoreHForCommit(Commit c, BugReport b, double k)
        {
            double t= (b.OpenedAt - c.TimeValue).TotalDays;
            return 1.0 / (1.0 + Math.Exp(12.0 * (1.0 - ((k - t) / k))));
        }

        [Serializable]
        internal partial class PathNormalizer : FSharpFunc<string, string>
        {
            internal PathNormalizer()
            {
            }

            public override string Invoke(string path)
            {
                return path.ToLower();
            }
        }

        /// <summary>
        /// A commit fixes a bug when its message holds "fix" or "bug", in any case.
        /// </summary>
        internal static bool isBugFixingCommit(Commit commit)
        {
            string message = commit.MessageText.ToLower();
            // This is a plain substring test, so words such as "prefix" or "debugger" also count.
            return message.Contains("fix") || message.Contains("bug");
        }

        /// <summary>
        /// Sums scoreHForCommit over the bug-fixing commits that touch the file, made no later than
        /// the report was opened and, when k &gt; 0, no earlier than k days before it. When k &lt;= 0
        /// every earlier commit counts, and k becomes the days from the earliest commit to the
        /// report's opening. 0 when no commit counts.
        /// </summary>
        public static double scoreH(string filePath, BugReport bug, int k, IEnumerable<Commit> commits)
        {
            IEnumerable<Commit> fixes = Enumerable.Where(commits, new Func<Commit, bool>(new BugFixFilter().Invoke));
            IEnumerable<Commit> touching = Enumerable.Where(fixes, new Func<Commit, bool>(new TouchesFileFilter(filePath).Invoke));
            IEnumerable<Commit> counted = Enumerable.Where(touching, new Func<Commit, bool>(new BeforeReportFilter(bug).Invoke));
            if (k > 0)
            {
                // The lower bound is inclusive: with k = 30, a commit exactly 30 days before the
                // opening still counts.
                counted = Enumerable.Where(counted, new Func<Commit, bool>(new MinimumTimeFilter(bug.OpenedAt.AddDays(-k)).Invoke));
            }
            if (!Enumerable.Any(counted))
            {
                return 0.0;
            }
            // For k <= 0 the window is measured from the earliest of all commits passed in, not
            // just the counted ones.
            double days = k > 0 ? k : (bug.OpenedAt - Enumerable.Min(commits, new Func<Commit, DateTime>(new CommitTimeSelector().Invoke))).TotalDays;
            // counted is a lazy query, so Any above and this Sum each run the whole filter chain.
            return Enumerable.Sum(counted, c => scoreHForCommit(c, bug, days));
        }

        [Serializable]
        internal sealed class BeforeReportFilter
        {
            public BugReport TargetReport;

            public BeforeReportFilter(BugReport targetReport)
            {
                this.TargetReport = targetReport;
            }

            /// <summary>
            /// The bound is inclusive: a commit made at the very instant the report opened counts.
            /// </summary>
            internal bool Invoke(Commit arg)
            {
                return arg.TimeValue <= TargetReport.OpenedAt;
            }
        }

        [Serializable]
        internal sealed class CommitTimeSelector
        {
            public CommitTimeSelector()
            {
            }

            internal DateTime Invoke(Commit arg)
            {
                return arg.TimeValue;
            }
        }

        [Serializable]
        internal sealed class MinimumTimeFilter
        {
            public DateTime minimumCommitTime;

            public MinimumTimeFilter(DateTime minimumCommitTime)
            {
                this.minimumCommitTime = minimumCommitTime;
            }

            internal bool Invoke(Commit arg)
            {
                return arg.TimeValue >= minimumCommitTime;
            }
        }

        [Serializable]
        internal sealed class BugFixFilter
        {
            public BugFixFilter()
            {
            }

            internal bool Invoke(Commit arg)
            {
                return VersionHistory.isBugFixingCommit(arg);
            }
        }

        [Serializable]
        internal sealed class TouchesFileFilter
        {
            public string FilePath;

            public TouchesFileFilter(string filePath)
            {
                this.FilePath = filePath;
            }

            internal bool Invoke(Commit arg)
            {
                return VersionHistory.touches(FilePath, arg);
            }
        }
    }
}
