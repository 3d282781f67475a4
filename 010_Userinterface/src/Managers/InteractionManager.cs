/*
 * Turns taps on gameplay objects into UI reactions, and turns stage touches into closing that
 * reaction. Once on the stage it listens to the static InteractableComponent.OnInteraction event
 * and to stage touch events. An interaction stores the touched object in selected and then does
 * one of three things. It pushes an inventory or order menu onto the menu stack. Or it highlights
 * the object, moves it to the selected camera layer and marks its
 * BuildingInteractionEventsComponent as opened. Or it runs OnDelayElapsed for production
 * buildings. Stage drags and touch ends call CloseRecipeSelector, which reverses the highlight and
 * camera layer and clears selected.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Linq;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Utils;
using UserInterface.Utilities;
using UserInterface.Bridges;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Graphics._2D;
using UserInterface.Menus.Orders.Boat;
using UserInterface.Menus.Orders.Truck;
using Game.Data;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using UserInterface.Menus.Inventory;
using Game;
using Game.Utils;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Tutorial;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Tutorial.Menu;
namespace UserInterface.Managers
{
	public class InteractionManager : Sprite, IFastAccess
	{
		#region ACCESSOR
		
		/// <summary>
		/// Assigned in ElementsSetup once the sprite is on the stage; the shortcuts below use ?. on
		/// it and give null before that.
		/// </summary>
		private RootManager	Root;
		
		// Shortcuts
		private MenuInteractions	Interactions			=> Root?.GetBridge<UserInterface.Bridges.MenuInteractions>();
		private MenuStack			MenuStack				=> Root?.MenuStack;
		
		#endregion
		
		#region STATIC ACCES
		
		/// <summary>
		/// Both helpers return null when the argument, or the component's GameObject, is null, so
		/// callers only need one null check on the result.
		/// </summary>
		public static BuildingInteractionEventsComponent BuildingEvents( Ixtarex.Engine.GameObject go )		=> go?.GetComponent<BuildingInteractionEventsComponent>();
		public static BuildingInteractionEventsComponent BuildingEvents( Ixtarex.Engine.Component cmp )	=> cmp?.GameObject?.GetComponent<BuildingInteractionEventsComponent>();
		
		#endregion

		/// <summary>
		/// Shared state: OnGameplayInteraction sets it, OnDelayElapsed reads it, and
		/// CloseRecipeSelector clears it.
		/// </summary>
		private GameObject selected;
		
		public InteractionManager() {
			
			// Setup waits for AddedToStage because it needs Stage, both to find the root and to
			// subscribe to touch events.
			AddedToStage += Init;
		}
		
		private void Init(object sender, EventArgs e)
		{
			// Unsubscribing keeps Init to one run per stage addition; Destroy subscribes it again.
			AddedToStage -= Init;
			
			ElementsSetup();	
			
			AddBaseEventListeners();
		}
		
		private void ElementsSetup() {

			Root 			= Stage.GetRoot();
			
			Vector2 screenSize = Stage.GlobalViewportSize;

		}

		private void AddBaseEventListeners() {

			RemovedFromStage 										+= Destroy;
			
			// The event is static, so it holds a reference to this manager until
			// RemoveBaseEventListeners takes the handler off.
			InteractableComponent.OnInteraction						+= OnGameplayInteraction;
			
			Stage.TouchMove											+= StageTouchMoveHandler;
			Stage.TouchEnd											+= StageTouchEndHandler;
			Stage.TouchBegin 										+= StageTouchBeginHandler;
		}
		
		private void Destroy(object sender, EventArgs e) {
			
			RemoveBaseEventListeners();
			
			// Setup runs again the next time the sprite is added to the stage.
			AddedToStage += Init;
		}
		
		private void RemoveBaseEventListeners() {
			
			Stage.TouchMove 										-= StageTouchMoveHandler;
			Stage.TouchEnd											-= StageTouchEndHandler;
			Stage.TouchBegin 										-= StageTouchBeginHandler;

			RemovedFromStage 										-= Destroy;
			InteractableComponent.OnInteraction						-= OnGameplayInteraction;
			
		}

        private void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            // Only a sender whose exact runtime type is Stage passes this check; a subclass of
            // Stage is ignored too. The touch position is not forwarded, only a default Vector2.
            if (sender.GetType() != typeof(Stage)) return;
            Root.UITouchManager.CallOnTouchBegin(new Vector2());
        }

        private void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent) {
            if (sender.GetType() != typeof(Stage)) return;

            Root.UITouchManager.CallOnTouchMove(new Vector2());

            // Any drag on the stage ends the current selection.
            CloseRecipeSelector();
        }

		private void StageTouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
			// Unlike begin and move, this handler does no sender check.
			CloseRecipeSelector();
        }

        private void OnRecipesSelectorClose() {
			CloseRecipeSelector();
		}

		
		private void OnGameplayInteraction(InteractableComponent icmp, InteractableComponent.Args iargs) {
			
			// Set before the switch, so every interaction type, menus included, records the object
			// that CloseRecipeSelector later resets.
			this.selected = icmp.GameObject;

			switch(iargs.Type) {
				
				case InteractableComponent.EInteractionType.CustomMenu:
					// The checks run in this order and the first matching component type picks the
					// menu. The atomic and timed cases pass icmp through "as OrderComponent",
					// which yields null if the component is not also an OrderComponent.
					if(icmp is StorageComponent) {

						MenuStack.Push(
							typeof(UserInterface.Menus.Inventory.InventoryMenu),
							icmp as StorageComponent
						);
					} else if(icmp is AtomicComponent ) {

						MenuStack.Push(
							typeof(UserInterface.Menus.Orders.Truck.TruckOrderMenu),
							icmp as OrderComponent
						);
					} else if( icmp is TimedModularComponent) {
						MenuStack.Push( typeof(BoatOrderMenu),
                            icmp as OrderComponent
						);
					} else if( !string.IsNullOrWhiteSpace(iargs.MenuID) )
                    {

                    }
					
					break;
				// Both action-list kinds highlight the object, raise it to the selected camera
				// layer and mark the building as opened and not collected.
				case InteractableComponent.EInteractionType.ActionList:
				case InteractableComponent.EInteractionType.DraggableActionList:
                    // highlight if we interact, so the highlight won't stay after tutorial building click
                    Interactions.Highlight(
						icmp.GameObject,
						true, HighlightPriority.prio_base
					);

					GameExt.ChangeCameraLayer(
						icmp.GameObject, 
						RootSpriteController.CameraDistanceLayers.Selected
					);

					Vector2 screenSize = Stage.GlobalViewportSize;
					
					BuildingInteractionEventsComponent buildingEventsFirstPhase = BuildingEvents(selected);
					if (buildingEventsFirstPhase != null)
					{
						// waiting animation for nothing
						Interactions?.StateChanged(MenusTypes.BUILDING_MENU, MenuInteractions.MenuStates.Shown);
						buildingEventsFirstPhase.Opened = true;
						buildingEventsFirstPhase.Collected = false;
					}
					break;
				case InteractableComponent.EInteractionType.Timer:
				case InteractableComponent.EInteractionType.SkippableTimer:
				// Timer kinds, and any kind not listed, go straight to OnDelayElapsed with this as
				// the sender.
				default:
					OnDelayElapsed(this, EventArgs.Empty);
					break;
			}
		}

		
		protected void OnDelayElapsed(object sender, EventArgs args) {
			
			// Returns at once when nothing is selected, for example when this runs after
			// CloseRecipeSelector has cleared the selection.
			if(selected == null) {
				return;
			}

			Vector2 screenSize = Stage.GlobalViewportSize;
			Vector2 objScreenPos = Stage.World.MainCamera.WorldToScreen(
				selected.WorldPosition,
				screenSize
			);

			// Dividing by the sprite's absolute scale turns screen pixels into this sprite's
			// units. For example, a screen X of 400 at scale 2 gives 200.
			objScreenPos.X /= AbsoluteScale.X;
			objScreenPos.Y /= AbsoluteScale.Y;

            BuildingComponent building = selected.GetBuilding();
			
			// Only production buildings get a reaction here; any other building, or none, falls
			// through with no effect.
			ProductionComponent selfProduction = building as ProductionComponent;
			if(selfProduction != null) {
				
				BuildingStage.EAdvanceType advanceType = selfProduction.Stage.AdvanceType;
				// None, Auto and unknown advance types only highlight, and only when the building
				// is interactive. Tap advances the stage straight away instead.
				switch(advanceType) {
					case BuildingStage.EAdvanceType.None:
					case BuildingStage.EAdvanceType.Auto:
					default:
						if(selfProduction.IsInteractive) {
							
							Interactions.Highlight(
								selfProduction.GameObject, 
								true, HighlightPriority.prio_base
							);

							// make building clickable
							GameExt.ChangeCameraLayer(
								selfProduction.GameObject,
								RootSpriteController.CameraDistanceLayers.Selected
							);

                            BuildingInteractionEventsComponent buildingEvents = BuildingEvents(selected);
							if(buildingEvents != null) {
								
								// waiting animation for nothing
								buildingEvents.Opened = true;

								// Collected is cleared only when something is waiting in the
								// pickup queue; with an empty queue it keeps its previous value.
								if(selfProduction.PickupQueue.Count() > 0) {
									buildingEvents.Collected = false;
								}
							}
						}
						break;
					case BuildingStage.EAdvanceType.Tap:
						selfProduction.SkipStage(true);
						break;
				}

				return;
			}
		}
		
		/// <summary>
		/// Reverses an interaction: highlight off, default camera layer, selection cleared and the
		/// building marked as not opened.
		/// </summary>
		public void CloseRecipeSelector() {
			
			bool closeBuildingMenu = false;

			// Kept in a local before selected is nulled, so the events component can still be
			// found afterwards.
			GameObject go = selected;
			if(!closeBuildingMenu) {
				Interactions.Highlight(
					selected,
					false, HighlightPriority.prio_base
				);
			}
			
			GameExt.ChangeCameraLayer(
				selected,
				RootSpriteController.CameraDistanceLayers.Default
			);
			
			this.selected = null;
			
			BuildingInteractionEventsComponent buildingEventsFinalPhase = BuildingEvents(go);
			if(buildingEventsFinalPhase != null) {
				buildingEventsFinalPhase.Opened = false;
			}
		}
		
	}
}
