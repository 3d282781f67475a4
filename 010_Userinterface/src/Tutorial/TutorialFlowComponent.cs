/*
 * Raises a tutorial's start, stop and skip signals for a menu-backed component. Scene loads unhook
 * and rehook the SWF root-created callback. Each root creation can add placeholder skip and replay
 * buttons, then requests a launch. A launch waits for the player profile to load and fires
 * TutorialStart only if forced or the player is at level 1. If no Menu exists yet, the launch is
 * queued and retried from OnUpdate on later frames, while Stop and Skip just log and raise their
 * events for listeners.
 */
using System;
using Game.Components.PlayerProfile;
using Game.Menus.Debug;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Sequences;
using Ixtarex.Util;
using static Ixtarex.Engine.World.LoadingEventArgs;

namespace UserInterface.Tutorial
{
    using static Game.Menus.Debug.TutorialCheatComponent;

    internal abstract class TutorialFlowComponent : TutorialComponent
    {
        public class TutorialStepChangeArgs : EventArgs
        {
            public TutorialStepChangeArgs(string name)
            {
                Name = name;
            }

            public string Name { get; set; }
        }

        #region Member Variables
        /// <summary>
        /// Static, so it is shared by every tutorial flow instance; when true, OnMenuCreated adds
        /// the skip and replay buttons and launches unforced, meaning only at player level 1.
        /// </summary>
        public static bool IsPlaceholderTutorial = false;
        public TutorialReplayButton ReplayButton { get; private set; }
        public TutorialSkipButton SkipButton { get; private set; }

        /// <summary>
        /// Holds at most one deferred launch; LaunchOnNextFrame assigns it only when empty, and
        /// OnUpdate takes and clears it each frame.
        /// </summary>
        private Action OnNextFrameUpdate = null;

        #endregion

        #region Methods

        #region Component
        public TutorialFlowComponent() : base() { }

        public override void OnStart()
        {
            if (!Enabled) return;

            base.OnStart();

            World.LoadingScene += World_LoadingScene;
            World.LoadedScene += World_LoadedScene;

            // In the editor the menu-created path runs straight away instead of waiting for a SWF
            // root-created event after a scene load.
            if (MainLoop.IsEditor)
            {
                OnMenuCreated(this, EventArgs.Empty);
            }
        }

        public override void OnPostStart()
        {
            if (!Enabled)
                return;

            base.OnPostStart();

            if (Menu != null)
            {
                TutorialStart?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void OnStop()
        {
            // Runs before the Enabled check, so TutorialStop is raised even for a disabled
            // component.
            Stop();

            if (!Enabled)
                return;

            World.LoadingScene -= World_LoadingScene;
            World.LoadedScene -= World_LoadedScene;
            if (SWF != null)
            {
                SWF.RootCreated -= OnMenuCreated;
            }

            base.OnStop();
        }
        #endregion

        #region Public Methods
        public void Launch(bool forced)
        {
            // Trigger onboarding simulation to be launched.
            PlayerProfileComponent.SafeLoader.OnClientLoad((player) =>
            {
                LaunchCheck(forced);
            });
        }

        private void LaunchCheck(bool forced)
        {
            // Example: forced false with Player.Level 2 launches nothing, while forced true
            // launches at any level.
            if (forced || Player.Level == 1)
            {
                Launch();
            }
        }

        [Verb]
        public void Launch()
        {
            // Without a Menu there is nothing to show yet, so the launch is retried as forced on a
            // later frame.
            if (Menu == null)
            {
                LaunchOnNextFrame(true);
                return;
            }

            Print(TutorialLogLevels.Verbose, GetType().Name + " " + GetCaller(), true);
            TutorialStart?.Invoke(this, EventArgs.Empty);

            // Drops any queued deferred launch so a successful start is not followed by another
            // TutorialStart on the next update.
            OnNextFrameUpdate = null;
        }

        [Verb]
        public void Stop()
        {
            Print(TutorialLogLevels.Verbose, GetType().Name + " " + GetCaller(), true);
            TutorialStop?.Invoke(this, EventArgs.Empty);
        }

        [Verb]
        public void Skip()
        {
            Print(TutorialLogLevels.Verbose, GetType().Name + " " + GetCaller(), true);
            TutorialSkip?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Scriptable Actions and Events

        [Scriptable]
        public event EventHandler TutorialStart;

        [Scriptable]
        public event EventHandler TutorialStop;

        [Scriptable]
        public event EventHandler TutorialSkip;

        #endregion

        #region Private Event Handler

        /// <summary>
        /// Unhooks the root-created handler before a scene loads; World_LoadedScene hooks it again
        /// afterwards, keeping one subscription per load.
        /// </summary>
        private void World_LoadingScene(object sender, EventArgs e)
        {
            if (SWF != null)
            {
                SWF.RootCreated -= OnMenuCreated;
            }
        }

        private void World_LoadedScene(object sender, EventArgs e)
        {
            if (SWF != null)
            {
                SWF.RootCreated += OnMenuCreated;
            }
        }

        private void OnMenuCreated(object sender, EventArgs e)
        {
            if (IsPlaceholderTutorial)
            {
                SkipButton = new TutorialSkipButton(this);
                ReplayButton = new TutorialReplayButton(this);
                Root?.LayerTutorial?.AddChild(SkipButton);
                Root?.LayerTutorial?.AddChild(ReplayButton);
            }

            // Placeholder mode passes forced false, so the tutorial starts only for a level 1
            // player; otherwise it always starts once the profile loads.
            Launch(!IsPlaceholderTutorial);
        }

        internal void LaunchOnNextFrame(bool forced)
        {
            // Avoid multiple events
            if (OnNextFrameUpdate == null)
                OnNextFrameUpdate += () => { Launch(forced); };
        }

        #endregion

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Cleared before running, so a Launch that defers again during Invoke is requeued.
            Action pending = OnNextFrameUpdate;
            OnNextFrameUpdate = null;
            pending?.Invoke();
        }

        #endregion
    }
}
