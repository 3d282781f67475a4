/*
 * Builds and owns the root of the user interface once this clip is placed on a stage. The
 * constructor only subscribes to stage events, and WaitForStage runs Init. Init creates the shared
 * services, then calls CreateLayers, UpdateLayout, CreateBridges, CreateControls, RegisterMenus
 * and InitiateFlow in that order, so each step can use what the earlier ones made. Bridges and
 * controls are stored in dictionaries keyed by their exact runtime type and fetched with GetBridge
 * and GetControl. Destroy runs on removal from the stage and undoes the subscriptions,
 * dictionaries, touch manager and menu stack. A debug method can also export a list of pointcut
 * names to a CSV file.
 */
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.Main;
using UserInterface.Menus.SpecialEvents;
using UserInterface.Menus.Racing;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.GroundPainting;
using UserInterface.Menus.Debug;
using UserInterface.Menus.ResearchCenter;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.Offer;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.VFX;
using Vector2 = Ixtarex.Engine.Vector2;
using System.Collections.Generic;
using System;
using System.Linq;

using Ixtarex.Engine.UI.Diagnostics;
using Game.Components.Legal;
using UserInterface.Components.Info;
using UserInterface.Menus.Store;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges.Goals;

using System.IO;
using static UserInterface.Bridges.PlayerProfile.PlayerProfileBridge;
using UserInterface.Utilities;
using Game.Online;
using EngineOnline.Engine;
using UserInterface.Bridges.Setting;
using Game.Components.PlayerProfile;

namespace UserInterface.Managers
{
    public class RootManager : MovieClip, IMenusStackOwner
    {
        /// <summary>
        /// Set to true to suppress the debug menu button. In this class it is read only by
        /// OnClientConnected, which runs during Init, so a change has no effect until the next
        /// initialization.
        /// </summary>
        public static bool s_dbgNoDebugButton = false;

        #region Components

        public VFXManager VfxManager;
        public PromptManager PromptManager;
        public PopupManager PopupManager;
        public FloatingTextBubble TextBubble;
        public GameObjectBubbleManager GameObjectBubbleManager;
        public FloatingText FloatingText;

        #endregion
        ////////////////////
        //  Properties    //
        ////////////////////
        #region Properties

        #region Components

        public Game.Online.GameClientComponent ClientComponent
        {
            get
            {
                // Returns null when there is no stage or world, or when the world's client is not
                // the game's client component type.
                return Stage?.World?.GetClient() as Game.Online.GameClientComponent;
            }
        }

        public AuthenticationComponent AuthenticationComponent
        {
            get
            {
                return Stage?.World?.GetAuthentication();
            }
        }

        public Game.Components.PlayerProfile.PlayerProfileComponent LocalPlayerProfileComponent
        {
            get
            {
                // Looks up the profile component for the FedId of the world's current
                // authentication. Returns null when the stage or its world is missing.
                return Stage?.World != null
                    ? Stage.World.GetProfileComponent<Game.Components.PlayerProfile.PlayerProfileComponent>(Stage.World.GetAuthentication().FedId)
                    : null;
            }
        }

        public LegalManagerComponent LegalManagerComponent
        {
            get
            {
                return Stage?.World?.GetGlobalComponent<LegalManagerComponent>();
            }
        }
        #endregion

        public MenuStack MenuStack { get; protected set; }
        public Sprite MasterBounds { get; protected set; }
        public Random Random { get; protected set; }
        public GlobalEventDispatcher GlobalEventDispatcher { get; protected set; }

        public Dictionary<Type, Control> ControlsByType { get; protected set; }
        public Dictionary<Type, Bridge> BridgesByType { get; protected set; }
        public UITouchManager UITouchManager { get; protected set; }

        /// <summary>
        /// True whenever this clip is attached to a stage; it does not inspect the world itself.
        /// </summary>
        public bool IsWorldRunning
        { 
            get { return Stage != null; } 
        }

