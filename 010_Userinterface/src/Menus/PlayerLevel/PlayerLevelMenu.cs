/*
 * Builds a modal window that shows either the player's XP progress with upcoming unlocks, or a
 * level-up announcement with newly unlocked features. Init creates every display object once and
 * positions it relative to a title band at the top and a content band at the bottom of the window.
 * OnPush reads the requested state from the menu parameter, and OnFocusIn calls setState, which
 * toggles visibility, fills texts from the player profile bridge and swaps the list's data. The
 * list asks for each row through its ItemData event, answered by Lst_unlocks_ItemData from
 * dataList only while focused listeners are registered. The close button, the continue button and
 * a tap on the backdrop all pop the menu stack.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using ProgressBar = UserInterface.Controls.ProgressBar;
using Utils = Game.Utils;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components.Info;
using UserInterface.Assets;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges.PlayerProfile.VO;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.PlayerLevel
{
    class PlayerLevelMenu : MenuBase
    {
        /// <summary>
        /// Profile shows the XP bar and upcoming unlocks with a close button; LevelUp hides the
        /// bar, shows the congratulations line and a continue button, and lists unlocked features.
        /// </summary>
        public enum States
        {
            Profile,
            LevelUp
        }

        public static string ControlName = "menu_playerLevel";

        private PlayerProfileBridge _playerBridgeInstance;

        /// <summary>
        /// Default only; OnPush overwrites it on every push, before the focus-in that applies it.
        /// </summary>
        public States currentState = States.Profile;
        /// <summary>
        /// Holds the entries currently shown; its Count must match lst_unlocks.ItemCount, because
        /// the item handler indexes it directly.
        /// </summary>
        private List<PlayerProfileComponent.ILevelUpInfo> dataList;

        private PlainWindow _window;

        private Sprite mc_titleOverlay;
        private Sprite mc_contentOverlay;

        private TextBase txt_title;

        private BitmapBase mc_progBarBase;
        private ProgressBar mc_progBar;
        private TextBase txt_capacity;

        private TextBase txt_flare;

        private TextBase txt_currentLevel;

        private ScrollableListBase lst_unlocks;

        private FancyButton btn_ok;

        public PlayerLevelMenu() : base()
        {
            IsKeepingBelowVisible = true;
            Name = ControlName;
        }

        protected override void Init()
        {
            base.Init();

            // Fetched once here; setState depends on it, so Init must have run before the first
            // focus-in.
            _playerBridgeInstance = Root.GetBridge<PlayerProfileBridge>();

            //---------------------------------------------------------------------
            Rectangle bounds = LocalViewport;

            // Full-viewport backdrop behind the window; its TouchEnd handler at the end of Init
            // closes the menu on a tap outside the window.
            Sprite modal = new Sprite();
            AddChild(modal);
            Draw.DrawRectangle(bounds, 0x00000000, modal);
            // Kept just above zero rather than zero, so the black rectangle is effectively
            // invisible while still existing as the touch target.
            modal.Alpha = 0.00001f;

            ContainerControl container = new ContainerControl();
            // Height is reduced and Y offset by the HUD top bar height, so the centred window sits
            // in the area below that bar rather than the full viewport.
            container.AnchorBounds = new Rectangle(0f, 0f, bounds.Width, bounds.Height - HUD.HUD.topBarHeight);
            container.X = bounds.X;
            container.Y = bounds.Y + HUD.HUD.topBarHeight;
            container.MouseEnabled = false; //zero size containers juste cannot contain anything -.-
            AddChild(container);

            // Zero margins on both axes.
            Vector2 size = MenuUtils.GetMenuSize(bounds, 0f, 0f);

            // WINDOW
            _window = new PlainWindow(size.X, size.Y);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            _window.closeButton.onClick += CloseWindow;

            container.AddChild(_window);
            //---------------------------------------------------------------------
            mc_titleOverlay = Draw.DrawRectangle(new Rectangle(0f, 0f, _window.AnchorBounds.Width, 120f), 0x00000000, null);
            mc_titleOverlay.Name = "mc_titleOverlay";
            mc_titleOverlay.Alpha = 0.5f;
            _window.content.AddChild(mc_titleOverlay);

            mc_contentOverlay = Draw.DrawRectangle(new Rectangle(0f, 0f, _window.AnchorBounds.Width, 600f), 0x00888888, null);
            mc_contentOverlay.Name = "mc_contentOverlay";
            mc_contentOverlay.Alpha = 0.5f;
            // Bottom-aligns the 600-high band: with a window height of 1000 its Y becomes 400.
            mc_contentOverlay.Y = _window.AnchorBounds.Height - mc_contentOverlay.Height;
            _window.content.AddChild(mc_contentOverlay);

            // TITLE
            txt_title = new TextBase();
            txt_title.Name = "txt_title";
            txt_title.Align = TextFormatAlign.Center;
            txt_title.VAlign = TextFormatVAlign.Center;
            txt_title.FontSize = 100;
            txt_title.Filters = new[] { new DropShadowFilter(4f, (float)Math.PI / 4, 1f, false) };
            txt_title.Width = mc_titleOverlay.Width - 20f;

            txt_title.Text = "LEVEL UP";
            // Centres the title over the band: for a band 1000 wide the text is 980 wide and X = 0
            // + 500 - 490 = 10.
            txt_title.X = mc_titleOverlay.X + mc_titleOverlay.Width * 0.5f - txt_title.Width * 0.5f;
            // Vertical centring uses TextHeight, so it depends on the text already being set on
            // the line above.
            txt_title.Y = mc_titleOverlay.Y + mc_titleOverlay.Height * 0.5f - txt_title.TextHeight * 0.5f;

            _window.content.AddChild(txt_title);

             //---------------------------------------------------------------------

            // PROGRESS BAR
            mc_progBarBase = new BitmapBase(common.panel_bg, false, 50f, 50f);
            Colorize.Tint(mc_progBarBase, 0x00000000, 100);
            mc_progBarBase.Name = "mc_progBarBase";
            // Centred against the content's measured Width, not the window's AnchorBounds used
            // elsewhere.
            mc_progBarBase.X = _window.content.Width * 0.5f - mc_progBarBase.Width * 0.5f;
            // Sits 20 below the bottom of the title band.
            mc_progBarBase.Y = mc_titleOverlay.Y + mc_titleOverlay.Height + 20f;
            _window.content.AddChild(mc_progBarBase);

            mc_progBar = new ProgressBar(common.panel_bg);
            mc_progBar.Name = "mc_progBar";
            mc_progBar.Width = mc_progBarBase.Width;
            mc_progBar.Height = mc_progBar.Height;
            mc_progBar.X = mc_progBarBase.X;
            mc_progBar.Y = mc_progBarBase.Y;
            // Starting value only; Profile state replaces it with the player's level percent.
            mc_progBar.Percent = 0.5f;
            _window.content.AddChild(mc_progBar);

            txt_capacity = new TextBase();
            txt_capacity.Name = "txt_capacity";
            txt_capacity.FontSize = 36;
            txt_capacity.Filters = new Filter[] { new DropShadowFilter(4f, (float)Math.PI / 4, 1f, false) };
            txt_capacity.Align = TextFormatAlign.Center;
            txt_capacity.VAlign = TextFormatVAlign.Center;
            txt_capacity.Width = mc_progBarBase.Width - 20f;

            txt_capacity.Text = "Text";
            // Same centring formula as the title, this time over the bar base.
            txt_capacity.X = mc_progBarBase.X + mc_progBarBase.Width * 0.5f - txt_capacity.Width * 0.5f;
            txt_capacity.Y = mc_progBarBase.Y + mc_progBarBase.Height * 0.5f - txt_capacity.TextHeight * 0.5f;

            _window.content.AddChild(txt_capacity);

            //---------------------------------------------------------------------
            
            txt_flare = new TextBase();
            txt_flare.Name = "txt_flare";
            txt_flare.Align = TextFormatAlign.Center;
            txt_flare.VAlign = TextFormatVAlign.Center;
            txt_flare.FontSize = 60;
            txt_flare.Filters = new[] { new DropShadowFilter(4f, (float)Math.PI / 4, 1f, false) };
            txt_flare.Width = mc_contentOverlay.Width - 20f;

            txt_flare.Text = Utils.LocStringExtensions.LocString("menu.CONGRATULATIONS_EXCLAMATED");
            txt_flare.X = mc_contentOverlay.X + mc_contentOverlay.Width * 0.5f - txt_flare.Width * 0.5f;
            // Placed at the bar's vertical position, not inside the content band; setState shows
            // either the flare or the bar group, never both, so they do not overlap.
            txt_flare.Y = mc_progBarBase.Y + mc_progBarBase.Height * 0.5f - txt_flare.TextHeight * 0.5f;

            _window.content.AddChild(txt_flare);

            txt_currentLevel = new TextBase();
            txt_currentLevel.Name = "txt_currentLevel";
            txt_currentLevel.Align = TextFormatAlign.Center;
            txt_currentLevel.VAlign = TextFormatVAlign.Center;
            txt_currentLevel.FontSize = 50;
            txt_currentLevel.Filters = new[] { new DropShadowFilter(4f, (float)Math.PI / 4, 1f, false) };
            txt_currentLevel.Width = mc_contentOverlay.Width - 20f;

            txt_currentLevel.X = txt_flare.X;
            // Stacked 20 below the flare's vertical middle.
            txt_currentLevel.Y = txt_flare.Y + txt_flare.Height * 0.5f + 20f;

            txt_currentLevel.Text = "//YOU ARE NOW LEVEL 9001";

            _window.content.AddChild(txt_currentLevel);

            //---------------------------------------------------------------------
            

            // LIST
            ListSettings param = new ListSettings(
                new TopAlignedList(),
                typeof(LevelUpItem),
                new Rectangle(0, 0, 800, 570),
                new Rectangle(0, 0, 800, 570),
                1f,
                3,
                5f,
                20f,
                false,
                0.1f, 0.1f, 0.75f, 20f);

            // ListSettings names LevelUpItem as the row type, which the cast in
            // Lst_unlocks_ItemData relies on.
            lst_unlocks = new ScrollableListBase(param);
            lst_unlocks.Name = "lst_unlocks";
            // Clips rows to the list's visible area while it scrolls.
            lst_unlocks.AddMask();
            // X is provisional; setState re-centres the list on every focus-in, so only Y really
            // comes from here.
            lst_unlocks.X = mc_contentOverlay.X;
            // 40 below the top of the content band, leaving room above the rows.
            lst_unlocks.Y = mc_contentOverlay.Y + 40f;

            _window.content.AddChild(lst_unlocks);

            //---------------------------------------------------------------------
            // OK BUTTON
            btn_ok = MenuUtils.CreateDefaultNineSliceButton(456f, 87f, Utils.LocStringExtensions.LocString("menu.continue"));
            btn_ok.Name = "btn_ok";
            btn_ok.X = mc_contentOverlay.X + mc_contentOverlay.Width * 0.5f - btn_ok.Width * 0.5f;
            // Placed 20 above the window's bottom edge, so the button's bottom is measured from the
            // window height and not the content overlay.
            btn_ok.Y = _window.AnchorBounds.Height - btn_ok.Height - 20f;
            // Same path as the close button, so either state has a way out.
            btn_ok.onClick += CloseWindow;

            _window.content.AddChild(btn_ok);
            //---------------------------------------------------------------------


            
            modal.TouchEnd += delegate(object sender, TouchEventArgs touchEvent) {
                // Tap on the backdrop closes the menu, the same as the buttons.
                CloseWindow();
            };

        }

        private FancyButton CreateButton(float width, float height, string text)
        {
            NineSliceSprite tNSSUp = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, width, height, 0, 0, 0, 0);
            Colorize.Tint(tNSSUp, 0x4197EFU, 100);

            NineSliceSprite tNSSOver = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, width, height, 0, 0, 0, 0);
            Colorize.Tint(tNSSOver, 0x1765B5, 100);

            FancyButton tButton = new FancyButton(width, height, tNSSUp, tNSSOver, tNSSOver);

            Textfield tTextField = new Textfield();
            tTextField.FontName = "rajdhani_semibold";
            tTextField.TextColor = 0xEAECF6;
            tTextField.Align = TextFormatAlign.Center;
            tTextField.VAlign = TextFormatVAlign.Middle;
            tTextField.FontSize = 40;
            tTextField.Width = tButton.AnchorBounds.Width;
            tTextField.Height = tButton.AnchorBounds.Height;
            tTextField.AntiSpillType = AntiSpillType.None;
            tTextField.Text = text;
            tButton.AddChild(tTextField);

            return tButton;
        }

        protected override void Destroy()
        {
            base.Destroy();
        }

        protected override void RegisterFocusedListeners()
        {
            // Rows are supplied only between focus-in and focus-out; the unregister method below
            // removes the same handler.
            base.RegisterFocusedListeners();

            lst_unlocks.ItemData += Lst_unlocks_ItemData;
        }

        protected override void UnregisterFocusedListeners()
        {
            base.UnregisterFocusedListeners();
            // Mirrors the registration, so a hidden menu keeps no handler attached to the list.
            lst_unlocks.ItemData -= Lst_unlocks_ItemData;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // Param has to be a boxed States value, since an unboxing cast of any other type
            // throws; null falls back to Profile.
            currentState = e.Param != null ? (States)e.Param : States.Profile;
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Runs on every focus-in, so returning to this menu re-reads the profile and reloads
            // the list.
            setState();
        }

        /// <summary>
        /// Fills one row by its index: names it item_N, then builds its tooltip and its content
        /// from the same dataList entry.
        /// </summary>
        private void Lst_unlocks_ItemData(object sender, ListViewItemEventArgs e)
        {
            LevelUpItem tItem = e.DisplayItem as LevelUpItem;
            tItem.Name = String.Format("item_{0}", e.ItemIndex);
            tItem.TooltipData = new UnlockableToolTipData(dataList[e.ItemIndex]);
            tItem.SetData(dataList[e.ItemIndex]);
        }

        private void CloseWindow()
        {
            // Every close path (close button, continue button, backdrop tap) ends here.
            MenuStack.Pop();
        }

        private void Mc_blocker_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            CloseWindow();
        }

        /// <summary>
        /// Applies currentState to all widgets; each branch sets the same group of controls so
        /// nothing keeps a value from the other state.
        /// </summary>
        private void setState() 
        {
            switch (currentState)
            {
                case States.Profile:
                    {
                        txt_title.Text = Game.Utils.LocStringExtensions.LocString("menu.PLAYER_PROFILE");
                        txt_currentLevel.Text = Game.Utils.LocStringExtensions.LocString("menu.NEXT_LEVEL_UNLOCKS");
                        // The congratulations line belongs only to the level-up view.
                        txt_flare.Visible = false;
                        
                        _window.closeButton.Visible = true;

                        // In Profile the close button is the exit, so the continue button is
                        // hidden.
                        btn_ok.Visible = false;

                        // Chained assignment shows the bar base, the bar and its caption together.
                        mc_progBarBase.Visible = mc_progBar.Visible = txt_capacity.Visible = true;

                        PlayerVO playerVO = _playerBridgeInstance.GetPlayerInfos();
                        // Builds the caption as current over max XP, e.g. 250 and 1000 give
                        // "250/1000".
                        txt_capacity.Text = String.Format("{0}/{1}", playerVO.CurrentXP, playerVO.MaxXP);
                        mc_progBar.Percent = playerVO.PlayerLevelPercent;

                        dataList = _playerBridgeInstance.GetUpcomingFeatures();
                        // dataList is replaced before ItemCount changes, so rows requested after
                        // this read the new list.
                        lst_unlocks.ItemCount = dataList.Count;
                    }
                    break;
                case States.LevelUp:
                    {
                        txt_title.Text = "LEVEL UP!";
                        // Reads the level from a fresh GetPlayerInfos call, so it shows the level
                        // the bridge reports at focus time.
                        txt_currentLevel.Text = String.Format("YOU ARE NOW LEVEL {0}!", _playerBridgeInstance.GetPlayerInfos().PlayerLevel);
                        txt_flare.Visible = true;

                        // Without the close button, the continue button or a backdrop tap
                        // dismisses the level-up view.
                        _window.closeButton.Visible = false;

                        btn_ok.Visible = true;

                        // Hides the bar group so the flare, drawn at the same height, stands
                        // alone.
                        mc_progBar.Visible = mc_progBarBase.Visible = txt_capacity.Visible = false;

                        dataList = _playerBridgeInstance.GetUnlockedFeatures();
                        // Same order as the Profile branch: data first, then count.
                        lst_unlocks.ItemCount = dataList.Count;
                    }
                    break;
            }
            // Centres the list in the content band: band width 1000 and list width 800 give X =
            // band X + 100.
            lst_unlocks.X = mc_contentOverlay.X + mc_contentOverlay.Width * 0.5f - lst_unlocks.Width * 0.5f;
        }
    }
}
