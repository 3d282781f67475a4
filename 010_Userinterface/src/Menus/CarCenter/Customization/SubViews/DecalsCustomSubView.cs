/*
 * Lets the player place, edit, reorder and delete decals projected onto a car inside the car
 * customization view stack. OnPush reads a CustomizationArgs from args[0], copies the car's saved
 * custom livery set into _currentCustomLiveries, fills the layer and library lists, and draws
 * every decal. OnFocusIn puts the projector in edit mode and attaches a mesh collider that all
 * raycasts use; OnFocusOut removes the collider and returns the projector to render-only. Touch
 * handlers only set _mode and screen positions, and Advance, run each frame, acts on them by
 * raycasting against the car and moving the projector and gizmo. Confirm, Delete, delete-all and
 * swap rewrite the list, save it through the customization component and end with Cancel, which
 * clears all editing state.
 */
namespace UserInterface.Menus.CarCenter.Customization.SubViews {
    using Game.Components.Gameplay;
    using Game.Components.PlayerProfile;
    using Game.Data.Cars;
    using Game.Extensions;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Events;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;
    using Game.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using UserInterface.Controls;
    using UserInterface.Menus.CarCenter.Customization.Components;
    using UserInterface.Menus.CarCenter.Utils;
    using UserInterface.Prompts;
    using UserInterface.Utilities;
    using UserInterface.Widgets;
    using UserInterface.Widgets.FlatGrey;

    /// <summary>
    /// Displays widgets to add, modify or remove decals on a car.
    /// </summary>
    public class DecalsCustomSubView : CarCustomizationSubView {
        /// <summary>
        /// Selects the per-frame work in Advance: Default does nothing, Idle pins the gizmo to the
        /// last hit, Move drags the decal, Transform scales and rolls it, and View keeps the decal
        /// on the last hit while the camera orbits.
        /// </summary>
        private Mode _mode = Mode.Default;
        private CustomizationComponent _customization;
        private OrbitCameraController _orbitCameraController;
        private GameObject _rootObj;
        private GameObject _colliderObj;
        private DecalProjector _projector;
        /// <summary>
        /// Sum of the projector-to-hit distance and the hit-to-orbit-target distance, fixed when
        /// editing starts; MoveProjector subtracts the current hit's distance to the target from it
        /// to decide how far back from the surface the projector sits.
        /// </summary>
        private float _projectorDistance;
        private GameObject _carColliderObj;
        /// <summary>
        /// Exists only between OnFocusIn and OnFocusOut (or removal from the stage); every
        /// RaycastCarCollider call dereferences it.
        /// </summary>
        private LegacyMeshColliderComponent _carCollider;
        /// <summary>
        /// Last raycast result that hit the car; it anchors the gizmo, the projector and the camera
        /// look-at offset. Move replaces it only on a successful hit.
        /// </summary>
        private CollisionResult _lastHit;
        /// <summary>
        /// Working copy of the decal layers, indexed by LiveryView.layerIndex; it reaches the
        /// profile only through SaveLiveries.
        /// </summary>
        private List<CustomizationComponent.Livery> _currentCustomLiveries;
        /// <summary>
        /// Null when nothing is being edited. A layerIndex of -1 means a new decal from the
        /// library; any other value is the index of an existing layer in _currentCustomLiveries.
        /// </summary>
        private LiveryView _currentLivery;
        private RectangleSprite _liveriesPanelMask;
        private TogglePanel _liveriesPanel;
        private LiveryLibView _liveryLib;
        private LiveryLayersView _liveryLayers;
        private OrbitCameraBehavior _orbitCamera;
        private Car _car;
        private ImageSprite _outOfMeshSprite;
        private ProjectorGizmo _gizmo;
        private CustomLiveryTopPanel _topPanel;
        private Vector2 _screenPos;
        /// <summary>
        /// Screen position at the last successful Move; it stays put while the finger is off the
        /// car, so the drag delta keeps growing from the last valid point.
        /// </summary>
        private Vector2 _lastScreenPos;
        private float _startScale;
        /// <summary>
        /// Offset between the touch-down point and the gizmo ring's rightmost point, used by
        /// Transform so that scale and rotation start from zero change.
        /// </summary>
        private Vector2 _scaleOffset;
        private Angle _startAngle;
        private CustomizationArgs _data;
        private FancyButton _backButton;
        private RectangleSprite _layersPanelMask;
        private TogglePanel _layersPanel;
        private TogglePanel _footerPanel;
        private TopBarWindow _footerWindow;
        private CarCustomizationColorPicker _colorPicker;
        private const float _topMargin = 120.0f;
        private const float _windowTopBarHeight = 80.0f;
        private const float _outOfMeshSize = 300.0f;
        private const float _liveryLibHeight = 140.0f;
        private const float _liveryLibWidth = 450.0f;
        private const float _gizmoSize = 600f;
        /// <summary>
        /// Magnification bounds for the projector: new decals start at the start value, and
        /// Transform clamps between the min and max values.
        /// </summary>
        private const float _startProjectorSize = .5f;
        private const float _minProjectorSize = .1f;
        private const float _maxProjectorSize = 1.5f;
        private const float _buttonWidth = 130f;
        private const float _buttonHeight = 93f;
        private enum Mode {
            Default,
            Idle,
            Move,
            Transform,
            View
        }
        /// <summary>
        /// Layout is built only once the view is on the stage, because Init needs LocalViewport and
        /// Stage.
        /// </summary>
        public DecalsCustomSubView() {
            AddedToStage += Init;
        }
        public override void OnFocusIn(ViewsStackActionArgs<CarCustomizationSubView> actionArgs) {
            base.OnFocusIn(actionArgs);
            NeedsAdvance = true;
            // Edit mode is required for the live preview that EnableLiveEditing and
            // GenerateFromLiveRender work with.
            _projector.StartProjector(DecalProjector.ProjectorMode.Edit, DecalProjector.Resolution.R512);
            // The collider is reused if already present and otherwise added; OnFocusOut removes it
            // again, so it only exists while this view has focus.
            _carCollider = _carColliderObj?.GetComponent<LegacyMeshColliderComponent>();
            if(_carCollider == null) {
                _carCollider = _carColliderObj?.AddComponent<LegacyMeshColliderComponent>(true);
            }
            _carCollider.AllowDisabledMeshCollision = true;
            _gizmo.Visible = false;
            _footerPanel.Visible = false;
            _footerPanel.Close();
            _outOfMeshSprite.Visible = false;
            _topPanel.CutoutToggle.isOn = false;
            _topPanel.MirrorToggle.isOn = false;
            _topPanel.SeeThroughToggle.isOn = false;
            _mode = Mode.Default;
            // A fresh session places the projector at the camera, facing the camera's yaw and
            // pitch with zero roll and the start size.
            _orbitCamera.GameObject.WorldRotation.ToYawPitch(out var initialYaw, out var initialPitch);
            _projector.SetTransform(_orbitCamera.GameObject.WorldPosition, initialYaw, initialPitch, Angle.Zero, _startProjectorSize);
            _currentLivery = null;
            _liveryLayers.Show();
            _colorPicker.Color = Color32.Green;
            _liveryLib.DeselectAll();
            _liveryLayers.DeselectAll();
            // false is passed here and true in OnFocusOut, so the home button is toggled off for
            // as long as the decal editor has focus.
            OnToggleHomeButton?.Invoke(false);
        }

