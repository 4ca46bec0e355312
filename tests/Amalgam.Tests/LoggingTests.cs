/*
 * Tests that the static Logger splits messages by level across a short log file, a complete log
 * file and the console. Each test points the logger at a fresh temp folder, logs one message at
 * each of four levels, and disposes the logger before reading the files. Test parallelization is
 * disabled for the whole assembly, because the logger is shared state and the console writers are
 * swapped out.
 */
using Opus.Logging;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Amalgam.Tests
{
    public class LoggingTests
    {
        private static (string Out, string Error) LogFourLines()
        {
            // The real writers are saved first, so the finally block can restore them even if a
            // log call throws.
            var (stdout, stderr) = (Console.Out, Console.Error);
            var (capturedOut, capturedError) = (new StringWriter(), new StringWriter());
            Console.SetOut(capturedOut);
            Console.SetError(capturedError);
            try
            {
                Logger.LogInfo("info {0}", 1);
                Logger.LogWarning("warning");
                Logger.LogDebug("debug");
                Logger.LogStart("start");
                // The logger is disposed before the files are read, which flushes and closes them.
                Logger.DisposeLogger();
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            return (capturedOut.ToString(), capturedError.ToString());
        }

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LogLinesLandInTheShortAndCompleteFiles()
        {
            var folder = NewFolder();
            // Given one base path, the logger names its two files run_<something>_Complete.log and
            // run_<something>_Short.log, so they are found by pattern.
            Logger.InitializeLogger(Path.Combine(folder, "run"));
            var console = LogFourLines();

            var complete = File.ReadAllLines(Directory.GetFiles(folder, "run_*_Complete.log").Single());
            var shortLog = File.ReadAllLines(Directory.GetFiles(folder, "run_*_Short.log").Single());
            // Each line is a timestamp, then "#id [severity] message", with ids numbered 1 to 4 in
            // call order; LogDebug shows as Verbose.
            Assert.Equal(new[] { "#1 [Information] info 1", "#2 [Warning] warning", "#3 [Verbose] debug", "#4 [Start] start" },
                complete.Select(l => l.Substring(l.IndexOf('#'))));
            Assert.True(DateTime.TryParse(complete[0].Substring(0, complete[0].IndexOf(" #")), out _));
            // The short log keeps only the information and warning lines, identical to their lines
            // in the complete log.
            Assert.Equal(new[] { complete[0], complete[1] }, shortLog);
            // Information and start messages go to stdout, warnings to stderr, and debug messages
            // to neither.
            Assert.Equal("info 1\nstart\n", console.Out.Replace("\r", ""));
            Assert.Equal("warning\n", console.Error.Replace("\r", ""));
        }

        [Fact]
        public void AsynchronousListenersWriteTheSameLinesOnceDisposed()
        {
            var folder = NewFolder();
            string shortFile = Path.Combine(folder, "s.log"), completeFile = Path.Combine(folder, "c.log");
            // The explicit file paths and true select the asynchronous listeners.
            Logger.InitializeLogger(shortFile, completeFile, true);
            LogFourLines();

            Assert.Equal(4, File.ReadAllLines(completeFile).Length);
            Assert.EndsWith("#2 [Warning] warning", File.ReadAllLines(shortFile).Last());
            Assert.Equal(2, File.ReadAllLines(shortFile).Length);
        }
    }
}
