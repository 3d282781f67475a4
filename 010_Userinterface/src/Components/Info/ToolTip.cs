/*
 * Shows one shared info panel for any IToolTippable the user touches, either at once on a tap or
 * after a short timer while a press is held. The panel closes on a second tap, on a touch end, on
 * a move after a tap, or on app events such as the shop closing, focus loss, ads, or the Back and
 * Esc keys. Stage touch handlers record the touched item and its position into shared fields, and
 * onPanelTimer reads them to fill, place and clamp the panel. Listeners are attached each time the
 * clip is added to the stage and detached when it is removed.
 */
using UserInterface.Menus.Shop;
using UserInterface.Bridges.Layout;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Inventory;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Bridges.Gameplay.VO;
using UserInterface.Menus.Store;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI;
using EngineOnline.Engine;
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Utils;
using Game.Data;
using Game.Data.Generic;
using Game.Components.PlayerProfile;
using Game.Progression;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using GameUtils = Game.Utils.GameUtils;
using UserInterface.Menus.HUD.Controls;
using System;
using System.Security;
using Ixtarex.Aspects;
using static Ixtarex.Engine.Keyboard;

namespace UserInterface.Components.Info
{
    [FastAccessProperties]
    public class ToolTip : MovieClip
    {
        /// <summary>
        /// Hold delay for a press. OnTouchBegin starts it, and its Tick shows the panel only if no
        /// touch end has already stopped it through KillTimer.
        /// </summary>
        Timer _panelTimer = new Timer(200);

        /// <summary>
        /// The single panel reused for every item; it is created once and afterwards only shown,
        /// hidden and refilled.
        /// </summary>
        TokenTooltip _mc_info;

        /// <summary>
        /// Item whose panel is currently shown. Null means nothing is shown, which is how
        /// OnTouchTap tells an opening tap from a closing one.
        /// </summary>
        IToolTippable _selected;

        /// <summary>
        /// Candidate from the last accepted touch begin; it becomes _selected only when the hold
        /// timer fires.
        /// </summary>
        IToolTippable _touchBeginSelected;

        /// <summary>
        /// Global position of the touch that opened the panel; onPanelTimer converts it into the
        /// parent's coordinates.
        /// </summary>
        Vector2 _mousePos;

        /// <summary>
        /// True when a tap opened the panel rather than a held press; such a panel stays put
        /// instead of following the finger in OnTouchMove.
        /// </summary>
        bool _shownByTap = false;

        /// <summary>
        /// For a tap-opened panel, this is set once the finger moves, so the next touch end closes
        /// it.
        /// </summary>
        bool _canHideOnTouchEnd = false;

        RootManager Root;


        LayoutBridge Layout;

        public ToolTip()
        {
            AddedToStage += Init;
        }


        /// <summary>
        /// Runs on every add to stage. The null check keeps a re-add from creating a second panel,
        /// while listeners are attached again because Destroy removed them.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            Root = Stage.GetRoot();
            Layout = Root?.GetBridge<LayoutBridge>();

            if (_mc_info == null)
                ElementsSetup();
            AddBaseEventListeners();
        }

        private void ElementsSetup()
        {
            // The panel gets the stage and, when a root exists, the inventory bridge; it starts
            // hidden so nothing shows until an item is selected.
            _mc_info = new TokenTooltip(600, Stage,Root?.GetBridge<InventoryBridge>());

            AddChild(_mc_info);
            _mc_info.Hide();
        }

        private void AddBaseEventListeners()
        {
            Shop.OnCloseShop += OnForceClose;
            StoreMenu.OnDragList += OnForceClose;
            Stage.World.AppFocusLost += OnForceClose;

            // The ads component may be absent, so its event is hooked only when it exists.
            if (Stage.World.GetGameAdsComponent() != null)
                Stage.World.GetGameAdsComponent().AdsEvent += OnAdsEvent;

            Stage.CaptureTouchBegin += OnTouchBegin;
            Stage.CaptureTouchTap += OnTouchTap;
            Stage.CaptureTouchMove += OnTouchMove;
            Stage.CaptureTouchEnd += OnTouchEnd;
            RemovedFromStage += Destroy;

            Stage.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent += OnKeyPressed;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemoveBaseEventListener();
        }

        /// <summary>
        /// Must mirror AddBaseEventListeners exactly; any handler left attached would fire twice
        /// after the next add to stage.
        /// </summary>
        private void RemoveBaseEventListener()
        {
            Shop.OnCloseShop -= OnForceClose;
            StoreMenu.OnDragList -= OnForceClose;
            Stage.World.AppFocusLost -= OnForceClose;

            if (Stage.World.GetGameAdsComponent() != null)
                Stage.World.GetGameAdsComponent().AdsEvent -= OnAdsEvent;

            Stage.CaptureTouchBegin -= OnTouchBegin;
            Stage.CaptureTouchTap -= OnTouchTap;
            Stage.CaptureTouchMove -= OnTouchMove;
            Stage.CaptureTouchEnd -= OnTouchEnd;
            RemovedFromStage -= Destroy;

            Stage.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent -= OnKeyPressed;
        }

        private void OnAdsEvent(object sender, AdsComponent.AdEvent e)
        {
            OnForceClose();
        }

        private void OnKeyPressed(Key key)
        {
            if (key == Key.Back || key == Key.Esc)
            {
                OnForceClose();
            }
        }

