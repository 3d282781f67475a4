/*
 * Drives an animation binder's current clip from the work-state bits of the nearest
 * VisualStateOwnerComponent. On start it uses the assigned binder, or else the one on the same
 * GameObject. If the binder is still loading it waits for OnLoaded; otherwise it caches one clip
 * index per work-state flag. OnVisualFilterChanged, called by the base class, masks the filters
 * down to the work states and switches to the cached clip. OnStop drops the subscription and the
 * caches.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using System.Collections.Generic;

namespace Game.Components.Graphics
{
    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualStateAnimBinderFilter : VisualStateEnableFilterBase
    {
        private AnimationBinderComponent _animBinderToToggleCache = null;

        public AnimationBinderComponent AnimBinderToToggle { get; set; } = null;
        
        public override void OnStart()
        {
            // The base start syncs the current state before the clip cache exists, so that first
            // call returns early, and the clip only changes on a later filter change.
            base.OnStart();
            if (AnimBinderToToggle != null)
            {
                _animBinderToToggleCache = AnimBinderToToggle;
            }
            else
            {
                _animBinderToToggleCache = GameObject.GetComponent<AnimationBinderComponent>();
            }

            if (_animBinderToToggleCache == null)
            {
                return;
            }
            
            if (_animBinderToToggleCache.ClipCount == -1) // not yet loaded; register the event
            {
                _animBinderToToggleCache.OnLoaded += _AnimLoaded;
            }
            else if (_animBinderToToggleCache.ClipCount > 0)
            {
                CacheAnimBinderClips();
            }
            else
            {
                // A binder with no clips is dropped, so filter changes become no-ops.
                _animBinderToToggleCache = null;
            }
        }
    
        public override void OnStop()
        {
            base.OnStop();
            if (_animBinderToToggleCache != null)
            {
                _animBinderToToggleCache.OnLoaded -= _AnimLoaded;
            }
            _animBinderToToggleCache = null;
            CachedClipIds = null;
            DefaultAnimClip = -1;
        }
        
        private void _AnimLoaded(bool loaded)
        {
            // The handler unsubscribes itself, so it runs only once per start.
            _animBinderToToggleCache.OnLoaded -= _AnimLoaded;
            if (loaded)
            {
                CacheAnimBinderClips();
            }
            else
            {
                _animBinderToToggleCache = null;
            }
        }

        /// <summary>
        /// Each key is a single flag, and lookups use the masked filter value. A mix such as
        /// WS_Idle|WS_Working matches no key and falls back to DefaultAnimClip.
        /// </summary>
        static Dictionary<VisualStateOwnerComponent.VisualFilter, string> s_flag_to_clip_name = new Dictionary<VisualStateOwnerComponent.VisualFilter, string>()
        {
            { VisualStateOwnerComponent.VisualFilter.WS_Idle, "idle" },
            { VisualStateOwnerComponent.VisualFilter.WS_Working, "working" },
            { VisualStateOwnerComponent.VisualFilter.WS_DoneIdle, "doneidle" },
            { VisualStateOwnerComponent.VisualFilter.WS_StartWorking, "startworking" },
            { VisualStateOwnerComponent.VisualFilter.WS_EndWorking, "endworking" },
            { VisualStateOwnerComponent.VisualFilter.WS_DoneToIdle, "donetoidle" },
        };
                

        private Dictionary<VisualStateOwnerComponent.VisualFilter, int> CachedClipIds = null;
        private int DefaultAnimClip = 0;

        private void CacheAnimBinderClips()
        {
            if (_animBinderToToggleCache == null)
            {
                return;
            }

            CachedClipIds = new Dictionary<VisualStateOwnerComponent.VisualFilter, int>();
            // The clip playing at caching time becomes the fallback for any state whose named clip
            // is missing.
            DefaultAnimClip = _animBinderToToggleCache.CurrentClip;
            Dictionary<string, int> currentAnimClips = _animBinderToToggleCache.CurrentClip_Values;
            
            foreach (var pair in s_flag_to_clip_name)
            {
                string clipName = pair.Value;
                int index = _animBinderToToggleCache.GetClipIndex(clipName);

                // An index outside 0 to ClipCount-1 counts as missing.
                if (0 <= index && index < _animBinderToToggleCache.ClipCount)
                {
                    CachedClipIds[pair.Key] = index;
                }
                else
                {
                    CachedClipIds[pair.Key] = DefaultAnimClip;
                }
            }
        }

        protected override void OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter prev, VisualStateOwnerComponent.VisualFilter current)
        {
            if (_animBinderToToggleCache == null)
            {
                return;
            }

            if (CachedClipIds == null)
            {
                return;
            }

            // handle working states
            VisualStateOwnerComponent.VisualFilter activeState = current & VisualStateOwnerComponent.VisualFilter.AllWorkStates;

            int stateAnimToActivate = DefaultAnimClip;
            // On a miss, TryGetValue sets its out argument to 0, so the fallback has to be
            // assigned again.
            if (!CachedClipIds.TryGetValue(activeState, out stateAnimToActivate))
            {
                stateAnimToActivate = DefaultAnimClip;
            }

            // Assigning only on a difference avoids setting the clip the binder already plays.
            if (stateAnimToActivate != _animBinderToToggleCache.CurrentClip)
            {
                _animBinderToToggleCache.CurrentClip = stateAnimToActivate;
            }
        }
    }//!class
}//!
