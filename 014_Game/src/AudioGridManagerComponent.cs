/*
 * Connects buildings to the audio grid. When the grid is enabled, OnPostStart takes the first
 * active AudioGridFieldComponent, has each active AudioBuildingComponent write its room definition
 * onto it, then subscribes to the map's building claimed and moved events so those buildings are
 * written again later. OnStop removes both handlers.
 */
using System;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Engine;
using Game.Components.Map;
using Game.Components.Audio;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game
{
    [Component("Audio/Grid/AudioGridManagerComponent")]
    [KeepInHeadlessMode(false)]
    public class AudioGridManagerComponent : Component
    {
        //Used to disable the audio grid.
        [Debug("VSS")]
        public static bool DisableAudioGrid { get; set; } = true;

        private Int32 lastSeed = 0;
        /// <summary>
        /// Each call seeds a new generator with the next counter value, so colors come out in the
        /// same order every run: the first call uses seed 0, the second seed 1.
        /// </summary>
        public Color GetRandomColor()
        {
            System.Random r = new System.Random(lastSeed);
            lastSeed++;

            Byte[] lo = new Byte[3];

            r.NextBytes(lo);

            // Convert rgb to Color
            return Color.FromBytes(PixelFormat.RGB, lo, 0);
        }

        protected override void OnCreate()
        {

        }
        AudioGridFieldComponent _gridField;


        /// <summary>
        /// Null is ignored, since buildings without an AudioBuildingComponent pass null here.
        /// </summary>
        public void requestUpdateGrid(AudioBuildingComponent audioBuildingComponent)
        {
            if (audioBuildingComponent != null)
            {
                    audioBuildingComponent.UpdateRoomDefinition(_gridField);
            }
        }


        public override void OnPostStart()
        {
            base.OnPostStart();
            
            // Skip the grid when it is disabled
            if (DisableAudioGrid) return;

            // Only the first active grid field is used; if none exists, no buildings are
            // registered and no events are subscribed.
            _gridField = World.EnumerateActiveComponents<AudioGridFieldComponent>().FirstOrDefault();

            if (_gridField != null)
            {
                // Init all the grid on start
                foreach (AudioBuildingComponent component in World.EnumerateActiveComponents<AudioBuildingComponent>())
                {
                    component.UpdateRoomDefinition(_gridField);
                }

                // Sub to events
                MapComponent.OnBuildingClaimed += OnBuildingClaimed;
                MapComponent.OnBuildingMoved += OnBuildingMoved;
            }
        }

        public override void OnStop()
        {
            // Unsub from events
            MapComponent.OnBuildingClaimed -= OnBuildingClaimed;
            MapComponent.OnBuildingMoved -= OnBuildingMoved;

            base.OnStop();
        }

        public void OnBuildingClaimed(
            MapComponent map,
            Game.Components.Gameplay.Buildings.Generic.BuildingComponent building
        )
        {
            this.requestUpdateGrid(building.GetComponent<AudioBuildingComponent>());
        }

        public void OnBuildingMoved(
            MapComponent map,
            Game.Components.Gameplay.Buildings.Generic.BuildingComponent building
        )
        {
            this.requestUpdateGrid(building.GetComponent<AudioBuildingComponent>());
        }
    }
}