        public override void OnFocusOut(ViewsStackActionArgs<CarCustomizationSubView> actionArgs) {
            base.OnFocusOut(actionArgs);
            // Removing the collider makes _carCollider unusable, so it is cleared on the next
            // line.
            if(_carColliderObj?.GetComponent<LegacyMeshColliderComponent>() != null) {
                _carColliderObj.RemoveComponent<LegacyMeshColliderComponent>();
            }
            _carCollider = null;
            _gizmo.Visible = false;
            _footerPanel.Visible = false;
            _footerPanel.Close();
            NeedsAdvance = false;
            _liveryLayers.Hide();
            // Touch handlers disable the orbit controller during Move and Transform; it is turned
            // back on so other views can orbit the camera.
            _orbitCameraController.Enabled = true;
            // Without a projector, or with a disposed one, the render-only redraw is skipped.
            // Otherwise every saved decal is drawn, which also drops any preview that was not
            // confirmed.
            if(_projector != null && !_projector.GameObject.IsDisposed()) {
                _projector?.StartProjector(DecalProjector.ProjectorMode.RenderOnly, DecalProjector.Resolution.R512);
                _projector?.DrawAll(_currentCustomLiveries);
            }
            OnToggleHomeButton?.Invoke(true);
        }
        
        protected override void AddFocusedListeners() {
            base.AddFocusedListeners();
            // The handlers receive stage-wide touches and filter them by touchEvent.Target
            // themselves.
            if(Stage != null) {
                Stage.CaptureTouchBegin += OnTouchBegan;
                Stage.CaptureTouchMove += OnTouchMove;
                Stage.CaptureTouchEnd += OnTouchEnd;
                Stage.CaptureTouchTap += OnTouchTap;
            }
        }
        
        protected override void RemoveFocusedListeners() {
            base.RemoveFocusedListeners();
            if(Stage != null) {
                Stage.CaptureTouchBegin -= OnTouchBegan;
                Stage.CaptureTouchMove -= OnTouchMove;
                Stage.CaptureTouchEnd -= OnTouchEnd;
                Stage.CaptureTouchTap -= OnTouchTap;
            }
        }

        public delegate void OnSaveLiverySet (List<CustomizationComponent.Livery> liverySet);
        public OnSaveLiverySet onSaveLiverySet;
        
        /// <summary>
        /// Builds every child control once: the orbit camera input layer, the out-of-mesh preview,
        /// the right-hand library panel, the centered gizmo, the left-hand layers panel, the top
        /// toolbar, the colour footer and the back button. It also subscribes to removal and stage
        /// resize.
        /// </summary>
        private void Init(object sender, EventArgs e) {
            var viewport = LocalViewport;
            AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);
            _orbitCameraController = new OrbitCameraController(
                AnchorBounds.Width, 
                AnchorBounds.Height, 
                Game.Components.Settings.GameOptionComponent.OrbitCameraFriction,
                Game.Components.Settings.GameOptionComponent.OrbitCameraSmoothing,
                Game.Components.Settings.GameOptionComponent.MouseWheelFudgeFactor
            );
            AddChild(_orbitCameraController);
            _outOfMeshSprite = new ImageSprite {
                ImageBounds = new Rectangle(0,0, _outOfMeshSize, _outOfMeshSize),
                ScaleMode = ScaleMode.ShowAll,
                Visible = false
            };
            _outOfMeshSprite.MouseEnabled = _outOfMeshSprite.MouseChildren = false;
            // The out-of-mesh preview is tinted so a decal dragged off the car reads as a warning;
            // releasing it there deletes it (see OnTouchEnd).
            Colorize.Tint(_outOfMeshSprite, 0xC60505, 1.0f);
            AddChild(_outOfMeshSprite);
            var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();
            // Side tab buttons are 72 wide and 355 high; the background is rotated 270 here and 90
            // for the layers tab, and CreateBitmapButtonState shifts it by that same size.
            var btn = CreateBitmapButton(72, 355, "Menus/assets/png/"+Assets.car_customization.tab_custom, "", "Menus/assets/png/"+Assets.car_customization.icon_decal, 270);
            btn.MouseChildren = false;
            btn.Name = "LiveriesColorRightButton";
            _liveriesPanel = new TogglePanel(_liveryLibWidth, AnchorBounds.Height - _windowTopBarHeight - _topMargin, btn, TogglePanel.Direction.Left){
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Right,
                VAnchor = VerticalAnchor.Bottom,
                Padding = new Borders(_topMargin, safeAreaInsets.Right, 0, 0),
            };
            // The mask spans the tab button plus the panel. OnResize later uses a literal 72 for
            // the button width.
            _liveriesPanelMask = new RectangleSprite(new Rectangle(0,0, (btn.AnchorBounds.Width + _liveriesPanel.AnchorBounds.Width), _liveriesPanel.AnchorBounds.Height)) {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Right,
                VAnchor = VerticalAnchor.Bottom,
                Padding = new Borders(_topMargin, safeAreaInsets.Right, 0, 0),
                Visible = false
            };
            AddChild(_liveriesPanelMask);
            AddChild(_liveriesPanel);
            _liveriesPanel.Open();
            _liveryLib = new LiveryLibView(_liveryLibWidth, AnchorBounds.Height - _windowTopBarHeight);
            _liveryLib.onLiverySelected += OnNewLiverySelected;
            _liveriesPanel.Content.AddChild(_liveryLib);

