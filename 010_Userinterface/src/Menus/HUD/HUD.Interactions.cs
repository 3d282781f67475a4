/*
 * Routes taps, long clicks and drags on world objects into menus on the HUD's menu stack, and
 * keeps tutorial building events and the camera's focus in step with them. OnGameplayInteraction
 * stores the touched object in the shared `selected` field, then picks a menu by interaction type
 * and, for custom menus, by menu ID. Interaction types it does not handle fall through to
 * OnDelayElapsed, which InteractableSelectedMenu also calls; it reads `selected` and either skips
 * a time-skip stage or opens the building menus. The remaining handlers forward some stage touch
 * moves and switch camera focus as popups show and close.
 */
using Game;
using Game.Data;
using EngineOnline.Engine;
using Game.Components;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Legal;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Tutorial;
using Game.Tutorial.Menu;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Bridges;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Menus.Achievements;
using UserInterface.Menus.Ads;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.ClanCompetition;
using UserInterface.Menus.Debug;
using UserInterface.Menus.EmpireBrand;
using UserInterface.Menus.EmpireName;
using UserInterface.Menus.FuelDepot;
using UserInterface.Menus.Inventory;
using UserInterface.Menus.Leaderboards;
using UserInterface.Menus.LoginBonus;
using UserInterface.Menus.Market;
using UserInterface.Menus.Orders;
using UserInterface.Menus.Orders.Boat;
using UserInterface.Menus.Orders.Truck;
using UserInterface.Menus.Racing;
using UserInterface.Menus.Social;
using UserInterface.Menus.SpecialEvents;
using UserInterface.Popups;
using System;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Menus.Garage;

