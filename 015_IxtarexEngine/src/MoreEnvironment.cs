using System.Diagnostics;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	/// <summary>
	/// Stack traces on demand: capturing one is costly, so they are only taken while
	/// EnableStackTrace is set (in the editor); otherwise StackTrace is null.
	/// </summary>
	public static class MoreEnvironment
	{
		public static bool EnableStackTrace { get; set; }

		public static string StackTrace => EnableStackTrace ? new StackTrace(1, true).ToString() : null;

		public static IStackTraceProvider StackTraceProvider { get; } = new Provider();

		private sealed class Provider : IStackTraceProvider
		{
			public string StackTrace => MoreEnvironment.StackTrace;
		}
	}
}
