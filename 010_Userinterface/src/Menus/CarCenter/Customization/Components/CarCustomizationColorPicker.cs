/*
 * A tabbed colour editor with hue, saturation and lightness sliders and an optional finish
 * selector, all sharing one current colour; edits are reported through onColorChanged and
 * onShaderChanged. The controls are built only when the picker is added to the stage, so
 * SetContent and the Color setter work only after that. Only the control on the active tab has its
 * change handler attached, and OnTabChanged rewires this on each switch. A change on any slider
 * becomes the current colour, is reported to listeners and is copied into the other two sliders,
 * so all three stay in step.
 */
using Ixtarex.Aspects;
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Utilities;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.PlayerProfile;
using static Game.Components.PlayerProfile.CustomizationComponent;

namespace UserInterface.Menus.CarCenter.Customization.Components
{
    class CarCustomizationColorPicker : ContainerControl
    {
        #region Members
        /// <summary>
        /// Raised with every colour the picker settles on, including the one passed to SetContent.
        /// </summary>
        public OnColorChanged onColorChanged;
        public OnShaderChanged onShaderChanged;

        TabsContainer _tabs;
        HorizontalColorPicker _colorSlider;
        HorizontalColorPicker _saturationSlider;
        HorizontalColorPicker _brightnessSlider;
        CarCustomizationHorizontalRadioBox _finishesPicker;

        Toggle _colorTab;
        Toggle _saturationTab;
        Toggle _brightnessTab;
        Toggle _finishTab;

        /// <summary>
        /// When set, a hue change forces saturation and lightness back to 50, so picking a hue
        /// yields its mid-tone.
        /// </summary>
        bool _resetSAndBWhenColorChange = false;
        Color32 _currentColor;
        /// <summary>
        /// Decides whether the Finish tab and _finishesPicker exist; when false, _finishesPicker
        /// stays null.
        /// </summary>
        bool _hasFinishes = false;
        #endregion

        #region Getter/Setter
        public Color32 Color
        {
            get { return _currentColor; }
            set
            {
                // Goes through SetContent, so setting the colour also pushes it into the sliders
                // and raises onColorChanged.
                SetContent(value);
            }
        }
        #endregion

        #region Constructors
        public CarCustomizationColorPicker(float width, float height, bool hasFinishes = false, bool resetSAndBWhenColorChange = false)
        {
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);
            _hasFinishes = hasFinishes;
            _resetSAndBWhenColorChange = resetSAndBWhenColorChange;
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }
        #endregion

        #region Methods
        public void SetContent(Color32 currentColor)
        {
            _currentColor = currentColor;
            InitSliders(currentColor);
        }

        /// <summary>
        /// Needs a picker built with hasFinishes, since only then is _finishesPicker created; the
        /// shader's integer value is taken as the finish button index, in the order Standard,
        /// Matte, Metallic.
        /// </summary>
        public void SetContent(Color32 currentColor, ShaderType shader)
        {
            SetContent(currentColor);

            _finishesPicker.SelectBtn(shader.ToInt());
        }

        private void Destroy(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            RemovedFromStage -= Destroy;

            _tabs.onTabChanged -= OnTabChanged;

            _colorSlider.onColorChanged -= OnColorSliderChanged;
            _saturationSlider.onColorChanged -= OnSaturationSliderChanged;
            _brightnessSlider.onColorChanged -= OnBrightnessSliderChanged;

            // The finishes picker exists only with _hasFinishes, so its handler is removed only
            // then.
            if (_hasFinishes)
                _finishesPicker.onSelectedChanged -= OnFinishesChanged;
        }

        private void Init(object sender, EventArgs e)
        {
            CreateTabs();
        }

        /// <summary>
        /// Writes the colour into all three sliders and redraws the saturation and lightness
        /// strips, whose gradients follow the hue.
        /// </summary>
        private void InitSliders(Color32 color)
        {
            _colorSlider.Color = color;
            _brightnessSlider.Color = color;
            _saturationSlider.Color = color;
            _saturationSlider.UpdateGradient();
            _brightnessSlider.UpdateGradient();

            onColorChanged?.Invoke(color);
            // Extreme colours open on the brightness tab: lightness at most 15 or at least 85, or
            // saturation at most 15. A near-black with lightness 10 switches there, while
            // lightness 50 with saturation 60 keeps the current tab.
            if ((_brightnessSlider.Lightness <= 15 || _brightnessSlider.Lightness >= 85) || _saturationSlider.Saturation <= 15)
                _tabs.SelectTab((int)Tab.Brightness);
        }

