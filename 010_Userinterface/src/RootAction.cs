/*
 * Root of the main scene, built on RootManager's setup hooks. Init sets up PlayerUtils and reads
 * per-language font mappings from a JSON glue file into the game settings before base.Init runs.
 * The other hooks register the menu types on their display layers, register the bridges and create
 * the collection notification control. InitiateFlow adds the loading screen, tooltip and
 * deposit/withdraw displayer, then pushes the HUD as the first menu. Destroy clears and unloads
 * those pieces, pops every menu, and then shuts down PlayerUtils before the base teardown.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using Ixtarex.Util;
using UserInterface.Components.Info;
using UserInterface.Managers;

namespace UserInterface
{
    public class RootAction : RootManager
    {
        public DepositWidthdrawDisplayer DepositWidthdrawDisplayer;
        public LoadingScreen LoadingScreen;
        private ToolTip ToolTip;
        private NotifCollect _notifCollect;

        public RootAction() : base()
        {
        }

        protected override void Init()
        {
            // Called before base.Init, unlike RootRace, which calls it after.
            Utilities.PlayerUtils.Init(this);

            ColorTransformPlugin.Activate();

            string glueFilePath = PathsSettingsComponent.GlueFilePath;
            string textFromAssets = AssetStream.ReadAllText(glueFilePath, false);
            // The file's text is parsed into a JObject, so a missing file or malformed JSON fails
            // here, before any settings change.
            JObject toParse = Json.LoadObject(textFromAssets);

            JToken fontObject = toParse.GetValue("font");
            // JObject.GetValue returns null for a missing key, so a file without a "font" object
            // throws here. The "languageMappings" value must be an object whose members are
            // objects of string-to-string pairs.
            Dictionary<string, Dictionary<string, string>> fontLanguageMappings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(fontObject["languageMappings"].ToString());

            GameSettingsComponent settings = GameApplication.Instance.Settings.GetComponent<GameSettingsComponent>();
            // Assigned before base.Init runs, so the mappings are already in the settings when the
            // base setup continues.
            settings.FontLanguageMappings = fontLanguageMappings;

            base.Init();
        }

        protected override void RegisterMenus()
        {
            base.RegisterMenus();
            // Every type is registered on layer_menus except WhatsNewMenu, which goes on
            // layer_tutorial.
            MenuStack.RegisterMenuType(typeof(Menus.HUD.HUD), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Inventory.InventoryMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Orders.Truck.TruckOrderMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Orders.Boat.BoatOrderMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Leaderboards.LeaderboardMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Leaderboards.CompetitionMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Newspaper.NewspaperMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.ClanCompetition.ClanCompetitionMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.PlayerProfile.GameSettingsMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Garage.GarageMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.Achievements.AchievementsMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.EventMenu.EventMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.EventMenu.TrackSelectionMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.EventMenu.EventCarUpgradeMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(Menus.PlayerProfile.PlayerProfileMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Market.MarketMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Shop.ShopMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Ads.AdsMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Setting.Settings), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.BodyShop.BodyShopMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.FuelDepot.FuelDepotMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.DailyQuest.DailyQuestMenu), layer_menus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.WhatsNew.WhatsNewMenu), layer_tutorial);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Debug.DebugMenuUtils), layer_menus);
        }

        protected override void CreateBridges()
        {
            base.CreateBridges();

            RegisterBridge(typeof(Bridges.Gameplay.GameplayBridge));
            RegisterBridge(typeof(UserInterface.Bridges.MarketBridge));
            RegisterBridge(typeof(UserInterface.Bridges.ClanCompetitionBridge));
            RegisterBridge(typeof(UserInterface.Bridges.Layout.LayoutBridge));
        }

        protected override void CreateControls()
        {
            _notifCollect = DisplayObject.Create<NotifCollect>();
            AddChild(_notifCollect);
            // Places the control relative to the stage viewport in the parent's coordinates: right
            // edge minus the control width plus 111. For example, a viewport at X 0 with width
            // 1920 and a control width of 300 gives X = 1920 − 300 + 111 = 1731, which puts its
            // right edge 111 past the viewport.
            _notifCollect.X = (Parent.GlobalToLocal(Stage.GlobalViewport).X + Parent.GlobalToLocal(Stage.GlobalViewport).Width) - _notifCollect.Width + 111f;
            // Half the viewport height plus 150 below its top. A viewport at Y 0 that is 1080 high
            // gives Y = 540 + 150 = 690.
            _notifCollect.Y = Parent.GlobalToLocal(Stage.GlobalViewport).Y + Parent.GlobalToLocal(Stage.GlobalViewport).Height * 0.5f + 150f;
            // Copies the computed X into XPos before Init is called on the control.
            _notifCollect.XPos = _notifCollect.X;

            _notifCollect.Init();
            // The notification control is created and initialised before the base hook creates its
            // own controls.
            base.CreateControls();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void Destroy(object sender, System.EventArgs e)
        {
            // DepositWidthdrawDisplayer and ToolTip are created only in InitiateFlow, so this
            // teardown depends on InitiateFlow having run first.
            DepositWidthdrawDisplayer.Clear();
            Utilities.MenuUtils.UnloadImages(this.ToolTip);
            // All menus are popped before PlayerUtils and the base class are shut down.
            this.MenuStack.PopAll();

            Utilities.PlayerUtils.Destroy();
            base.Destroy(sender, e);
        }

        protected override void InitiateFlow()
        {
            base.InitiateFlow();
            LoadingScreen = new LoadingScreen(true);
            LoadingScreen.Name = "LoadingScreen";
            AddChild(this.LoadingScreen);

            this.ToolTip = new ToolTip();
            this.ToolTip.Name = "ToolTip";
            AddChild(this.ToolTip);

            DepositWidthdrawDisplayer = new DepositWidthdrawDisplayer();
            AddChild(DepositWidthdrawDisplayer);
            // The displayer ignores mouse input, so pointer events are not caught by it.
            DepositWidthdrawDisplayer.MouseEnabled = false;

            // Runs last, after the overlay children are added, so the HUD is the first menu on the
            // stack.
            MenuStack.Push(typeof(Menus.HUD.HUD));
        }
    }
}
