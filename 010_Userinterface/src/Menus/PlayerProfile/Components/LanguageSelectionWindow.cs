/*
 * Shows a modal window of language toggles over a dimmed, tappable backdrop. The constructor
 * defers building the window until it is added to the stage, because the layout needs
 * LocalViewport. Only after that can SetContent add one toggle per name and SetCurrentLanguage
 * mark the active one. Choosing a different toggle maps its index into the localization
 * formatter's SupportedLanguages and applies that language. Any choice, or a tap on the backdrop,
 * hides the window.
 */
using System;
using Game;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Widgets;
using UserInterface.Menus.HUD;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace UserInterface.Menus.PlayerProfile.Components
{
    public class LanguageSelectionWindow : ContainerControl
    {
        private Sprite _blocker;
        private ToggleGroup _toggleGroup = new ToggleGroup(false);
        private ContainerControl _mainContainer;
        private ContainerControl _toggleContainer;
        private GridLayout _toggleLayout;
        private BitmapBase _bg;
        private List<String> _languageNames;
        /// <summary>
        /// Holds the index of the language in use, or -1 before one is set. It is compared against
        /// each toggle change.
        /// </summary>
        private int _currentIndex = -1;
        private const float _toggleContainerHMargin = 35;
        private const float _toggleContainerVMargin = 95;

        public ToggleGroup ToggleGroup
        {
            get
            {
                return _toggleGroup;
            }
        }
        
        public LanguageSelectionWindow()
        {
            this.AddedToStage += this.Init;
        }
        
        /// <summary>
        /// _currentIndex is stored before SelectToggle. If that selection raises onToggleChanged
        /// for the same index, the language is therefore not applied again.
        /// </summary>
        public void SetCurrentLanguage(int index)
        {
            _currentIndex = index;
            _toggleGroup.SelectToggle(index, true);
        }
        
        /// <summary>
        /// Each call appends toggles without clearing the earlier ones. The toggle order must match
        /// SupportedLanguages, because OnToggleChanged indexes that list and not these names.
        /// </summary>
        public void SetContent(List<String> languageNames)
        {
            this._languageNames = languageNames;
            for (int i = 0; i < _languageNames.Count; i++)
            {
                Toggle toggle = MenuUtils.CreateOptionToggleButton(380f, 77f, _languageNames[i]);
                _toggleGroup.AddToggle(toggle);
                _toggleContainer.AddChild(toggle);
            }
            _toggleLayout.UpdateLayout();
        }
        
        private void Init(object sender, EventArgs e)
        {
            Rectangle viewPort = LocalViewport;
            // A full-viewport backdrop at 0.8 alpha. Tapping it closes the window.
            _blocker = Draw.DrawRectangle(viewPort ,0x152E43);
            _blocker.TouchTap += OnBlocker;
            _blocker.Alpha = 0.8f;
            AddChild(_blocker);
            
            ContainerControl tab = new ContainerControl ();
            // This area covers the viewport below the HUD top bar, and the 1265x760 main panel is
            // centred inside it.
            tab.AnchorBounds = new Rectangle (0, 0, viewPort.Width, viewPort.Height - HUD.HUD.topBarHeight);
            tab.X = viewPort.X;
            tab.Y = viewPort.Y + HUD.HUD.topBarHeight;
            tab.MouseEnabled = false;
            this.AddChild (tab);
            
            this._mainContainer = new ContainerControl();
            _mainContainer.AnchorBounds = new Rectangle(0, 0, 1265, 760);
            _mainContainer.AnchorReference = AnchorReference.Parent;
            _mainContainer.HAnchor = HorizontalAnchor.CENTER;
            _mainContainer.VAnchor = VerticalAnchor.MIDDLE;
            tab.AddChild(_mainContainer);
            
            _bg = new BitmapBase();
            _bg.Img = "Menus/assets/png/" + common.bg_popup_medium;
            _bg.Width = _mainContainer.AnchorBounds.Width;
            _bg.Height = _mainContainer.AnchorBounds.Height;
            _mainContainer.AddChild(_bg);
            
            _toggleContainer = new ContainerControl();
            _toggleContainer.AnchorBounds = new Rectangle(0,0, 1210, 550);
            _toggleContainer.X = _toggleContainerHMargin;
            _toggleContainer.Y = _toggleContainerVMargin;
            _mainContainer.AddChild(_toggleContainer);
            
            _toggleLayout = new GridLayout();
            // Each cell is a third of the container's width and a fifth of its height. That fits
            // three toggles per row across five rows.
            _toggleLayout.CellHeight = 1f / 5f;
            _toggleLayout.CellWidth = 1f / 3f;
            _toggleLayout.HSpacing = 30;
            _toggleLayout.VSpacing = 40;
            _toggleLayout.Container = _toggleContainer;
            
            _toggleGroup.onToggleChanged += OnToggleChanged;
        }

        private void OnToggleChanged (int index)
        {
            // A choice matching the current index skips the language change, but the window still
            // closes.
            if (_currentIndex != index)
            {
                List<string> languages = GameDll.World.GetLocalizationFormatter().SupportedLanguages;
                string language = languages[index];
                _currentIndex = index;
                GameDll.World.GetLocalization().SetLanguage(language, false);
            }

            this.Visible = false;
        }

        private void OnBlocker (object sender, TouchEventArgs touchEvent)
        {
            this.Visible = false;
        }
    }
}