        private void CreateTabs()
        {
            float barHeight = AnchorBounds.Height * 0.32f;

            float spacing = -30;
            float gapsBetweenButtons = 0;
            float tabbarOffsetX = 0;
            float tabbarOffsetY = 0;
            _tabs = new TabsContainer(AnchorBounds.Width, AnchorBounds.Height - 10, TabsContainer.Layout.TopLeftToRight, tabbarOffsetX, spacing, gapsBetweenButtons, tabbarOffsetY);
            AddChild(_tabs);


            //add mask to the barContainer so the tabbuttons wont show outside of it and will disappear gradually
            Rectangle barBounds = new Rectangle(0, 0, AnchorBounds.Width, barHeight);
            RectangleSprite maskImg = new RectangleSprite(barBounds, Color32.Black, Color32.Black, 1f, -1f, -1f);
            _tabs.tabBarContainer.Mask = maskImg;

            _tabs.tabBarContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, barHeight);

            // Added directly to this control, so the X and Y set below are in this control's
            // coordinates, the same ones the mask uses.
            AddChild(_tabs.tabBarContainer);
            AddChild(maskImg);

            float margin = 260;

            string[] names = System.Enum.GetNames(typeof(Tab));
            // The width divides by every Tab name, four, even when the Finish tab is not built;
            // with a width of 1000, (1000 - 260) / 4 = 185 per button.
            float width = (AnchorBounds.Width - margin) / names.Length;

            _colorSlider = new HorizontalColorPicker(AnchorBounds.Width * 0.85f, AnchorBounds.Height * 0.45f, HorizontalColorPicker.Type.Color, AnchorBounds.Height * 0.35f);
            _saturationSlider = new HorizontalColorPicker(AnchorBounds.Width * 0.85f, AnchorBounds.Height * 0.45f, HorizontalColorPicker.Type.Saturation, AnchorBounds.Height * 0.35f);
            _brightnessSlider = new HorizontalColorPicker(AnchorBounds.Width * 0.85f, AnchorBounds.Height * 0.45f, HorizontalColorPicker.Type.Lightness, AnchorBounds.Height * 0.35f);

            // Only the colour slider's handler is attached here, because Color is the first tab
            // selected below and OnTabChanged is subscribed only after that selection.
            _colorSlider.onColorChanged += OnColorSliderChanged;


            // Tabs are added in Tab enum order, which lets OnTabChanged cast the current index to
            // Tab and lets InitSliders select (int)Tab.Brightness.
            _colorTab = CreateTabButton(width, barHeight, "menu.COLOR".LocString());
            _tabs.AddTab(_colorTab, _colorSlider);

            _saturationTab = CreateTabButton(width, barHeight, "menu.SATURATION".LocString());
            _tabs.AddTab(_saturationTab, _saturationSlider);

            _brightnessTab = CreateTabButton(width, barHeight, "menu.BRIGHTNESS".LocString());
            _tabs.AddTab(_brightnessTab, _brightnessSlider);

            if (_hasFinishes)
            {
                _finishesPicker = new CarCustomizationHorizontalRadioBox(AnchorBounds.Width, AnchorBounds.Height * 0.65f);
                _finishesPicker.AddBtn("menu.STANDARD".LocString());
                _finishesPicker.AddBtn("menu.MATTE".LocString());
                _finishesPicker.AddBtn("menu.METALLIC".LocString());
                // Starts on the first finish, Standard, until SetContent picks another.
                _finishesPicker.SelectBtn(0);

                _finishTab = CreateTabButton(width, barHeight, "menu.FINISHES".LocString());
                _tabs.AddTab(_finishTab, _finishesPicker);
            }

            _tabs.SelectTab(0);

            _tabs.onTabChanged += OnTabChanged;

            _colorSlider.X = AnchorBounds.Width * 0.5f - _colorSlider.AnchorBounds.Width * 0.5f;
            // Centres the slider vertically in the upper 75% of the area; the other two sliders
            // are then moved to this same spot.
            _colorSlider.Y = AnchorBounds.Height * 0.75f * 0.5f - _colorSlider.AnchorBounds.Height * 0.5f;
            _brightnessSlider.X = _saturationSlider.X = _colorSlider.X;
            _brightnessSlider.Y = _saturationSlider.Y = _colorSlider.Y;

            float height = (AnchorBounds.Height + 80) * 0.24f;
            _tabs.tabBarContainer.X = AnchorBounds.Width * 0.5f - _tabs.tabBarContainer.Width * 0.5f;
            // Places the bar in a band (H + 80) × 0.24 tall that ends 7 units above the bottom,
            // centred in that band; with H = 420 the band is 120 tall and starts at Y = 293.
            _tabs.tabBarContainer.Y = AnchorBounds.Height - height - 7 + (height * 0.5f - _tabs.tabBarContainer.Height * 0.5f);

