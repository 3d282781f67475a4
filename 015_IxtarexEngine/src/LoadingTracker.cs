/*
 * Records timestamped loading log entries and per-thread timing scopes keyed by id. PushScope and
 * PopScope count nested entries of one id on the calling thread, start the clock at the outermost
 * push and store a duration when the count returns to zero; AddScope stores a duration measured
 * elsewhere. UpdateTracked sums the stored durations of scopes flagged as tracked into
 * TrackedTiming, and the Print methods write out the log and the scopes. The log and the scope
 * table each have their own lock, and scope methods take scopesLock and then logLock through
 * AddLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ixtarex.Engine;

namespace Ixtarex.Engine
{
	public class LoadingTracker
	{
		public class Scope
		{
			/// <summary>
			/// Set when the scope is created and reset by each outermost PushScope; PopScope
			/// measures from it.
			/// </summary>
			public DateTime startTime;
			/// <summary>
			/// Nesting depth of this id on its thread; zero means not open.
			/// </summary>
			public int stackCounter;
			/// <summary>
			/// One entry per completed outermost push/pop pair or per AddScope call.
			/// </summary>
			public List<TimeSpan> duration = new List<TimeSpan>();
			/// <summary>
			/// Set by whichever PushScope or AddScope creates the scope; isTracked arguments on
			/// later calls are ignored.
			/// </summary>
			public bool IsTracked;

			public Scope()
			{
				startTime = DateTime.UtcNow;
				stackCounter = 0;
				IsTracked = false;
			}
		}

		public class LogEntry
		{
			public string message;
			public DateTime time;

			public LogEntry(DateTime dt, string msg)
			{
				message = msg;
				time = dt;
			}
		}

		private readonly object logLock = new object();
		private readonly object scopesLock = new object();
		private List<LogEntry> Log = new List<LogEntry>();
		/// <summary>
		/// Maps thread id to scope id to Scope; the same id on two threads gives two separate Scope
		/// objects, so a scope must be pushed and popped on the same thread.
		/// </summary>
		private Dictionary<int, Dictionary<string, Scope>> ThreadScopes = new Dictionary<int, Dictionary<string, Scope>>();
		/// <summary>
		/// Filled by UpdateTracked with scope id mapped to total milliseconds.
		/// </summary>
		public Dictionary<string, double> TrackedTiming = new Dictionary<string, double>();

		public static void WriteLine(string line)
		{
		}

		public void AddLog(DateTime time, string message)
		{
			LogEntry entry = new LogEntry(time, message);

			lock (logLock)
			{
				Log.Add(entry);
			}

			WriteLine("XXX " + entry.time.ToString("hh:mm:ss.fff") + " " + entry.message);
		}

		public void PrintLog()
		{
			WriteLine("***Loading log start***");
			lock (logLock)
			{
				foreach (var m in Log)
				{
					WriteLine(m.time.ToString("hh:mm:ss.fff") + " " + m.message);
				}
			}

			WriteLine("***Loading log end***");
		}

		public void ClearLog()
		{
			lock (logLock)
			{
				Log.Clear();
			}
		}

		/// <summary>
		/// Example: push A at 0 ms, push A at 5 ms (count 2, start kept at 0), pop (count 1), pop
		/// at 20 ms stores a 20 ms duration.
		/// </summary>
		public void PushScope(string id, bool isTracked = false)
		{
			lock (scopesLock)
			{
				Dictionary<string, Scope> scopes;
				if (!ThreadScopes.TryGetValue(Thread.CurrentThread.ManagedThreadId, out scopes))
				{
					scopes = new Dictionary<string, Scope>();
					ThreadScopes.Add(Thread.CurrentThread.ManagedThreadId, scopes);
				}

				Scope scope;
				if (!scopes.TryGetValue(id, out scope))
				{
					scope = new Scope();
					scope.IsTracked = isTracked;
					scopes.Add(id, scope);
				}

				// Only the outermost push restarts the clock, so nested pushes do not shorten the
				// measured span.
				if (scope.stackCounter == 0)
					scope.startTime = DateTime.UtcNow;

				scope.stackCounter++;

				AddLog(scope.startTime, String.Format("Push scope {0} count {1}", id, scope.stackCounter));
			}
		}
		public void PopScope(string id)
		{
			lock (scopesLock)
			{
				Dictionary<string, Scope> scopes;
				if (!ThreadScopes.TryGetValue(Thread.CurrentThread.ManagedThreadId, out scopes))
				{
					AddLog(DateTime.UtcNow, String.Format("Pop scope {0} failed. Invalid thread id {1}", id, Thread.CurrentThread.ManagedThreadId));
					return;
				}

				Scope scope;
				if (!scopes.TryGetValue(id, out scope))
				{
					AddLog(DateTime.UtcNow, String.Format("Pop scope {0} failed. Invalid scope id for thread {1}", id, Thread.CurrentThread.ManagedThreadId));
					return;
				}

				// A pop with no matching push is logged and ignored, so the counter never drops
				// below zero.
				if (scope.stackCounter == 0)
				{
					AddLog(DateTime.UtcNow, String.Format("Pop scope {0} failed. stack counter 0 for thread {1}", id, Thread.CurrentThread.ManagedThreadId));
					return;
				}

				scope.stackCounter--;

				if (scope.stackCounter == 0)
				{
					TimeSpan ts = DateTime.UtcNow - scope.startTime;
					scope.duration.Add(ts);
					AddLog(DateTime.UtcNow, String.Format("Pop scope {0} count {1} duration {2}", id, scope.stackCounter, ts.TotalMilliseconds));
				}
				else
				{
					AddLog(DateTime.UtcNow, String.Format("Pop scope {0} count {1}", id, scope.stackCounter));
				}
			}
		}

		public void AddScope(string id, TimeSpan duration, bool isTracked = false)
		{
			lock (scopesLock)
			{
				Dictionary<string, Scope> scopes;
				if (!ThreadScopes.TryGetValue(Thread.CurrentThread.ManagedThreadId, out scopes))
				{
					scopes = new Dictionary<string, Scope>();
					ThreadScopes.Add(Thread.CurrentThread.ManagedThreadId, scopes);
				}

				Scope scope;
				if (!scopes.TryGetValue(id, out scope))
				{
					scope = new Scope();
					scope.IsTracked = isTracked;
					scopes.Add(id, scope);
				}

				// Leaves stackCounter untouched, so it can be mixed with open push/pop pairs
				// without affecting them.
				scope.duration.Add(duration);
				// The log time is the scope's start time, not the current time.
				AddLog(scope.startTime, String.Format("AddScope {0} duration {1}", id, duration.TotalMilliseconds));
			}
		}
		public void PrintScopes()
		{
			lock (scopesLock)
			{
				WriteLine(String.Format("***Loading log scopes start {0} threads***", ThreadScopes.Count));
				foreach (var tlist in ThreadScopes)
				{
					WriteLine(String.Format("***Loading log scopes thread {0} start***", tlist.Key));
					foreach (var list in tlist.Value)
					{
						StringWriter sw = new StringWriter();
						sw.Write(String.Format("{0} IsTracked={1} {2} calls; duration: ", list.Key, list.Value.IsTracked, list.Value.duration.Count));
						foreach (var ts in list.Value.duration)
						{
							sw.Write(String.Format("{0}ms ", ts.TotalMilliseconds));
						}

						WriteLine(sw.ToString());
						// A counter above zero at print time means a push had no matching pop.
						if (list.Value.stackCounter>0)
	                    {
							WriteLine(String.Format("{0} ERROR stack not closed stackCounter: {1}", list.Key, list.Value.stackCounter));
	                    }
					}
					WriteLine(String.Format("***Loading log scopes thread {0} end***", tlist.Key));
				}
				WriteLine("***Loading log scopes end***");
			}
		}

		public void ClearScopes()
		{
			lock (scopesLock)
			{
				ThreadScopes.Clear();
			}
		}

		public void UpdateTracked()
		{
			lock (scopesLock)
			{
				// Rebuilt on each call; when a tracked id exists on several threads, the total
				// from the last thread enumerated replaces the others.
				TrackedTiming.Clear();
				foreach (var tlist in ThreadScopes)
				{
					foreach (var list in tlist.Value)
					{
						if (list.Value.IsTracked)
						{
							double duration = 0;

							// Durations of 10 ms and 15 ms give a total of 25.
							foreach (var ts in list.Value.duration)
							{
								duration += ts.TotalMilliseconds;
							}

							TrackedTiming[list.Key] = duration;
						}
					}
				}
			}
		}

		public void ClearTracked()
		{
			TrackedTiming.Clear();
		}
	}
}
