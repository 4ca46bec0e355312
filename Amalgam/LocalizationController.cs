/*
 * Ranks source files for each bug report by combining three scores: version history, similar past
 * reports and structural similarity. AcquirePreprocessedFileNames maps each commit to its
 * preprocessed source XML. MergeIssueData turns issues into BugReports and groups each one under
 * the commit it is scored against. ExcludeLocalizedBugReports can set aside reports that already
 * name a fixed file. CalculateScores then loads each grouped commit's files once, scores every
 * file for each of its bugs in parallel, normalizes the scores and logs the top ten. The first two
 * calls must come before CalculateScores, and ExcludeLocalizedBugReports must too when
 * IncludeLocalizedBugReports is false, because CalculateScores reads the fields those calls fill.
 */
using Amalgam.Xml;
using Opus.BugLocalization.Amalgam;
using Opus.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SourceFile = Opus.BugLocalization.Amalgam.SourceFile;

namespace Amalgam
{
    /// <summary>
    /// This controller only works with c#.
    /// </summary>
    class LocalizationController
    {
        /// <summary>
        /// Replaced on every MergeIssueData call. It is the pool SimilarReport compares against,
        /// and it is the set scored when IncludeLocalizedBugReports is true.
        /// </summary>
        private HashSet<BugReport> bugReports = new HashSet<BugReport>();
        /// <summary>
        /// Filled only by ExcludeLocalizedBugReports and never cleared here. If that method is not
        /// called, the set stays empty, and with IncludeLocalizedBugReports false every bug is
        /// skipped.
        /// </summary>
        private HashSet<BugReport> nonLocalizedBugReports = new HashSet<BugReport>();
        /// <summary>
        /// Filled by AcquirePreprocessedFileNames. Dictionary.Add throws ArgumentException if two
        /// files resolve to the same commit key, or if the method is called twice on the same
        /// directory.
        /// </summary>
        private IDictionary<Commit, string> preprocessedFileNames = new Dictionary<Commit, string>();
        /// <summary>
        /// Groups bug reports by the commit they are scored against. Unlike bugReports,
        /// MergeIssueData does not reset it, so repeated calls add to the existing groups.
        /// </summary>
        public IDictionary<Commit, HashSet<BugReport>> correspondingBugs = new Dictionary<Commit, HashSet<BugReport>>();
        /// <summary>
        /// Replaced with a new list at the start of each CalculateScores call, so Results only
        /// reflects the latest run.
        /// </summary>
        private IList<BugResults> results = new List<BugResults>();

        public LocalizationController(IEnumerable<Commit> commits)
        {
            // The sequence is stored as given and re-enumerated by every lookup and query below.
            this.Commits = commits;
        }

        public IEnumerable<Commit> Commits { get; private set; }

        /// <summary>
        /// Set lazily by MergeIssueData through GetCommitPriorTo when UseSingleVersion is on. Once
        /// set, it is reused by later calls.
        /// </summary>
        private Commit SingleCommit { get; set; }

        /// <summary>
        /// When true, every bug is scored against one snapshot: the newest commit before the
        /// earliest selected bug was created. When false, each bug uses the newest commit before
        /// its own creation.
        /// </summary>
        public bool UseSingleVersion { get; set; }

        /// <summary>
        /// When false, CalculateScores scores only the reports left by ExcludeLocalizedBugReports.
        /// </summary>
        public bool IncludeLocalizedBugReports { get; set; }

        public bool IncludeTestFiles { get; set; }

        public IEnumerable<BugResults> Results
        {
            get { return results; }
        }

        /// <summary>
        /// Deserializes the whole XML document in one pass. The reader is disposed before the
        /// counts are logged.
        /// </summary>
        private static PreprocessedSourceFiles ExtractIdentifiersFrom(string preprocessedSourceFile)
        {
            Logger.LogStart("Reading preprocessed source code from {0}...", preprocessedSourceFile);
            PreprocessedSourceFiles data;
            var serializer = new XmlSerializer(typeof(PreprocessedSourceFiles));
            using (XmlReader reader = XmlReader.Create(preprocessedSourceFile))
            {
                data = (PreprocessedSourceFiles)serializer.Deserialize(reader);
            }

            Logger.LogStop("Done reading preprocessed source code.");
            Logger.LogInfo("Loaded {0}: {1} terms in {2} preprocessed source files.", preprocessedSourceFile, data.TermCount, data.FileCount);
            return data;
        }

