/*
 * Builds multi-entry orders by picking tokens at random under a difficulty budget. FillOrder seeds
 * a Random from the order and draws the entry count, one amount shared by all entries, and a
 * difficulty ratio. It then repeatedly picks unused tokens whose difficulty fits the remaining
 * budget. _AddOrderEntry records each pick into the recipe, the summed rewards and a per-entry
 * reward list. Overrides mark these orders as non-atomic, cancellable, auto-completed and
 * auto-claimed, and a fast-access table exposes those members by numeric token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Attributes;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data;
using static Game.Data.Building;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Newtonsoft.Json;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Orders
{
	[Scriptable]
	[Component("Buildings/Orders/", false)]
	public class ModularComponent : OrderComponent, IFastAccess
	{
		#region CONSTRUCTORS

		public ModularComponent()
			: this(EType.Modular) { }

		/// <summary>
		/// Lets derived components reuse the modular fill logic under their own EType.
		/// </summary>
		protected ModularComponent(EType type)
			: base(type) { }

		#endregion

		#region PROPERTIES

		protected override IOrderProgressionTable ProgressionTable =>
			new ModularOrderProgressionTable(Data.OrderProgressionID);

		protected ModularOrderProgression ModularProgression => Progression as ModularOrderProgression;
		public override bool IsAtomicOrder => false;
		public override bool CanCancelOrder => true;
		public override bool AutoCompleteOrder => true;
		public override bool AutoClaimOrder => true;

		#endregion

		#region METHODS

		/// <summary>
		/// Cash and XP scale linearly with amount; for example, amount 3 and OrderCashReward 20
		/// give 60 cash before ModifyBaseRewardsSeparately adjusts cash and xp by reference.
		/// Adjusting first keeps the order total and the per-entry table equal.
		/// </summary>
		private void _AddOrderEntry(ModularOrderProgression prog, Random rng, Token token, int amount, BaseTokenTable recipe,
			BaseTokenTable rewards, IList<ITokenTable> entriesRewards)
		{
			var cash = amount*token.OrderCashReward;
			var xp = amount*token.OrderXPReward;

			var entryRewards = new BaseTokenTable();

			ModifyBaseRewardsSeparately(prog, rng, ref cash, ref xp);

			recipe.FastAdd(token, amount);
			rewards.Add(token.SellCurrency, cash);
			rewards.Add(Token.PrimaryXPToken, xp);

			entryRewards.FastAdd(token.SellCurrency, cash);
			entryRewards.FastAdd(Token.PrimaryXPToken, xp);
			entriesRewards.Add(entryRewards);
		}

		protected override void FillOrder(Order order)
		{
			var tokens = new BaseTokenTable();
			var rewards = new BaseTokenTable();
			var entriesRewards = new List<ITokenTable>();
			// The same seed yields the same draw sequence, so reordering or adding rnd calls below
			// changes what existing seeds produce.
			var rnd = new Random(order.Seed);
			var prog = GetProgression(order.Level) as ModularOrderProgression;

			var tokenPool = SelectTokens(order, out var selCharacter, prog.FindableTokens, prog.UnlockedTokens);

			// Random.Next excludes its upper bound, so the + 1 makes MaxNumEntries and
			// MaxNumTokens reachable.
			var entries = rnd.Next(prog.MinNumEntries, prog.MaxNumEntries + 1);
			var amount = rnd.Next(1, prog.MaxNumTokens + 1);
			// Example: level 10 with a ratio of 1.5 gives diffMin 10, diffMax 15 and a starting
			// budget of 15.
			var diffRatio = rnd.NextDouble()*(prog.MaxDifficulty - prog.MinDifficulty) + prog.MinDifficulty;
			var diffMin = order.Level;
			var diffMax = (int) Math.Round(order.Level*diffRatio);
			var diffLimit = diffMax;
			var usedTokens = new HashSet<int>();

			var filtered = new List<Token>();

			for (var i = 0; i < entries; ++i)
			{
				if (diffLimit <= 0)
					break; // Don't add any more entries

				if (i == 0)
				{
					// Only the first entry has a floor of diffMin/2, which uses integer division,
					// so level 10 needs at least 5 and level 1 needs at least 0.
					filtered = tokenPool
						.Where(
							token =>
								token.CalcOrderDifficulty(amount) >= diffMin/2 &&
								token.CalcOrderDifficulty(amount) <= diffMax).ToList();
				}
				else
				{
					// Later entries only need to fit the remaining budget and must not repeat a
					// token index already used.
					filtered = tokenPool
						.Where(token => token.CalcOrderDifficulty(amount) <= diffLimit && !usedTokens.Contains(token.Index))
						.ToList();
				}

				if (filtered.Count > 0)
				{
					var token = filtered[rnd.Next(filtered.Count)];
					_AddOrderEntry(prog, rnd, token, amount, tokens, rewards, entriesRewards);
					usedTokens.Add(token.Index);
					// The budget shrinks by the rounded difficulty: with 15 left, a token of
					// difficulty 6.4 leaves 9. Once the budget is zero or below, the check at the
					// loop's top ends it.
					diffLimit -= (int) Math.Round(token.CalcOrderDifficulty(amount));
				}
				else
				{
					break; // No matching tokens, don't add any more entries
				}
			}

			// If no entry was added, FillModular is not called and the order stays unfilled.
			if (tokens.Count > 0)
			{
				AddExtraRewards(prog, rnd, tokens, rewards);
				order.FillModular(tokens, rewards, entriesRewards, false, selCharacter);
			}
		}

		#endregion

		#region IFastAccess

		void
			IFastAccess.
			SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				base.SetFastValue(token, level - 1, value);
			else
			{
				var key = token;
			}
		}

		object
			IFastAccess.
			GetFastValue(int token, int level)
		{
			object __v;

			// A nonzero level is forwarded to the base with one step removed.
			if (level != 0)
				__v = base.GetFastValue(token, level - 1);

			else
				switch (token % 0x10000)
				{
					case 1:
						__v = ProgressionTable;
						break;
					case 2:
						__v = ModularProgression;
						break;
					case 3:
						__v = IsAtomicOrder;
						break;
					case 4:
						__v = CanCancelOrder;
						break;
					case 5:
						__v = AutoCompleteOrder;
						break;
					case 6:
						__v = AutoClaimOrder;
						break;
					default:
						throw new FastAccessException(token);
				}

			return __v;
		}

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetFastAccessToken(FastTokenKey
			fastTokenKey, int level)
		{
			// Indices 1–6 match the cases in GetFastValue, so adding a member needs an entry in
			// both places.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(6)
			{
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"ProgressionTable")] = 1,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"ModularProgression")] = 2,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"IsAtomicOrder")] = 3,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"CanCancelOrder")] = 4,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"AutoCompleteOrder")] = 5,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.ModularComponent",
					"AutoClaimOrder")] = 6
			};

			int __v;
			// A miss goes to OrderComponent's lookup with level + 1; a hit returns the index with
			// the level in bits 24 and up.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out __v))
				__v = OrderComponent.GetFastAccessToken(fastTokenKey, level + 1);

			else
				__v |= (level << 0x18);

			return (__v);
		}

		#endregion
	}
}
