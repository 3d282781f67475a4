/*
 * Reports a loaded game object as active only once its animations are ready. For each
 * LoadedObject, AddAllElementFromPlaceHolder finds or adds an AnimationBinderComponent, gives it
 * AnimFilenames if they differ, and runs a one-shot handler either at once or on the binder's
 * OnLoaded. The handler applies the clip settings, then finishes loading through
 * OnAnimationsLoaded or, if deletion was requested meanwhile, destroys the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.Graphics.MenuRoom
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Menu/AnimatedLoaderComponent")]
    public class AnimatedLoaderComponent : VisualLoaderComponent
    {
        /// <summary>
        /// Files the binder must hold; they are compared with the binder's list by count and
        /// intersection, so order does not matter.
        /// </summary>
        public List<string> AnimFilenames = new List<string>();

        /// <summary>
        /// Clip selected by name once loaded; a name the binder does not know leaves its current
        /// clip unchanged.
        /// </summary>
        public string AnimClipName = string.Empty;

        public float TimeScale = 0;

        public float Time = 0;

        public bool Loop = false;

        /// <summary>
        /// Pending one-shot OnLoaded handler; each call replaces it rather than combining, and the
        /// handler clears it after running.
        /// </summary>
        protected Action<bool> AnimLoadedActionsHandlers;
        
        public AnimationBinderComponent AnimationBinderComponent;

        protected override void OnGameObjectLoadedChanged(LoadedObjectEventArgs e)
        {
            base.OnGameObjectLoadedChanged(e);
        }

        protected override void OnObjectLoaded(LoadedObject loadedObject)
        {
            AddAllElementFromPlaceHolder(loadedObject);
        }

        protected override void OnObjectDestroyed(LoadedObject loadedObject)
        {
            // The binder belongs to the destroyed object, so the reference is dropped before the
            // base class handles destruction.
            AnimationBinderComponent = null;
            base.OnObjectDestroyed(loadedObject);
        }

        /// <summary>
        /// Last step of loading: marks the object Active and raises the loaded-changed
        /// notification.
        /// </summary>
        protected virtual void OnAnimationsLoaded(LoadedObject loadedObject)
        {
            loadedObject.Status = LoadedObject.LoadedObjectStatus.Active;
            OnGameObjectLoadedChanged(new LoadedObjectEventArgs(loadedObject));
        }

        protected void AddAllElementFromPlaceHolder(LoadedObject loadedObject)
        {
            if(loadedObject.GameObject != null)
            {
                var animBinderCmpt = loadedObject.GameObject.GetComponent<AnimationBinderComponent>();
                // Marks the wait for animations; a ToBeDeleted status set during the wait is acted
                // on when the handler runs.
                loadedObject.Status = LoadedObject.LoadedObjectStatus.LoadingProtected;

                AnimationBinderComponent = null;

                // Declared before assignment so the lambda can unsubscribe itself from OnLoaded by
                // reference.
                Action<bool> handler = null;
                AnimLoadedActionsHandlers = handler = success =>
                {
                    int currClip = animBinderCmpt.GetClipIndex(AnimClipName);
                    if (currClip != -1)
                    {
                        animBinderCmpt.CurrentClip = currClip;
                    }
                    animBinderCmpt.TimeScale = TimeScale;
                    animBinderCmpt.Loop = Loop;
                    animBinderCmpt.Time = Time;

                    animBinderCmpt.OnLoaded -= handler;
                    // Only clear the stored handler if a newer call has not already replaced it.
                    if (AnimLoadedActionsHandlers == handler)
                    {
                        AnimLoadedActionsHandlers = null;
                    }

                    if (loadedObject.Status == LoadedObject.LoadedObjectStatus.ToBeDeleted)
                    {
                        AnimationBinderComponent = null;

                        loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
                        loadedObject.GameObject.Destroy();
                        OnObjectDestroyed(loadedObject);
                    }
                    else
                    {
                        loadedObject.Status = LoadedObject.LoadedObjectStatus.Loading;
                        AnimationBinderComponent = animBinderCmpt;
                        OnAnimationsLoaded(loadedObject);
                    }
                    
                };

                // Example: AnimFilenames {a, b} against binder files {b, a} counts as the same, so
                // the binder is not given a new list.
                var filesAreSame = animBinderCmpt != null && AnimFilenames.Count == animBinderCmpt.Filenames.Count && AnimFilenames.Intersect(animBinderCmpt.Filenames).Count() == AnimFilenames.Count;
                if (AnimFilenames.Count() > 0 && !filesAreSame)
                {
                    animBinderCmpt = animBinderCmpt ?? loadedObject.GameObject.AddComponent<AnimationBinderComponent>();
                    animBinderCmpt.OnLoaded += AnimLoadedActionsHandlers;
                    // A copy, so later edits to AnimFilenames do not change the binder's list.
                    animBinderCmpt.Filenames = new List<string>(AnimFilenames);
                }
                else
                {
                    if(animBinderCmpt != null && animBinderCmpt.Filenames.Any())
                    {
                        // Clips already present mean loading is done, so the handler runs now
                        // instead of waiting for an event.
                        if(animBinderCmpt.ClipCount != 0)
                        {
                            AnimLoadedActionsHandlers.Invoke(true);
                        }
                        else
                        {
                            animBinderCmpt.OnLoaded += AnimLoadedActionsHandlers;
                        }
                        
                    }
                    else
                    {
                        // No animation files at all, so loading completes without a binder.
                        AnimationBinderComponent = null;

                        OnAnimationsLoaded(loadedObject);
                    }
                }
            }
            else
            {
                AnimationBinderComponent = null;

                OnAnimationsLoaded(loadedObject);
            }
        }
    }
}
