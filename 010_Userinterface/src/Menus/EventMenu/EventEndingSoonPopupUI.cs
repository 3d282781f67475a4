/*
 * Fills in the popup that warns an event is ending soon and turns its buttons into race decisions.
 * Init copies the start and cancel callbacks from the popup data and wires the race-anyway and
 * window close buttons. It also loads the car blueprint, token icon and timer from the active
 * racing event. Each button fires onClose, which the owning popup uses to hide, along with its
 * matching callback. The close-button hook is removed when the control leaves the stage.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;

namespace UserInterface.Menus.EventMenu
{
    [SuppressMessage("ReSharper", "ArrangeNamespaceBody")]
    [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
    [Aspect]
    [UIAsset("Menus/UITemplates/menu/event_menu/event_ending_soon_popup.ui")]
    public class EventEndingSoonPopupUI : DisplayObjectContainer
    {
        public delegate void OnClose(object sender = null, TouchEventArgs touchEvent = null);

        public OnClose onClose;
        private Action _startRace;
        private Action _cancelRace;

        [Category("Sprites")]
        public TopBarWindow Window { get; set; }

        [Category("Sprites")]
        public ImageSprite TokenIcon { get; set; }

        [Category("Sprites")]
        public IAPButton RaceAnywayButton { get; set; }

        [Category("Sprites")]
        public Blueprint Blueprint { get; set; }

        [Category("Sprites")]
        public Timer Timer { get; set; }

        /// <summary>
        /// Re-read on every access. It is null when there is no client or the active event is not a
        /// RacingEventComponent, and the ?. chains below then yield null instead of throwing.
        /// </summary>
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private PlayerProgressionComponent.ICarInfo _carInfo => GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event.CarIdReal);

        public EventEndingSoonPopupUI()
        {
            RemovedFromStage += OnRemovedFromStage;
        }

        public void Init(PopupData data)
        {
            // If Data is not EventEndingSoonPopupArgs, both callbacks stay null and the buttons
            // only fire onClose.
            if (data.Data is EventEndingSoonPopupArgs args)
            {
                _startRace = args.StartRace;
                _cancelRace = args.CancelRace;
            }

            if (Window is not null) Window.closeButton.onClick += OnCloseButtonClicked;

            if (RaceAnywayButton is not null)
            {
                RaceAnywayButton.SetLabel(LocStringExtensions.LocString("event.RACE_ANYWAY"));
                RaceAnywayButton.onClick += OnRaceAnywayButtonClicked;
            }

            if (_carInfo is not null && Blueprint is not null) Blueprint.MediumBlueprint.SetContent(_carInfo.Data);
            // With no active event or token, concatenating null leaves just the folder prefix as
            // the path.
            if (TokenIcon is not null) TokenIcon.Path = "Menus/assets/png/" + _currentEvent?.Event.BPDustToken?.ProductionWheelIcon;
            if (Timer is not null) Timer.Start(_currentEvent);
        }

        private void OnRaceAnywayButtonClicked()
        {
            // The race callback runs before onClose, whereas the close button fires onClose first
            // and then cancels.
            _startRace?.Invoke();
            onClose?.Invoke();
        }

        private void OnCloseButtonClicked()
        {
            onClose?.Invoke();
            _cancelRace?.Invoke();
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (Window is not null) Window.closeButton.onClick -= OnCloseButtonClicked;
        }
    }
}
