/*
 * Sets one audio state on an actor from a chosen state set and state name, picked in an editor
 * from choice lists built from the sound system's state-set definitions. The state is applied when
 * the component starts and again whenever State changes afterwards. StateSet only resolves its
 * definition and applies nothing by itself.
 */
using Ixtarex.Engine;
using Ixtarex.VSS;
using Ixtarex.Util;
using Ixtarex.Logs;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Aspects;

namespace Game.Components.Audio
{
    [Component("Audio/")]
    [KeepInHeadlessMode(false)]
    internal class AudioTempStateComponent : Component, IFastAccess
    {
        /// <summary>
        /// Resolved in the StateSet setter; becomes null when the name is not found, and keeps its
        /// old value when no definitions are loaded.
        /// </summary>
        AudioStateSetDefinition m_stateSet = null;
        string m_stateSetName = string.Empty;
        string m_state = string.Empty;

        [Choice("StateSets")]
        public string StateSet
        {
            get
            {
                return m_stateSetName;
            }
            // Calls ToCharArray on the value, so assigning null throws.
            set
            {
                // Make hardcopy
                m_stateSetName = new string(value.ToCharArray());
                VoxSoundSystemFramework.stateSetDefinitions?.TryGetValue(m_stateSetName, out m_stateSet);
            }
        }
        [Choice("States")]
        public string State
        {
            get
            {
                return m_state;
            }
            set
            {
                // Make hardcopy
                m_state = new string(value.ToCharArray());
                // Before start only the value is stored, and OnStart applies it.
                if (Started)
                {
                    setState();
                }
            }
        }

        void setState()
        {
            // Nothing is sent unless both a state and a state set name are set.
            if (!string.IsNullOrEmpty(m_state) && m_stateSetName != string.Empty)
            {
                // If actor component found, set its states, otherwise set system states
                AudioActorComponent actorComponent = GameObject.GetComponent<AudioActorComponent>();
                // An actor on the same object takes the state; otherwise the world's global actor
                // does, if one exists.
                if (actorComponent != null)
                {
                    actorComponent.SetState(m_stateSetName, m_state);
                }
                else
                {
                    World.GetGlobalComponent<AudioGlobalActorComponent>()?.SetState(m_stateSetName, m_state);
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            setState();
        }


        /// <summary>
        /// Shared empty dictionary returned whenever no choices exist.
        /// </summary>
        static public Dictionary<string, string> NoChoice = new Dictionary<string, string>();

        [TemplateIgnore(true)]
        public Dictionary<string, string> StateSets
        {

            get
            {
                // Keys are state set names and values their labels, for the StateSet choice list.
                Dictionary<string, AudioStateSetDefinition> stateSets = VoxSoundSystemFramework.stateSetDefinitions;
                if (stateSets != null && stateSets.Count > 0)
                {
                    return stateSets.ToDictionary(e => new string(e.Key.ToCharArray()), e => new string(e.Value.Label.ToCharArray()));
                }
                else
                    return NoChoice;
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> States
        {

            get
            {
                // States come from the definition resolved when StateSet was assigned, each state
                // name serving as both key and shown text.
                if (StateSet != string.Empty)
                {
                    if (m_stateSet != null)
                    {
                        List<string> tripletStates = m_stateSet.States;
                        if (tripletStates != null)
                        {
                            return tripletStates.ToDictionary(e => new string(e.ToCharArray()), e => new string(e.ToCharArray()));
                        }
                    }
                }

                return NoChoice;
            }
        }
    }

}