        /// <summary>
        /// Returns a deferred query. Each enumeration, whether by Count, the structure component or
        /// Parallel.ForEach, builds new SourceFile objects from the same data.
        /// </summary>
        private IEnumerable<SourceFile> ConvertToSourceFiles(PreprocessedSourceFiles sourceFileData)
        {
            IEnumerable<Amalgam.Xml.SourceFile> filteredFiles = null;
            if (this.IncludeTestFiles)
            {
                filteredFiles = sourceFileData.Files;
            }
            else
            {
                // The "test" match is a case-insensitive substring of the whole name, so folder
                // names and words like "Contest" also exclude a file.
                var nonTestFiles = sourceFileData.Files.Where(f => !f.Name.ToLower().Contains("test"));
                filteredFiles = nonTestFiles;
                // Counting the filtered query enumerates it once more. The difference is the
                // number of files dropped.
                Logger.LogInfo("Discarded {0} test files.", sourceFileData.Files.Count - nonTestFiles.Count());
            }

            var files = filteredFiles.Select(f => new SourceFile(
                f.Name,
                Count(f.ClassNames.Terms),
                Count(f.EnumNames.Terms),
                Count(f.FieldNames.Terms),
                Count(f.InterfaceNames.Terms),
                Count(f.MethodNames.Terms),
                Count(f.NamespaceNames.Terms),
                Count(f.ParameterNames.Terms),
                Count(f.PropertyNames.Terms),
                Count(f.StructNames.Terms),
                Count(f.VariableNames.Terms),
                Count(f.Comments.Terms),
                Count(f.StringLiterals.Terms)));
            Logger.LogInfo("{0} source files converted.", files.Count());
            return files;
        }

        /// <summary>
        /// Builds a term-to-frequency map with capacity preset from the term count. Dictionary.Add
        /// throws ArgumentException on a repeated term name, so each term list must have unique
        /// names.
        /// </summary>
        private static IDictionary<string, int> Count(IEnumerable<Term> terms)
        {
            var counts = new Dictionary<string, int>(terms.Count());
            foreach (Term term in terms)
            {
                counts.Add(term.Name, term.Count);
            }

            return counts;
        }

        private Commit GetCorrespondingCommit(string fileName)
        {
            // For "proj-1a2b3c4.preprocessed_source.xml" the group short_id captures "1a2b3c4".
            // The greedy ".+" backtracks so that the last hyphen before seven word characters is
            // used.
            Regex r = new Regex(@".+\-(?<short_id>\w{7})\.preprocessed_source.xml");
            Match m = r.Match(fileName);
            if (m.Success)
            {
                string shortId = m.Groups["short_id"].Value;
                // Takes the first commit whose full id starts with the seven-character prefix.
                // First throws InvalidOperationException when none matches, and that exception is
                // not caught here.
                Commit commit = this.Commits.First(c => c.Sha.StartsWith(shortId));
                Logger.LogDebug("Preprocessed data for commit {0} found in {1}.", shortId, fileName);
                return commit;
            }
            else
            {
                var ex = new InvalidOperationException(string.Format(
                    "Could not identify commit for file {0}.", fileName));
                // The file name and the pattern travel in Data so that a caller can log them.
                ex.Data.Add("fileName", fileName);
                ex.Data.Add("RegexPattern", @".+\-(?<short_id>\w{7})\.preprocessed_source.xml");
                throw ex;
            }
        }

        public IDictionary<Commit, string> AcquirePreprocessedFileNames(string preprocessedCodeDirectory)
        {
            // Only the top directory is searched. Every listed file must parse in
            // GetCorrespondingCommit. A failure aborts the loop, and entries added before it stay
            // in the dictionary.
            string[] fileNames = Directory.GetFiles(
                preprocessedCodeDirectory, "*-???????.preprocessed_source.xml",
                SearchOption.TopDirectoryOnly);
            foreach (string fileName in fileNames)
            {
                Commit commit = this.GetCorrespondingCommit(fileName);
                preprocessedFileNames.Add(commit, fileName);
            }

            return this.preprocessedFileNames;
        }

