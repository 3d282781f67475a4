/*
 * Builds and runs a settings menu with three layers: a near-transparent full-viewport background
 * that closes the menu when touched, a centred top-bar window below the HUD bar, and a tab strip
 * whose tabs depend on platform and input device. Init lays out these layers, calls CreateTabs,
 * then snapshots the GPU profile in use when the menu opened. Four paths lead to CloseWindow: the
 * close button, a background touch, the back key, or a language change while this menu is on top.
 * CloseWindow copies graphics values from GraphicsView.Instance into the graphics bridge and saves
 * them, applies the chosen language, may ask for a restart on UWP, then pops the menu stack. Push
 * and pop report Shown and Hidden states to the menu interactions bridge.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Game;
using Game.Components;
using Game.Components.Utils;
using Ixtarex.Engine.UI.Controls;
using Game.Utils;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Game.Tutorial;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Setting.Tabs;
using UserInterface.Setting.Tabs;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Menu = Ixtarex.Engine.UI.Controls.Menu;
using Enum = System.Enum;
using tabChange = UserInterface.Widgets.TabsContainer.OnTabChanged;
using UserInterface.Bridges.Setting;
using UserInterface.Bridges;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.Setting
{
    class Settings : MenuBase
    {
        TopBarWindow _window = null;
        readonly List<Notification> _notifications = new List<Notification>();

        GraphicsView _graphicsview;
        GeneralSettingTab _generalSettingTab;
        LanguageSettingTab _languageSettingTab;
        AboutTabs _aboutTab;

        /// <summary>
        /// Looked up again from Root on every access, and null when Root is null, which is why the
        /// push and pop handlers use null-conditional calls.
        /// </summary>
        MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();

        ContainerControl _contextualMenuAnchor = null;
        /// <summary>
        /// GPU profile name captured at Init; CloseWindow compares it with the user's GPU choice to
        /// decide whether to show the restart popup.
        /// </summary>
        private string _GPUBeforeChange;

        private TabsContainer _tabs;

        private const float _notificationSize = 60f;
        private const float _tabButtonHeight = 80f;
        private const float _tabButtonPadding = 0f;
        private const float _tabButtonSpacing = 0f;
        private const float _tabContentMargins = 0f;
        private const float _spinnerSize = 100f;

        private enum Tab
        {
            GRAPHICS,
            SOUNDs,
            CONTROLS,
            LANGUAGE,
            ABOUT
        }

        /// <summary>
        /// Placeholder only; CreateTabs replaces it with a width computed from the window and the
        /// tab count.
        /// </summary>
        float _tabButtonWidth = 370;
        /// <summary>
        /// Localization keys read by index in CreateTabs: indices 0 to 2 exist on every platform,
        /// and index 3 (graphics) exists only on UWP.
        /// </summary>
        private List<string> listTab;
        private bool _isUWPplatform = false;
        GraphicsSettingsBridge _graphicsSettingBridge;

        public Settings()
            : base()
        {
            Name = "SettingMenu";
        }

        protected override void Init()
        {
            base.Init();
            Rectangle myViewport = LocalViewport;

            // Drawn black over the whole viewport but with almost zero alpha, so it is effectively
            // invisible; touches that reach it close the menu.
            Sprite background = new Sprite();
            AddChild(background);
            Utilities.Draw.DrawRectangle(myViewport, 0x000000, background);
            background.Alpha = 0.00001f;

            // Cached once here because both CreateTabs and CloseWindow branch on it.
            _isUWPplatform = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP;
            if (_isUWPplatform)
            {
                listTab = new List<string>()
                {
                    "settings.OPTION_GENERAL",
                    "settings.OPTION_LANGUAGE",
                    "settings.OPTION_ABOUT",
                    "settings.OPTION_GRAPHICS"
                };
            }
            else
            {
                listTab = new List<string>()
                {
                    "settings.OPTION_GENERAL",
                    "settings.OPTION_LANGUAGE",
                    "settings.OPTION_ABOUT"
                };
            }

            // Offsets the window area below the HUD top bar. For example, a 1920x1080 viewport
            // with a 100px top bar gives bounds of 1920x980 at Y + 100. Mouse input is disabled on
            // this container itself.
            var anchor = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, myViewport.Width, myViewport.Height - HUD.HUD.topBarHeight),
                X = myViewport.X,
                Y = myViewport.Y + HUD.HUD.topBarHeight,
                MouseEnabled = false
            };
            AddChild(anchor);

            Vector2 menuSize = MenuUtils.GetMenuSize(myViewport, 0f, 0f);
            _window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.Setting".LocString(), TopBarWindow.Style.LargeMenu)
            {
                AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport,
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER
            };
            anchor.AddChild(_window);
            _window.AddChildAt(_window.topBar, 1);
            _window.SetTitleId("menu.Setting");

            // Covers the full viewport, HUD area included, and is added after the window anchor,
            // so its children draw above the window.
            _contextualMenuAnchor = new ContainerControl() { AnchorBounds = new Rectangle(0, 0, myViewport.Width, myViewport.Height), X = myViewport.X, Y = myViewport.Y };
            AddChild(_contextualMenuAnchor);
        

            // Must run after _window exists, because the tab sizes and the mask are derived from
            // the window's content, top bar and close button.
            CreateTabs();

            _window.closeButton.onClick += CloseWindow;

            background.TouchEnd += (object sender, TouchEventArgs touchEvent) =>
            {
                CloseWindow();
            };

            // The saved GPU profile takes priority; if it is an empty string, the snapshot falls
            // back to the "GPU" profile name loaded from the game options.
            _graphicsSettingBridge = Root.GetBridge<GraphicsSettingsBridge>();
            _GPUBeforeChange = _graphicsSettingBridge._GPUProfile;

            StringBuilder gpuType = new StringBuilder();
            atlas.GameOptions.GetLoadedProfileName(gpuType, "GPU");
            _GPUBeforeChange = _GPUBeforeChange != "" ? _GPUBeforeChange : gpuType.ToString();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            var localization = GameDll.World?.GetLocalization();
            if (localization != null)
            {
                // Mirrors the unsubscription in UnregisterBaseListeners; both resolve the
                // localization the same way and skip it when no world exists.
                localization.LanguageChanged += OnLanguageChanged;
            }
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            var localization = GameDll.World?.GetLocalization();
            if (localization != null)
            {
                localization.LanguageChanged -= OnLanguageChanged;
            }
        }

        private void OnLanguageChanged(Culture? from, Culture to)
        {
            // Closes only when this menu is on top, so a language change does not pop some other
            // menu that sits above it.
            if (MenuStack.Top is Settings)
            {
                CloseWindow();
            }
        }

        private void CreateTabs()
        {
            // Counts the extra control-scheme tab that CreateTabs adds for UWP with touch and
            // mouse-keyboard. That case gives 4 + 1 = 5 tabs; every other platform gives 3.
            var nbTabs = (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP && GameApplication.Instance.GetSystem<InputManager>().GetDeviceInteractionType() == InputManager.DeviceInteractionType.TouchAndMouseKeyboard)
                         ? listTab.Count + 1 : listTab.Count;

            // Tabs share the width left of the close button. For example, content 1800 wide with a
            // 100-wide close button and 5 tabs gives 340 each; with 3 tabs it gives about 566.67.
            _tabButtonWidth = (_window.content.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width) / nbTabs;

            _tabs = new TabsContainer(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 20, TabsContainer.Layout.TopLeftToRight, 0f, 0f, _tabButtonPadding, _tabButtonSpacing);
            _tabs.onTabChanged = OnTabChanged;

            _window.content.AddChild(_tabs);

            //Create the mask
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width, 200), Color32.Black, Color32.Black, 1f, -1, -1);
            _tabs.tabBarContainer.Mask = mask;
            _tabs.tabBarContainer.AnchorBounds = new Rectangle(0, 0, _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width, 200);

            //Make the mask visible so as to cut extra-long tabs
            _window.topBar.AddChild(_tabs.tabBarContainer);
            _window.topBar.AddChild(mask);

            _generalSettingTab = new GeneralSettingTab(Root, _window);

            if (_isUWPplatform)
            {
                _graphicsview = new GraphicsView(Root, _window);
            }

            _languageSettingTab = new LanguageSettingTab(Root, _window);
            _aboutTab = new AboutTabs(Root, _window);


            // Tab order comes from the AddTab calls, not from listTab: General, Graphics (UWP
            // only), Language, About, then Control Scheme.
            Toggle tabGeneral = CreateTabButton(_tabButtonWidth, _tabButtonHeight, listTab[0]);
            Toggle tabLanguage = CreateTabButton(_tabButtonWidth, _tabButtonHeight, listTab[1]);
            Toggle tabAbout = CreateTabButton(_tabButtonWidth, _tabButtonHeight, listTab[2]);
            _tabs.AddTab(tabGeneral, _generalSettingTab);
            if (_isUWPplatform)
            {
                Toggle tabGraphics = CreateTabButton(_tabButtonWidth, _tabButtonHeight, listTab[3]);
                _tabs.AddTab(tabGraphics, _graphicsview);
            }
            _tabs.AddTab(tabLanguage, _languageSettingTab);
            _tabs.AddTab(tabAbout, _aboutTab);

            // Same condition as the tab count above; if either one changes alone, the tab widths
            // no longer add up to the bar width.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP && GameApplication.Instance.GetSystem<InputManager>().GetDeviceInteractionType() == InputManager.DeviceInteractionType.TouchAndMouseKeyboard)
            {
                UWPControlSchemeTab _tabUWPControlScheme = new UWPControlSchemeTab(Root, _window);
                Toggle tabControlScheme = CreateTabButton(_tabButtonWidth, _tabButtonHeight, "settings.OPTION_CONTROL_SCHEME_SELECTION");
                _tabs.AddTab(tabControlScheme, _tabUWPControlScheme);
            }
        }

        private void OnTabChanged(int tabIndex)
        {
            // The tab index is not used, so every tab selection logs an identical tracker event.
            HUDTrackerUtils.Tracker?.CustomEvent("SettingMenu", "OnTabSelected", HUDTrackerComponent.MenuEventType.Shown);
        }

        /// <summary>
        /// Use to create a notification that goes in a given toggle. Can be set to any status afterward.
        /// </summary>
        /// <param name="tab">The tab to receive the notification</param>
        /// <param name="size">Size is in pixels</param>
        /// <returns>The notification itself, ready for use</returns>
        private Notification CreateNotification(Toggle tab, float size)
        {
            Notification notification = new Notification(size);
            // Pins the badge to the tab's top-right corner with a 5px inset; a 370-wide tab with
            // size 60 gives X = 305.
            notification.X = tab.AnchorBounds.Width - size - 5;
            notification.Y = 5;
            tab.AddChild(notification);
            return notification;
        }


        private Toggle CreateTabButton(float width, float height, string name)
        {
            // The selected state is drawn 200 tall with dark text, while the unpressed and pressed
            // states are tab height with light text; the pressed state is also tinted.
            ContainerControl stateUnpressed = CreateTabButtonState(width, height, name, 0x61ACE1, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_notselected);
            ContainerControl stateSelected = CreateTabButtonState(width, 200f, name, 0x2E4765, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_selected, false, true);
            ContainerControl statePressed = CreateTabButtonState(width, height, name, 0x61ACE1, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_notselected, true);
            // Argument order passes selected, unpressed, then the pressed state twice; the toggle
            // itself stays at tab height even though the selected visual is taller.
            return new Toggle(width, _tabButtonHeight, stateSelected, stateUnpressed, statePressed, statePressed);
        }
        protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _interactions?.StateChanged(MenusTypes.SettingsMenu, MenuInteractions.MenuStates.Shown);
        }
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            _interactions?.StateChanged(MenusTypes.SettingsMenu, MenuInteractions.MenuStates.Hidden);
        }

        private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, bool pressed = false, bool selected = false)
        {
            ContainerControl vbox = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, width, height),
            };

            NineSliceSprite box;
            // The nine-slice is widened by its left border and shifted left by the same amount, so
            // its right edge still lands at width. For example, width 370 selected gives a
            // 420-wide sprite spanning -50 to 370.
            if (selected)
            {
                box = new NineSliceSprite(bgImg, width + 50, height, borderTop: 0, borderLeft: 50, borderBottom: 0, borderRight: 50);
                box.X = -50;
            }
            else
            {
                box = new NineSliceSprite(bgImg, width + 20, height, borderTop: 0, borderLeft: 20, borderBottom: 0, borderRight: 20);
                box.X = -20;
            }

            vbox.AddChild(box);

            if (pressed)
            {
                // Darkens the pressed state by tinting it toward black with strength 20.
                Colorize.Tint(box, 0x0, 20);
            }

            // The label starts 68px in, and its width shrinks by the same amount. Its height stays
            // at tab height even in the 200-tall selected state, so the text stays centred in the
            // top band.
            var label = new TextBase
            {
                FontName = "Raleway_SemiBoldItalic",
                TextColor = textColor,
                X = 68,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                AntiSpillType = AntiSpillType.None,
                FontSize = 35,
                Width = width - 68,
                Height = _tabButtonHeight,
                StringID = text,
                Multiline = false
            };


            vbox.AddChild(label);

            return vbox;
        }

        public override void OnBackKeyPress()
        {
            // The back key follows the same save-and-close path as the close button.
            CloseWindow();
        }

        public void CloseWindow()
        {
            // Copies the graphics choices held on the shared GraphicsView instance into the bridge
            // before saving them.
            if (_graphicsSettingBridge != null)
            {
                _graphicsSettingBridge._renderTargetSizeScale = GraphicsView.Instance._renderScaleValue;
                _graphicsSettingBridge._EnableFXAA = GraphicsView.Instance._enableFXAA;
                _graphicsSettingBridge._isFullScreen = GraphicsView.Instance._isFullScreenUserSetting;
                _graphicsSettingBridge.Save();
            }

            // Applies the language picked in the language tab, passing false as the second
            // argument.
            Stage.World.GetLocalization().SetLanguage(_languageSettingTab.userSettingLanguage.ToString(), false);
            // On UWP, the restart popup appears only when the GPU choice differs from the snapshot
            // taken at Init.
            if (_isUWPplatform && _GPUBeforeChange != GraphicsView.Instance._GPUSettingUser)
            {
                GraphicsView.Instance.RestartPopup();
            }

            // Popping comes after saving, so OnPop reports Hidden only after settings have been
            // persisted.
            MenuStack.Pop();
        }
    }
}
