/*
 * Gives a building its sound. OnCreate looks up the building's table data and, when it has a
 * non-empty audio id, reuses or adds an audio actor and keeps that id as the current state.
 * OnStart then reuses or adds a room definition named after the game object, and OnPostStart
 * pushes the state to the actor. UpdateRoomDefinition stamps the building's footprint into an
 * audio grid field, resetting the previous footprint first. The fast-access members read and write
 * fields by token, handing other levels to the base component.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Components.Map;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.VSS;
using JetBrains.Annotations;
using Game.Utils;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [UsedImplicitly]
    [Component("Audio/")]
    public class AudioBuildingComponent : Component, IFastAccess
    {
        /// <summary>
        /// Read only in OnStart, so changing it after start does not add or remove the room
        /// definition.
        /// </summary>
        public bool AmbianceSound { get; set; } = true;

        private AudioActorComponent _audioActorComponent;
        /// <summary>
        /// The building is reached only through this reference's Target, so _buildingCmpt can read
        /// null; OnCreate and UpdateRoomDefinition check it before use.
        /// </summary>
        private WeakRef<BuildingComponent> _buildingRef = new WeakRef<BuildingComponent>(null);

        private BuildingComponent _buildingCmpt { get => _buildingRef.Target; }
        /// <summary>
        /// Empty means the building has no audio id; OnStart and UpdateRoomDefinition do nothing
        /// while it stays empty.
        /// </summary>
        private string _currentState = string.Empty;

        private AudioRoomDefinitionComponent _roomDefinition;
        /// <summary>
        /// Index of this room definition in the audio grid, written into every footprint cell by
        /// UpdateRoomDefinition.
        /// </summary>
        private byte CurrentIndexRoomDefinition = 0;

        /// <summary>
        /// The -1 x marks a building never stamped into the grid, so the first UpdateRoomDefinition
        /// skips resetting an old footprint.
        /// </summary>
        private MapComponent.Position _lastPosition = new MapComponent.Position(-1, -1, -1);
        public string CurrentState { get { return _currentState; } }

        protected override void OnCreate()
        {
            base.OnCreate();
            _buildingRef.Target = GameObject.GetComponent<BuildingComponent>();

            if (_buildingCmpt != null)
            {
                // A missing table entry yields null data through the null-conditional, which skips
                // all audio setup below.
                var buildingData = Buildings.Table.GetByKey(_buildingCmpt.BuildingID)?.Data;

                if (buildingData != null && buildingData.AudioID != string.Empty)
                {
                    // Create AudioActorComponent
                    _audioActorComponent = GameObject.GetComponent<AudioActorComponent>() ?? GameObject.AddComponent<AudioActorComponent>(System.Array.Empty<object>());
                    // The actor is not saved; this method finds or adds it again from table data.
                    _audioActorComponent.CanSave = false;

                    _currentState = buildingData.AudioID;
                    _audioActorComponent.CanMove = false;
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Depends on OnCreate having set _currentState; buildings without an audio id get no
            // room definition.
            if (AmbianceSound && _currentState != string.Empty)
            {
                // Create RoomDefinition
                _roomDefinition = GameObject.GetComponent<AudioRoomDefinitionComponent>() ?? GameObject.AddComponent<AudioRoomDefinitionComponent>(System.Array.Empty<object>());
                // UpdateRoomDefinition finds the grid index by this name, so an object named
                // "Mill" is looked up as "RD-Mill"; renaming here breaks that lookup.
                _roomDefinition.Name = "RD-" + GameObject.Name;

                _roomDefinition.Ambiance = GameObject;

                // Without an audio grid manager the room definition keeps its existing color.
                if (World.GetGlobalComponent<AudioGridManagerComponent>() != null)
                {
                    _roomDefinition.Color = World.GetGlobalComponent<AudioGridManagerComponent>().GetRandomColor();
                }

                _roomDefinition.CanSave = false;
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            // Runs after OnCreate and OnStart, so the actor from OnCreate exists when the state is
            // pushed.
            InitState();
        }

        protected void InitState()
        {
            // Buildings without audio have no actor and are skipped by the null-conditional.
            _audioActorComponent?.SetState("BuildingsAndZones", _currentState);
        }

        public void UpdateRoomDefinition(AudioGridFieldComponent audioGridFieldComponent)
        {
            // All three must hold: a live building, an audio state and a room definition from
            // OnStart.
            if (_buildingCmpt != null && CurrentState != string.Empty && _roomDefinition != null)
            {
                if (_lastPosition.x != -1)
                {
                    // Resets the old footprint to 1 over the current Width by Depth, starting at
                    // the stored min bounds.
                    for (int i = 0; i < _buildingCmpt.Area.Width; i++)
                    {
                        for (int j = 0; j < _buildingCmpt.Area.Depth; j++)
                        {
                            // Clear the last position of the building
                            audioGridFieldComponent.Field[i + _lastPosition.x, j + _lastPosition.z] = 1;
                        }
                    }
                }

                // Update the new position of the building
                CurrentIndexRoomDefinition = audioGridFieldComponent.GetIndexFromName(_roomDefinition.Name);

                // Running from -1 to Width and Depth inclusive adds a one-cell ring around the
                // footprint; a 2 by 3 building covers 4 by 5 = 20 cells, 6 inside and 14 on the
                // ring.
                for (int i = -1; i <= _buildingCmpt.Area.Width; i++)
                {
                    for (int j = -1; j <= _buildingCmpt.Area.Depth; j++)
                    {
                        var cellValue = audioGridFieldComponent.Field[i + _buildingCmpt.Area.MinBounds.x, j + _buildingCmpt.Area.MinBounds.z];
                        // Values 0 and 1 count as free; any other value is treated as another
                        // room's index.
                        bool cellIsUsed = cellValue != 1 && cellValue != 0;
                        bool isEdgeCell = (j == -1 || i == -1 || j == _buildingCmpt.Area.Depth || i == _buildingCmpt.Area.Width);

                        // Inside cells take this room's index; ring cells keep another room's
                        // index if they hold one, else become 1, so neighbours are not overwritten
                        // by the border.
                        audioGridFieldComponent.Field[i + _buildingCmpt.Area.MinBounds.x, j + _buildingCmpt.Area.MinBounds.z] =
                            (isEdgeCell == false ? CurrentIndexRoomDefinition : (cellIsUsed ? cellValue : (byte)1));
                    }
                }
                // Stored so the next call resets this footprint before stamping the new one.
                _lastPosition = new MapComponent.Position(_buildingCmpt.Area.MinBounds);
            }
        }

        /// <summary>
        /// Needs the building's own actor even for the global path; that path first sets the global
        /// actor's "BuildingsAndZones" state to this building's state, then starts the action
        /// there.
        /// </summary>
        public void StartAction(string actionName, bool OnGlobalActor = false)
        {
            if (_audioActorComponent != null)
            {
                if (OnGlobalActor)
                {
                    var AudioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>();
                    AudioGlobalActorComponent?.SetState("BuildingsAndZones", _currentState);
                    AudioGlobalActorComponent?.StartAction(actionName);
                }
                else
                {
                    _audioActorComponent.StartAction(actionName);
                }
            }
        }
        /// <summary>
        /// Level 0 writes this class's fields by token, ignores tokens 896 and 402 because those
        /// are read-only properties, and throws on unknown tokens; higher levels go to the base
        /// with the level lowered by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0) switch (token)
            {
                case 89: /* AmbianceSound */ AmbianceSound = (bool)value; break;
                case 896: /* CurrentState */ break;
                case 454: /* _audioActorComponent */ _audioActorComponent = (AudioActorComponent)value; break;
                case 131: /* _buildingRef */ _buildingRef = (WeakRef<BuildingComponent>)value; break;
                case 889: /* _roomDefinition */ _roomDefinition = (AudioRoomDefinitionComponent)value; break;
                case 193: /* _currentState */ _currentState = (string)value; break;
                case 7: /* CurrentIndexRoomDefinition */ CurrentIndexRoomDefinition = (byte)value; break;
                case 245: /* _lastPosition */ _lastPosition = (MapComponent.Position)value; break;
                case 402: /* _buildingCmpt */ break;
                default: throw new FastAccessException(token);
            }
            else base.SetFastValueAtLevel(token, level - 1, value);
        }
        /// <summary>
        /// Level 0 returns this class's fields and properties by token and throws on unknown
        /// tokens; higher levels go to the base with the level lowered by one.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0) switch (token)
            {
                case 89: /* AmbianceSound */ return AmbianceSound;
                case 896: /* CurrentState */ return CurrentState;
                case 454: /* _audioActorComponent */ return _audioActorComponent;
                case 131: /* _buildingRef */ return _buildingRef;
                case 889: /* _roomDefinition */ return _roomDefinition;
                case 193: /* _currentState */ return _currentState;
                case 7: /* CurrentIndexRoomDefinition */ return CurrentIndexRoomDefinition;
                case 245: /* _lastPosition */ return _lastPosition;
                case 402: /* _buildingCmpt */ return _buildingCmpt;
                default: throw new FastAccessException(token);
            }
            else return base.GetFastValueAtLevel(token, level - 1);
        }
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized serializes the lazy map creation and lookups across threads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The name-to-token map is built once, on the first call.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(9) {
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_audioActorComponent")] = 454,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_buildingRef")] = 131,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_roomDefinition")] = 889,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_currentState")] = 193,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "CurrentIndexRoomDefinition")] = 7,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_lastPosition")] = 245,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "_buildingCmpt")] = 402,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "AmbianceSound")] = 89,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioBuildingComponent", "CurrentState")] = 896,
};
            int r;
            // Names not found here are resolved by Component one level up; found tokens carry the
            // level from bit 24, so token 454 at level 2 gives 454 | (2 << 24) = 33554886.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out r)) r = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else r |= level << 24;
            return r;
        }
    }
}
