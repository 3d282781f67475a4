/*
 * Stores an audio state set and a state name and forwards the pair to audio whenever the state is
 * set once the component exists. The setter sends the set's label and state to this object's
 * AudioActorComponent, or, if there is none, to the first AudioGlobalActorComponent among the
 * world components. OnStart replays the stored state through that setter.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.VSS
{
    [KeepInHeadlessMode(false)]
    [Component("Audio/VSS/AudioState")]
    class GameAudioStateComponent : Component, IFastAccess
    {
        AudioStateSetDefinition m_stateSet = null;

        [Choice("StateSets")]
        public AudioStateSetDefinition StateSet
        {
            get { return m_stateSet; }
            set { m_stateSet = value; }
        }

        string m_state = null;

        [Choice("States")]
        public string State
        {
            get { return m_state; }
            set 
            { 
                m_state = value;
                // Before creation the value is only stored. A null or empty state, or a missing
                // set, sends nothing.
                if (Created && !string.IsNullOrEmpty(m_state) && m_stateSet != null)
                {
                    AudioActorComponent audioActorComponent = GameObject.GetComponent<AudioActorComponent>();
                    if (audioActorComponent != null)
                        audioActorComponent.SetState(m_stateSet.Label, m_state);
                    else
                    {
                        AudioGlobalActorComponent audioGlobalActorComponent = GameObject.World.WorldComponents.AllComponents
                                                                                    .OfType<AudioGlobalActorComponent>().FirstOrDefault();
                        if(audioGlobalActorComponent != null)
                            audioGlobalActorComponent.SetState(m_stateSet.Label, m_state);
                    }
                }
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, AudioStateSetDefinition> StateSets { get { return VoxSoundSystemFramework.stateSetDefinitions; } }

        [TemplateIgnore(true)]
        public Dictionary<string, string> States 
        { 
            get 
            {
                if (StateSet != null)
                    return StateSet.States.ToDictionary(c => { return c; });
                else
                    return new Dictionary<string, string>();
            } 
        }

        public override void OnStart() {
            // Passing the stored value back through the setter sends a state that was assigned
            // before creation.
            State = m_state;
        }
    }
}
