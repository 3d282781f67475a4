/*
 * Builds a car paint editor panel, anchored to the right of the viewport, with a colour swatch, a
 * circular HSL picker, a tab strip choosing the part being painted, and a confirm button.
 * SetContent must be called before InitColors, which reads the car's Id to fetch or create the
 * custom preset and then loads the picker. Each picker change is written as a string into the
 * custom preset and passed with the working material preset to
 * CustomizationComponent.UpdatePreset. The working preset is then reported through onColorChanged.
 * Confirm hands the custom preset to onSavePreset.
 */
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter
{
    public class CustomColorView : Control
    {
        /// <summary>
        /// Declaration order matters: CreateTabs builds one tab per name from Enum.GetNames, and
        /// SetCurrentPart casts the tab index straight back, so index 0 is Main and 1 is Secondary.
        /// </summary>
        private enum CarPart
        {
            Main, Secondary
        }

        public delegate void OnColorChanged(CustomizationComponent.MaterialPreset preset);
        public delegate void OnSavePreset(CustomizationComponent.CustomMaterialPreset preset);
        public OnColorChanged onColorChanged;
        public OnSavePreset onSavePreset;

        // Data properties

        public CustomizationComponent Customization;
        /// <summary>
        /// Preset passed to InitColors; the working preset is built from it.
        /// </summary>
        private CustomizationComponent.MaterialPreset _initialPreset;
        private CustomizationComponent.MaterialPreset _defaultPreset;
        /// <summary>
        /// Working preset that picker edits are applied to and that onColorChanged reports.
        /// </summary>
        private CustomizationComponent.MaterialPreset _currentPreset;
        /// <summary>
        /// Per-car custom preset holding the colour strings; this object is what onSavePreset
        /// receives.
        /// </summary>
        private CustomizationComponent.CustomMaterialPreset _currentCustomPreset;

        // Display properties

        private const float _hMargins = 30;
        private const float _vMargins = 25;
        private const float _rightPanelWidth = 850;

        private const float _tabHeight = 80;

        // Interface properties

        public Car car { get; private set; }
        public ContainerControl panel { get; private set; }
        private ToggleGroup _tabs;
        private CarPart _currentPart = CarPart.Main;
        private HSLCircularColorPicker _colorPicker;
        private NineSliceSprite _currentColor;


        // methods

        public CustomColorView(float width, float height, CustomizationComponent customization)
        {
            Customization = customization;

            AnchorBounds = new Rectangle(0, 0, width, height);

            ContainerControl rightPanel = new ContainerControl();
            rightPanel.AnchorBounds = new Rectangle(0, 0, _rightPanelWidth, height);
            rightPanel.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport;
            rightPanel.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;
            rightPanel.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Right;
            rightPanel.Padding = new Borders(0, 0, 0, 0);

            AddChild(rightPanel);

            panel = new ContainerControl();
            panel.AnchorBounds = new Rectangle(0, 0, rightPanel.AnchorBounds.Width, rightPanel.AnchorBounds.Height);
            rightPanel.AddChild(panel);
            
            NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, panel.AnchorBounds.Width, panel.AnchorBounds.Height, 0, 0, 0, 0);
            Colorize.Tint(bg, 674443, amount: 100);
            panel.AddChild(bg);

            FancyButton buttonConfirm = MenuUtils.CreateDefaultNineSliceButton(400, _tabHeight, "//Confirm");
            // Centres the 400-wide button: with the 850 panel width, X = (850 - 400) / 2 = 225. Y
            // leaves a 25-unit margin below the button.
            buttonConfirm.X = (panel.AnchorBounds.Width - buttonConfirm.AnchorBounds.Width) / 2;
            buttonConfirm.Y = panel.AnchorBounds.Height - buttonConfirm.AnchorBounds.Height - _vMargins;
            buttonConfirm.onClick += SavePreset;
            panel.AddChild(buttonConfirm);

            _currentColor = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, 100, 100, 0, 0, 0, 0);
            // Centres the 100-wide swatch at X = (850 - 100) / 2 = 375, 100 units from the top.
            _currentColor.X = (panel.AnchorBounds.Width - _currentColor.Width) / 2;
            _currentColor.Y = 100;
            panel.AddChild(_currentColor);

            // The picker fills the space between swatch and button, less 100 units. For a height
            // of 1080 the button sits at 1080 - 80 - 25 = 975, so the picker is 650 wide and 975 -
            // 100 - 100 - 100 = 675 tall, placed at Y = 220.
            _colorPicker = new HSLCircularColorPicker(panel.AnchorBounds.Width - 200, buttonConfirm.Y - _currentColor.Y - _currentColor.Height - 100, 5, 95, 40);
            _colorPicker.X = (panel.AnchorBounds.Width - _colorPicker.AnchorBounds.Width)/2;
            _colorPicker.Y = _currentColor.Y + _currentColor.Height + 20;
            _colorPicker.onColorChanged += UpdateColor;
            panel.AddChild(_colorPicker);

            ContainerControl tabs = CreateTabs(panel.AnchorBounds.Width, _tabHeight);
            panel.AddChild(tabs);
            // _tabs is only assigned inside CreateTabs, so this subscription must come after that
            // call.
            _tabs.onToggleChanged += SetCurrentPart;
        }

        public void SetContent(Car car)
        {
            this.car = car;
        }

        /// <summary>
        /// car must already be set through SetContent, because its Id is read here.
        /// </summary>
        public void InitColors(CustomizationComponent.MaterialPreset initialPreset, CustomizationComponent.MaterialPreset defaultPreset)
        {
            _initialPreset = initialPreset;
            _defaultPreset = defaultPreset;
            // Edits go to this new object rather than to the _initialPreset instance.
            _currentPreset = new CustomizationComponent.MaterialPreset(_initialPreset);
            _currentCustomPreset = Customization.GetCurrentCustomPreset(car.Id);
            if(_currentCustomPreset == null)
                _currentCustomPreset = Customization.NewCustomPreset();
            // The main colour is overwritten from the initial preset even when a stored custom
            // preset was found, so the custom preset starts in step with the body colour.
            _currentCustomPreset.MainColor = ColorToHex(_initialPreset.MainColorBody);
            // Loads the picker with the colour of the part currently selected.
            ResetColor();
        }

        private void SetCurrentPart(int index)
        {
            // The toggle index maps onto CarPart by declaration order. Reloading the picker shows
            // the colour of the newly chosen part.
            _currentPart = (CarPart)index;
            ResetColor();
        }

        private void SavePreset()
        {
            onSavePreset?.Invoke(_currentCustomPreset);
        }

        /// <summary>
        /// Picker callback: stores the colour string on the custom preset for the active part,
        /// passes both presets to UpdatePreset, tints the swatch, then notifies listeners with the
        /// working preset.
        /// </summary>
        private void UpdateColor(Color32 color)
        {
            switch(_currentPart)
            {
                case CarPart.Main:
                    _currentCustomPreset.MainColor = color.ToString();
                    break;
                case CarPart.Secondary:
                    _currentCustomPreset.SecondaryColor = color.ToString();
                    break;
            }

            CustomizationComponent.UpdatePreset(_currentCustomPreset, _currentPreset);

            Colorize.Tint(_currentColor, color.ToARGB(), amount: 100);
            onColorChanged?.Invoke(_currentPreset);
        }

        private void ResetColor()
        {
            switch(_currentPart)
            {
                case CarPart.Main:
                    _colorPicker.color = _currentPreset.MainColorBody.ToColor32();
                    break;
                case CarPart.Secondary:
                    // The secondary colour shown depends on the custom preset's shader. TwoTone
                    // reads the body edge colour; any other shader reads MainColorCustom.
                    _colorPicker.color = _currentCustomPreset.Shader == CustomizationComponent.ShaderType.TwoTone ? _currentPreset.EdgeColorBody.ToColor32() : _currentPreset.MainColorCustom.ToColor32();
                    break;
            }
        }

        /// <summary>
        /// Gives the same Color32.ToString form that UpdateColor stores, so initial and picked
        /// colours share one format.
        /// </summary>
        private string ColorToHex(Ixtarex.Engine.Color color)
        {
            Color32 c = color.ToColor32();
            return c.ToString();
        }
        
        private ContainerControl CreateTabs(float width, float height)
        {
            ContainerControl content = new ContainerControl();
            content.AnchorBounds = new Rectangle(0, 0, width, height);
            _tabs = new ToggleGroup(false);
            string[] tabsNames = System.Enum.GetNames(typeof(CarPart));

            // Tabs split the width evenly: two names on an 850-wide strip give 425 each.
            float tabWidth = width / tabsNames.Length;
            foreach(string name in tabsNames)
            {
                Toggle tab = CreateTabButton(tabWidth, height, name);
                content.AddChild(tab);
                _tabs.AddToggle(tab);
            }

            HorizontalLayout layout = new HorizontalLayout();
            layout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            layout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;
            layout.Container = content;
            // The layout is applied once here, so tabs added later would not be arranged.
            layout.UpdateLayout();

            return content;
        }

        private Toggle CreateTabButton(float width, float height, string name)
        {
            // Only the normal state passes a background tint. Selected uses white text, while
            // normal and highlighted share the grey text colour.
            ContainerControl normalSkin = CreateTabButtonState(width, height, name, 0x6E7387, Assets.common.panel_bg, 0x343942);
            ContainerControl selectedSkin = CreateTabButtonState(width, height, name, 0xFFFFFF, Assets.friends.tab_bg);
            ContainerControl highlightedSkin = CreateTabButtonState(width, height, name, 0x6E7387, Assets.friends.tab_bg);

            // The highlighted skin is passed for both of the last two states.
            return new Toggle(width, height, selectedSkin, normalSkin, highlightedSkin, highlightedSkin);
        }

        private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 0xFFFFFF)
        {
            ContainerControl skin = new ContainerControl();
            skin.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

            BitmapBase bg = new BitmapBase(bgImg, false, 50, 50);
            bg.Width = width;
            bg.Height = height;
            // 0xFFFFFF is the default and means no tint. So only skins given another colour, here
            // the normal state, are tinted.
            if(bgColor != 0xFFFFFF)
                Colorize.Tint(bg, bgColor, amount: 100);
            skin.AddChild(bg);

            Textfield _category_textfield = new Textfield();
            _category_textfield.FontName = "rajdhani_semibold";
            _category_textfield.TextColor = textColor;
            _category_textfield.X = 68;
            _category_textfield.Align = TextFormatAlign.Left;
            _category_textfield.VAlign = TextFormatVAlign.Center;
            _category_textfield.AntiSpillType = AntiSpillType.None;
            _category_textfield.FontSize = 35;
            // The text starts 68 units in, and the width is reduced by the same amount so it ends
            // at the skin's right edge.
            _category_textfield.Width = width - 68;
            _category_textfield.Height = height;
            _category_textfield.Text = text;
            _category_textfield.Multiline = false;
            skin.AddChild(_category_textfield);

            return skin;
        }
    }
}
