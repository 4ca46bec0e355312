/*
 * Runs Program.Main end to end on the example commits, issues, preprocessed issues and source
 * snapshots, then checks the rows of results.csv under each command-line option. Further tests
 * cover usage errors, MapCalculator's average precision, and how Evaluator and EvaluationExporter
 * treat a fix that touches no C# file.
 */
using Amalgam.Evaluation;
using Opus.BugLocalization.Amalgam;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Amalgam.Tests
{
    public class ProgramTests
    {
        private static string Example(string name) => Path.Combine(AppContext.BaseDirectory, "example", name);

        /// <summary>
        /// Runs the program's start on the example data in a folder of its own, and gives the rows
        /// of results.csv by bug number, each as its columns.
        /// </summary>
        private static Dictionary<string, string[]> Run(params string[] options) => RunWith(Example("commits.json"), options);

        private static Dictionary<string, string[]> RunWith(string commitsFile, params string[] options)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var previous = Environment.CurrentDirectory;
            // results.csv and the Amalgam log files are written relative to the current directory,
            // so each run gets an empty folder. The directory is process-wide, which is why it is
            // restored in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                // The five positional arguments come first, in this order; option flags are
                // appended after them.
                var args = new[] { commitsFile, Example("issues.json"), Example("preprocessed_issues.xml"), Example("source"), "results.csv" };
                Assert.Equal(0, Program.Main(args.Concat(options).ToArray()));
                Assert.Single(Directory.GetFiles(folder, "Amalgam_*_Short.log"));
                Assert.Single(Directory.GetFiles(folder, "Amalgam_*_Complete.log"));
                // The header row is skipped. Rows are keyed by their first column: a bug number,
                // "Total" or "%".
                return File.ReadAllLines("results.csv").Skip(1).Select(l => l.Split(';')).ToDictionary(c => c[0]);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        /// <summary>
        /// From column 5 on, a row holds three hit flags and the MAP; column 4 holds the quoted
        /// ranked files.
        /// </summary>
        private static string Hits(string[] row) => string.Join(";", row.Skip(5));

        [Fact]
        public void ProgramRanksTheExampleBugsIntoResultsCsv()
        {
            var rows = Run();

            // Bug 4 is missing by default; the -l test shows it is kept once localized bugs are
            // included.
            Assert.Equal(new[] { "1", "2", "3", "Total", "%" }, rows.Keys);
            Assert.StartsWith("\"src/Parser.cs\"", rows["1"][4]);
            Assert.Equal("True;True;True;0.500", Hits(rows["1"]));
            Assert.Equal("True;True;True;1.000", Hits(rows["3"]));
            Assert.Equal("3;3;3;", Hits(rows["Total"]));
            // The mean MAP is 0.833, and with bugs 1 and 3 at 0.5 and 1.0 this means bug 2 scores
            // 1.0: (0.5 + 1 + 1) / 3 ≈ 0.833.
            Assert.Equal("100;100;100;0.833", Hits(rows["%"]));
        }

        [Fact]
        public void SingleVersionRanksEveryBugAgainstTheFirstSnapshot()
        {
            // The first snapshot has no src/Cache.cs, which bug 3's fix modified.
            var rows = Run("-s");

            Assert.DoesNotContain("Cache.cs", rows["3"][4]);
            // Against the first snapshot, bug 3's fixed file cannot be ranked, so every hit is
            // false.
            Assert.Equal("False;False;False;0.000", Hits(rows["3"]));
        }

        [Fact]
        public void IncludeLocalizedKeepsTheBugThatNamesItsFile()
        {
            var rows = Run("-l");

            Assert.Equal(new[] { "1", "2", "3", "4", "Total", "%" }, rows.Keys);
            Assert.StartsWith("\"src/Lexer.cs\"", rows["4"][4]);
        }

        [Fact]
        public void ExcludeLocalizedReadsAFileNameWithNoDotInAFolderWithOne()
        {
            // Bug 2's fix also changes "docs.v2/Precedence", and bug 2's summary names "precedence".
            var commits = JsonNode.Parse(File.ReadAllText(Example("commits.json"))).AsArray();
            // The commit is parsed as JSON and changed in memory; the example file itself stays
            // untouched.
            commits.Single(c => (string)c["sha"] == "69d88462514cbc2613267b2daac29f09d29c38b9")["files"].AsArray()
                .Add(new JsonObject { ["sha"] = new string('1', 40), ["filename"] = "docs.v2/Precedence" });
            var commitsFile = Path.GetTempFileName();
            File.WriteAllText(commitsFile, commits.ToJsonString());

            // Bug 2 is dropped as already localized, which needs "Precedence" to be read as the
            // file's name despite the dot in its folder.
            Assert.Equal(new[] { "1", "3", "Total", "%" }, RunWith(commitsFile).Keys);
        }

        [Fact]
        public void IncludeTestFilesRanksTheTestFileToo()
        {
            var rows = Run("-t");

            // With -t the test file is ranked first, and bug 1's MAP rises from 0.5 to 1.0.
            Assert.StartsWith("\"tests/ParserTest.cs\" \"src/Parser.cs\"", rows["1"][4]);
            Assert.Equal("True;True;True;1.000", Hits(rows["1"]));
        }

        [Fact]
        public void UsageErrorRunsNothing()
        {
            var stderr = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                // The cases are too few arguments, an unknown flag, and -k given last with nothing
                // after it; each returns 1 and prints usage to stderr.
                Assert.Equal(1, Program.Main(new[] { "a", "b", "c", "d" }));
                Assert.Equal(1, Program.Main(new[] { "a", "b", "c", "d", "e", "-x" }));
                Assert.Equal(1, Program.Main(new[] { "a", "b", "c", "d", "e", "-k" }));
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.StartsWith("Usage:", captured.ToString());
        }

        [Fact]
        public void MapAveragesThePrecisionAtEachFixedFile()
        {
            var fixedFiles = new HashSet<string> { "a.cs", "c.cs" };
            var ranking = new List<string> { "a.cs", "b.cs", "c.cs", "d.cs" };

            // The fixed files sit at ranks 1 and 3, so the precisions are 1/1 and 2/3 and their
            // mean is about 0.833. With only c.cs ranked, the one precision is 1/1.
            Assert.Equal((1.0 + 2.0 / 3) / 2, MapCalculator.CalculateMAP(fixedFiles, ranking), 12);
            Assert.Equal(1.0, MapCalculator.CalculateMAP(fixedFiles, new List<string> { "c.cs" }));
            // An empty set of fixed files throws instead of dividing by zero.
            Assert.Throws<ArgumentException>(() => MapCalculator.CalculateMAP(new HashSet<string>(), ranking));
        }

        [Fact]
        public void EvaluationGivesAFixWithNoCSharpFileNoHitAndQuotesTheSummary()
        {
            var empty = new Dictionary<string, int>();
            var bug = new BugReport(7, DateTime.Now, DateTime.Now, "Typo in \"README\"", empty, "", empty, new[] { "README.md" });
            var parser = new SourceFile("src/Parser.cs", empty, empty, empty, empty, empty, empty, empty, empty, empty, empty, empty, empty);
            // Only Parser.cs is scored, while the fix touches only README.md, so nothing ranked
            // can be a hit.
            var results = new Evaluator().Evaluate(new[] { new BugResults(bug) { Normalized = { [parser] = new ComponentScores { finalScore = 1 } } } });

            Assert.Equal(0.0, results.Single().MAP);
            var csv = Path.GetTempFileName();
            new EvaluationExporter().SaveToCsvFile(csv, results);
            // Inner quotes in the summary are doubled, each file name is quoted and followed by a
            // space, and all three hit flags are false.
            Assert.Contains(";\"Typo in \"\"README\"\"\";\"README.md\" ;\"src/Parser.cs\" ;False;False;False;0.000", File.ReadAllLines(csv)[1]);
        }
    }
}
