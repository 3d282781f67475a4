using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using Game.Data.Cars;
using UserInterface.Menus.CarCenter.Customization.Components;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    [FastAccess]
    internal class CarCustomizationCustomColorsSubView : CarCustomizationSubView
    {
        #region Fields
        //Car to be colored
        private Car _car = null;
        //Customization component
        public CustomizationComponent Customization = null;
        //Last color selected
        private CustomizationComponent.MaterialPreset _initialColor = null;
        //Default color (baked on the material) set by gameplay
        private CustomizationComponent.MaterialPreset _defaultColor = null;
        //Current Color Shown (and saved)
        [TEMPLATE(namingPriority="0111")]
        private CustomizationComponent.MaterialPreset _currentColor = null;
        //CustomPreset created from color component
        private CustomizationComponent.CustomMaterialPreset _currentCustomColor = null;
        //Event defining that the color has changed to other gameobjects
        public delegate void OnColorChanged(CustomizationComponent.MaterialPreset preset);
        public OnColorChanged onColorChanged;
        #endregion

        #region Protected
        /// <summary>
        /// This method is called when a view is transitioning onto the screen, after OnBeforePush.
        /// </summary>
        /// <param name="actionArgs">The event argument class that also encodes time left until the end of the transition.</param>
        /// <param name="args">Additional args. If your view needs external data this is the place to send it</param>
        public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);

            //resources are no longer loaded
            if (_cameraController == null)
            {
                // Popping runs OnPop, and there SaveColor is skipped while _currentCustomColor or
                // _car is still null, so nothing is saved.
                ViewStack.Pop();
                return;
            }

            //Load params send
            var customizationArgs = (args[0] as CustomizationArgs);
            _car = customizationArgs.car;
            Customization = customizationArgs.customization;

            _defaultColor = customizationArgs.defaultPreset;
            _initialColor = customizationArgs.currentPreset; // PRESET TO ADD TO THE CUSTOM

            // Initialize all
            _currentColor = new CustomizationComponent.MaterialPreset(_initialColor); // Default value

            _cameraController.OrbitCamera = customizationArgs.orbitCamera;
            _cameraController.Enabled = true;

            //Init color properties
            InitColors();
        }

        public override void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            // The save happens on every pop, including the back and close buttons, whenever a
            // custom preset exists. Leaving the screen always commits the current pick.
            base.OnPop(actionArgs);
            //Save the current custom color
            if (_currentCustomColor != null && _car != null)
            {
                SaveColor();
            }
        }
        #endregion

        #region DisplayObject Methods
        public CarCustomizationCustomColorsSubView()
        {
            // Init and Destroy are both tied to stage events, so a view that is added to the stage
            // more than once builds a new window, picker and camera each time.
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }
        /// <summary>
        /// Called when the car menu sub_view is removed from the stage
        /// </summary>
        private void Destroy(object sender, System.EventArgs e)
        {
            Stage.StageResized -= OnResize;
            // Unhooking Init and Destroy means the handlers above run only once for this instance.
            // Adding it to the stage again will not rebuild the children.
            AddedToStage -= Init;
            RemovedFromStage -= Destroy;
            _window.backButton.TouchTap -= OnBackButton;
            _window.closeButton.TouchTap -= OnBackButton;
            _colorPickerComponent.onColorChanged -= UpdateColor;
            _colorPickerComponent.onShaderChanged -= UpdateShader;
        }

        /// <summary>
        /// Called when the car menu sub_view created the first time
        /// </summary>
        private void Init(object sender, System.EventArgs e)
        {
            // Anchor X, Y scale
            Rectangle viewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // The camera covers the whole viewport so orbit drags work anywhere above the footer
            // window.
            _cameraController = new OrbitCameraController(AnchorBounds.Width, AnchorBounds.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
            AddChild(_cameraController);
            
            _window = new TopBarWindow(AnchorBounds.Width, 355, "menu.CUSTOM_COLORS".LocString(), TopBarWindow.Style.Footer, 0, true);
            // The footer window is pinned to the bottom edge. For example, a 720-high viewport
            // with a 355-high window gives Y = 365.
            _window.Y = AnchorBounds.Height - _window.AnchorBounds.Height;
            _window.backButton.TouchTap += OnBackButton;
            _window.closeButton.TouchTap += OnBackButton;
            _window.backButton.Name = "CustomColorBackButton";
            _window.closeButton.Name = "CustomColorCloseButton";
            AddChild(_window);

            // Safe Area handling
            Ixtarex.Engine.PlatformInfo.SafeAreaInsets safeArea = Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets();
            _window.backButton.X = safeArea.Left;
            // The title sits 10 units after the back button. With a left inset of 44 and a back
            // button 80 wide, the title X is 134.
            _window.topBar.GetChildByName("title").X = _window.backButton.X + _window.backButton.Width + 10; // Adjust title after back button positioning
            // The close button stays inside the right inset. For example, a 1280-wide window, a
            // 90-wide button and a right inset of 44 give X = 1146.
            _window.closeButton.X = _window.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width - safeArea.Right;

            // Adjust background elements if needed
            _window.topBar.GetChildByName("topBarBg").Width = _window.topBar.AnchorBounds.Width + safeArea.Right;

            _colorPickerComponent = new CarCustomizationColorPicker(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height, true, true);
            _window.content.AddChild(_colorPickerComponent);

            _colorPickerComponent.onColorChanged += UpdateColor;
            _colorPickerComponent.onShaderChanged += UpdateShader;
            
            // This is subscribed last, so OnResize can never run before the window, the picker and
            // the camera exist.
            Stage.StageResized += OnResize;
        }

        /// <summary>
        /// The safe-area layout here has to match Init. Change both together.
        /// </summary>
        private void OnResize(object sender, System.EventArgs e)
        {
            Rectangle viewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

            _cameraController.Width = AnchorBounds.Width;
            _cameraController.Height = AnchorBounds.Height;
             
            // Update main components
            _window.WindowWidth = AnchorBounds.Width;
            _window.Y = AnchorBounds.Height - _window.AnchorBounds.Height;
            _colorPickerComponent.Width = _window.content.AnchorBounds.Width;
            _colorPickerComponent.Height = _window.content.AnchorBounds.Height;

            // Safe Area handling
            Ixtarex.Engine.PlatformInfo.SafeAreaInsets safeArea = Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets();
            _window.backButton.X = safeArea.Left;
            _window.topBar.GetChildByName("title").X = _window.backButton.X + _window.backButton.Width + 10; // Adjust title after back button positioning
            _window.closeButton.X = _window.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width - safeArea.Right;

            // Adjust background elements if needed
            _window.topBar.GetChildByName("topBarBg").Width = _window.topBar.AnchorBounds.Width + safeArea.Right;
        }

        /// <summary>
        /// Fetch current color and preset
        /// </summary>
        private void InitColors()
        {
            Color32 defaultColor = _initialColor.MainColorBody.ToColor32();
            //Current pre-color
            _currentCustomColor = Customization.GetCurrentCustomPreset(_car.Id);
            if (_currentCustomColor == null)
            {
                _currentCustomColor = Customization.NewCustomPreset();
            }
            // An existing saved custom preset still gets its main colour overwritten with the
            // colour the view opened with, so the picker starts from what the car currently shows.
            _currentCustomColor.MainColor = Color32ToHex(defaultColor);
            _currentCustomColor.BasePreset = Customization.GetCurrentBaseStaticPreset(_car);

            // This builds a fresh copy of the initial preset, so the edits made by UpdatePreset go
            // to this copy and not to the preset passed in through the args.
            _currentColor = new CustomizationComponent.MaterialPreset(_initialColor);
            // This has to run before UpdateColor, because UpdateColor sends _currentColor to
            // listeners and the shader must already be applied to it.
            CustomizationComponent.UpdatePreset(_currentCustomColor, _currentColor);
            // Seed the picker with the same colour and shader just written into the custom preset,
            // so the picker, the preset and the preview start out in agreement.
            _colorPickerComponent.SetContent(defaultColor, _currentCustomColor.Shader);
            // Listeners get the starting preset right away, before any picker event has fired.
            UpdateColor(defaultColor);
        }

        /// <summary>
        /// Convert from Color to Hex
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private string ColorToHex(Color color)
        {
            return color.ToColor32().ToString();
        }

        /// <summary>
        /// Convert from Color32 to Hex
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private string Color32ToHex(Color32 color)
        {
            return color.ToString();
        }

        /// <summary>
        /// Called when color pick change
        /// </summary>
        /// <param name="color"></param>
        private void UpdateColor(Color32 color)
        {
            _currentCustomColor.MainColor = color.ToString();
            CustomizationComponent.UpdatePreset(_currentCustomColor, _currentColor);
            onColorChanged?.Invoke(_currentColor);
        }

        /// <summary>
        /// Called when shader change
        /// </summary>
        /// <param name="shaderTypeIndex"></param>
        private void UpdateShader(int shaderTypeIndex)
        {
            // The int coming from the picker is cast straight to ShaderType, so picker indices
            // must follow the enum order.
            _currentCustomColor.Shader = (CustomizationComponent.ShaderType)shaderTypeIndex;
            CustomizationComponent.UpdatePreset(_currentCustomColor, _currentColor);
            onColorChanged?.Invoke(_currentColor);
        }

        /// <summary>
        /// Called when clicked on back button
        /// </summary>
        /// <param name="sender"></param>
        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            ViewStack.Pop();
        }

        /// <summary>
        /// Saves the current custom color for the car
        /// </summary>
        private void SaveColor()
        {
            // The preset is stored per car id, which is the same key GetCurrentCustomPreset reads
            // from in InitColors.
            Customization.SaveCustomPreset(_currentCustomColor, _car.Id);
        }
        #endregion

        #region Controlled by TEMPLATE

        #endregion

        #region Fields controlled by the template preprocessor
        private TopBarWindow _window;
        private CarCustomizationColorPicker _colorPickerComponent;
        private OrbitCameraController _cameraController;
        #endregion
    }
}
