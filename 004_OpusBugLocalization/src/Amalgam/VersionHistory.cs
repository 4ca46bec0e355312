using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Linq;

namespace Opus.BugLocalization.Amalgam
{
    public static partial class VersionHistory
    {
        internal static bool touches(string file, Commit commit)
        {
            // The file is lowercased, so a match needs commit paths in the same form after
            // PathNormalizer; an empty file list never matches.
            return SeqModule.Map(new PathNormalizer(), commit.FileList).Contains(file.ToLower());
        }

        /// <summary>
        /// Since 1 - (k - t) / k equals t / k, this is 1 / (1 + e^(12t/k)). Example: t = 0 gives
        /// 0.5 and t = k gives about 6e-6. The score falls as the commit ages, and rises above 0.5
        /// for commits after the report. k must be nonzero.
        /// </summary>
        internal static double scoreHForCommit(Commit c, BugReport b, double k)
        {
            // Fractional days, positive when the commit precedes the report.
            double t= (b.OpenedAt - c.TimeValue).TotalDays;
            return 1.0 / (1.0 + Math.Exp(12.0 * (1.0 - ((k - t) / k))));
        }

        [Serializable]
        internal partial class PathNormalizer : FSharpFunc<string, string>
        {
            internal PathNormalizer()
            {
            }
        }

        [Serializable]
        internal sealed class BeforeReportFilter
        {
            public BugReport TargetReport;

            public BeforeReportFilter(BugReport TargetReport)
            {
                this.TargetReport = TargetReport;
            }

            /// <summary>
            /// Inclusive: a commit made at the exact moment the report opened still counts as
            /// before it.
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

            /// <summary>
            /// Inclusive lower bound on commit time.
            /// </summary>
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

            public TouchesFileFilter(string FilePath)
            {
                this.FilePath = FilePath;
            }

            internal bool Invoke(Commit arg)
            {
                return VersionHistory.touches(FilePath, arg);
            }
        }
    }
}
