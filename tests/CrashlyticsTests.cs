/*
 * Checks what reaches the Crashlytics native library when the program logs, by reading the
 * library's growing record around each log call and keeping only the new text. An error carrying a
 * thrown exception must give a non-fatal report with the frames of both the exception and its
 * inner one. Warnings, fatal entries, errors without an exception and unthrown exceptions must
 * give none. The tests share the Log collection, so they run one at a time against the one global
 * log and record.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex;
using Ixtarex.Firebase.Crashlytics;
using Xunit;

namespace Tests
{
    [Collection("Log")]
    public class CrashlyticsTests
    {
        // The Crashlytics stand-in's record of what the program reported (the program has no call that reads it).
        [DllImport("NativeFirebaseCrashlytics")]
        private static extern IntPtr CrashlyticsStandIn_GetRecord();

        private static string Record() => Marshal.PtrToStringUTF8(CrashlyticsStandIn_GetRecord());

        public CrashlyticsTests()
        {
            // As the game client starts it.
            FirebaseCrashlyticsManager.Instance.Init();
            Log.EnableAllLogCategoryFilter();
        }

        private static string ReportedAfter(Action report)
        {
            // Slicing from the old length relies on the record only growing, so the returned text
            // is exactly what report added.
            int before = Record().Length;
            report();
            return Record().Substring(before);
        }

        private static void Overheat() { throw new InvalidOperationException("engine overheated"); }

        private static void Race()
        {
            try { Overheat(); }
            catch (Exception e) { throw new ApplicationException("race lost", e); }
        }

        /// <summary>
        /// Builds one expected line per frame: a tab, then the declaring type, the method name with
        /// (), the file name and the line number, tab separated and ended by a newline, matching
        /// the layout the report is compared against.
        /// </summary>
        private static string Frames(Exception e) => string.Concat(new StackTrace(e, true).GetFrames().Select(f =>
            $"\t{f.GetMethod().DeclaringType.FullName}\t{f.GetMethod().Name}()\t{f.GetFileName()}\t{f.GetFileLineNumber()}\n"));

        [Fact]
        public void AnErrorWithAnExceptionIsReportedWithTheFramesOfTheExceptionAndItsInnerOne()
        {
            Exception error = null;
            try { Race(); } catch (Exception e) { error = e; }

            Assert.True(Crashlytics.Instance.IsReady);
            string reported = ReportedAfter(() => Log.Error("the race crashed", exception: error));

            Assert.Contains("crashed\n", reported);
            Assert.Contains("log -> A ApplicationException exception has occured.\nlog Message : race lost\n", reported);
            Assert.Contains("log Inner exception : \nlog -> A InvalidOperationException exception has occured.\n", reported);
            Assert.Contains("non-fatal System.ApplicationException: race lost\n" + Frames(error.InnerException)
                + "\t --- End of inner exception stack trace ---\t\t\t0\n" + Frames(error), reported);
        }

        [Fact]
        public void OnlyErrorEntriesReachCrashlyticsAndOnlyThoseWithAnExceptionMakeAReport()
        {
            Exception error = null;
            try { Overheat(); } catch (Exception e) { error = e; }

            string reported = ReportedAfter(() =>
            {
                Log.Warning("a warning", exception: error);
                Log.Fatal("a fatal entry", exception: error);
                Log.Error("an error without an exception");
            });

            Assert.DoesNotContain("a warning", reported);
            Assert.DoesNotContain("a fatal entry", reported);
            Assert.DoesNotContain("non-fatal System.InvalidOperationException: engine overheated", reported);
            Assert.Contains("an error without an exception\n", reported);

            // An unhandled exception is turned into a fatal native crash on Android only.
            reported = ReportedAfter(() => FirebaseCrashlyticsManager.Instance.Crashlytics_UnhandledException(this, new UnhandledExceptionEventArgs(error, true)));
            // Splitting into lines checks that no line is exactly fatal; text that merely contains
            // the word does not count.
            Assert.DoesNotContain("fatal", reported.Split('\n'));
        }

        [Fact]
        public void AnExceptionThatWasNeverThrownIsLoggedButMakesNoReport()
        {
            // An exception that was created but never thrown has no stack trace, so parsing it
            // fails with ArgumentNullException and no report follows.
            string reported = ReportedAfter(() => Log.Error("no stack", exception: new InvalidOperationException("never thrown")));

            // No stack trace line comes between the message and the parse failure.
            Assert.Contains("log Message : never thrown\nlog Managed exception could not be parsed. : System.ArgumentNullException", reported);
            Assert.DoesNotContain("non-fatal System.InvalidOperationException: never thrown", reported);
        }
    }
}
