using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.VSS;

namespace Game
{
    [Component("Audio/Grid/Grid")]
    [KeepInHeadlessMode(false)]
    public class AudioGridFieldComponent : RoomGridFieldComponent
    {
        [TemplateIgnore(true)]
        public Boolean Debug {get; set;}


        private Vector3 lastPosition = new Vector3();
        public float Radius { get; set; } = 2f;         


        // Type of room definition handled by this grid.
        public override Type definitionType { get { return typeof(AudioRoomDefinitionComponent); } }


        // Dictionnary where [old ambiance, percentage of the old ambiance currently playing]
        private Dictionary<AudioRoomDefinitionComponent, float> oldValues;

        [TemplateIgnore(true)]
        [Browsable(false)]
        public AudioRoomDefinitionComponent CurrentAudioDefinition { get; private set; }

        // Access to the listener position
        public GameObject listener { get; set; }

#if DEBUG
        private Game.Components.DebugUtilities.DebugComponent.OnScreenDisplay onScreenNotif;

        /// <summary>
        /// Shows the text on the debug component's on-screen display in place of the one shown before.
        /// </summary>
        private void AddOnScreenNotif(string text)
        {
            var debug = Game.Components.DebugUtilities.DebugComponent.GetInstance();
            if (debug == null) return;
            debug.OnScreenDisplayHandler -= onScreenNotif;
            onScreenNotif = () => text;
            debug.OnScreenDisplayHandler += onScreenNotif;
        }
#endif

