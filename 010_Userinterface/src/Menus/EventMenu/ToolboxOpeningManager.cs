/*
 * Runs a reward toolbox opening sequence over a 3D menu room. When added to the stage it builds a
 * hidden, non-interactive overlay from a UI template and looks up the menu room and global audio
 * component. StartAnimation shows the overlay and the room, then waits for the room's loader to
 * deliver the box object. From that object and the room it takes the camera, box and VFX animators
 * and plays the appear clip. When the camera reports its clip end, input is enabled and the idle
 * clip loops, and each continue call then advances the sequence based on the camera's current
 * clip.
 */
using System;
using System.Collections.Generic;
using Game.Components.Graphics.MenuRoom;
using Game.Data;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.VSS;
using Component = Ixtarex.Engine.Component;
using GameObject = Ixtarex.Engine.GameObject;

namespace UserInterface.Menus.EventMenu
{
    public class ToolboxOpeningManager: ContainerControl, IFastAccess
    {
        public enum ToolboxType
        {
            MetalBox,
            PlasticBox
        }
        
        public delegate void OnOpen();
        
        public delegate void OnComplete();
        
        public OnOpen onOpen;
        public OnComplete onComplete;

        private enum ToolboxClip
        {
            Appear,
            Idle,
            Open
        }

        /// <summary>
        /// Overlay built in OnAddedToStage; stays null if the template is not a ToolboxOpening, and
        /// StartAnimation then returns early.
        /// </summary>
        private ToolboxOpening _toolboxOpening;

        private MenuRoomComponent _toolboxMenuRoom;
        private AudioGlobalActorComponent _audioGlobalComponent;
        /// <summary>
        /// Camera, box and VFX animators are only found in ToolboxLoaded and stay null until then;
        /// ContinueToolboxOpening does nothing while the camera binder is null.
        /// </summary>
        private AnimationBinderComponent _cameraAnimationBinder;
        private AnimatedLoaderComponent _toolboxAnimatedLoader;
        private EmbeddedAnimatorComponent _toolboxVfxAnimation;

        /// <summary>
        /// PlasticBox shifts binder clip indices by 3 but embedded animator indices by only 1.
        /// </summary>
        private ToolboxType _toolboxType;

        /// <summary>
        /// Kept so the parameterless StartAnimation can replay the last rewards set by SetRewards.
        /// </summary>
        private List<ITokenTableEntry> _rewards = new List<ITokenTableEntry>();

        public ToolboxOpeningManager(ToolboxType toolboxType)
        {
            _toolboxType = toolboxType;
            
            // Lookups are deferred to stage entry because they go through Stage and its World.
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            _toolboxOpening = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/toolbox_opening.ui") as ToolboxOpening;
            if (_toolboxOpening != null)
            {
                AddChild(_toolboxOpening);
                // Kept hidden until StartAnimation and non-interactive until the camera's appear
                // clip ends.
                _toolboxOpening.Visible = false;

                _toolboxOpening.onContinue += OnContinueToolboxOpening;

                _toolboxOpening.SetInteractable(false, false);
            }

            // The racing room path is tried first; the plain menu room path is only a fallback
            // when that lookup yields null.
            Component menuRoomComponent = Stage?.World.Root.FindComponent("/raceRelated/MenuRacingRoom:EventUpgradeToolsRoom");
            
            if (menuRoomComponent == null)
            {
                menuRoomComponent = Stage?.World.Root.FindComponent("/MenuRoom:EventUpgradeToolsRoom");
            }
            
            _toolboxMenuRoom = menuRoomComponent as MenuRoomComponent;
            _audioGlobalComponent = Stage?.World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (_toolboxOpening != null)
                _toolboxOpening.onContinue -= OnContinueToolboxOpening;

            // Only the camera handler is removed here; the loader handler removes itself in
            // ToolboxLoaded.
            if (_cameraAnimationBinder != null)
                _cameraAnimationBinder.EventHandlers -= cameraAnimationBinder_EventHandlers;
        }

