/*
 * Groups the state one car customization step needs: profile customization data, current and
 * default material presets, paint mesh, scene objects, decal projector, car, menu room, orbit
 * camera and materials. It holds no logic, and all its fields are open for callers to set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Game.Components.Gameplay;
using Ixtarex.Engine;
using Game;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Components.Graphics.MenuRoom;

namespace UserInterface.Menus.CarCenter
{
    public class CustomizationArgs
    {
        public Game.Components.PlayerProfile.CustomizationComponent customization;
        public CustomizationComponent.MaterialPreset currentPreset;
        public CustomizationComponent.MaterialPreset defaultPreset;

        public Ixtarex.Engine.MeshComponent carPaint;
        

        public GameObject rootObj;
        public GameObject colliderObj;
        public DecalProjector projector;

        public Car car;

        public MenuRoomComponent menuRoom;
        public OrbitCameraBehavior orbitCamera;
        public MaterialComponent mainMaterial;
        public MaterialComponent secondaryMaterial;

        /// <summary>
        /// Stays None until a caller assigns a carbon part type.
        /// </summary>
        public CarCustomization.SpecialCustomization carbonPartType = CarCustomization.SpecialCustomization.None;
        
        /// <summary>
        /// Internal, so only code in the same assembly can read or set it.
        /// </summary>
        internal IEnumerable<Ixtarex.Engine.Component> materials;

    }
}