            _gizmo = new ProjectorGizmo(_gizmoSize, _gizmoSize) {
                X = (AnchorBounds.Width - _gizmoSize) / 2,
                Y = (AnchorBounds.Height - _gizmoSize) / 2,
                Visible = false
            };
            _gizmo.OnConfirm += Confirm;
            _gizmo.OnCancel += OnGizmoCancel;
            _gizmo.Name = "LiveriesColorGizmo";
            AddChild(_gizmo);
            var btnL = CreateBitmapButton(72, 355, "Menus/assets/png/" + Assets.car_customization.tab_custom, "", "Menus/assets/png/" + Assets.car_customization.icon_layer, 90);
            btnL.MouseChildren = false;
            btnL.Name = "LiveriesColorLeftButton";
            _layersPanel = new TogglePanel(175, AnchorBounds.Height - _topMargin, btnL, TogglePanel.Direction.Right) {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Left,
                VAnchor = VerticalAnchor.Bottom,
                Padding = new Borders(_topMargin, 0, 0, safeAreaInsets.Left)
            };
            
            AddChild(_layersPanel);

            _layersPanelMask = new RectangleSprite(new Rectangle(0,0, (btnL.AnchorBounds.Width + _layersPanel.AnchorBounds.Width), _layersPanel.AnchorBounds.Height)) {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Left,
                VAnchor = VerticalAnchor.Bottom,
                Padding = new Borders(_topMargin, 0, 0, safeAreaInsets.Left),
                Visible = false
            };
            AddChild(_layersPanelMask);
            // The background starts left of zero by the left safe-area inset and is widened by the
            // same amount, so it reaches the screen edge under a notch.
            var bg = new NineSliceSprite("Menus/assets/png/"+Assets.car_customization.bg_decal2, (_layersPanel.AnchorBounds.Width+ safeAreaInsets.Left), (_layersPanel.AnchorBounds.Height + 30), 60, 161, 60, 60 - 58){
                X = -safeAreaInsets.Left,
                Y = -12
            };
            _layersPanel.Content.AddChild(bg);
            
            _liveryLayers = new LiveryLayersView(_layersPanel.Content.AnchorBounds.Width, _layersPanel.Content.AnchorBounds.Height);
            _liveryLayers.onLiverySelected += OnOldLiverySelected;
            _liveryLayers.onSwapLiveries += SwapLiveries;
            _layersPanel.Content.AddChild(_liveryLayers);
            _topPanel = new CustomLiveryTopPanel(800, _topMargin);
            _topPanel.X = (AnchorBounds.Width - _topPanel.AnchorBounds.Width) / 2;
            _topPanel.onNextView += NextView;
            _topPanel.onToggleMirror += ToggleMirror;
            _topPanel.onToggleCutout += ToggleCutout;
            _topPanel.onToggleSeeThrough += ToggleSeeThough;
            _topPanel.onFlip += FlipLivery;
            _topPanel.OnDeleteAll += OnDeleteAll;
            AddChild(_topPanel);
            var footerBtn = MenuUtils.CreateBitmapButton(355, 72, "Menus/assets/png/"+Assets.car_customization.tab_custom, "", "Menus/assets/png/"+Assets.car_customization.icon_color, 0, 0);
            footerBtn.MouseChildren = false;
            footerBtn.Name = "LiveriesColorFooterButton";
            // The colour footer starts hidden and closed; it is only shown while a decal is placed
            // on the car.
            _footerPanel = new TogglePanel(AnchorBounds.Width, 355, footerBtn, TogglePanel.Direction.Up);
            _footerPanel.Y = AnchorBounds.Height - _footerPanel.AnchorBounds.Height;
            _footerPanel.Visible = false;
            AddChild(_footerPanel);

            _footerWindow = new TopBarWindow(AnchorBounds.Width, 355, "menu.CUSTOM".LocString(), TopBarWindow.Style.Footer){
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Top,
            };
            // Both the footer back button and the top-left back button pop one view; the close
            // button pops the whole stack.
            _footerWindow.backButton.TouchTap += OnBackButton;
            _footerWindow.closeButton.TouchTap += OnCloseButton;
            _footerWindow.backButton.Name = "LiveriesColorBackButton";
            _footerWindow.closeButton.Name = "LiveriesColorCloseButton";
            _footerWindow.topBar.Visible = false;
            _footerPanel.Content.AddChild(_footerWindow);
            _colorPicker = new CarCustomizationColorPicker(_footerWindow.content.AnchorBounds.Width, _footerWindow.content.AnchorBounds.Height, false, true);
            _colorPicker.onColorChanged += UpdateColor;
            _footerWindow.content.AddChild(_colorPicker);
            NeedsAdvance = false;
            _backButton = MenuUtils.CreateBitmapButton(_buttonWidth, _buttonHeight, Assets.common.btn_back);
            _backButton.Name = "LiveriesBackButton";
            _backButton.Y = 15;
            _backButton.TouchTap += OnBackButton;
            AddChild(_backButton);

            RemovedFromStage += OnRemoved;
            // Unsubscribed in OnRemoved.
            Stage.StageResized += OnResize;
        }

