using System;
using System.Threading;

namespace Ixtarex.Util
{
	/// <summary>
	/// A timeout for async waits (CancelAfter, request timeouts). -1 is infinite; with
	/// TimeoutEnabled off (the app's DisableTimeout argument) every timeout reads as infinite.
	/// </summary>
	public struct AsyncTimeout
	{
		public static bool TimeoutEnabled { get; set; } = true;

		private readonly TimeSpan value;

		public AsyncTimeout(int milliseconds) : this(TimeSpan.FromMilliseconds(milliseconds)) { }

		public AsyncTimeout(TimeSpan timeout)
		{
			value = timeout < TimeSpan.Zero ? Timeout.InfiniteTimeSpan : timeout;
		}

		public TimeSpan TimeSpan => TimeoutEnabled ? value : Timeout.InfiniteTimeSpan;

		public static implicit operator AsyncTimeout(int milliseconds) => new AsyncTimeout(milliseconds);
		public static implicit operator AsyncTimeout(TimeSpan timeout) => new AsyncTimeout(timeout);
		public static implicit operator TimeSpan(AsyncTimeout timeout) => timeout.TimeSpan;
		public static explicit operator int(AsyncTimeout timeout) => (int)timeout.TimeSpan.TotalMilliseconds;
	}
}
