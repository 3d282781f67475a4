/*
 * Lets the player set a custom color for one special car part, rims or calipers, through a color
 * picker in a footer window. OnPush takes the car, customization component, part type and
 * materials from its first argument, then either builds the UI through Init or pops itself at
 * once. Each picker change writes the color into the customization and reapplies the part to the
 * materials. The back and close buttons both save the car's customization and pop the view.
 * Destroy runs on removal from the stage and unsubscribes the handlers that Init attached.
 */
using Game;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Aspects;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.Customization.Components;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    using System.Collections.Generic;

    using Game.Data.Cars;

    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;

    [CatchAll]
    internal class CarCustomizationPartsCustomColorsSubView : CarCustomizationSubView
    {
        private Car                             _car;
        private TopBarWindow                    _window;
        private CarCustomization.SpecialCustomization   _type         = 0;
        /// <summary>
        /// Materials the part is reapplied to after each color change, passed through unchanged
        /// from the push arguments.
        /// </summary>
        private IEnumerable<Component>          _materials;

        public CustomizationComponent       Customization;

        private CarCustomizationColorPicker  _colorPickerComponent;
        /// <summary>
        /// Per-car entry taken from Customization by car id in Init, then reused by UpdateColor and
        /// saved by OnBackButton.
        /// </summary>
        private CustomizationComponent.CarCustomization _carCustomization;
        private CarCustomizationPart        _customPart;


        public CarCustomizationPartsCustomColorsSubView()
        {
            // The handler removes itself in Destroy along with the button and picker handlers.
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, System.EventArgs e)
        {
            RemovedFromStage -= Destroy;

            _window.backButton.TouchTap   -= OnBackButton;
            _window.closeButton.TouchTap  -= OnBackButton;

            _colorPickerComponent.onColorChanged -= UpdateColor;
        }

        void Init()
        {
            Rectangle lb = this.LocalViewport;
            this.AnchorBounds = new Rectangle(0, 0, lb.Width, lb.Height);

            string title = "";
            Color32 staringColor  = new Color32();
            this._carCustomization = this.Customization.CarCustomizations[this._car.Id];
            // Part data is looked up by the name of the special customization type.
            _customPart = CarCustomizationParts.Table.GetByKey(_type.Name()).Data;

            switch (_type)
            {
                case CarCustomization.SpecialCustomization.Rims:
                    title = "menu.RIMS";
                    // A stored color of 0 counts as unset and falls back to the hue at angle 0;
                    // any other value is read as a packed ARGB integer.
                    staringColor = _carCustomization.RimsColor == 0 ? Game.Components.Util.ColorUtils.GetHueFromAngle(0) : Color32.FromARGB((uint)_carCustomization.RimsColor);
                    break;
                case CarCustomization.SpecialCustomization.Calipers:
                    title = "menu.CAPLIPERS";
                    staringColor = _carCustomization.CalipersColor == 0 ? Game.Components.Util.ColorUtils.GetHueFromAngle(0): Color32.FromARGB((uint)_carCustomization.CalipersColor);
                    break;
            }

            this._window = new TopBarWindow(this.AnchorBounds.Width, this.AnchorBounds.Height * 0.32f, title.LocString(),
                TopBarWindow.Style.Footer, 0, true, false, "");

            // Anchors the window to the bottom: with a view height of 1000, the window is 320 high
            // and sits at Y 680.
            _window.Y = this.AnchorBounds.Height - _window.AnchorBounds.Height;

            _window.backButton.TouchTap  += OnBackButton;
            _window.closeButton.TouchTap += OnBackButton;

            this.AddChild(_window);

            this._colorPickerComponent = new CarCustomizationColorPicker(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height, hasFinishes: false);
            _window.content.AddChild(_colorPickerComponent);

            this._colorPickerComponent.SetContent(currentColor: staringColor);

            this._colorPickerComponent.onColorChanged += UpdateColor;
        }
        private void UpdateColor(Color32 color)
        {
            Customization.SetCustomColor(color, _car.Id, _type);
            _carCustomization.ApplySpecialCustomization(_customPart, _materials);
        }


        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            Customization.SaveSpecialCustomization(_car.Id, _carCustomization);
            this.ViewStack.Pop();
        }

        public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);

            CustomizationArgs arg   = args[0] as CustomizationArgs;

            this._car               = arg.car;
            this.Customization = arg.customization;

            _type                   = arg.carbonPartType;
            _materials              = arg.materials;
            // HasFlag passes when every bit of _type lies within Rims or Calipers, so a value
            // holding both, or a zero value, also reaches Init, where the switch leaves the title
            // empty and the starting color at its default.
            if ((CarCustomization.SpecialCustomization.Rims | CarCustomization.SpecialCustomization.Calipers).HasFlag(_type))
                this.Init();
            else
                ViewStack.Pop();
        }

        public override void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            base.OnPop(actionArgs);
        }
    }
}