        /// <summary>
        /// Copies each entry into a new DataTokenTableEntry holding only the token ID and amount,
        /// then initialises the overlay with a count of 1; it needs OnAddedToStage to have run
        /// first, because _toolboxOpening is used without a null check.
        /// </summary>
        public void SetRewards(ITokenTable scaledRewards)
        {
            List<ITokenTableEntry> rewards = new List<ITokenTableEntry>();

            foreach (ITokenTableEntry rewardToken in scaledRewards)
            {
                DataTokenTableEntry rewardEntry = new DataTokenTableEntry();
                rewardEntry.TokenID = new Game.Data.Cells.TokenCell(rewardToken.Token.ID);
                rewardEntry.Amount = rewardToken.Amount;
                
                rewards.Add(rewardEntry);
            }
            
            _rewards = rewards;
            _toolboxOpening.Init(rewards, 1);
        }

        public void StartAnimation()
        {
            StartAnimation(_rewards, 1);
        }
        
        public void StartAnimation(List<ITokenTableEntry> rewards, int toolboxCount)
        {
            // A count of 0 skips the whole sequence; any other count, negative included, proceeds.
            if(_toolboxOpening == null || toolboxCount == 0) return;
            
            _toolboxOpening.Init(rewards, toolboxCount);
            _toolboxOpening.MouseEnabled = false;
            _toolboxOpening.Visible = true;
            
            _audioGlobalComponent?.StartAction("Play_Events_Chest_Land");
            
            //new item appears in menu (when toolboxMenuRoom is loaded  -> ToolboxLoaded) 
            VisualLoaderComponent loaderComponent = _toolboxMenuRoom.GetLoaderByName(VisualLoaderDefinitions.BossUILoader) ?? _toolboxMenuRoom.GetLoaderByName(VisualLoaderDefinitions.LoaderOne);

            if (loaderComponent != null)
            {
                loaderComponent.OnGameObjectLoaded += ToolboxLoaded;
            }
            
            _toolboxMenuRoom.ShowMenuRoom(null, "", true);
        }

        private void ToolboxLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            if (e.LoadedObject.Loader != null)
            {
                // Detaching right away means each StartAnimation triggers one ToolboxLoaded.
                e.LoadedObject.Loader.OnGameObjectLoaded -= ToolboxLoaded;
            }
            
            _cameraAnimationBinder = _toolboxMenuRoom.GameObject.FindObject(_toolboxMenuRoom.PathAnimatedCameraGo)?.GetComponent<AnimationBinderComponent>();
            _toolboxAnimatedLoader = e.LoadedObject.Loader as AnimatedLoaderComponent;
            // The metal VFX child is looked up first and the plastic one only if it is absent, so
            // either box model provides its effect.
            GameObject childByName = e.LoadedObject.GameObject.GetChildByName("UI_metal_box_VFX_00", false) ?? e.LoadedObject.GameObject.GetChildByName("UI_plastic_box_VFX_00", false);
            _toolboxVfxAnimation = childByName?.GetComponent<EmbeddedAnimatorComponent>();
          
            //setting evenHandlers to camera's animationBinderComponent
            _cameraAnimationBinder.EventHandlers += cameraAnimationBinder_EventHandlers;

            //making the toolbox appear and finish start animation
            PlayToolboxClip(ToolboxClip.Appear);
        }

        private void cameraAnimationBinder_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // The first clipEnd marks the end of the appear clip, so the handler detaches
                // itself; later idle loops would otherwise keep re-enabling input and restarting
                // idle.
                _cameraAnimationBinder.EventHandlers -= cameraAnimationBinder_EventHandlers;
                
                _toolboxOpening.SetInteractable(true, false);

