/*
 * Content of the how-to-play popup for the active racing event: buttons leading to the event shop
 * building, the research centre and the competition menu, plus a blueprint and a token icon. Init
 * subscribes the button handlers, sets the localised labels and greys out buttons according to the
 * event's state. Each navigating handler invokes onClose first so the host popup hides, then opens
 * a menu through the menu stack or a map building. The subscriptions are removed when the
 * container leaves the stage.
 */
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.ComponentModel;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Menus.BlueprintShop;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Leaderboards;
using UserInterface.Menus.Shop;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/menu/event_menu/how_to_play.ui")]
    public class HowToPlayPopupUI : DisplayObjectContainer
    {
        /// <summary>
        /// The optional parameters let button handlers invoke it with no arguments, while its shape
        /// still matches the host's touch handler.
        /// </summary>
        public delegate void OnClose(object sender = null, TouchEventArgs touchEvent = null);
        public OnClose onClose;

        [Category("Sprites")]
        public TopBarWindow Window { get; set; }

        [Category("Sprites")]
        public IAPButton FuelDepotButton { get; set; }

        [Category("Sprites")]
        public IAPButton EventHubButtonButton { get; set; }

        [Category("Sprites")]
        public IAPButton ResearchCenterButton { get; set; }

        [Category("Sprites")]
        public IAPButton ShowButton { get; set; }

        [Category("Sprites")]
        public Blueprint Blueprint { get; set; }

        [Category("Sprites")]
        public ImageSprite TokenIcon { get; set; }

        /// <summary>
        /// These computed properties are evaluated again on each access, so they reflect whatever
        /// root and event exist at that moment.
        /// </summary>
        private MenuStack _menuStack => PlayerUtils.Root?.MenuStack;

        /// <summary>
        /// This is null when there is no active event or the event is not a RacingEventComponent.
        /// </summary>
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;

        /// <summary>
        /// When there is no event, a null car id is passed to GetCarInfo.
        /// </summary>
        private Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfo => GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event.CarIdReal);

        public HowToPlayPopupUI()
        {
            // It is subscribed in the constructor, so cleanup is hooked even if Init is never
            // called.
            RemovedFromStage += OnRemovedFromStage;
        }

        public void Init()
        {
            if (Window != null)
                Window.closeButton.onClick += OnCloseButtonClicked;

            if (FuelDepotButton != null)
                FuelDepotButton.onClick += OnFuelDepotButtonClicked;

            if (EventHubButtonButton != null)
                EventHubButtonButton.onClick += OnEventHubButtonClicked;

            if (ResearchCenterButton != null)
                ResearchCenterButton.onClick += OnResearchCenterButtonClicked;

            if (ShowButton != null)
                ShowButton.onClick += OnShowButtonClicked;

            SetButtonData(FuelDepotButton, "buildings.BUILDING_MENU_EVENT_FACEOFF_SHOP");
            SetButtonData(EventHubButtonButton, "buildings.BUILDING_MENU_EVENT_FACEOFF_MAIN");
            SetButtonData(ResearchCenterButton, "menu.RESEARCH_CENTER");
            SetButtonData(ShowButton, "menu.COMPETITION");

            // The colour transform and saturation are reset first, so a repeated Init does not
            // stack another tint on an already greyed button.
            if (ShowButton != null)
            {
                ShowButton.ClearColorTransform();
                ShowButton.SetSaturation(1);
                // The comparison "!= true" treats a missing event the same as one not in the
                // ranking leaderboard, so the button is greyed.
                if (_currentEvent?.IsInRankingLeaderboard != true)
                {
                    ShowButton.Desaturate();
                    ShowButton.Tint(0x0, .5f);
                }

                if (_currentEvent?.IsInProgress != true)
                {
                    FuelDepotButton.Desaturate();
                    FuelDepotButton.Tint(0x0, .5f);
                    FuelDepotButton.Button.interactable = false;
                }

                // The button is interactive only when an event exists and it is in the ranking
                // leaderboard.
                ShowButton.Button.interactable = _currentEvent?.IsInRankingLeaderboard == true;
            }

            if (_carInfo != null)
                Blueprint?.MediumBlueprint.SetContent(_carInfo.Data);

            if (TokenIcon != null)
                TokenIcon.Path = "Menus/assets/png/" + _currentEvent?.Event.BPDustToken?.ProductionWheelIcon;
        }

        private void SetButtonData(IAPButton button, string stringID)
        {
            if (button == null)
                return;

            // The label is made multiline with no anti-spill, so long building names wrap instead
            // of being squeezed.
            if (button.Button.additionalContent.GetChildByName("Label") is TextBase labelBuildingName)
            {
                labelBuildingName.AntiSpillType = AntiSpillType.None;
                labelBuildingName.Multiline = true;
            }
            // The string id is localised and then uppercased.
            button.SetLabel(stringID.LocString().ToLocalUpper());
        }
        private void OnCloseButtonClicked()
        {
            onClose?.Invoke();
        }

        private void OnShowButtonClicked()
        {
            // onClose runs before the push, so the popup starts hiding as the competition menu
            // opens.
            onClose?.Invoke();

            _menuStack.Push(typeof(CompetitionMenu), new CompetitionMenuParams
            {
                currentEvent = _currentEvent,
                forceRefresh = _currentEvent?.RewardsPending ?? false
            });
        }

        private void OnResearchCenterButtonClicked()
        {
            onClose?.Invoke();

            // Everything above the HUD is popped, so the shop opens directly over the HUD.
            _menuStack?.PopAllAbove(typeof(HUD.HUD));

            var buildings = PlayerUtils.Root?.Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();

            // The first map building with this id is used.
            var building = buildings.Where(b => b.BuildingID == "menu_blueprint_shop").FirstOrDefault();
            if (building == null)
            {
                // If the building is not on the map, its table entry supplies the tab and building
                // id for a generic ShopMenu.
                var bldData = Game.Data.Buildings.Table.FirstOrDefault(x => x.Id == "menu_blueprint_shop");
                _menuStack?.Push(typeof(ShopMenu), new ShopMenuArg { tabID = bldData.MenuTypeID, buildingID = bldData.Id });
            }
            else
            {
                // The placed building itself is passed as the menu argument.
                _menuStack?.Push(typeof(BlueprintShopMenu), building);
            }
        }

        private void OnEventHubButtonClicked()
        {
            // This button only closes the popup.
            onClose?.Invoke();
        }

        private void OnFuelDepotButtonClicked()
        {
            onClose?.Invoke();

            var stage = PlayerUtils.Root.Stage;

            var buildings = stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
            var faceoffBuilding = buildings.Where(b => b.BuildingID == "atomic_event_faceoff_shop").FirstOrDefault();
            // The redirect uses the building's own menu id together with the building instance.
            MenuUtils.RedirectToBuilding(faceoffBuilding.Data.MenuID, faceoffBuilding, stage);
        }

        /// <summary>
        /// This mirrors the subscriptions made in Init, with the same null checks.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (Window != null)
                Window.closeButton.onClick -= OnCloseButtonClicked;

            if (FuelDepotButton != null)
                FuelDepotButton.onClick -= OnFuelDepotButtonClicked;

            if (EventHubButtonButton != null)
                EventHubButtonButton.onClick -= OnEventHubButtonClicked;

            if (ResearchCenterButton != null)
                ResearchCenterButton.onClick -= OnResearchCenterButtonClicked;

            if (ShowButton != null)
                ShowButton.onClick -= OnShowButtonClicked;
        }
    }
}
