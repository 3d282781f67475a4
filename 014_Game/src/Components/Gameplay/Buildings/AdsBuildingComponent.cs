/*
 * Drives the ad truck building's animation and its ads-available bubble from the ad system's truck
 * availability. Once GameAdsComponent loads, the component subscribes to its availability, error
 * and ad events, checks the player's level to see whether the feature is unlocked, and plays
 * either the idle or the non-operational clip. Later availability changes move the truck through
 * return, idle, deliver or non-operational clips without cutting a clip short. TimeToSwitchAnim
 * holds when the current clip ends, and a change that arrives before then is replayed afterwards
 * by DelayAnimationChange. LastAdsAvailabilityStatus records the availability the shown animation
 * reflects, so each change is compared against what is on screen.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Util;
using System;
using System.ComponentModel;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using static EngineOnline.Engine.AdsComponent;
using Game;

namespace Game.Components.Gameplay.Buildings
{
    /// <summary>
    /// This component is in charge of handling the Ad building. Deliver Truck when there are Ads
    /// </summary>
    [Ixtarex.Engine.Component("Building/AdsBuildingComponent")]
    [Ixtarex.Sequences.ScriptableAttribute]
    public class AdsBuildingComponent : MenuComponent
    {
        /// <summary>
        /// RaiseLoad is called on this loader at the end of OnPostStart, after the first _InitClip
        /// has run.
        /// </summary>
        public static SafeLoader<AdsBuildingComponent> SafeLoader { get; } = new SafeLoader<AdsBuildingComponent>();

        [Browsable(true)]
        [Category("102.Ads truck Anim")]
        public string IdleClip { get; set; }

        [Browsable(true)]
        [Category("102.Ads truck Anim")]
        public string DeliverClip { get; set; }

        [Browsable(true)]
        [Category("102.Ads truck Anim")]
        public string ReturnClip { get; set; }

        [Browsable(true)]
        [Category("102.Ads truck Anim")]
        public string NonOperationalClip { get; set; }

        

        /// <summary>
        /// End time of the clip most recently started here; availability changes that arrive before
        /// this time are deferred instead of interrupting the clip.
        /// </summary>
        DateTime TimeToSwitchAnim;

        public AdsBuildingComponent() : this(Game.Data.Building.EType.Atomic)
        {

        }

        /// <summary>
        /// Availability that the currently shown animation reflects; compared with HasAdsAvailable
        /// to pick a transition, so false then true plays ReturnClip and true then false plays
        /// DeliverClip.
        /// </summary>
        bool LastAdsAvailabilityStatus { get; set; } = false;
        
        /// <summary>
        /// Latest availability reported for the ads truck, set by _InitClip and
        /// OnAvailabilityChangedTrigger and read by RequiresBubble.
        /// </summary>
        public bool HasAdsAvailable { get; set; } = false;

        GameAdsComponent _gameAdsComponent;

        /// <summary>
        /// True only when the player's level reaches the ads building's unlock level; while false,
        /// availability changes, delayed switches and bubble updates are all ignored, and
        /// RequiresBubble returns false.
        /// </summary>
        bool canShowAds = false;

        public AdsBuildingComponent(Data.Building.EType type) : base(type)
        {

        }

        protected override void OnCreate()
        {
            base.OnCreate();

            if (MainLoop.IsEditor)
            {
                Enabled = false;
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // If this callback has not run yet, the _InitClip below runs with no ads component, so
            // availability reads false and the non-operational clip shows until the callback calls
            // _InitClip again with real data.
            GameAdsComponent.SafeLoader.OnClientLoad((ads) =>
            {
                _gameAdsComponent = ads;
                _gameAdsComponent.TruckAvailabilityChangeEvent += OnAvailabilityChanged;
                _gameAdsComponent.raiseErrorClientOnly += _invokeAdError;
                _gameAdsComponent.raiseError += _invokeAdError;
                _gameAdsComponent.AdsEvent += OnAdsEvent;

                // The unlock level comes from the building table row with ID menu_video_ads, and a
                // missing row or player falls back to 0; unlock level 5 with player level 3 gives
                // canShowAds false, while a missing row makes it true for any level.
                int adlevel = Game.Data.Buildings.Table.Where(t => t.ID == "menu_video_ads").FirstOrDefault()?.UnlockLevel ?? 0;
                int playerLevel = GameDll.World.GetPlayer()?.Level ?? 0;

                canShowAds = playerLevel >= adlevel;

                _InitClip();
            });
            _InitClip();
            SafeLoader.RaiseLoad(this);
        }

        public override void OnStop()
        {
            // Null when the ads component never loaded, leaving nothing to unsubscribe.
            if (_gameAdsComponent != null)
            {
                _gameAdsComponent.TruckAvailabilityChangeEvent -= OnAvailabilityChanged;
                _gameAdsComponent.raiseErrorClientOnly -= _invokeAdError;
                _gameAdsComponent.raiseError -= _invokeAdError;
                _gameAdsComponent.AdsEvent -= OnAdsEvent;
            }

            base.OnStop();
        }

        void _InitClip()
        {
            // Falls back to false while the ads component is not loaded.
            HasAdsAvailable = _gameAdsComponent?.AdAvailable(GameAdsComponent.AdUse.AdsTruck) ?? false;
            
            // The idle clip needs both availability and the level unlock; in every other case the
            // truck shows as non-operational.
            if (HasAdsAvailable && canShowAds)
            {
                PlayAnimClip(IdleClip, false, 1.0f, 0f);
                
                TimeToSwitchAnim = GetAnimEndTime();
               
            }
            else
            {
                PlayAnimClip(NonOperationalClip, false, 0, 0f);
                
                TimeToSwitchAnim = GetAnimEndTime();
            }
                
            // Syncs the on-screen state so the next availability change is compared against this
            // clip.
            LastAdsAvailabilityStatus = HasAdsAvailable;
            _setBubbleEvent();
        }

        /// <summary>
        /// Hooks clip-end notifications from both the animation binder and the cinematic component
        /// into DoBubbleUpdate; either reference may be null and is then skipped.
        /// </summary>
        void _setBubbleEvent()
        {

            AnimationBinderComponent animReference = Animation;
            CinematicComponent cinematicReference = Cinematic;

            if(animReference != null)
            {
                // Removed first, so that _InitClip, which also runs when the ads component loads,
                // leaves one handler each.
                animReference.EventHandlers -= BubbleUpdateEvent;
                animReference.EventHandlers += BubbleUpdateEvent;
                
            }

            if(cinematicReference != null)
            {
                cinematicReference.OnClipEnded -= DoBubbleUpdate;
                cinematicReference.OnClipEnded += DoBubbleUpdate;
               
            }
        }
    
        /// <summary>
        /// Client-only and general ad errors are both re-raised as this building's game error.
        /// </summary>
        void _invokeAdError(object sender, Game.Utils.GameError error)
        {
            RaiseGameError(error);
        }
    

        void BubbleUpdateEvent(object sender, AnimatorEventArgs e)
        {
            // Only the clipEnd animator event leads to a bubble update; other animator events are
            // ignored.
            if (e.Name == "clipEnd")
            {
                DoBubbleUpdate();
            }
        }

        void DoBubbleUpdate()
        {
            if (!canShowAds) return;
            // Only the end of ReturnClip refreshes the AdsAvailable bubble; ends of other clips
            // change nothing.
            if (LastClipPlayed == ReturnClip)
            {
                UpdateBubble(BuildingComponent.EBubbleType.AdsAvailable, false);
            }
        }

        /// <summary>
        /// Deferred form of the transition in OnAvailabilityChangedTrigger; it reads
        /// HasAdsAvailable after the wait, so a change made during the wait is the one acted on.
        /// </summary>
        async Task DelayAnimationChange()
        {          
            if (!canShowAds) return;

            // Waits the time left until TimeToSwitchAnim; a clip ending 1.5 s from now gives 1500
            // ms.
            await Task.Delay((int)(TimeToSwitchAnim - DateTime.Now).TotalMilliseconds);

            if (HasAdsAvailable)
            {
                
                if(!LastAdsAvailabilityStatus)
                {
                    PlayAnimClip(ReturnClip, false, 1.0f, 0);
                    
                    TimeToSwitchAnim = GetAnimEndTime();
                    
                }
                
                else
                {
                    PlayAnimClip(IdleClip, false, 1.0f);
                }

            }
            else
            {
                
                if(LastAdsAvailabilityStatus)
                {
                    PlayAnimClip(DeliverClip, false, 1.0f);
                    
                    TimeToSwitchAnim = GetAnimEndTime();
                    
                }
                
                else
                {
                    PlayAnimClip(NonOperationalClip, false, 0, 0f);
                }

            }
            LastAdsAvailabilityStatus = HasAdsAvailable;
        }

        /// <summary>
        /// update ads truck animation on "AdAreAvailable" status change
        /// truck returns
        /// truck gets off
        /// </summary>
        void OnAvailabilityChangedTrigger(bool status, bool force = false)
        {
            if (!canShowAds) return;
            // With the ads component loaded, a locked HUD blocks the update even when forced.
            // Without it the null falls through to !force, so only a forced call, as OnAdsEvent
            // makes on a claim, gets through.
            if (_gameAdsComponent?.GetHudIsLocked() ?? !force) return;
            // Stored before any clip decision so a deferred DelayAnimationChange reads the newest
            // value.
            HasAdsAvailable = status;
                       
            if (HasAdsAvailable)
            {
                // False to true: the truck returns with ReturnClip, at once if the current clip
                // has ended and otherwise later through DelayAnimationChange;
                // LastAdsAvailabilityStatus stays false in the deferred case so the delayed call
                // still sees a transition.
                if(!LastAdsAvailabilityStatus)
                {
                    if (DateTime.Now >= TimeToSwitchAnim)
                    {
                        
                        PlayAnimClip(ReturnClip, false, 1.0f, 0);
                        
                        TimeToSwitchAnim = GetAnimEndTime();
                        
                        LastAdsAvailabilityStatus = HasAdsAvailable;
                    }
                    
                    else
                    {
                        MoreAsync.FireAndForgetTask(DelayAnimationChange());
                    }
                    
                }
                
                else
                {
                    if(DateTime.Now >= TimeToSwitchAnim)//if animation has ended, we can set it again
                    {
                        // Still available: the idle clip restarts only after the previous clip
                        // ends, and nothing is scheduled if it has not ended.
                        PlayAnimClip(IdleClip, false, 1.0f);
                        
                        LastAdsAvailabilityStatus = HasAdsAvailable;
                        
                        UpdateBubble(EBubbleType.AdsAvailable);
                    }

                }

            }
            else
            {
                // True to false: the truck leaves with DeliverClip, and the bubble is refreshed at
                // once in both the immediate and the deferred path, so RequiresBubble already
                // reports false before the clip plays.
                if(LastAdsAvailabilityStatus)
                {
                    if (DateTime.Now >= TimeToSwitchAnim)
                    {
                        PlayAnimClip(DeliverClip, false, 1.0f);
                        
                        TimeToSwitchAnim = GetAnimEndTime();
                        
                        LastAdsAvailabilityStatus = HasAdsAvailable;
                        
                        UpdateBubble(EBubbleType.AdsAvailable);
                    }
                    
                    else
                    {
                        UpdateBubble(EBubbleType.AdsAvailable);
                        MoreAsync.FireAndForgetTask(DelayAnimationChange());
                    }

                }
                else
                {
                    // Still unavailable: the non-operational clip is replayed only once the
                    // current clip has ended.
                    if(DateTime.Now >= TimeToSwitchAnim)
                    {
                        PlayAnimClip(NonOperationalClip, false, 0, 0f);

                        LastAdsAvailabilityStatus = HasAdsAvailable;
                        
                        UpdateBubble(EBubbleType.AdsAvailable);
                    }
                    
                }

            }
            
            
            
        }


        void OnAvailabilityChanged(object sender, bool status)
        {
            OnAvailabilityChangedTrigger(status);
        }

        void OnAdsEvent(object sender, AdEvent adsEvent)
        {
            switch (adsEvent)
            {
                // A claimed ad is handled with force set, re-reading availability from the ads
                // component rather than from the event.
                case AdEvent.onClaimed:
                    OnAvailabilityChangedTrigger(_gameAdsComponent?.AdAvailable(GameAdsComponent.AdUse.AdsTruck) ?? false, true);
                    break;
            }

        }

        /// <summary>
        /// The AdsAvailable bubble is the only type ever requested, and only while the feature is
        /// unlocked and ads are available.
        /// </summary>
        protected override bool RequiresBubble(BuildingComponent.EBubbleType type)
        {
            if(type == EBubbleType.AdsAvailable && canShowAds)
            {
                return HasAdsAvailable;
            }
            
            else
            {
                return false;
            }
        }
    }
}
