/*
 * Base profile component that turns its own Initialized and Uninitialized events into world-level
 * ProfileLoaded and ProfileUnloaded routed events, each carrying the profile. It also has virtual
 * reload and save hooks that do nothing by default, which subclasses such as MainProfileComponent
 * override.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    [ComponentAttribute("Online Platform/Profile")]
    public class ProfileComponent : ProfileBaseComponent
    {
        public class ProfileEventArgs : RoutedEventArgs
        {
            public readonly ProfileComponent Profile;

            public ProfileEventArgs(ProfileComponent profile)
            {
                Profile = profile;
            }
        }
        
        /// <summary>
        /// Direct routing: raised through the World, carrying this profile in the arguments.
        /// </summary>
        public static readonly RoutedEvent<ProfileEventArgs> ProfileLoaded = new RoutedEvent<ProfileEventArgs>(RoutingStrategy.Direct);
        public static readonly RoutedEvent<ProfileEventArgs> ProfileUnloaded = new RoutedEvent<ProfileEventArgs>(RoutingStrategy.Direct);

        private CheatSection cheatProfileSection;
        
        [TemplateIgnore]
        public CheatSection CheatProfileSection
        {
            get => cheatProfileSection;
            set => NotifySet(ref cheatProfileSection, value);
        }
        
        public int Version { get; set; }
        
        /// <summary>
        /// Default does nothing and completes at once; subclasses supply real reloading.
        /// </summary>
        public virtual Task ReloadProfileAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a completed task, so a save on a plain profile succeeds without doing anything.
        /// </summary>
        protected virtual Task DoSaveProfile(CancellationToken ct)
        {
            return Task.FromResult(true);
        }

        protected override void OnCreate()
        {
            // Subscribing before base.OnCreate means the handlers are in place while base creation
            // runs.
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

            // Unsubscribing after base.OnDestroy lets any Uninitialized raised during base
            // teardown still reach its handler.
            Initialized -= ProfileComponent_Initialized;
            Uninitialized -= ProfileComponent_Uninitialized;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Only forwards to the base; it gives subclasses a place to react to property changes.
            base.OnPropertyChanged(propertyName);
        }

        protected virtual void OnProfileLoaded()
        {
            // Subclasses that override this should call the base method, or the world event is not
            // raised.
            World.RaiseEvent(ProfileLoaded, new ProfileEventArgs(this));
        }

        protected virtual void OnProfileUnloaded()
        {
            World.RaiseEvent(ProfileUnloaded, new ProfileEventArgs(this));
        }
    }
}
