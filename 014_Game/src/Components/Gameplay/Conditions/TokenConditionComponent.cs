/*
 * A condition that holds when the inventory contains at least Quantity of the chosen Token. Once
 * the inventory loads, it listens for token changes and requests a refresh only when the changed
 * token matches.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.ComponentModel;
using Game.Components.Gameplay.Conditions.Contexts;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using LogLevel = Ixtarex.Logs.LogLevel;
using Ixtarex.Util;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Attributes;

namespace Game.Components.Gameplay.Conditions
{
	[Component("Conditions/", false)]
	public class TokenConditionComponent : BaseConditionComponent
	{
		[TemplateOverride(true)]
		[Category("002.Condition (Token)")]
		[Choice("TokenChoices")]
		[Browsable(true)]
		public string Token { get; set; } = string.Empty;

		[Category("002.Condition (Token)")]
		[TemplateOverride(true)]
		[Browsable(true)]
		public int Quantity { get; set; } = 0;

		/// <summary>
		/// A missing inventory counts as zero. In that case a Quantity of 0 still holds and any
		/// positive Quantity fails.
		/// </summary>
		protected int InventoryQuantity => Inventory?.GetToken(this.Token) ?? 0;
		public Dictionary<string, string> TokenChoices => Tokens.Choices;

		/// <summary>
		/// Example: Quantity 3 with 2 held is false. A change to 3 fires Inv_OnTokenChanged, the
		/// context refreshes, and the condition becomes true.
		/// </summary>
		public override bool IsTrue => InventoryQuantity >= Quantity;

		private void Inv_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
		{
			// Changes to other tokens cannot affect IsTrue, so they trigger no refresh.
			if (token.Id == this.Token)
			{
				ConditionRefreshed();
			}
		}

		public override void OnPostStart()
		{
			base.OnPostStart();
			InventoryComponent.SafeLoader.OnLoad(this, inv => 
			{
				inv.OnTokenChanged += Inv_OnTokenChanged;
				ConditionRefreshed();
			});
		}

		public override void OnStop()
		{
			// Unsubscribes through the current Inventory property, not through the object passed
			// to the load callback.
			if (this.Inventory != null)
			{
				this.Inventory.OnTokenChanged -= Inv_OnTokenChanged;
			}
			base.OnStop();
		}
	}
}
