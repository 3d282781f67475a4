/*
 * Lets the player switch one body part (hood, trunk, front bumper or back bumper) between standard
 * and carbon fiber. OnPush copies the car, customization component, part type and materials out of
 * the CustomizationArgs and pops the view for any other part type. Otherwise it calls Init, which
 * builds a footer window holding a two-button radio box preselected from the stored state. Each
 * selection change writes the new state and reapplies the part to the materials as a preview. The
 * back and close buttons both save the car's special customization and then pop the view.
 */
using System;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Menus.CarCenter.Customization.Components;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Widgets.FlatGrey;
using static Game.Data.Cars.CarCustomization;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    [Aspect(Aspects.DynamicMethodBody)]
    class CarCustomizationCarbonPickerSubView : CarCustomizationSubView
    {
        /// <summary>
        /// Replaced in OnPush by the carbonPartType in the args; Init and the handlers use it as
        /// the part being edited.
        /// </summary>
        private SpecialCustomization _type = default(SpecialCustomization);

        private Car _car;
        
        private TopBarWindow _window;
        private CarCustomizationHorizontalRadioBox _radioBox;
        
        /// <summary>
        /// The materials the part is reapplied to when the selection changes.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Component> _materials;
        
        public CustomizationComponent Customization;

        private CustomizationComponent.CarCustomization _carCustomization;

        private CarCustomizationPart _customPart;
        
        public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);
            
            var customizationArgs = args[0] as CustomizationArgs;
            _car = customizationArgs.car;
            Customization = customizationArgs.customization;
            _type = customizationArgs.carbonPartType;
            _materials = customizationArgs.materials;

            // HasFlag is true only when every bit set in _type is also in this mask, so Rims, for
            // example, fails the check and the view pops without building any UI.
            var carbonParts = SpecialCustomization.Hood | SpecialCustomization.Trunk | SpecialCustomization.FrontBumper | SpecialCustomization.BackBumper;
            if (!carbonParts.HasFlag(_type))
            {
                ViewStack.Pop();
                return;
            }

            Init();
        }

        public override void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            base.OnPop(actionArgs);
        }

        public CarCustomizationCarbonPickerSubView()
        {
            // Destroy is also hooked to the window and radio box events, which exist only if Init
            // ran, hence the null checks there.
            RemovedFromStage += Destroy;
        }
        
        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            
            if (_window != null)
            {
                _window.backButton.TouchTap -= OnBackButton;
                _window.closeButton.TouchTap -= OnBackButton;
            }
            if (_radioBox != null)
                _radioBox.onSelectedChanged -= OnCarbonOptionChanged;
        }

        private void Init()
        {
            var localViewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height);

            var name = "";
            var isCarbon = false;

            // Looks up this car's customization by car id and keeps it so that the change handler
            // and the back button work on the same object.
            _carCustomization = Customization.CarCustomizations[_car.Id];
            // The part definition is fetched from the parts table using the part type's name as
            // the key.
            _customPart = CarCustomizationParts.Table.GetByKey(_type.Name()).Data;

            // Picks the localisation key for the window title and the current carbon state of the
            // chosen part.
            switch (_type)
            {
                case SpecialCustomization.Trunk:
                    name = "menu.TRUNK";
                    isCarbon = _carCustomization.HasCarbonFiberTrunk;
                    break;
                case SpecialCustomization.Hood:
                    name = "menu.HOOD";
                    isCarbon = _carCustomization.HasCarbonFiberHood;
                    break;
                case SpecialCustomization.FrontBumper:
                    name = "menu.FRONT_BUMPER";
                    isCarbon = _carCustomization.HasCarbonFiberFrontBumper;
                    break;
                case SpecialCustomization.BackBumper:
                    name = "menu.BACK_BUMPER";
                    isCarbon = _carCustomization.HasCarbonFiberBackBumper;
                    break;
            }
            
            // The footer window is 32% of the view height and pinned to the bottom.
            _window = new TopBarWindow(AnchorBounds.Width, AnchorBounds.Height * 0.32f, name.LocString(), Widgets.FlatGrey.TopBarWindow.Style.Footer);
            _window.Y = AnchorBounds.Height - _window.AnchorBounds.Height;
            
            _window.backButton.TouchTap += OnBackButton;
            _window.closeButton.TouchTap += OnBackButton;
            
            AddChild(_window);

            // The radio box fills the content width and 65% of its height. Button order matters:
            // index 0 is Standard and index 1 is Carbon.
            _radioBox = new CarCustomizationHorizontalRadioBox(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height * 0.65f);
            _radioBox.AddBtn("menu.STANDARD".LocString());
            _radioBox.AddBtn("menu.CARBON".LocString());
            
            _window.content.AddChild(_radioBox);

            // Subscribed before the preselection below, so if SelectBtn raises onSelectedChanged,
            // the stored state is written back and the part is reapplied once.
            _radioBox.onSelectedChanged += OnCarbonOptionChanged;

            // For example, a car with HasCarbonFiberHood true opened for the hood gets index 1, so
            // Carbon starts selected.
            var index = isCarbon ? 1 : 0;
            _radioBox.SelectBtn(index);
        }

        private void OnCarbonOptionChanged(int index)
        {
            // Only index 1 (Carbon) enables carbon fiber; any other index turns it off.
            var value = index == 1;
            Customization.SetCarbonFiberState(_car.Id, _type, value);
            
            // Reapplies the part so the preview shows the new state straight away; saving happens
            // only through the back or close button.
            _carCustomization.ApplySpecialCustomization(_customPart, _materials);
        }

        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            // Saves before popping, so the selection in place when the view closes is kept.
            Customization.SaveSpecialCustomization(_car.Id, _carCustomization);
            
            ViewStack.Pop();
        }
    }
}
