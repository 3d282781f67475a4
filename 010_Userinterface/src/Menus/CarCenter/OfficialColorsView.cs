/*
 * Shows a car's predefined color presets in a scrolling three-column grid, with a "default" entry
 * added at the end, so the player can preview one by tapping it and confirm it with a button. The
 * host builds the view, then must call SetContent with the car before InitColors, because
 * InitColors reads car.Id and loads that car's presets from the customization component. A tap
 * goes to SelectPreset, which updates the highlight on the cells now shown and raises
 * onColorChanged. Confirm raises onSavePreset with the chosen key, or onResetToDefault when the
 * last entry is chosen.
 */
using System.Collections.Generic;
using Game;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter {
    public class OfficialColorsView : Control {
        /// <summary>
        /// Raised by every selection, including the one InitColors makes, so listeners get the
        /// starting preset before any tap.
        /// </summary>
        public delegate void OnColorChanged(CustomizationComponent.MaterialPreset preset);

        public delegate void OnResetToDefault();

        public delegate void OnSavePreset(string presetId);

        public OfficialColorsView.OnColorChanged onColorChanged;

        public OfficialColorsView.OnSavePreset onSavePreset;

        public OfficialColorsView.OnResetToDefault onResetToDefault;

        private ListView _presetsView;

        /// <summary>
        /// Index into _presets of the chosen entry; the last index always means the default entry
        /// that InitColors appends.
        /// </summary>
        private int _presetIndex;

        private List<KeyValuePair<string, CustomizationComponent.MaterialPreset>> _presets = new List<KeyValuePair<string, CustomizationComponent.MaterialPreset>>();

        public CustomizationComponent Customization;

        private CustomizationComponent.MaterialPreset _initialPreset;

        private CustomizationComponent.MaterialPreset _defaultPreset;

        /// <summary>
        /// Starts equal to _initialPreset and then follows each selection.
        /// </summary>
        private CustomizationComponent.MaterialPreset _currentPreset;

        public Car car {
            get;
            private set;
        }

        private const int _presetsColumns = 3;

        private const float _hMargins = 35f;

        private const float _vMargins = 25f;

        private const float _rightPanelWidth = 850f;

        private const float _bottomBarHeight = 130f;

        private const float _presetsSpacing = 20f;

        public ContainerControl panel {
            get;
            private set;
        }

        /// <summary>
        /// The presets panel is fixed at 850 wide and anchored to the bottom right, whatever width
        /// is passed in; height sets its height.
        /// </summary>
        public OfficialColorsView(float width, float height, CustomizationComponent customization) {
            Customization = customization;
            base.AnchorBounds = new Rectangle(0f, 0f, width, height);

            ContainerControl container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0f, 0f, _rightPanelWidth, height);
            container.AnchorReference = AnchorReference.Parent;
            container.VAnchor = VerticalAnchor.BOTTOM;
            container.HAnchor = HorizontalAnchor.RIGHT;
            container.Padding = new Borders(0, 0, 0, 0);
            AddChild(container);

            this.panel = new ContainerControl();
            this.panel.AnchorBounds = new Rectangle(0f, 0f, container.AnchorBounds.Width, container.AnchorBounds.Height);
            container.AddChild(this.panel);

            NineSliceSprite background = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, this.panel.AnchorBounds.Width, this.panel.AnchorBounds.Height, 0f, 0f, 0f, 0f);
            Colorize.Tint(background, 0x0A4A8Bu, 100);
            this.panel.AddChild(background);

            FancyButton selectButton = MenuUtils.CreateDefaultNineSliceButton(400f, 80f, "//Confirm");
            selectButton.X = (this.panel.AnchorBounds.Width - selectButton.AnchorBounds.Width) * 0.5f;
            selectButton.Y = this.panel.AnchorBounds.Height - selectButton.AnchorBounds.Height - _vMargins;
            selectButton.onClick += SavePreset;
            this.panel.AddChild(selectButton);

            ContainerControl presetsContainer = new ContainerControl();
            // Subtracting 70, twice _hMargins, leaves equal side margins, and the height leaves
            // room for the bottom bar plus 50 more.
            presetsContainer.AnchorBounds = new Rectangle(0f, 0f, this.panel.AnchorBounds.Width - 70, this.panel.AnchorBounds.Height - _bottomBarHeight - 50f);
            presetsContainer.X = _hMargins;
            presetsContainer.Y = _vMargins;
            this.panel.AddChild(presetsContainer);

            // Three columns share the width left after two gaps, e.g. (780 - 2*20) / 3 ≈ 246.7
            // wide, so each cell is about 148 tall.
            float presetWidth = (presetsContainer.AnchorBounds.Width - 2 * _presetsSpacing) / _presetsColumns;
            // These static sizes must be set before the list creates any cell, since
            // OfficialColorView's constructor reads them; every instance shares them.
            OfficialColorView.width = presetWidth;
            OfficialColorView.height = 0.6f * presetWidth;

            var layout = new GridLayout();
            layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            layout.CellWidth = OfficialColorView.width;
            layout.CellHeight = OfficialColorView.height;
            layout.VSpacing = _presetsSpacing;
            layout.HSpacing = _presetsSpacing;
            layout.HAnchor = HorizontalAnchor.LEFT;
            layout.VAnchor = VerticalAnchor.TOP;

            Rectangle _listMask = new Rectangle(0f, 0f, presetsContainer.AnchorBounds.Width, presetsContainer.AnchorBounds.Height);
            // The outer bounds reach one cell height above and below the visible area, while the
            // inner bounds match the mask exactly.
            Rectangle _listBounds = new Rectangle(0f, -OfficialColorView.height, presetsContainer.AnchorBounds.Width, presetsContainer.AnchorBounds.Height + OfficialColorView.height * 2);

            RectangleSprite mask = new RectangleSprite(new Rectangle(0f, 0f, presetsContainer.AnchorBounds.Width, presetsContainer.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1f, -1f);
            // The mask takes no mouse input, so taps go through to the cells.
            mask.MouseEnabled = mask.MouseChildren = false;

            ScrollingList presetsList = new ScrollingList(typeof(OfficialColorView));
            presetsList.Layout = layout;
            presetsList.InnerBounds = _listMask;
            presetsList.OuterBounds = _listBounds;
            presetsList.Mask = mask;
            _presetsView = presetsList;
            _presetsView.AddChild(mask);
            _presetsView.ItemData += OnPresetData;
            _presetsView.ItemTap += OnPresetTap;
            presetsContainer.AddChild(_presetsView);
        }

        public void SetContent(Car car) {
            this.car = car;
        }

        public void InitColors(CustomizationComponent.MaterialPreset initialPreset, CustomizationComponent.MaterialPreset defaultPreset) {
            _initialPreset = initialPreset;
            _defaultPreset = defaultPreset;
            _currentPreset = _initialPreset;

            _presets = Customization.GetStaticPresets(car);
            // The default goes last, and SavePreset depends on that order to tell a reset from a
            // save.
            _presets.Add(new KeyValuePair<string, CustomizationComponent.MaterialPreset>("default", _defaultPreset));

            string presetId = Customization.GetCurrentStaticPreset(car.Id);
            // FindIndex returns -1 when the stored preset id matches no key; the check below then
            // falls back to the default entry.
            _presetIndex = _presets.FindIndex(p => p.Key == presetId);

            if (_presetIndex == -1) {
                _presetIndex = _presets.Count - 1;
            }

            // Setting the count makes the list request data per cell through OnPresetData.
            _presetsView.ItemCount = _presets.Count;

            SelectPreset(_presetIndex);
        }

        private void SelectPreset(int index) {
            // Only the cells now on screen are updated here; a cell filled later gets its
            // highlight from OnPresetData comparing against _presetIndex.
            foreach (var item in _presetsView.GetDisplayedItems()) {
                // The cast assumes every displayed item is an OfficialColorView, as the list was
                // built with that type.
                OfficialColorView presetDisplay = item as OfficialColorView;

                if (presetDisplay.index == index) {
                    presetDisplay.Select();
                }
                else {
                    presetDisplay.Deselect();
                }
            }

            _presetIndex = index;
            _currentPreset = _presets[index].Value;

            onColorChanged?.Invoke(_currentPreset);
        }

        /// <summary>
        /// Example: with four static presets the list has five entries, so index 4 resets and
        /// indices 0 to 3 save their key.
        /// </summary>
        private void SavePreset() {
            // Last item is the default preset, which doesn't need to be saved, just business as usual
            if (_presetIndex != _presets.Count - 1) { 
                onSavePreset?.Invoke(_presets[_presetIndex].Key);
            }
            else {
                onResetToDefault?.Invoke();
            }
        }

        private void OnPresetData(object sender, ListViewItemEventArgs e) {
            // ItemIndex indexes _presets directly, so ItemCount must match _presets.Count, as
            // InitColors sets it.
            KeyValuePair<string, CustomizationComponent.MaterialPreset> presetData = _presets[e.ItemIndex];

            OfficialColorView officialColorView = e.DisplayItem as OfficialColorView;
            // The key is shown as the label, so the appended entry reads "default"; only the
            // body's main color is drawn.
            officialColorView?.SetContent(presetData.Value.MainColorBody, presetData.Key, e.ItemIndex, _presetIndex == e.ItemIndex);
        }

        private void OnPresetTap(object sender, ListViewItemEventArgs e) {
            SelectPreset(e.ItemIndex);
        }
    }

    /// <summary>
    /// One grid cell: a highlight frame, a color swatch inset in it, and the centered preset name
    /// on top.
    /// </summary>
    class OfficialColorView : Control {
        public static float width { get; set; }
        public static float height { get; set; }

        /// <summary>
        /// A full-size backdrop, shown only while selected, so it serves as the highlight.
        /// </summary>
        private UserInterface.Controls.BitmapBase _selected;
        private UserInterface.Controls.BitmapBase _color;
        private Ixtarex.Engine.UI.Flash.Text.Textfield _name;

        public int index {
            get;
            private set;
        }

        public OfficialColorView() {
            base.AnchorBounds = new Rectangle(0f, 0f, width, height);

            this._selected = new UserInterface.Controls.BitmapBase(Assets.common.panel_bg, false, 50f, 50f);
            this._selected.Width = width;
            this._selected.Height = height;
            AddChild(_selected);

            this._color = new UserInterface.Controls.BitmapBase(Assets.common.panel_bg, false, 50f, 50f);
            // Shrinking by 8 and offsetting by 4 leaves a 4-unit strip of _selected showing on
            // each side as a frame.
            this._color.Width = width - 8;
            this._color.Height = height - 8;
            this._color.X = 4f;
            this._color.Y = 4f;
            AddChild(_color);

            this._name = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            this._name.Width = width;
            this._name.Height = height;
            this._name.FontSize = 45;
            this._name.FontName = "rajdhani_semibold";
            this._name.TextColor = 0xFFFFFFu;
            this._name.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Squeeze;
            this._name.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            this._name.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            AddChild(this._name);
        }

        public void SetContent(Ixtarex.Engine.Color color, string name, int index, bool selected) {
            // Keeps the data index last given to this cell, so SelectPreset can match cells to
            // entries.
            this.index = index;
            this._selected.Visible = selected;
            // The engine color is turned into a packed ARGB value for the tint, which replaces the
            // base bitmap's look.
            UserInterface.Utilities.Colorize.Tint(_color, color.ToColor32().ToARGB(), 100);
            this._name.Text = name;
        }

        public void Select() {
            _selected.Visible = true;
        }

        public void Deselect() {
            _selected.Visible = false;
        }
    }
}