        /// <summary>
        /// Picks the newest commit strictly earlier than the date and also stores it in
        /// SingleCommit. With commit times 10, 20 and 30, a date of 25 gives 20. A date of 5 finds
        /// nothing earlier, so it falls back to the newest commit, 30. With no commits at all, the
        /// fallback First throws as well.
        /// </summary>
        private Commit GetCommitPriorTo(DateTime date)
        {
            Logger.LogInfo("Selecting commit prior to {0}.", date);
            var orderedCommits = this.Commits.Where(c => c.Time < date).OrderByDescending(c => c.Time);
            try
            {
                this.SingleCommit = orderedCommits.First();
            }
            catch (InvalidOperationException)
            {
                Logger.LogWarning("No commit before {0} found.", date);
                this.SingleCommit = this.Commits.OrderByDescending(c => c.Time).First();
            }

            Logger.LogInfo("{0} (created {1}) selected.", this.SingleCommit.ShortId, this.SingleCommit.Time);
            return this.SingleCommit;
        }

        /// <summary>
        /// Collects the union of files from every referenced commit that ModifiesCSharpFile reports
        /// true for. Files shared by several commits appear once. Commits missing from Commits are
        /// skipped.
        /// </summary>
        private IEnumerable<string> FilesModifiedToFix(Opus.GitHub.Serialization.Issue bug)
        {
            HashSet<string> correspondingFiles = new HashSet<string>();
            foreach (var commitId in bug.CommitIds)
            {
                try
                {
                    // Uses exact full-id equality. First throws InvalidOperationException when no
                    // commit matches, which the catch below turns into a skip.
                    Commit fixingCommit = this.Commits.First(c => c.Sha == commitId);
                    if (fixingCommit.ModifiesCSharpFile)
                    {
                        correspondingFiles.UnionWith(fixingCommit.Files);
                        Logger.LogDebug("Added commit {0} files to issue #{1} ({2} modified files).",
                            commitId, bug.Number, fixingCommit.Files.Count());
                    }
                    else
                    {
                        Logger.LogDebug("Skipping commit {0} for issue #{1}: no C# file modified.",
                            commitId, bug.Number);
                    }
                }
                catch (InvalidOperationException)
                {
                    Logger.LogDebug("Skipping commit {0} for issue #{1}: commit not found.", commitId, bug.Number);
                }
            }

            return correspondingFiles;
        }

