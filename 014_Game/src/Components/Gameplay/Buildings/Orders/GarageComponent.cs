/*
 * Runs a garage's order queue on top of the shared order lifecycle, adding special orders and
 * driving car animations. A counter rises as ordinary orders complete while no special order is
 * held. Once it reaches the current progression's SpecialOrderCounter, FillOrder makes the next
 * non-tutorial order special, and completing or cancelling a special order resets the counter. The
 * fill, ready, cancel and complete overrides call the base first, then pass the order's slot index
 * to GarageAnimationComponent; cancel and complete also raise events that carry the car object. A
 * fast-access table maps member names to numeric tokens for get and set by index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Attributes;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data;
using static Game.Data.Building;
using Game.Data.Economy;
using Game.Templates;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.Components.Gameplay.Buildings.Orders
{
	[Scriptable]
	[Component("Buildings/Orders/", false)]
	public class GarageComponent : AtomicComponent, IFastAccess
	{
		/// <summary>
		/// Signature for garage order events; carGo is the car object the animation component
		/// returned for the order's slot.
		/// </summary>
		public delegate void OneGarageOrderModifiedHandler(OrderComponent.IOrder order,
			GameObject carGo);

		#region FIELDS

		[field: NonSerialized]
		public event OneGarageOrderModifiedHandler OnGarageOrderCompleted;

		[field: NonSerialized]
		public event OneGarageOrderModifiedHandler OnGarageOrderCancelled;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Builds a new table from Data.OrderProgressionID on every access, so callers get no
		/// shared instance.
		/// </summary>
		protected override IOrderProgressionTable ProgressionTable =>
			new GarageOrderProgressionTable(Data.OrderProgressionID);

		/// <summary>
		/// Null when the current Progression is not a GarageOrderProgression.
		/// </summary>
		protected GarageOrderProgression GarageProgression => Progression as GarageOrderProgression;
		/// <summary>
		/// Template-facing alias of _specialCounter: reading or writing it is the same as touching
		/// the field.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public int __SpecialCounter { get => this._specialCounter; set => this._specialCounter = value;
		}

		/// <summary>
		/// Recomputed from InternalOrders on every read.
		/// </summary>
		public bool HasSpecialOrders => InternalOrders.Any(o => o.IsSpecial);
		public GarageAnimationComponent AnimComponent => GetComponent<GarageAnimationComponent>();

		#endregion

		#region METHODS

		//make sure we complete this order before the next special is filled
		[NonSerialized]
		private int _specialCounter;

		/// <summary>
		/// Example: with the counter at 2 and no special order held, a normal completion gives 3
		/// and a special completion gives 0; while a special order is still queued, the counter
		/// stays where it is.
		/// </summary>
		private void _SpecialCounter_Completed(Order order)
		{
			if (order.IsSpecial)
				_specialCounter = 0;
			else if (_specialCounter >= 0 &&
			         !HasSpecialOrders) // Counter can be -1 when special order is claimed by skipping accidentally
				_specialCounter += 1;
		}

		private void _SpecialCounter_Cancelled(Order order)
		{
			if (order.IsSpecial)
				_specialCounter = 0;
		}

		protected override void FillOrder(Order order)
		{
			var progression = GetProgression(order.Level) as GarageOrderProgression;

			// The threshold is read from the building's current progression, while the special is
			// generated from the order-level progression; with SpecialOrderCounter 3, the first
			// fill after three counted completions becomes special.
			if (_specialCounter >= GarageProgression.SpecialOrderCounter && !HasSpecialOrders && !order.IsTutorial)
			{
				var specialProgression = GarageOrderProgression.GenerateSpecialProgression(progression);
				order.IsSpecial = true;
				order.AllowEventRewards = false;
				FillOrder(order, specialProgression, progression.SpecialCharacter);

				//order could not be filled for whatever reason, do not use speical counter
				if (!order.IsFilled)
					_specialCounter = 0;
			}
			else
			{
				base.FillOrder(order);
			}

			// The extra reward goes to ordinary and special orders alike, but only once the fill
			// succeeded.
			if (order.IsFilled)
				order.AddReward(progression.ExtraRewardToken, progression.ExtraRewardAmount);
		}

		protected override void OrderFilled(Order order)
		{
			base.OrderFilled(order);

			var animComp = AnimComponent;
			var character = order.Character;
			if (animComp != null)
			{
				//order is being updated, remove the previous car asset
				if (animComp.IsInService(order.Index))
				{
					// An unset end time equals ServerTime.Epoch; in that case the old car is
					// rejected with no time, otherwise seven seconds before the end time.
					if (order.EndTime != ServerTime.Epoch)
					{
						animComp.RejectCar(order.Index, order.EndTime - TimeSpan.FromSeconds(7));
					}
					else
					{
						animComp.RejectCar(order.Index);
					}
				}

				// No car is requested in MATCH play mode or when the character has none; the
				// request runs unawaited and is tied to the component's CancellationToken.
				if (World.PlayMode != PlayMode.MATCH && character?.Car != null)
					MoreAsync.FireAndForgetTask(
						animComp.RequestCar(order.Index, character.Car, order.EndTime, null, CancellationToken));
			}
		}

		protected override void OrderReadied(Order order)
		{
			base.OrderReadied(order);

			AnimComponent?.ReadyCar(order.Index);
		}

		protected override void OrderCancelling(Order order)
		{
			base.OrderCancelling(order);

			_SpecialCounter_Cancelled(order);

			// The event fires only when an animation component exists and returns a car for this
			// slot.
			var carGo = AnimComponent?.RejectCar(order.Index);
			if (carGo != null)
				OnGarageOrderCancelled?.Invoke(order, carGo);
		}

		protected override void OrderCompleted(Order order)
		{
			base.OrderCompleted(order);

			_SpecialCounter_Completed(order);

			// ServiceCar receives the whole order; a null result suppresses
			// OnGarageOrderCompleted.
			var carGo = AnimComponent?.ServiceCar(order.Index, order);
			if (carGo != null)
				OnGarageOrderCompleted?.Invoke(order, carGo);
		}

		#endregion

		#region CONSTRUCTORS

		public GarageComponent() { }

		#endregion

		#region IFastAccess

		void
			IFastAccess.
			SetFastValue(int token, int level, object value)
		{
			// Level counts inheritance steps: a nonzero level is forwarded to the base with one
			// step removed, and level 0 selects this class's member by the token's low 16 bits.
			if (level != 0)
				base.SetFastValue(token, level - 1, value);
			else
				switch (token % 0x10000)
				{
					// Tokens 4–7 name computed members, so an assignment to them is accepted and
					// ignored.
					case 4:
						break;
					case 5:
						break;
					case 6:
						break;
					case 7:
						break;
					case 1:
						OnGarageOrderCompleted = ((OneGarageOrderModifiedHandler) value);
						break;
					case 2:
						OnGarageOrderCancelled = ((OneGarageOrderModifiedHandler) value);
						break;
					case 3:
						_specialCounter = ((int) value);
						break;
					// Token 8 writes through the property to the same field as token 3; value must
					// unbox to int, and any other type throws.
					case 8:
						__SpecialCounter = ((int) value);
						break;
					default:
						throw new FastAccessException(token);
				}
		}

		/// <summary>
		/// Mirrors the setter; token 4 returns a freshly built progression table, not a cached one.
		/// </summary>
		object
			IFastAccess.
			GetFastValue(int token, int level)
		{
			object __v;
			if (level != 0)
				__v = base.GetFastValue(token, level - 1);
			else
				switch (token % 0x10000)
				{
					case 1:
						__v = OnGarageOrderCompleted;
						break;
					case 2:
						__v = OnGarageOrderCancelled;
						break;
					case 3:
						__v = _specialCounter;
						break;
					case 4:
						__v = ProgressionTable;
						break;
					case 5:
						__v = GarageProgression;
						break;
					case 6:
						__v = HasSpecialOrders;
						break;
					case 7:
						__v = AnimComponent;
						break;
					case 8:
						__v = __SpecialCounter;
						break;
					default:
						throw new FastAccessException(token);
				}

			return (__v);
		}

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the type, so concurrent first calls cannot race
		/// the lazy map creation.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetFastAccessToken(FastTokenKey
			fastTokenKey, int level)
		{
			// Indices 1–8 match the switch cases in both accessors, so adding a member needs an
			// entry here and in each switch.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(8)
			{
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"OnGarageOrderCompleted")] = 1,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"OnGarageOrderCancelled")] = 2,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"_specialCounter")] = 3,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"ProgressionTable")] = 4,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"GarageProgression")] = 5,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"HasSpecialOrders")] = 6,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"AnimComponent")] = 7,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.GarageComponent",
					"__SpecialCounter")] = 8
			};

			int __v;
			// A hit returns the index with the level in bits 24 and up; for example,
			// _specialCounter at level 2 gives 3 | 0x02000000 = 0x02000003. A miss is passed on
			// with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out __v))
				__v = AtomicComponent.jcb(fastTokenKey, level + 1);
			else
				__v |= (level << 0x18);

			return (__v);
		}

		#endregion
	}
}