        /// <summary>
        /// Set to true at the end of InitiateFlow, after layers, bridges, controls and menus all
        /// exist.
        /// </summary>
        public bool HasBeenInitialized { get; set; }

        //UserInterface specific stuff
        protected TextBase tf_debug;

        protected Sprite layer_debug;
        public Sprite LayerDebug { get { return layer_debug; } }

        protected Sprite layer_accountlinking;
        public Sprite LayerAccountLinking { get { return layer_accountlinking; } }

        protected Sprite layer_tutorial;
        public Sprite LayerTutorial { get { return layer_tutorial; } }

        protected Sprite layer_popUps;
        public Sprite LayerPopUps { get { return layer_popUps; } }

        protected Sprite layer_iap;
        public Sprite LayerIAP { get { return layer_iap; } }

        protected Sprite layer_freemium_bar;
        public Sprite LayerFreemiumBar { get { return layer_freemium_bar; } }

        protected Sprite layer_navigation;
        public Sprite LayerNavigation { get { return layer_navigation; } }

        protected Sprite layer_overlays;
        public Sprite LayerOverlays { get { return layer_overlays; } }

        protected Sprite layer_menus;
        public Sprite LayerMenus { get { return layer_menus; } }

        protected Sprite layer_background;
        public Sprite LayerBackground { get { return layer_background; } }

        #endregion

        #region Startup

        public RootManager()
        {
            // All setup waits until the clip has a stage, because Init reads Stage and
            // Stage.World.
            AddedToStage += WaitForStage;
            RemovedFromStage += Destroy;
        }

        void WaitForStage(object sender = null, EventArgs e = null)
        {
            // Unsubscribes first, so that a later re-add to the stage does not run Init a second
            // time on the same instance.
            AddedToStage -= WaitForStage;
            VfxManager = new VFXManager(Stage.World);

            Init();
        }

        protected virtual void Init()
        {
            // The two dictionaries must exist before CreateBridges and CreateControls fill them.
            // GetControl also reads its dictionary without a null check, so it should only be
            // called after this point.
            GlobalEventDispatcher = new GlobalEventDispatcher();
            ControlsByType = new Dictionary<Type, Control>();
            BridgesByType = new Dictionary<Type, Bridge>();

            UITouchManager = new UITouchManager(Stage);
            UITouchManager.Init();

            Stage.Component.FontScale = SWFComponent.GlobalFontScale;
            // Caps the font scale at 1.0 while the base scale comes from the global SWF setting.
            Stage.Component.FontMaxScale = 1.0f;

            // Make sure the popup manager is initiated
            PopupManager = new PopupManager(this);

            // The menu stack has to exist before Redirector.Init and RegisterMenus receive it.
            MenuStack = new MenuStack();
            Redirector.Init(MenuStack, this);
            Random = new System.Random();

            // A master-sized rectangle that is filled but kept invisible at 10% alpha. It is added
            // before the layers, so it sits beneath all of them when made visible.
            MasterBounds = new Sprite();
            MasterBounds.Name = "MasterBounds";
            MasterBounds.Graphics.BeginFill(Ixtarex.Engine.Color32.Cyan);
            MasterBounds.Graphics.DrawRect(
                0.0f,
                0.0f,
                Config.Global.Master.Width,
                Config.Global.Master.Height
            );
            MasterBounds.Graphics.EndFill();

            MasterBounds.Alpha = 0.1f;
            MasterBounds.Visible = false;
            AddChild(MasterBounds);

            // Order matters here. Layers must exist before controls and menus are parented to
            // them, and InitiateFlow marks the manager initialized only after the rest are built.
            CreateLayers();
            UpdateLayout();
            CreateBridges();
            CreateControls();
            RegisterMenus();
            InitiateFlow();

            Stage.StageResized += OnStageResize;

            // Adds or removes the debug button now that LayerDebug exists.
            OnClientConnected();

            // Only the first active store component is told that purchases can be handled. If
            // there is none, nothing happens.
            var gameIapStoreComponents = Stage.World.EnumerateActiveComponents<Game.GameIapStoreComponent>();
            var gameIapStoreComponent = gameIapStoreComponents.FirstOrDefault();
            gameIapStoreComponent?.SetPurchaseHandlerReady();
            
        }

