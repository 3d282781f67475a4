/*
 * Forwards the create, destroy, activate, start and stop hooks to the base Component only while
 * the TutorialSequence on the same GameObject exists and is enabled. Disabled reads as true when
 * either the GameObject or that sequence is missing, so the derived component then does nothing.
 */
using Game.Components;
using Game.Tutorial.Menu;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Tutorial.Menu
{
    public abstract class TutorialDependancy : Component, IFastAccess
    {

        /// <summary>
        /// Looked up on every access rather than cached, so Disabled follows the sequence currently
        /// attached.
        /// </summary>
        protected TutorialSequence Sequence
        { get { return GameObject?.GetComponent<TutorialSequence>(); } }


        [System.ComponentModel.Browsable(true)]
        public bool Disabled { get { return Sequence?.Disabled ?? true; } }

        protected override void OnCreate()
        {
            if (Disabled) return;
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            if (Disabled) return;

            base.OnDestroy();
        }

        public override void OnActivate()
        {
            if (Disabled) return;
            base.OnActivate();
        }

        public override void OnStart()
        {
            if (Disabled)
                return;
            base.OnStart();

        }

        public override void OnStop()
        {
            if (Disabled)
                return;

            base.OnStop();
        }
    }
}
