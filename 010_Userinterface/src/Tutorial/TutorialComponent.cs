/*
 * Gives tutorial components shortcuts to world services: layout, the player profile found by the
 * authenticated FedId, the SWF component, its stage root, the HUD layer and the MenuInteractions
 * bridge. Every property is looked up again on each access. Layer and Menu are null when Root is
 * null, and Layer is also null when no HUD child named HUD.ControlName is found.
 */
using EngineOnline;
using EngineOnline.Engine;
using Ixtarex.Engine;
using UserInterface.Bridges;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;

namespace UserInterface.Tutorial
{
    abstract class TutorialComponent : Ixtarex.Engine.Component
    {
        public static string UtilsPath = "/Tutorials/Utils:TutorialUtils";

        public Game.Components.Gameplay.LayoutManagement Inputs => World.GetLayoutManagement();

        public Game.Components.PlayerProfile.PlayerProfileComponent Player => Root.Stage.World.GetProfileComponent<Game.Components.PlayerProfile.PlayerProfileComponent>(Root.Stage.World.GetAuthentication().FedId);

        public Ixtarex.Engine.SWFComponent SWF => World.GetSWFComponent();

        public RootManager Root => (SWF?.Stage).GetRoot();

        public HUD Layer => Root?.LayerMenus?.GetChildByName(HUD.ControlName) as HUD;

        public MenuInteractions Menu => Root?.GetBridge<MenuInteractions>();
    }
}