        /// <summary>
        /// Recomputes every size and position that Init derived from the viewport and safe-area
        /// insets. The 72 added to the mask widths matches the 72-wide tab buttons created in Init.
        /// </summary>
        private void OnResize(object sender, EventArgs e) {
            var viewport = LocalViewport;
            var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();
            AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);
            _orbitCameraController.Width = AnchorBounds.Width;
            _orbitCameraController.Height = AnchorBounds.Height;
            _liveriesPanel.Resize(_liveryLibWidth, AnchorBounds.Height - _windowTopBarHeight - _topMargin);
            _liveryLib?.Resize(_liveryLibWidth, AnchorBounds.Height - _windowTopBarHeight);
            _gizmo.X = (AnchorBounds.Width - _gizmoSize) / 2;
            _gizmo.Y = (AnchorBounds.Height - _gizmoSize) / 2;
            // The chained assignment sets both heights, but the mask height is then overwritten
            // below from the panel's resulting AnchorBounds.
            _layersPanelMask.Height = _layersPanel.Height = AnchorBounds.Height - _topMargin;
            _layersPanel.Padding = new Borders(_topMargin, 0, 0, safeAreaInsets.Left);
            _layersPanelMask.Width = _layersPanel.AnchorBounds.Width + 72;
            _layersPanelMask.Height = _layersPanel.AnchorBounds.Height;
            _layersPanelMask.Padding = new Borders(_topMargin, 0, 0, safeAreaInsets.Left);
            _topPanel.X = (AnchorBounds.Width - _topPanel.AnchorBounds.Width) / 2;
            _liveryLayers.Width = _layersPanel.Content.AnchorBounds.Width;
            _liveryLayers.Height = _layersPanel.Content.AnchorBounds.Height;
            _liveriesPanel.Padding = new Borders(_topMargin, safeAreaInsets.Right, 0, 0);
            _liveriesPanelMask.Width = _liveriesPanel.AnchorBounds.Width + 72;
            _liveriesPanelMask.Height = _liveriesPanel.AnchorBounds.Height;
            _liveriesPanelMask.Padding = new Borders(_topMargin, safeAreaInsets.Right, 0, 0);
            _footerPanel.Width = AnchorBounds.Width;
            _footerPanel.Y = AnchorBounds.Height - _footerPanel.AnchorBounds.Height;
            _footerWindow.Width = AnchorBounds.Width;
            _colorPicker.Width = _footerWindow.content.AnchorBounds.Width;
            _colorPicker.Height = _footerWindow.content.AnchorBounds.Height;
        }

        /// <summary>
        /// Asks for confirmation before wiping all layers; only the OK button has a callback, which
        /// runs OnOk.
        /// </summary>
        private void OnDeleteAll() {
            var data = new PromptData {
                showCloseButton = false,
                title = "menu.DELETE_ALL_LIVERIES".LocString(),
                subtitle = "menu.ARE_YOU_SURE".LocString(),
                desc = "menu.DELETE_ALL_LIVERIES_DESC".LocString(),
                promptType = PromptType.Alert,
            };
            data.buttons.Add(new PromptData.ButtonData() {name = "menu.OK".LocString(), img = "Menus/assets/png/"+Assets.common.btn_generique_green, callback = () => OnOk()});
            
            data.buttons.Add(new PromptData.ButtonData() {name = "menu.CANCEL".LocString(), img = "Menus/assets/png/"+Assets.common.btn_generique_green, callback = null});
            
            Stage.GetRoot().PromptManager.ShowPrompt(data);
        }

        /// <summary>
        /// Replaces the list with a new empty one rather than clearing it, saves that empty set,
        /// and lets Cancel redraw the car with no decals.
        /// </summary>
        private void OnOk() {
            _currentCustomLiveries = new List<CustomizationComponent.Livery>();
            SaveLiveries();
            _liveryLayers.SetContent(_currentCustomLiveries);
            Cancel();
        }
        
        private void UpdateColor(Color32 color) {
            _projector.SetColor(color);
        }

        private void OnCloseButton(object sender, TouchEventArgs touchEvent) {
            ViewStack.PopAll();
        }

        private void OnBackButton(object sender, TouchEventArgs touchEvent) {
            ViewStack.Pop();
        }

        /// <summary>
        /// Detaches every stage subscription, including the touch handlers in case focus listeners
        /// were never removed, and removes the mesh collider.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e) {
            if(Stage != null) {
                Stage.StageResized -= OnResize;
                Stage.CaptureTouchBegin -= OnTouchBegan;
                Stage.CaptureTouchMove -= OnTouchMove;
                Stage.CaptureTouchEnd -= OnTouchEnd;
                Stage.CaptureTouchTap -= OnTouchTap;
            }
            if(_carColliderObj?.GetComponent<LegacyMeshColliderComponent>() != null) {
                _carColliderObj.RemoveComponent<LegacyMeshColliderComponent>();
            }
        }

        public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args) {
            base.OnPush(actionArgs, args);
            // Init has not run while the view is off the stage, so the view pops itself instead of
            // using uninitialised controls.
            if(_orbitCameraController == null) {
                ViewStack.Pop();
                return;
            }
            // args[0] must be a CustomizationArgs; otherwise the as-cast yields null and the next
            // line throws.
            _data = args[0] as CustomizationArgs;
            _orbitCameraController.OrbitCamera = _data.orbitCamera;
            _car = _data.car;
            _orbitCamera = _data.orbitCamera;
            _customization = _data.customization;
            // Edits go into a new list, so the set returned by the customization component only
            // changes through SaveLiveries.
            _currentCustomLiveries = new List<CustomizationComponent.Livery>(_customization.GetCurrentCustomLiverySet(_car.Id));
            _liveryLayers.SetContent(_currentCustomLiveries);
            _liveryLib.SetContent(_car.Customisation.LiveriesSets);
            _carColliderObj = _data.colliderObj;
            _projector = _data.projector;
            // The projector is optional here. Without it the car is only shown, but later editing
            // calls use _projector unguarded.
            if(_projector != null) {
                _projector.StartProjector(DecalProjector.ProjectorMode.RenderOnly, DecalProjector.Resolution.R512);
                _projector.SetCar(_data.rootObj, _car.CarID);
                _projector.DrawAll(_currentCustomLiveries);
            }
        }

        /// <summary>
        /// Sets NeedsAdvance on every visible frame to keep receiving ticks, then runs the work for
        /// the current _mode. Frames while hidden are skipped entirely.
        /// </summary>
        public override void Advance(ref TimeSpan dt) {
            if(!Visible) return;
            base.Advance(ref dt);
            NeedsAdvance = true;
            switch(_mode) {
                case Mode.Default:
                    break;
                case Mode.Idle:
                    _gizmo.SetPosition(_lastHit.CollisionPoint);
                    break;
                case Mode.Move:
                    Move();
                    break;
                case Mode.Transform:
                    Transform();
                    break;
                case Mode.View:
                    View();
                    break;
            }
        }

        /// <summary>
        /// Always moves the camera to the chosen preset view. While a decal is being edited, it
        /// also switches to View mode so the decal follows the camera onto the surface hit by
        /// _lastHit.
        /// </summary>
        private void NextView(CustomLiveryTopPanel.View view) {
            if(_currentLivery != null) {
                _mode = Mode.View;
            }
            _orbitCamera.TransitionTo(view.Yaw, view.Pitch, _orbitCamera.InitialTarget + view.TargetOffset, true, TimeSpan.FromSeconds(0.3f), Vector3.Zero);
        }

        /// <summary>
        /// Mirroring makes Confirm produce two decals. A new decal therefore needs two free slots,
        /// while an edited layer reuses its own slot and needs one. With MaxDecals 10 and 9 layers,
        /// a new decal is refused (9 &gt;= 9) but editing an existing layer is allowed; at 10
        /// layers both are refused. With nothing selected, the new-decal rule applies. A refusal
        /// resets the toggle.
        /// </summary>
        private void ToggleMirror(bool isOn) {
            if(isOn) {
                if((_currentLivery?.layerIndex ?? -1) == -1 ? _currentCustomLiveries.Count >= _projector.MaxDecals - 1 : _currentCustomLiveries.Count >= _projector.MaxDecals) {
                    Stage.GetRoot().FloatingText.SendFloatingText("menu.max_decals_reached".LocString());
                    _topPanel.MirrorToggle.isOn = false;
                    return;
                }
                _projector.StartMirrorMode();
            }
            else _projector.StopMirrorMode();
        }

        private void ToggleCutout(bool isOn) {
            if(isOn) _projector.StartCutoutMode();
            else _projector.StopCutoutMode();
        }
        
        private void ToggleSeeThough(bool isOn) {
            _projector.SeeThrough(isOn);
        }

        private void FlipLivery() {
            if(_currentLivery != null) {
                _projector.Flip();
            }
        }

        /// <summary>
        /// Picking a layer under the finger is asynchronous: the projector renders a layer map
        /// first and FinishedDrawingMap reads it.
        /// </summary>
        private void SelectLayerAt(Vector2 screenPos) {
            _screenPos = screenPos;
            _projector.DrawLayerMap(_currentCustomLiveries, FinishedDrawingMap);
        }

        private void FinishedDrawingMap() {
            // The stored screen position is normalised by the viewport size, so a tap at (960,
            // 540) on a 1920x1080 viewport becomes (0.5, 0.5).
            var pos = new Vector2(_screenPos.X / Stage.GlobalViewportSize.X, _screenPos.Y / Stage.GlobalViewportSize.Y);
            var index = _projector.FindLayerAt(pos, _currentCustomLiveries);
            // -1 means no decal lies under the tap, so the selection is left unchanged.
            if(index == -1) {
                return;
            }
            _liveryLayers.Select(index);
        }
        private void OnNewLiverySelected(LiveryView livery) => OnLiverySelected(livery, true);
        private void OnOldLiverySelected(LiveryView livery) => OnLiverySelected(livery, false);

        /// <summary>
        /// Starts editing the chosen livery. Library picks (layerIndex -1) are refused with a
        /// message when the layer count is already at MaxDecals, and a null pick just cancels.
        /// </summary>
        private void OnLiverySelected(LiveryView livery, bool isNewLivery) {
            if(isNewLivery && _currentCustomLiveries.Count >= _projector.MaxDecals) {
                Cancel();
                Stage.GetRoot().FloatingText.SendFloatingText("menu.max_decals_reached".LocString());
                return;
            }
            if(livery == null) {
                Cancel();
                return;
            }
            // If a library livery is picked while an existing layer is being edited, only the
            // texture and colour of that layer's preview change. _currentLivery keeps the layer,
            // so Confirm overwrites the layer in place.
            if(_currentLivery != null && _currentLivery.layerIndex != -1 && livery.layerIndex == -1) {
                _projector.SetColor(_colorPicker.Color);
                _projector.SetTexture(livery.GetTexture(), livery.TextureId);
                return;
            }
            _currentLivery = livery;
            if(_currentLivery.layerIndex != -1) {
                _topPanel.CutoutToggle.isOn = _currentCustomLiveries[_currentLivery.layerIndex].IsCutout;
                _topPanel.SeeThroughToggle.isOn = _currentCustomLiveries[_currentLivery.layerIndex].IsSeeThrough;
                // All other layers are redrawn first; InitCurrentLayer runs as a callback once
                // that drawing is done, so the edited layer exists only as the live preview.
                _projector.DrawAllExcept(_currentCustomLiveries, _currentLivery.layerIndex, InitCurrentLayer);
                _liveryLib.DeselectAll();
            }
            else {
                InitCurrentLibLivery();
                _liveryLayers.DeselectAll();
            }

        }

        /// <summary>
        /// Starts a new decal from the camera's position and orientation. It raycasts along the
        /// projector's front to find where the decal lands; on a miss the out-of-mesh preview
        /// appears at screen centre instead of the gizmo.
        /// </summary>
        private void InitCurrentLibLivery() {
            _orbitCamera.GameObject.WorldRotation.ToYawPitch(out var initialYaw, out var initialPitch);
            _projector.SetTransform(_orbitCamera.GameObject.WorldPosition, initialYaw, initialPitch, Angle.Zero, _startProjectorSize);
            _projector.SetTexture(_currentLivery.GetTexture(), _currentLivery.TextureId);
            _projector.SetColor(_colorPicker.Color);
            _projector.EnableLiveEditing(true);
            _lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
            if(!_lastHit.Collided) {
                ShowOutOfMeshSprite(Stage.GlobalViewportSize / 2);
                    
            }
            else {
                _gizmo.Visible = true;
                _footerPanel.Visible = true;
                _gizmo.SetPosition(_lastHit.CollisionPoint);
            }

            InitProjectorDistance();
            _mode = Mode.Idle;
        }

        /// <summary>
        /// Returns without changes if editing was cleared or the collider was removed before this
        /// callback ran.
        /// </summary>
        private void InitCurrentLayer() {
            if(_currentCustomLiveries == null || _currentLivery == null || _carCollider == null) {
                return;
            }
            
            var liv = _currentCustomLiveries[_currentLivery.layerIndex];
            // The projector takes its pose from the stored layer, and the colour picker is synced
            // to the layer's stored ARGB colour.
            _projector.SetFromLivery(liv);
            _colorPicker.Color = Color32.FromARGB(liv.Color);
            _projector.EnableLiveEditing(true);
            _lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
            if(!_lastHit.Collided) {
                ShowOutOfMeshSprite(Stage.GlobalViewportSize / 2);
                    
            }
            else {
                _gizmo.Visible = true;
                _footerPanel.Visible = true;
                _gizmo.SetPosition(_lastHit.CollisionPoint);
                // The camera moves to the yaw and pitch saved with the layer and looks at the hit
                // point, so the decal is seen from the angle it was projected from.
                _orbitCamera.TransitionTo(Angle.FromDegrees(liv.Yaw), Angle.FromDegrees(liv.Pitch), _orbitCamera.InitialTarget, true, TimeSpan.FromSeconds(0.3), _lastHit.CollisionPoint - _orbitCamera.InitialTarget);
            }            
            InitProjectorDistance();
            _mode = Mode.Idle;
        }

        /// <summary>
        /// Rig local position plus car root position gives the rig's world position. For example, a
        /// rig 3 units from the hit and a hit 1 unit from the orbit target give 4. A later hit 1.5
        /// units from the target then places the projector 2.5 units back from the surface.
        /// </summary>
        private void InitProjectorDistance() {
            _projectorDistance = (_projector.ProjectorRig.LocalPosition + _projector.CarRoot.WorldPosition - _lastHit.CollisionPoint).Length
                                 + (_lastHit.CollisionPoint - _orbitCamera.InitialTarget).Length;
        }

        /// <summary>
        /// ObservableCollection.Move removes the item at the first index and inserts it at the
        /// second, so [A, B, C] with Move(0, 2) becomes [B, C, A]. Editing is cancelled first
        /// because layer indices change.
        /// </summary>
        private void SwapLiveries(LiveryView first, LiveryView second) {
            if(_currentLivery != null) Cancel();
            var tmpLivs = new ObservableCollection<CustomizationComponent.Livery>(_currentCustomLiveries);
            tmpLivs.Move(first.layerIndex, second.layerIndex);
            _currentCustomLiveries = new List<CustomizationComponent.Livery>(tmpLivs);
            tmpLivs.Clear();
            SaveLiveries();
            _liveryLayers.SetContent(_currentCustomLiveries);
            _projector.DrawAll(_currentCustomLiveries);
        }

        private void OnGizmoCancel() {
            Cancel();
        }

        /// <summary>
        /// Takes one decal, or two when mirroring, from the live preview. A new decal is added
        /// all-or-nothing against MaxDecals. An edited layer has its slot replaced by the first
        /// decal, and any mirror copy is appended at the end. Saving, refreshing and Cancel run in
        /// every case, including a refused add.
        /// </summary>
        private void Confirm() {
            var newLivery = _projector.GenerateFromLiveRender();
            if(_currentLivery.layerIndex == -1) {
                if(_currentCustomLiveries.Count + newLivery.Count > _projector.MaxDecals) {
                    Stage.GetRoot().FloatingText.SendFloatingText("menu.max_decals_reached".LocString());
                }
                else {
                    _currentCustomLiveries.AddRange(newLivery);
                }
            }
            else {
                _currentCustomLiveries[_currentLivery.layerIndex] = newLivery[0];
                
                if(newLivery.Count > 1) {
                    _currentCustomLiveries.Add(newLivery[1]);
                }
            }
            SaveLiveries();
            _liveryLayers.SetContent(_currentCustomLiveries);
            Cancel();
        }

        /// <summary>
        /// Removes and saves only an existing layer; a library decal that was never confirmed is
        /// just dropped by Cancel.
        /// </summary>
        private void Delete() {
            if(_currentLivery.layerIndex != -1) {
                _currentCustomLiveries.RemoveAt(_currentLivery.layerIndex);
                SaveLiveries();
                _liveryLayers.SetContent(_currentCustomLiveries);
            }
            Cancel();
        }

        /// <summary>
        /// Ends any edit: clears selections and toggles, redraws the saved layers (discarding the
        /// preview), hides the gizmo, the footer and the out-of-mesh preview, and moves the camera
        /// back to its initial target.
        /// </summary>
        private void Cancel() {
            _currentLivery = null;
            _liveryLib.DeselectAll();
            _liveryLayers.DeselectAll();
            _topPanel.CutoutToggle.isOn = false;
            _topPanel.MirrorToggle.isOn = false;
            _topPanel.SeeThroughToggle.isOn = false;
            _projector.DrawAll(_currentCustomLiveries);
            _outOfMeshSprite.Visible = false;
            _gizmo.Visible = false;
            _footerPanel.Visible = false;
            _footerPanel.Close();
            _mode = Mode.Default;
            _orbitCamera.TransitionTo(
                _orbitCamera.GameObject.WorldPosition,
                _orbitCamera.InitialTarget, 
                ignoreStandardOffset:false,
                duration: TimeSpan.FromSeconds(0.3),
                lookAtOffset: Vector3.Zero
            );
        }

        private void SaveLiveries() {
            // Saves under the car from _data, which OnPush sets; the save is skipped when there is
            // no customization component.
            _customization?.SaveCustomLiverySet(_currentCustomLiveries, _data.car.Id);
        }
        
        /// <summary>
        /// Chooses the drag mode on touch-down. The ring's transform zone means scale and rotate,
        /// and the inner circle or a visible out-of-mesh preview means move. Touching the camera
        /// layer while editing means orbit while the decal tracks _lastHit. Other targets are
        /// ignored unless the out-of-mesh preview is showing.
        /// </summary>
        private void OnTouchBegan(object sender, TouchEventArgs touchEvent) {
            if (!touchEvent.PrimaryTouch) return;
            if(!Visible) return;
            if(!(touchEvent.Target is OrbitCameraController) && !(touchEvent.Target is ProjectorGizmo) && !_outOfMeshSprite.Visible) return;
            
            if(_gizmo.Visible && _gizmo.IsInTransformZone(touchEvent.GlobalPos)) {
                _orbitCameraController.Enabled = false;
                _mode = Mode.Transform;
                _lastScreenPos = _screenPos = touchEvent.GlobalPos;
                // Touch position minus the ring's rightmost point (centre plus Radius along X).
                // Transform subtracts it, so at touch-down its vector is exactly (Radius, 0),
                // which gives zero scale change.
                _scaleOffset = _gizmo.GlobalToLocal(touchEvent.GlobalPos)
                               - (_gizmo.LocalCenter() + new Vector2(1, 0) * _gizmo.Radius);
                _startScale = _projector.Projector.Magnification;
                Angle yaw = default, pitch = default, roll = default;
                _projector.Projector.GameObject.LocalRotation.ToYawPitchRoll(ref yaw, ref pitch, ref roll);
                _startAngle = roll;
            }
            else if(_gizmo.Visible && _gizmo.IsInCircle(touchEvent.GlobalPos) || _outOfMeshSprite.Visible) {
                _orbitCameraController.Enabled = false;
                // While the colour footer is open, this touch only closes it and does not start a
                // drag.
                if(_footerPanel.IsOpened) {
                    _footerPanel.Close();
                    return;
                }
                _mode = Mode.Move;
                _lastScreenPos = _screenPos = touchEvent.GlobalPos;
                _lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
            }
            else if(touchEvent.Target is OrbitCameraController) {
                _orbitCameraController.Enabled = true;
                // Orbiting during an edit keeps the camera looking at the decal's hit point, and
                // View mode re-projects the decal each frame from the new camera angle.
                if(_mode != Mode.Default) {
                    _orbitCamera.TransitionTo(
                        _orbitCamera.GameObject.WorldPosition,
                        _orbitCamera.InitialTarget, 
                        ignoreStandardOffset:true,
                        duration: TimeSpan.FromSeconds(0.3),
                        lookAtOffset: _lastHit.CollisionPoint - _orbitCamera.InitialTarget
                    );
                    _gizmo.Visible = true;
                    _footerPanel.Visible = true;
                    _gizmo.SetPosition(_lastHit.CollisionPoint);
                    _mode = Mode.View;
                }
                
            }
        }

        /// <summary>
        /// A tap on the camera layer outside the gizmo ends the current edit; if the footer is
        /// open, the tap only closes it. The tap then always tries to select the layer under it, so
        /// tapping another decal switches to it.
        /// </summary>
        private void OnTouchTap(object sender, TouchEventArgs touchEvent) {
            if (!touchEvent.PrimaryTouch) return;
            if(!Visible) return;
            if(!(touchEvent.Target is OrbitCameraController)) return;
            if(_currentLivery != null) {
                if(!_gizmo.Visible || (!_gizmo.IsInCircle(touchEvent.GlobalPos) && !_gizmo.IsInTransformZone(touchEvent.GlobalPos))) {
                    if(_footerPanel.IsOpened) {
                        _footerPanel.Close();
                        return;
                    }
                    Cancel();
                }
            }
            SelectLayerAt(touchEvent.GlobalPos);
        }
        /// <summary>
        /// Only records the finger position; Move and Transform read it on the next Advance.
        /// </summary>
        private void OnTouchMove(object sender, TouchEventArgs touchEvent) {
            if (!touchEvent.PrimaryTouch) return;
            if(!Visible) return;
            if(!(touchEvent.Target is OrbitCameraController) && !(touchEvent.Target is ProjectorGizmo) && !(touchEvent.Target is CustomLiveriesView)) return;

            _screenPos = touchEvent.GlobalPos;
        }
        /// <summary>
        /// Releasing a decal while it is off the car deletes it. A finished scale or rotate gesture
        /// switches to View mode.
        /// </summary>
        private void OnTouchEnd(object sender, TouchEventArgs touchEvent) {
            if (!touchEvent.PrimaryTouch) return;
            if(!Visible) return;
            if(_outOfMeshSprite.Visible) {
                Delete();
            }
            if(_mode == Mode.Transform) {
                _mode = Mode.View;
            }
        }

        /// <summary>
        /// Moves the decal by the finger's delta, measured from where the last hit appears on
        /// screen (or screen centre if there is none). For example, a last hit at (500, 400) and a
        /// 30-pixel drag right raycasts at (530, 400). A miss shows the out-of-mesh preview there
        /// and keeps _lastHit and _lastScreenPos.
        /// </summary>
        private void Move() {
            var delta = _screenPos - _lastScreenPos;
            var screenCentroid = Stage.GlobalViewportSize / 2;
            if(_lastHit.Collided) {
                screenCentroid = _orbitCamera.Camera.WorldToScreen(_lastHit.CollisionPoint, Stage.GlobalViewportSize);
            }
            var newPos = screenCentroid + delta;

            var hit = RaycastCarCollider(_orbitCamera.Camera.ScreenToWorld(newPos, Stage.GlobalViewportSize));
            if(!hit.Collided) {
                ShowOutOfMeshSprite(newPos);
            }
            else {
                _lastScreenPos = _screenPos;
                _lastHit = hit;
                _outOfMeshSprite.Visible = false;
                _projector.EnableLiveEditing(true);
                _gizmo.Visible = true;
                _footerPanel.Visible = true;
                _gizmo.SetPosition(_lastHit.CollisionPoint);
                MoveProjector(hit);
            }
        }

        /// <summary>
        /// Swaps the 3D preview for a flat image centred on the given screen point, and hides the
        /// gizmo and footer until a later move lands back on the car.
        /// </summary>
        private void ShowOutOfMeshSprite(Vector2 screenPos) {
            _outOfMeshSprite.Path = _currentLivery.imagePath;
            _outOfMeshSprite.Visible = true;
            var localPos = GlobalToLocal(screenPos);
            _outOfMeshSprite.X = localPos.X - _outOfMeshSprite.Width / 2;
            _outOfMeshSprite.Y = localPos.Y - _outOfMeshSprite.Height / 2;
            _gizmo.Visible = false;
            _footerPanel.Visible = false;
            _footerPanel.Close();
            _projector.EnableLiveEditing(false);
        }

        /// <summary>
        /// The distance from the ring centre beyond Radius, multiplied by ScaleSpeed, is added to
        /// the starting magnification and clamped to 0.1 to 1.5. Roll is the starting roll plus the
        /// angle of the offset-corrected touch vector.
        /// </summary>
        private void Transform() {
            var local = _gizmo.GlobalToLocal(_screenPos) - _scaleOffset - _gizmo.LocalCenter();
            var scale = local.Length - _gizmo.Radius;
            _projector.Projector.Magnification = GameMath.Clamp(_startScale + scale * _projector.ScaleSpeed, _minProjectorSize, _maxProjectorSize);
            var angle = _startAngle + Vector2Ext.ToAngle(local);
            _projector.SetRoll(angle);
        }

        private void View() {
            _gizmo.SetPosition(_lastHit.CollisionPoint);
            MoveProjector(_lastHit);
        }
        
        /// <summary>
        /// The projector takes the camera's yaw and pitch and is pulled back from the hit along its
        /// own front by _projectorDistance minus the hit's distance to the orbit target.
        /// SetPosition takes a position relative to the car root.
        /// </summary>
        private void MoveProjector(CollisionResult hit) {
            _orbitCamera.GameObject.WorldRotation.ToYawPitch(out var yaw, out var pitch);
            _projector.SetYawPitch(yaw, pitch);
            var distance = _projectorDistance - (hit.CollisionPoint - _orbitCamera.InitialTarget).Length;
            var projectorPos = hit.CollisionPoint - _projector.Projector.GameObject.Front * distance;
            _projector.SetPosition(projectorPos - _projector.CarRoot.WorldPosition);
        }

        /// <summary>
        /// Both overloads go through _carCollider, so they only work while this view has focus.
        /// </summary>
        private CollisionResult RaycastCarCollider(Vector3 origin, Vector3 direction) {
            var line = Line3.FromPointDirection(origin, direction * 1000);
            return _carCollider.CollideWithLine(line);
        }

        private CollisionResult RaycastCarCollider(Line3 ray) {
            return _carCollider.CollideWithLine(ray);
        }

        /// <summary>
        /// The pressed state is passed for both of the last two state arguments of FancyButton.
        /// </summary>
        public FancyButton CreateBitmapButton(float width, float height, string bgImg, string text, string iconImg, float angle, float hitOvershoot = 0f) {
            var upState = CreateBitmapButtonState(width, height, bgImg, text, iconImg, false, angle);
            var pressedState = CreateBitmapButtonState(width, height, bgImg, text, iconImg, true, angle);
            return new FancyButton(width, height, upState, pressedState, pressedState, hitOvershoot);
        }

        /// <summary>
        /// Builds one visual state of a tab button. The background is rotated by angle, and for 90
        /// or 270 it is shifted by 72 or 355, matching the 72 by 355 size Init uses. The icon is
        /// centred, text is added for any non-null string (including empty), and the pressed state
        /// is tinted black.
        /// </summary>
        private static ContainerControl CreateBitmapButtonState(float width, float height, string bgImg, string text, string iconImg, bool pressed, float angle) {
            var state = new ContainerControl();
            state.AnchorBounds = new Rectangle(0,0, width, height);
            if(bgImg != null) {
                var bgLeft = new BitmapBase(bgImg, false, 50, 50);
                bgLeft.RotationX = angle;
                if(angle == 90) {
                    bgLeft.X = 72;
                }
                else if (angle == 270) {
                    bgLeft.Y = 355;
                }
                state.AddChild(bgLeft);
            }
            if(iconImg != null) {
                var icon = new BitmapBase(iconImg, false, 50 , 50);
                icon.X = (width - icon.Width)/2;
                icon.Y = (height - icon.Height)/2;
                state.AddChild(icon);
            }
            if(text != null) {
                var txt = new TextBase();
                txt.FontName = "rajdhani_semibold";
                txt.TextColor = 0xEAECF6;
                txt.Align = TextFormatAlign.Center;
                txt.VAlign = TextFormatVAlign.Middle;
                txt.AntiSpillType = AntiSpillType.None;
                txt.FontSize = 40;
                txt.Width = width;
                txt.Height = height;
                txt.Text = text;
                state.AddChild(txt);
            }
            if(pressed) {
                Colorize.Tint(state, 0x000000, 25);
            }
            return state;
        }
    }
}
