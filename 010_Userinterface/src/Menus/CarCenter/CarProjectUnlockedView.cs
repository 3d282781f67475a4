/*
 * Hosts a car's detail screens over a dimming vignette, keeping upgrade, career car selection,
 * orbit camera and customization views in one view stack and routing back navigation through it.
 * Callers set it up with SetContent first, then InitProjector, InitMaterial, InitColors and
 * SetMenuRoom, and each of these fills in the one shared CustomizationArgs object that pushed
 * views receive. Outcomes reach the owner through public delegate fields that are invoked with
 * null checks, so leaving any of them unassigned is allowed. Removal from the stage disposes the
 * vignette bitmap and detaches both event handlers. The IFastAccess methods and cox map member
 * names to integer tokens, read or write fields by token, and pass tokens at deeper levels to the
 * base class.
 */
#define MODULE_USERINTERFACE_MENUS_CARCENTER_CARPROJECTUNLOCKEDVIEW

using System;
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Bridges;
using UserInterface.Assets;
using Flash = Ixtarex.Engine.UI.Flash;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter
{
    internal partial class CarProjectUnlockedView : Control, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Raised by OnBack when the stack is already empty, so the owner can leave this screen.
        /// </summary>
        public delegate void StackEmpty();

        public StackEmpty OnStackEmpty;

        public delegate void SelectCar(Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo carInfo);

        public SelectCar OnSelectCar;

        /// <summary>
        /// The bool is forwarded unchanged from whichever handler invokes it, so its meaning
        /// depends on the caller.
        /// </summary>
        public delegate void OnToggleCloseButton(bool shown);

        public OnToggleCloseButton ToggleCloseButton;

        /// <summary>
        /// The nullable position, offset and duration let callers send null for any of them; both
        /// Show methods in this file send null for all three.
        /// </summary>
        public delegate void OnOrbitTransition(bool canOrbit, MeshComponent car, Vector3? position, Vector3? targetOffset, TimeSpan? duration);

        public OnOrbitTransition onOrbitTransition;

        public delegate void OnColorChanged(Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset preset);

        public OnColorChanged onColorChanged;

        private Controls.BitmapBase _vignette;

        /// <summary>
        /// Public, and also writable through fast-access token 17.
        /// </summary>
        public bool _isInNoUiMode = false;

        [FastAccess(FastAccessFlag.Relevant)]
        public Game.Data.Cars.Car car { get; private set; }

        [FastAccess(FastAccessFlag.Relevant)]
        public Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo { get; private set; }

        private Widgets.OrbitCameraController _cameraController;

        [FastAccess]
        private Game.Components.Gameplay.OrbitCameraBehavior _orbitCamera;

        [FastAccess]
        private MeshComponent _carPaint;

        [FastAccess]
        private Widgets.FancyButton _orbitBackButton;

        private Tween _animBackButton;

        [FastAccess]
        private bool _customizationIsStartingPoint;

        [FastAccess]
        private bool _carSelectIsStartingPoint = false;

        [FastAccess]
        private CustomizationArgs _customizationArg;

        [FastAccess]
        private Game.Components.Graphics.MenuRoom.MenuRoomComponent _menuRoom;

        private const float _hMargins = 30.0f;
        private const float _vMargins = 25.0f;
        private const float _trafficPanelWidth = 453.0f;
        private const float _trafficPanelHeight = 71.0f;
        private const float _buttonSpacing = 15.0f;
        private const float _showHudDelayDuration = 1.2f;
        private const float _hudAnimDuration = 0.5f;

        [FastAccess]
        private Utils.CarDetailViewStack _carDetailViewStack;

        [FastAccess]
        private Tween _hideDelay;

        [FastAccess]
        private MenuInteractions _interactions;

        /// <summary>
        /// Builds the vignette first and adds it before any pushed view, so it sits beneath the
        /// stacked screens.
        /// </summary>
        public CarProjectUnlockedView(float width, float height, Game.Components.PlayerProfile.CustomizationComponent customization, MenuInteractions interactions)
        {
            AnchorBounds = new Flash.Geom.Rectangle(0, 0, width, height);
            _interactions = interactions;

            _customizationArg = new CustomizationArgs();
            _customizationArg.customization = customization;

            _vignette = new Controls.BitmapBase();
            _vignette.Img = "Menus/assets/png/" + speed_control.vignette;
            _vignette.Alpha = 0.65f;
            _vignette.Width = AnchorBounds.Width;
            _vignette.Height = AnchorBounds.Height;
            // Turning off mouse handling on the vignette keeps it from catching clicks over the
            // full screen it covers.
            _vignette.MouseChildren = _vignette.MouseEnabled = false;
            AddChild(_vignette);

            // Registers this control as the container for the four view types that the Show
            // methods push and that OnBack and OnAppFocusGained check for.
            _carDetailViewStack = new Utils.CarDetailViewStack();
            _carDetailViewStack.RegisterTypeContainer(typeof(CarUpgradeView), this);
            _carDetailViewStack.RegisterTypeContainer(typeof(Menus.CareerMenu.CareerCarSelectionView), this);
            _carDetailViewStack.RegisterTypeContainer(typeof(CameraOrbitView), this);
            _carDetailViewStack.RegisterTypeContainer(typeof(Customization.CarCustomizationRootView), this);
            _carDetailViewStack.Change += OnStackChange;

            // Cleanup is tied to stage removal rather than to an explicit dispose call.
            RemovedFromStage += Destroy;

            // GameApplication.Instance outlives this view, and the subscription keeps a reference
            // to it; Destroy removes it.
            Ixtarex.Engine.GameApplication.Instance.AppFocusGained += OnAppFocusGained;
        }

        public void PopAllAboveType(Type type)
        {
            _carDetailViewStack.PopAllAbove(type);
        }

        /// <summary>
        /// When focus returns while the orbit camera view is on top, OnBack pops that view, since
        /// it is not the customization root.
        /// </summary>
        void OnAppFocusGained()
        {
            if (_carDetailViewStack.Count > 0 && _carDetailViewStack.Top is CameraOrbitView)
            {
                OnBack();
            }
        }

        /// <summary>
        /// Only the bounds and the vignette size change here; stacked views are not resized by this
        /// method.
        /// </summary>
        public void Resize(float width, float height)
        {
            AnchorBounds = new Flash.Geom.Rectangle(0, 0, width, height);

            _vignette.Width = AnchorBounds.Width;
            _vignette.Height = AnchorBounds.Height;
        }

        /// <summary>
        /// Runs once per removal from the stage because it unsubscribes itself.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            // Each link is checked because the bitmap may not have been loaded yet.
            if (_vignette != null && _vignette.Bitmap != null && _vignette.Bitmap.BitmapData != null)
            {
                _vignette.Bitmap.BitmapData.Dispose();
            }

            // After this, SetMenuRoom, SetContent, the Init methods and the Show methods would
            // dereference null, so the view must not be reused once it has left the stage.
            _customizationArg = null;

            RemovedFromStage -= Destroy;

            Ixtarex.Engine.GameApplication.Instance.AppFocusGained -= OnAppFocusGained;
        }

        /// <summary>
        /// Back moves one level: inside customization it pops the customization view's own stack,
        /// otherwise it pops the outer stack, and on an empty stack it tells the owner.
        /// </summary>
        public void OnBack()
        {
            if (_carDetailViewStack.Count > 0)
            {
                // The customization root keeps its own inner stack, so back steps through those
                // pages before the root itself leaves (see OnCustomizationStackEmpty).
                if (_carDetailViewStack.Top is Customization.CarCustomizationRootView)
                {
                    (_carDetailViewStack.Top as Customization.CarCustomizationRootView).ViewStack.Pop();
                }
                else
                {
                    _carDetailViewStack.Pop();
                }
            }
            else
            {
                OnStackEmpty?.Invoke();
                // Clearing the paint mesh means a later Show call passes null to onOrbitTransition
                // unless InitProjector runs again.
                _carPaint = null;
            }
        }

        /// <summary>
        /// Unlike OnBack, this never raises OnStackEmpty.
        /// </summary>
        public void PopAll()
        {
            // The inner customization stack is emptied first, so its pages are popped before the
            // root view goes.
            if (_carDetailViewStack.Top is Customization.CarCustomizationRootView)
            {
                (_carDetailViewStack.Top as Customization.CarCustomizationRootView).ViewStack.PopAll();
            }
            _carDetailViewStack.PopAll();
            _carPaint = null;
        }

        private void OnCustomizationToggleHomeButton(bool show)
        {
            ToggleCloseButton?.Invoke(show);
        }

        /// <summary>
        /// Pops the outer stack only when the customization root is on top, so a late call cannot
        /// remove an unrelated view.
        /// </summary>
        private void OnCustomizationStackEmpty()
        {
            if (_carDetailViewStack.Top is Customization.CarCustomizationRootView)
            {
                _carDetailViewStack.Pop();
            }
        }

        private void OnToggleCloseButtonCalled(bool noFade)
        {
            ToggleCloseButton?.Invoke(noFade);
        }

        /// <summary>
        /// Passes the chosen car up unchanged; this view's car and carInfo stay as they are until
        /// SetContent is called again.
        /// </summary>
        private void UpdateCarFromCarSelection(Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo Car)
        {
            OnSelectCar?.Invoke(Car);
        }

        /// <summary>
        /// Stored both locally and in the shared args, so customization views pushed later can
        /// reach the menu room.
        /// </summary>
        public void SetMenuRoom(Game.Components.Graphics.MenuRoom.MenuRoomComponent menuRoom)
        {
            _menuRoom = menuRoom;
            _customizationArg.menuRoom = menuRoom;
        }

        void ColorChanged(Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset preset)
        {
            onColorChanged?.Invoke(preset);
        }

        /// <summary>
        /// Resets the paint mesh to null, so InitProjector must come after this call for the new
        /// car's paint to be used.
        /// </summary>
        public void SetContent(Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo, Game.Data.Cars.Car car, Game.Components.Gameplay.OrbitCameraBehavior orbitCamera)
        {
            this.car = car;
            this._carPaint = null;
            _orbitCamera = orbitCamera;
            this.carInfo = carInfo;

            // The shared args object is mutated in place, so views already holding it will see the
            // new car and camera too.
            _customizationArg.car = this.car;
            _customizationArg.orbitCamera = _orbitCamera;
        }

        public void InitMaterial(IEnumerable<Component> materials, MaterialComponent mainMaterial, MaterialComponent secondaryMaterial)
        {
            _customizationArg.materials = materials;
            _customizationArg.mainMaterial = mainMaterial;
            _customizationArg.secondaryMaterial = secondaryMaterial;
        }

        /// <summary>
        /// Supplies the paint mesh that the Show methods pass to onOrbitTransition.
        /// </summary>
        public void InitProjector(MeshComponent carPaint, GameObject rootObj, GameObject colliderObj, Game.Components.Gameplay.DecalProjector projector)
        {
            this._carPaint = carPaint;
            _customizationArg.carPaint = carPaint;
            _customizationArg.rootObj = rootObj;
            _customizationArg.colliderObj = colliderObj;
            _customizationArg.projector = projector;
        }

        /// <summary>
        /// Needs SetContent first, because the preset lookup uses car.Id.
        /// </summary>
        public void InitColors(Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset currentPreset, Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset defaultPreset)
        {
            _customizationArg.currentPreset = currentPreset;
            _customizationArg.defaultPreset = defaultPreset;

            // The preset sent out comes from the customization lookup, falling back to
            // defaultPreset when that returns null; for example, with no saved preset for this
            // car, onColorChanged receives defaultPreset.
            var preset = _customizationArg.customization.GetCurrentPreset(car.Id, defaultPreset);
            Game.Components.PlayerProfile.CustomizationComponent.MaterialPreset returnPreset = null;
            if (preset != null)
            {
                returnPreset = preset;
            }
            else
            {
                returnPreset = defaultPreset;
            }

            onColorChanged?.Invoke(returnPreset);
        }

        /// <summary>
        /// The flag is stored before the push, so it is already set while the customization view is
        /// being created.
        /// </summary>
        public void ShowCustomization(bool customizationIsStartingPoint = false)
        {
            _customizationIsStartingPoint = customizationIsStartingPoint;
            _carDetailViewStack.Push(typeof(Customization.CarCustomizationRootView), _customizationArg);
        }

        /// <summary>
        /// The upgrade view receives the shared customization args along with the car's id and
        /// info, so customization state stays shared across both views.
        /// </summary>
        public void ShowUpgrade()
        {
            CarUpgradeViewArgs args = new CarUpgradeViewArgs();
            args.CarID = car.Id;
            args.CarInfo = carInfo;
            args.CustomizationArg = _customizationArg;
            args.orbitCamBehavor = _orbitCamera;
            _carDetailViewStack.Push(typeof(CarUpgradeView), args);

            // Signals that orbiting is off while the upgrade view is shown.
            onOrbitTransition?.Invoke(false, _carPaint, null, null, null);
        }

        /// <summary>
        /// Packs the race context into fresh args with the shared customization args and pushes the
        /// career car selection view.
        /// </summary>
        public void ShowCarSelectionMode(Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression, Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig racingConfig, Game.Data.Race currentRace, Game.Data.RaceCampaign currentCampaign)
        {
            Menus.CareerMenu.CareerCarSelectionViewArgs args = new Menus.CareerMenu.CareerCarSelectionViewArgs();
            args.racingProgression = racingProgression;
            args.racingConfig = racingConfig;
            args.currentRace = currentRace;
            args.currentCampaign = currentCampaign;
            args.interactions = _interactions;
            args.customizationArg = _customizationArg;

            // Set to true here and not reset anywhere in this file.
            _carSelectIsStartingPoint = true;
            _carDetailViewStack.Push(typeof(Menus.CareerMenu.CareerCarSelectionView), args);

            // Same orbit-off signal as ShowUpgrade, sent after the push.
            onOrbitTransition?.Invoke(false, _carPaint, null, null, null);
        }

        public void Show()
        {
            this.Visible = true;
        }

        /// <summary>
        /// Level 0 addresses this class's fields by the tokens built in cox; a higher level is
        /// passed to the base class with the level reduced by one.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case 1: OnStackEmpty = (StackEmpty)value; break;
                case 2: OnSelectCar = (SelectCar)value; break;
                case 3: ToggleCloseButton = (OnToggleCloseButton)value; break;
                case 4: onOrbitTransition = (OnOrbitTransition)value; break;
                case 5: onColorChanged = (OnColorChanged)value; break;
                case 6: _vignette = (Controls.BitmapBase)value; break;
                case 7: _cameraController = (Widgets.OrbitCameraController)value; break;
                case 8: _orbitCamera = (Game.Components.Gameplay.OrbitCameraBehavior)value; break;
                case 9: _carPaint = (MeshComponent)value; break;
                case 10: _orbitBackButton = (Widgets.FancyButton)value; break;
                case 11: _animBackButton = (Tween)value; break;
                case 12: _customizationIsStartingPoint = (bool)value; break;
                case 13: _carSelectIsStartingPoint = (bool)value; break;
                case 14: _customizationArg = (CustomizationArgs)value; break;
                case 15: _menuRoom = (Game.Components.Graphics.MenuRoom.MenuRoomComponent)value; break;
                case 16: _carDetailViewStack = (Utils.CarDetailViewStack)value; break;
                case 17: _isInNoUiMode = (bool)value; break;
                case 18: _hideDelay = (Tween)value; break;
                case 19: _interactions = (MenuInteractions)value; break;
                case 20: car = (Game.Data.Cars.Car)value; break;
                case 21: carInfo = (Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo)value; break;
                // Tokens outside 1–21 at level 0 throw rather than being ignored.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue with the same token numbers, so a token written there reads back
        /// the same field here.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return OnStackEmpty;
                case 2: return OnSelectCar;
                case 3: return ToggleCloseButton;
                case 4: return onOrbitTransition;
                case 5: return onColorChanged;
                case 6: return _vignette;
                case 7: return _cameraController;
                case 8: return _orbitCamera;
                case 9: return _carPaint;
                case 10: return _orbitBackButton;
                case 11: return _animBackButton;
                case 12: return _customizationIsStartingPoint;
                case 13: return _carSelectIsStartingPoint;
                case 14: return _customizationArg;
                case 15: return _menuRoom;
                case 16: return _carDetailViewStack;
                case 17: return _isInNoUiMode;
                case 18: return _hideDelay;
                case 19: return _interactions;
                case 20: return car;
                case 21: return carInfo;
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Built lazily by cox and shared by all instances.
        /// </summary>
        static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls cannot
        /// build the map twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int cox(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Each entry pairs an assembly-qualified type name and a member name with the case
            // number used in SetFastValue and GetFastValue.
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>() { { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "OnStackEmpty"), 1 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "OnSelectCar"), 2 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "ToggleCloseButton"), 3 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "onOrbitTransition"), 4 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "onColorChanged"), 5 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_vignette"), 6 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_cameraController"), 7 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_orbitCamera"), 8 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_carPaint"), 9 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_orbitBackButton"), 10 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_animBackButton"), 11 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_customizationIsStartingPoint"), 12 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_carSelectIsStartingPoint"), 13 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_customizationArg"), 14 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_menuRoom"), 15 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_carDetailViewStack"), 16 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_isInNoUiMode"), 17 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_hideDelay"), 18 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "_interactions"), 19 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "car"), 20 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.CarProjectUnlockedView", "carInfo"), 21 }, };

            int recordedLevel;
            if (__FastAccessMap.TryGetValue(fastTokenKey, out recordedLevel))
            {
                // The level goes into bits 24 and up; for example "_carPaint" at level 1 gives 9 |
                // (1 << 24) = 16777225.
                recordedLevel |= level << 24;
            }
            else
            {
                // A name not declared here is looked up in Control one level deeper, which matches
                // SetFastValue sending non-zero levels to the base class.
                recordedLevel = Ixtarex.Engine.UI.Controls.Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }

            return recordedLevel;
        }
    }
}
