/*
 * Menu for choosing a track. Init lays a tinted full-viewport backdrop that closes the menu when
 * tapped, then loads the track-selection UI, preferring a layout named by the active racing event
 * and falling back to a fixed template. On focus it registers the easy track's start button and
 * reports the menu as shown; on pop it reports it hidden and drops that registration. The
 * backdrop's tap handler is removed when the menu leaves the stage.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Controls;
using UserInterface.Widgets;
namespace UserInterface.Menus.EventMenu
{
    public class TrackSelectionMenu : MenuBase, IFastAccess
    {
        private Sprite _blackBg;
        private TrackSelectionMenuUI _menuUI;
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public TrackSelectionMenu()
        {
            IsKeepingBelowVisible = false;
            this.RemovedFromStage += OnRemovedFromStage;
        }

        protected override void Init()
        {
            base.Init();
            // Drawn first over LocalViewport, so it sits under the menu UI added next and catches
            // taps outside it.
            _blackBg = UserInterface.Utilities.Draw.DrawRectangle(LocalViewport, 0x152E43, null);
            _blackBg.Alpha = 0.8f;
            _blackBg.TouchTap += OnBackgroundClicked;
            AddChild(_blackBg);

            _menuUI = CreateMenuUI();

            // The UI is added as a child before its own Init runs; a null result leaves only the
            // backdrop.
            if (_menuUI != null)
            {
                AddChild(_menuUI);
                _menuUI.Init();
            }
        }

        private TrackSelectionMenuUI CreateMenuUI()
        {
            // Only a RacingEventComponent can supply a custom layout; any other or missing active
            // event gives a null path and the default template.
            var easterEvent = Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent;
            string uixPath = easterEvent?.EventData.TrackSelectionUX;
            if (!String.IsNullOrEmpty(uixPath))
            {
                // If the custom file does not yield a TrackSelectionMenuUI, the default template
                // is tried instead; that may still give null, which Init allows for.
                TrackSelectionMenuUI ui = DisplayObject.CreateFromFile(uixPath) as TrackSelectionMenuUI;
                if (ui != null)
                    return ui;
            }
            return DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/track_selection.ui") as TrackSelectionMenuUI;
        }
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Undoes the subscription made in Init; the null check covers removal before Init has
            // run.
            if (_blackBg != null)
                _blackBg.TouchTap -= OnBackgroundClicked;
        }

        private void OnBackgroundClicked(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Registration comes before the Shown state change, so anything reacting to Shown can
            // already find the start button; this needs _menuUI to be non-null.
            Interactions.RegisterControl<FancyButton>(Game.Tutorial.MenusTypes.TLETrackSelectionStartButton, _menuUI.TrackItemEasy.StartRaceButton.Button);
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.TLETrackSelection, MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Reverse of OnFocusIn: report Hidden first, then clear the button registration.
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.TLETrackSelection, MenuStates.Hidden);
            Interactions.ClearRegisteredControl(Game.Tutorial.MenusTypes.TLETrackSelectionStartButton);
        }

        void IFastAccess.SetFastValue(int fastTokenKey, int level, object value)
        {
            if (level > 0) { SetFastValueAtLevel(fastTokenKey, level - 1, value); return; }
            switch (fastTokenKey)
            {
                case 1:
                    _blackBg = (Sprite)value;
                    break;
                case 2:
                    _menuUI = (TrackSelectionMenuUI)value;
                    break;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        object IFastAccess.GetFastValue(int fastTokenKey, int level)
        {
            if (level > 0) return GetFastValueAtLevel(fastTokenKey, level - 1);
            switch (fastTokenKey)
            {
                case 1:
                    return _blackBg;
                case 2:
                    return _menuUI;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int __GetFastTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.EventMenu.TrackSelectionMenu";
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2)
                {
                    [new FastTokenKey(typeKey, "_blackBg")] = 1,
                    [new FastTokenKey(typeKey, "_menuUI")] = 2
                };
            }
            int index;
            if (__FastAccessMap.TryGetValue(fastTokenKey, out index))
                return index | (level << 24);
            // Misses go to MenuBase with the level raised by one; "_menuUI" found here at level 0
            // gives key 2.
            return MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
    }
}
