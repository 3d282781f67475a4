/*
 * Shows a modal editor for the player's empire logo. The player cycles background and icon images
 * with arrow buttons, picks a color for each from one shared color picker, can randomize all four
 * choices, and confirms. Four index fields into the BrandLogo tables hold the current selection.
 * Each Update method reads its index, refreshes its on-screen preview and writes the matching ID
 * into the logo's data before redrawing the logo. Pushing the menu loads the profile's saved logo
 * and subscribes to the profile's error and logo-changed events; confirming shows a spinner until
 * one of those events hides it.
 */
using System;
using System.Linq;

using Game.Components;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data.Misc;
using Game.Tutorial;
using Game.Utils;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Animations;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Prompts;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.EmpireBrand
{
    class CreateEmpireLogoMenu : MenuBase
    {
        /// <summary>
        /// Looked up through Root on every access, so it is null while the menu has no root; every
        /// use goes through the null-conditional operator.
        /// </summary>
        MenuInteractions _interactions => this.Root?.GetBridge<MenuInteractions>();
        /// <summary>
        /// Assigned in OnPush; OnRemoved and SetEmpireLogo use it later.
        /// </summary>
        PlayerProfileBridge _playerBridge;

        TopBarWindow _window;
        ContainerControl _logoContainer;

        /// <summary>
        /// Live preview whose LogoData is the working selection; every Update and Selected handler
        /// writes an ID into it and then calls UpdateLogo.
        /// </summary>
        EmpireLogo _logo;

        FancyButton _setLogoButton;
        FancyButton _randomLogoButton;

        /// <summary>
        /// Overlay covering the window content while a save request is pending; ShowErrorPrompt and
        /// SuccessfullyChangedEmpireLogo hide it again.
        /// </summary>
        ContainerControl _spinner;
        
        HSSelectionColorPicker _colorPicker;
        Sprite _colorPickerArrow;

        /// <summary>
        /// Half the width of the picker's triangular pointer and also its height, so the pointer's
        /// base is 60 units wide.
        /// </summary>
        float _colorPickerArrowSize = 30f;
        /// <summary>
        /// Target length for the longer side of the background and icon previews.
        /// </summary>
        float _iconSelectorSize = 200f;

        /// <summary>
        /// Full-window transparent sprite that takes touches only while the picker is open, so a
        /// touch anywhere else closes the picker.
        /// </summary>
        Sprite _touchCatcher;
        int _currentBGIndex = 0;
        TextBase _backgroundTxt;
        BitmapBase _background;
        BitmapBase _backgroundLeft;
        BitmapBase _backgroundRight;
        int _currentBGColorIndex = 0;
        Sprite _backgroundColor;

        int _currentIconIndex = 0;
        TextBase _iconTxt;
        BitmapBase _icon;
        BitmapBase _iconLeft;
        BitmapBase _iconRight;
        /// <summary>
        /// Starts at 1 while the background color starts at 0, so before profile data arrives the
        /// icon and background do not share a color.
        /// </summary>
        int _currentIconColorIndex = 1;
        Sprite _iconColor;

        const float _hMargins = 60f;
        const float _spinnerSize = 100f;

        /// <summary>
        /// Tells the shared picker which color it edits; the two toggle handlers set it, and
        /// ColorPicked and ColorSelected read it.
        /// </summary>
        bool _isSelectingBGColor = true;
        public CreateEmpireLogoMenu()
        {
            Name = "CreateEmpireLogoMenu";
            IsKeepingBelowVisible = true;
            // Subscribed in the constructor so the profile events are unsubscribed however the
            // menu leaves the stage.
            this.RemovedFromStage += OnRemoved;
        }
        
        protected override void Init()
        {
            base.Init();
            Rectangle bounds = LocalViewport;

            // Semi-transparent backdrop stretched over the viewport; a tap on it closes the menu
            // (see the end of Init).
            var black = new RectangleSprite(bounds, Color32.FromARGB(0xFF152E43), Color32.FromARGB(0xFF152E43));
            black.HAnchor = HorizontalAnchor.STRETCH;
            black.VAnchor = VerticalAnchor.Stretch;
            AddChild(black);
            black.Alpha = 0.8f;

            var horizontalContainer = new ContainerControl();
            // The container starts below the HUD top bar and is shortened by the bar's height, so
            // the centered window avoids the bar.
            horizontalContainer.AnchorBounds = new Rectangle(0f, 0f, bounds.Width, bounds.Height - HUD.HUD.topBarHeight);
            horizontalContainer.X = bounds.X;
            horizontalContainer.Y = bounds.Y + HUD.HUD.topBarHeight;
            horizontalContainer.MouseEnabled = false;
            this.AddChild(horizontalContainer);

            _window = new TopBarWindow("menu.EMPIRE_LOGO".LocString(), TopBarWindow.Style.MediumMenu);

            _window.AnchorReference = AnchorReference.Viewport;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            horizontalContainer.AddChild(_window);

            // Bottom strip, 24% of the window height, that holds the two buttons. Random is
            // centered at the quarter point and Confirm at the three-quarter point; with a strip
            // width W and a button width B, Confirm's X is 3W/4 − B/2.
            Sprite spritesContainer = Draw.DrawRectangle(new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height * 0.24f));
            spritesContainer.Alpha = 0.3f;
            spritesContainer.Y = _window.content.AnchorBounds.Height - spritesContainer.Height;
            spritesContainer.X = (_window.content.AnchorBounds.Width - spritesContainer.Width) / 2;
            _window.content.AddChild(spritesContainer);

            _logoContainer = new ContainerControl();
            _logo = new EmpireLogo(false);
            _logoContainer.AddChild(_logo);
            _logoContainer.X = 40f;
            _logoContainer.Y = 0f;
            _window.content.AddChild(_logoContainer);
            
            // Both selector rows share X 600; the background row sits at Y 15 and the icon row at
            // Y 250.
            CreateImageSelector(ref _backgroundTxt, ref _backgroundLeft, ref _background, ref _backgroundRight, ref _backgroundColor, offsetX: 600f, offsetY: 15f);
            _backgroundLeft.TouchTap += OnBGLeft;
            _backgroundRight.TouchTap += OnBGRight;
            _backgroundColor.TouchTap += OnToggleBGColorList;

            CreateImageSelector(ref _iconTxt, ref _iconLeft, ref _icon, ref _iconRight, ref _iconColor, offsetX: 600f, offsetY: 250f);
            _iconLeft.TouchTap += OnIconLeft;
            _iconRight.TouchTap += OnIconRight;
            _iconColor.TouchTap += OnToggleIconColorList;
            // Runs after both selectors exist because the Update methods write into their text,
            // image and swatch controls; at this point the indices still hold their defaults.
            UpdateAll();

            _setLogoButton = MenuUtils.CreateNineSliceButton(600, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.CONFIRM".LocString(), 40, 0x3A3532, TextFormatAlign.CENTER);
            _setLogoButton.Name = "ConfirmButton";
            _setLogoButton.onClick += SetEmpireLogo;
            _setLogoButton.X = spritesContainer.X + ((spritesContainer.Width * 3) / 4) - _setLogoButton.AnchorBounds.Width / 2;
            _setLogoButton.Y = spritesContainer.Y + (spritesContainer.Height / 2) - _setLogoButton.AnchorBounds.Height / 2;
            _window.content.AddChild(_setLogoButton);

            _randomLogoButton = MenuUtils.CreateNineSliceButton(600, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique, "menu.Random".LocString(), 40, 0x3A3532, TextFormatAlign.CENTER);
            _randomLogoButton.Name = "RandomLogoButton";
            _randomLogoButton.onClick += RandomEmpireLogo;
            _randomLogoButton.X = spritesContainer.X + ((spritesContainer.Width * 1) / 4) - _setLogoButton.AnchorBounds.Width / 2;
            _randomLogoButton.Y = _setLogoButton.Y;
            _window.content.AddChild(_randomLogoButton);

            // Added before the picker and arrow, so in this Flash-style display list those are
            // drawn above it and receive touches first.
            _touchCatcher = new Sprite();
            _touchCatcher.Graphics.BeginFill(Color32.FromARGB(0x00000000));
            _touchCatcher.Graphics.DrawRect(Stage.WorldBounds);
            _touchCatcher.Graphics.EndFill();
            _touchCatcher.TouchEnd += HideColorPicker;
            _window.content.AddChild(_touchCatcher);
            _touchCatcher.MouseEnabled = false;

            // The picker lists every color entry in table order, so the index it reports can be
            // used directly as an index into BrandLogoColors.Table.
            _colorPicker = new HSSelectionColorPicker(350, 10, BrandLogoColors.Table.Select(lc => Color32.FromARGB(lc.Color)).ToList(), 5);
            _colorPicker.Name = nameof(_colorPicker);
            _colorPicker.X = 950f;
            _colorPicker.Y = _spinnerSize;
            _window.content.AddChild(_colorPicker);
            _colorPicker.onObjectPicked += ColorPicked;
            _colorPicker.Visible = false;

            _colorPickerArrow = new Sprite();
            _window.content.AddChild(_colorPickerArrow);
            _colorPickerArrow.Visible = false;

            // Created last so its overlay covers everything else in the window content.
            CreateSpinner();
            _spinner.Visible = false;

            _window.closeButton.onClick += CloseWindow;
            black.TouchTap += (object sender, TouchEventArgs touchEvent) => { CloseWindow(); };
        }

        /// <summary>
        /// Lays out one selector row relative to the offsets: the caption at the offset, the left
        /// arrow 90 lower, the image 120 right, the right arrow 360 right and the color swatch 520
        /// right. The ref parameters let the caller's fields receive the new controls.
        /// </summary>
        private void CreateImageSelector(ref TextBase text, ref BitmapBase left, ref BitmapBase image, ref BitmapBase right, ref Sprite colorSelector, float offsetX = 0f, float offsetY = 0f)
        {
            text = new TextBase();
            text.X = offsetX;
            text.Y = offsetY;
            _window.content.AddChild(text);

            left = new BitmapBase(UserInterface.Assets.common.button_left_arrow, false, 50f, 50f);
            left.Name = "ImageSelectorLeftButton";
            left.MouseChildren = false;
            left.X = offsetX;
            left.Y = 90f + offsetY;
            _window.content.AddChild(left);

            image = new BitmapBase();
            image.X = 120f + offsetX;
            image.Y = 30f + offsetY;
            _window.content.AddChild(image);

            right = new BitmapBase(UserInterface.Assets.common.button_right_arrow, false, 50f, 50f);
            right.Name = "ImageSelectorRightButton";
            right.MouseChildren = false;
            right.X = 360f + offsetX;
            right.Y = 90f + offsetY;
            _window.content.AddChild(right);

            colorSelector = new Sprite();
            colorSelector.X = 520f + offsetX;
            colorSelector.Y = 88f + offsetY;
            _window.content.AddChild(colorSelector);
        }

        /// <summary>
        /// Builds a horizontal scrolling list of type t inside a new container that is added to the
        /// menu, clipped by a mask of the same size, with no items at first. The container is
        /// returned and the list is handed back through the ref parameter.
        /// </summary>
        private ContainerControl CreateList(ref ScrollingList scrollList, Type t, Rectangle bound)
        {
            ContainerControl topBar = new ContainerControl();
            topBar.AnchorBounds = bound;

            this.AddChild(topBar);

            UILayout layout = new HorizontalLayout();
            layout.HSpacing = 10;
            layout.HAnchor = HorizontalAnchor.LEFT;
            layout.VAnchor = VerticalAnchor.CENTER;
            
            Rectangle innerBounds = new Rectangle(0, 0, topBar.AnchorBounds.Width, topBar.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0, 0, topBar.AnchorBounds.Width, topBar.AnchorBounds.Height);

            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, topBar.AnchorBounds.Width, topBar.AnchorBounds.Height), Color32.Black, Color32.Black);
            mask.MouseEnabled = mask.MouseChildren = false;

            scrollList = new ScrollingList(t);
            scrollList.Layout = layout;
            scrollList.InnerBounds = innerBounds;
            scrollList.OuterBounds = outerBounds;
            scrollList.Mask = mask;

            scrollList.AddChild(mask);

            scrollList.ItemCount = 0;
            topBar.AddChild(scrollList);

            return topBar;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            _playerBridge = Root.GetBridge<PlayerProfileBridge>();
            if (_playerBridge != null && _playerBridge.PlayerProfile != null)
            {
                _playerBridge.PlayerProfile.OnError += ShowErrorPrompt;
                _playerBridge.PlayerProfile.OnEmpireLogoChanged += SuccessfullyChangedEmpireLogo;

                // Builds a new EmpireLogoData from the profile's current logo; the selectors then
                // edit this object, and the profile only changes on confirm.
                _logo.LogoData = new PlayerProfileComponent.EmpireLogoData(_playerBridge.PlayerProfile.EmpireLogo);

                // Maps the saved IDs back to table positions so the arrows and captions start at
                // the saved logo.
                _currentIconIndex = BrandLogoIcon.Table.ToList().FindIndex(l => l.ID == _logo.LogoData.IconId);
                _currentIconColorIndex = BrandLogoColors.Table.ToList().FindIndex(l => l.ID == _logo.LogoData.ColorIdIcon);
                _currentBGIndex = BrandLogoBackground.Table.ToList().FindIndex(l => l.ID == _logo.LogoData.BackgroundId);
                _currentBGColorIndex = BrandLogoColors.Table.ToList().FindIndex(l => l.ID == _logo.LogoData.ColorIdBG);

                UpdateAll();
            }

            // Reports the Shown state to the interactions bridge; OnPop reports Hidden for the
            // same menu type.
            _interactions?.StateChanged(MenusTypes.EMPIRE_LOGO, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);

            _interactions?.StateChanged(MenusTypes.EMPIRE_LOGO, MenuInteractions.MenuStates.Hidden);
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
        }

        /// <summary>
        /// Mirrors the subscriptions made in OnPush, under the same null guard, so a removed menu
        /// stops reacting to profile events.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_playerBridge != null && _playerBridge.PlayerProfile != null)
            {
                _playerBridge.PlayerProfile.OnError -= ShowErrorPrompt;
                _playerBridge.PlayerProfile.OnEmpireLogoChanged -= SuccessfullyChangedEmpireLogo;
            }
        }

        /// <summary>
        /// Paints the background swatch as a 90×90 square in the selected color and stores that
        /// color's ID as the logo's background color.
        /// </summary>
        private void UpdateBGColor()
        {
            // Returns early on an empty table so the indexing below never runs against it.
            if (BrandLogoColors.Table?.Count <= 0) return;

            var iconColor = BrandLogoColors.Table[_currentBGColorIndex].Data;
            _backgroundColor.Graphics.BeginFill(Color32.FromARGB(iconColor.Color));
            _backgroundColor.Graphics.DrawRect(0, 0, 90, 90);
            _backgroundColor.Graphics.EndFill();

            _logo.LogoData.ColorIdBG = iconColor.ID;
            _logo.UpdateLogo();
        }

        private void HideColorPicker(object sender, TouchEventArgs touchEvent)
        {
            _colorPickerArrow.Visible = _colorPicker.Visible = _touchCatcher.MouseEnabled = false;
        }

        /// <summary>
        /// The same swatch both opens and closes the picker; a second tap while it is open just
        /// hides it.
        /// </summary>
        private void OnToggleBGColorList(object sender, TouchEventArgs touchEvent)
        {
            if (_colorPicker.Visible)
            {
                HideColorPicker(sender, touchEvent);
                return;
            }

            _colorPickerArrow.Visible = _colorPicker.Visible = _touchCatcher.MouseEnabled = true;
            // Places the picker under the swatch, leaving room for the pointer plus a 10-unit gap.
            _colorPicker.Y = _backgroundColor.Y + _backgroundColor.Size.Y + _colorPickerArrowSize + 10;
            _isSelectingBGColor = true;
            _colorPickerArrow.Graphics.Clear();
            _colorPickerArrow.Graphics.BeginFill(Color32.Silver);

            // The pointer's base is centered under the swatch and its apex points up toward it.
            // For example, a swatch at X 1120 that is 90 wide has its center at 1165, so the base
            // runs from 1135 to 1195.
            var arrowLeftWidth = (_backgroundColor.X + _backgroundColor.Width / 2f) - _colorPickerArrowSize;
            var arrowRightWidth = (_backgroundColor.X + _backgroundColor.Width / 2f) + _colorPickerArrowSize;

            var arrowHeight = _colorPicker.Y - _colorPickerArrowSize;
            var arrowDragY = _colorPicker.Y;
            _colorPickerArrow.Graphics.MoveTo(arrowLeftWidth, arrowDragY);
            _colorPickerArrow.Graphics.LineTo(arrowRightWidth, arrowDragY);
            _colorPickerArrow.Graphics.LineTo((arrowLeftWidth + arrowRightWidth) / 2f, arrowHeight);
            _colorPickerArrow.Graphics.LineTo(arrowLeftWidth, arrowDragY);
            _colorPickerArrow.Graphics.EndFill();
        }

        private void UpdateBG()
        {
            if (BrandLogoBackground.Table?.Count <= 0) return;

            // The caption shows a 1-based position; index 0 in a 12-entry table reads "(1/12)".
            this._backgroundTxt.Text = GetLocalizedString("menu.SelectBG") + "  (" + (_currentBGIndex + 1) + "/" + BrandLogoBackground.Table?.Count + ")";
            var bg = BrandLogoBackground.Table[_currentBGIndex].Data;
            this._background.Img = bg.Path;

            // Scales so that the longer side becomes 200. A 400×300 image gives 200/400 = 0.5. The
            // result multiplies the current scale instead of replacing it.
            var scale = _iconSelectorSize / GameMath.Max(_background.Size.X, _background.Size.Y);
            _background.Scale *= new Vector3(scale, scale, scale);

            _logo.LogoData.BackgroundId = BrandLogoBackground.Table[_currentBGIndex].Data.ID;
            _logo.UpdateLogo();
        }

        /// <summary>
        /// Wraps around: stepping left from the first entry goes to the last one.
        /// </summary>
        private void OnBGLeft(object sender, TouchEventArgs touchEvent)
        {
            _currentBGIndex--;
            if(_currentBGIndex < 0) _currentBGIndex = BrandLogoBackground.Table.Count - 1;
            UpdateBG();
        }

        /// <summary>
        /// Wraps around: stepping right past the last entry returns to 0.
        /// </summary>
        private void OnBGRight(object sender, TouchEventArgs touchEvent)
        {
            _currentBGIndex++;
            if (_currentBGIndex >= BrandLogoBackground.Table.Count) _currentBGIndex = 0;
            UpdateBG();
        }

        /// <summary>
        /// List-item callback that fills a recycled item with the background image at that index
        /// and sets an absolute scale that fits it to 200.
        /// </summary>
        private void BackgroundSet(object sender, ListViewItemEventArgs e)
        {
            var bitmap = e.DisplayItem as BitmapBase;
            bitmap.Img = BrandLogoBackground.Table[e.ItemIndex].Data.Path;
            var scale = _iconSelectorSize / GameMath.Max(bitmap.Size.X, bitmap.Size.Y);
            bitmap.Scale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// List-item selection callback that writes the chosen background's ID straight into the
        /// preview without moving _currentBGIndex.
        /// </summary>
        private void BackgroundSelected(object sender, ListViewItemEventArgs e)
        {
            _logo.LogoData.BackgroundId = BrandLogoBackground.Table[e.ItemIndex].Data.ID;
            _logo.UpdateLogo();
        }
        
        private void OnToggleIconColorList(object sender, TouchEventArgs touchEvent)
        {
            if (_colorPicker.Visible)
            {
                HideColorPicker(sender, touchEvent);
                return;
            }

            _colorPickerArrow.Visible = _colorPicker.Visible = _touchCatcher.MouseEnabled = true;

            // The icon picker opens above the swatch, so the pointer is drawn below the picker
            // with its apex pointing down at the swatch.
            _colorPicker.Y = _iconColor.Y - _colorPicker.Height - _colorPickerArrowSize - 10;
            _isSelectingBGColor = false;
            _colorPickerArrow.Graphics.Clear();
            _colorPickerArrow.Graphics.BeginFill(Color32.Gray);

            var arrowLeftWidth = (_iconColor.X + _iconColor.Width / 2f) - _colorPickerArrowSize;
            var arrowRightWidth = (_iconColor.X + _iconColor.Width / 2f) + _colorPickerArrowSize;

            var arrowHeight = _iconColor.Y - _colorPickerArrowSize - 10;
            var arrowDragY = _iconColor.Y - 10;
            _colorPickerArrow.Graphics.MoveTo(arrowLeftWidth, arrowHeight);
            _colorPickerArrow.Graphics.LineTo(arrowRightWidth, arrowHeight);
            _colorPickerArrow.Graphics.LineTo((arrowLeftWidth + arrowRightWidth) / 2f, arrowDragY);
            _colorPickerArrow.Graphics.LineTo(arrowLeftWidth, arrowHeight);
            _colorPickerArrow.Graphics.EndFill();
        }

        /// <summary>
        /// Refreshes all four parts of the selection; each call also redraws the preview.
        /// </summary>
        private void UpdateAll()
        {
            UpdateIcon();
            UpdateIconColor();

            UpdateBG();
            UpdateBGColor();
        }

        /// <summary>
        /// Same steps as UpdateBGColor, but for the icon swatch and the icon color ID.
        /// </summary>
        private void UpdateIconColor()
        {
            if (BrandLogoColors.Table?.Count <= 0) return;

            var iconColor = BrandLogoColors.Table[_currentIconColorIndex].Data;
            _iconColor.Graphics.BeginFill(Color32.FromARGB(iconColor.Color));
            _iconColor.Graphics.DrawRect(0, 0, 90, 90);
            _iconColor.Graphics.EndFill();

            _logo.LogoData.ColorIdIcon = iconColor.ID;
            _logo.UpdateLogo();
        }

        /// <summary>
        /// Same steps as UpdateBG, but for the icon caption, image and ID.
        /// </summary>
        private void UpdateIcon()
        {
            if (BrandLogoIcon.Table?.Count <= 0) return;

            this._iconTxt.Text = GetLocalizedString("menu.SelectIcon") + "  (" + (_currentIconIndex + 1) + "/" + BrandLogoIcon.Table?.Count + ")";
            var icon = BrandLogoIcon.Table[_currentIconIndex].Data;
            this._icon.Img = icon.Path;

            var scale = _iconSelectorSize / GameMath.Max(_icon.Size.X, _icon.Size.Y);
            _icon.Scale *= new Vector3(scale, scale, scale);

            _logo.LogoData.IconId = BrandLogoIcon.Table[_currentIconIndex].Data.ID;
            _logo.UpdateLogo();
        }

        private void OnIconLeft(object sender, TouchEventArgs touchEvent)
        {
            _currentIconIndex--;
            if (_currentIconIndex < 0) _currentIconIndex = BrandLogoIcon.Table.Count - 1;
            UpdateIcon();
        }

        private void OnIconRight(object sender, TouchEventArgs touchEvent)
        {
            _currentIconIndex++;
            if (_currentIconIndex >= BrandLogoIcon.Table.Count) _currentIconIndex = 0;
            UpdateIcon();
        }

        private void IconSet(object sender, ListViewItemEventArgs e)
        {
            var icon = e.DisplayItem as BitmapBase;
            icon.Img = BrandLogoIcon.Table[e.ItemIndex].Data.Path;
            var scale = _iconSelectorSize / GameMath.Max(icon.Size.X, icon.Size.Y);
            icon.Scale = new Vector3(scale, scale, scale);
        }

        private void IconSelected(object sender, ListViewItemEventArgs e)
        {
            _logo.LogoData.IconId = BrandLogoIcon.Table[e.ItemIndex].Data.ID;
            _logo.UpdateLogo();
        }

        /// <summary>
        /// List-item callback that paints the item as a 100×100 square in the color at that index.
        /// </summary>
        private void ColorSet(object sender, ListViewItemEventArgs e)
        {
            var bitmap = e.DisplayItem as Sprite;
            var icon = BrandLogoColors.Table[e.ItemIndex].Data;
            bitmap.Graphics.BeginFill(Color32.FromARGB(icon.Color));
            bitmap.Graphics.MoveTo(0, 0);
            bitmap.Graphics.LineTo(_spinnerSize, 0);
            bitmap.Graphics.LineTo(_spinnerSize, _spinnerSize);
            bitmap.Graphics.LineTo(0, _spinnerSize);
            bitmap.Graphics.EndFill();
        }

        private void ColorBGSelected(object sender, ListViewItemEventArgs e)
        {
            _logo.LogoData.ColorIdBG = BrandLogoColors.Table[e.ItemIndex].Data.ID;
            _logo.UpdateLogo();
        }

        /// <summary>
        /// List-selection path that routes the index to the background or the icon color, depending
        /// on which swatch opened the picker.
        /// </summary>
        private void ColorSelected(object sender, ListViewItemEventArgs e)
        {
            if (_isSelectingBGColor)
            {
                _currentBGColorIndex = e.ItemIndex;
                UpdateBGColor();
            }
            else
            {
                _currentIconColorIndex = e.ItemIndex;
                UpdateIconColor();
            }
        }
        
        /// <summary>
        /// Records a tracking event, applies the picked index to whichever color the picker was
        /// opened for, then closes the picker. It passes nulls because HideColorPicker ignores its
        /// arguments.
        /// </summary>
        private void ColorPicked(int index)
        {
            HUDTrackerUtils.Tracker?.CustomEvent("CreateEmpireLogoMenu", "OnColorPicked", HUDTrackerComponent.MenuEventType.BUTTON);
            if (_isSelectingBGColor)
            {
                _currentBGColorIndex = index;
                UpdateBGColor();
            }
            else
            {
                _currentIconColorIndex = index;
                UpdateIconColor();
            }
            HideColorPicker(null, null);
        }

        /// <summary>
        /// Hides the spinner so the alert is not covered, then builds the alert from three keys
        /// derived from the error key: a key K gives K_TITLE, K_SUBTITLE and K_DESC.
        /// </summary>
        private void ShowErrorPrompt(string errorLocKey)
        {
            _spinner.Visible = false;

            PromptData prompt = new PromptData();

            prompt.title = (errorLocKey + "_TITLE").LocString();
            prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
            prompt.desc = (errorLocKey + "_DESC").LocString();
            prompt.promptType = PromptType.Alert;
            prompt.buttons.Add(new PromptData.ButtonData() { name = "menu.OK".LocString(), img = "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, callback = null });

            Root.PromptManager.ShowPrompt(prompt);
        }

        /// <summary>
        /// On success the menu closes, and popping it reports the Hidden state.
        /// </summary>
        private void SuccessfullyChangedEmpireLogo(PlayerProfileComponent.EmpireLogoData logoData)
        {
            _spinner.Visible = false;
            CloseWindow();
        }

        /// <summary>
        /// Shows the spinner and sends a new EmpireLogoData built from the preview's data. The
        /// spinner stays until the profile raises either OnError or OnEmpireLogoChanged.
        /// </summary>
        private void SetEmpireLogo()
        {
            _spinner.Visible = true;
            _playerBridge.PlayerProfile.SetEmpireLogo(new PlayerProfileComponent.EmpireLogoData(_logo.LogoData));
        }

        private void RandomEmpireLogo()
        {
            // Next(n) returns a value from 0 to n − 1, so each index is valid for its own table.
            var rnd = new Random();
            _currentIconIndex = rnd.Next(BrandLogoIcon.Table.Count);
            _currentIconColorIndex = rnd.Next(BrandLogoColors.Table.Count);
            _currentBGIndex = rnd.Next(BrandLogoBackground.Table.Count);
            _currentBGColorIndex   = rnd.Next(BrandLogoColors.Table.Count);
            // Keeps the background color different from the icon color when more than one color
            // exists. A match moves the background color one step down, or to 1 at index 0; for
            // example, 3 and 3 become background 2, and 0 and 0 become background 1.
            if (_currentBGColorIndex == _currentIconColorIndex && BrandLogoColors.Table.Count > 1)
            {
                _currentBGColorIndex = _currentBGColorIndex > 0 ? _currentBGColorIndex - 1 : 1;
            }
            UpdateAll();
        }

        /// <summary>
        /// Popping the menu triggers OnPop, which reports the Hidden state.
        /// </summary>
        private void CloseWindow()
        {
            this.MenuStack.Pop();
        }

        /// <summary>
        /// Builds the pending-save overlay: a half-transparent black rectangle over the whole
        /// content with a 100×100 spinner image centered on it. The spin starts at once, and only
        /// the container's visibility is toggled afterward.
        /// </summary>
        void CreateSpinner()
        {
            _spinner = new ContainerControl();
            _spinner.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);

            Sprite spriteOverlay = Draw.DrawRectangle(_spinner.AnchorBounds, 0x000000);
            spriteOverlay.Alpha = 0.5f;
            _spinner.AddChild(spriteOverlay);

            Spin spinContainer = new Spin(_spinnerSize, _spinnerSize);
            spinContainer.X = (_spinner.AnchorBounds.Width - spinContainer.AnchorBounds.Width) / 2f;
            spinContainer.Y = (_spinner.AnchorBounds.Height - spinContainer.AnchorBounds.Height) / 2f;
            spinContainer.Start();
            _spinner.AddChild(spinContainer);

            BitmapBase spinnerImg = new BitmapBase(UserInterface.Assets.common.spinner);
            spinnerImg.Width = _spinnerSize;
            spinnerImg.Height = _spinnerSize;

            spinContainer.spinnyContainer.AddChild(spinnerImg);
            _window.content.AddChild(_spinner);
        }
    }
}
