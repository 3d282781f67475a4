/*
 * Builds ShopItemReport values for buildings, choosing per building between a shop report and a
 * storage report by whether the inventory holds that building's token. Shop reports combine the
 * inventory and player profiles reached through Game.GameDll.World with counts and costs from
 * stage.World, and derive a purchase state from lock state and the building limit. Building a shop
 * report for a building at its limit also marks that building as seen on the player profile, so
 * producing reports has a side effect.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities
{
    public class ShopUtils
    {
        /// <summary>
        /// One row of shop data: GetShopItemReport sets state to CanBuy, LevelLocked or MaxReached,
        /// and GetInventoryItemReport always sets Storage.
        /// </summary>
        public struct ShopItemReport
        {
            public enum State
            {
                CanBuy,
                LevelLocked,
                ProjectLocked,
                MaxReached,
                Storage,
            }
            public State state;
            public Building building;
            /// <summary>
            /// For shop reports this is the number of buildings counted in the world; for storage
            /// reports it is the token count held in the inventory.
            /// </summary>
            public int amountOwned;
            public int maxAmount;
            public int playerLevel;
            /// <summary>
            /// First entry of the building's cost table, or null when that table is null or empty.
            /// </summary>
            public Game.Utils.TokenTables.ITokenTableEntry cost;
        }

        /// <summary>
        /// Returns one report per building, in input order: a positive token count gives a storage
        /// report, and zero or less gives a shop report.
        /// </summary>
        public static List<ShopItemReport> GetAllShopItemReports(IEnumerable<Building> buildings, Stage stage, InventoryComponent inventory)
        {
            var result = new List<ShopItemReport>();
            foreach (var building in buildings)
            {
                var count = inventory.GetToken(building.Token);

                if (count > 0)
                {
                    result.Add(GetInventoryItemReport(building, stage, inventory));
                }
                else
                {
                    result.Add(GetShopItemReport(building, stage, inventory));
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps only buildings whose inventory token count is exactly zero.
        /// </summary>
        public static List<ShopItemReport> GetShopItemReports(IEnumerable<Building> buildings, Stage stage, InventoryComponent inventory)
        {
            var result = new List<ShopItemReport>();
            foreach (var building in buildings)
            {
                var storageCount = inventory.GetToken(building.Token);

                if (storageCount == 0)
                {
                    result.Add(GetShopItemReport(building, stage, inventory));
                }
            }
            return result;
        }

        public static ShopItemReport GetShopItemReport(Building building, Stage stage, InventoryComponent inventory)
        {
            var result = new ShopItemReport();
            result.building = building;
            result.maxAmount = BuildingComponent.GetMaximumNumberOfBuildings(building, Game.GameDll.World.GetInventoryProfile());
            result.amountOwned = BuildingComponent.GetNumberOfBuildings(building, stage.World, false);
            result.playerLevel = Game.GameDll.World.GetPlayerProfile().Level;
            result.cost = building.GetCostTable(stage.World, false)?.FirstOrDefault();

            var lockState = building.LockState(inventory, stage.World.GetPlayerProgression());

            // Locks are checked first, so a locked building reports LevelLocked even at its
            // maximum; level and progression locks both map to LevelLocked.
            if (lockState == ELockState.LockedByLevel || lockState == ELockState.LockedByProgression)
            {
                result.state = ShopItemReport.State.LevelLocked;
            }
            else if (result.amountOwned >= result.maxAmount)
            {
                // Applies when the owned count meets or exceeds the limit, for example 3 owned
                // with a maximum of 3.
                result.state = ShopItemReport.State.MaxReached;

                // temp 'read seen'
                var profile = Game.GameDll.World.GetPlayerProfile();
                if(profile != null)
                {
                    profile.MarkBuildingAsSeen(new List<string>() { building.Id });
                }
            }
            else
            {
                result.state = ShopItemReport.State.CanBuy;
            }

            return result;
        }

        public static List<ShopItemReport> GetInventoryItemReports(IEnumerable<Building> buildings, Stage stage, InventoryComponent inventory)
        {
            var result = new List<ShopItemReport>();
            foreach (var building in buildings)
            {
                var count = inventory.GetToken(building.Token);

                if (count > 0)
                {
                    result.Add(GetInventoryItemReport(building, stage, inventory));
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a storage report without checking locks or limits; amountOwned is the inventory
        /// token count, not the world count.
        /// </summary>
        public static ShopItemReport GetInventoryItemReport(Building building, Stage stage, InventoryComponent inventory)
        {
            var result = new ShopItemReport();
            result.building = building;
            result.maxAmount = BuildingComponent.GetMaximumNumberOfBuildings(building, Game.GameDll.World.GetInventoryProfile());
            result.amountOwned = inventory.GetToken(building.Token);
            result.playerLevel = Game.GameDll.World.GetPlayerProfile().Level;
            result.cost = building.GetCostTable(stage.World, false)?.FirstOrDefault();
            result.state = ShopItemReport.State.Storage;

            return result;
        }
    }
}
