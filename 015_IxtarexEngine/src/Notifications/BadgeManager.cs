using System.Collections.Generic;
using System.Linq;


namespace Ixtarex.Engine.Notifications
{
	/// <summary>
	/// Sums per-key counters into one total and pushes it to the system badge, raising TotalChanged
	/// only when the total moves.
	/// </summary>
	public class BadgeManager
	{
        public delegate void TotalChangedDelegate(BadgeManager sender, int Total);
        public event TotalChangedDelegate TotalChanged;

        /// <summary>
        /// Put a current value for a key.
        /// All current values are added and placed on the badge.
        /// </summary>
        Dictionary<string, int> BadgeCounters = new Dictionary<string, int>();

        public BadgeManager()
        {
            // Uses the shared native notification system; pass one in through the other
            // constructor to write the badge elsewhere.
            System = NativeNotificationSystem.Instance;
        }

        public BadgeManager(INotificationSystem system)
        {
            System = system;
        }



        /// <summary>
        /// Returns the entry value for the given Key.
        /// If no key is found, 0 is returned
        /// </summary>
        /// <param name="key">The key to look for</param>
        /// <returns><c>int</c></returns>
        public int GetBadgeCounter(string key)
        {
            int value = 0;
            if (BadgeCounters.TryGetValue(key, out value))
                return value;

            return 0;
        }
        /// <summary>
        /// Sets a boolean to a key.
        /// The boolean is converted to an integer '1' for true, '0' for false
        /// In any case, the badge count will be recalculated
        /// </summary>
        /// <param name="key">The key to look for</param>
        /// <param name="value">The integer value to set</param>
        public void SetBadgeCounter(string key, bool value)
        {
            SetBadgeCounter(key, value ? 1 : 0);
        }
        /// <summary>
        /// Sets an integer value to a key.
        /// In any cas, the badge count will be recalculated
        /// </summary>
        /// <param name="key">The key to look for</param>
        /// <param name="value">The integer value to set</param>
        public void SetBadgeCounter(string key, int value)
        {
            // The lock covers both the write and the recalculation, so two callers cannot
            // interleave a half-updated sum.
            lock (BadgeCounters)
            {
                bool BadgeCountChanged = false;
                if (!BadgeCounters.ContainsKey(key))
                {
                    BadgeCounters.Add(key, value);
                    // A new key set to 0 leaves the sum unchanged, so no recalculation is done for
                    // it.
                    BadgeCountChanged = value != 0;
                }
                else if (BadgeCounters[key] != value)
                {
                    BadgeCounters[key] = value;
                    BadgeCountChanged = true;
                }
                if (BadgeCountChanged)
                {
                    UpdateBadgeCount();
                }
            }
        }


        /// <summary>
        /// Calculate the current badge count total.
        /// If the total is unchanged, the system badge count won't be touched.
        /// 
        /// You can force the badge count to be recalculated by setting the "force" parameter to true
        /// If the context/system doesn't support Icon badge, nothing happens
        /// </summary>
        /// <param name="force">Force recalculation of the badge count total.</param>
        public void UpdateBadgeCount(bool force=false)
        {
            lock (BadgeCounters)
            {
                // Negative counters are summed as they are, so a total can drop below zero, e.g. 3
                // and -5 give -2.
                int total = BadgeCounters.Sum(i => i.Value);
                // With force, the badge is written again even when the total is unchanged, which
                // lets it be pushed after the system badge was altered elsewhere.
                if (total != Total || force)
                {
                    Total = total;
                    if (System.Context.IconBadgeAvailable)
                        System.BadgeNumber = total;
                }
            }
        }

        
        public INotificationSystem System { get; protected set; }

        public int Total
        {
            get { return _Total; }
            protected set
            {
                // TotalChanged fires only on a real change; assigning the same total raises
                // nothing.
                if (value != _Total)
                {
                    _Total = value;
                    if (TotalChanged != null)
                        TotalChanged(this, _Total);
                }
            }
        }
        int _Total = 0;

        public bool Verbose { get; set; }
	}
}
