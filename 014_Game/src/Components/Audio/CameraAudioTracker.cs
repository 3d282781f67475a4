/*
 * Keeps the global audio actor's "Camera_Magnification" variable equal to the camera's
 * magnification. OnStart takes the camera from the same game object, subscribes to its property
 * changes and pushes the current value once; each later "Magnification" change pushes it again.
 * OnStop unsubscribes, so it must follow a completed OnStart.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.VSS;
using JetBrains.Annotations;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [UsedImplicitly]
    [Component("Audio/CameraAudioTracker", true)]
    class CameraAudioTracker : Component, IFastAccess
    {
        private CameraComponent _mainCamera;
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        
        /// <summary>
        /// Neither lookup is null-checked, so the object needs a CameraComponent and the world an
        /// AudioGlobalActorComponent.
        /// </summary>
        public override void OnStart()
        {
            _mainCamera = GameObject.GetComponent<CameraComponent>();
            _mainCamera.PropertyChanged += _mainCamera_PropertyChanged;

            _audioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>();
            // The initial push gives audio a value before the first change event.
            _audioGlobalActorComponent.SetVariable("Camera_Magnification", _mainCamera.Magnification);
        }

        private void _mainCamera_PropertyChanged(Component sender, string propertyName)
        {
            // Changes to other camera properties are ignored.
            if (propertyName == "Magnification")
            {
                _audioGlobalActorComponent.SetVariable("Camera_Magnification", _mainCamera.Magnification);
            }
        }

        public override void OnStop()
        {
            // Uses the handler subscribed in OnStart, so a later change on this camera no longer
            // reaches audio.
            _mainCamera.PropertyChanged -= _mainCamera_PropertyChanged;
        }
        /// <summary>
        /// Level 0 writes the two cached fields; unknown tokens throw; higher levels go to the base
        /// with the level lowered by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0) switch (token)
            {
                case 95: /* _mainCamera */ _mainCamera = (CameraComponent)value; break;
                case 243: /* _audioGlobalActorComponent */ _audioGlobalActorComponent = (AudioGlobalActorComponent)value; break;
                default: throw new FastAccessException(token);
            }
            else base.SetFastValueAtLevel(token, level - 1, value);
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0) switch (token)
            {
                case 95: /* _mainCamera */ return _mainCamera;
                case 243: /* _audioGlobalActorComponent */ return _audioGlobalActorComponent;
                default: throw new FastAccessException(token);
            }
            else return base.GetFastValueAtLevel(token, level - 1);
        }
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(2) {
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.CameraAudioTracker", "_mainCamera")] = 95,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.CameraAudioTracker", "_audioGlobalActorComponent")] = 243,
};
            int r;
            // Names not found here are resolved by Component one level up; found tokens carry the
            // level from bit 24.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out r)) r = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else r |= level << 24;
            return r;
        }
    }
}
