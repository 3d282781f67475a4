using System.Diagnostics;

namespace Ixtarex.Logs {
    public interface IStackTraceProvider {
        string StackTrace { get; }
    }

    /// <summary>
    /// The managed stack of the calling thread, with file names and lines where they are known.
    /// </summary>
    public class DefaultStackTraceProvider : IStackTraceProvider {
        public string StackTrace {
            get {
                return new StackTrace(1, true).ToString();
            }
        }
    }
}
