/*
 * Lets the player choose between a touch control scheme and a keyboard/mouse scheme, then store
 * that choice in the saved GreaseSettingsComponent settings. The screen has two clickable halves,
 * a title, a separator and a confirm button. The constructor fetches the settings component before
 * building the layout, because the layout reads the saved choice to preselect a side. The two
 * select handlers swap each side between its plain and glow image and record the pending choice.
 * They enable confirm only when the pending choice differs from the saved one. Confirm writes and
 * saves the choice, then disables the button again.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Settings;
using Game.Utils;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Setting.Tabs
{
    [Ixtarex.Aspects.Fast]
    internal class UWPControlSchemeTab : MenuBase
    {
        private RootManager _root;
        private TopBarWindow _windows;

        private ContainerControl _container;

        private NineSliceSprite _bottomBg;
        private TextBase _title;
        private Sprite _separator;

        private FancyButton _btnConfirm;

        //left panel => control scheme selection - touch
        private ContainerControl _leftContainer;
        private BitmapBase _imageTouchControl;
        private BitmapBase _imageTouchControlSelected;
        private TextBase _labelTouchControl;

        //right panel => control scheme selection - keyboard/mouse
        private ContainerControl _rightContainer;
        private BitmapBase _imageKeyboardMouseControl;
        private BitmapBase _imageKeyboardMouseControlSelected;
        private TextBase _labelKeyboardMouseControl;

        /// <summary>
        /// Holds the persisted choice in SavedSettings, which the select handlers compare the
        /// pending choice against and which Confirm overwrites.
        /// </summary>
        private GreaseSettingsComponent _greaseSettings;
        /// <summary>
        /// Pending choice set by the select handlers; it only reaches SavedSettings when Confirm
        /// runs.
        /// </summary>
        private bool _useMouseKeyboardControl { get; set; }

        public UWPControlSchemeTab(RootManager root, TopBarWindow windows)
        {
            _root = root;
            _windows = windows;
            // Must come before CreateLayout, which reads SavedSettings.UseMouseKeyboardControl at
            // its end.
            _greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            CreateLayout();
        }

        private void CreateLayout()
        {
            _container = new ContainerControl();
            // All later positions and panel widths derive from this size, copied from the window's
            // anchor bounds.
            _container.AnchorBounds = new Rectangle(0, 0, _windows.AnchorBounds.Width, _windows.AnchorBounds.Height);
            _container.VAnchor = VerticalAnchor.CENTER;
            _container.HAnchor = HorizontalAnchor.CENTER;
            _container.MouseEnabled = false;
            AddChild(_container);

            _bottomBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg_round, _container.AnchorBounds.Width, 170, 0, 0, 0, 0);
            _container.AddChild(_bottomBg);
            _bottomBg.Tint(0x041C2B, 100);
            // Puts the bottom panel's lower edge 50 pixels below the container's bounds. For
            // example, with the 170 height passed above and a container height of 1080, Y is 960.
            _bottomBg.Y = _container.AnchorBounds.Height - _bottomBg.Height + 50;

            _title = new TextBase()
            {
                Name = "_labelTitle",
                FontSize = 50,
                Height = 90,
                Width = _container.AnchorBounds.Width,
                FontName = "rajdhani_semibold",
                TextColor = UInt32.Parse("E0FFFF", System.Globalization.NumberStyles.HexNumber),
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
            };
            _title.Text = "settings.CONTROL_SCHEME_SELECTION_TITLE".LocString();
            _container.AddChild(_title);

            // A 7-wide, 400-tall bar; its position is set in AlignAssets.
            _separator = Draw.DrawRectangle(new Rectangle(0, 0, 7, 400), 0x00fcff);
            _container.AddChild(_separator);

            //left panel
            _leftContainer = new ContainerControl();
            // Each half gets half the container width; the right half is shifted by that same half
            // width, so the two tile the container side by side.
            _leftContainer.AnchorBounds = new Rectangle(0, 0, _container.AnchorBounds.Width * 0.5f, _container.AnchorBounds.Height);
            _container.AddChild(_leftContainer);
            // Tapping anywhere in the left half selects touch. The handlers are also called
            // directly with null event args, so they must not read touchEvent.
            _leftContainer.TouchTap += SelectTouchControl;

            CreateLeftPanel();

            //right panel
            _rightContainer = new ContainerControl();
            _rightContainer.AnchorBounds = new Rectangle(0, 0, _container.AnchorBounds.Width * 0.5f, _container.AnchorBounds.Height);
            _container.AddChild(_rightContainer);
            _rightContainer.X = _container.AnchorBounds.Width * 0.5f;
            _rightContainer.TouchTap += SelectKeyboardMouseControl;

            CreateRightPanel();

            _btnConfirm = MenuUtils.CreateNineSliceButton(350, 100,
                "Menus/assets/png/" + Assets.common.btn_generique_green,
                "menu.CONFIRM".LocString(),
                40, 0x3A3532, TextFormatAlign.CENTER, null, 0f, 0f, 20);
            _btnConfirm.onClick += Confirm;
            _container.AddChild(_btnConfirm);

            // Runs only after both panels exist, because it reads the images' widths and heights
            // and the containers' positions.
            AlignAssets();

            // Both glow images start hidden, so the chosen handler's guard passes. Because the
            // pending choice then equals the saved one, that handler leaves confirm disabled.
            if (_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                SelectKeyboardMouseControl(this, null);
            }
            else
            {
                SelectTouchControl(this, null);
            }
        }

        private void CreateLeftPanel()
        {
            _imageTouchControl = new BitmapBase();
            _imageTouchControl.Img = Assets.uwp_control_scheme.touch;
            _leftContainer.AddChild(_imageTouchControl);

            _imageTouchControlSelected = new BitmapBase();
            _imageTouchControlSelected.Img = Assets.uwp_control_scheme.touch_glow;
            // The glow image's visibility doubles as the selected flag that the select handlers
            // test.
            _imageTouchControlSelected.Visible = false;
            _leftContainer.AddChild(_imageTouchControlSelected);

            _labelTouchControl = new TextBase()
            {
                Name = "_labelTouchControl",
                FontSize = 50,
                Width = _leftContainer.AnchorBounds.Width,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = UInt32.Parse("FFFF", System.Globalization.NumberStyles.HexNumber),
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
            };
            _leftContainer.AddChild(_labelTouchControl);
            _labelTouchControl.Text = "menu.CONTROL_SCHEME_TOUCH_LABEL".LocString();
        }

        private void CreateRightPanel()
        {
            _imageKeyboardMouseControl = new BitmapBase();
            _imageKeyboardMouseControl.Img = Assets.uwp_control_scheme.keyboard;
            _rightContainer.AddChild(_imageKeyboardMouseControl);

            _imageKeyboardMouseControlSelected = new BitmapBase();
            _imageKeyboardMouseControlSelected.Img = Assets.uwp_control_scheme.keyboard_glow;
            _imageKeyboardMouseControlSelected.Visible = false;
            _rightContainer.AddChild(_imageKeyboardMouseControlSelected);

            _labelKeyboardMouseControl = new TextBase()
            {
                Name = "_labelKeyboardMouseControl",
                FontSize = 50,
                Width = _rightContainer.AnchorBounds.Width,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = UInt32.Parse("FFFF", System.Globalization.NumberStyles.HexNumber),
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
            };
            _rightContainer.AddChild(_labelKeyboardMouseControl);
            _labelKeyboardMouseControl.Text = "menu.CONTROL_SCHEME_KEYBOARD_MOUSE_LABEL".LocString();
        }

        private void AlignAssets()
        {
            _title.Y = 190;
            // Centres the separator on the border between the halves: with a 1920 width the left
            // half is 960 wide, so X = 960 - 3.5 = 956.5.
            _separator.X = _leftContainer.X + _leftContainer.AnchorBounds.Width - _separator.Width * 0.5f;
            // Vertical chain: title at 190, separator at 330, images at 380 and labels at 630.
            _separator.Y = _title.Y + 140;

            _imageTouchControl.X = _leftContainer.AnchorBounds.Width * 0.5f - _imageTouchControl.Width * 0.5f;
            _imageTouchControl.Y = _separator.Y + 50;
            // Centres the glow image on the plain one, so a larger glow spreads evenly around it:
            // a 200-wide plain image at X 100 with a 240-wide glow gives X 80.
            _imageTouchControlSelected.X = _imageTouchControl.X + _imageTouchControl.Width * 0.5f - _imageTouchControlSelected.Width * 0.5f;
            _imageTouchControlSelected.Y = _imageTouchControl.Y + _imageTouchControl.Height * 0.5f - _imageTouchControlSelected.Height * 0.5f;
            _labelTouchControl.Y = _imageTouchControl.Y + 250;

            _imageKeyboardMouseControl.X = _rightContainer.AnchorBounds.Width * 0.5f - _imageKeyboardMouseControl.Width * 0.5f;
            // The right panel reuses the left panel's vertical positions so both sides line up.
            _imageKeyboardMouseControl.Y = _imageTouchControl.Y;
            _imageKeyboardMouseControlSelected.X = _imageKeyboardMouseControl.X + _imageKeyboardMouseControl.Width * 0.5f - _imageKeyboardMouseControlSelected.Width * 0.5f;
            _imageKeyboardMouseControlSelected.Y = _imageKeyboardMouseControl.Y + _imageKeyboardMouseControl.Height * 0.5f - _imageKeyboardMouseControlSelected.Height * 0.5f;
            _labelKeyboardMouseControl.Y = _labelTouchControl.Y;

            // Centres the confirm button inside the bottom panel on both axes.
            _btnConfirm.X = _bottomBg.X + _bottomBg.Width * 0.5f - _btnConfirm.Width * 0.5f;
            _btnConfirm.Y = _bottomBg.Y + _bottomBg.Height * 0.5f - _btnConfirm.Height * 0.5f;
        }

        /// <summary>
        /// The disabled state both greys the button and turns off interaction. Enabling clears
        /// every colour transform and filter on the button, not only those added here.
        /// </summary>
        private void SetConfirmButtonStatus(bool enabled)
        {
            if (enabled)
            {
                _btnConfirm.ClearColorTransform();
                _btnConfirm.ClearFilters();
                _btnConfirm.interactable = true;
            }
            else
            {
                _btnConfirm.Desaturate();
                _btnConfirm.Tint(0x000000, 20);
                _btnConfirm.interactable = false;
            }
        }

        private void SelectTouchControl(object sender, TouchEventArgs touchEvent)
        {
            // Tapping the side that is already selected does nothing, so the confirm state is not
            // recomputed.
            if (!_imageTouchControlSelected.Visible)
            {
                _labelTouchControl.Filters = TextColors.BlueShadow;
                _labelKeyboardMouseControl.Filters = TextColors.None;

                _imageTouchControl.Visible = false;
                _imageTouchControlSelected.Visible = true;

                _imageKeyboardMouseControl.Visible = true;
                _imageKeyboardMouseControlSelected.Visible = false;

                _useMouseKeyboardControl = false;
                // Enables confirm only when the saved scheme is keyboard/mouse, which is when the
                // pending touch choice would change something.
                SetConfirmButtonStatus(_greaseSettings.SavedSettings.UseMouseKeyboardControl);
            }
        }

        private void SelectKeyboardMouseControl(object sender, TouchEventArgs touchEvent)
        {
            // Mirrors SelectTouchControl for the right half; repeat taps on the selected side are
            // ignored.
            if (!_imageKeyboardMouseControlSelected.Visible)
            {
                _labelKeyboardMouseControl.Filters = TextColors.BlueShadow;
                _labelTouchControl.Filters = TextColors.None;

                _imageKeyboardMouseControl.Visible = false;
                _imageKeyboardMouseControlSelected.Visible = true;

                _imageTouchControl.Visible = true;
                _imageTouchControlSelected.Visible = false;

                _useMouseKeyboardControl = true;
                // Enables confirm only when the saved scheme is touch, which is when the pending
                // keyboard/mouse choice differs from it.
                SetConfirmButtonStatus(!_greaseSettings.SavedSettings.UseMouseKeyboardControl);
            }
        }

        private void Confirm()
        {
            // Stores the pending choice and writes the settings out, so it survives beyond this
            // screen.
            _greaseSettings.SavedSettings.UseMouseKeyboardControl = _useMouseKeyboardControl;
            _greaseSettings.SaveToFile();
            // After saving, the pending and saved choices match, so the button goes back to the
            // disabled state the select handlers would give it.
            SetConfirmButtonStatus(false);
        }
    }
}
