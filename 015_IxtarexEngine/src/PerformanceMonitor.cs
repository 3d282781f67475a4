/*
 * Offers process statistics as display strings and runs a background loop that can be switched on
 * and off. Only GCRam reports a live figure; the other memory and CPU strings are fixed "N/A"
 * text, and the user and room counts are always zero. Setting Active starts or stops the loop,
 * which keeps the active flag true while running and waits IntervalMS between iterations until its
 * token is cancelled.
 */
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    internal static class PerformanceMonitor
    {
        static CancellationTokenSource cancellationTokenSource;
        static int userCount => 0;
        static int roomCount => 0;

        /// <summary>
        /// The delay is read on every iteration, so a change applies from the next wait.
        /// </summary>
        public static int IntervalMS { get; set; } = 10000;

        public static string UserCount { get => $" User count: {userCount}"; }
        public static string RoomCount { get => $" Room count: {roomCount}"; }

        public static string RAM {
            get  => $" RAM: {PrivateMem} | {WorkingSet} | {VirtualMemory} | {GCRam}"; 
        }

        /// <summary>
        /// Bytes are divided by 1024 twice and rounded to three decimals, so 3,670,016 bytes gives
        /// 3.5 Mb; false means no collection is forced first.
        /// </summary>
        public static string GCRam => $"GC: {Math.Round(GC.GetTotalMemory(false) / 1024.0 / 1024.0, 3)} Mb";

        public static string WorkingSet {
            get {
                return " Resident: N/A";
            }
        }

        public static string PrivateMem
        {
            get
            {
                return " Private : N/A";
            }
        }

        public static string VirtualMemory
        {
            get
            {
                return " Virtual: N/A";
            }
        }

        public static string CPU
        {
            get
            {
                return " CPU: N/A";
            }
        }
        public static string TimeSinceApplicationLaunch
        {
            get => "";
        }

        static bool active = false;

        public static bool Active
        {
            get
            {
                return active;
            }
            set
            {
                // Only a real change triggers Start or Stop.
                if(active != value)
                {
                    if (value)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }

        public static void Start()
        {
            cancellationTokenSource = new CancellationTokenSource();
            // The loop is launched inside the application context's scope.
            using (GameApplication.Instance.Context.Scope())
            {
                MoreAsync.FireAndForgetTask(Monitor(cancellationTokenSource.Token));
            }
        }

        public static void Stop()
        {
            if (cancellationTokenSource != null)
            {
                // The field is passed by reference so the helper works on it directly.
                MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            }
        }

        private static async Task Monitor(CancellationToken ct)
        {
            // This runs synchronously when Start calls Monitor, so Active already reads true when
            // Start returns.
            active = true;
            while (!ct.IsCancellationRequested)
            {
                // The token is not passed to Task.Delay, so after Stop the loop ends only when the
                // current wait finishes, and active stays true until then.
                await Task.Delay(IntervalMS);
            }
            active = false;
        }
    }
}
