/*
 * Extends the cinematic component so that a playing cinematic can raise named events to listeners,
 * and it refreshes a sprite on the same object on each update.
 */
using Game.Components.Graphics._2D;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;

namespace Game.Components.Gameplay.Animations
{
    public class GameCinematicComponent : CinematicComponent
    {
        public class GameCinematicEventArgs : EventArgs
        {
            public string EventName = string.Empty;

            public GameCinematicEventArgs(string eventName)
            {
                EventName = eventName;
            }
        }

        public EventHandler<GameCinematicEventArgs> OnEventTrigger;

        [FastAccess]
        private SpriteGenericComponent _spriteGenericComponent;

        public override void OnStart()
        {
            base.OnStart();
            // Looked up once at start. If it is null, OnUpdate skips the refresh.
            _spriteGenericComponent = GameObject.FindComponent<SpriteGenericComponent>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if(_spriteGenericComponent != null)
            {
                // Runs on every update, after the base cinematic update.
                _spriteGenericComponent.OnMoveAndOrResizeInternal();
            }
        }

        private string _eventName = string.Empty;

        public string EventName
        {
            get { return _eventName; }
            set
            {
                _eventName = value;

                // The event fires only while playing and only for a non-empty name. Assigning the
                // same name again fires it again, and names set while stopped are only stored.
                if (IsPlaying && !string.IsNullOrEmpty(value))
                {
                    OnEventTrigger?.Invoke(this, new GameCinematicEventArgs(EventName));
                }
            }
        }
    }
}
