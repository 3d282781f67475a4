/*
 * Drives the visible cars at a garage's order slots. For each order it spawns a car model, loads
 * that slot's animation file and queues arrival and park clips, then aligns playback with the
 * order's ready time against server time. Later it plays service or leave sequences. _carBySlot
 * maps a slot index to its CarRequested entries. Each car's GameObject carries a CarRequestedRef
 * pointing back to its entry, so onFlowAnimFinished can advance the state when a flow ends.
 * OnReady subscribes to customization refreshes and replays all current orders through _Init;
 * OnUnready disposes every car and empties the visual container. ServiceCar and RejectCar act only
 * on cars that RequestCar has already placed in a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils.Extensions;
using Game.Components.Graphics._3D;
using Game.Components.Gameplay.Animations;
using Game.Online;
using Game.Components.PlayerProfile;
using Ixtarex.Templates;
using Ixtarex.Util;
using static Game.Utils.Scheduler;
using Portal.Common;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data.Cars;
using System.Threading;
using Game.Utils;
using Ixtarex.Engine.UI.Diagnostics;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Order = Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.Order;

namespace Game.Components.Gameplay.Buildings.Orders
{
	[KeepInHeadlessMode(false)]
	[Component("Buildings/Orders/")]
	public class GarageAnimationComponent : GameComponent, IFastAccess
	{
		[Debug("Debug")]
		public static bool LogGarageAnimationEnable { get; set; } = false;


		/// <summary>
		/// Resolved by GetComponent on every access; _Init reads the garage's current orders
		/// through it.
		/// </summary>
		public GarageComponent Garage => GetComponent<GarageComponent>();


		/// <summary>
		/// One car visual for one order on one slot. It owns its GameObject, its animation flow,
		/// its colour component and at most one pending scheduled update, and Dispose releases all
		/// of them.
		/// </summary>
		internal class CarRequested : IDisposable
		{
			/// <summary>
			/// Cleared by Dispose. After that, SetIncomingAnimations does nothing and CancelUpdate
			/// no longer reaches the scheduler.
			/// </summary>
			GarageAnimationComponent			_owner 	= null;
			/// <summary>
			/// Selects which methods act on this car: park and isArriving cars are removed by
			/// _RemoveParkedOrIncomingCars, park and isInService cars are picked by RejectCar, and
			/// onFlowAnimFinished switches on this value.
			/// </summary>
			public GarageAnimationComponent.CarRequested.EState state	= EState.park;

			public string CarID { get; }
			public GameObject Visual { get; private set; } 					= null;
			public AnimationFlowComponent AnimFlow { get; private set; }	= null;
			public ColorCustomizationComponent Colour {get; private set;}   = null;
			/// <summary>
			/// Default means no callback is pending; the id is reset when the callback fires or is
			/// cancelled.
			/// </summary>
			public bool IsDelayed => _updateId	!= default;
			uint _updateId = default;
			//Options
			public int currentIndexParkVariation = 0;
			/// <summary>
			/// Holds the slot index passed by RequestCar. It is the _carBySlot key used when a
			/// leaving car is removed, and it is compared with _orderInServicing.Index.
			/// </summary>
			public int orderIndex;

			public enum EState
			{
				park,
				isArriving,
				isLeaving,
				isInService
			}

			/// <summary>
			/// The state defaults to isArriving, which RequestCar relies on because it passes no
			/// state.
			/// </summary>
			public CarRequested(GarageAnimationComponent owner, string carId, GameObject gameObject, AnimationFlowComponent animFlow, ColorCustomizationComponent colour, int index, EState state_ = GarageAnimationComponent.CarRequested.EState.isArriving) 
			{
				_owner = owner;
				state = state_;

				CarID = carId;
				Visual = gameObject;
				AnimFlow = animFlow;
				Colour = colour;
				orderIndex = index;
			}

			public void Dispose()
			{
				// Stops the flow and cancels any pending callback before destroying the visual, so
				// no scheduled step runs against a destroyed object.
				AnimFlow?.StopFlow();
				CancelUpdate();
				Visual?.Destroy();
				_owner		= null;
				Visual		= null;
				AnimFlow	= null;
				Colour		= null;
			}

			public void PlanUpdate(DateTime dueTime, UpdateHandler callback)
			{
				// The wrapper clears _updateId before invoking the callback, so IsDelayed is
				// already false inside it and ReadyCar will not pick this car again. This needs a
				// live _owner, meaning the car has not been disposed.
				_updateId = _owner.ScheduleUpdate(dueTime, () =>
				{
					_updateId = default;
					callback();
				});
			}

			public void CancelUpdate()
			{
				// Safe to repeat: after Dispose, _owner is null and the id is simply reset.
				_owner?.CancelUpdate(_updateId);
				_updateId = default;
			}

			internal	void	SetIncomingAnimations(int slotIdx)
			{
	            // Appends two clips: a random entry from InAnimations and a park clip named with
	            // the 1-based slot. For example, slot 2 with ParkAnimations[1] = "p_" gives "p_3"
	            // and records variation 1. Both lists must be non-empty, because Next(0) returns 0
	            // and indexing an empty list throws.
	            if (_owner != null)
	            {
	            	// random the in animation
	            	var variation = _rng.Next(_owner.InAnimations.Count) ;
	            	AnimFlow.clipList.Add(_owner.InAnimations[variation]);
                                    
	                // random the park variation
	                variation = _rng.Next(_owner.ParkAnimations.Count);
	                AnimFlow.clipList.Add($"{_owner.ParkAnimations[variation]}{slotIdx + 1}");
	                currentIndexParkVariation = variation;
	            }
			}

			internal	void 	StartAnim(EState stateOnPlay, float offset = 0f)
			{
                // The visual may have been destroyed between scheduling and this call. Visuals are
                // spawned disabled, so this is where they first appear.
                if (!Visual.IsDisposed())
                {
                    Visual.Enabled = true;
                    // The offset is interpreted by PlayFlow; RequestCar passes an elapsed time
                    // derived from milliseconds.
                    AnimFlow.PlayFlow(1.0f, offset);
                    state = stateOnPlay;

                    SetWheelSpin(true);
                }
			}

			internal	void SetAsParked()
			{
                // Jumps to the last clip in the list, which after SetIncomingAnimations is the
                // park clip, and stops the wheels. Nothing is played through.
                if (!Visual.IsDisposed())
                {
                    Visual.Enabled = true;
                    state = EState.park;
                    SetWheelSpin(false);

                    // Jumping directly at the end of the animation to avoid complex computation
                    AnimFlow.SetFlowPosition(AnimFlow.clipList.Count -1);
                }
			}

            // Option to specify whether or not the wheels should be spinning
            internal void SetWheelSpin(bool spin)
            {
                 // Fixed node paths inside the car rig; any node not found is skipped.
                 var leftWheel = Visual.FindObject("Root/Drift_CTRL/Front_Left_Wheel_CTRL/wheel_L");
                 var rightWheel = Visual.FindObject("Root/Drift_CTRL/Front_Right_Wheel_CTRL/wheel_R");
                 var spareWheel = Visual.FindObject("Root/Drift_CTRL/wheel_rear");

                 var listWheel = new List<GameObject>();

                if (leftWheel != null) listWheel.Add(leftWheel);
                if (rightWheel != null) listWheel.Add(rightWheel);
                if (spareWheel != null) listWheel.Add(spareWheel);


                foreach (var wheel in listWheel)
                {
                    // For each wheel, uses the first wheel-category batching component below it.
                    // Changing Spin alone is not enough: TransferMesh is called afterwards to
                    // apply the setting.
                    var veh = wheel.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf)
                        .Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Wheel)
                        .FirstOrDefault();

                    if (veh != null)
                    {
                        var vehicleLodBatchingCategorySettingWheel_cl = veh.CategorySetting as VehicleLodBatchingComponent.CategorySettingWheel_cl;
                        // Set whether or not the wheels should spin
                        vehicleLodBatchingCategorySettingWheel_cl.Spin = spin;
                        veh.TransferMesh();
                    }
                }
            }
		}

		/// <summary>
		/// Position where every car is instantiated before its animation moves it.
		/// </summary>
		public Vector3 								spawnPoint { get; set; }
		public List<string> 						InAnimations { get; set; } = new List<string>();
		public List<string> 						ParkAnimations { get; set; } = new List<string>();
		public List<string>							OutAnimations { get; set; } = new List<string>();
		public List<string> 						UnParkAnimations { get; set; } = new List<string>();
		public List<string>							UnParkSuiteAnimations { get; set; } = new List<string>();
		/// <summary>
		/// Prefix of the per-slot animation file. Slot index 0 with AnimFile "g" loads "g1.bdae".
		/// </summary>
		public string								AnimFile { get; set; }

		/// <summary>
		/// Counter used only to give each spawned car a distinct name: GarageCar0, GarageCar1, and
		/// so on.
		/// </summary>
		int											_spawnCount				= 0;
		/// <summary>
		/// Asset that ServiceCar instantiates as the door object.
		/// </summary>
		string 										_doorObject				= "Sprites/Buildings/Atomic/part_order_normal_door.tx";
		/// <summary>
		/// Set during OnUnready so that leaving flows finishing afterwards skip removal from the
		/// already cleared dictionary.
		/// </summary>
		bool										_isUnready				= false;

		
		/// <summary>
		/// Name of the root-level child that holds all car visuals, so OnUnready can clear them
		/// with one DestroyAllChildren call.
		/// </summary>
		const string								VISUAL_CONTAINER		= "GarageCars";

		/// <summary>
		/// Slot lists are created lazily by _GetCarList. A slot can hold several entries, for
		/// example one car leaving while another arrives.
		/// </summary>
		Dictionary<int, List<CarRequested>>			_carBySlot				= new Dictionary<int, List<CarRequested>>();
		PlayerProfile.CustomizationComponent		_customization			= null;
		static Random								_rng					= new Random();
		/// <summary>
		/// Copy of the order whose car is currently being serviced. ServiceCar refuses a new one
		/// while this is set.
		/// </summary>
		Order										_orderInServicing		= null;
		/// <summary>
		/// A single door object, reused and repositioned for each service.
		/// </summary>
		GameObject									_door					= null;

		/// <summary>
		/// Built once by __fkh and maps member keys to the tokens used in the fast-access switches.
		/// </summary>
		static Dictionary<FastTokenKey, int>		__FastAccessMap;


		public Order								OrderInServicing => _orderInServicing;

		public GarageAnimationComponent()
		{
			// Cars are neither saved with the component nor saved as objects; all visual state is
			// rebuilt from the orders in OnReady.
			ReadinessReq = EReadinessReq.SynchronizationReady;
			CanSave = false;
		}

		protected override void OnDestroy()
		{
			// Detaches the handler that ServiceCar attached to the door cinematic.
			if (_door?.GetComponent<GameCinematicComponent>() != null)
			{
				_door.GetComponent<GameCinematicComponent>().OnClipEnded -= OnDoorClosed;
			}
			base.OnDestroy();
		}

		public override void OnStop()
		{
			// Clearing the in-service order makes IsInService false and lets ServiceCar accept a
			// new order after a restart.
			_orderInServicing = null;
			base.OnStop();
		}

		/// <summary>
		/// Creates the list on first use. RequestCar indexes _carBySlot directly after calling
		/// _RemoveParkedOrIncomingCars, which guarantees the key exists.
		/// </summary>
		List<CarRequested> _GetCarList(int slotIdx)
		{
			if (!_carBySlot.TryGetValue(slotIdx, out var list))
			{
				list = _carBySlot[slotIdx] = new List<CarRequested>();
			}
			return list;
		}

		void _RemoveParkedOrIncomingCars(int slotIdx)
		{
			var listCarRequest	= _GetCarList(slotIdx);
			// Only parked and arriving cars are removed; leaving and in-service cars stay so their
			// animations can finish. Matches are copied with ToList first because removing items
			// while enumerating the lazy Where would throw.
			var listToRemove	= listCarRequest.Where(c => c.state == CarRequested.EState.isArriving || c.state == CarRequested.EState.park).ToList();
    
			for (int i = 0, e = listToRemove.Count; i != e; ++i)
			{
				listCarRequest.Remove(listToRemove[i]);
				listToRemove[i].Dispose();
			}
		}

		GameObject _GetVisualParent() 
		{
			// Finds or creates the container, marked unsaved so car visuals never persist.
			var	visualContainer	= World.Root.GetChildByName(VISUAL_CONTAINER, false);
			if (visualContainer == null)
			{
				visualContainer			= World.Root.AddGameObject(null, VISUAL_CONTAINER);
				visualContainer.CanSave	= false;
			}

			return visualContainer;
		}

		GameObject _SpawnCar(int slotIdx, Car carData, out AnimationBinderComponent animBinder, out ColorCustomizationComponent color)
		{
			// The model is created untemplated at spawnPoint and stays disabled until StartAnim or
			// SetAsParked enables it.
			var goCar	= _GetVisualParent().AddGameObjectFromFile(carData.TrafficModelPath, $"GarageCar{_spawnCount}", spawnPoint, null, CreateOptions.Untemplated);
					_spawnCount ++;

			// Load animBinder
			animBinder	= goCar.FindComponent<AnimationBinderComponent>(GameExt.FindDirection.Leaf) ?? 
						  goCar.AddComponent<AnimationBinderComponent>();

			// Colorize
			color = goCar.FindComponent<ColorCustomizationComponent>(GameExt.FindDirection.Leaf);
			// Applies the current player's customization colours; _customization is null when
			// visiting.
			color?.UpdateBatchedColor(carData.Id, _customization);

			goCar.CanSave	= false;
			goCar.Enabled	= false;

			return goCar;
		}

		async Task<AnimationFlowComponent> _LoadAnim(int slotIdx, AnimationBinderComponent animBinder, CancellationToken ct)
		{
			// A binder without clips is loaded here. The handler is attached before the file name
			// is added, so a load finishing right after the add still completes the task. If file
			// names already exist, the code just waits for that load. The success flag is not
			// checked.
			if (animBinder.ClipCount <= 0)
			{
				var tcs = new TaskCompletionSource<bool>();
				Action<bool> onLoaded = (success) => tcs.TrySetResult(success);
				try
				{
					animBinder.OnLoaded += onLoaded;
				    
				    if (animBinder.Filenames.Count == 0)
				    {
				    	animBinder.Filenames.Add($"{AnimFile}{slotIdx +1}.bdae");
				    }

				    await tcs.WaitFor(ct);
				}
				finally
				{
				    // Runs even on cancellation, so a cancelled request leaves no handler on the
				    // binder.
				    animBinder.OnLoaded -= onLoaded; 
				}	
			}
			// Every flow reports its end to onFlowAnimFinished, which drives the car's state
			// machine.
			var animFlow	= animBinder.GameObject.AddComponent<AnimationFlowComponent>();
			animFlow.OnFlowFinished += onFlowAnimFinished;

			return animFlow;
		}

		async Task _Init()
		{
			var garage	= Garage;
			// The orders are snapshotted because each await may let the garage's order collection
			// change. Cars are requested one after another, using each order's Index as the slot
			// and EndTime as the ready time.
			var orders	= garage.Orders.ToList();
			var sz		= orders.Count;
			for (var i = 0; i < sz; ++i)
			{
				var order	= orders[i];
				var car		= order?.Character?.Car;
				if (car != null)
				{
					await RequestCar(order.Index, car, order.EndTime, null, CancellationToken);
				}
			}
		}

		//Orders
		public async Task RequestCar(int indexSlot, Car carData, DateTime orderReadyTime, Action actionAtTheEnd = null, CancellationToken ct = default)
		{
			// Requests arriving before the component is ready are dropped, not queued; _Init
			// replays orders once OnReady runs.
			if (!IsReady)
			{
        		return;
			}

			var		goCar		= _SpawnCar(indexSlot, carData, out var animBinder, out var color);

			var carRequestRef	= goCar.AddComponent<CarRequestedRef>();

			var		animFlow		= await _LoadAnim(indexSlot, animBinder, ct);
					goCar.Untemplated	= false;

			// prevent having more than 1 visual on same slot
			_RemoveParkedOrIncomingCars(indexSlot);

			// Create CarRequested
			var carRequested	= new CarRequested(this,
													 carData.Id, 
													 goCar, 
													 animFlow, 
													 color,
													 indexSlot);
			// set up in car on world
			_carBySlot[indexSlot].Add(carRequested);
			// Links the visual back to this entry so onFlowAnimFinished can find it from the
			// flow's GameObject.
			carRequestRef.AttachedCarRequested(ref carRequested);

			carRequested.SetIncomingAnimations(indexSlot);
			// Sets the correct animation stage according to the remaining waitTime
			if (orderReadyTime.IsValid())
			{
				// The length is used as milliseconds. Example with length 10000: ready in 15000 ms
				// puts the start 5000 ms ahead, so it is scheduled; ready in 4000 ms starts now at
				// offset 6000; ready already passed means parked directly.
				var totalAnimationLength	= animFlow.CalcAnimationLength();
				var diffTimeMs      		= (orderReadyTime - ServerTime.Now).TotalMilliseconds;
				var animStartTime			= orderReadyTime.AddMilliseconds(-totalAnimationLength);
        
                // animation has not started yet
                if (animStartTime > ServerTime.Now)
                {
                	carRequested.PlanUpdate(animStartTime, () => carRequested.StartAnim(CarRequested.EState.isArriving, 0.0f));
                }
                // car is missed for pick, jump to the kev frame that is after animation for pick
                else if (diffTimeMs < 0)
				{
					// Enter building only
					carRequested.SetAsParked();
				}
				else
				{
					// Figure out how much time has passed since animation started, and start
					// from that point
					carRequested.StartAnim(CarRequested.EState.isArriving, totalAnimationLength - (float)diffTimeMs);
				}
			}
			else
			{
				// Without a valid ready time there is no timing to follow, so the car is shown
				// parked.
				carRequested.SetAsParked();
			}

			// Runs once the visuals are set up or scheduled, not when the animation ends.
			actionAtTheEnd?.Invoke();
      	}

		public void ReadyCar(int indexSlot)
		{
			if(IsReady)
			{
				var listCarRequest	= _GetCarList(indexSlot);
				var carDelayed		= listCarRequest.Where(c => c.IsDelayed);
				// Only cars still waiting for a scheduled start are affected: the schedule is
				// cancelled and they jump straight to parked.
				foreach(var c in carDelayed)
				{
					c.CancelUpdate();
					c.SetAsParked();
				}

				// Making sure its not open when set and not sending when we press notifications...
				if (_door != null)
				{
					_door.Enabled = false;
				}
			}
		}

		public void onFlowAnimFinished(object sender, EventArgs e)
		{
			// Flow ends advance the state. An arriving car becomes parked at the end of its park
			// clip, and the in-service order is cleared if its index equals this car's slot. A
			// leaving car is removed and disposed. Parked and in-service cars are left unchanged.
			var senderAnimFlow = sender as AnimationFlowComponent;
			if (senderAnimFlow != null)
			{
				var refCar = senderAnimFlow.GameObject.GetComponent<CarRequestedRef>();
				if (refCar != null)
				{
	                switch (refCar.CarRequested.state)
	                {
	                    case CarRequested.EState.park:
	                        break;

	                    case CarRequested.EState.isArriving:
	                        refCar.CarRequested.state   = CarRequested.EState.park;
	                        // Jump to last anim
							refCar.CarRequested.SetAsParked();
	                    	// Keeps _orderInServicing unless its Index equals this car's
	                    	// orderIndex; a null value stays null.
	                    	_orderInServicing			= _orderInServicing?.Index != refCar.CarRequested.orderIndex ? _orderInServicing : null;
	                        break;

	                    case CarRequested.EState.isLeaving:

	                        // Remove the cinematic Event
							senderAnimFlow.OnFlowFinished -= onFlowAnimFinished;

	                        // Dispose
	                        if (!_isUnready)
	                        {
                                // Skipped while unready because OnUnready has already disposed
                                // every car and cleared the dictionary.
                                if (_carBySlot.TryGetValue(refCar.CarRequested.orderIndex, out var listCarRequest))
    	                        {
    	                            listCarRequest.Remove(refCar.CarRequested);
    	                        }
    	                        refCar.CarRequested.Dispose();
                            }
	                        break;

	                    case CarRequested.EState.isInService:
	                        break;
	                }
	            }
			}
		}

		public GameObject RejectCar(int indexSlot, DateTime? delayTimeToPlay = null)
		{
			if(_carBySlot.TryGetValue(indexSlot, out var listCarRequest))
			{
				// Picks the first parked or in-service car on the slot. It returns that car's
				// visual, or null when no car is found or the visual is already gone.
				var carToReject = listCarRequest.FirstOrDefault(c => c.state == CarRequested.EState.park || c.state == CarRequested.EState.isInService);
				if (carToReject != null)
				{
					var visualToDestroy	= carToReject.Visual;
	                if (visualToDestroy == null)
	                {
						// visualToDestroy is null, manual dispose carRequested
						listCarRequest.Remove(carToReject);
			 			carToReject.Dispose();
	                    return null;
	                }

					var animflow	= carToReject.AnimFlow;
					if (animflow	!= null)
					{
						// In-service cars use the unpark clip matching their park variation;
						// parked cars use one fixed dismiss clip.
						var unParkAnimation	= (carToReject.state == CarRequested.EState.isInService) ? UnParkAnimations[carToReject.currentIndexParkVariation] : "car_service_leave_rear_dismiss_p";

						// A future delay schedules the whole sequence, including replaying the
						// door cinematic. Otherwise the sequence plays at once without the door
						// and without calling StartAnim, so wheel spin is not changed.
						if (delayTimeToPlay.HasValue && delayTimeToPlay > ServerTime.Now)
						{
							// Logic delay
							carToReject.PlanUpdate(delayTimeToPlay.Value, () =>
							{
								// Play exit cinematic - making sure its open
								if (_door != null)
								{
									_door.GetComponent<GameCinematicComponent>().Play();
								}

								animflow.clipList.Clear();
								// The unpark and suite clip names get the 1-based slot suffix,
								// while the out clip is used unsuffixed. When the flow ends, the
								// isLeaving state makes onFlowAnimFinished dispose the car.
								animflow.clipList.Add($"{unParkAnimation}{indexSlot + 1}");

								// Suite
								var variation = _rng.Next(UnParkSuiteAnimations.Count);
								animflow.clipList.Add($"{UnParkSuiteAnimations[variation]}{indexSlot + 1}");

								variation = _rng.Next(OutAnimations.Count);
								animflow.clipList.Add(OutAnimations[variation]);
								carToReject.StartAnim(CarRequested.EState.isLeaving);
							});
						}
						else // show without delay
						{
							// Exit Fast
							animflow.clipList.Clear();
							animflow.clipList.Add($"{unParkAnimation}{indexSlot + 1}");

							// Suite
							var variation = _rng.Next(UnParkSuiteAnimations.Count);
							animflow.clipList.Add($"{UnParkSuiteAnimations[variation]}{indexSlot + 1}");

							variation = _rng.Next(OutAnimations.Count);
							animflow.clipList.Add(OutAnimations[variation]);

							animflow.PlayFlow(1f, 0.0f);
							carToReject.state = CarRequested.EState.isLeaving;
						}
					}

					return carToReject.Visual;
				}

				// Reached only when no parked or in-service car exists, so this clears just
				// arriving cars on the slot.
				_RemoveParkedOrIncomingCars(indexSlot); // Avoid having more than a car on same slot
			}
			return null;
		}

		public bool IsInService(int indexSlot)
		{
			return _orderInServicing != null && _orderInServicing.Index == indexSlot;
		}

		public GameObject ServiceCar(int indexSlot, Order order)
		{
			// Check whether a visual already exists
			if (_carBySlot.TryGetValue(indexSlot, out var listCarRequest) && _orderInServicing == null)
			{
				//check wich is park mode
				var carParked = listCarRequest.FirstOrDefault(c => c.state == CarRequested.EState.park);

				_orderInServicing = new Order(order.Owner, order.Index);
				_orderInServicing.FromSlim(order.ToSlim());

				if (carParked != null)
				{
					if (carParked.Visual == null)
					{
						// visual Go is null, manual dispose carRequested
						listCarRequest.Remove(carParked);
	           			carParked.Dispose();
	                    return null;
	                }

					var animflow	= carParked.AnimFlow;

					// Open door Character
                    var visualEnableOnOrderList = GameObject.FindComponents<VisualEnableOnOrderState>(GameExt.FindDirection.Leaf);
                    
                    foreach (var v in visualEnableOnOrderList)
                    {
                        if (v != null &&
                            v.Enabled &&
                            v.Active &&
                            v.GameObject.Enabled &&
                            v.Index == indexSlot)
                        {
							// Play door cinematic
							if (_door != null && _door.Parent == null)
							{
								_door.Destroy();
								_door = null;
							}

							if (_door == null)
							{
								_door = World.Root.AddGameObjectFromFile(_doorObject, null, v.GameObject.WorldPosition);
								_door.CanSave = false;
							}
							else
							{
								_door.Enabled = true;
								_door.WorldPosition = v.GameObject.WorldPosition;
							}

							_door.GetComponent<GameCinematicComponent>().Play();
							_door.GetComponent<GameCinematicComponent>().OnClipEnded += OnDoorClosed;
                            break;
                        }
                    }

					if (animflow != null)
					{            
						//Play anim
		                animflow.clipList.Clear();
						// Replaces the queued clips with a single slot-specific clip for entering
						// the building. onFlowAnimFinished ignores isInService, so the car stays
						// until RejectCar moves it out.
						animflow.clipList.Add($"car_service_enter_building_p{indexSlot + 1}");
						animflow.PlayFlow(0.8f);
						carParked.state = CarRequested.EState.isInService;
						SetWheelSpin(carParked.Visual, true);

					}
					return carParked.Visual;
				}
				else
				{
					// Avoid having more than a car on same slot
	                _RemoveParkedOrIncomingCars(indexSlot);
				}
			}

			return null;
		}

		private void OnDoorClosed()
		{
		}

		/// <summary>
		/// Same wheel toggle as CarRequested.SetWheelSpin, but it returns early for a null or
		/// disposed object.
		/// </summary>
		internal void SetWheelSpin(GameObject go, bool spin)
		{
			if (go == null)
			{
				return;
			}

            if (go.IsDisposed())
            {
                return;
            }

                    var leftWheel = go.FindObject("Root/Drift_CTRL/Front_Left_Wheel_CTRL/wheel_L");
                    var rightWheel = go.FindObject("Root/Drift_CTRL/Front_Right_Wheel_CTRL/wheel_R");
                    var spareWheel = go.FindObject("Root/Drift_CTRL/wheel_rear");

                    var listWheel = new List<GameObject>();

					if (leftWheel != null) listWheel.Add(leftWheel);
					if (rightWheel != null) listWheel.Add(rightWheel);
					if (spareWheel != null) listWheel.Add(spareWheel);


                	foreach (var wheel in listWheel)
                	{
						// Processing on Wheels
	                    var veh = wheel.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf)
	                        .Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Wheel)
	                        .FirstOrDefault();

	                    if (veh != null)
	                    {
	                        var vehicleLodBatchingCategorySettingWheel_cl = veh.CategorySetting as VehicleLodBatchingComponent.CategorySettingWheel_cl;

	                        // Set whether or not the wheels should spin
	                        vehicleLodBatchingCategorySettingWheel_cl.Spin = spin;
	                        veh.TransferMesh();
	                    }
                	}
		}

		void _UpdateColors()
		{
			// Handler for customization refreshes; it recolours every tracked car with the current
			// profile.
			_carBySlot
				.SelectMany(s => s.Value)
				.ForEach(c =>
				{
					c.Colour?.UpdateBatchedColor(c.CarID, _customization);
				});
		}
		void _UpdateColors(string carId)
		{
			// Recolours only tracked cars with the given id that have a colour component.
			_carBySlot
			.SelectMany(s => s.Value)
			.Where(c => c.CarID == carId && c.Colour != null)
			.ForEach(c => c.Colour.UpdateBatchedColor(c.CarID, _customization));
		}

		protected override void OnReady()
		{
			base.OnReady();
			// _isUnready is reset first so leaving flows are handled normally again after a
			// restart.
			_isUnready	   = false;

			CanSave = false;

			// Only a non-visit client gets the current player's customization profile and colour
			// refresh subscription; otherwise _customization stays null.
			if (World.GetClient() as GameClientComponent is var client && client != null && !client.VisitAI)
			{
				_customization = World.GetCustomizationProfile(client.CurrentPlayerFedId.Value);
				if (_customization != null) _customization.OnCustomizationsRefreshed += _UpdateColors;
			}
			// Runs without being awaited; each order's car appears as its animation finishes
			// loading.
			_Init().FireAndForgetTask();
		}

		protected override void OnUnready()
		{
			// Set before the disposals so flow-end handlers skip list removal while cars are being
			// torn down.
			_isUnready	   = true;
        
			_carBySlot
				.SelectMany(l => l.Value)
				.ForEach(c =>
				{
					c?.Dispose();
				});
			_carBySlot.Clear();

			if (_customization != null)
			{
				_customization.OnCustomizationsRefreshed -= _UpdateColors;
				_customization = null;
			}

			// Also removes any remaining objects in the container, including visuals that no
			// CarRequested tracks.
			_GetVisualParent().DestroyAllChildren();

			base.OnUnready();
		}
		#region IFastAccess implementation

		void IFastAccess.SetFastValue( int token, int level, object value )
		{
			// Nonzero levels belong to base classes and are forwarded with the level reduced by
			// one. Tokens 8 and 16 (Garage and OrderInServicing) are read-only, so writes to them
			// are ignored.
			if (level != 0) { base.SetFastValue(token, level-1, value); return; }
					switch(token) 
			{
				case 8: break; 
				case 16: break; 
				case 1: _carBySlot = (Dictionary<int,List<CarRequested>>)value; break; 
				case 2: _customization = (PlayerProfile.CustomizationComponent)value; break; 
				case 3: _orderInServicing = (Order)value; break; 
				case 4: _spawnCount = (int)value; break; 
				case 5: _doorObject = (string)value; break; 
				case 6: _door = (GameObject)value; break; 
				case 7: _isUnready = (bool)value; break; 
				case 9: spawnPoint = (Vector3)value; break; 
				case 10: InAnimations = (List<string>)value; break; 
				case 11: ParkAnimations = (List<string>)value; break; 
				case 12: OutAnimations = (List<string>)value; break; 
				case 13: UnParkAnimations = (List<string>)value; break; 
				case 14: UnParkSuiteAnimations = (List<string>)value; break; 
				case 15: AnimFile = (string)value; break; 
				default: throw new FastAccessException(token);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int __fkh( FastTokenKey fastTokenKey, int level )
		{
			// The map is built once under the method-level lock taken by Synchronized. A known
			// member returns its token with the level in bits 24 and up: _door gives 6 at level 0
			// and 6 | (1 << 24) at level 1. Unknown members are passed to GameComponent with the
			// level increased by one.
			if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(16){
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_carBySlot")] = 1
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_customization")] = 2
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_orderInServicing")] = 3
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_spawnCount")] = 4
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_doorObject")] = 5
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_door")] = 6
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","_isUnready")] = 7
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","Garage")] = 8
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","spawnPoint")] = 9
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","InAnimations")] = 10
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","ParkAnimations")] = 11
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","OutAnimations")] = 12
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","UnParkAnimations")] = 13
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","UnParkSuiteAnimations")] = 14
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","AnimFile")] = 15
					, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent","OrderInServicing")] = 16
				};
            return __FastAccessMap.TryGetValue(fastTokenKey, out int token) ? (token | (level << 24)) : GameComponent.GetFastAccessToken(fastTokenKey, level + 1 );
		}

		object IFastAccess.GetFastValue( int token, int level )
		{
					// Mirrors SetFastValue: forwards nonzero levels to the base and throws for an
					// unknown token.
					if (level != 0) return base.GetFastValue(token, level-1);
			switch(token) 
			{
				case 1: return _carBySlot;
				case 2: return _customization;
				case 3: return _orderInServicing;
				case 4: return _spawnCount;
				case 5: return _doorObject;
				case 6: return _door;
				case 7: return _isUnready;
				case 8: return Garage;
				case 9: return spawnPoint;
				case 10: return InAnimations;
				case 11: return ParkAnimations;
				case 12: return OutAnimations;
				case 13: return UnParkAnimations;
				case 14: return UnParkSuiteAnimations;
				case 15: return AnimFile;
				case 16: return OrderInServicing;
			}
			throw new FastAccessException( token );
		}

		#endregion
	} // End of class GarageAnimationComponent
} // End of namespace Game.Components.Gameplay.Buildings.Orders