namespace UserInterface.Menus.HUD
{
	// __________________________________________________
	//              CLASS
	// __________________________________________________
	internal partial class HUD : TycoonHUDBase, Ixtarex.Aspects.IFastAccess
	{
	    /// <summary>
	    /// `bcmp` is the same component cast to BuildingComponent, or null when it is not one; the
	    /// custom menu cases pass it on to menus unchanged.
	    /// </summary>
	    private void OnGameplayInteraction(InteractableComponent icmp, InteractableComponent.Args iargs)
	    {
		    // No interaction is handled while ground painting is the top menu or a load is
		    // pending, so neither is interrupted by a new menu.
		    if (this.MenuStack.Top is Menus.GroundPainting.GroundPaintingMenu ||
		        IsGoingToLoad == true)
		    {
			    return;
		    }
		    // Set before the switch, because the default branch reaches OnDelayElapsed, which
		    // works only from this field.
		    this.selected = icmp.GameObject;
		    var bcmp = icmp as BuildingComponent;

		    switch (iargs.Type) 
		    {
			    case InteractableComponent.EInteractionType.CustomMenu:
			    {
				    // A blank or whitespace MenuID does nothing at all, not even closing open
				    // menus.
				    if (!string.IsNullOrWhiteSpace(iargs.MenuID)) 
				    {
					    // Closes every menu above the HUD so the new menu sits directly on it;
					    // this happens even when the ID matches no case, so an unknown ID still
					    // closes open menus.
					    this.MenuStack.PopAllAbove(typeof(HUD));

					    switch (iargs.MenuID) 
					    {

						    //building menu
						    case "menu_event_faceoff_shop":
							    // Records an analytics event carrying player progress before the
							    // fuel depot menu opens.
							    GameExt.Record(
								    GameExt.AddPlayerProgress(new GameEvent("uiInteraction"),
										    this.Stage.World.GetPlayerProfile())
									    .AddParam(
										    "UIAction",
										    "fuelDepotOpenedFromBuilding")
									    .AddParam("UIName",
										    "fuelDepot")
									    .AddParam("UILocation",
										    "mainView")
									    .AddParam("UIType",
										    "popUp"));
							    this.MenuStack.Push(typeof(FuelDepotMenu), bcmp);
							    break;

						    case "menu_blueprint_shop":
							    this.MenuStack.Push(typeof(Menus.BlueprintShop.BlueprintShopMenu), bcmp);
							    break;
						    case "menu_bodyshop_building":
							    this.MenuStack.Push(typeof(Menus.BodyShop.BodyShopMenu));
							    break;
						    case "menu_racing_trial":
						        this.MenuStack.Push(typeof(Menus.Racing.TrialsMenu.TrialsClassSelection));
						        break;
						    case "menu_car_center":
							    this.MenuStack.Push(typeof(Menus.CarCenter.CarCenterV2));
							    break;
						    case "menu_racing_career":

						        var rpc = RacingProgression.SafeLoader.Client;
						        
						        var arg = new RaceCareerMenuArgs();
						        var chapterCompletedRewardsChaptersList = new CareerMenu.RaceCareerChapterMenuArg();
								// Only series chapters with a completion reward are considered;
								// the first one's campaign becomes the career campaign.
								var chapterRewardClaimable = RaceChapters.Table
									.Where(rc => rc.Type == ChapterType.Series && rc.CompletitionRewardVal != null)
									.ToList();
								if (chapterRewardClaimable.Count != 0)
								{
									arg.RaceCampaign = chapterRewardClaimable[0].campaign;
								}

								// E.g. with three listed chapters where only the second reports
								// Available, both argument objects end up holding just that
								// chapter and their claim flags turn true; with none available the
								// lists stay empty and the flags false.
								for (int i = 0; i < chapterRewardClaimable.Count; i++)
								{
									RaceChapter chapter = chapterRewardClaimable[i];
									RacingProgression.MilestoneData.MilestoneState chapterCompleted =
										rpc.IsCompletitionRewardReadyToCLaim(chapter);
									if (chapterCompleted == RacingProgression.MilestoneData.MilestoneState.Available)
									{
										arg.ChapterRewardClaimable = true;
										arg.Chapters.Add(chapter);
										chapterCompletedRewardsChaptersList.Chapters.Add(chapter);
										chapterCompletedRewardsChaptersList.HasCompleteRewards = true;
									}
								}
						        // The debug flag selects the older career menu, opened at the last
						        // unlocked race of the last unlocked chapter in the campaign.
						        if (Debug.Menus.Activate_old_Career)
							    {
							        // this is the way to push the RaceCareerMenu,
							        // you need to set 'RaceIndex', 'RaceChapter', 'RaceCampaign' values to the fields in arg
							        var chapterIndex = rpc.GetLastChapterIndexUnlocked(arg.RaceCampaign);
							        var currentRace = rpc.GetLastRaceIndexUnlocked(arg.RaceCampaign.ChaptersList[chapterIndex].Id);
							        arg.RaceIndex = currentRace;
							        arg.RaceChapter = arg.RaceCampaign.ChaptersList[chapterIndex];
								    this.MenuStack.Push(typeof(RaceCareerMenu), arg);
							    }
							    else
							    {
								    // The chapter menu receives only the claimable-reward list,
								    // which may be empty.
								    this.MenuStack.Push(typeof(CareerMenu.RaceCareerChapterMenu), chapterCompletedRewardsChaptersList);
							    }
							    break;
						    case "menu_collections":
							    this.MenuStack.Push(typeof(Menus.CarCenter.CarCenterV2));
							    break;
						    case "menu_video_ads":
							    this.MenuStack.Push(typeof(AdsMenu));
							    break;

						    case "menu_race_crew":
							    this.MenuStack.Push(typeof(ClansMenu));
							    break;
						    case "menu_crew_competition":
							    this.MenuStack.Push(typeof(ClanCompetitionMenu));
							    break;
						    case "menu_magazine":
							    this.MenuStack.Push(typeof(Menus.Newspaper.NewspaperMenu));

							    break;

						    case "menu_trading":
							    this.MenuStack.Push(typeof(MarketMenu), icmp);
							    break;

						    case "atomic_orders":
								// Garage components get the garage menu and every other
								// interactable the truck order menu; `as OrderComponent` passes
								// null when the component is not an order component.
								if (icmp is Game.Components.Gameplay.Buildings.Orders.GarageComponent)
								{
									this.MenuStack.Push(typeof(GarageMenu), icmp as OrderComponent);
								}
								else
								{
									this.MenuStack.Push(typeof(TruckOrderMenu), icmp as OrderComponent);
								}
							    break;

						    case "timedmodular_boat_orders":
							    this.MenuStack.Push(typeof(BoatOrderMenu), icmp as OrderComponent);
							    break;

						    // Both storage IDs open the same inventory menu for the storage
						    // component.
						    case "storage_rawmaterial_storage":
						    case "storage_products_storage":
							    this.MenuStack.Push(typeof(InventoryMenu), icmp as StorageComponent);
							    break;

						    case "menu_achievement":
							    this.MenuStack.Push(typeof(AchievementsMenu), icmp.PlayerProgression);
							    break;

						    case "event_manager":
							    var eventManager = this._eventManager?.ActiveEvent;
							    // The rewards menu opens only when an event is active, its end
							    // date has passed by server time and rewards are still pending;
							    // otherwise nothing is pushed.
							    if (eventManager != null && ServerTime.Now > eventManager.Data.EndDate && eventManager.RewardsPending)
									    this.MenuStack.Push(
										    typeof(CollectLeagueRewardsMenu),
										    eventManager);
							    break;

						    case "menu_event":
								// The event menu opens only when an active event exists and is not
								// in progress.
								if (this._eventManager?.ActiveEvent != null &&
								    this._eventManager?.ActiveEvent.State !=
								    EventComponent.EEventState.InProgress)
									this.MenuStack.Push(typeof(EventMenu.EventMenu));
								break;

						    case "menu_goals":
							    // The direct cast, unlike `as`, throws when the interactable is
							    // not a BuildingComponent, so this ID needs a building.
							    var menuParams = new ResearchCenter.MenuParams()
							    {
								    building = (BuildingComponent) icmp
							    };
							    this.MenuStack.Push(
								    typeof(ResearchCenter.ResearchCenterMenu),
								    menuParams);
							    break;
							
						    case "menu_trophy_leaderboard":
							    var leaderboardParams = new LeaderboardMenuParams();
							    // The trophy leaderboard ID comes from the player profile, and the
							    // menu is told it was opened from a special event.
							    leaderboardParams.leaderboardId = GameDll.World.GetPlayerProfile().TROPHY_LEADERBOARD_ID;
							    leaderboardParams.origin = LeaderboardOrigin.SpecialEvent; 
							    this.MenuStack.Push(
								    typeof(LeaderboardMenu),
								    leaderboardParams);
							    break;

						    case "menu_calendar":
							    this.MenuStack.Push(typeof(CalendarMenu));
							    break;

						    case "menu_unlock_car_center":
							    this.MenuStack.Push(typeof(AutoMakerHubMenu));
							    break;

						    case "menu_tycoon_name":
							    // The naming menu is skipped when the legal manager forbids
							    // personal information.
							    if (Stage.World.GetGlobalComponent<LegalManagerComponent>().IsForbiddenPersonalInfomation() == false)
							    {
								    this.MenuStack.Push(typeof(NameYourEmpireMenu));
							    }
							    break;

						    case "menu_tycoon_brand_logo":
							    this.MenuStack.Push(typeof(CreateEmpireLogoMenu));
							    break;

						    case "menu_login_bonus":
							    this.MenuStack.Push(typeof(LoginBonusMenu));
							    break;

						    case "menu_clans":
                                // With this local flag set to true, the case raises the
                                // maintenance game error; a null world skips even that.
                                bool maintenanceOnClan = true;
							    if (maintenanceOnClan == true)
							    {
									GameDll.World?.GetGlobalComponent<GameComponent>().RaiseGameError(SimpleCompleteGameError.MaintenanceFeature);
							    }
							    else
							    {
									this.MenuStack.Push(typeof(ClansMenu));
							    }
							    break;
					    }

						// After any case, the top bar's back button follows the new top menu's
						// EnableBackButton; a top that is not a MenuBase leaves it unchanged.
						if (this.MenuStack.Top is MenuBase menu) _playerTopBar.ToggleBackButton(menu.EnableBackButton);
				    }
					
				    break;
			    } 

			    case InteractableComponent.EInteractionType.LongClick:
			    case InteractableComponent.EInteractionType.ActionList:
			    {
				    this.MenuStack.PopAllAbove(typeof(HUD));

				    if (bcmp.IsOperational) 
				    {
						// "assembly_units" buildings get the 3D recipe selector; other operational
						// buildings get a freshly created RecipeSelector instance.
						if (bcmp.Data.MenuTypeID == "assembly_units")
				        {
							this.MenuStack.Push(typeof(RecipeSelector3d), bcmp);
				        }
				        else
				        {
						    this.MenuStack.Push((Menu)DisplayObject.Create<RecipeSelector>(), bcmp);
						}
				    } 
				    else
				    {
					    // Buildings not yet operational show their build progress instead.
					    this.MenuStack.Push(typeof(BuildingProgress), bcmp);
				    }

				    // Tutorial building 
				    var ev = TycoonHUDBase.BuildingEvents(icmp.GameObject);
				    // For tutorial buildings the menu is reported shown and the event marked
				    // opened; this branch always resets Collected, unlike the drag branch below.
				    if (ev != null)
				    {
					    Interactions?.StateChanged(MenusTypes.buildingMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Shown);
					    ev.Opened = true;
					    ev.Collected = false;
				    }

				    break;
			    }

			    case InteractableComponent.EInteractionType.LongClickHold:
			    case InteractableComponent.EInteractionType.DraggableActionList:
			    {
				    this.MenuStack.PopAllAbove(typeof(HUD));

				    // Non-interactive buildings open nothing here, though open menus were already
				    // closed.
				    if (bcmp.IsInteractive) 
				    {
					    if (bcmp.IsOperational) 
					    {
						    this.MenuStack.Push((Menu)DisplayObject.Create<RecipeSelector>(), bcmp);
					    } 
					    else
					    {
						    this.MenuStack.Push(typeof(BuildingProgress), bcmp);
					    }

					    // Tutorial building 
					    var ev = TycoonHUDBase.BuildingEvents(this.selected);
					    var c = bcmp as ProductionComponent;
					    if (ev != null)
					    {
						    Interactions?.StateChanged(MenusTypes.buildingMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Shown);
						    ev.Opened = true;
						    // Collected is reset only when the production building has items
						    // waiting for pickup.
						    if (c != null && c.PickupQueue.Count() > 0)
						    {
							    ev.Collected = false;
						    }
					    }
				    }

				    break;
			    }
			    default:
				    // Other interaction types go straight to the delayed-selection path using the
				    // object stored above.
				    OnDelayElapsed(this, EventArgs.Empty);
				    break;
		    }
        }

