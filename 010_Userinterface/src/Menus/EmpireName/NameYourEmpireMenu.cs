/*
 * Shows a modal menu where the player types an empire name, removes every '<', '>' and '_' from
 * it, and sends it to the player profile. Init builds the layout: a dimming blocker, a window
 * centred below the top bar, two instruction lines, the text field, a confirm button and a hidden
 * spinner overlay. OnPush subscribes to the profile's error and name-changed events and to the
 * keyboard show and hide events. OnPop drops the keyboard handlers, and OnRemoved drops the
 * profile handlers. Confirming shows the spinner until the profile answers with an error prompt or
 * a name change that pops the menu.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Utilities;
using UserInterface.Prompts;
using UserInterface.Animations;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Game.Utils;

namespace UserInterface.Menus.EmpireName
{
    class NameYourEmpireMenu : MenuBase, IFastAccess
    {
        /// <summary>
        /// Each pattern matches one literal character, so IgnoreCase changes nothing. SetEmpireName
        /// applies them in order and deletes every match, so "&lt;b&gt;My_Empire" becomes
        /// "bMyEmpire".
        /// </summary>
        private List<Regex> _htmlPattern = new List<Regex>{
            new Regex(@"\<",RegexOptions.IgnoreCase),
            new Regex(@"\>",RegexOptions.IgnoreCase),
            new Regex(@"_",RegexOptions.IgnoreCase)
        };

        /// <summary>
        /// Looked up from Root on every access and null when there is no Root or bridge, which is
        /// why callers use the null-conditional call.
        /// </summary>
        private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();
        /// <summary>
        /// Assigned in OnPush. SetEmpireName uses it without a null check, so confirming needs
        /// OnPush to have found a bridge with a profile.
        /// </summary>
        private PlayerProfileBridge _playerBridge;

        private TopBarWindow _window;
        private TextInputField _nameField;
        private FancyButton _setNameButton;
        private ContainerControl _spinner;

        private TextBase _intructionsTop;
        private TextBase _intructionsBottom;

        private RectangleSprite _blocker;

        private const float _hMargins = 60;
        private const float _textfieldHeight = 64;
        private const float _spinnerSize = 100;
        /// <summary>
        /// How far the menu was moved up to keep the field above the on-screen keyboard; zero means
        /// no shift is in effect.
        /// </summary>
        private float _windowYShift;

        public NameYourEmpireMenu()
        {
            IsKeepingBelowVisible = true;
            // Profile handlers are removed when the menu leaves the stage, not on pop, so they
            // pair with the subscriptions made in OnPush.
            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();

            var viewport = LocalViewport;

            // Full-viewport colour fill stretched in both directions; its mouse handling is
            // switched off while the keyboard is up and restored when it hides.
            _blocker = new RectangleSprite(viewport, Color32.FromARGB(0xFF152E43), Color32.FromARGB(0xFF152E43), 1f, -1, -1);
            _blocker.HAnchor = HorizontalAnchor.STRETCH;
            _blocker.VAnchor = VerticalAnchor.Stretch;
            AddChild(_blocker);
            _blocker.Alpha = 0.8f;

            var main = new ContainerControl();
            // The container starts below the top bar and is shorter by the same height, so the
            // centred window is centred in the space left under the bar.
            main.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            main.X = viewport.X;
            main.Y = viewport.Y + HUD.HUD.topBarHeight;
            main.MouseEnabled = false;
            AddChild(main);

            _window = new TopBarWindow("menu.NAME_YOUR_EMPIRE_TITLE".LocString(), TopBarWindow.Style.MediumMenu, 0);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            main.AddChild(_window);

            // Bottom panel
            var shape = Draw.DrawRectangle(new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height * 0.24f), 0, null);
            shape.Alpha = 0.3f;
            // The panel is 24% of the window height, sits at the bottom of the content area and is
            // centred horizontally; the confirm button is later centred inside it.
            shape.Y = _window.content.AnchorBounds.Height - shape.Height;
            shape.X = (_window.content.AnchorBounds.Width - shape.Width) / 2;
            _window.content.AddChild(shape);

            // Instructions
            _intructionsTop = new TextBase();
            _intructionsTop.FontName = "rajdhani_semibold";
            _intructionsTop.Width = _window.AnchorBounds.Width - _hMargins;
            _intructionsTop.FontSize = 40;
            _intructionsTop.TextColor = 0xB8F1FF;
            _intructionsTop.Align = TextFormatAlign.LEFT;
            _intructionsTop.VAlign = TextFormatVAlign.Middle;
            _intructionsTop.Text = "menu.ENTER_A_NAME".LocString();
            _intructionsTop.X = _hMargins;
            _intructionsTop.Y = 20;
            _intructionsTop.MouseEnabled = false;
            _window.content.AddChild(_intructionsTop);

            // Text field
            _nameField = new TextInputField(_window.content.AnchorBounds.Width - 120, _textfieldHeight, 10, 20, "Menus/assets/png/" + Assets.common.img_skewed, new Borders(0, 12, 0, 12), "rajdhani_semibold", 0x2E4765);
            _nameField.X = _hMargins;
            // The field's vertical offset reuses the spinner size constant, placing it 100 units
            // down.
            _nameField.Y = _spinnerSize;
            _nameField.TouchBegin += OnTouchBegin;
            _window.content.AddChild(_nameField);

            // Instructions
            _intructionsBottom = new TextBase();
            _intructionsBottom.FontName = "rajdhani_semibold";
            _intructionsBottom.Width = _window.AnchorBounds.Width - _hMargins;
            _intructionsBottom.FontSize = 40;
            _intructionsBottom.TextColor = 0xB8F1FF;
            _intructionsBottom.Align = TextFormatAlign.LEFT;
            _intructionsBottom.VAlign = TextFormatVAlign.Middle;
            _intructionsBottom.Text = "menu.CHANGE_NAME_LATER".LocString();
            _intructionsBottom.X = _hMargins;
            // Placed 30 units under the field's bottom edge.
            _intructionsBottom.Y = _nameField.Y + _nameField.AnchorBounds.Height + 30;
            _intructionsBottom.MouseEnabled = false;
            _window.content.AddChild(_intructionsBottom);

            // Validate Button
            _setNameButton = MenuUtils.CreateNineSliceButton(600, 75, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.CONFIRM".LocString(), 40, 0x3A3532, TextFormatAlign.CENTER, null, 0F, 0f, font: "rajdhani_semibold");
            _setNameButton.onClick += SetEmpireName;
            _setNameButton.X = shape.X + shape.Width * 0.5f - _setNameButton.AnchorBounds.Width * 0.5f;
            _setNameButton.Y = shape.Y + shape.Height * 0.5f - _setNameButton.AnchorBounds.Height * 0.5f;
            _window.content.AddChild(_setNameButton);

            CreateSpinner();
            _spinner.Visible = false;

            // Events
            _window.closeButton.onClick += CloseWindow;
        }

        /// <summary>
        /// A touch arms a one-shot release handler, so the first tap after pressing clears the
        /// prefilled name.
        /// </summary>
        void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            _nameField.TouchEnd += OnTapName;
        }

        void OnTapName(object sender, TouchEventArgs touchEvent)
        {
            // The handler unsubscribes itself before clearing, so only one release clears the text
            // per touch.
            _nameField.TouchEnd -= OnTapName;
            _nameField.text = "";
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            _playerBridge = Root.GetBridge<PlayerProfileBridge>();

            // Without a bridge or profile no profile events are subscribed, so neither the spinner
            // nor the menu reacts to a result.
            if (_playerBridge != null && _playerBridge.PlayerProfile != null)
            {
                _playerBridge.PlayerProfile.OnError += ShowErrorPrompt;
                _playerBridge.PlayerProfile.OnEmpireNameChanged += SuccessfullyChangedEmpireName;
            }

            _interactions?.StateChanged(Game.Tutorial.MenusTypes.RENAMEEMPIRE, MenuInteractions.MenuStates.Shown);


            // Keyboard handlers are added on each push and removed in OnPop, keeping the
            // subscriptions paired.
            InputManager manager = GameApplication.Instance.GetSystem<InputManager>();

            if (manager != null)
            {
                manager.KeyboardWillShow += KeyboardWillShow;
                manager.KeyboardWillHide += OnKeybWillHide;
            }
        }

        /// <summary>
        /// Restores the close button and blocker input. If a shift was applied, it is reset and the
        /// menu's Y is set back to the window's Y.
        /// </summary>
        private void OnKeybWillHide(object sender, KeyboardEventArgs e)
        {
            _window.closeButton.interactable = true;
            _blocker.MouseChildren = _blocker.MouseEnabled = true;

            if (_windowYShift != 0)
            {
                _windowYShift = 0;
                Y = _window.Y+_windowYShift;
            }
        }

        private void KeyboardWillShow(object sender, KeyboardEventArgs e)
        {
            // The keyboard height is in screen pixels and is scaled to local units. Example:
            // keyboard 800, screen 2160, viewport 1080 gives 400, so limitY = 680.
            var limitY = LocalViewport.Height - (e.KeyboardHeight * LocalViewport.Height / e.ScreenHeight);

            // The field's bottom edge in local units: absolute Y divided by absolute scale, plus
            // its height. A field top at 640 with height 64 gives 704.
            float yOffset = _nameField.AbsoluteTranslation.Y / _nameField.AbsoluteScale.Y + _nameField.Height;

            if (yOffset > limitY)
            {
                // With the numbers above, 704 exceeds 680, so the shift is 24 and the menu moves
                // up by 24.
                _windowYShift = _nameField.AbsoluteTranslation.Y/_nameField.AbsoluteScale.Y + _nameField.Height - limitY;
                Y = _window.Y-_windowYShift;
            }
            // While the keyboard is shown, closing and blocker input are disabled until
            // OnKeybWillHide re-enables them.
            _window.closeButton.interactable = false;
            _blocker.MouseChildren = _blocker.MouseEnabled = false;
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);

            InputManager manager = GameApplication.Instance.GetSystem<InputManager>();

            if (manager != null)
            {
                manager.KeyboardWillShow -= KeyboardWillShow;
                manager.KeyboardWillHide -= OnKeybWillHide;
            }

            // Clears any input focus left on the name field when the menu is popped.
            Stage?.Component?.Input?.ResetFocus();

            _interactions?.StateChanged(Game.Tutorial.MenusTypes.RENAMEEMPIRE, MenuInteractions.MenuStates.Hidden);
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Each time the menu regains focus, the field is overwritten from the profile, which
            // discards unconfirmed typing.
            Refresh();
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            if (_playerBridge != null && _playerBridge.PlayerProfile != null)
            {
                _playerBridge.PlayerProfile.OnError -= ShowErrorPrompt;
                _playerBridge.PlayerProfile.OnEmpireNameChanged -= SuccessfullyChangedEmpireName;
            }
        }

        private void Refresh()
        {
            // A null or empty profile name, or a missing bridge or profile, shows the localized
            // default name instead.
            _nameField.text = (string.IsNullOrEmpty(_playerBridge?.PlayerProfile?.EmpireName)) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : _playerBridge.PlayerProfile.EmpireName;
        }

        /// <summary>
        /// The key is a prefix: "menu.ERROR_EMPIRE_NAME_EMPTY" yields "..._TITLE", "..._SUBTITLE"
        /// and "..._DESC" lookups. The spinner is hidden first, and the OK button has no callback,
        /// so the menu stays open for another try.
        /// </summary>
        private void ShowErrorPrompt(string errorLocKey)
        {
            _spinner.Visible = false;
            PromptData prompt = new PromptData();
            prompt.title = (errorLocKey + "_TITLE").LocString();
            prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
            prompt.desc = (errorLocKey + "_DESC").LocString();
            prompt.promptType = PromptType.Alert;
            prompt.buttons.Add(new PromptData.ButtonData { name = "menu.OK".LocString(), img = "Menus/assets/png/" + Assets.common.btn_generique_green, callback = null });
            Root.PromptManager.ShowPrompt(prompt);
        }

        /// <summary>
        /// A successful rename from the profile hides the spinner and pops this menu.
        /// </summary>
        private void SuccessfullyChangedEmpireName(string name)
        {
            _spinner.Visible = false;
            CloseWindow();
        }

        private void SetEmpireName()
        {
            // The empty check runs on the raw text before the characters are stripped.
            if (!string.IsNullOrEmpty(_nameField.text))
            {
                // The spinner stays visible until the profile raises OnError or
                // OnEmpireNameChanged.
                _spinner.Visible = true;
                var text = _nameField.text;

                foreach (var pattern in _htmlPattern)
                {
                    text = pattern.Replace(text, "");
                }

                _playerBridge.PlayerProfile.SetEmpireName(text);
            }
            else
            {
                ShowErrorPrompt("menu.ERROR_EMPIRE_NAME_EMPTY");
            }
        }

        private void CloseWindow()
        {
            // Popping runs OnPop, which removes the keyboard handlers and reports the menu as
            // hidden.
            MenuStack.Pop();
        }

        /// <summary>
        /// Builds an overlay covering the whole content area with a half-transparent fill and a
        /// 100-unit spin animation centred in it. It is added last, so it draws above the rest of
        /// the window's content.
        /// </summary>
        private void CreateSpinner()
        {
            _spinner = new ContainerControl();
            _spinner.AnchorBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            var background = Draw.DrawRectangle(_spinner.AnchorBounds, 0, null);
            background.Alpha = 0.5f;
            _spinner.AddChild(background);

            var spin = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
            spin.X = (_spinner.AnchorBounds.Width - spin.AnchorBounds.Width) / 2;
            spin.Y = (_spinner.AnchorBounds.Height - spin.AnchorBounds.Height) / 2;
            // The animation starts at once, even though Init hides the overlay straight after.
            spin.Start();
            _spinner.AddChild(spin);

            // The image is loaded at 50 by 50 and then sized up to the 100-unit spinner size.
            var img = new BitmapBase(Assets.common.spinner, false, 50, 50);
            img.Width = _spinnerSize;
            img.Height = _spinnerSize;
            spin.spinnyContainer.AddChild(img);

            _window.content.AddChild(_spinner);
        }
    }
}