        public override void OnStart()
        {
            base.OnStart();
            // Create the dictionnary for the ambiances
            this.oldValues = new Dictionary<AudioRoomDefinitionComponent, float>();
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        private RoomGridFieldComponent.TileInfo? GetNearestTile(
            IEnumerable<RoomGridFieldComponent.TileInfo> tiles,
            AudioRoomDefinitionComponent definition = null
            )
        {
            RoomGridFieldComponent.TileInfo? nearest = new RoomGridFieldComponent.TileInfo?();

            foreach (RoomGridFieldComponent.TileInfo tileInfo in tiles.Where(t => t.DefinitionComponent is AudioRoomDefinitionComponent))
            {
                if (definition != null && tileInfo.DefinitionComponent != definition) continue;

                if (nearest == null)
                {
                    nearest = tileInfo;
                }
                else if (tileInfo.DistanceSq < nearest.Value.DistanceSq)
                {
                    nearest = tileInfo;
                }
            }

            return nearest;
        }

        // Update called each frame
        public override void OnUpdate()
        {
            base.OnUpdate();

            // No listener or well no audiogrid
            if (listener == null || AudioGridManagerComponent.DisableAudioGrid) return;
            
            Vector3 positionOnGrid = listener.WorldPosition;

            if (Debug)
            {
                DrawDebug.DrawCircle(positionOnGrid, Radius, Color.White, 0);
                DrawDebug.DrawPoint(positionOnGrid, Color.White, 0);
            }

            // If the listener moved
            if (positionOnGrid != lastPosition)
            {
                // Dictionnary [RoomDefinitionComponent, Percentage on the listener]
                Dictionary<AudioRoomDefinitionComponent, float> newValues = new Dictionary<AudioRoomDefinitionComponent, float>();

                foreach (AudioRoomDefinitionComponent component in RoomDefinitions.OfType<AudioRoomDefinitionComponent>())
                {
                    newValues.Add(component, 0);
                }

                RoomDefinitionComponent definition = GetDefinitionComponent(positionOnGrid);

                AudioRoomDefinitionComponent currentAudioDefinition = null;


                if (definition is AudioRoomDefinitionComponent)
                {
                    currentAudioDefinition = (definition as AudioRoomDefinitionComponent);
                    newValues[definition as AudioRoomDefinitionComponent] = 1;
                    if (Debug)
                    {
#if DEBUG
                        AddOnScreenNotif((definition as AudioRoomDefinitionComponent)?.Name);
#endif
                    }
                }
                else // interpolate
                {
                    var tilesOnRadius = GetTilesInfos(positionOnGrid, Radius);

                    RoomGridFieldComponent.TileInfo? nearest = GetNearestTile(tilesOnRadius);
                    
                    currentAudioDefinition = nearest?.DefinitionComponent as AudioRoomDefinitionComponent;

                    if (definition == InterpolateDefinition)
                    {
                        newValues = new Dictionary<AudioRoomDefinitionComponent, float>();
                        float radiusSq = this.Radius * this.Radius;

                        // Loop on each room definition
                        foreach (AudioRoomDefinitionComponent component in RoomDefinitions.OfType<AudioRoomDefinitionComponent>())
                        {
                            // Get the tile with the nearest distance having the same room definition
                            var nearest2 = GetNearestTile(tilesOnRadius, component);
                            float percent = 0.0f;
                            if (nearest2 != null)
                            {
                                percent = ((radiusSq - nearest2.Value.DistanceSq) / radiusSq);
                            }
                        
                            // Update its volume related to the player position (know the part of the sound around)
                            newValues.Add(component, percent);
                        }
                        if (Debug)
                        {
                            string resultText = "";
                            foreach (KeyValuePair<AudioRoomDefinitionComponent, float> pair in newValues)
                            {
                                resultText += pair.Key.Name + " -> " + pair.Value + ", ";
                            }
                            resultText = resultText.TrimEnd(' ', ',');
#if DEBUG
                            AddOnScreenNotif(resultText);
#endif
                        }
                    }
                }

                if (currentAudioDefinition != null && currentAudioDefinition != CurrentAudioDefinition)
                {
                    CurrentAudioDefinition = currentAudioDefinition;
                }

                // Set the volumes
                foreach (KeyValuePair<AudioRoomDefinitionComponent, float> pair in newValues)
                {
                    ApplyAmbianceDefinition(pair.Key, pair.Value);
                }

                // Update dictionnaries
                oldValues = newValues;
                this.lastPosition = positionOnGrid;
            }

        }

        // value is 0 <-> 1
        private void ApplyAmbianceDefinition(AudioRoomDefinitionComponent definitionComponent, float newValue)
        {
            float oldValue;
            oldValues.TryGetValue(definitionComponent, out oldValue);
            // Changed
            if (oldValue != newValue)
            {
                if (newValue == 0) // Is it 0 ?
                {
                    if (definitionComponent.Ambiance != null)
                    {
                        if (definitionComponent.IsPlaying)
                        {
                            // Stop it
                            AudioActorComponent actor =
                                        definitionComponent.Ambiance.GetComponent<AudioActorComponent>();

                            // Make sure this exist
                            if (actor != null)
                            {
                                definitionComponent.IsPlaying = false;
                                definitionComponent.CurrentVolume = 0;
                                actor.StartAction("StopAmbiance");
                                actor.SetVariable("AmbianceVolume", 0f);
                            }
                        }
                    }
                } else // Play it
                {
                    // Play
                    if (definitionComponent.Ambiance != null)
                    {
                        AudioActorComponent actor =
                                    definitionComponent.Ambiance.GetComponent<AudioActorComponent>();

                        // Make sure this exist
                        if (actor != null)
                        {
                            actor.FollowGameObject = false;
                            actor.Position = listener.WorldPosition;

                            // Play it if not
                            if (!definitionComponent.IsPlaying)
                            {
                                actor.StartAction("StartAmbiance");
                                definitionComponent.IsPlaying = true;
                            }

                            // Change its volume
                            actor.SetVariable("AmbianceVolume", newValue);
                            definitionComponent.CurrentVolume = newValue;
                        }
                    }
                }
            }
        }

        public byte GetIndexFromName(string name)
        {
            return base.GetValueFromName(name);
        }

        public AudioRoomDefinitionComponent GetAudioDefinition(Vector3 position)
        {
            RoomDefinitionComponent definition = GetDefinitionComponent(position);

            if (definition is AudioRoomDefinitionComponent)
            {
                return definition as AudioRoomDefinitionComponent;
            }

            var tilesOnRadius = GetTilesInfos(position, Radius);
            RoomGridFieldComponent.TileInfo? nearest = GetNearestTile(tilesOnRadius);
            return nearest?.DefinitionComponent as AudioRoomDefinitionComponent;
        }
    }
}
