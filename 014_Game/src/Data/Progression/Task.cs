/*
 * Describes a single progression task: a type, up to two target ids with amounts, and rewards.
 * Rows loaded from tables fill the properties directly, and two constructors build tasks in code.
 * Rewards returns the code-supplied ITokenTable when one was given and RewardTable otherwise.
 * TypeID and RewardTableID are table-facing aliases that read and write Type and RewardTable.
 */
using System;

using Game.Data.Generic;

namespace Game.Data.Progression
{
	public class Task : BaseData
	{
		/// <summary>
		/// string.Format prints a null ParamID2 as empty, so a task built with ShopBuy, "a", 3 and
		/// no second parameter prints "Task: ShopBuy &gt; a,=3,0".
		/// </summary>
		public override string ToString() => string.Format("Task: {0} > {1},{2}={3},{4}", Type, ParamID,ParamID2, ParamAmount, ParamAmount2);

		/// <summary>
		/// Members take numeric values in declaration order from UNKNOWN = 0. Inserting a member
		/// before COUNT shifts the value of every member after it.
		/// </summary>
		public enum EType
		{
			UNKNOWN = 0,
			GetToken,
			CollectToken,
			CollectTokenTimed,
			CollectTokenByType,
			CollectTokenByOrigin,
			CollectTokenByCategory,
			ReachLevel,
			SpendToken,
			UnveilBuilding,
			BuildingCount,
			BuildingCountByType,
			BuildingMove,
			BuildingUpgrade,
			ObstructionClear,
			OrderDelivery,
			OrderTimedDelivery,
			ShopBuy,
			ShopSpend,
			MarketBuy,
			MarketSell,
			MarketBuyNPC,
			MarketAdvertise,
			CarUnlock,
			CarRankUp,
			CarMaxRank,
			CarStatUp,
			CarTierUp,
			CarMaxTier,
			EventLevelUp,
			EventMaxLevel,
			ClanJoin,
            BuyExpansion,
            DrawRoad,
            CompleteRace,
            DailyLogin,
            ShopToken,
			COUNT,
		}

		#region From Tables
		

		// Param ID: define target/token id
		public string ParamID { get; set; } = string.Empty;
		// Param amount
		public int ParamAmount { get; set; } = 0;

		// Second parameter
		public string ParamID2 { get; set; } = null;

		// Second parameter's amount
		public int ParamAmount2 { get; set; } = 0;

		// Reward table
		public TokenTable RewardTable { get; set; } = new TokenTable();

		/// <summary>
		/// Reads and writes through RewardTable's string value instead of replacing the table
		/// object, so it needs RewardTable to be non-null.
		/// </summary>
		public string RewardTableID { get => RewardTable.Value; set => RewardTable.SetValue(value); }

		public string ImagePath { get; set; } = string.Empty;

		public string LabelID { get; set; } = string.Empty;

		public string FinderHint { get; set; } = null;
		#endregion From Tables


		/// <summary>
		/// Both names share one backing value, so a table column named TypeID ends up in Type.
		/// </summary>
		public EType TypeID { get => Type; set => Type = value; }

		// Original type from tables
		public EType Type { get; set; } = EType.UNKNOWN;

		/// <summary>
		/// Allows all rewards to be set in code.
		/// </summary>
		private Utils.TokenTables.ITokenTable _Rewards { get; set; } = null;

		/// <summary>
		/// The code-set table takes priority. A task loaded from tables never sets _Rewards, so it
		/// always falls through to RewardTable.
		/// </summary>
		public Utils.TokenTables.ITokenTable Rewards => _Rewards != null ? _Rewards : RewardTable;

		// CTOR
		public Task() : base()
		{
		}

		/// <summary>
		/// Used for creating objectives in code.
		/// </summary>
		public Task(EType type, string paramId, int paramAmount, TokenTable rewards, string paramId2 = null, int paramAmount2 = 0, string finderHint = null)
		{
			Type = type;

			ParamID = paramId;
			ParamID2 = paramId2;

			ParamAmount=paramAmount;
			ParamAmount2 = paramAmount2;

			RewardTable = rewards;
			FinderHint = finderHint;
		}

		/// <summary>
		/// Used for creating objectives in code.
		/// </summary>
		public Task(EType type, string paramId, int paramAmount, Utils.TokenTables.ITokenTable rewards, string paramId2 = null, int paramAmount2 = 0, string finderHint = null)
			: this(type, paramId, paramAmount, (TokenTable)null, paramId2, paramAmount2, finderHint)
		{
			// The chained constructor stores a null TokenTable in RewardTable, so this task
			// exposes only these rewards through Rewards.
			_Rewards = rewards;
		}
	}
}
