using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils.Extensions;

namespace Game.Data.Economy
{
	/// <summary>
	/// Garage variant of atomic orders that can also turn a row into a special order using the
	/// S-prefixed fields.
	/// </summary>
	public class GarageOrderProgression : AtomicOrderProgression
	{
		/// <summary>
		/// The special counter number that will give a special garage order.
		/// Should probably never be below 4
		/// </summary>
		public int SpecialOrderCounter { get; set; } = -1;

		public TokenCell ExtraRewardTokenID { get; set; }
		public Token ExtraRewardToken { get { return ExtraRewardTokenID?.Data; } }
		
		public int ExtraRewardAmount { get; set; }

		/// <summary>
		/// This garage order entry will give out a specified character
		/// </summary>
		public CharacterCell SpecialCharacterID { get; set; }

		public Character SpecialCharacter { get { return SpecialCharacterID?.Data; } }

		/// <summary>
		/// If this garage order is special, can it find tokens?
		/// </summary>
		public bool SFindableTokens { get; set; }
		
		/// <summary>
		/// If this garage order is special, what's the quantity of special key rewards
		/// </summary>
		public int SKeyRewardQty { get; set; }

		/// <summary>
		/// If this garage order is special, what's the token chance of the simple token pool for this level
		/// </summary>
		public float SSimpleChance { get; set; } = 0;

		/// <summary>
		/// Max entries to pick from Simple pool
		/// </summary>
		public int SMaxEntries { get; set; } = 0;

		/// <summary>
		/// Max amount per entry from Simple pool
		/// </summary>
		public int SMaxAmount { get; set; } = 0;

		public GarageOrderProgression() : base()
		{
		}

		/// <summary>
		/// Base constructor copies the shared fields; this copies the garage-only ones declared on
		/// this type.
		/// </summary>
		public GarageOrderProgression(GarageOrderProgression other) : base(other)
		{
			this.CopyInstance(typeof(GarageOrderProgression), other, this);
		}

		/// <summary>
		/// Returns a copy of the row in which the S-prefixed values overwrite the normal ones. Key
		/// reward min and max are both set to SKeyRewardQty, so the key quantity is fixed. The
		/// source row is left unchanged.
		/// </summary>
		public static GarageOrderProgression GenerateSpecialProgression(GarageOrderProgression prog)
		{
			GarageOrderProgression generated = new GarageOrderProgression(prog)
			{
				FindableTokens = prog.SFindableTokens,
				KeyRewardMinQty = prog.SKeyRewardQty,
				KeyRewardMaxQty = prog.SKeyRewardQty,
				SimpleChance = prog.SSimpleChance,
				MaxEntries = prog.SMaxEntries,
				MaxAmount = prog.SMaxAmount,
			};

			return generated;
		}
	}
}
