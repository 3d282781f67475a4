using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils.TokenTables;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The analytics piece of GameExt: the player's progress, the transaction and the products
    /// that the game's DeltaDNA events carry, and their recording.
    /// </summary>
    public static partial class GameExt
    {
        /// <summary>
        /// The player's level and experience; a missing profile adds nothing.
        /// </summary>
        public static GameEvent AddPlayerProgress(this GameEvent self, PlayerProfileComponent player)
        {
            if (player != null)
            {
                self.AddParam("userLevel", player.Level)
                    .AddParam("userXP", player.XP);
            }
            return self;
        }

        public static GameEvent AddPlayerProgress(this GameEvent self, World world)
            => self.AddPlayerProgress(world?.GetPlayerProfile());

        /// <summary>
        /// The progress of a profile that has none yet, as after a reset.
        /// </summary>
        public static GameEvent AddEmptyPlayerProgress(this GameEvent self, PlayerProfileComponent player)
            => self.AddParam("userLevel", 0).AddParam("userXP", 0);

        /// <summary>
        /// The transaction's type, name and, when there is one, location; a component or game
        /// object stands for the building it belongs to.
        /// </summary>
        public static GameEvent AddTransaction(this GameEvent self, string type, string name, object location = null)
        {
            self.AddParam("transactionType", type ?? string.Empty)
                .AddParam("transactionName", name ?? string.Empty);
            var locationName = LocationName(location);
            if (!string.IsNullOrEmpty(locationName))
                self.AddParam("transactionLocation", locationName);
            return self;
        }

        public static GameEvent AddTransaction(this GameEvent self, string type, InventoryComponent.OperationContext context, object location = null)
            => self.AddTransaction(type, context?.TrackName, location);

        static string LocationName(object location)
        {
            switch (location)
            {
                case null:
                    return null;
                case string name:
                    return name;
                case Component component:
                    return LocationName(component.GameObject);
                case GameObject gameObject:
                    return gameObject.GetComponent<BuildingComponent>()?.BuildingID ?? gameObject.Name;
                default:
                    return location.ToString();
            }
        }

        /// <summary>
        /// A product of the tokens; with added, the amounts are inventory changes (withdrawals
        /// negative) and are reported as their size.
        /// </summary>
        public static GameEvent AddProduct(this GameEvent self, string name, IEnumerable<Game.Utils.TokenTables.ITokenTableEntry> tokens = null, bool added = true)
            => self.AddParam(name, new Product().AddTokens(tokens, added));

        public static GameEvent AddProduct(this GameEvent self, string name, Token token, int amount, bool added = true)
            => self.AddParam(name, new Product().AddToken(token, added ? Math.Abs(amount) : amount));

        /// <summary>
        /// One item that is not a token, such as a market slot.
        /// </summary>
        public static GameEvent AddProduct(this GameEvent self, string name, string itemName, string itemType, int amount, bool added = true)
            => self.AddParam(name, new Product().AddItem(itemName, itemType, added ? Math.Abs(amount) : amount));

        /// <summary>
        /// The building a game object (or the component's object) is, as one item.
        /// </summary>
        public static GameEvent AddProduct(this GameEvent self, string name, GameObject origin)
        {
            var product = new Product();
            var building = origin?.GetComponent<BuildingComponent>();
            if (building != null)
                product.AddItem(building.BuildingID, "Building", 1);
            return self.AddParam(name, product);
        }

        public static GameEvent AddProduct(this GameEvent self, string name, Component origin)
            => self.AddProduct(name, origin?.GameObject);

        public static Product AddToken(this Product self, Token token, int amount)
        {
            if (token != null && !string.IsNullOrEmpty(token.ID))
                self.AddItem(token.ID, token.Type.Name(), amount);
            return self;
        }

        public static Product AddTokens(this Product self, IEnumerable<Game.Utils.TokenTables.ITokenTableEntry> tokens, bool added = true)
        {
            foreach (var entry in tokens ?? Enumerable.Empty<Game.Utils.TokenTables.ITokenTableEntry>())
            {
                if (entry != null)
                    self.AddToken(entry.Token, added ? Math.Abs(entry.Amount) : entry.Amount);
            }
            return self;
        }

        /// <summary>
        /// Hands the event to the analytics component; without one nothing is recorded.
        /// </summary>
        public static void Record(this GameEvent self)
        {
            DDNA.Instance?.RecordEvent(self);
        }

        public static void Record(this Component self, GameEvent gameEvent) => gameEvent?.Record();
    }
}