                PlayToolboxClip(ToolboxClip.Idle, true);
            }
        }
        
        /// <summary>
        /// Clip enum values 0, 1, 2 are used as base indices; for example, Open (2) becomes index 5
        /// on plastic-box binders but 3 on the plastic VFX animator. Only the camera receives the
        /// callback and delay, so the callback fires once.
        /// </summary>
        private void PlayToolboxClip(ToolboxClip clip, bool loop = false, Action callback = null, float delay = 0f)
        {
            //metal box is the basic clip (0, 1, 2 has Appear, Idle, Open and plastic box the others 3, 4, 5)
            int basicClipIndex = (int) clip;
            PlayToolboxClip(_cameraAnimationBinder, basicClipIndex, loop, callback, delay);
            PlayToolboxClip(_toolboxAnimatedLoader?.AnimationBinderComponent, basicClipIndex, loop);
            PlayToolboxClip(_toolboxVfxAnimation, basicClipIndex, loop);
        }
        
        private void PlayToolboxClip(AnimationBinderComponent animationBinderComponent, int clipIndex, bool loop = false, Action callback = null, float delay = 0f)
        {
            if (animationBinderComponent == null) return;

            if (_toolboxType == ToolboxType.PlasticBox)
                clipIndex += 3;
            
            animationBinderComponent.CurrentClip = clipIndex;
            animationBinderComponent.Loop = loop;
            animationBinderComponent.TimeScale = 1;

            if (callback != null)
            {
                // The callback fires after the clip length plus the delay, so the -600 passed for
                // Open schedules it 600 units before the open clip ends.
                Tween.DelayedCall(animationBinderComponent.CurrentClipLength + delay, (_) => callback(), null);
            }
        }
        
        private void PlayToolboxClip(EmbeddedAnimatorComponent animationBinderComponent, int clipIndex, bool loop = false, Action callback = null, float delay = 0f)
        {
            if (animationBinderComponent == null) return;

            if (_toolboxType == ToolboxType.PlasticBox)
                clipIndex++;
            
            animationBinderComponent.CurrentClip = clipIndex;
            animationBinderComponent.Loop = loop;
            animationBinderComponent.TimeScale = 1;

            if (callback != null)
            {
                Tween.DelayedCall(animationBinderComponent.CurrentClipLength + delay, (_) => callback(), null);
            }
        }

        public void HideRoom()
        {
            // Needs the menu room found on stage entry, as StartAnimation does.
            _toolboxMenuRoom.Hide();
        }

        private void OnContinueToolboxOpening(object sender, TouchEventArgs touchEvent)
        {
            ContinueToolboxOpening();
        }
        
        public void ContinueToolboxOpening()
        {
            if (_cameraAnimationBinder == null)
                return;
            
            // Modulo 3 folds plastic-box indices 3, 4, 5 back onto Appear, Idle, Open; for
            // example, camera clip 4 gives 4 % 3 = 1, which is Idle.
            switch ((ToolboxClip)(_cameraAnimationBinder.CurrentClip % 3))
            {
                case ToolboxClip.Appear:

                    // Continue calls during the appear clip are ignored.
                    break;
                case ToolboxClip.Idle:
                    _audioGlobalComponent?.StartAction("Play_Events_Chest_Unlock");
                    // Input is disabled and the container hidden before the open clip starts, so a
                    // second call cannot restart the opening while it plays.
                    _toolboxOpening.SetInteractable(false, false);
                    _toolboxOpening.HideToolboxContainer();
                    
                    PlayToolboxClip(ToolboxClip.Open, false, () =>
                    {
                        onOpen?.Invoke();
                        _toolboxOpening.AnimateShowRewards();
                    }, -600f);
                                       

                    break;
                // A tap after the box has opened ends the sequence and drops its rewards, so the
                // next opening does not show them again.
                case ToolboxClip.Open:
                    _rewards = new List<ITokenTableEntry>();
                    onComplete?.Invoke();
                    break;
            }   
        }
    }
}
