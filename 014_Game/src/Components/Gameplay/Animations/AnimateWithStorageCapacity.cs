/*
 * Shows a storage building's fill level by pinning the binder's "working" clip to it. OnPostStart
 * caches the animation binder on this object and the first StorageComponent found in the Root
 * direction. Each OnUpdate then stops the binder's own playback and writes FillPct as the clip
 * time. OnDeactivate restores a time scale of 1.
 */
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Graphics._2D;
using Game.UI;
using Game.Utils.Extensions;
using Ixtarex.Atlas;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Linq;

namespace Game.Components.Gameplay.Animations
{
    [KeepInHeadlessMode(false)]
    class AnimateWithStorageCapacity : Component { 

        private bool IsAnimatedWithStoragePct = true;
        [FastAccess]
        private AnimationBinderComponent _animationBinderComponent;
        [FastAccess]
        private DateTime? EndTime { get; set; }


        [FastAccess]
        private StorageComponent _storageBuildingComponent;

        public override void OnPostStart()
        {
            base.OnPostStart();
            _animationBinderComponent = GameObject.GetComponent<AnimationBinderComponent>();
            _storageBuildingComponent = GameObject.FindComponents<StorageComponent>(GameExt.FindDirection.Root).FirstOrDefault();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public override void OnDeactivate()
        {
            if (_animationBinderComponent != null)
            {
                _animationBinderComponent.TimeScale = 1;
            }

            EndTime = null;

            base.OnDeactivate();
        }
         

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Nothing happens until both lookups have found a component.
            if (_storageBuildingComponent == null || _animationBinderComponent == null) return;

            if (IsAnimatedWithStoragePct) 
            {
                // The clip index is looked up by name on every update, with no caching between
                // frames.
                int clip = _animationBinderComponent.GetClipIndex("working"); 
                // A time scale of zero keeps the binder from moving Time away from the fill value
                // written next.
                _animationBinderComponent.TimeScale = 0;
                _animationBinderComponent.CurrentClip = clip;
                // FillPct is written straight into Time, so a FillPct of 0.5 gives a Time of 0.5,
                // the same kind of fraction the production timer writes.
                _animationBinderComponent.Time = _storageBuildingComponent.FillPct;
            } 
        }

    }
}
