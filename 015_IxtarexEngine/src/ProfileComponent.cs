/*
 * Profile components for the online platform. The base component takes the world's profile manager
 * before base creation; ProfileComponent turns its Initialized and Uninitialized events into
 * world-level ProfileLoaded and ProfileUnloaded routed events. It requests world synchronization
 * on every property change and gates saving on EnableSave, the session's read-only flag and a
 * forced-while-paused option. Reloading and the actual save are virtual no-ops for subclasses to
 * supply.
 */
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Attributes;
using Ixtarex.OnlinePlatform.Exceptions;
using Ixtarex.OnlinePlatform.Subsystems;
using Ixtarex.Util;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Profile Base", true)]
    public class ProfileBaseComponent : UserComponentBase
    {
        protected override void OnCreate()
        {
            // Set before base.OnCreate runs, so Manager is already in place during base creation.
            Manager = World.GetProfileManager();

            base.OnCreate();
        }   
    }

    [Component("Online Platform/Profile", false)]
    public class ProfileComponent : ProfileBaseComponent
    {
        private CheatSection cheatProfileSection;

        [TemplateIgnore(true)]
        public CheatSection CheatProfileSection { get => cheatProfileSection; set => this.NotifySet(ref cheatProfileSection, value); }

        public uint AutoSaveIntervalMinutes { get; set; } = 5;
        /// <summary>
        /// Protected setter: once DisableSave is called, only forced saves while the server is
        /// paused go through.
        /// </summary>
        public bool EnableSave { get; protected set; } = true;

        public int Version { get; set; }
        
        public void DisableSave()
        {
            EnableSave = false;
        }

        public virtual Task ReloadProfileAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public async Task SaveProfile(CancellationToken ct, bool forceSaveIfPaused = false)
        {
            // Saves when enabled and the session is not read-only (a null Session counts as
            // writable, since null != true), or when forced and the server is paused; example:
            // EnableSave false, force true, paused server still saves.
            if((EnableSave && Session?.IsReadOnly != true) || (forceSaveIfPaused && this.World.GetServer().IsPaused))
            {
                await DoSaveProfile(ct);
            }
        }

        protected virtual Task DoSaveProfile(CancellationToken ct)
        {
            // The base save does nothing.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both events tunnel and are raised on World with this component as payload.
        /// </summary>
        public static readonly RoutedEvent<ProfileEventArgs> ProfileLoaded = new RoutedEvent<ProfileEventArgs>(RoutingStrategy.Tunnel);
        public static readonly RoutedEvent<ProfileEventArgs> ProfileUnloaded = new RoutedEvent<ProfileEventArgs>(RoutingStrategy.Tunnel);

        protected override void OnCreate()
        {
            // Hooked before base.OnCreate, so the handlers are in place if base creation raises
            // Initialized.
            Initialized += ProfileComponent_Initialized;
            Uninitialized += ProfileComponent_Uninitialized;
            base.OnCreate();
        }

        private void ProfileComponent_Uninitialized(object sender, EventArgs e)
        {
            OnProfileUnloaded();
        }

        private void ProfileComponent_Initialized(object sender, EventArgs e)
        {
            OnProfileLoaded();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unhooked after base.OnDestroy, so an Uninitialized raised during base teardown still
            // produces ProfileUnloaded.
            Initialized -= ProfileComponent_Initialized;
            Uninitialized -= ProfileComponent_Uninitialized;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Every property change on the profile asks the world's synchronization to run.
            this.World.GetSynchronization().RequestSynchronization();
        }

        public class ProfileEventArgs : RoutedEventArgs
        {
            public readonly ProfileComponent Profile;

            public ProfileEventArgs(ProfileComponent profile)
            {
                Profile = profile;
            }
        }

        protected virtual void OnProfileLoaded()
        {
            World.RaiseEvent(ProfileLoaded, new ProfileEventArgs(this));
        }

        protected virtual void OnProfileUnloaded()
        {
            World.RaiseEvent(ProfileUnloaded, new ProfileEventArgs(this));
        }
    }
}
