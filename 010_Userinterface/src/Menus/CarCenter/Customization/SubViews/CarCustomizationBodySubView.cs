/*
 * Shows the car body customization menu: an orbit camera controller covering the viewport, a
 * footer background and stripe, three menu buttons for official colors, custom colors and
 * liveries, and a back button. Init builds these children when the view is added to the stage.
 * OnPush then takes the CustomizationArgs, gives its orbit camera to the controller and shows only
 * the buttons the car's customisation data allows. Each button pushes a further sub-view onto the
 * view stack with the same CustomizationArgs object, so changes made there are visible here.
 * OnResize re-fits the children after a stage resize, finding the stripe and button container by
 * name.
 */
using System;
using Game.Components.Settings;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Menus.CarCenter.Customization.Components;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    [Aspect(Aspects.DynamicMethodBody)]
    class CarCustomizationBodySubView : CarCustomizationSubView
    {
        /// <summary>
        /// Signature for listeners that take a material preset; ColorChanged forwards presets to
        /// any handler assigned to onColorChanged.
        /// </summary>
        public delegate void OnColorChanged(Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset preset);

        public OnColorChanged onColorChanged;
        
        /// <summary>
        /// Set in OnPush and passed unchanged to every sub-view pushed from here, so those views
        /// share and can modify the same arguments object.
        /// </summary>
        private CustomizationArgs _data;
        private NineSliceSprite _bg;
        
        private CarBodyMenuItem _officialColorBtn;
        private CarBodyMenuItem _customColorBtn;
        private CarBodyMenuItem _liveriesColorBtn;
        private HorizontalLayout _layout;
        
        private FancyButton _backButton;
        private CarBodyMenuItem _trunkCarbonBtn;
        private CarBodyMenuItem _rimsColorBtn;
        
        private OrbitCameraController _orbitCameraController;

        /// <summary>
        /// A null Customisation or OfficialColor makes the lifted comparison false, so the official
        /// colors button is hidden; otherwise it needs at least one entry.
        /// </summary>
        private bool AllowOfficialColor { get => _data.car.Customisation?.OfficialColor?.Length > 0; }
        /// <summary>
        /// Without customisation data, custom body colors are allowed by default.
        /// </summary>
        private bool AllowCustomColor { get => _data.car.Customisation?.CustomBodyColor ?? true; }
        /// <summary>
        /// A null Customisation or StickerPacks, or an empty pack list, hides the liveries button.
        /// </summary>
        private bool AllowLevery { get => _data.car.Customisation?.StickerPacks?.Count > 0; }

        public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);
            
            // The controller is created in Init, which runs on AddedToStage. If the view is pushed
            // before it is on the stage, it pops itself without reading its arguments.
            if (_orbitCameraController == null)
            {
                ViewStack.Pop();
                return;
            }
            
            // args[0] must be a CustomizationArgs; any other value gives null here, and the next
            // line then throws.
            _data = args[0] as CustomizationArgs;
            _orbitCameraController.OrbitCamera = _data.orbitCamera;

            _officialColorBtn.Visible = AllowOfficialColor;
            _customColorBtn.Visible = AllowCustomColor;
            _liveriesColorBtn.Visible = AllowLevery;
            // Runs after all three visibility flags are set, so the buttons are re-laid out in a
            // single pass.
            _layout.UpdateLayout();
        }

        public override void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            base.OnPop(actionArgs);
        }

        public CarCustomizationBodySubView()
        {
            // Init and Destroy are removed in Destroy. After the first removal from the stage, a
            // later re-add does not rebuild the children.
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            // Stage is an outside object that keeps handlers, so OnResize is removed here to stop
            // it firing on a view that is off the stage.
            Stage.StageResized -= OnResize;
            
            AddedToStage -= Init;
            RemovedFromStage -= Destroy;
        }

        private void Init(object sender, EventArgs e)
        {
            var localViewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height);

            // Added first so it sits underneath every later child and takes input over the full
            // viewport area not covered by the footer controls.
            _orbitCameraController = new OrbitCameraController(AnchorBounds.Width, AnchorBounds.Height, GameOptionComponent.OrbitCameraFriction,
                GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
            AddChild(_orbitCameraController);

            // Footer background 280 units tall with 5-unit slice margins on each side, pinned to
            // the bottom edge.
            _bg = new NineSliceSprite("Menus/assets/png/" + car_customization.bg_footer, AnchorBounds.Width, 280, 5, 5, 5, 5);
            _bg.Y = AnchorBounds.Height - _bg.Height;
            AddChild(_bg);
            
            var line = new Sprite();
            line.Graphics.Clear();
            line.Graphics.BeginFill(0x264A);
            // The stripe height is 8% of the view. For a 1080-high view it is 86.4, and the next
            // line puts its top at 1080 − 96.4 = 983.6, which is 10 units above the bottom.
            line.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height * 0.08f);
            line.Graphics.EndFill();
            line.Y = AnchorBounds.Height - (line.Height + 10);
            // OnResize finds the stripe through this name, so the name and the one used there must
            // match.
            line.Name = "stripe";
            
            AddChild(line);
            
            _layout = new HorizontalLayout();
            _layout.VSpacing = 0;
            _layout.HSpacing = 20;
            _layout.HAnchor = HorizontalAnchor.Center;
            _layout.VAnchor = VerticalAnchor.Middle;

            var containerControl = new ContainerControl();
            // The container is 304 tall and spans the full width; the horizontal layout centres
            // the buttons inside it.
            containerControl.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 304);

            _officialColorBtn = new CarBodyMenuItem();
            _officialColorBtn.Name = "OfficialColorButton";
            _officialColorBtn.SetContent(car_customization.menu_officialcolors, "menu.OFFICIAL".LocString(), OnOfficialClicked);
            containerControl.AddChild(_officialColorBtn);

            _customColorBtn = new CarBodyMenuItem();
            _customColorBtn.Name = "CustomColorButton";
            _customColorBtn.SetContent(car_customization.menu_custom_colors, "menu.CUSTOM".LocString(), OnCustomClicked);
            containerControl.AddChild(_customColorBtn);

            _liveriesColorBtn = new CarBodyMenuItem();
            _liveriesColorBtn.Name = "LiveriesColorButton";
            _liveriesColorBtn.SetContent(car_customization.menu_liveries, "menu.LIVERIES".LocString(), OnLiveriesClicked);
            containerControl.AddChild(_liveriesColorBtn);
            
            _layout.Container = containerControl;
            
            // With a height of 304 in a 1080 view, Y is 1080 − 304 − 30 = 746, keeping the buttons
            // 30 units above the bottom. OnResize repeats this formula.
            containerControl.Y = AnchorBounds.Height - containerControl.Height - 30;
            containerControl.Name = "container";
            
            AddChild(containerControl);
            
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 130, 93);
            this.AddChild(container);
            
            // The back button is 130×93 inside a container of the same size at the view's origin,
            // moved down 15 units.
            _backButton = MenuUtils.CreateBitmapButton(130, 93, common.btn_back);
            _backButton.Name = "_backButton";
            _backButton.Y = 15;
            _backButton.TouchTap += OnBackButton;
            container.AddChild(_backButton);

            Stage.StageResized += OnResize;
        }

        private void PushToViewStack(Type type, object param)
        {
            // Pushes only while this view is in the stack, so a tap that arrives after it has been
            // popped opens nothing.
            if (ViewStack.Contains(this))
            {
                ViewStack.Push(type, param);
            }
        }
        
        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            ViewStack.Pop();
        }

        /// <summary>
        /// Recomputes the same geometry as Init from the new viewport. The stripe is redrawn rather
        /// than scaled so that its 8% height follows the new size.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            var localViewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height);

            _orbitCameraController.Width = AnchorBounds.Width;
            _orbitCameraController.Height = AnchorBounds.Height;
            
            _bg.Width = localViewport.Width;
            _bg.Y = AnchorBounds.Height - _bg.Height;

            var line = GetChildByName("stripe") as Sprite;
            var containerControl = GetChildByName("container") as ContainerControl;

            if (line != null)
            {
                line.Graphics.Clear();
                line.Graphics.BeginFill(0x264A);
                line.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height * 0.08f);
                line.Graphics.EndFill();
                line.Y = AnchorBounds.Height - (line.Height + 10);
            }

            if (containerControl != null)
            {
                containerControl.Y = AnchorBounds.Height - containerControl.Height - 30;
            }
        }
        
        private void OnCustomClicked()
        {
            PushToViewStack(typeof(CarCustomizationCustomColorsSubView), _data);
        }

        private void OnLiveriesClicked()
        {
            PushToViewStack(typeof(DecalsCustomSubView), _data);
        }

        private void OnOfficialClicked()
        {
            PushToViewStack(typeof(CarCustomizationOfficialColorsSubView), _data);
        }

        private void OnTrunkClicked()
        {
            // Writes the part type into the shared args before the push; the picker reads it and
            // pops itself for unsupported types.
            _data.carbonPartType = CarCustomization.SpecialCustomization.Trunk;
            PushToViewStack(typeof(CarCustomizationCarbonPickerSubView), _data);
        }

        private void OnRimsClicked()
        {
            // Rims is not one of the carbon picker's parts, so this path opens the parts color
            // view with the same shared args.
            _data.carbonPartType = CarCustomization.SpecialCustomization.Rims;
            PushToViewStack(typeof(CarCustomizationPartsCustomColorsSubView), _data);
        }

        private void ColorChanged(Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset preset)
        {
            // Does nothing when no handler is assigned.
            onColorChanged?.Invoke(preset);
        }
    }
}
