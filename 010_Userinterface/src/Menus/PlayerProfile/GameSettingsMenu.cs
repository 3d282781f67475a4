/*
 * Builds a settings menu over a dimmed backdrop, with a language picker and toggles for music and
 * sound effects. Init lays out a window under the HUD top bar, then adds each option as a row
 * through AddOptionLine, which pairs a localized label with its control. InitTexts fills
 * LanguageNames from the formatter's supported language codes in the same order, so a list index
 * maps a name back to its code. The audio toggles apply their change at once and mark the menu
 * dirty, and CloseMenu writes the settings to file only when something changed before popping the
 * menu. A language change rebuilds the names and the title.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Components.Audio;
using Game.Components.Settings;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Menus.PlayerProfile.Components;
using Game.Utils;
using Game;


namespace UserInterface.Menus.PlayerProfile
{
    [Aspect]
    [KeepInHeadlessMode(false)]
    public class GameSettingsMenu : MenuBase
    {
        /// <summary>
        /// Width of the left label column in each option row; the control column gets whatever
        /// width remains.
        /// </summary>
        const float _optionlabelWidth = 680;
        const float _languageListWidth = 600;
        const float _languageListHeight = 100;
        /// <summary>
        /// Height of every option row and of its label.
        /// </summary>
        const float _gameOptionLineHeight = 180;

        TopBarWindow _window;
        ContainerControl _optionsContainer;
        VerticalLayout _optionsLayout;
        Sprite _blocker;
        LanguageSelectionWindow _languageWindow;

        ToggleSlider _vfxSlider;
        ToggleSlider _musicSlider;
        DropDownMenu _languageList;

        FancyButton _languageButton;
        TextBase _languageText;

        /// <summary>
        /// Looked up on every read, so the title follows the current language.
        /// </summary>
        string TitleStr { get => "settings.GAME_SETTINGS_TITLE".LocString(); }

        int _currentOptionIndex = 0;
        /// <summary>
        /// Display names whose index i matches index i of the formatter's SupportedLanguages, as
        /// InitTexts builds them.
        /// </summary>
        List<string> LanguageNames = new List<string>();

        /// <summary>
        /// Set by either audio toggle and cleared once CloseMenu has saved, so settings are written
        /// only when a toggle changed.
        /// </summary>
        bool SettingsWasChanged = false;

        public GameSettingsMenu()
        {
            // Menus underneath stay drawn, which is why Init places a translucent blocker over
            // them.
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();

            var menuBounds = LocalViewport;

            // Covers the whole viewport at 80% alpha so the menus below show through dimmed.
            _blocker = Draw.DrawRectangle(menuBounds, 1388099u);
            _blocker.Alpha = 0.8f;
            AddChild(_blocker);

            var container = new ContainerControl();
            // The container starts below the HUD top bar and is shorter by the bar's height, so
            // the centered window sits in the space left under the bar.
            container.AnchorBounds = new Rectangle(0, 0,
                                                   menuBounds.Width,
                                                   menuBounds.Height - HUD.HUD.topBarHeight);
            container.X = menuBounds.X;
            container.Y = menuBounds.Y + HUD.HUD.topBarHeight;

            container.MouseEnabled = false;
            AddChild(container);

            var menuSize = MenuUtils.GetMenuSize(this.LocalViewport, 0, 0);

            _window = new TopBarWindow(TitleStr, TopBarWindow.Style.LargeMenu, 0);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            container.AddChild(_window);
            // Runs after the window exists because it sets the window title, and before SetContent
            // and SelectCurrentLanguage, which both need LanguageNames filled.
            InitTexts();

            var contentWidth = _window.content.AnchorBounds.Width / 2;

            _optionsLayout = new VerticalLayout();
            _optionsLayout.HAnchor = HorizontalAnchor.Center;
            _optionsLayout.VAnchor = VerticalAnchor.Top;

            _optionsContainer = new ContainerControl();
            _optionsContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            _optionsContainer.Y = 50;
            _window.content.AddChild(_optionsContainer);
            // The layout arranges the children of _optionsContainer, which is where AddOptionLine
            // puts each row.
            _optionsLayout.Container = _optionsContainer;

            _languageButton = MenuUtils.CreateOptionButton(580, 85,
                                                          "settings.OPTION_LANGUAGE".LocString(),
                                                          out _languageText);
            _languageButton.AnchorReference = AnchorReference.Parent;
            _languageButton.HAnchor = HorizontalAnchor.Center;
            _languageButton.VAnchor = VerticalAnchor.Center;
            _languageButton.TouchTap += OnLanguage;
            AddOptionLine("settings.OPTION_LANGUAGE", _languageButton);

            var countCode = GameDll.World.GetLocalization().Language.LanguageCode;
            var langName = GetLanguageNameFromLanguageCode(countCode);
            _languageText.Text = langName;

            _languageWindow = new LanguageSelectionWindow();
            // The picker's toggle only changes the text on the language button; it passes the
            // index of the chosen entry in LanguageNames.
            _languageWindow.ToggleGroup.onToggleChanged += OnToggleChanged;
            AddChild(_languageWindow);
            _languageWindow.SetContent(LanguageNames);
            _languageWindow.Visible = false;

            // Runs after SetContent so the index it finds points into the content the window is
            // showing.
            SelectCurrentLanguage();

            var settingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();

            // Music
            _musicSlider = MenuUtils.CreateOptionToggleSlider(394, 213,
                                                                    "Menus/assets/png/" + UserInterface.Assets.settings.bg_on,
                                                                    "menu.OFF", "menu.ON");
            _musicSlider.AnchorReference = AnchorReference.Parent;
            _musicSlider.HAnchor = HorizontalAnchor.Center;
            _musicSlider.VAnchor = VerticalAnchor.Center;
            _musicSlider.OnChanged += OnMusicToggleChange;
            AddOptionLine("settings.OPTION_MUSIC_VOLUME", _musicSlider);
            // The initial state comes from the saved settings, not from the live audio component.
            _musicSlider.SetOn(settingsComponent.SavedSettings.IsMusicEnabled);
            
            // Sound
            _vfxSlider = MenuUtils.CreateOptionToggleSlider(394, 213,
                                                                "Menus/assets/png/" + UserInterface.Assets.settings.bg_on,
                                                                "menu.OFF", "menu.ON");
            _vfxSlider.AnchorReference = AnchorReference.Parent;
            _vfxSlider.HAnchor = HorizontalAnchor.Center;
            _vfxSlider.VAnchor = VerticalAnchor.Center;
            _vfxSlider.OnChanged += OnVfxToggleChange;
            AddOptionLine("settings.OPTION_VFX_VOLUME", _vfxSlider);
            _vfxSlider.SetOn(settingsComponent.SavedSettings.IsSFXEnabled);
            
            _optionsLayout.UpdateLayout();

            // Localization
            GameDll.World.GetLocalization().LanguageChanged -= OnLanguageChanged;
            GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;
        }

        private void OnMusicToggleChange(bool isOn)
        {
            // The change takes effect immediately but reaches disk only through CloseMenu.
            GameApplication.Instance.World.GetGlobalComponent<AudioSettings>().SetMusicEnable(isOn);
            SettingsWasChanged = true;
        }

        private void OnVfxToggleChange(bool isOn)
        {
            GameApplication.Instance.World.GetGlobalComponent<AudioSettings>().SetSFXEnable(isOn);
            SettingsWasChanged = true;
        }

        private void OnToggleChanged(int index)
        {
            // Relies on the window's entries being in LanguageNames order.
            _languageText.Text = LanguageNames[index];
        }

        private void OnLanguage(object sender, TouchEventArgs touchEvent)
        {
            _languageWindow.Visible = true;
        }

        /// <summary>
        /// A text field that keeps its localization key and resolves it again whenever the language
        /// changes.
        /// </summary>
        public class LanguageChangeRefreshedText : TextBase
        {
            public string LocID
            {
                get
                {
                    return _locID;
                }

                // Setting the key resolves it at once, so the text is never left showing the raw
                // key.
                set
                {
                    _locID = value;
                    Text = _locID.LocString();
                }
            }

            private string _locID = "";

            public LanguageChangeRefreshedText()
            {
                GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;
            }

            ~LanguageChangeRefreshedText()
            {
                GameDll.World.GetLocalization().LanguageChanged -= OnLanguageChanged;
            }

            public void OnLanguageChanged(Culture? from, Culture to)
            {
                // Assigning the same key runs the setter again, which looks it up in the new
                // language.
                LocID = _locID; // Refresh Text
            }
        }

        /// <summary>
        /// Adds one row to _optionsContainer: a label column _optionlabelWidth wide on the left and
        /// a right column holding rightObject. For example, a content width of 1600 gives the right
        /// column 1600 − 680 = 920.
        /// </summary>
        private void AddOptionLine<T>(string labelStrID, T rightObject) where T : DisplayObject
        {
            var contentWidth = _window.content.AnchorBounds.Width / 2;

            var optionLine = new ContainerControl();
            // Rows are named in order of addition, so the language, music and sound rows become
            // Option_0, Option_1 and Option_2.
            optionLine.Name = $"Option_{_currentOptionIndex}";
            optionLine.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _gameOptionLineHeight);
            optionLine.AnchorReference = AnchorReference.Parent;
            optionLine.HAnchor = HorizontalAnchor.Center;
            optionLine.VAnchor = VerticalAnchor.Center;
            _optionsContainer.AddChild(optionLine);

            var leftContainer = new ContainerControl();
            leftContainer.AnchorBounds = new Rectangle(0, 0, _optionlabelWidth, _gameOptionLineHeight);
            leftContainer.AnchorReference = AnchorReference.Parent;
            leftContainer.HAnchor = HorizontalAnchor.Left;
            leftContainer.VAnchor = VerticalAnchor.Center;
            optionLine.AddChild(leftContainer);

            var label = new LanguageChangeRefreshedText();
            label.Width = leftContainer.AnchorBounds.Width;
            label.Height = leftContainer.AnchorBounds.Height;
            label.FontSize = 50;
            label.Height = _gameOptionLineHeight;
            label.VAlign = TextFormatVAlign.Middle;
            // Right alignment puts the label text against the control column.
            label.Align = TextFormatAlign.Right;
            label.LocID = labelStrID;
            leftContainer.AddChild(label);

            var rightContainer = new ContainerControl();
            rightContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width - _optionlabelWidth, _gameOptionLineHeight);
            rightContainer.AnchorReference = AnchorReference.Parent;
            rightContainer.HAnchor = HorizontalAnchor.Right;
            rightContainer.VAnchor = VerticalAnchor.Center;
            optionLine.AddChild(rightContainer);

            rightContainer.AddChild(rightObject);

            // Restacks all rows in insertion order, so each new row goes under the previous ones.
            _optionsLayout.UpdateLayout();
            _currentOptionIndex++;
        }

        private void SelectCurrentLanguage()
        {
            var lang = GameDll.World.GetLocalization().Language.LanguageCode;
            var curLanguageName = GetLanguageNameFromLanguageCode(lang);

            // Expects the current language's name to be in LanguageNames, which holds one name per
            // supported code.
            var index = LanguageNames.FindIndex(0, x => x == curLanguageName);

            _languageText.Text = LanguageNames[index];
            _languageWindow.SetCurrentLanguage(index);
        }

        private void OnUserSelectLanguage(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
                return;

            var languageCodes = GameDll.World.GetLocalizationFormatter().SupportedLanguages;

            var curLanguage = GameDll.World.GetLocalization().Language.LanguageCode;

            // Finds the first entry with an equal name; its index selects the code at the same
            // position in SupportedLanguages.
            var index = LanguageNames.FindIndex(0, x => x == languageName);
            var languageCode = languageCodes[index];

            // Calls SetLanguage only for a different code, so choosing the active language raises
            // no language change.
            if (curLanguage != languageCode)
            {
                GameDll.World.GetLocalization().SetLanguage(languageCode);
            }
        }

        public static string GetLanguageNameFromLanguageCode(string langCode)
        {
            // The code, after ToLocalUpper, is appended to settings.LANGUAGE_NAME_ and the result
            // is resolved in the current language, so names follow the UI language.
            return $"settings.LANGUAGE_NAME_{langCode.ToLocalUpper()}".LocString();
        }

        void InitTexts()
        {
            var languages = GameDll.World.GetLocalizationFormatter().SupportedLanguages;
            // Clearing first means a rebuild after a language change replaces the names instead of
            // appending a second set.
            LanguageNames.Clear();

            foreach (var localization in languages)
            {
                LanguageNames.Add(GetLanguageNameFromLanguageCode(localization));
            }

            // Sets the title again so it shows in the new language after a change.
            _window.SetTitle(TitleStr);
        }

        void OnLanguageChanged(Culture? from, Culture to)
        {
            InitTexts();
        }

        // MenuBase

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            // The close button goes through CloseMenu so pending audio changes are saved before
            // the menu is popped.
            _window.closeButton.onClick += CloseMenu;
            // Same remove-then-add as in Init, so at most one subscription remains whichever of
            // the two runs.
            GameDll.World.GetLocalization().LanguageChanged -= OnLanguageChanged;
            GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            _window.closeButton.onClick -= CloseMenu;
            GameDll.World.GetLocalization().LanguageChanged -= OnLanguageChanged;
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
        }

        void CloseMenu()
        {
            // Saves only if a toggle changed during this visit and clears the flag afterwards; the
            // menu is popped either way.
            if (SettingsWasChanged)
            {
                var settingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
                settingsComponent.SaveToFile();
                SettingsWasChanged = false;
            }

            MenuStack.Pop();
        }
    }
}