        /// <summary>
        /// Shared close path. Clearing _selected matters, because otherwise OnTouchTap would treat
        /// the next tap as a closing tap.
        /// </summary>
        private void OnForceClose()
        {
            _selected = null;
            _mc_info.Hide();
        }

        /// <summary>
        /// Hides only and keeps _selected, unlike OnForceClose.
        /// </summary>
        private void OnStartDragTool(TokenVO selectedToken, string toolImg)
        {
            _mc_info.Hide();
        }

        /// <summary>
        /// Works as a toggle. With nothing selected, a tap on an item with data opens its panel at
        /// once, passing a null sender so onPanelTimer marks it as tap-shown. With a panel open,
        /// any tap closes it. A tap on something without data leaves _canHideOnTouchEnd true.
        /// </summary>
        private void OnTouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (_selected == null)
            {
                _canHideOnTouchEnd = true;
                var selected = sender as IToolTippable;
                if (selected != null && selected.TooltipData != null)
                {
                    _mousePos = Stage.LocalToGlobal(touchEvent.StagePos);
                    _selected = selected;
                    _canHideOnTouchEnd = false;
                    onPanelTimer(null, null);
                }
            }
            else
            {
                _selected = null;
                _mc_info.Hide();
            }
        }

        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            // After a tap opens the panel, any drag arms the close on the next touch end.
            if (_shownByTap && _mc_info.Visible)
            {
                _canHideOnTouchEnd = true;
            }

            // A panel opened by holding follows the finger and flips to the other side when it
            // would run past the right or left edge.
            if (_mc_info.Visible && !_shownByTap)
            {
                
                Vector2 pos = Parent.GlobalToLocal(Stage.LocalToGlobal(touchEvent.StagePos));
                _mc_info.X = pos.X;
                _mc_info.Y = pos.Y;

                if (_mc_info.OverflowsRight(pos.X))
                {
                    _mc_info.SetLeftPosition(pos.X);
                }
                else if (_mc_info.OverflowsLeft(pos.X))
                {
                    _mc_info.SetRightPosition(pos.X);
                }

            }
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // Stopping the timer here means that a press released before the delay never shows a
            // panel.
            KillTimer();

            // A tapped panel with no move since it opened survives the end of that touch.
            if (_shownByTap && !_canHideOnTouchEnd)
                return;

            if (_mc_info.Visible)
            {
                _selected = null;
                _mc_info.Hide();
            }
        }

        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            var selected = sender as IToolTippable;
            // A hold starts only when no panel is visible and the touched item has tooltip data.
            if (!_mc_info.Visible && selected != null && selected.TooltipData != null)
            {

                _mousePos = touchEvent.GlobalPos;
                _touchBeginSelected = selected;
                // Removing before adding keeps exactly one handler on the timer when touches begin
                // repeatedly.
                _panelTimer.Tick -= onPanelTimer;
                _panelTimer.Tick += onPanelTimer;
                _panelTimer.Restart();
                _panelTimer.Start();
            }

            // Touching the panel itself closes it.
            if (sender is TokenTooltip)
            {
                _selected = null;
                _mc_info.Hide();
            }
        }

        /// <summary>
        /// Called either by the timer (non-null sender, a hold) or directly by OnTouchTap (null
        /// sender, a tap). The sender decides _shownByTap and whether the hold candidate replaces
        /// _selected.
        /// </summary>
        private void onPanelTimer(object sender, EventArgs e)
        {
            // Stops the timer first so that one hold fills the panel only once.
            KillTimer();

            _shownByTap = sender != null ? false : true;
            _selected = sender != null ? _touchBeginSelected : _selected;
            if (_selected != null && _selected.TooltipData != null)
            {
                _mc_info.Show();

                Vector2 pos = Parent.GlobalToLocal(_mousePos);

                _mc_info.SetContent(_selected.TooltipData);

                // The flag is set when the item is a TrafficInteractionBubble or sits inside one.
                if (_selected is TrafficInteractionBubble  || ((_selected as DisplayObjectContainer).GetParentOfType(typeof(TrafficInteractionBubble)) != null) )
                {
                    _mc_info.IsTrafficInteractionBubble = true;
                }
                else
                {
                    _mc_info.IsTrafficInteractionBubble = false;
                }

                _mc_info.X = pos.X;
                _mc_info.Y = pos.Y;

                // Horizontal placement is settled before SetArrowPosition, so the arrow is set
                // against the final X.
                if (_mc_info.OverflowsRight(pos.X))
                {
                    _mc_info.SetLeftPosition(pos.X);
                }
                else if (_mc_info.OverflowsLeft(pos.X))
                {
                    _mc_info.SetRightPosition(pos.X);
                }

                _mc_info.SetArrowPosition();

                // Vertical checks run after the arrow. Because the top check runs last, the top
                // correction wins when both edges overflow.
                if (_mc_info.OverflowsBottom())
                {
                    _mc_info.SetBottomPos();
                }

                if (_mc_info.OverflowsTop())
                {
                    _mc_info.SetTopPos();
                }


            }
        }

        /// <summary>
        /// Detaches the tick handler, then resets and stops the timer, so a stale tick cannot show
        /// a panel.
        /// </summary>
        private void KillTimer()
        {
            _panelTimer.Tick -= onPanelTimer;
            _panelTimer.Restart();
            _panelTimer.Stop();
        }

    }
}
