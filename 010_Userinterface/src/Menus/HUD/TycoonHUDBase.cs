/*
 * Gives tycoon HUD menus shortcuts to their root's bridges and to a game object's building
 * interaction events component, with every lookup giving null rather than throwing when a link in
 * the chain is missing.
 */
using Ixtarex.Engine;
using GameplayBridge = UserInterface.Bridges.Gameplay.GameplayBridge;
using PlayerProfileBridge = UserInterface.Bridges.PlayerProfile.PlayerProfileBridge;
using MenuInteractions = UserInterface.Bridges.MenuInteractions;
using Game.Tutorial.Menu;

using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using Ixtarex.Aspects;

namespace UserInterface.Menus.HUD
{
    [Aspect]
    abstract class TycoonHUDBase : HUDBase
    {
        /// <summary>
        /// Each accessor asks Root again on every read, caching nothing, and yields null while Root
        /// is null.
        /// </summary>
        protected MenuInteractions Interactions => Root?.GetBridge<MenuInteractions>();
        protected GameplayBridge Gameplay => Root?.GetBridge<GameplayBridge>();
        protected PlayerProfileBridge Player => Root?.GetBridge<PlayerProfileBridge>();
        protected MarketBridge MarketBridge => Root?.GetBridge<MarketBridge>();
        protected InventoryBridge Inventory => Root?.GetBridge<InventoryBridge>();

        public static BuildingInteractionEventsComponent BuildingEvents(GameObject go)
        {
            return go?.GetComponent<BuildingInteractionEventsComponent>();
        }

        /// <summary>
        /// Looks on the component's owning GameObject, so it finds the events component that sits
        /// beside this component.
        /// </summary>
        public static BuildingInteractionEventsComponent BuildingEvents(Component cmp)
        {
            return cmp?.GameObject?.GetComponent<BuildingInteractionEventsComponent>();
        }
    }
}
