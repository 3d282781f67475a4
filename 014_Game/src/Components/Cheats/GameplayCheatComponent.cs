/*
 * Gathers gameplay and inventory cheats: static flags marked Debug are read elsewhere, and static
 * actions reach the live instance through Inst. GiveToken changes inventory according to the
 * increment and decrement flags. The instance turns off saving on create, is passed to SafeLoader
 * after post-start and is cleared from it on stop.
 */
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using System.ComponentModel;
using System.Linq;

namespace Game.Components.Cheats
{
	[Component("Cheats/", false)]
	public class GameplayCheatComponent : BaseCheatComponent
	{
		#region Properties
		public static SafeLoader<GameplayCheatComponent> SafeLoader { get; } = new SafeLoader<GameplayCheatComponent>();

		/// <summary>
		/// Searches the world root on every access and yields null when there is no world, so
		/// callers must handle null.
		/// </summary>
		public static GameplayCheatComponent Inst => GameDll.World?.Root.FindComponent<GameplayCheatComponent>();

		[Debug("Gameplay")]
		public static bool GP_FastConstruction { get; set; }

		[Debug("Gameplay")]
		public static bool GP_FastProduction { get; set; }

		[Debug("Gameplay")]
		public static bool GP_FastOrder { get; set; }

		[Debug("Gameplay")]
		public static bool GP_RandomDrop { get; set; }

		[Debug("Gameplay")]
		public static bool DBG_DumpOrder { get; set; }

		[Debug("Gameplay")]
		public static bool GP_UnlimitedShopRefresh { get; set; }

		[Debug("Gameplay")]
		public static void GP_UnlockAllExpansions()
		{
			// With no instance, world stays null and the unlock does nothing.
			var world = Inst?.World;
			if (world != null && world.Root != null)
			{
				foreach (var exp in world.Root.FindComponents<MapExpansionComponent>(GameExt.FindDirection.Leaf))
				{
					exp.DEBUG_Unlock();
				}
			}
		}

		[Debug("Inventory")]
		public static bool INV_IncrementToken { get; set; }

		[Debug("Inventory")]
		public static bool INV_DecrementToken { get; set; }

		[Debug("Inventory")]
		public static void INV_RemoveAll()
		{
			var cheats = Inst;
			// Without an instance this falls back to an empty sequence, so the SelectMany below
			// still runs and nothing is zeroed.
			var storages = cheats?.Map.GetBuildings(recurse: true).OfType<StorageComponent>() ?? Enumerable.Empty<StorageComponent>();
			var inventory = cheats?.Inventory;

			// ToList takes a snapshot first, so zeroing tokens inside the loop does not change the
			// sequence being read.
			var content = storages.SelectMany(s => s.StoredTokens).ToList();
			if (inventory != null)
				for (int i = 0, l = content.Count; i < l; i++)
					inventory.DEBUG_SetToken(content[i].Token.Id, 0);
		}

		public void GiveToken(string tokenId, int quantity)
		{
			var token = tokenId.ToToken();

			// Does nothing unless at least one direction flag is set and quantity is positive.
			if (token != null && quantity > 0 && Inventory != null && (INV_IncrementToken || INV_DecrementToken))
			{
				var content = new BaseTokenTable(token, quantity);

				// Marked with the cheat reason so deposit and withdraw take it as a cheat
				// change.
				var ctxt = new InventoryComponent.OperationContext(content, InventoryComponent.OperationContext.EReason.CHEAT,
					origin: Inventory.GetStorageForToken(token)?.GameObject);

				// Increment wins when both flags are set: with quantity 5, five tokens are
				// deposited and none withdrawn.
				if (INV_IncrementToken)
					Inventory.Deposit(ctxt);
				else
					Inventory.Withdraw(ctxt);
			}
		}
		#endregion

		#region Delegates
		public delegate void OnRefreshHUD();

		[Param] public OnRefreshHUD RefreshHUD;
		#endregion

		#region Methods
		protected override void OnCreate()
		{
			base.OnCreate();

			// Cheats can never be saved
			GameObject.CanSave = false;
		}

		public override void OnPostStart()
		{
			base.OnPostStart();

			// Raised only after base post-start has run.
			SafeLoader.RaiseLoad(this);
		}

		public override void OnStop()
		{
			SafeLoader.ClearInstance(this);

			base.OnStop();
		}

		#endregion
		#region Debug Options
		[Browsable(true)]
		[TemplateIgnore(true)]
		public bool ShowRaceButton { get; set; } = false;
		#endregion
	}
}
