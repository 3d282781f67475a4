/*
 * Tracks how long the app has been played in focus and adds that time to the stored profile when
 * the profile is saved. Time in focus builds up from two values: the started timestamp and the
 * playtime accumulator. Losing focus moves the time since started into playtime. Gaining focus
 * restarts the clock, so time spent out of focus is left out. A save fetches the StandardProfile
 * from the session's StorageService, adds the unsaved time to it, banks the same amount into
 * TotalPlayTimeSaved and restarts the count through Reset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public class MainProfileComponent : ProfileComponent
    {
        public MainProfileComponent()
        {
            Reset();
        }

        /// <summary>
        /// Start of the current in-focus stretch; default(DateTime) means the counting has never
        /// started.
        /// </summary>
        private DateTime started;
        /// <summary>
        /// Time in focus already banked from earlier stretches since the last Reset.
        /// </summary>
        private TimeSpan playtime;

        public bool IsDeveloperNoIPTest { get; set; } = false;

        private string alias;

        public string Alias
        {
            get => alias;
            set => NotifySet(ref alias, value);
        }

        private bool isDevelopper;

        public virtual bool IsDeveloper
        {
            // Reports true if the flag was set or if the platform is a development build, so
            // setting false has no effect on a development platform.
            get => isDevelopper || PlatformInfo.IsDevelopment();
            set => NotifySet(ref isDevelopper, value);
        }

        private string region;

        public string Region
        {
            get => region;
            set => NotifySet(ref region, value);
        }

        private string firstRegion;

        public string FirstRegion
        {
            get => firstRegion;
            set => NotifySet(ref firstRegion, value);
        }

        private string gameVersion;

        public string GameVersion
        {
            get => gameVersion;
            set => NotifySet(ref gameVersion, value);
        }

        #region Playtime

        protected void Reset()
        {
            // When the constructor calls this, started is still default, so nothing is banked;
            // after that, the unsaved time is added to the stats total before the counters are
            // cleared.
            if (started != default(DateTime))
                TotalPlayTimeSaved += playtimeSinceLastSave.Ticks;
            started = DateTime.UtcNow;
            playtime = TimeSpan.Zero;
        }

        private void Apply()
        {
            // Guard against measuring from default(DateTime), which would add centuries of time.
            if (started != default(DateTime))
            {
                playtime += (DateTime.UtcNow - started);
                // Restart the clock so the interval just added is not counted again.
                started = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Example: focus lost at 10:05 after starting at 10:00 gives playtime 5 min; focus
        /// regained at 10:20 sets started, so at 10:30 this returns 10 + 5 = 15 min.
        /// </summary>
        private TimeSpan playtimeSinceLastSave => (DateTime.UtcNow - started) + playtime;

        /// <summary>
        /// Total playtime is the banked ticks plus the unsaved time.
        /// </summary>
        public TimeSpan TotalPlayTime => new TimeSpan(TotalPlayTimeSaved) + playtimeSinceLastSave;

        private long totalPlayTimeSaved;
        
        [Stats]
        public long TotalPlayTimeSaved
        {
            get => totalPlayTimeSaved;
            set => NotifySet(ref totalPlayTimeSaved, value);
        }
        #endregion Playtime

        #region HTTP Saving

        private async Task SaveStandard(CancellationToken ct)
        {
            var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
            // Stop before the profile is changed if cancellation came in during the fetch.
            ct.ThrowIfCancellationRequested();

            PrepareStandard(profile);
            await profile.Save(ct);
        }
        
        protected virtual void PrepareStandard(StandardProfile profile)
        {  
            // The unsaved time must be read before Reset, because Reset zeroes it.
            profile.TotalPlaytime += playtimeSinceLastSave;
            Reset();
        }

        #endregion HTTP Saving


        protected override void Init()
        {
            base.Init();
            // Overrides the start time set in the constructor, so counting begins when the
            // component is initialised.
            started = DateTime.UtcNow;

            World.AppFocusGained += World_AppFocusGained;
            World.AppFocusLost += World_AppFocusLost;
        }

        private void World_AppFocusLost()
        {
            Apply();
        }

        private void World_AppFocusGained()
        {
            // Discards the time spent out of focus; Apply already banked everything up to the
            // moment focus was lost.
            started = DateTime.UtcNow;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe to match the subscriptions made in Init.
            World.AppFocusGained -= World_AppFocusGained;
            World.AppFocusLost -= World_AppFocusLost;
        }

        /// <summary>
        /// Cancellation is swallowed; any other failure is passed on, so callers see a failed save.
        /// </summary>
        protected override async Task DoSaveProfile(CancellationToken ct)
        {
            // A failed save leaves the unsaved time uncommitted, because Reset runs only after
            // PrepareStandard succeeds.
            try
            {
                await SaveStandard(ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
