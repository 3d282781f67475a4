/*
 * Counts category tokens collected by the player and points hints at the buildings that produce
 * them. TokenCategoryTaskInfo selects active tokens whose ID contains ParamID and derives a map
 * building and a building-data hint from their origins. When no origin is found it falls back to
 * the base hints. CollectTokenCategoryTaskInfo adds only quantity increases from valid deposits to
 * its counter, capped at TotalAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data;
using static Game.Data.Buildings;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Progression
{
	[Serializable]
	public abstract class TokenCategoryTaskInfo : BaseTokenTaskInfo
	{
		public string CategoryID => Data.ParamID;
        
		public TokenCategoryTaskInfo() : base(ECheckType.ByCategory) {}

		protected IEnumerable<Token> GetTokens() => Tokens.ActiveTokens.Where(t => t.ID.Contains(CategoryID));

		/// <summary>
		/// Among the distinct origin buildings of all matching tokens, the one with the lowest
		/// UnlockLevel wins.
		/// </summary>
		protected override Components.Gameplay.Buildings.Generic.BuildingComponent CalcHint() => GetTokens()
																									.SelectMany(t => t.DetermineOrigin(Owner.Context.World, out _))
																									.Distinct()
																									.OrderBy(b => b.Data.UnlockLevel)
																									.FirstOrDefault() ?? base.CalcHint();

		protected override Data.Building CalcAltHint() => GetTokens()
			.Select(t => {
				t.DetermineOrigin(Owner.Context.World, out var building);
				return building;
			})
			.Where(b => b != null)
			.OrderBy(b => b.UnlockLevel)
			.FirstOrDefault() ?? base.CalcAltHint();
	}
    
    [Serializable]
	public class CollectTokenCategoryTaskInfo : TokenCategoryTaskInfo, IDailyTask
	{
        private int counter = 0;

        [SerializeIgnore]
        public int Counter { get => counter; set => counter = value; }

        public override int CurrentAmount => counter;

		public override string Message => GetLabelID("task.todo_collect_material_part").LocString(TotalAmount);

		protected override void OnTokenChanged(int oldQty, int newQty, InventoryComponent.OperationContext.EReason reason) 
		{
			base.OnTokenChanged(oldQty, newQty, reason);

			// Example: TotalAmount 10, counter 7, quantity going from 3 to 8 adds 5, the cap gives
			// 10 and the task completes; decreases and invalid reasons are ignored.
			if (!IsCompleted && newQty > oldQty && IsValidDeposit(reason)) {
				counter = Math.Min(TotalAmount, counter + (newQty - oldQty));
				if (counter >= TotalAmount) {
					Complete();
				} else {
					Progress();
				}
			}
		}
	}
}