        private void OnClientConnected()
        {
            // Falls back to false when the world or the profile is missing. The button is then
            // treated as disabled and the removal branch runs.
            var clientEnabled = Game.GameDll.World?.GetPlayerProfile()?.IsDeveloper ?? false;
            if (!Game.Utils.GameUtils.IsRetailBuild() && clientEnabled && !s_dbgNoDebugButton)
            {
                LayerDebug.AddChild(new Menus.Debug.DebugMenuButton());
            }
            else
            {
                // Removes only the first debug button found. This keeps the layer free of a button
                // left from an earlier call.
                var menuDebug = LayerDebug
                    .Children
                    .Where(c => c is Menus.Debug.DebugMenuButton)
                    .FirstOrDefault();

                if (menuDebug != null)
                {
                    LayerDebug.RemoveChild(menuDebug);
                }
            }
        }

        protected virtual void Destroy(object sender, EventArgs e)
        {
            // Unsubscribes from all three events first, so no handler can run against the fields
            // that are cleared below.
            AddedToStage -= WaitForStage;
            RemovedFromStage -= Destroy;
            Stage.StageResized -= OnStageResize;

            UITouchManager.Destroy();
            UITouchManager = null;

            MenuStack.Destroy();
            MenuStack = null;

            if (ControlsByType != null)
            {
                // Each registered control is detached from its display parent, and then the map is
                // emptied. Bridges get their own Destroy call instead.
                foreach (var pair in ControlsByType) pair.Value.Parent.RemoveChild(pair.Value);
                ControlsByType.Clear();
            }


            if (BridgesByType != null)
            {
                foreach (var pair in BridgesByType) pair.Value.Destroy();
                BridgesByType.Clear();
            }
        }

        /// <summary>
        /// Shows or hides six layers together. The pop-up, IAP, overlay and account-linking layers
        /// are left unchanged, so content on them keeps its visibility.
        /// </summary>
        public void SetShowCaseLayerVisibility(bool visible)
        {
            LayerDebug.Visible = visible;
            LayerTutorial.Visible = visible;
            LayerNavigation.Visible = visible;
            LayerFreemiumBar.Visible = visible;
            LayerMenus.Visible = visible;
            LayerBackground.Visible = visible;
        }

        #endregion

        ////////////////////
        //  Methods       //
        ////////////////////
        #region Methods

        protected virtual void OnStageResize(object sender, EventArgs e)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Empty hook. It runs once during Init and again on every stage resize, so subclasses can
        /// reposition content.
        /// </summary>
        protected virtual void UpdateLayout()
        {

        }

        protected virtual void CreateLayers()
        {

            // Layers are added from bottom to top. The order of these AddChild calls sets their
            // stacking, so background is lowest and debug is highest among the layers.
            layer_background = new Sprite();
            layer_background.Name = "layer_background";
            AddChild(layer_background);

            layer_menus = new Sprite();
            layer_menus.Name = "layer_menus";
            AddChild(layer_menus);

            layer_navigation = new Sprite();
            layer_navigation.Name = "layer_navigation";
            AddChild(layer_navigation);

            layer_overlays = new Sprite();
            layer_overlays.Name = "layer_overlays";
            AddChild(layer_overlays);
            // Overlay content does not take mouse input. Floating text placed here therefore
            // cannot block taps meant for the menus and navigation underneath.
            layer_overlays.MouseChildren = layer_overlays.MouseEnabled = false;

            layer_popUps = new Sprite();
            layer_popUps.Name = "layer_popUps";
            AddChild(layer_popUps);

            layer_iap = new Sprite();
            layer_iap.Name = "layer_iap";
            AddChild(layer_iap);

            layer_freemium_bar = new Sprite();
            layer_freemium_bar.Name = "layer_freemium_bar";
            AddChild(layer_freemium_bar);

            layer_tutorial = new Sprite();
            layer_tutorial.Name = "layer_tutorial";
            AddChild(layer_tutorial);

            layer_accountlinking = new Sprite();
            layer_accountlinking.Name = "layer_accountlinking";
            AddChild(layer_accountlinking);

            layer_debug = new Sprite();
            layer_debug.Name = "layer_debug";
            AddChild(layer_debug);
        }

