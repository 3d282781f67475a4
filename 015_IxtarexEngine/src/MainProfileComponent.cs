/*
 * Tracks one player's identity fields and playtime on a server, and writes the playtime into the
 * player's standard storage profile when the profile is saved. Time is kept as a running clock
 * from started plus unbanked time in playtime. Reset banks both into TotalPlayTimeSaved and
 * restarts the clock, while Apply folds the running span into playtime. Server pause, resume and
 * close events for this profile's own connection move the clock, and a save adds the unbanked time
 * to the storage profile before Reset banks it locally. GetAlias reads the alias through the
 * world's profile manager.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Ixtarex.Engine
{
    public class MainProfileComponent : ProfileComponent
    {
        /// <summary>
        /// UTC moment the running clock last restarted; it is default only until the constructor's
        /// Reset sets it.
        /// </summary>
        private DateTime started;
        /// <summary>
        /// Time folded in by Apply since the last Reset and not yet banked into TotalPlayTimeSaved.
        /// </summary>
        private TimeSpan playtime;

        private string alias;
        private bool isDevelopper;
        private string region;
        private string firstRegion;
        private string gameVersion;
        private long totalPlayTimeSaved;

        public MainProfileComponent()
        {
            // started is still default here, so Reset banks nothing and only starts the clock and
            // zeroes playtime.
            Reset();
        }

        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public string Alias
        {
            get => alias;

            set => NotifySet(ref alias, value);
        }

        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public virtual bool IsDeveloper
        {
            get => isDevelopper;

            set => NotifySet(ref isDevelopper, value);
        }

        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public string Region
        {
            get => region;

            set => NotifySet(ref region, value);
        }

        public string FirstRegion
        {
            get => firstRegion;

            set => NotifySet(ref firstRegion, value);
        }

        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        public string GameVersion
        {
            get => gameVersion;

            set => NotifySet(ref gameVersion, value);
        }

        /// <summary>
        /// Unbanked time is the running span plus playtime; for example, a clock restarted 10
        /// minutes ago with 5 minutes folded in gives 15 minutes.
        /// </summary>
        private TimeSpan playtimeSinceLastSave => DateTime.UtcNow - started + playtime;

        /// <summary>
        /// TotalPlayTimeSaved holds ticks, so it is turned back into a TimeSpan before the unbanked
        /// time is added.
        /// </summary>
        public TimeSpan TotalPlayTime => new TimeSpan(TotalPlayTimeSaved) + playtimeSinceLastSave;

        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        [Stats]
        public long TotalPlayTimeSaved
        {
            get => totalPlayTimeSaved;

            set => NotifySet(ref totalPlayTimeSaved, value);
        }

        private void Reset()
        {
            if (started != default(DateTime))
            {
                // Going through the setter makes the new total a NotifySet change, like the other
                // synced values.
                TotalPlayTimeSaved += playtimeSinceLastSave.Ticks;
            }
            started = DateTime.UtcNow;
            playtime = TimeSpan.Zero;
        }

        private void Apply()
        {
            if (started != default(DateTime))
            {
                // Moves the elapsed span into playtime and restarts the clock, so the total is
                // unchanged while the resume handler can later restart the clock without losing
                // this span.
                playtime += DateTime.UtcNow - started;
                started = DateTime.UtcNow;
            }
        }


        /// <summary>
        /// Both ids are cast to string, so matching is by the string form of the federated id.
        /// </summary>
        protected bool IsMine(Connection c) => (string)c.FedId == (string)FedId;

        private async Task SaveStandard(CancellationToken ct)
        {
            var svc = Session.GetService<StorageService>();
            var profile = await svc.GetProfile().GetStandardProfile(ct);
            // Checked after the fetch and before PrepareStandard, so a cancelled save leaves the
            // unbanked time in place instead of banking it without writing it.
            ct.ThrowIfCancellationRequested();
            PrepareStandard(profile);
            await profile.Save(ct);
        }

        protected virtual void PrepareStandard(StandardProfile profile)
        {
            // The same unbanked span goes to the stored profile here and, through Reset, into
            // TotalPlayTimeSaved; with 15 minutes unbanked, both grow by 15 minutes and the clock
            // restarts from zero.
            profile.TotalPlaytime += playtimeSinceLastSave;
            Reset();
        }

        protected override void Init()
        {
            base.Init();
            // Only the server counts time and hears connection events; on a client, started keeps
            // the constructor's value.
            if (this.World.IsServer())
            {
                started = DateTime.UtcNow;

                this.World.GetServer().ConnectionClosed += Server_ConnectionClosed;
                this.World.GetServer().PausingServer += Server_PausingServer;
                this.World.GetServer().ResumingServer += Server_ResumingServer;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.World.IsServer())
            {
                // Unsubscribing stops the server from calling handlers on a destroyed component
                // and from holding a reference to it.
                this.World.GetServer().ConnectionClosed -= Server_ConnectionClosed;
                this.World.GetServer().PausingServer -= Server_PausingServer;
                this.World.GetServer().ResumingServer -= Server_ResumingServer;
            }
        }


        /// <summary>
        /// Restarting the clock on resume keeps the paused gap out of the playtime. Saving is
        /// re-enabled only when this profile's own connection resumes.
        /// </summary>
        private void Server_ResumingServer(object sender, Connection e)
        {
            if (IsMine(e))
            {
                started = DateTime.UtcNow;
                EnableSave = true;
            }
        }

        /// <summary>
        /// Elapsed time is banked before the pause so it is not lost. Saving is disabled only when
        /// this profile's own connection pauses.
        /// </summary>
        private void Server_PausingServer(object sender, Connection e)
        {
            if (IsMine(e))
            {
                Apply();
                EnableSave = false;
            }
        }

        private void Server_ConnectionClosed(object sender, Connection e)
        {
            if (IsMine(e))
            {
                // Banks the elapsed span into playtime on disconnect; the clock is restarted, not
                // stopped, and saving stays enabled.
                Apply();
            }
        }

        /// <summary>
        /// Cancellation from the save is caught here and not rethrown; any other error is passed
        /// on to the caller.
        /// </summary>
        protected override async Task DoSaveProfile(CancellationToken ct)
        {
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

    public static class ProfileComponentExtension
    {
        public static string GetAlias(this World world)
        {
            string alias = "";
            // Other roles get an empty string, and a missing profile manager or component also
            // falls back to empty through the null checks.
            if (world.GetSynchronization().IsClient || world.GetSynchronization().IsServerSlave)
            {
                alias = world.GetProfileManager()?.GetUserComponent<MainProfileComponent>()?.Alias ?? "";
            }

            return alias;
        }
    }
}
