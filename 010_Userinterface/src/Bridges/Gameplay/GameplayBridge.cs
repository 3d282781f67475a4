/*
 * Connects the UI to building and token logic in the game world. It starts placement previews for
 * buildings within their count limit, removes buildings, and relays token crafting progress to UI
 * listeners. It shows a HUD message when claiming a token fails because the inventory is full, and
 * answers shop queries about listed and unseen buildings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Utils.Extensions;

using UserInterface.Menus.HUD;
using UserInterface.Managers;
using Game.Utils;
using Game.Components.Gameplay.Utils;
using Ixtarex;
using Game;
using Game.Data.Extensions;
using static Game.Data.Buildings;
using Game.Data.Generic;
using UserInterface.Utilities;

namespace UserInterface.Bridges.Gameplay
{
    class GameplayBridge : Bridge
    {
		public event System.EventHandler TokenCraftingProgressedEvent;

		public PlayerProfileComponent PlayerProfile => Game.GameDll.World.GetPlayerProfile();

		public GameplayBridge(UserInterface.Managers.RootManager root) : base(root)
        {
        }

		/// <summary>
		/// Re-raises the event with this bridge as the sender, so UI code can subscribe here
		/// instead of to gameplay objects.
		/// </summary>
		public void OnTokenCraftingProgressEvent(object sender, System.EventArgs eventArgs)
		{
			TokenCraftingProgressedEvent?.Invoke(this, eventArgs);
		}

        public void CraftBuilding(string buildingID, Vector2 position)
        {
            Building building = buildingID.ToBuilding();
            int currentNumberOfBuildings = BuildingComponent.GetNumberOfBuildings(building, Stage.World);
            int maxNumberOfBuildings = BuildingComponent.GetMaximumNumberOfBuildings(building, Stage.World.GetInventoryProfile());
            // Placement starts only while the count is below the maximum. For example, 3 placed
            // out of a maximum of 3 does nothing and shows no message.
            if (currentNumberOfBuildings < maxNumberOfBuildings)
            {
                LayoutManagement layoutManagement = Stage.World.GetLayoutManagement();
                layoutManagement.StartMovePreview(building, position);
                Root.UITouchManager.CallOnTouchBegin(position);
            }
        }

        public void RemoveBuilding(BuildingComponent building)
        {
            building.Map.RemoveBuilding(building, true);
        }

		public void ClaimTokenFailed(Object sender, GameError args)
		{
			// Other error types are ignored. A missing root, menu layer or HUD skips the message
			// silently.
			if (args is InventoryComponent.InventoryFullGameError)
			{
                HUD hud = Root?.LayerMenus?.GetChildByName(HUD.ControlName) as HUD;
                hud?.ShowTimedMessage(args.Message, 0xFFFFFF, 3000);
			}
		}

        public IEnumerable<string> GetHiligthedTab()
        {
            // Yields each distinct menu type that has at least one never-seen building, dropping
            // ids that don't map to a building with a menu type.
            return PlayerProfile.NeverSeenBuildings_v2.Select(b => b?.ToBuilding()?.MenuTypeID).Distinct().Where(b => b != null);
        }

        public int GetNumberOfNotif(string menuTypeId)
        {
            // Counts never-seen buildings in this menu that have none placed in the world yet; a
            // missing profile gives 0.
            return PlayerProfile?.NeverSeenBuildings_v2.Where(b => b?.ToBuilding()?.MenuTypeID == menuTypeId && BuildingComponent.GetNumberOfBuildings(b?.ToBuilding(), Stage.World, false) == 0).Count() ?? 0;
        }
		
		public IEnumerable<Building> GetBuildingsWithMenuIdForInventory(string menuId)
		{
			IEnumerable<Building> returned = Game.Data.Buildings.Table.Where(b => b.IsDataScopeActive && b.MenuTypeID == menuId)
			.OrderBy(b => b.UnlockLevel).ThenBy(b => b.Index);
			return returned;
		}

		public IEnumerable<Building> GetBuildingsWithMenuId(string menuId)
		{
			// Unlike the inventory version, this also requires ShowInShop and lets a debug flag
			// include buildings outside the active data scope. Both versions sort by unlock level,
			// then by index.
			IEnumerable<Building> returned = Game.Data.Buildings.Table
				.Where(b => (b.IsDataScopeActive || UserInterface.Utilities.MenuUtils.s_dbgShowObstructionInShop) && b.MenuTypeID == menuId && b.ShowInShop)
				.OrderBy(b => b.UnlockLevel).ThenBy(b => b.Index);
			return returned;
		}
		public bool ShowShopNotification => (PlayerProfile?.NeverSeenBuildings_v2.Count ?? 0) > 0;

        public void MarkBuildingAsSeen(List<string> curBuildings)
        {
            PlayerProfile?.MarkBuildingAsSeen(curBuildings);
        }
    }
}