        protected virtual void CreateBridges()
        {
            // Each type is created by reflection with this manager as its constructor argument, so
            // every bridge type needs a matching constructor.
            RegisterBridge(typeof(InventoryBridge));
            RegisterBridge(typeof(PlayerProfileBridge));
            RegisterBridge(typeof(MenuInteractions));
            RegisterBridge(typeof(GoalsBridge));
            RegisterBridge(typeof(GraphicsSettingsBridge));
        }


        protected virtual void CreateControls()
        {
            PromptManager = new PromptManager(this);
            PromptManager.Name = "PromptManager";
            // Added directly to the root after all layers, so prompts stack above every layer,
            // including the debug layer.
            this.AddChild(PromptManager);

            FloatingText = new FloatingText();
            LayerOverlays.AddChild(FloatingText);

            GameObjectBubbleManager = new GameObjectBubbleManager();
            LayerBackground.AddChild(GameObjectBubbleManager);
            
            //Debugs
            tf_debug = new TextBase();
            tf_debug.Name = "tf_debug";
            tf_debug.X = 5;
            tf_debug.Y = 5;
            // X of 5 and a width of master width minus 10 leave a 5-unit margin on each side. For
            // example, a master width of 1920 gives a width of 1910 that spans X 5 to 1915.
            tf_debug.Width = Config.Global.Master.Width - 10;
            tf_debug.FontName = "Roboto";
            tf_debug.FontSize = 30;
            tf_debug.TextColor = 0xFFFFFF;
            tf_debug.UseDefaultShadow = true;
            tf_debug.Align = TextFormatAlign.Left;
            tf_debug.VAlign = TextFormatVAlign.Top;
            LayerDebug.AddChild(tf_debug);
            LayerDebug.AddChild(DebugDisplayUtils.Hooks);
        }




