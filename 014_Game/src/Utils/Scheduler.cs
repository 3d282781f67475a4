/*
 * Runs handlers at later times without running them on the timer's thread. Timed entries live in a
 * linked list sorted by due date, and a single one-shot timer is armed for the head entry. When
 * the timer elapses, every due entry is moved into a locked pending list, and those handlers run
 * only when the caller invokes HandleQueuedUpdates. Each timed entry gets a nonzero id that can
 * cancel it until it is moved.
 */
using Game.Utils.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Game.Utils
{
    public static class Scheduler
    {
        public const uint INVALID_UPDATE_ID = 0;

        public delegate void UpdateHandler();

        #region Queued updates

        static List<UpdateHandler> s_queuedHandlers = new List<UpdateHandler>();
        static List<UpdateHandler> s_queuedHandlersTemp = new List<UpdateHandler>();

        #endregion

        #region Timed updates

        class TimedUpdate
        {
            public ScrambledDateTime date;
            public UpdateHandler handler;
            public Ixtarex.Engine.World context;
            public uint id;

            public override string ToString()
			{
                return String.Format("{0} - {1}", id, date.Value.ToDebug());
			}
        }

        static Timer _updateTimer;
        static Timer UpdateTimer
		{
            get => _updateTimer ?? _InitUpdateTimer();
		}

        static TimedUpdate _scheduledUpdate = null;
        static LinkedList<TimedUpdate> _timedUpdates = new LinkedList<TimedUpdate>();
        static TimedUpdate NextUpdate => _timedUpdates.Count == 0 ? null : _timedUpdates.First.Value;
        static uint _nextUpdateId = INVALID_UPDATE_ID;

		#endregion

		#region Public properties and methods

		public static int NumQueuedHandler
		{
			get => s_queuedHandlers?.Count ?? 0;
		}

		public static int NumQueueTimedUpdates
		{
			get => _timedUpdates?.Count ?? 0;
		}

		#endregion


		#region Helpers: handle locks

		static void _SafeUpdateListOp(Action action)
		{
			lock (_timedUpdates) {
				action?.Invoke();
			}
		}

		/// <summary>
		/// Advances the counter, skipping 0 after wraparound and any id still held by a scheduled
		/// entry; for example, after 4294967295 the counter wraps to 0, 0 is skipped, and 1 is
		/// returned if free. Callers hold the _timedUpdates lock.
		/// </summary>
		static uint _GetNextUpdateID()
		{
			bool available = false;
			while (!available) {
				if (++_nextUpdateId == INVALID_UPDATE_ID)
					continue;

				available = _timedUpdates.Count(u => u.id == _nextUpdateId) == 0;
			}

			return _nextUpdateId;
		}

		static void _SafeRemoveNode(LinkedList<TimedUpdate> list, LinkedListNode<TimedUpdate> node)
		{
			try
			{
				// Remove throws InvalidOperationException when the node is no longer in the list,
				// for example when the timer has already moved it; that case is ignored.
				list.Remove(node);
			}
			catch (InvalidOperationException) { }
		}

		#endregion


		#region Queued updates handling

		static void _HandleQueuedUpdates()
		{
			// Swaps the pending handlers into the temp list under the lock, so handlers can queue
			// new work, which then waits for the next call.
			lock (s_queuedHandlers) {
				s_queuedHandlersTemp.AddRange(s_queuedHandlers);
				s_queuedHandlers.Clear();
			}

			int i = 0, n = s_queuedHandlersTemp.Count;
			try {
				for (; i < n; ++i) {
					s_queuedHandlersTemp[i].Invoke();
				}
			} finally {
				// Removes the handlers already run plus a throwing one; with three handlers and
				// the second throwing, i is 1 and two are removed, leaving the third for the next
				// call.
				s_queuedHandlersTemp.RemoveRange(0, Math.Min(i + 1, n));
			}
		}

		public static void HandleQueuedUpdates()
		{
			// Monitor is reentrant, so the IsEntered check stops a handler from starting a nested
			// pass, and TryEnter makes a concurrent caller skip rather than wait.
			if (!System.Threading.Monitor.IsEntered(s_queuedHandlersTemp) && System.Threading.Monitor.TryEnter(s_queuedHandlersTemp)) {
				try {
					_HandleQueuedUpdates();
				} finally {
					System.Threading.Monitor.Exit(s_queuedHandlersTemp);
				}
			}
		}

		public static void ClearQueuedUpdates()
        {
			lock (s_queuedHandlers) {
				s_queuedHandlers.Clear();
            }
        }

		#endregion


		#region Timed updates handling

		static Timer _InitUpdateTimer()
		{
			// One-shot timer: each Start yields one Elapsed event, raised on a thread-pool thread.
			_updateTimer = new Timer() { AutoReset = false, Enabled = false };
			_updateTimer.Elapsed += new ElapsedEventHandler(_TimedUpdate);
			return _updateTimer;
		}

		static void _NextTimedUpdate()
		{
			const double MAX_INTERVAL_MS = Int32.MaxValue;      // ~24 days
			const double MIN_INTERVAL_MS = 10;
			var now = ServerTime.Now;

			var next = NextUpdate;
			if (next != null && next != _scheduledUpdate) {
				_scheduledUpdate = next;
				// The interval is clamped to 10 ms for a past due date and to Int32.MaxValue ms
				// for far ones. A capped timer fires early, finds nothing due, and rearms for the
				// remaining time.
				UpdateTimer.Interval = Math.Min(MAX_INTERVAL_MS, Math.Max(MIN_INTERVAL_MS, (_scheduledUpdate.date - now).TotalMilliseconds));
				UpdateTimer.Start();
			}
		}

		static void _FireTimedUpdate()
		{
			var now = ServerTime.Now;
			for (var next = NextUpdate; next != null && next.date <= now; next = NextUpdate) {
				if (next.date > now) {
					var log = "Skipped '" + next.handler.Method?.Name + "' for " + (next.date.Value - now).ToDebug() + ".";
					next.context.GetCarWasherAT()?.Report(Portal.Common.ATPlatformType.ClientEvent, Portal.Common.ATEventType.SchedulerTimeJump, ServerTime.Now.ToUniversalTime(), 100.0f, 1, log);
					return;
				}

				_timedUpdates.RemoveFirst();
				lock (s_queuedHandlers) {
					s_queuedHandlers.Add(next.handler);
				}
			}
		}

		static void _TimedUpdate(object sender, ElapsedEventArgs e)
		{
			UpdateTimer.Stop();
			// Clearing the armed entry lets _NextTimedUpdate rearm even when the head is
			// unchanged.
			_scheduledUpdate = null;

			lock (_timedUpdates) {
				_FireTimedUpdate();
				_NextTimedUpdate();
			}
		}

		public static UInt32 ScheduleUpdate(DateTime when, UpdateHandler handler, Ixtarex.Engine.World context = null)
		{
			if (handler == null || !when.IsValid())
				return INVALID_UPDATE_ID;

			uint id;
			lock (_timedUpdates) {
				var update = new TimedUpdate() { date = new ScrambledDateTime(when), handler = handler, context = context, id = _GetNextUpdateID() };
				id = update.id;

				// An earlier date becomes the head and needs the timer rearmed. Otherwise the
				// backward scan inserts after the last entry with a date at or before when, so
				// equal dates keep scheduling order.
				if (_timedUpdates.Count == 0 || when < NextUpdate.date) {
					_timedUpdates.AddFirst(update);
					_NextTimedUpdate();
				} else {
					for (var last = _timedUpdates.Last; last != null; last = last.Previous) {
						if (when >= last.Value.date) {
							_timedUpdates.AddAfter(last, update);
							break;
						}
					}
				}
			}

			return id;
		}

		public static UInt32 ScheduleUpdate(TimeSpan delay, UpdateHandler handler, Ixtarex.Engine.World context = null) => ScheduleUpdate(ServerTime.Now.Add(delay), handler, context);
		public static UInt32 ScheduleUpdate(double seconds, UpdateHandler handler, Ixtarex.Engine.World context = null) => ScheduleUpdate(ServerTime.Now.AddSeconds(seconds), handler, context);

        private static void _CancelUpdate(LinkedListNode<TimedUpdate> updateNode)
        {
			if (updateNode != null) {
				lock (_timedUpdates) {
					// Only removing the head changes the next due time, so only then is the timer
					// stopped and rearmed.
					if (updateNode.Value == NextUpdate) {
						UpdateTimer.Stop();
						_scheduledUpdate = null;
						_SafeRemoveNode(_timedUpdates, updateNode);
						_NextTimedUpdate();
					} else if (_timedUpdates.Count > 0) {
						_SafeRemoveNode(_timedUpdates, updateNode);
					}
				}
			}
		}

		public static void CancelUpdate(ref UInt32 updateId)
		{
			CancelUpdate(updateId);
			updateId = INVALID_UPDATE_ID;
		}

		public static void CancelUpdate(UInt32 updateId)
		{
			LinkedListNode<TimedUpdate> updateNode = null;
			// Lookup and removal take the lock separately; if the timer moves the entry in
			// between, the removal is ignored and the handler still runs from the pending list.
			_SafeUpdateListOp(() => {
				for (var node = _timedUpdates.First; node != null; node = node.Next) {
					if (node.Value.id == updateId) {
						updateNode = node;
						return;
					}
				}
			});

			_CancelUpdate(updateNode);
		}

		public static void CancelUpdate(UpdateHandler handler)
        {
			var updateNodes = new List<LinkedListNode<TimedUpdate>>();
			lock (_timedUpdates) {
				for (var node = _timedUpdates.First; node != null; node = node.Next) {
					// Matches by delegate equality and cancels every entry for that handler.
					if (node.Value.handler == handler) {
						updateNodes.Add(node);
					}
				}
			}

			for (int i = 0, n = updateNodes.Count; i < n; ++i) {
				_CancelUpdate(updateNodes[i]);
			}
		}

		public static void CancelAllUpdates()
		{
			lock (_timedUpdates) {
				UpdateTimer.Stop();
				_scheduledUpdate = null;
				_timedUpdates.Clear();
			}

			ClearQueuedUpdates();
		}

		#endregion

		#region HACKERS ONLY

		internal static void CHEAT_WakeUp() => _TimedUpdate(null, null);

		#endregion
	}
}
