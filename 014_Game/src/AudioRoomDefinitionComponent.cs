/*
 * Holds a room's ambiance object, plus the volume and playing flag the grid field sets while
 * mixing ambiances.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game
{
    [Component("Audio/Grid/Room Definition")]
    [KeepInHeadlessMode(false)]
    public class AudioRoomDefinitionComponent : RoomDefinitionComponent
    {
        public GameObject Ambiance { get; set; }

        public float CurrentVolume { get; set; } = 0;

        public Boolean IsPlaying = false;
    }
}
