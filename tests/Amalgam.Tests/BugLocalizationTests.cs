/*
 * Tests the four scoring pieces of bug localization: the version-history score H, the
 * similar-report score R, the structural score of a file, and Composer's blend of these scores.
 * Helpers build bug reports and source files in which each term occurs once. The expected values
 * are worked out from the same formulas, or from a Corpus built over the same terms, so each
 * assertion can be traced to a number.
 */
using Opus.BugLocalization.Amalgam;
using Opus.Text.TfIdf;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Amalgam.Tests
{
    public class BugLocalizationTests
    {
        /// <summary>
        /// Every bug and commit below is placed by a day offset from this one moment.
        /// </summary>
        private static readonly DateTime Opened = new DateTime(2024, 1, 20);

        private static Dictionary<string, int> Terms(params string[] terms)
        {
            // Each term counts once, so every term of a part has the same tf.
            return terms.ToDictionary(t => t, t => 1);
        }

        private static BugReport Bug(int id, DateTime opened, string[] fixedFiles, params string[] terms)
        {
            // Only the id, the given terms and the fixed files vary; the text fields are constant
            // strings, and the second term map is always empty.
            return new BugReport(id, opened.AddDays(1), opened, "summary", Terms(terms), "description", Terms(), fixedFiles);
        }

        private static SourceFile File(string path, string[] classNames, string[] fieldNames = null, string[] comments = null)
        {
            var e = Terms();
            // All parts other than class names, field names and comments share the empty map e, so
            // only those three can match a bug's terms.
            return new SourceFile(path, Terms(classNames), e, Terms(fieldNames ?? new string[0]), e, e, e, e, e, e, e, Terms(comments ?? new string[0]), e);
        }

        private static double ScoreHForCommit(double days, double k)
        {
            // Mirrors the expected weight of one commit: with days = 5 and k = 10 it gives 1 / (1
            // + e^6), about 0.00247. The weight falls as the commit lies further back in the
            // window.
            return 1.0 / (1.0 + Math.Exp(12.0 * days / k));
        }

        [Fact]
        public void ScoreHSumsTheBugFixingCommitsThatTouchTheFileInTheWindow()
        {
            var bug = Bug(1, Opened, new[] { "src/Parser.cs" });
            // Commits after the opening or on another file must not count, and neither must
            // commits whose message marks no fix.
            var commits = new[]
            {
                new Commit("a000000", Opened.AddDays(-30), "Initial commit", new[] { "src/Parser.cs" }),
                new Commit("b000000", Opened.AddDays(-20), "Fix crash", new[] { "src/Parser.cs" }),
                new Commit("c000000", Opened.AddDays(-5), "Bug in SRC/PARSER.CS fixed", new[] { "SRC/Parser.cs" }),
                new Commit("d000000", Opened.AddDays(-4), "Add cache", new[] { "src/Parser.cs" }),
                new Commit("e000000", Opened.AddDays(-3), "Fix lexer", new[] { "src/Lexer.cs" }),
                new Commit("f000000", Opened.AddDays(2), "Fix later", new[] { "src/Parser.cs" }),
            };

            // With k = 10 the window holds c, d and e. d's message marks no fix and e touches
            // Lexer.cs, so only c counts, at 5 days. c lists "SRC/Parser.cs", so the file match is
            // expected to ignore case.
            Assert.Equal(ScoreHForCommit(5, 10), VersionHistory.scoreH("src/Parser.cs", bug, 10, commits), 12);
            // k = 0: every earlier commit counts, over the 30 days since the earliest commit.
            Assert.Equal(ScoreHForCommit(5, 30) + ScoreHForCommit(20, 30), VersionHistory.scoreH("src/Parser.cs", bug, 0, commits), 12);
            // No commit touches Printer.cs, so the sum is empty and the score is 0.
            Assert.Equal(0.0, VersionHistory.scoreH("src/Printer.cs", bug, 0, commits));
        }

        [Fact]
        public void ScoreRAddsOlderReportsThatFixedTheFile()
        {
            var file = File("src/Parser.cs", new[] { "parser" });
            var bug = Bug(3, Opened, new[] { "src/Parser.cs" }, "precedence", "operator");
            var older = Bug(1, Opened.AddDays(-10), new[] { "src/Parser.cs", "tests/ParserTest.cs" }, "operator", "crash");
            var olderElsewhere = Bug(2, Opened.AddDays(-5), new[] { "src/Lexer.cs" }, "operator", "digit");
            var newer = Bug(4, Opened.AddDays(5), new[] { "src/Parser.cs" }, "precedence", "operator");

            // The corpus holds the terms of the two reports opened before bug.
            var corpus = new Corpus(new[] { older.AllTerms, olderElsewhere.AllTerms });
            double expected = corpus.Similarity(older.AllTerms, bug.AllTerms) / 2;
            Assert.True(expected > 0);
            // Of the reports passed, only older both predates bug and fixed Parser.cs. newer, and
            // bug itself, add nothing, so the score is older's similarity halved.
            Assert.Equal(expected, SimilarReport.scoreR(file, bug, new[] { older, olderElsewhere, newer, bug }), 12);
            // No report predates older, so nothing is summed.
            Assert.Equal(0.0, SimilarReport.scoreR(file, older, new[] { older, olderElsewhere, newer }));
        }

        [Fact]
        public void ScoreForCountsTheSelectedPartsByTheirWeights()
        {
            var bug = Bug(1, Opened, new[] { "src/Parser.cs" }, "parser", "token");
            var parser = File("src/Parser.cs", new[] { "parser" }, new[] { "token" }, new[] { "parse" });
            var printer = File("src/Printer.cs", new[] { "printer" }, new[] { "width" }, new[] { "column" });
            var files = new[] { parser, printer };
            var none = new List<double>();

            // An empty weight list and no mixed mode give the class-names-only baseline, which
            // "parser" matches.
            var byDefault = new StructureComponent(files, ConstructType.Default, false, none);
            double classNamesOnly = byDefault.scoreFor(parser, bug);
            Assert.True(classNamesOnly > 0);
            Assert.Equal(0.0, byDefault.scoreFor(printer, bug));
            // Mixed mode joins field names into the variable names part, so "token" counts too.
            Assert.True(new StructureComponent(files, ConstructType.Default, true, none).scoreFor(parser, bug) > classNamesOnly);
            // Default's parts run ClassNames, Comments, MethodNames, VariableNames.
            Assert.Equal(0.0, new StructureComponent(files, ConstructType.Default, false, new List<double> { 0, 1, 1, 1 }).scoreFor(parser, bug));
            // Only the class-names part matches, so a weight of 2 on it doubles the baseline.
            Assert.Equal(2 * classNamesOnly, new StructureComponent(files, ConstructType.Default, false, new List<double> { 2 }).scoreFor(parser, bug), 12);
        }

        /// <summary>
        /// SuspSR(0.2, 1.0, 0.25) = 0.2 + 0.8·0.25 = 0.4, and SuspSRH(0.3, 0.5, 0.4) = 0.15 +
        /// 0.7·0.4 = 0.43.
        /// </summary>
        [Fact]
        public void ComposerBlendsTheThreeScores()
        {
            // H weighs b = 0.3, R a(1 - b) = 0.14 and S (1 - a)(1 - b) = 0.56.
            Assert.Equal(0.3 * 0.5 + 0.14 * 1.0 + 0.56 * 0.25, Composer.SuspSRH(0.3, 0.5, Composer.SuspSR(0.2, 1.0, 0.25)), 12);
        }
    }
}
