/*
 * Plays audio in response to animation changes by polling, on each update, every leaf animator and
 * the first mixed stateful sprite found under the game object. It compares what each shows now
 * with what was recorded on the last update. A change fires the matching start triggers for the
 * new clip or state and the end triggers for the old one, and each fired trigger may start an
 * action, set a state and set a variable on an audio actor. OnPostStart must run first, since it
 * picks the local actor and builds the lists OnUpdate polls, and OnStop fires end triggers for
 * whatever is still recorded as playing.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Game.Utils.Extensions;
using Game.Components.Graphics._2D;
using Ixtarex.Aspects;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [Component("Audio/")]
    public class AnimationAudioComponent: Component, IFastAccess
    {
        /// <summary>
        /// Chooses which change fires a trigger: clip start and end are matched by ClipName against
        /// animator clips, state start and end by SpriteState against the sprite's current state.
        /// </summary>
        public enum AnimationEvent
        {
            ClipStart,
            ClipEnd, 
            StateStart,
            StateEnd,
               
        }
        /// <summary>
        /// Only the field that matches EventType is compared, and each of Action, State and
        /// Variable is applied only when its name is non-empty, so a trigger can do any mix of the
        /// three.
        /// </summary>
        [Serializable]
        public class AudioTrigger
       {
            public string ClipName { set; get;} //animtor mode
            public SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.States SpriteState { set; get; }//sprite mode
            
            public AnimationEvent EventType { set; get; }

            //-----------------------------
            public string Action { set; get; }
            public string State { set; get; }
            public string StateValue { set; get; }
            public string Variable { set; get; }
            public float VariableValue { set; get; }
            
        }

        /// <summary>
        /// Scanned in full on every event, so several triggers with the same event and clip all
        /// fire, in list order.
        /// </summary>
        public List<AudioTrigger> AudioTriggers { get; set; } = new List<AudioTrigger>();

        /// <summary>
        /// When true, no local actor is looked up or added, which leaves _audioSource null so
        /// TriggerAudioEvent uses the world's global actor.
        /// </summary>
        public bool UseGlobalActor { get; set; }

        AudioActorComponent _audioSource;
        /// <summary>
        /// One entry per animator found, holding the clip name seen on the last update; null means
        /// nothing was playing.
        /// </summary>
        List<PlayingClip> _playingClips = new List<PlayingClip>();
        class PlayingClip
        {
            public IAnimator Animator;
            public string Clip;
        }
        /// <summary>
        /// Null when no mixed stateful sprite was found or no state trigger exists, which turns off
        /// state polling in OnUpdate.
        /// </summary>
        PlayingSprite _playingSprite;
        class PlayingSprite
        {
            public SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl Sprite;
            public SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.States SpriteState;
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // Reuses an actor already on the object before adding one, so a second actor is not
            // created.
            if(!UseGlobalActor)
                _audioSource = GameObject.GetComponent<AudioActorComponent>() ?? GameObject.AddComponent<AudioActorComponent>();

            // Animators are collected only when at least one clip trigger exists, and the break
            // keeps it to a single search.
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.ClipStart || 
                    trigger.EventType == AnimationEvent.ClipEnd)
                {
                    FindAnimators();
                    break;
                }
            }

            // Likewise, the sprite is searched only when at least one state trigger exists.
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.StateStart || 
                    trigger.EventType == AnimationEvent.StateEnd)
                {
                    FindSprite();
                    break;
                }
            }
        }

        public override void OnStop()
        {
            // Fires end triggers for clips still recorded as playing, so sounds started by a clip
            // start can be closed when the component stops; no start triggers fire here.
            foreach(var playingClip in _playingClips)
            {
                if(!string.IsNullOrEmpty(playingClip.Clip))
                {
                    //End all active clips
                    OnClipStop(playingClip.Clip);
                }
            }

            // The recorded state is the enum's default until OnUpdate first records a change, so
            // StateEnd triggers for that default can fire here.
            if(_playingSprite != null)
            {
                //End playing state
                OnSpriteStateStop(_playingSprite.SpriteState);
            }

            base.OnStop();
        }
        
        void FindAnimators()
        {
            _playingClips.Clear();
            // Each animator found in the Leaf direction gets its own entry, so clip changes on
            // each are tracked separately.
            var animators = GameObject.FindComponents<BaseAnimatorComponent>(GameExt.FindDirection.Leaf);
            foreach(BaseAnimatorComponent animator in animators)
            {
                _playingClips.Add(new PlayingClip
                {
                    Animator = animator as IAnimator
                });
            }
        }
        /// <summary>
        /// Keeps only the first sprite whose type is Stateful_Advanced_Mixed; any others are
        /// ignored.
        /// </summary>
        void FindSprite()
        {
            _playingSprite = null;
            var sprites = GameObject.FindComponents<SpriteGenericComponent>(GameExt.FindDirection.Leaf);
            foreach(SpriteGenericComponent sprite in sprites)
            {
                if(sprite.SpriteType == SpriteGenericComponent.EnumSpriteType.Stateful_Advanced_Mixed)
                {
                    _playingSprite = new PlayingSprite{Sprite = sprite.SpriteSetting as SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl,};
                    break;
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            
            foreach(var playingClip in _playingClips)
            {
                var playingClipName = playingClip.Clip;
                var currentClipName = GetPlayingClip(playingClip.Animator);
                // An unchanged clip, including null staying null, fires nothing.
                if(playingClipName == currentClipName)
                    continue;

                // Example: last update recorded "walk", now "run": ClipStart triggers for "run"
                // fire first, then ClipEnd triggers for "walk". When the animator stops, the
                // current name becomes null and only the end triggers fire.
                if(!string.IsNullOrEmpty(currentClipName))
                {
                    //New clip
                    OnClipStart(currentClipName);
                }

                if(!string.IsNullOrEmpty(playingClipName))
                {
                    //End clip
                    OnClipStop(playingClipName);
                }

                playingClip.Clip = currentClipName;
            }

            if(_playingSprite != null)
            {
                var currentState = _playingSprite.Sprite.CurrentState;
                var playingState = _playingSprite.SpriteState;
                // Returning here skips nothing else because sprite polling is the last step of the
                // update.
                if(currentState == playingState)
                    return;

                // As with clips, the new state's start triggers fire before the previous state's
                // end triggers.
                OnSpriteStateStart(currentState);
                OnSpriteStateStop(playingState);

                _playingSprite.SpriteState = currentState;
            }
        }
        void OnClipStart(string clip)
        {
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.ClipStart && trigger.ClipName == clip)
                {
                    TriggerAudioEvent(trigger);
                }
            }
        }
        void OnClipStop(string clip)
        {
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.ClipEnd && trigger.ClipName == clip)
                {
                    TriggerAudioEvent(trigger);
                }
            }
        }
        void OnSpriteStateStart(SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.States state)
        {
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.StateStart && trigger.SpriteState == state)
                {
                    TriggerAudioEvent(trigger);
                }
            }
        }
        void OnSpriteStateStop(SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.States state)
        {
            foreach(var trigger in AudioTriggers)
            {
                if(trigger.EventType == AnimationEvent.StateEnd && trigger.SpriteState == state)
                {
                    TriggerAudioEvent(trigger);
                }
            }
        }

        /// <summary>
        /// Reports a clip only while the animator's object is enabled, its time scale is positive
        /// and the play time is below the clip length; otherwise null, which OnUpdate reads as the
        /// clip having ended. For a 1000 ms clip, TimeMS 999 still reports the clip and TimeMS 1000
        /// reports null.
        /// </summary>
        string GetPlayingClip(IAnimator animator)
        {
            if(animator.GameObject.Enabled && animator.TimeScale > 0 && 
                (animator.TimeMS< animator.CurrentClipLength))
            {
                var clip = animator.CurrentClip;
                return animator.GetClipName(clip);
            }

            return null;
        }

        /// <summary>
        /// Sends the trigger to the local actor when OnPostStart found or added one, otherwise to
        /// the world's global actor; if neither exists the trigger does nothing. Action, State and
        /// Variable are applied in that order.
        /// </summary>
        void TriggerAudioEvent(AudioTrigger trigger)
        {
            if(_audioSource == null)
            {
                //Fallback on global actor
                var actor = World.GetGlobalComponent<AudioGlobalActorComponent>();
                if(actor != null)
                {
                    if(!string.IsNullOrEmpty(trigger.Action))
                    {
                        actor.StartAction(trigger.Action);
                    }

                    if(!string.IsNullOrEmpty(trigger.State))
                    {
                        actor.SetState(trigger.State, trigger.StateValue);
                    }

                    if(!string.IsNullOrEmpty(trigger.Variable))
                    {
                        actor.SetVariable(trigger.Variable, trigger.VariableValue);
                    }
                }
            }
            else
            {
                if(!string.IsNullOrEmpty(trigger.Action))
                {
                    _audioSource.StartAction(trigger.Action);
                }

                if(!string.IsNullOrEmpty(trigger.State))
                {
                    _audioSource.SetState(trigger.State, trigger.StateValue);
                }

                if(!string.IsNullOrEmpty(trigger.Variable))
                {
                    _audioSource.SetVariable(trigger.Variable, trigger.VariableValue);
                }
            }
        }
    }
}
