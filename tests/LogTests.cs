/*
 * Checks the static Log through the files it writes. Each test points it at a fresh temporary
 * folder, sets a minimum level, writes entries and reads back <folder>/<yyyyMMdd>/<name>. Lines
 * are expected as level|timestamp|message, and every SetLevel call writes one such line itself, so
 * line counts include it.
 */
using System;
using System.IO;
using UniLib.Logger;
using Xunit;

namespace UniLib.Logger.Tests
{
    // Log's state is static, so every test stays in this one class and runs one after another.
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder and reads no
        /// other test's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "unilib-logger-" + Guid.NewGuid().ToString("N"));

        public LogTests()
        {
            // Resets file and folder before each test, since earlier tests leave the static state
            // pointing elsewhere.
            Log.SetValue("test.log", dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        string DayFile(string name)
        {
            return Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd"), name);
        }

        string[] Lines(string name = "test.log")
        {
            return File.ReadAllLines(DayFile(name));
        }

        [Fact]
        public void EntryAtOrAboveMinimumIsWrittenAndEchoedOthersDropped()
        {
            Log.SetLevel(LEVELS.LVL_INFO);
            TextWriter console = Console.Out;
            StringWriter echo = new StringWriter();
            // Restored in finally so a failed assertion can't leave later tests writing into this
            // buffer.
            Console.SetOut(echo);
            try
            {
                // Both return 0, so the result doesn't tell a dropped entry from a written one.
                Assert.Equal(0, Log.Debug("dropped"));
                Assert.Equal(0, Log.Info("kept"));
            }
            finally
            {
                Console.SetOut(console);
            }

            string last = Lines()[^1];
            Assert.Matches(@"^LVL_INFO\|[^|]+\|kept$", last);
            // The echo holds exactly the kept line: the SetLevel record came before the redirect
            // and the debug entry was dropped.
            Assert.Equal(last + Environment.NewLine, echo.ToString());
            Assert.DoesNotContain("dropped", File.ReadAllText(DayFile("test.log")));
        }

        [Fact]
        public void ErrorWithExceptionJoinsMessageInnerAndStackTrace()
        {
            Log.SetLevel(LEVELS.LVL_ERROR);
            Exception caught = null;
            try
            {
                throw new InvalidOperationException("outer", new Exception("inner"));
            }
            catch (Exception ex)
            {
                caught = ex;
                Log.Error(ex);
            }

            string text = File.ReadAllText(DayFile("test.log"));
            // Message, inner exception text and stack trace are expected back to back with no
            // separator, then one newline.
            Assert.Contains("|outer" + caught.InnerException + caught.StackTrace + Environment.NewLine, text);
            // The leading newline shows the error line follows the SetLevel record.
            Assert.Matches(@"\nLVL_ERROR\|[^|\n]+\|outerSystem\.Exception: inner", text);
        }

        [Fact]
        public void SetLevelRecordsItselfAndChangesTheMinimum()
        {
            Log.SetLevel(LEVELS.LVL_WARN);
            Log.Info("info");
            Log.Warn("warn");

            string[] lines = Lines();
            Assert.Equal(2, lines.Length);
            // The record is tagged with the new level; the info entry below WARN is absent.
            Assert.Matches(@"^LVL_WARN\|[^|]+\|Log Level: \[LVL_WARN\]$", lines[0]);
            Assert.Matches(@"^LVL_WARN\|[^|]+\|warn$", lines[1]);
        }

        [Fact]
        public void SetLevelOutOfRangeLetsAllThroughOrOnlyFatal()
        {
            // Values below debug and above fatal are expected to clamp to those ends, and this
            // record is tagged LVL_INFO.
            Log.SetLevel((LEVELS)0);
            Log.Debug("debug");
            Log.SetLevel((LEVELS)9);
            Log.Error("error");
            Log.Fatal("fatal");

            string[] lines = Lines();
            // Error is dropped once the minimum is fatal, leaving two records and two entries.
            Assert.Equal(4, lines.Length);
            Assert.Matches(@"^LVL_INFO\|[^|]+\|Log Level: \[LVL_DEBUG\]$", lines[0]);
            Assert.Matches(@"^LVL_DEBUG\|[^|]+\|debug$", lines[1]);
            Assert.Matches(@"^LVL_FATAL\|[^|]+\|Log Level: \[LVL_FATAL\]$", lines[2]);
            Assert.Matches(@"^LVL_FATAL\|[^|]+\|fatal$", lines[3]);
        }

        [Fact]
        public void FileAndFolderAreChosenAndOpenFileKeepsWhatIsNotGiven()
        {
            Log.SetLevel(LEVELS.LVL_FATAL);
            new Log("chosen.log", dir);
            Log.Fatal("one");
            // A null name or empty folder keeps the current choice, so "two" still lands in
            // chosen.log; a null folder below likewise keeps dir.
            Log.OpenFile(null, "");
            Log.Fatal("two");
            Log.OpenFile("other.log", null);
            Log.Fatal("three");

            Assert.Equal(new[] { "one", "two" }, Array.ConvertAll(Lines("chosen.log"), l => l.Split('|')[2]));
            Assert.EndsWith("|three", Assert.Single(Lines("other.log")));
        }

        [Fact]
        public void SaveTransLogAppendsDashedLineAndMessageBesideTheDayLog()
        {
            Log.SetLevel(LEVELS.LVL_FATAL);
            Log log = new Log("test.log", dir);
            log.SaveTransLog("first", "trans.txt");
            log.SaveTransLog("second", "trans.txt");

            string dashes = "----------------------------------" + Environment.NewLine;
            // Each call appends the dashed line then the message with no trailing newline, so the
            // second dashed line follows "first" directly.
            Assert.Equal(dashes + "first" + dashes + "second", File.ReadAllText(DayFile("trans.txt")));
        }

        [Fact]
        public void NullMessageOrUnmakeableFolderWritesNothingAndReturnsZero()
        {
            Log.SetLevel(LEVELS.LVL_DEBUG);
            Assert.Equal(0, Log.Fatal(null));
            // The only line is the SetLevel record; a null message writes nothing.
            Assert.Single(Lines());

            string blocker = Path.Combine(dir, "blocker");
            // A plain file here makes the folder under it impossible to create.
            File.WriteAllText(blocker, "");
            Log.SetValue("test.log", Path.Combine(blocker, "sub"));
            Assert.Equal(0, Log.Fatal("lost"));
            Assert.Equal("", File.ReadAllText(blocker));
            // Lines() still reads the first folder's file, which gained nothing.
            Assert.Single(Lines());
        }
    }
}