		/// <summary>
		/// Shows a message through the debug display hooks, with white, 3000 and no object as
		/// defaults; when the hooks are missing it logs a warning and shows nothing.
		/// </summary>
		public void ShowTimedMessage(string message, uint color = 0x00FFFFFF, int duration = 3000, Ixtarex.Engine.GameObject go = null)
		{
			Ixtarex.Log.WarningWhen(DebugDisplayUtils.Hooks == null, "DebugDisplayUtils.Hooks not instanciated !");
			DebugDisplayUtils.Hooks?.showTimedMessage(message, color, duration, go);
		}

        /// <summary>
        /// Stores the interactable's object and runs the selection path at once.
        /// </summary>
        public void InteractableSelectedMenu(InteractableComponent b, float delay)
        {
            this.selected = b.GameObject;

            OnDelayElapsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing without a selection; only production and order buildings go further, and
        /// storage or other buildings open nothing.
        /// </summary>
        void OnDelayElapsed(object sender, EventArgs args)
        {
            if (this.selected == null)
                return;

            var viewport_size = this.Stage.GlobalViewportSize;
            var local_pos = this.Stage.World.MainCamera.WorldToScreen(this.selected.WorldPosition, viewport_size);
            local_pos.X /= this.AbsoluteScale.X;
            local_pos.Y /= this.AbsoluteScale.Y;

            var bcmp = this.selected.GetBuilding();

            var pcmp = bcmp as ProductionComponent;
            var ocmp = bcmp as OrderComponent;
            var scmp = bcmp as StorageComponent;
            

            if (pcmp != null || ocmp != null)
            {
                //Skip the "Generic" building instant advancement option
                var adv_type = BuildingStage.EAdvanceType.TimeSkip;
                // The advance type comes from the production stage when there is one, else from
                // the order stage.
                if (pcmp != null)
                {
                    adv_type = pcmp.Stage.AdvanceType;
                }
                else
                {
                    adv_type = ocmp.Stage.AdvanceType;
                }
                switch (adv_type)
                {
                    case BuildingStage.EAdvanceType.TimeSkip:
                        // Time-skip stages are advanced directly and no menu opens.
                        bcmp.SkipStage(true);
                        break;

                    default:
                        // Other advance types open the same menus as the action list, but the
                        // recipe selector is pushed by type, and only for interactive buildings.
                        if (bcmp.IsInteractive)
                        {
                            this.MenuStack.PopAllAbove(typeof(HUD));

                            if (bcmp.IsOperational)
                            {
								this.MenuStack.Push(typeof(RecipeSelector), bcmp);
                            }
                            else
                            {
                                this.MenuStack.Push(typeof(BuildingProgress), bcmp);
                            }

                            // Tutorial building 
                            var ev = TycoonHUDBase.BuildingEvents(selected);
                            if (ev != null)
                            {
                                Interactions?.StateChanged(MenusTypes.buildingMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Shown);
                                ev.Opened = true;
                                // As in the drag branch, Collected is reset only when items wait
                                // in the pickup queue.
                                if (pcmp != null && pcmp.PickupQueue.Count() > 0)
                                {
                                    ev.Collected = false;
                                }
                            }

                        }
                        break;
                }
            }
        }

		private void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
		{
			// Exact type comparison: only these sender types are forwarded, and subclasses of them
			// are ignored.
			if (sender.GetType() != typeof(Stage) 
			    && sender.GetType() != typeof(TokenDisplayerAnimated) 
			    && sender.GetType() != typeof(FloatingText) 
			    && sender.GetType() != typeof(RootAction) 
			    && sender.GetType() != typeof(UserInterface.Menus.Buildings.EditBuildingMenu))
				return;
			// Forwards a zero vector, so the touch manager learns that a move happened but
			// receives no offset.
			Root.UITouchManager.CallOnTouchMove(new Vector2() {X = 0, Y = 0});
		}

		private void TriggerOnPopupShown(PopupData data)
		{
			// Any shown popup takes focus away from the camera.
			_camera?.OnFocusChanged?.Invoke(false);
		}

		private void TriggerOnPopupClose(PopupEventArgs e)
		{
			// Focus returns only once no popups remain queued; a missing popup manager makes the
			// comparison `null == 0`, which is false, so focus stays off.
			_camera?.OnFocusChanged?.Invoke(Root?.PopupManager?.QueueCount == 0);
		}
	}
}