		/// <summary>
		/// Maps each menu type to the layer its instances are parented to. Most use LayerMenus. The
		/// debug menu, the store and the conflict menu use the debug, IAP and account-linking
		/// layers, so they appear above ordinary menus. This must run after CreateLayers.
		/// </summary>
		protected virtual void RegisterMenus()
		{
			MenuStack.RegisterMenuType(typeof(Main), LayerMenus);
			MenuStack.RegisterMenuType(typeof(Menus.Debug.DebugMenu), LayerDebug);
			MenuStack.RegisterMenuType(typeof(Menus.Social.Chat), LayerMenus);

			MenuStack.RegisterMenuType(typeof(Menus.Social.FriendsMenu), LayerMenus);
			MenuStack.RegisterMenuType(typeof(Menus.Social.ClansMenu), LayerMenus);
			MenuStack.RegisterMenuType(typeof(Menus.Social.ClanSidePanelMenu), LayerMenus);

            //Racing
            MenuStack.RegisterMenuType(typeof(RacingMenu), LayerMenus);
			MenuStack.RegisterMenuType(typeof(TestRacingMenu), LayerMenus);

            //Buildings
            MenuStack.RegisterMenuType(typeof(RecipeSelector), LayerMenus);
            MenuStack.RegisterMenuType(typeof(BuildingProgress), LayerMenus);
            MenuStack.RegisterMenuType(typeof(EditBuildingMenu), LayerMenus);

            //Ground Paintings
            MenuStack.RegisterMenuType(typeof(GroundPaintingMenu), LayerMenus);

            MenuStack.RegisterMenuType(typeof(VideoPlayer), LayerMenus);
            MenuStack.RegisterMenuType(typeof(ResearchCenterMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(CarCenterMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(OfferMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(StoreMenu), LayerIAP);
            MenuStack.RegisterMenuType(typeof(Menus.SpecialEvents.CalendarMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.SpecialEvents.CollectLeagueRewardsMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.SpecialEvents.CollectCompensationsMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.EmpireName.NameYourEmpireMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.EmpireBrand.CreateEmpireLogoMenu), LayerMenus);
			MenuStack.RegisterMenuType(typeof(Menus.Racing.RaceEntryPointMenu), LayerMenus);

            MenuStack.RegisterMenuType(typeof(Menus.Racing.TrialsSelectionMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.Racing.SeriesSelectionMenu), LayerMenus);

            MenuStack.RegisterMenuType(typeof(AutoMakerHubMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(MakeMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(ResearchProjectDetail), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.EventMenu.EventMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.RecipeSelector3d), LayerMenus);
            MenuStack.RegisterMenuType(typeof(CarCenterV2), LayerMenus);

            MenuStack.RegisterMenuType(typeof(Menus.RaceCareerMenu), LayerMenus);

            MenuStack.RegisterMenuType(typeof(Menus.Racing.TrialsMenu.TrialsClassSelection), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.Racing.TrialsMenu.TrialsCarCampaignSelection), LayerMenus);
            MenuStack.RegisterMenuType(typeof(Menus.Racing.TrialsMenu.TrialsRaceSelection), LayerMenus);
            
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.BlueprintShop.BlueprintShopMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.ProductionCoodinator.ProductionCoordinatorMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Social.GooglePlays.SnsConflictMenu), LayerAccountLinking);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.CareerMenu.RaceCareerChapterMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.CareerMenu.CareerRaceDetailsMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.CareerMenu.CareerComingSoonMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Setting.Settings), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.KitchenSink.KitchenSink), LayerMenus);

