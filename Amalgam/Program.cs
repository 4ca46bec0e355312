/*
 * Parses the command line into scoring options and five positional paths, printing the usage text
 * and returning 1 if parsing fails or the path count is wrong. It then loads commits from JSON,
 * issues from JSON and preprocessed issues from XML, and passes them to a LocalizationController
 * configured from the flags. The controller runs in a fixed order: acquire preprocessed file
 * names, merge issue data, optionally exclude already-localized reports, then calculate scores.
 * Its Results are evaluated and written to the CSV path, all between logger initialization and
 * disposal.
 */
using Amalgam.Evaluation;
using Amalgam.Xml;
using Opus.BugLocalization.Amalgam;
using Opus.GitHub.Serialization;
using Opus.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Commit = Opus.BugLocalization.Amalgam.Commit;

namespace Amalgam
{
    static class Program
    {
        /// <summary>
        /// Printed to standard error whenever the arguments cannot be parsed or do not leave
        /// exactly five paths.
        /// </summary>
        private const string Usage = @"Usage: Amalgam <commits.json> <issues.json> <preprocessed-issues.xml> <preprocessed-source-folder> <results.csv> [options]
  -k <days>        version-history window in days (default 15; 0: every earlier commit)
  -a <weight>      weight a, of similar reports against structure (default 0.2)
  -b <weight>      weight b, of version history (default 0.3)
  -c <constructs>  ConstructType names joined by commas (default Default; e.g. All, DeclarationOnly, ClassNames,Comments)
  -m               mixed mode
  -w <weights>     part weights joined by commas (default: none given, each part weighs 1)
  -s               single version: every bug against the snapshot before the earliest bug
  -l               include the bug reports that already name a fixed file
  -t               include test files";

        public static int Main(string[] args)
        {
            var files = new List<string>();
            int k = 15;
            double a = 0.2, b = 0.3;
            var constructs = ConstructType.Default;
            var partWeights = new List<double>();
            bool mixed = false, singleVersion = false, includeLocalized = false, includeTests = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        // Each value option consumes the following argument through ++i, so a
                        // trailing option with no value throws IndexOutOfRangeException, which the
                        // catch below handles; invariant culture makes "-a 0.5" parse as 0.5 under
                        // any locale.
                        case "-k": k = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "-a": a = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "-b": b = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        // Enum.Parse throws ArgumentException for an unknown name, and a
                        // comma-joined value such as "ClassNames,Comments" yields the two flags
                        // combined.
                        case "-c": constructs = Enum.Parse<ConstructType>(args[++i]); break;
                        // For example "-w 1,0.5" gives the list [1.0, 0.5].
                        case "-w": partWeights = args[++i].Split(',').Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToList(); break;
                        case "-m": mixed = true; break;
                        case "-s": singleVersion = true; break;
                        case "-l": includeLocalized = true; break;
                        case "-t": includeTests = true; break;
                        default:
                            // Any unrecognised dash-prefixed argument is rejected instead of being
                            // taken as a path.
                            if (args[i].StartsWith("-")) { throw new FormatException(args[i]); }
                            files.Add(args[i]);
                            break;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // Emptying the list makes the count check below fail, so every parse error ends
                // with the usage text.
                files.Clear();
            }
            // Positional paths are read in order: commits, issues, preprocessed issues, source
            // folder, results.
            if (files.Count != 5)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            Logger.InitializeLogger("Amalgam");
            // A commit whose Files list is null gets an empty file list rather than null.
            var commits = new CommitReader().ReadFrom(files[0])
                .Select(c => new Commit(c.SHA, c.Date, c.Message, (c.Files ?? Enumerable.Empty<FileItem>()).Select(f => f.FileName).ToList()))
                .ToList();
            var issues = new IssueReader().ReadFrom(files[1]).ToList();
            PreprocessedIssues preprocessedIssues;
            using (XmlReader reader = XmlReader.Create(files[2]))
            {
                preprocessedIssues = (PreprocessedIssues)new XmlSerializer(typeof(PreprocessedIssues)).Deserialize(reader);
            }

            var controller = new LocalizationController(commits)
            {
                UseSingleVersion = singleVersion,
                IncludeLocalizedBugReports = includeLocalized,
                IncludeTestFiles = includeTests
            };
            controller.AcquirePreprocessedFileNames(files[3]);
            controller.MergeIssueData(issues, preprocessedIssues);
            // Reports that already name a fixed file are dropped unless -l was given.
            if (!includeLocalized)
            {
                controller.ExcludeLocalizedBugReports();
            }
            controller.CalculateScores(k, a, b, constructs, mixed, partWeights);
            new EvaluationExporter().SaveToCsvFile(files[4], new Evaluator().Evaluate(controller.Results));
            Logger.DisposeLogger();
            return 0;
        }
    }
}