            // The mask follows the bar, so it clips the buttons at the bar's own position.
            maskImg.X = _tabs.tabBarContainer.X;
            maskImg.Y = _tabs.tabBarContainer.Y;
        }

        /// <summary>
        /// Detaching every handler and then attaching just one means only the visible control can
        /// change the colour, and repeated switches never stack duplicate subscriptions.
        /// </summary>
        private void OnTabChanged(int tabIndex)
        {
            //remove previous listeners
            _colorSlider.onColorChanged -= OnColorSliderChanged;
            _saturationSlider.onColorChanged -= OnSaturationSliderChanged;
            _brightnessSlider.onColorChanged -= OnBrightnessSliderChanged;
            if (_hasFinishes)
                _finishesPicker.onSelectedChanged -= OnFinishesChanged;

            //add listener to the new slider
            Tab tab = (Tab)_tabs.CurrentTab();
            // The tab is read back from _tabs rather than taken from tabIndex.
            switch (tab)
            {
                case Tab.Color:
                    _colorSlider.onColorChanged += OnColorSliderChanged;
                    break;
                case Tab.Saturation:
                    _saturationSlider.onColorChanged += OnSaturationSliderChanged;
                    break;
                case Tab.Brightness:
                    _brightnessSlider.onColorChanged += OnBrightnessSliderChanged;
                    break;
                case Tab.Finish:
                    _finishesPicker.onSelectedChanged += OnFinishesChanged;
                    break;

            }
        }

        private void OnFinishesChanged(int index)
        {
            onShaderChanged?.Invoke(index);
        }

        private void OnColorSliderChanged(Color32 color)
        {
            // With the reset on, the incoming colour is replaced by the colour slider's own value
            // after saturation and lightness are forced to 50, so only its hue is kept.
            if (_resetSAndBWhenColorChange)
            {
                _saturationSlider.Saturation = 50;
                _brightnessSlider.Lightness = 50;

                _colorSlider.Saturation = 50;
                _colorSlider.Lightness = 50;

                color = _colorSlider.Color;
            }

            UpdateColor(color);
            _saturationSlider.Color = color;
            _brightnessSlider.Color = color;
            // The saturation and brightness gradients are redrawn here, because a hue change alters
            // their colour strips.
            _saturationSlider.UpdateGradient();
            _brightnessSlider.UpdateGradient();
        }

        /// <summary>
        /// Syncs the other sliders' colours without redrawing their gradients; only a hue change in
        /// OnColorSliderChanged redraws them.
        /// </summary>
        private void OnBrightnessSliderChanged(Color32 color)
        {
            UpdateColor(color);
            _colorSlider.Color = color;
            _saturationSlider.Color = color;
        }

        private void OnSaturationSliderChanged(Color32 color)
        {
            UpdateColor(color);
            _colorSlider.Color = color;
            _brightnessSlider.Color = color;
        }

        /// <summary>
        /// Slider input changes the current colour only here, so onColorChanged always carries the
        /// stored value.
        /// </summary>
        private void UpdateColor(Color32 color)
        {
            _currentColor = color;
            onColorChanged?.Invoke(_currentColor);
        }


        private Toggle CreateTabButton(float width, float height, string name)
        {
            uint lightBlue = 0x89E3F3;
            uint darkBlue = 0x34424E;

            // Each tab button gets four looks, and only the disabled look passes a tint colour for
            // its background.
            ContainerControl upState = CreateTabButtonState(width, height, name, lightBlue, UserInterface.Assets.common.bg_tab);
            ContainerControl downState = CreateTabButtonState(width, height, name, 0xD9E9F6U, UserInterface.Assets.common.tab_selected);
            ContainerControl hoverState = CreateTabButtonState(width, height, name, 0x555555U, UserInterface.Assets.common.tab_selected);
            ContainerControl disabledState = CreateTabButtonState(width, height, name, darkBlue, UserInterface.Assets.common.bg_tab, 0x555555);

            Toggle tab = new Toggle(width, height, downState, upState, hoverState, disabledState);
            tab.Name = "ColorPickerTabButton";
            tab.MouseChildren = false;
            return tab;
        }

        /// <summary>
        /// A bgColor of 0xFFFFFF, the default, means no tint is applied.
        /// </summary>
        private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 0xFFFFFF)
        {
            ContainerControl button = new Ixtarex.Engine.UI.Controls.ContainerControl();
            button.AnchorBounds = new Rectangle(0, 0, width, height);

            // Nine-slice scaling keeps the image's corners unstretched when it is sized to the
            // tab's width and height.
            NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + bgImg, width, height, 10, 27, 14, 27);
            if (bgColor != 0xFFFFFF)
                Colorize.Tint(bg, bgColor);
            button.AddChild(bg);

            Ixtarex.Engine.UI.Flash.Text.Textfield tf = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            tf.FontName = "rajdhani_semibold";
            tf.TextColor = textColor;
            tf.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            tf.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            tf.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            tf.FontSize = 35;
            tf.Width = width;
            tf.Height = height;
            tf.Text = text;
            tf.Multiline = false;
            button.AddChild(tf);

            return button;
        }
        #endregion

        #region Types
        public delegate void OnColorChanged(Color32 color);
        public delegate void OnShaderChanged(int shader);

        /// <summary>
        /// Member order must match the order in which CreateTabs adds tabs; Finish exists as a tab
        /// only when finishes are enabled.
        /// </summary>
        private enum Tab
        {
            Color,
            Saturation,
            Brightness,
            Finish
        }
        #endregion
    }
}
