/*
 * Runs the event's track selection screen. Init fills the currency counters, tooltips and icons
 * from the active racing event and the inventory, shows the event car's details and power rating,
 * and sets up three track items for race indices 0, 1 and 2. Button handlers are hooked when the
 * screen is added to the stage and unhooked when it is removed. A start button locks input, shows
 * a fuel payment at the viewport centre, then waits while probing connectivity before StartRace
 * runs. StartRace may show an ending-soon or power-rating popup, and each popup re-enters
 * StartRace with a higher forceStart; _lauchedRace and _raceIndex carry state between these steps.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups.PRWarning;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Util;

namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/menu/event_menu/track_selection.ui")]
    public class TrackSelectionMenuUI : DisplayObjectContainer
    {
        #region Editor Fields

        /// <summary>
        /// The sprite properties are null-checked before use in Init and in the stage handlers, but
        /// LockInterface and the three start handlers need all three track items to be present.
        /// </summary>
        [Category("Sprites")] public TopBarWindow Window { get; set; }
        [Category("Sprites")] public TrackSelectionItem TrackItemEasy { get; set; }
        [Category("Sprites")] public TrackSelectionItem TrackItemMedium { get; set; }
        [Category("Sprites")] public TrackSelectionItem TrackItemHard { get; set; }

        [Category("Sprites")] public ToolTipHitZone FuelTooltip { get; set; }
        [Category("Sprites")] public ToolTipHitZone TicketTooltip { get; set; }
        [Category("Sprites")] public ToolTipHitZone TokenTooltip { get; set; }
        [Category("Sprites")] public Timer Timer { get; set; }

        [Category("Sprites")] public Textended CarMakeLabel { get; set; }
        [Category("Sprites")] public Textended CarNameLabel { get; set; }

        [Category("Sprites")] public Textended CarPRLabel { get; set; }
        [Category("Sprites")] public ImageSprite CarClassSprite { get; set; }
        [Category("Sprites")] public ImageSprite CarPreviewSprite { get; set; }
        [Category("Sprites")] public IAPButton UpgradeButton { get; set; }

        [Category("Sprites")] public TextBase TicketsValue { get; set; }
        [Category("Sprites")] public TextBase FuelValue { get; set; }
        [Category("Sprites")] public TextBase TokenValue { get; set; }

        [Category("Sprites")] public ImageSprite TicketsIcon { get; set; }
        [Category("Sprites")] public ImageSprite FuelIcon { get; set; }
        [Category("Sprites")] public ImageSprite TokenIcon { get; set; }

        [Category("Sprites")] public IAPButton FuelButton { get; set; }

        [Category("Sprites")] public ImageSprite EventLogo { get; set; }

        #endregion Editor Fields

        #region Private Fields
        /// <summary>
        /// Set once a start is under way, so a further StartRace with forceStart 0 does nothing
        /// until CancelRace or a failed result clears it.
        /// </summary>
        private bool _lauchedRace = false;
        private Tween _startRacedelay;
        /// <summary>
        /// Track index saved by DelayStartRace so that the delayed continuation and the PR warning
        /// close handler start the same race.
        /// </summary>
        private int _raceIndex;
        /// <summary>
        /// Moves from Unknow to Testing to Online or Offline during TestInternet; StartRace goes
        /// ahead only on Online, so an unfinished probe counts as offline.
        /// </summary>
        private InternetState _hasInternet = InternetState.Unknow;
        #endregion Private Fields

        #region Properties
        /// <summary>
        /// These properties are read again on every access and are not cached, so each one reflects
        /// the current world and is null when its source is missing.
        /// </summary>
        private MenuStack _menuStack => PlayerUtils.Root?.MenuStack;
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private InventoryComponent _inventory => GameDll.World.GetInventoryProfile();
        /// <summary>
        /// _carInfo is the player's progression entry for the event car and feeds the name labels;
        /// _demoCarInfo is the event's own EventCarInfo and feeds the power rating and upgrade
        /// checks.
        /// </summary>
        private PlayerProgressionComponent.ICarInfo _carInfo => GameDll.World?.GetPlayerProgression()?.GetCarInfo(_currentEvent?.Event.CarIdReal);
        private PlayerProgressionComponent.ICarInfo _demoCarInfo => _currentEvent?.Event.EventCarInfo;
        private GameComponent _gameComponent => GameDll.World?.GetGlobalComponent<GameComponent>();
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Only the stage events are wired here; Init has to be called separately to fill the
        /// display.
        /// </summary>
        public TrackSelectionMenuUI()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        public void Init()
        {
            DisplayCurrencies();
            DisplayCarInfo();
            InitTracks();

            // Unlike the other steps of Init, this line expects an active event, because it reads
            // _currentEvent without a null check.
            if(EventLogo != null) EventLogo.Path = "Menus/assets/png/" + _currentEvent.Event.CarIdReal.ToCar().CarMake.Img;

            if (TrackItemHard?.RewardsValue != null)
            {
                TrackItemHard.RewardsValue.Filters = TextColors.LightYellowShadow;
            }

            if (CarPRLabel != null)
            {
                // Blue glow around the PR text, with a 24 by 24 blur at strength 1.
                CarPRLabel.Filters = new Filter[]
                {
                    new GlowFilter(new Color32(0x00, 0x66, 0xFF, 0xFF), 24, 24,  1, false)
                };
            }

            // The timer is given the whole event to run from.
            if (Timer != null) Timer.Start(_currentEvent);
        }

        private void InitTracks()
        {
            if (_currentEvent == null)
                return;

            // The indices 0, 1 and 2 are the positions in the chapter's RaceEventList that
            // StartRace later reads.
            if (TrackItemEasy != null) TrackItemEasy.Init(0);
            if (TrackItemMedium != null) TrackItemMedium.Init(1);
            if (TrackItemHard != null) TrackItemHard.Init(2);
        }

        private void DisplayCarInfo()
        {
            // The early return covers only _carInfo; the PR label and the upgrade check further
            // down read _demoCarInfo.
            if (_carInfo == null)
                return;
            if (CarMakeLabel != null)
                CarMakeLabel.Text = _carInfo.Data.CarMake.Name.LocString().ToLocalUpper();
            if (CarNameLabel != null)
                CarNameLabel.Text = _carInfo.Data.ShortName.LocString().ToLocalUpper();
            if (CarClassSprite != null)
                CarClassSprite.Path = MenuUtils.GetSmallClassImage(_carInfo.Data.CarClass);
            if (CarPreviewSprite != null)
                CarPreviewSprite.Path = _carInfo.Data.ImagePreviewPath;
            if (CarPRLabel != null)
                CarPRLabel.Text = ((int)Math.Round(_demoCarInfo.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
            // Picks the first tier cost entry whose state, looked up by its own index, is
            // Fulfillable; with none, FirstOrDefault gives null and the upgrade notification is
            // hidden.
            var next = _demoCarInfo.NextTierCostTable.FirstOrDefault(item => _demoCarInfo.GetNextTierCostState(_demoCarInfo.NextTierCostTable.IndexOf(item)) == PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable);
            if (UpgradeButton != null) UpgradeButton.Notification.Visible = next != null;
        }

        private void DisplayCurrencies()
        {
            if (_currentEvent == null)
                return;

            // The three tooltips use the same flags: the description is shown, and the find and
            // duration parts are hidden.
            var energyTokenTT = new TokenToolTipData(_currentEvent.EventData.EnergyToken?.Data.ID.ToToken())
            {
                ShowDesc = true,
                ShowFind = false,
                ShowDuration = false,
            };
            var scoreTokenTT = new TokenToolTipData(_currentEvent.EventData.ScoreToken?.Data.ID.ToToken())
            {
                ShowDesc = true,
                ShowFind = false,
                ShowDuration = false,
            };
            var bpDustTT = new TokenToolTipData(_currentEvent?.Event.BPDustToken)
            {
                ShowDesc = true,
                ShowFind = false,
                ShowDuration = false,
            };

            // Energy token goes with fuel, score token with tickets, and BP dust with the token
            // slot.
            if (FuelTooltip != null) FuelTooltip.TooltipData = energyTokenTT;
            if (TicketTooltip != null) TicketTooltip.TooltipData = scoreTokenTT;
            if (TokenTooltip != null) TokenTooltip.TooltipData = bpDustTT;

            // Counts come from the inventory by token ID, and a null ID is passed through when the
            // event has no such token.
            if (TicketsValue != null) TicketsValue.Text = _inventory.GetToken(_currentEvent.EventData.ScoreToken?.Data.ID).ToString();
            if (FuelValue != null) FuelValue.Text = _inventory.GetToken(_currentEvent.EventData.EnergyToken?.Data.ID).ToString();
            if (TokenValue != null) TokenValue.Text = _inventory.GetToken(_currentEvent?.Event.BPDustToken?.ID).ToString();

            var ticketsIcon = _currentEvent.EventData.ScoreToken?.Value.ToToken().ProductionWheelIcon;
            var fuelIcon = _currentEvent.EventData.EnergyToken?.Value.ToToken().ProductionWheelIcon;
            var tokenIcon = _currentEvent?.Event.BPDustToken?.ProductionWheelIcon;

            // A path is set only when the token gives a production wheel icon; otherwise the
            // sprite keeps its template image.
            if (TicketsIcon != null && ticketsIcon != null) TicketsIcon.Path = $"Menus/assets/png/{ticketsIcon}";
            if (FuelIcon != null && fuelIcon != null) FuelIcon.Path = $"Menus/assets/png/{fuelIcon}";
            if (TokenIcon != null && tokenIcon != null) TokenIcon.Path = $"Menus/assets/png/{tokenIcon}";
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// The same methods are removed in OnRemovedFromStage, so showing and hiding the screen
        /// again does not stack subscriptions.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e)
        {
            if (Window != null)
            {
                Window.closeButton.onClick += OnCloseButtonClicked;
                Window.backButton.onClick += OnBackButtonClicked;
            }
            if (TrackItemEasy != null) TrackItemEasy.StartRaceButton.onClick += OnStartEasyRaceButtonClicked;
            if (TrackItemMedium != null) TrackItemMedium.StartRaceButton.onClick += OnStartMediumRaceButtonClicked;
            if (TrackItemHard != null) TrackItemHard.StartRaceButton.onClick += OnStartHardRaceButtonClicked;
            if (FuelButton != null) FuelButton.onClick += OnFuelButtonClicked;
            if (UpgradeButton != null) UpgradeButton.onClick += OnUpgradeButtonClicked;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Stops the tween, if one exists, before the handlers are detached.
            _startRacedelay?.Stop();

            if (Window != null)
            {
                Window.closeButton.onClick -= OnCloseButtonClicked;
                Window.backButton.onClick -= OnBackButtonClicked;
            }
            if (TrackItemEasy != null) TrackItemEasy.StartRaceButton.onClick -= OnStartEasyRaceButtonClicked;
            if (TrackItemMedium != null) TrackItemMedium.StartRaceButton.onClick -= OnStartMediumRaceButtonClicked;
            if (TrackItemHard != null) TrackItemHard.StartRaceButton.onClick -= OnStartHardRaceButtonClicked;
            if (FuelButton != null) FuelButton.onClick -= OnFuelButtonClicked;
            if (UpgradeButton != null) UpgradeButton.onClick -= OnUpgradeButtonClicked;
        }

        /// <summary>
        /// Clears the launched flag before the upgrade menu opens, so a race can be started again
        /// after returning; the PR warning popup also leads here.
        /// </summary>
        private void OnUpgradeButtonClicked()
        {
            CancelRace();
            CancelRace();
            _menuStack.Push(typeof(EventCarUpgradeMenu));
        }

        private void OnStartEasyRaceButtonClicked()
        {
            // Each start handler passes its fixed race index and the entry cost from its own
            // item's data.
            DelayStartRace(0, TrackItemEasy.Data.EntryCost);
        }

        private void OnStartMediumRaceButtonClicked()
        {
            DelayStartRace(1, TrackItemMedium.Data.EntryCost);
        }

        private void OnStartHardRaceButtonClicked()
        {
            DelayStartRace(2, TrackItemHard.Data.EntryCost);
        }

        private void DelayStartRace(int index, int cost)
        {
            _raceIndex = index;
            // Input is locked at once so that a second click cannot queue another start during the
            // delay.
            LockInterface(true);
            var viewport = LocalViewport;
            // Centre of the local viewport in local coordinates: a viewport at (0,0) sized 1280 by
            // 720 gives (640,360), which is then turned into stage-global coordinates for the
            // displayer.
            var pos = new Ixtarex.Engine.Vector2(viewport.X + viewport.Width * 0.5f, viewport.Y + viewport.Height * 0.5f);
            pos = Stage.LocalToGlobal(pos);
            (Stage.GetRoot() as RootAction).DepositWidthdrawDisplayer.ShowSingleTokenPayement(UserInterface.Config.Constants.CURRENCYID_FUEL.ToToken(), cost, pos);
            DelayStartRaceComplete().FireAndForgetTask();
        }

        /// <summary>
        /// Marks the state as Testing, then stores the probe result; the probe can be cancelled
        /// through the world's token.
        /// </summary>
        async Task TestInternet(int timeout)
        {
            _hasInternet = InternetState.Testing;
            var hasInternet = await Ixtarex.Engine.Connectivity.IsInternetAvailable(timeout, this.Stage.World.CancellationToken);
            _hasInternet = hasInternet ? InternetState.Online : InternetState.Offline;
        }

        private async Task DelayStartRaceComplete()
        {
            // Waits for both the delay and the probe, so the start comes at least 1000 ms later,
            // or later still if the probe with its 2000 ms timeout takes longer; StartRace then
            // runs with forceStart 0 and applies every check.
            await Task.WhenAll(Task.Delay(1000), TestInternet(2000));
            StartRace(_raceIndex)?.FireAndForgetTask();
        }

        private void OnFuelButtonClicked()
        {
            // Looks for the building with ID "atomic_event_faceoff_shop" among the map's
            // buildings; if none is found, the click does nothing.
            BuildingComponent building = this.Stage.World.GetMap()?.GetBuildings(true).Where(b => (b.BuildingID == "atomic_event_faceoff_shop")).FirstOrDefault();
            if (building != null)
            {
                MenuUtils.RedirectToBuilding(building.Data.MenuID, building, Stage, true);
            }
        }

        /// <summary>
        /// forceStart 0 applies all checks, 1 skips the ending-soon check, and 2 skips both it and
        /// the power-rating check; any nonzero value also gets past the _lauchedRace guard.
        /// </summary>
        private async Task StartRace(int index, int forceStart = 0)
        {
            if (_hasInternet != InternetState.Online)
            {
                // Offline path: input is unlocked and a prompt is shown, and _lauchedRace is left
                // unset.
                LockInterface(false);
                PlayerUtils.Root.PromptManager.ShowFeatureNotSupportedOfflinePrompt();
            }
            else if (_lauchedRace == false || forceStart != 0)
            {
                // The flag is set before any popup appears, so a new forceStart 0 start is ignored
                // until the popup's choice resolves it.
                _lauchedRace = true;
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_start_race_generic");
                if (_currentEvent != null)
                {
                    var race = _currentEvent.Event.Chapter.RaceEventList[index];
                    // True only when the time now is strictly inside the last five minutes before
                    // EndDate: with an end at minute 60, minutes 55 to 60 exclusive qualify.
                    var isEnding = ServerTime.Now < _currentEvent.Data.EndDate && ServerTime.Now > _currentEvent.Data.EndDate.Add(new TimeSpan(0, -5, 0));
                    // Undertuned when the recommended rating is strictly above the event car's
                    // rating: recommended 400 against 380 is true, and 380 against 380 is false.
                    bool isUndertuned = race.PlayerCarPPRecommended > _demoCarInfo.Stats.ToPowerRating();

                    if (forceStart < 1 && isEnding)
                    {
                        EventEndingSoonPopupArgs args = new EventEndingSoonPopupArgs()
                        {
                            StartRace = () =>
                            {
                                StartRace(index, 1).FireAndForgetTask();
                            },
                            CancelRace = () => CancelRace(),
                        };
                        PlayerUtils.Root.PopupManager.ShowPopup(new PopupData(typeof(EventEndingSoonPopup), args));

                        // Input is unlocked while the popup is up; the popup's choice either
                        // restarts the race or calls CancelRace.
                        LockInterface(false);
                    }
                    else if (forceStart < 2 && isUndertuned)
                    {
                        var args = new PopupPrWaringArgs();
                        args.CarInfo = _demoCarInfo;
                        args.PrRecommended = race.PlayerCarPPRecommended;
                        args.race = race;

                        // Subscribed before the popup is shown; OnCurrentPopupClose removes itself
                        // once a PopupPrWarning closes.
                        PlayerUtils.Root.PopupManager.CurrentPopupClose += OnCurrentPopupClose;
                        PlayerUtils.Root.PopupManager.ShowPopup(new PopupData(typeof(PopupPrWarning), args));

                        LockInterface(false);
                    }
                    else
                    {
                        // If the event has gone away in the meantime, the result is treated as
                        // EventNotRunning.
                        var result = await (_currentEvent?.StartRace(race) ?? Task.FromResult(StartRaceResult.EventNotRunning));
                        switch (result)
                        {
                            case StartRaceResult.Success:
                                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_career_start_race");
                                // On success the flag stays set and every menu above the HUD is
                                // closed.
                                _menuStack.PopAllAbove(typeof(HUD.HUD));
                                break;
                            case StartRaceResult.EventNotRunning:
                                _lauchedRace = false;
                                LockInterface(false);
                                _gameComponent?.RaiseGameError(new EventNotRunningError());
                                break;
                            case StartRaceResult.MissingEnergy:
                                _lauchedRace = false;
                                LockInterface(false);
                                var token = _currentEvent.EventData.EnergyToken.Data;
                                // Shortfall is the entry cost minus the amount held: a cost of 10
                                // with 3 held reports 7 missing.
                                var amount = race.EntryCost - _inventory.GetToken(token?.ID);
                                _gameComponent?.RaiseGameError(new MissingEventEnergyError() { Token = token, MissingAmount = amount });
                                break;
                        }
                    }
                }
            }
        }

        public void LockInterface(bool locked)
        {
            // Blocks mouse input on this container and its children and also sets the three start
            // buttons' interactable flag.
            MouseChildren = MouseEnabled = !locked;
            TrackItemEasy.StartRaceButton.Button.interactable = !locked;
            TrackItemMedium.StartRaceButton.Button.interactable = !locked;
            TrackItemHard.StartRaceButton.Button.interactable = !locked;
        }

        private void OnCurrentPopupClose(PopupEventArgs e)
        {
            // Ignores the closing of other popup types, so this handler stays subscribed until the
            // PR warning itself closes.
            if (e.type == typeof(PopupPrWarning))
            {
                PlayerUtils.Root.PopupManager.CurrentPopupClose -= OnCurrentPopupClose;

                PopupPrWaringClosingArgs args = e.data as PopupPrWaringClosingArgs;

                // Racing anyway restarts the saved index with forceStart 2; any other choice that
                // did not close the popup opens the upgrade menu; closing it cancels.
                if (args.RaceAnyway)
                {
                    StartRace(_raceIndex, 2).FireAndForgetTask();
                }
                else if (!args.WasClose)
                {
                    OnUpgradeButtonClicked();
                }
                else
                {
                    CancelRace();
                }
            }
        }

        private void CancelRace()
        {
            _lauchedRace = false;
        }

        private void OnCloseButtonClicked()
        {
            // Close returns straight to the HUD, while back removes only this menu.
            _menuStack.PopAllAbove(typeof(HUD.HUD));
        }

        private void OnBackButtonClicked()
        {
            _menuStack.Pop();
        }
        #endregion Events

        #region Inner Types
        private enum InternetState { Unknow, Testing, Online, Offline }
        #endregion Inner Types
    }
}
