using System;
using System.Linq;
using Game.Components.CRM;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components.CRM;
using UserInterface.Managers;
using UserInterface.Menus.HUD;

namespace UserInterface.Utilities
{
    /// <summary>
    /// Takes the player to a place of the game from a hint, a finder or a message: the camera goes
    /// to the building and the building's menu opens as if it had been tapped, or a menu is pushed
    /// directly above the HUD. Every redirection is announced first, so open popups can close.
    /// </summary>
    public static class Redirector
    {
        private static MenuStack _menuStack;
        private static RootManager _root;

        /// <summary>
        /// Raised at the start of every redirection.
        /// </summary>
        public static event Action OnRedirection;

        /// <summary>
        /// Called by the root manager once its menu stack exists.
        /// </summary>
        public static void Init(MenuStack menuStack, RootManager root)
        {
            _menuStack = menuStack;
            _root = root;
        }

        public static void TriggerRedirect()
        {
            OnRedirection?.Invoke();
        }

        /// <summary>
        /// Goes to the building and, when openMenu is set, opens its menu (menuID names it); a
        /// building that is not operational only opens it when forceOpenMenu is set. False when
        /// there is no building to go to.
        /// </summary>
        public static bool Redirect(string menuID, BuildingComponent building, Stage stage, bool forceOpenMenu = false, bool openMenu = true)
        {
            TriggerRedirect();
            if (building == null)
                return false;
            MenuStack menuStack = stage?.GetRoot()?.MenuStack ?? _menuStack;
            menuStack?.PopAllAbove(typeof(HUD));
            GotoBuilding(building, stage);
            if (openMenu && !string.IsNullOrEmpty(menuID) && (forceOpenMenu || building.IsOperational))
                building.Interact();
            return true;
        }

        /// <summary>
        /// A building redirection goes to the building and opens its menu; a menu redirection
        /// pushes the named menu above the HUD. False when the data leads nowhere.
        /// </summary>
        public static bool Redirect(RedirectData data)
        {
            if (data == null || !data.IsValidType)
                return false;
            switch (data.Type)
            {
                case RedirectData.ERedirectType.Building:
                    BuildingComponent building = data.SelectedBuilding;
                    return Redirect(building?.Data?.MenuID, building, _root?.Stage, true, true);
                case RedirectData.ERedirectType.Menu:
                    Type menuType = data.GetMenuType();
                    if (menuType == null || _menuStack == null)
                        return false;
                    TriggerRedirect();
                    _menuStack.PopAllAbove(typeof(HUD));
                    _menuStack.Push(menuType);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Centers the main camera on the building.
        /// </summary>
        public static void GotoBuilding(BuildingComponent building, Stage stage)
        {
            if (building == null)
                return;
            var world = stage?.World ?? building.World;
            var camera = world?.MainCamera?.GameObject?.GetComponent<IsoCameraBehavior>();
            camera?.CenterOnBuilding(building, true);
        }

        /// <summary>
        /// Goes to the building that runs the event and opens its menu.
        /// </summary>
        public static bool GotoRace(EventComponent raceEvent, Stage stage)
        {
            if (raceEvent == null)
                return false;
            var world = stage?.World ?? raceEvent.World;
            EventManagerComponent building = world?.EnumerateActiveComponents<EventManagerComponent>()?.FirstOrDefault(m => m.ActiveEvent == raceEvent);
            return Redirect(building?.Data?.MenuID, building, stage, true, true);
        }
    }
}
