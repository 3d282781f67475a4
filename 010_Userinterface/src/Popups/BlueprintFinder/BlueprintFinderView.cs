/*
 * Builds one row of a blueprint finder list, with a label, a car-required notice, a
 * remaining-quantity text and a GO button. Tapping GO closes the current popup and opens the place
 * where the reward can be earned. Before use, the row is set up either by one of the special entry
 * setters (research center, event hub, daily login) or by SetContent for a race reward. The flags
 * those calls set, together with _data and _car, decide which analytics tag OnTapGo records and
 * which menu it opens. Init creates and lays out every child once, from the constructor, so the
 * setters can assume the text fields and button exist.
 */
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Extensions;
using Game.Data.SemEvents;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus;
using UserInterface.Menus.CareerMenu;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.Debug;
using UserInterface.Menus.HUD;
using UserInterface.Menus.LoginBonus;
using UserInterface.Menus.Racing.TrialsMenu;
using UserInterface.Menus.Shop;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups.BlueprintFinder
{
    public class BlueprintFinderView : ContainerControl
    {
        /// <summary>
        /// Thin line drawn along the bottom edge of the row to divide it from the next row.
        /// </summary>
        private RectangleSprite _separator;

        private TextBase _label;
        private TextBase _carRequiredLabel;
        private TextBase _quantity;

        private FancyButton _goButton;
        /// <summary>
        /// Mode flags read by OnTapGo, which checks event hub first, then research center, then
        /// daily login, and otherwise treats the row as a race reward from _data.
        /// </summary>
        private bool _isResearchCenter = false;
        private bool _isDailyLogin = false;
        private bool _isEventHub = false;

        /// <summary>
        /// Reward and race location used by SetContent for the label and count, and by OnTapGo to
        /// pick the campaign, chapter and race to open.
        /// </summary>
        private PotentialRewardForRace _data;
        private Car _car;

        /// <summary>
        /// Level the trial building needs, kept so OnTapGo can show it in the unlock message when
        /// GO is tapped while the building is locked.
        /// </summary>
        private int  _buildingUnlocklevel;

        public BlueprintFinderView()
        {
            Init();
        }

        /// <summary>
        /// The quantity shows an infinity sign and GO is always enabled. _car must be set through
        /// SetCar before a tap, because OnTapGo reads its BlueprintToken for analytics.
        /// </summary>
        public void SetResearchCenterEntry()
        {
            _isResearchCenter = true;
            _label.Text = "menu.RESEARCH_CENTER".LocString();
            _quantity.Text = "∞";

            _goButton.interactable = true;

            _carRequiredLabel.Visible = false;
            _quantity.Visible = true;
            _goButton.Visible = true;
        }

        public void SetEventHubEntry(RacingEventComponent currentEvent)
        {
            _isEventHub = true;

            // The cast throws InvalidCastException if the component's Event is not a
            // MiniGameEvent; the sponsor title becomes the row label.
            _label.Text = ((MiniGameEvent)currentEvent.Event).Sponsor.Title.ToLocalUpper();
            _quantity.Text = "∞";

            _goButton.interactable = true;

            _carRequiredLabel.Visible = false;
            _quantity.Visible = true;
            _goButton.Visible = true;
        }

        /// <summary>
        /// Set up like the research center entry; OnTapGo also reads _car's BlueprintToken here, so
        /// SetCar is needed first.
        /// </summary>
        public void SetDailyLoginEntry()
        {
            _isDailyLogin = true;

            _label.Text = "menu.LOGIN_CALENDAR".LocString();
            _quantity.Text = "∞";

            _goButton.interactable = true;

            _carRequiredLabel.Visible = false;
            _quantity.Visible = true;
            _goButton.Visible = true;
        }

        /// <summary>
        /// Only used with research center and daily login, because it's not regular blueprint finder entry like the other
        /// </summary>
        public void SetCar(Car car)
        {
            _car = car;
        }

        /// <summary>
        /// Clears the research center and daily login flags, so a reused row takes the race-reward
        /// path in OnTapGo.
        /// </summary>
        public void SetContent(PotentialRewardForRace data, Car car)
        {
            _data = data;
            _car = car;

            _isResearchCenter = false;
            _isDailyLogin = false;

            RacingProgression racingProgression = Game.GameDll.World.GetRacingProgression();

            if (_data.chapter.Type == ChapterType.Series)
            {
                // A series chapter counts as locked when its index is past the last unlocked
                // chapter of its campaign. For example, last unlocked 2 and chapter 3 gives a row
                // that shows only the label and the locked notice.
                if (_data.chapter.Index > racingProgression.GetLastChapterIndexUnlocked(_data.chapter.campaign))
                {
                    // The chapter number is the chapter's 1-based position in ChaptersList, and
                    // the race number is race.Index + 1. The third chapter with race index 0 gives
                    // arguments 3 and 1.
                    _label.Text = "menu.CHAPTER_NAME".LocString(_data.chapter.campaign.ChaptersList.IndexOf(_data.chapter) + 1, data.race.Index + 1);
                    _goButton.interactable = false;
                    _carRequiredLabel.Text = "menu.CHAPTER_LOCKED".LocString();

                    _carRequiredLabel.Visible = true;
                    _goButton.Visible = false;
                    _quantity.Visible = false;
                }
                else
                {
                    _label.Text = "menu.CHAPTER_NAME".LocString(_data.chapter.campaign.ChaptersList.IndexOf(_data.chapter) + 1, data.race.Index + 1);
                    // Also turns mouse input back on for the button and its children, alongside
                    // making it interactable.
                    _goButton.MouseChildren = _goButton.MouseEnabled = _goButton.interactable = true;

                    _carRequiredLabel.Visible = false;
                    _goButton.Visible = true;
                    _quantity.Visible = true;
                }
            }
            else
            {
                // carInfo is null when progression has no entry for the chapter's car; the
                // visibility lines below cover that case.
                PlayerProgressionComponent.CarInfo carInfo = racingProgression.GetCarInfo(_data.chapter.PlayerCarID);
                // Argument formatting is switched off for the two trial LocString calls and
                // switched back on below; the two switches must stay paired.
                Game.GameDll.World.GetLocalization().MustFormatArguments = false;

                // An unknown car id or a missing short name gives an empty car name rather than an
                // exception.
                _label.Text = "menu.TRIAL_NAME".LocString(_data.chapter.PlayerCarID.ToCar()?.ShortName?.LocString().ToLocalUpper() ?? string.Empty, data.race.Index + 1);

                PlayerProgressionComponent player = Game.GameDll.World.GetPlayerProgression();

                // FirstOrDefault followed by reading UnlockLevel requires the building table to
                // contain the trial building.
                Building buidlingRaceTrial = Buildings.Table.Where(b => b.Id == "menu_racing_trial").FirstOrDefault();
                bool buildingLocked = player.Player.Level < buidlingRaceTrial.UnlockLevel;
                _buildingUnlocklevel = buidlingRaceTrial.UnlockLevel;

                // A locked trial building leaves GO visible but not interactable; OnTapGo then
                // shows the unlock level instead of navigating.
                _goButton.interactable = !buildingLocked;

                _carRequiredLabel.Text = "menu.CAR_REQUIRED_NAME".LocString(carInfo != null ? carInfo.Data.ShortName.LocString().ToLocalUpper() : null);
                Game.GameDll.World.GetLocalization().MustFormatArguments = true;

                // With the car locked, only the notice shows. With the car unlocked, GO and the
                // quantity show. With carInfo null, none of the three show, because a null
                // comparison with false is false.
                _carRequiredLabel.Visible = carInfo?.IsUnlocked == false;
                _goButton.Visible = carInfo?.IsUnlocked ?? false;
                _quantity.Visible = carInfo?.IsUnlocked ?? false;
            }

            // Remaining count is potential minus earned, for example 5 and 2 give "X3". It is set
            // on every path, even when the quantity is hidden.
            _quantity.Text = "X" + (data.potentialQuantity - data.earnedQuantity).ToString();
        }

        private void Init()
        {
            // Fixed row size of 865 by 105; every child's size and position below is derived from
            // these bounds.
            AnchorBounds = new Rectangle(0, 0, 865, 105);

            // The separator is 3 units tall and placed at Height - 3, so it sits flush with the
            // bottom edge at half alpha.
            _separator = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width, 3f), Ixtarex.Engine.Color32.White, Ixtarex.Engine.Color32.White, 1, -1, -1);
            _separator.Alpha = 0.5f;
            _separator.Y = AnchorBounds.Height - 3f;
            _separator.MouseChildren = _separator.MouseEnabled = false;
            AddChild(_separator);

            _label = new TextBase();
            _label.Name = "_label";
            _label.FontName = "Raleway_SemiBoldItalic";
            _label.Align = TextFormatAlign.LEFT;
            _label.VAlign = TextFormatVAlign.CENTER;
            _label.FontSize = 30;
            _label.TextColor = 0xFFFFFF;
            _label.Filters = TextColors.LightBlueShadow;
            _label.Width = AnchorBounds.Width;
            _label.Height = AnchorBounds.Height;
            _label.AntiSpillType = AntiSpillType.None;
            _label.Text = "menu.TROPHY_PROGRESS".LocString();
            _label.MouseEnabled = false;
            AddChild(_label);

            _carRequiredLabel = new TextBase();
            _carRequiredLabel.Name = "_label";
            _carRequiredLabel.FontName = "Raleway_SemiBoldItalic";
            _carRequiredLabel.Align = TextFormatAlign.CENTER;
            _carRequiredLabel.VAlign = TextFormatVAlign.CENTER;
            _carRequiredLabel.FontSize = 30;
            _carRequiredLabel.TextColor = 0xFFFFFF;
            _carRequiredLabel.Filters = TextColors.LightBlueShadow;
            // The notice takes the right half of the row, inset 20 from the right edge by the X
            // set after AddChild.
            _carRequiredLabel.Width = AnchorBounds.Width * 0.5f;
            _carRequiredLabel.Height = AnchorBounds.Height;
            _carRequiredLabel.AntiSpillType = AntiSpillType.None;
            _carRequiredLabel.Text = "menu.TROPHY_PROGRESS".LocString();
            _carRequiredLabel.MouseEnabled = false;
            _carRequiredLabel.Visible = false;
            AddChild(_carRequiredLabel);

            _carRequiredLabel.X = AnchorBounds.Width - _carRequiredLabel.Width - 20f;

            _quantity = new TextBase();
            _quantity.Name = "_quantity";
            _quantity.FontName = "Raleway_SemiBoldItalic";
            _quantity.Align = TextFormatAlign.RIGHT;
            _quantity.VAlign = TextFormatVAlign.CENTER;
            _quantity.FontSize = 40;
            _quantity.TextColor = 0xFFFFFF;
            _quantity.Filters = TextColors.LightBlueShadow;
            _quantity.Width = 150f;
            _quantity.Height = AnchorBounds.Height;
            _quantity.AntiSpillType = AntiSpillType.None;
            _quantity.MouseEnabled = false;
            _quantity.Text = "X5";
            AddChild(_quantity);

            _goButton = MenuUtils.CreateNineSliceButton(165, 75, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.GO".LocString(), 40, 0x3A3532, TextFormatAlign.RIGHT);
            _goButton.Name = "BluePrintFinderGoButton";
            AddChild(_goButton);
            _goButton.TouchTap += OnTapGo;

            // GO sits flush right and is centred vertically from its own height.
            _goButton.X = AnchorBounds.Width - _goButton.AnchorBounds.Width;
            _goButton.Y = AnchorBounds.Height * 0.5f - _goButton.Height * 0.5f;

            // The quantity sits 65 units left of GO. With a 165-wide button anchor, GO is at X 700
            // and the quantity at 485.
            _quantity.X = _goButton.X - _quantity.Width - 65f;

            // Replaces the full-width setting made earlier, using the final quantity position;
            // with the numbers above this is 865 - 485 - 20 = 360.
            _label.Width = AnchorBounds.Width - _quantity.X - 20f;
        }

        private void OnTapGo(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // The root is found through Stage, so the row must be on stage when tapped.
            RootManager root = DisplayObjectUtilities.GetRoot(Stage);
            Stage stage = Stage;

            if (_isEventHub)
            {
                // The event hub path records no analytics: it hides the popup, trims the menu
                // stack down to the HUD and pushes the event menu.
                MenuStack menuStack = root.MenuStack;
                root.PopupManager.CurrentPopup.Hide();
                menuStack.PopAllAbove(typeof(HUD));
                menuStack.Push(typeof(EventMenu));
            }
            else
            {
                // Analytics are recorded only when the DDNA component exists. Race rows log
                // _data.reward under "carCenter", and research center rows log the car's token
                // under "carCenter". Daily login rows log it under "monthlyRewardCalendar".
                // Nothing is logged when the token is null.
                GameDDNAComponent ddna = stage.World.GetGlobalComponent<GameDDNAComponent>();
                if (ddna != null)
                {
                    if (!_isResearchCenter && !_isDailyLogin)
                    {
                        ddna.AddFinderUsage(_data.reward, "carCenter");
                    }
                    else
                    {
                        if (_car.BlueprintToken != null && !_isDailyLogin)
                        {
                            ddna.AddFinderUsage(_car.BlueprintToken, "carCenter");
                        }
                        else if (_car.BlueprintToken != null)
                        {
                            ddna.AddFinderUsage(_car.BlueprintToken, "monthlyRewardCalendar");
                        }
                    }
                }

                if (_isResearchCenter)
                {
                    root.PopupManager.CurrentPopup.Hide();
                    root.MenuStack.PopAllAbove(typeof(HUD));

                    // A missing map yields an empty sequence, which sends the code to the fallback
                    // that pushes the shop menu directly.
                    IEnumerable<BuildingComponent> buildings = stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
                    BuildingComponent blueprintShop = buildings.Where(b => b.BuildingID == "menu_blueprint_shop").FirstOrDefault();

                    if (blueprintShop != null)
                    {
                        UserInterface.Utilities.MenuUtils.RedirectToBuilding(blueprintShop.Data.MenuID, blueprintShop, stage);
                    }
                    else 
                    {
                        // Without a placed building, the shop opens using the static building's ID
                        // and menu type as its tab.
                        Building blueprintShopBuilding = "menu_blueprint_shop".ToBuilding();

                        ShopMenuArg arg = new ShopMenuArg();
                        arg.buildingID = blueprintShopBuilding.ID;
                        arg.tabID = blueprintShopBuilding.MenuTypeID;

                        root.MenuStack.Push(typeof(ShopMenu), arg);
                    }
                }
                else if (_isDailyLogin)
                {
                    root.PopupManager.CurrentPopup.Hide();
                    root.MenuStack.PopAllAbove(typeof(HUD));

                    IEnumerable<BuildingComponent> buildings = stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
                    // If no login bonus building is placed on the map, the login bonus menu is
                    // pushed directly instead.
                    BuildingComponent loginBonus = buildings.Where(b => b.BuildingID == "menu_login_bonus").FirstOrDefault();

                    if (loginBonus != null)
                    {
                        MenuUtils.RedirectToBuilding(loginBonus.Data.MenuID, loginBonus, stage);
                    }
                    else
                    {
                        root.MenuStack.Push(typeof(LoginBonusMenu));
                    }
                }
                else
                {
                    // Here the campaign's type picks trials versus career, while SetContent
                    // branches on the chapter's type.
                    if (_data.chapter.campaign.Type == ChapterType.Trials)
                    {
                        if (_goButton.interactable == true)
                        {
                            IEnumerable<BuildingComponent> buildings = Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
                            BuildingComponent buidlingRaceTrial = buildings.Where(b => b.BuildingID == "menu_racing_trial").FirstOrDefault();

                            // Returning here leaves the popup open when the trial building is not
                            // on the map.
                            if (buidlingRaceTrial == null)
                                return;

                            root.PopupManager.CurrentPopup.Hide();
                            root.MenuStack.PopAllAbove(typeof(HUD));

                            // Menus are pushed only when the building is operational, in the order
                            // class, car campaign, then race. Going back therefore walks up that
                            // chain.
                            Redirector.GotoBuilding(buidlingRaceTrial, stage);

                            if (buidlingRaceTrial.IsOperational)
                            {
                                PlayerProgressionComponent playerProgression = Game.GameDll.World.GetPlayerProgression();

                                root.MenuStack.Push(typeof(TrialsClassSelection));

                                TrialsCarSelectionsMenuArg carSelectionArgs = new TrialsCarSelectionsMenuArg();
                                carSelectionArgs.CarClass = _data.chapter.campaign.CarClassRef;
                                root.MenuStack.Push(typeof(TrialsCarCampaignSelection), carSelectionArgs);

                                TrialsRaceSelectionMenuArg arg = new TrialsRaceSelectionMenuArg();
                                // CarInfo is null when the player has no progression entry for the
                                // campaign's car.
                                arg.CarInfo = playerProgression.CarInfos.Where(cp => cp.Data.Id == _data.chapter.campaign.PlayerCarID).FirstOrDefault();
                                arg.RaceCampaign = _data.chapter.campaign;
                                arg.RaceIndex = _data.race.Index;
                                root.MenuStack.Push(typeof(TrialsRaceSelection), arg);
                            }
                        }
                        else
                        {
                            // Tapping GO on a locked trial building shows the stored unlock level
                            // as floating text.
                            if (Stage != null)
                                root.FloatingText.SendFloatingText("menu.RACE_TRIALS_UNLOCK".LocString(_buildingUnlocklevel));
                        }

                    }
                    else
                    {
                        IEnumerable<BuildingComponent> buildings = Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
                        BuildingComponent buidlingRaceCareer = buildings.Where(b => b.BuildingID == "menu_racing_career").FirstOrDefault();

                        // As with trials, the popup stays open when the career building is missing
                        // from the map.
                        if (buidlingRaceCareer == null)
                            return;

                        root.PopupManager.CurrentPopup.Hide();
                        root.MenuStack.PopAllAbove(typeof(HUD));

                        Redirector.GotoBuilding(buidlingRaceCareer, stage);

                        if (buidlingRaceCareer.IsOperational)
                        {
                            // A debug switch chooses between the older career menu and the chapter
                            // menu; both receive the same chapter, campaign and race.
                            if (UserInterface.Menus.Debug.Menus.Activate_old_Career)
                            {
                                RaceCareerMenuArgs arg = new RaceCareerMenuArgs();
                                arg.RaceChapter = _data.chapter;
                                arg.RaceCampaign = _data.chapter.campaign;
                                arg.RaceIndex = _data.race.Index;
                                root.MenuStack.Push(typeof(RaceCareerMenu), arg);
                            }
                            else
                            {
                                RaceCareerChapterMenuArg arg = new RaceCareerChapterMenuArg();
                                // The chapter menu receives a list holding only this chapter, plus
                                // the client racing progression.
                                arg.Chapters.Add(_data.chapter);
                                arg.CurrentCampaign = _data.chapter.campaign;
                                arg.Race = _data.race;
                                arg.RacingProgression = RacingProgression.SafeLoader.Client;
                                root.MenuStack.Push(typeof(RaceCareerChapterMenu), arg);
                            }
                        }
                    }
                }
            }
        }
    }
}
