/*
 * Per-level order progression row: order count, difficulty range, cancel, complete and claim
 * delays, a fallback token, and min–max ranges for key, BPC and blueprint rewards. It also holds
 * five optional extra token rewards and SC and XP multiplier ranges. Derived progressions add
 * their own fields and copy constructors. GetExtraRewards reduces the five reward slots to the
 * usable ones.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils.Extensions;
using System.Collections.Generic;

namespace Game.Data.Economy
{
	public class OrderProgression : BaseData
	{
		public int Level { get; set; }

		public int NumOrders { get; set; } = 1;
		public float MinDifficulty { get; set; } = 1f;
		public float MaxDifficulty { get; set; } = 1f;
		
		public bool FindableTokens { get; set; }
		public bool UnlockedTokens { get; set; }

		public TimeCell CancelDelay { get; set; } = new TimeCell(0, TimeCell.ESpanType.Seconds);

		public TimeCell CompleteDelay { get; set; } = new TimeCell(0, TimeCell.ESpanType.Seconds);

		public TimeCell ClaimDelay { get; set; } = new TimeCell(0, TimeCell.ESpanType.Seconds);

		public TokenCell FallbackTokenID { get; set; }
		public Token FallbackToken { get { return FallbackTokenID?.Data; } }

		public bool GiveToolReward { get; set; }


		public int KeyRewardMinQty { get; set; }
		public int KeyRewardMaxQty { get; set; }

		public int BPCRewardMinQty { get; set; }
		public int BPCRewardMaxQty { get; set; }

		public int BlueprintRewardMinQty { get; set; }
		public int BlueprintRewardMaxQty { get; set; }

		public TokenCell Reward1Token { get; set; }
		public int Reward1MinQty { get; set; }
		public int Reward1MaxQty { get; set; }

		public TokenCell Reward2Token { get; set; }
		public int Reward2MinQty { get; set; }
		public int Reward2MaxQty { get; set; }

		public TokenCell Reward3Token { get; set; }
		public int Reward3MinQty { get; set; }
		public int Reward3MaxQty { get; set; }

		public TokenCell Reward4Token { get; set; }
		public int Reward4MinQty { get; set; }
		public int Reward4MaxQty { get; set; }

		public TokenCell Reward5Token { get; set; }
		public int Reward5MinQty { get; set; }
		public int Reward5MaxQty { get; set; }

		public float SCMinMultiplier { get; set; } = 1f;
		public float SCMaxMultiplier { get; set; } = 1f;

		public float XPMinMultiplier { get; set; } = 1f;
		public float XPMaxMultiplier { get; set; } = 1f;

		public OrderProgression() : base()
		{
		}

		/// <summary>
		/// Copies the fields of other declared for OrderProgression through CopyInstance. Derived
		/// copy constructors chain here first, then copy the fields of their own type.
		/// </summary>
		public OrderProgression(OrderProgression other) : base()
		{
			this.CopyInstance(typeof(OrderProgression), other, this);
		}

		/// <summary>
		/// A slot is usable only when its cell resolves to a token and 0 &lt; min &lt;= max. For
		/// example, min 0 or min 2 with max 1 is dropped.
		/// </summary>
		private bool _IsValid(TokenCell tokenCell, int minQty, int maxQty)
		{
			return tokenCell?.Data != null && minQty > 0 && maxQty > 0 && minQty <= maxQty;
		}

		/// <summary>
		/// Yields usable slots as tuples in order 1 to 5. An invalid slot is skipped without
		/// affecting later slots, so a row where only slot 3 is set yields one tuple.
		/// </summary>
		public IEnumerable<(Token Token, int MinQty, int MaxQty)> GetExtraRewards()
		{
			if (_IsValid(Reward1Token, Reward1MinQty, Reward1MaxQty))
				yield return (Reward1Token.Data, Reward1MinQty, Reward1MaxQty);

			if (_IsValid(Reward2Token, Reward2MinQty, Reward2MaxQty))
				yield return (Reward2Token.Data, Reward2MinQty, Reward2MaxQty);

			if (_IsValid(Reward3Token, Reward3MinQty, Reward3MaxQty))
				yield return (Reward3Token.Data, Reward3MinQty, Reward3MaxQty);

			if (_IsValid(Reward4Token, Reward4MinQty, Reward4MaxQty))
				yield return (Reward4Token.Data, Reward4MinQty, Reward4MaxQty);

			if (_IsValid(Reward5Token, Reward5MinQty, Reward5MaxQty))
				yield return (Reward5Token.Data, Reward5MinQty, Reward5MaxQty);
		}
	}
}