            MenuStack.RegisterMenuType(typeof(Widgets.FullWidthMenu.GenericWindowMenuBase), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Inbox.InboxMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.Legal.AgeGateMenu), LayerMenus);
            MenuStack.RegisterMenuType(typeof(UserInterface.Menus.LoginBonus.LoginBonusMenu), LayerMenus);
        }

        #endregion

        #region Flows/Bridges Helpers

        protected virtual void InitiateFlow()
        {
            // The bubble is placed on the background layer, so it sits below menus and navigation.
            TextBubble = new FloatingTextBubble();
            LayerBackground.AddChild(TextBubble);

            HasBeenInitialized = true;

            SWFComponent.TouchManager.TAP_DELAY  = 30000;
            SWFComponent.TouchManager.HOLD_DELAY = 30000;

            // Sets the bitmap texture cache to a square, using the same configured size for width
            // and height.
            Stage.Component.BitmapTextureCacheSize = new Vector2(SWFComponent.BitmapTextureSize, SWFComponent.BitmapTextureSize);
        }

        #region Controls
        /// <summary>
        /// Allows one control per exact runtime type. A second control of the same type is rejected
        /// with false, and the first one stays registered.
        /// </summary>
        public bool RegisterControl(Control control)
        {
            if (ControlsByType.ContainsKey(control.GetType())) return false;

            ControlsByType.Add(control.GetType(), control);
            return true;
        }
        #endregion

        #region Bridges
        protected bool RegisterBridge(Type tp)
        {
            // Rejects a duplicate type before creating anything. The key added is the created
            // instance's type, which is the same as tp.
            if (BridgesByType.ContainsKey(tp)) return false;

            // Activator.CreateInstance passes this manager to the bridge's constructor. It throws
            // if the type has no constructor that accepts it, or if the result is not a Bridge.
            Bridge bridge = (Bridge)Activator.CreateInstance(tp, this);
            BridgesByType.Add(bridge.GetType(), bridge);
            return true;
        }
        #endregion

        public T GetControl<T>() where T : Control
        {
            Control res = null;
            // The lookup uses the exact type T, so asking for a base type of a registered control
            // finds nothing. A miss leaves res null, and the cast then returns null.
            ControlsByType.TryGetValue(typeof(T), out res);
            return (T)res;
        }

        public T GetBridge<T>() where T : Bridge
        {
            Bridge res = null;
            // The null-conditional allows a call before Init or after a teardown that cleared the
            // field; the result is then null. As with controls, the match is on the exact type.
            BridgesByType?.TryGetValue(typeof(T), out res);
            return (T)res;
        }

        #endregion

        #region DEBUG

        [Debug("CRM")]
        public static void GeneratePoitcuts()
        {
            // Runs only on Win32. On other platforms the method does nothing and writes no file.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
            {
                // The list starts with three fixed names, and the generated names are appended
                // after them in order.
                List<string> pointcuts = new List<string> { "TutorialStart", "PreChurnSurvey", "StorageFull" };

                // Menus
                var menus = typeof(RootManager)
                    .Assembly
                    .DefinedTypes
                    .Where(x => x != null && x.IsSubclassOf(typeof(Menu)));
                // IsSubclassOf matches direct and indirect subclasses of Menu but not Menu itself.
                // Each one adds an entry named with the Menu_ prefix and the type name.
                pointcuts.AddRange(menus.Select(t => "Menu_" + t.Name));
                
                // The query runs again for each of the two selections below. Only cars with a
                // non-null Token are included.
                var carUnlocks = Game.Data.Cars.Cars.Table.Where(c => c.Token != null);
                pointcuts.AddRange(carUnlocks.Select(c => "CarUnlock_" + c.Id));
                // Distinct is applied to the finished strings, so several cars of the same make
                // give one BrandUnlock entry.
                pointcuts.AddRange(carUnlocks.Select(c => "BrandUnlock_" + c.CarMake.CarMakeID).Distinct());

                // Chapters
                var careerRaceCampaign = Game.Data.RaceCampaigns.Table.Where(rc => rc.Type == Game.Data.ChapterType.Series).FirstOrDefault();
                // Uses the first campaign of Series type and skips its first chapter ID. For
                // chapter IDs 1, 2 and 3, only CareerChapterComplete_2 and CareerChapterComplete_3
                // are added.
                pointcuts.AddRange(careerRaceCampaign.ChaptersListID.Skip(1).Select(id => "CareerChapterComplete_"+id));

                // Write the csv file
                using (FileStream fs = File.Open("..\\..\\..\\Tools\\TargetedTableExporter\\out\\pointscutSections.csv", FileMode.Create))
                {
                    for (var i = 0; i < pointcuts.Count; i++)
                    {
                        // Separates entries with a newline and leaves no newline after the last
                        // one. Three entries A, B and C therefore become "A\nB\nC". GetBytes does
                        // not write the encoding's byte-order mark, even though the encoding is
                        // created with it enabled.
                        byte[] info = new System.Text.UTF8Encoding(true).GetBytes(pointcuts[i] + (i < pointcuts.Count - 1 ? "\n" : ""));
                        fs.Write(info, 0, info.Length);
                    }
                    // FileMode.Create above replaces any file already at that path, which is
                    // relative to the process working directory.
                    fs.Close();
                }
            }
        }

        [Debug("Menus")]
        static void ToggleNoDebugButton()
        {
            // Flips the static flag. The debug button only reflects the new value after the next
            // Init calls OnClientConnected.
            if (s_dbgNoDebugButton)
            {
                s_dbgNoDebugButton = false;
            }
            else
            {
                s_dbgNoDebugButton = true;
            }
        }

        #endregion
    }
}
