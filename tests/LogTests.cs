/*
 * These tests attach a ListLogger to the process-wide Log settings, set Log's level filter, file
 * filter and stack-trace switch, then check which entries reach the logger and how each is
 * formatted. Every test removes its logger and restores the switches it changed in a finally
 * block, because Log's state is global and the next test sees whatever is left behind.
 */
using System;
using System.Collections.Generic;
using Ixtarex;
using Ixtarex.Logs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so classes in the "Log"
    /// collection do not change the shared filters at the same moment.
    /// </summary>
    [Collection("Log")]
    public class LogTests
    {
        // Keeps only the entries these tests make: other tests log from other threads meanwhile.
        private class ListLogger : ILogger
        {
            public readonly List<LogEntry> Entries = new List<LogEntry>();
            public void EntryAdded(LogEntry entry)
            {
                // Matching on the end of the path accepts both the "/src/Car.cs" and the
                // "C:\\src\\Car.cs" file arguments used below, and also entries whose file ends
                // with this test file's name.
                if (entry.File.EndsWith("Car.cs") || entry.File.EndsWith(nameof(LogTests) + ".cs"))
                    lock (Entries) Entries.Add(entry);
            }
        }

        [Fact]
        public void LogHandsEntriesOfEnabledLevelsToTheLoggersWithTheirOrigin()
        {
            var logger = new ListLogger();
            Log.Settings.AddLogger(logger);
            try
            {
                // Everything is switched off first, so only the levels named in the filter can
                // pass. The filter string is quoted and mixed in case, and Warning and Error are
                // still expected to match it.
                Log.DisableAllLogCategoryFilter();
                Log.SetLogCategoryFilter("\"warning ERROR\"");
                Log.Info("dropped");
                Log.Warning("careful", line: 7, file: "/src/Car.cs", member: "Drive");
                Log.Error(null, exception: new InvalidOperationException("broken"), file: "C:\\src\\Car.cs", member: "Stop", line: 9);
                // Fatal is not named in the filter, yet the first assertion expects it among the
                // entries.
                Log.Fatal("always");

                Assert.Equal(new[] { LogLevel.Warning, LogLevel.Error, LogLevel.Fatal }, logger.Entries.ConvertAll(e => e.Level));
                // The message is "{file name}.member:line | text". The directory is cut from the
                // path, so "/src/Car.cs" becomes "{Car.cs}".
                Assert.Equal("{Car.cs}.Drive:7 | careful", logger.Entries[0].Message);
                // The Error call passes a null message, so the exception's message "broken" is
                // used. The Windows path with backslashes is also cut down to "Car.cs".
                Assert.Equal("{Car.cs}.Stop:9 | broken", logger.Entries[1].Message);
                Assert.Equal(DateTimeKind.Utc, logger.Entries[0].Time.Kind);
            }
            finally
            {
                Log.Settings.RemoveLogger(logger);
                // This restores the all-enabled category filter, which the other tests in this
                // class expect.
                Log.EnableAllLogCategoryFilter();
            }
        }

        [Fact]
        public void FiltersByFileAndMemberAndUnknownLevelNamesMapToNone()
        {
            var logger = new ListLogger();
            Log.Settings.AddLogger(logger);
            Log.EnableAllLogCategoryFilter();
            // With "Car.cs" in the file filter, the "/a/Car.cs" entry passes and the "/a/Road.cs"
            // entry is dropped, so exactly one entry is recorded.
            Log.LogFilesFilter.Add("Car.cs");
            try
            {
                Log.Info("kept", file: "/a/Car.cs", member: "M");
                Log.Info("other file", file: "/a/Road.cs", member: "M");
                // Removing the built-in Events logger has no effect: the next assertion finds it
                // still in Loggers.
                Log.Settings.RemoveLogger(Log.Settings.Events);
                Assert.Contains(Log.Settings.Events, Log.Settings.Loggers);
                Assert.Single(logger.Entries);
                // An unknown name maps to None rather than throwing. The "WARNING" lookup shows
                // that matching ignores case.
                Assert.Equal(LogLevel.None, Log.GetLogLevelFromString("verbose"));
                Assert.Equal(LogLevel.Warning, Log.GetLogLevelFromString("WARNING"));
            }
            finally
            {
                Log.LogFilesFilter.Clear();
                Log.Settings.RemoveLogger(logger);
            }
        }

        [Fact]
        public void StackTraceIsTakenOnlyWhenEnabled()
        {
            var logger = new ListLogger();
            Log.Settings.AddLogger(logger);
            Log.EnableAllLogCategoryFilter();
            try
            {
                Log.Info("no trace");
                Log.Settings.StackTraceEnabled = true;
                Log.Info("with trace");
                // Only the entry logged after StackTraceEnabled was set carries a trace, and that
                // trace names the calling test method.
                Assert.Null(logger.Entries[0].StackTrace);
                Assert.Contains(nameof(StackTraceIsTakenOnlyWhenEnabled), logger.Entries[1].StackTrace);
            }
            finally
            {
                // The flag is global, so it is turned back off for the tests that follow.
                Log.Settings.StackTraceEnabled = false;
                Log.Settings.RemoveLogger(logger);
            }
        }
    }
}
