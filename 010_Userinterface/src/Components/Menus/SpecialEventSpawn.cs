/*
 * Replaces a placeholder scene object with a template spawned from the active racing event, and
 * restores the placeholder when there is no event to show. The abstract base connects to the event
 * manager on activation, either at once or through a load callback. It reruns the spawn on each
 * event state change and on Refresh, and runs it without an event on deactivation. Each spawn
 * passes through a single-slot semaphore, waits for the scene to be playing if needed, and then
 * runs the subclass step on the application's synchronization context. The car subclass uses the
 * car's model as the template, can recolour opponent cars from the chapter's override colour, and
 * adds an animation and wheel smoke to the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Graphics._3D;
using Game.Components.Gameplay.MiniGames;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using Car = Game.Data.Cars.Car;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;

// ReSharper disable CheckNamespace
namespace UserInterface.Components.Menus
// ReSharper restore CheckNamespace
{
    public abstract class SpecialEventSpawn: Component, IFastAccess
    {
        /// <summary>
        /// The original ObjToSwap, kept disabled while a template replaces it; null means no swap
        /// is active.
        /// </summary>
        private GameObject initialObj = null;
        /// <summary>
        /// Local transform of the original, captured on the first swap and copied onto each spawned
        /// template so that it appears in the same place.
        /// </summary>
        private Vector3 initialPos = Vector3.Zero;
        private Quaternion initialRotation = Quaternion.Identity;
        private Vector3 initialScale = Vector3.Zero;

        protected string currentTemplateSpawn;
        protected EventManagerComponent EvtMgr;

        /// <summary>
        /// Lets only one spawn run at a time; it is released only after the subclass step finishes
        /// on the application context.
        /// </summary>
        private SemaphoreSlim mutex = new SemaphoreSlim(1, 1);

        [Browsable(true)]
        public GameObject ObjToSwap { get; set; }

        public override void OnActivate()
        {
            base.OnActivate();

            //Try to get after preload of gblb match
            EvtMgr = EventManagerComponent.SafeLoader.Client;
            // With no manager yet, a minigame session that is already running is used directly,
            // and setup finishes once the manager loads.
            if (EvtMgr == null)
            {
                //Try to get as soon as possible if we are in a match already
                EventComponent miniGameSession = World.CurrentMiniGameComponent();
                if (miniGameSession?.Data is RacingEventBase session)
                {
                    SpawnTemplate(session);
                }

                EventManagerComponent.SafeLoader.OnClientLoad(evtMgr =>
                {
                    EvtMgr = evtMgr;
                    SpawnTemplate((EvtMgr.ActiveEvent as RacingEventComponent)?.Event);
                    // Removing the handler before adding it keeps a single subscription if
                    // activation runs more than once.
                    EvtMgr.OnStateChanged -= OnEventStateChange;
                    EvtMgr.OnStateChanged += OnEventStateChange;
                }); //If no save file, we still have to spawn template
            }
            else
            {
                SpawnTemplate((EvtMgr.ActiveEvent as RacingEventComponent)?.Event);
                EvtMgr.OnStateChanged -= OnEventStateChange;
                EvtMgr.OnStateChanged += OnEventStateChange;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Called without an event, which reverts to the original object.
            SpawnTemplate();

            if (EvtMgr != null)
            {
                EvtMgr.OnStateChanged -= OnEventStateChange;
            }
        }

        #region Template management

        private void OnEventStateChange(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            // Only a completion passes the manager's active event on; any other state change
            // spawns with null, which for the car spawn restores the original.
            SpawnTemplate(ev?.State == EventComponent.EEventState.Completed ? (mgr?.ActiveEvent as RacingEventComponent)?.Event : null);
        }

        [Verb("Refresh")]
        public void Refresh()
        {
            SpawnTemplate((EvtMgr?.ActiveEvent as RacingEventComponent)?.Event);
        }

        /// <summary>
        /// Callers are not told when the spawn ends, and overlapping calls wait their turn on the
        /// semaphore.
        /// </summary>
        private async void SpawnTemplate(RacingEventBase evt = null)
        {
            await mutex.WaitAsync();
            // Before the scene plays, this waits for the play mode to become Playing; a component
            // disabled by then skips a real event but still carries out a null revert.
            if (!World.IsSceneLoaded())
            {
                TaskCompletionSource<bool> sceneLoaded = new TaskCompletionSource<bool>();
                EventHandler<PlayModeChangedEventArgs> onStateChange = (obj, args) =>
                {
                    if (args.PlayMode == PlayMode.Playing)
                    {
                        sceneLoaded.SetResult(true);
                    }
                };
                World.PlayModeChanged += onStateChange;
                await sceneLoaded.Task;
                World.PlayModeChanged -= onStateChange;
                if (!Enabled && evt != null)
                {
                    mutex.Release();
                    return;
                }
            }
            // The semaphore is released on the application context only after the subclass step
            // completes, so the next waiting spawn cannot start before it.
            GameApplication.Instance.Context.Post(async x =>
            {
                await SpawnTemplateInternal(evt);
                mutex.Release();
            }, null);
        }

        protected abstract Task SpawnTemplateInternal(RacingEventBase evt);

        protected async Task ChangeTemplate()
        {
            // A template path means spawn, and an empty or null path means revert.
            if (!string.IsNullOrEmpty(currentTemplateSpawn))
            {
                GameObject objParent = ObjToSwap.Parent;
                // The original and its transform are recorded only on the first swap; later swaps
                // reuse that stored transform.
                if (initialObj == null)
                {
                    initialPos = ObjToSwap.LocalPosition;
                    initialRotation = ObjToSwap.LocalRotation;
                    initialScale = ObjToSwap.LocalScale;

                    initialObj = ObjToSwap;
                    initialObj.Enabled = false;
                }

                //Swap obj
              
                ObjToSwap.Parent = null;

                // The template is spawned under the original's parent and named after the original
                // with a _spawn suffix.
                ObjToSwap = await objParent.AddGameObjectFromFileAsync(currentTemplateSpawn, initialObj.Name + "_spawn", null, null);
                ObjToSwap.CanSave = false;
                ObjToSwap.LocalPosition = initialPos;
                ObjToSwap.LocalRotation = initialRotation;
                ObjToSwap.LocalScale = initialScale;
            }
            else
            {
                // A revert happens only while a swap is active: the original is reattached and
                // re-enabled, and the spawned copy is detached and destroyed.
                if (initialObj != null)
                {
                    initialObj.Parent = ObjToSwap.Parent;
                    initialObj.Enabled = true;
                    ObjToSwap.Parent = null;
                    ObjToSwap.Destroy();
                    ObjToSwap = initialObj;
                    initialObj = null;
                }
            }
        }
        
        #endregion
    }

    public class SpecialEventCarSpawn : SpecialEventSpawn
    {
        [Browsable(true)]
        public bool IsUserCar { get; set; } = false;

        [Browsable(true)]
        public EventDebugRace.EventRaceDifficulty OpponentDifficulty { get; set; } = EventDebugRace.EventRaceDifficulty.Hard;

        [Browsable(true)]
        public string AnimFileName { get; set; } = null;

        private void OnChapterChange()
        {
            Refresh();
        }

        protected override async Task SpawnTemplateInternal(RacingEventBase evt)
        {
            // An event that is no longer in progress is treated as no event, which leads to a
            // revert.
            if (evt != null && !evt.IsInProgress(World))
            {
                evt = null;
            }

            RacingEventV2 evtV2 = evt as RacingEventV2;
            // Any earlier chapter subscription is dropped; it is added again below only while the
            // chapter is still missing.
            if (evtV2 != null)
            {
                evtV2.OnChapterChange -= OnChapterChange;
            }

            // Nothing happens unless the swap target has a parent, because the template is spawned
            // under that parent.
            if (ObjToSwap?.Parent != null)
            {
                string carId = evt?.IsInProgress(World) == true ? evt?.CarIdReal : null;

                string newTemplate = carId?.ToCar()?.TrafficModelPath;
                // A new spawn happens when the car's model path changes; a null path always goes
                // through ChangeTemplate, which reverts only if a swap is active.
                if (newTemplate != currentTemplateSpawn || newTemplate == null)
                {
                    currentTemplateSpawn = newTemplate;
                    await ChangeTemplate();

                    // This runs after every template change, including a revert, on whatever
                    // ObjToSwap now is.
                    AddSpecificCarComponent();
                }

                if (!string.IsNullOrEmpty(currentTemplateSpawn) && !string.IsNullOrEmpty(carId))
                {
                    //We have spawn a template and we have a carId, lets try to update the color
                    List<Race> racelist = evt.Chapter?.RaceEventList;

                    // Without a chapter there is no race list yet, so Refresh runs again when the
                    // chapter changes.
                    if (evt.Chapter == null && evtV2 != null)
                    {
                        evtV2.OnChapterChange += OnChapterChange;
                    }

                    //Color override
                    if (IsUserCar == false && racelist?.Count > (int) OpponentDifficulty)
                    {
                        // OpponentDifficulty indexes the chapter's races; a value of 2 reads the
                        // third race, and only when the list has more than 2 entries. The first
                        // override colour is taken.
                        string carColor = racelist[(int)OpponentDifficulty].OverrideOpponentCarColor?.FirstOrDefault();

                        if (!string.IsNullOrEmpty(carColor))
                        {
                            var cars = Cars.Table;
                            // Every car's colour table is searched for the id; the first match's
                            // template goes to the spawned object's colour component, and the
                            // search stops whether or not that component exists.
                            foreach (Car car in cars)
                            {
                                string colorTemplate = car.Customisation.ColorTable?.FirstOrDefault(c => c.Id == carColor)?.Template;
                                if (colorTemplate != null)
                                {
                                    ColorCustomizationComponent colorComp = ObjToSwap.FindComponent<ColorCustomizationComponent>(GameExt.FindDirection.Root);

                                    if (colorComp == null)
                                    {
                                        break;
                                    }

                                    colorComp.Base = colorTemplate;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void AddSpecificCarComponent()
        {
            //Add Anim
            if (ObjToSwap != null)
            {
                if (!string.IsNullOrEmpty(AnimFileName))
                {
                    // An existing animation binder is reused or a new one is added, then set to
                    // loop the single configured file.
                    AnimationBinderComponent animator =
                        ObjToSwap.AllComponents.OfType<AnimationBinderComponent>().FirstOrDefault() ??
                        ObjToSwap.AddComponent(typeof(AnimationBinderComponent)) as AnimationBinderComponent;

                    if (animator != null)
                    {
                        animator.Filenames = new List<string>() {AnimFileName};
                        animator.Loop = true;
                    }
                }
            
                // Smoke trail effects are attached to each front-wheel node found in the spawned
                // model; a missing node is skipped.
                GameObject smokeFrontLeft = ObjToSwap.FindObject("Root/Drift_CTRL/Front_Left_Wheel_CTRL");
                GameObject smokeFrontRight = ObjToSwap.FindObject("Root/Drift_CTRL/Front_Right_Wheel_CTRL");

                smokeFrontLeft?.AddGameObjectFromFile("3d/VFX/race/fx_cine_tycoon_smoke_trail_00.tx");
                smokeFrontRight?.AddGameObjectFromFile("3d/VFX/race/fx_cine_tycoon_smoke_trail_00.tx");   
            }
        }
    }
}