        public IEnumerable<BugReport> MergeIssueData(
            IEnumerable<Opus.GitHub.Serialization.Issue> baseIssues,
            PreprocessedIssues preprocessedIssues)
        {
            // These filters are deferred queries, re-evaluated by each Count and by the foreach
            // below.
            var issuesWithCommit = baseIssues.Where(i => i.HasCommitInfo);
            Logger.LogInfo("Discarding {0} issues with no commit information ({1} issues left).",
                baseIssues.Count() - issuesWithCommit.Count(), issuesWithCommit.Count());

            var bugs = issuesWithCommit.Where(i => i.HasBugLabel);
            Logger.LogInfo("Discarding {0} more issues not labeled as bug ({1} issues left).",
                issuesWithCommit.Count() - bugs.Count(), bugs.Count());

            Logger.LogStart("Merging issue data...");
            // Only bugReports is reset here. correspondingBugs keeps groups from earlier calls.
            this.bugReports = new HashSet<BugReport>();
            // Min throws InvalidOperationException on an empty sequence. This call sits outside
            // the per-bug try, so with no selected bugs the exception reaches the caller.
            DateTime minBugDate = bugs.Min(b => b.CreatedAt);
            foreach (var bug in bugs)
            {
                try
                {
                    var fixedFiles = this.FilesModifiedToFix(bug);
                    // An empty set means no referenced commit in Commits modifies a C# file. Such
                    // a bug has no ground truth to localize.
                    if (fixedFiles.Count() == 0)
                    {
                        Logger.LogDebug("Skipping issue #{0}: no C# file modified by closing commit.", bug.Number);
                        continue; // skip this bug -- no .cs in corresponding files
                    }

                    Amalgam.Xml.Issue preprocessedIssue;
                    try
                    {
                        // A missing preprocessed issue makes First throw. The exception is tagged
                        // with a reason and rethrown to the outer catch, which skips this bug.
                        preprocessedIssue = preprocessedIssues.Issues.First(
                            preprIssue => preprIssue.Number == bug.Number);
                    }
                    catch (InvalidOperationException ex)
                    {
                        ex.Data.Add("reason", "preprocessed data not found");
                        throw;
                    }

                    BugReport theBug = new BugReport(
                        bug.Number, bug.ClosedAt, bug.CreatedAt, bug.Title,
                        Count(preprocessedIssue.Title.Terms),
                        bug.Body,
                        Count(preprocessedIssue.Body.Terms),
                        fixedFiles);

                    Commit correspondingCommit;
                    try
                    {
                        if (this.UseSingleVersion)
                        {
                            // Initialized on the first bug only, using the earliest creation date
                            // among all selected bugs, so every bug shares a snapshot older than
                            // all of them unless the fallback commit was taken.
                            if (this.SingleCommit == null)
                            {
                                this.SingleCommit = GetCommitPriorTo(minBugDate);
                            }

                            correspondingCommit = this.SingleCommit;
                        }
                        else
                        {
                            // The newest commit strictly before the bug was created. If there is
                            // none, First throws, and the tagged exception skips the bug.
                            correspondingCommit = Commits.Where(c => c.Time < bug.CreatedAt)
                                .OrderByDescending(c => c.Time).First();
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        ex.Data.Add("reason", string.Format("no commit prior to {0} (issue #{1}) could be found", bug.CreatedAt, bug.Number));
                        throw;
                    }

                    // Adds the bug to its commit's group, creating the group the first time the
                    // commit is seen.
                    if (correspondingBugs.ContainsKey(correspondingCommit))
                    {
                        correspondingBugs[correspondingCommit].Add(theBug);
                    }
                    else
                    {
                        this.correspondingBugs.Add(correspondingCommit, new HashSet<BugReport> { theBug });
                    }

                    this.bugReports.Add(theBug);
                }
                catch (InvalidOperationException ex)
                {
                    // Any InvalidOperationException from this bug's processing skips only that
                    // bug. An untagged one is logged as "unknown reason". Exceptions of other
                    // types propagate.
                    var reason = ex.Data.Contains("reason") ? ex.Data["reason"] : "unknown reason";
                    Logger.LogWarning("Skipping bug report #{0}: {1}.", bug.Number, reason);
                }
            }

            Logger.LogStop("Done merging issue data.");
            // Example: IssueCount 100, 30 issues without commits, 20 without the bug label and 45
            // labeled bugs give 5 issues reported as not selected. Labeled bugs that the loop
            // skipped still count as selected.
            var discardedIssues = baseIssues.Count(i => !i.HasCommitInfo);
            var discardedIssuesWithoutBugLabel = issuesWithCommit.Count(i => i.HasCommitInfo && !i.HasBugLabel);
            var selectedIssues = bugs.Count();
            var issuesNotSelected = preprocessedIssues.IssueCount
                - discardedIssues - discardedIssuesWithoutBugLabel - selectedIssues;
            if (issuesNotSelected > 0)
            {
                Logger.LogWarning("{0} preprocessed issues not selected for localization.", issuesNotSelected);
            }
            else
            {
                Logger.LogVerbose("All preprocessed data added to selected bug reports.");
            }

            Logger.LogInfo("Merged issue data into {0} bug reports.", this.bugReports.Count);
            return this.bugReports;
        }

        /// <summary>
        /// Takes the text after the last '/' and drops the last extension, so "src/Core/Parser.cs"
        /// gives "Parser". Only '/' counts as a separator. A name with no dot is kept to the end,
        /// even when a folder's name has one.
        /// </summary>
        private static string ExtractFileNameFrom(string path)
        {
            var lastSlash = path.LastIndexOf('/');
            var fileNameStart = lastSlash == -1 ? 0 : lastSlash + 1;

            var lastDot = path.LastIndexOf(".");

            // A path whose last dot is at the start of the file name, such as ".gitignore", yields
            // an empty name.
            var fileNameLength = (lastDot < fileNameStart ? path.Length : lastDot) - fileNameStart;

            return path.Substring(fileNameStart, fileNameLength);
        }

        /// <summary>
        /// Marks a report as localized when any fixed file's base name appears, ignoring case, as a
        /// substring of its summary or description. For example, "src/Core/Parser.cs" gives
        /// "parser", which matches the summary "Parsers crash on load". An empty base name matches
        /// any text.
        /// </summary>
        internal IEnumerable<BugReport> ExcludeLocalizedBugReports()
        {
            foreach (BugReport bug in this.bugReports)
            {
                var fileNames = bug.FixedFiles
                                    .Select(f => ExtractFileNameFrom(f));
                bool containsFileName = false;
                foreach (string fileName in fileNames)
                {
                    var fileNameLower = fileName.ToLower();
                    containsFileName = bug.Summary.ToLower().Contains(fileNameLower)
                                       || bug.Description.ToLower().Contains(fileNameLower);
                    if (containsFileName)
                    {
                        break;
                    }
                }
                if (containsFileName)
                {
                    Logger.LogDebug("Excluding localized bug report #{0} ({1}).", bug.Id, bug.Summary);
                }
                else
                {
                    this.nonLocalizedBugReports.Add(bug);
                }
            }

            // The excluded count is the difference between the two sets. It only equals this
            // call's exclusions when nonLocalizedBugReports started empty.
            Logger.LogInfo("Excluded {0} localized bug reports ({1} bug reports left).",
                this.bugReports.Count - this.nonLocalizedBugReports.Count,
                this.nonLocalizedBugReports.Count);
            return this.nonLocalizedBugReports;
        }

        public IEnumerable<BugResults> CalculateScores(
            int parameterK, double weightA, double weightB,
            ConstructType constructs, bool mixedMode,
            IList<double> partWeights)
        {
            Logger.LogStart("Calculating scores...");
            // weightB is the history share, and weightA splits the remainder between similar
            // reports and structure. With a = 0.3 and b = 0.2, history gets 20%, similar reports
            // 0.3 × 0.8 = 24% and structure 0.7 × 0.8 = 56%. A component whose share is zero is
            // not computed and scores 0.
            bool calculateVersionHistory = weightB > 0;
            bool calculateSimilarReport = weightA > 0 && weightB < 1;
            bool calculateStructure = weightA < 1 && weightB < 1;
            Logger.LogInfo("Parameters: k = {0}; a = {1:F3}; b = {2:F3}.", parameterK, weightA, weightB);

            if (calculateVersionHistory)
            {
                // Only the log text depends on this check. A value of k ≤ 0 is described as all
                // commits.
                var valueDescription = parameterK > 0 ? string.Format("commits made within {0} days", parameterK) : "all commits made";
                Logger.LogInfo("Version history component will consider {0} before each bug open date (k = {1}).",
                    valueDescription, parameterK);
                Logger.LogInfo("Version history weight: {0:F0}%", weightB * 100);
            }
            else
            {
                Logger.LogInfo("Ignoring version history.");
            }

            if (calculateSimilarReport)
            {
                Logger.LogInfo("Similar bug report weight: {0:F0}%", weightA * (1.0 - weightB) * 100);
            }
            else
            {
                Logger.LogInfo("Ignoring similar bug reports.");
            }

            StructureComponent structureComponent = null;
            // The mode order is Mixed if mixedMode, else Separate for ConstructType.All, else
            // Expanded. fixedMode only chooses which log line describes it.
            bool fixedMode = mixedMode || constructs == ConstructType.All || constructs == ConstructType.DeclarationOnly;
            var structuralSimilarityCalculationMode = StructuralSimilarityCalculationMode.Expanded;
            if (mixedMode)
            {
                structuralSimilarityCalculationMode = StructuralSimilarityCalculationMode.Mixed;
            }
            else if (constructs == ConstructType.All)
            {
                structuralSimilarityCalculationMode = StructuralSimilarityCalculationMode.Separate;
            }

            // Becomes true as soon as any neighbouring pair differs, which means the weights are
            // not all equal. Fewer than two weights count as equal. The result only affects
            // logging.
            bool hasPartWeights = (partWeights.Count() > 1);
            bool hasDifferentPartWeights = false;
            if (hasPartWeights)
            {
                for (int i = 1; i < partWeights.Count(); ++i)
                {
                    hasDifferentPartWeights = !(partWeights[i] == partWeights[i - 1]);
                    if (hasDifferentPartWeights)
                    {
                        break;
                    }
                }
            }

            if (calculateStructure)
            {
                Logger.LogInfo("Source file structure weight: {0:F0}%", (1.0 - weightA) * (1.0 - weightB) * 100);

                if (fixedMode)
                {
                    Logger.LogInfo("Structural similarity calculation mode: {0}.", structuralSimilarityCalculationMode.ToString());
                }
                else
                {
                    Logger.LogInfo("Structural similarity calculation - selected constructs: {0}.", constructs.ToString());
                }

                if (hasDifferentPartWeights)
                {
                    StringBuilder message = new StringBuilder("Part weights:");
                    foreach (var value in partWeights)
                    {
                        message.AppendFormat(" {0:F1}", value);
                    }

                    Logger.LogInfo(message.ToString());
                }
                else
                {
                    Logger.LogInfo("All parts have the same weight.");
                }
            }
            else
            {
                Logger.LogInfo("Ignoring source file structure.");
            }

            var reportsToLocalize = this.IncludeLocalizedBugReports ? this.bugReports : this.nonLocalizedBugReports;

            int bugsToLocalize = reportsToLocalize.Count();
            // Sized for the reports eligible to be scored. Commits without preprocessed data can
            // leave it shorter.
            this.results = new List<BugResults>(bugsToLocalize);

            int localizedBugs = 0;
            // Commits are processed oldest first. Each commit's XML is loaded once and shared by
            // all of its bugs. A commit without a preprocessed file is skipped, so its bugs get no
            // result.
            foreach (var bugCommit in this.correspondingBugs.Keys.OrderBy(c => c.Time))
            {
                string preprocessedFileName;
                if (!preprocessedFileNames.TryGetValue(bugCommit, out preprocessedFileName))
                {
                    Logger.LogWarning("Skipping commit {0}: corresponding preprocessed source files not found.",
                        bugCommit.ShortId);
                    continue;
                }
                var preprocessedData = LocalizationController.ExtractIdentifiersFrom(preprocessedFileName);
                var files = this.ConvertToSourceFiles(preprocessedData);
                var sourceFileCount = files.Count();
                if (calculateStructure)
                {
                    Logger.LogStart("Initializing structure component...");
                    // Rebuilt for each commit from that commit's files, so structure scores always
                    // refer to the current snapshot.
                    structureComponent = new StructureComponent(files, constructs, mixedMode, partWeights);
                    Logger.LogStop("Done initializing structure component.");
                    var commitId = bugCommit.ShortId;
                    Logger.LogInfo("Structure component for commit {0} initialized.", commitId);
                    Logger.LogInfo("Commit {0}: created {1}; {2} files.", commitId, bugCommit.Time, sourceFileCount);
                }

                foreach (BugReport bug in this.correspondingBugs[bugCommit].OrderBy(b => b.OpenDate))
                {
                    Console.WriteLine();
                    // Both branches apply the same membership test and differ only in the message
                    // logged.
                    if (this.IncludeLocalizedBugReports)
                    {
                        if (!reportsToLocalize.Contains(bug))
                        {
                            Logger.LogWarning("Skipping bug report #{0} ({1}) -- bug report not found.", bug.Id,
                                bug.Summary);
                            continue;
                        }
                    }
                    else
                    {
                        if (!reportsToLocalize.Contains(bug))
                        {
                            Logger.LogInfo("Skipping localized bug report #{0} ({1}).", bug.Id, bug.Summary);
                            continue;
                        }
                    }

                    // localizedBugs counts only the bugs actually scored. It drives the "n/total"
                    // label and the completion percentage.
                    Logger.LogStart("Calculating scores for bug #{0} ({1}/{2})...", bug.Id,
                        ++localizedBugs, bugsToLocalize);
                    Logger.LogInfo("Bug report #{0}: opened {1}.", bug.Id, bug.OpenDate);

                    const int ConcurrentFileAnalysisLimit = 4;
                    // The concurrency level matches MaxDegreeOfParallelism, and the capacity is
                    // the file count, so adding entries does not need to resize.
                    ConcurrentDictionary<SourceFile, ComponentScores> fileScores = new ConcurrentDictionary<SourceFile, ComponentScores>(ConcurrentFileAnalysisLimit, sourceFileCount);
                    // Per-file progress is raised to verbose only for the first scored bug on a
                    // snapshot with more than 500 files. Otherwise it stays at debug level.
                    var displayProgressOnConsole = localizedBugs < 2 && sourceFileCount > 500;
                    int filesProcessed = 0;
                    var parallelConfig = new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = ConcurrentFileAnalysisLimit
                    };
                    // Iterations only read shared state: Commits, bugReports and
                    // structureComponent. They write only to the concurrent dictionary and to
                    // filesProcessed, which is incremented through Interlocked.
                    Parallel.ForEach(files, parallelConfig, file =>
                    {
                        if (displayProgressOnConsole)
                        {
                            Logger.LogVerbose("Calculating scores for file {0}...", file.FileName);
                        }
                        else
                        {
                            Logger.LogDebug("Calculating scores for file {0}...", file.FileName);
                        }
                        double rawScoreH = 0.0;
                        if (calculateVersionHistory)
                        {
                            rawScoreH = VersionHistory.scoreH(file.UnixPath, bug, parameterK, this.Commits);
                        }

                        double rawScoreR = 0.0;
                        if (calculateSimilarReport)
                        {
                            // The pool passed here is the full bugReports set, which also contains
                            // the bug being scored.
                            rawScoreR = SimilarReport.scoreR(file, bug, this.bugReports);
                        }

                        double rawScoreS = 0.0;
                        if (calculateStructure)
                        {
                            rawScoreS = structureComponent.scoreFor(file, bug);
                        }

                        // Similar-report and structure scores are combined first using weightA.
                        // The history score is folded in with weightB afterwards.
                        var SR = Composer.SuspSR(weightA, rawScoreR, rawScoreS);
                        var SRH = Composer.SuspSRH(weightB, rawScoreH, SR);

                        var currentFileScores = new ComponentScores
                        {
                            scoreH = rawScoreH,
                            scoreR = rawScoreR,
                            scoreS = rawScoreS,
                            finalScore = SRH
                        };
                        fileScores.TryAdd(file, currentFileScores);
                        Logger.LogDebug("File {0,-20}:\tscoreH={1:F3}; scoreR={2:F3}; scoreS={3:F3}.", file.FileName, currentFileScores.scoreH, currentFileScores.scoreR, currentFileScores.scoreS);
                        if (displayProgressOnConsole)
                        {
                            Logger.LogVerbose("Done calculating score for file {0} ({1}/{2}).", file.FileName, Interlocked.Increment(ref filesProcessed), sourceFileCount);
                        }
                        else
                        {
                            Logger.LogDebug("Done calculating score for file {0} ({1}/{2}).", file.FileName, Interlocked.Increment(ref filesProcessed), sourceFileCount);
                        }
                    });
                    var result = new BugResults(bug, fileScores);
                    // Results are appended in commit-time order, then in open-date order within
                    // each commit, not in the order the reports were merged.
                    result.Normalize(weightA, weightB);
                    this.results.Add(result);

                    Logger.LogInfo("Results for bug #{0} ({1}):", bug.Id, bug.Summary);
                    Logger.LogInfo("{0,-47} {1,7} {2,7} {3,7} {4,7}", "File", "scoreH", "scoreR", "scoreS", "final");
                    Logger.LogInfo(new string('-', 79));
                    int topFiles = 10;
                    // Ties on the final score are broken by structure, then similar-report, then
                    // history scores, then by ascending path, which makes the top ten
                    // deterministic.
                    var selectedResults = result.Normalized
                                                .OrderByDescending(r => r.Value.finalScore)
                                                .ThenByDescending(r => r.Value.scoreS)
                                                .ThenByDescending(r => r.Value.scoreR)
                                                .ThenByDescending(r => r.Value.scoreH)
                                                .ThenBy(r => r.Key.Path)
                                                .Take(topFiles);

                    foreach (var res in selectedResults)
                    {
                        // Longer paths keep their last 44 characters behind "...". For example, a
                        // 60-character path uses Substring(16), giving 3 + 44 = 47 characters.
                        var path = res.Key.Path.Length > 47
                            ? "..." + res.Key.Path.Substring(res.Key.Path.Length - 47 + 3)
                            : res.Key.Path;
                        Logger.LogInfo("{0,-47} {1,7:F3} {2,7:F3} {3,7:F3} {4,7:F3}", path, res.Value.scoreH, res.Value.scoreR, res.Value.scoreS, res.Value.finalScore);
                    }
                    // This re-runs the deferred sort. First throws InvalidOperationException when
                    // there are no scored files, and that is not caught here.
                    var greatestScore = selectedResults.First();
                    var score = greatestScore.Value.finalScore;
                    var greatestPath = greatestScore.Key.Path;
                    Logger.LogInfo("File with greatest score for bug #{0}: {1} (score = {2:F3}).", bug.Id, greatestPath, score);

                    // The percentage is truncated to an integer, so 3 of 7 bugs shows 42%.
                    Logger.LogStop("Done calculating scores for bug #{0}. {1}% completed.", bug.Id, (int)(localizedBugs * 100.0 / bugsToLocalize));
                }
            }

            Logger.LogStop("Done calculating scores.");
            return results;
        }
    }
}
