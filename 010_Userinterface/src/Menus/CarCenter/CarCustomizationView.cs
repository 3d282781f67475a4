/*
 * A car customization screen shown on a detail-view stack, letting the player preview and save
 * paint presets and liveries. OnPush takes a CustomizationArgs, hands its customization component
 * to three tab subviews (official colors, custom colors, liveries), then sets the car, the colors
 * and the projector in that order before calling Show. Color edits reach listeners as previews
 * through onColorChanged, and CancelColorChange reverts them to the stored preset unless a subview
 * saved them through the customization component. While the player drags to orbit the car, the HUD
 * slides off screen; after release and a short delay it slides back, with tweens played in
 * Advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Data;
using Game.Data.Cars;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Motion;
using Game.Components.Gameplay;
using Game.Components.Settings;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Controls;
using UserInterface.Animations;
using UserInterface.Menus.CarCenter.Customization;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Menus.CarCenter.Utils;

namespace UserInterface.Menus.CarCenter
{
	/// <summary>
	/// Init, subscribed to AddedToStage, builds the child controls that OnPush, Show and the tab
	/// handlers later use.
	/// </summary>
	[FastAccess]
	public class CarCustomizationView : CarDetailView
	{
		/// <summary>
		/// Raised with true and null when free orbiting or the livery tab begins, and with false
		/// and the car paint mesh when the HUD returns.
		/// </summary>
		public delegate void OnOrbitTransition(bool canOrbit, MeshComponent car);
		public OnOrbitTransition onOrbitTransition;

		/// <summary>
		/// Raised with the preset to preview, both for live edits from a subview and when an
		/// unsaved edit is reverted.
		/// </summary>
		public delegate void OnColorChanged(CustomizationComponent.MaterialPreset preset);
		public OnColorChanged onColorChanged;

		private CustomizationComponent _customization;
		private CustomizationArgs _data;
		/// <summary>
		/// Its world bounding-box center is given to every part selector, and it is passed out with
		/// onOrbitTransition when the HUD returns.
		/// </summary>
		private MeshComponent _carPaint;

		private DecalProjector _projector;

		public FancyButton backButton { get; private set; }
		public bool isShown { get; private set; }

		private TabsContainer _tabs;

		private Toggle _officialColorsTab;
		private Toggle _customColorsTab;
		private Toggle _liveryTab;

		private CustomColorView _customColorView;
		private OfficialColorsView _officialColorsView;
		private CustomLiveriesView _customLiveriesView;

		/// <summary>
		/// Filled by InitProjector and emptied by SetContent, which also unsubscribes and removes
		/// each selector.
		/// </summary>
		private List<CustomizationPartSelector> _customizationParts = new List<CustomizationPartSelector>();

		/// <summary>
		/// Values are cast to and from the tab index, so their order must match the AddTab calls in
		/// CreateTabs; the member count also sets the tab width.
		/// </summary>
		private enum Tab
		{
			OfficialColors,
			CustomColors,
			Liveries
		};

		/// <summary>
		/// The preset given to the color subviews on a tab refresh; UpdateColor, CancelColorChange
		/// and RefreshCustomizations overwrite it.
		/// </summary>
		private CustomizationComponent.MaterialPreset _initialPreset;
		private CustomizationComponent.MaterialPreset _defaultPreset;
		private ContainerControl _spinner;

		private const float _hMargins = 30;
		private const float _vMargins = 25;
		private const float _buttonWidth = 130;
		private const float _buttonHeight = 93;
		private const float _spinnerSize = 100;

		private const float _tabHeight = 100;
		private const float _topBarHeight = 120;

		private OrbitCameraController _cameraController;

		private bool _orbiting;
		/// <summary>
		/// Both tweens start from the current _hudPositionValue, so reversing mid-slide continues
		/// from where the HUD is: hiding at 0.4 tweens from 0.4 to 1.
		/// </summary>
		private Tween<float> _showHud;
		private Tween<float> _hideHud;
		private Silence _showHudDelay;
		private const float _showHudDelayDuration = 1.2f;
		/// <summary>
		/// 0 means the HUD is on screen and 1 means fully slid out; it starts at 1.
		/// </summary>
		private float _hudPositionValue;
		private const float _hudAnimDuration = 0.5f;

		public CarCustomizationView()
		{
			RemovedFromStage += OnRemoved;
			AddedToStage += Init;
		}

		/// <summary>
		/// Sizes the view to the viewport and builds the camera controller, the back button, the
		/// tabs and the spinner, leaving the HUD in its hidden pose.
		/// </summary>
		private void Init(object sender, EventArgs e)
		{
			var viewport = LocalViewport;
			AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

			// The controller covers the whole view, and its TouchBegin is what hides the HUD
			// during orbiting.
			_cameraController = new OrbitCameraController(AnchorBounds.Width, AnchorBounds.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
			_cameraController.TouchBegin += OnTouchBegin;
			_cameraController.Visible = false;
			AddChild(_cameraController);

			//-------------------- BACK BUTTON----------------//
			ContainerControl topBarContainer = new ContainerControl();
			topBarContainer.AnchorBounds = new Rectangle(0, 0, _buttonWidth, _buttonHeight);
			topBarContainer.X = 0f;
			topBarContainer.Y = 15f;
			AddChild(topBarContainer);

			backButton = MenuUtils.CreateBitmapButton(_buttonWidth, _buttonHeight, Assets.common.btn_back, null, null, 0f, 0f);
			backButton.Name = "_backButton";
			backButton.onClick += OnBack;
			topBarContainer.AddChild(backButton);
			//-------------------- /BACK BUTTON ----------------//

			//--------------------TABS CONTAINER --------------//
			CreateTabs(AnchorBounds.Width, AnchorBounds.Height);
			_tabs.tabBarContainer.Visible = false;
			//-------------------/TABS CONTAINER --------------//

			CreateSpinner();
			_spinner.Visible = false;

			// These match UpdateHudPosition at value 1, the hidden pose, so the first ShowHud
			// tween slides everything in from off screen.
			backButton.X = -160f;
			_officialColorsView.panel.X = _officialColorsView.panel.AnchorBounds.Width;
			_customColorView.panel.X = _customColorView.panel.AnchorBounds.Width;

			_hudPositionValue = 1;
			// Per-frame updates stay off until Show turns them on.
			NeedsAdvance = false;
		}

		/// <summary>
		/// Expects args[0] to be a CustomizationArgs. SetContent must come first, because
		/// InitColors reads car.Id and InitProjector reads car.Customisation.
		/// </summary>
		public override void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);
			_data = args[0] as CustomizationArgs;

			_customization = _data.customization;
			_officialColorsView.Customization = _customization;
			_customColorView.Customization = _customization;
			_customLiveriesView.Customization = _customization;

			SetContent(_data.car, _data.orbitCamera);
			InitColors(_data.currentPreset, _data.defaultPreset);
			InitProjector(_data.carPaint, _data.rootObj, _data.colliderObj, _data.projector);

			Show();
		}

		/// <summary>
		/// Drops the handlers that Show subscribes, in case the view leaves the stage without Hide.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			Stage.CaptureTouchEnd -= OnTouchEnd;

			_customization.OnCustomizationsRefreshed -= RefreshCustomizations;
		}

		/// <summary>
		/// With lifted null comparisons, a car without Customisation gets false for official colors
		/// and liveries, while custom body color defaults to allowed.
		/// </summary>
		private bool AllowOfficialColor => car.Customisation?.OfficialColor?.Length > 0;
		private bool AllowCustomColor => car.Customisation?.CustomBodyColor ?? true;
		private bool AllowLevery => car.Customisation?.StickerPacks?.Count > 0;

		public Car car { get; private set; }
		/// <summary>
		/// Swaps the car into every subview, sets which tabs can be clicked, and discards the
		/// previous car's part selectors so InitProjector can build new ones.
		/// </summary>
		public void SetContent(Car car, OrbitCameraBehavior orbitCamera)
		{
			this.car = car;

			_cameraController.OrbitCamera = orbitCamera;

			_spinner.Visible = false;

			_officialColorsView.SetContent(car);
			_customColorView.SetContent(car);
			_customLiveriesView.SetContent(car, orbitCamera);

			_officialColorsTab.interactable = AllowOfficialColor;
			_customColorsTab.interactable = AllowCustomColor;
			_liveryTab.interactable = AllowLevery;

			foreach (var customizationPart in _customizationParts)
			{
				customizationPart.TouchTap -= OnCustomizationPartTap;
				RemoveChild(customizationPart);
			}
			_customizationParts.Clear();
		}

		/// <summary>
		/// Builds one selector per part table entry the car supports and enables the livery tab
		/// only if the car has a collider mesh and allows liveries.
		/// </summary>
		public void InitProjector(MeshComponent carPaint, GameObject rootObj, GameObject colliderObj, DecalProjector projector)
		{
			_carPaint = carPaint;
			_projector = projector;

			if (CarCustomizationParts.Table != null)
			{
				foreach (CarCustomizationPart customizationPart in CarCustomizationParts.Table)
				{
					// Skips entries with no part ID or no object paths, and non-Special entries
					// whose flags share no bit with the car's CustomizationSubSections.
					if (customizationPart.PartID == CarCustomization.SpecialCustomization.None || customizationPart.ObjectsPath.Count == 0
						|| (customizationPart.PartID != CarCustomization.SpecialCustomization.Special && (car.Customisation == null || (customizationPart.PartID & car.Customisation.CustomizationSubSections) == CarCustomization.SpecialCustomization.None)))
					{
						continue;
					}

					// The selector sits at the average of the found objects' positions: objects at
					// (0,0,0) and (2,0,0) give (1,0,0), then the part Offset is added.
					Vector3 position = Vector3.Zero;
					int nbPoints = 0;
					foreach (string objectPath in customizationPart.ObjectsPath)
					{
						// Paths in the table are relative, so they are appended to the root
						// object's path; objects that aren't found are left out of the average.
						GameObject go = rootObj.FindObject(rootObj.Path + objectPath);

						if (go == null)
						{
							continue;
						}

						if (customizationPart.UseMeshCenter)
						{
							// Uses the mean of the world bounding-box centers of the object's
							// meshes instead of its pivot.
							position += go.AllComponents.OfType<MeshComponent>().Average((mc => mc.WorldBoundingBox.Center));
							nbPoints++;
						}
						else
						{
							position += go.WorldPosition;
							nbPoints++;
						}
					}
					if (nbPoints > 0)
					{
						position /= nbPoints;
						position += customizationPart.Offset;
						_customizationParts.Add(new CustomizationPartSelector(position, _carPaint.WorldBoundingBox.Center, customizationPart));
					}
				}

				// Selectors start hidden and become visible only while orbiting or on the livery
				// tab.
				foreach (var customizationPart in _customizationParts)
				{
					customizationPart.Visible = false;
					customizationPart.TouchTap += OnCustomizationPartTap;
					AddChild(customizationPart);
				}
			}

			// This overrides the value SetContent gave the livery tab, because liveries also need
			// a collider mesh to project onto.
			if (colliderObj != null && colliderObj.GetComponent<MeshComponent>() != null && AllowLevery)
			{
				_liveryTab.interactable = true;
				_customLiveriesView.InitProjector(rootObj, colliderObj, projector);
			}
			else
			{
				_liveryTab.interactable = false;
			}
		}

		private void OnCustomizationPartTap(object sender, TouchEventArgs touchEvent)
		{
		}

		/// <summary>
		/// Opens the custom tab if a custom preset is saved, then reverts any preview to the stored
		/// preset and feeds the selected subview.
		/// </summary>
		public void InitColors(CustomizationComponent.MaterialPreset initialPreset, CustomizationComponent.MaterialPreset defaultPreset)
		{
			_initialPreset = initialPreset;
			_defaultPreset = defaultPreset;

			if (_customization.GetCurrentCustomPreset(car.Id) != null)
			{
				_tabs.SelectTab((int)Tab.CustomColors);
			}
			else
			{
				_tabs.SelectTab((int)Tab.OfficialColors);
			}

			CancelColorChange();
			UpdateCurrentTab();
		}

		/// <summary>
		/// Chooses the tab in this order: custom colors if saved and allowed, official colors,
		/// custom colors, and liveries as the last choice. It subscribes the handlers that Hide and
		/// OnRemoved remove.
		/// </summary>
		public void Show()
		{
			isShown = true;
			// Advance must run so the show tween and the hide-delay timer can play.
			NeedsAdvance = true;
			_cameraController.Visible = true;
			backButton.Visible = true;

			if (_customization.GetCurrentCustomPreset(car.Id) != null && AllowCustomColor)
			{
				_tabs.SelectTab((int)Tab.CustomColors);
			}
			else if (AllowOfficialColor)
			{
				_tabs.SelectTab((int)Tab.OfficialColors);
			}
			else if (AllowCustomColor)
			{
				_tabs.SelectTab((int)Tab.CustomColors);
			}
			else
			{
				_tabs.SelectTab((int)Tab.Liveries);
			}

			UpdateCurrentTab();

			ShowHud();

			Stage.CaptureTouchEnd += OnTouchEnd;

			_customization.OnCustomizationsRefreshed += RefreshCustomizations;
		}

		/// <summary>
		/// The slide-out finishes in Advance, which turns per-frame updates off there because
		/// isShown is now false.
		/// </summary>
		public void Hide()
		{
			isShown = false;
			_cameraController.Visible = false;
			backButton.Visible = false;

			HideHud();

			Stage.CaptureTouchEnd -= OnTouchEnd;

			_customization.OnCustomizationsRefreshed -= RefreshCustomizations;
		}

		/// <summary>
		/// Keeping the preview as _initialPreset means a later tab refresh shows the edited color,
		/// not the saved one.
		/// </summary>
		private void UpdateColor(CustomizationComponent.MaterialPreset preset)
		{
			_initialPreset = preset;
			onColorChanged?.Invoke(preset);
		}

		private void SaveStaticPreset(string presetId)
		{
			_customization.SelectStaticPreset(presetId, car.Id);
		}

		private void SaveCustomPreset(CustomizationComponent.CustomMaterialPreset customPreset)
		{
			_customization.SaveCustomPreset(customPreset, car.Id);
		}

		private void ResetToDefaultColor()
		{
			_customization.ResetMaterialPreset(car.CarID);
		}

		/// <summary>
		/// An empty list deletes the car's livery set instead of saving it as empty.
		/// </summary>
		private void SaveCustomLiverySet(List<CustomizationComponent.Livery> customLiveries)
		{
			if (customLiveries.Count == 0)
			{
				_customization.DeleteCustomLiverySet(car.Id);
			}
			else
			{
				_customization.SaveCustomLiverySet(customLiveries, car.Id);
			}
		}

		private void RefreshCustomizations()
		{
			// When something happens to the customizations (e.g. switching car, granting customization, etc.)
			// we display the default color.
			_initialPreset = _customization.GetCurrentPreset(car.Id, _defaultPreset);
			UpdateCurrentTab();
		}

		/// <summary>
		/// Unsaved previews are reverted before the view is popped, so the car keeps its stored
		/// look.
		/// </summary>
		private void OnBack()
		{
			SetCustomizationPartVisibility(false);

			// We don't want to modify the customization for the selected car unless it's saved.
			CancelColorChange();

			CarDetailViewStack.Pop();
		}

		/// <summary>
		/// The call already takes _defaultPreset as its fallback; if it still returns null,
		/// _defaultPreset is used directly.
		/// </summary>
		private void CancelColorChange()
		{
			// NOTE: If we don't have a current custom color, this is the same as the current color.
			CustomizationComponent.MaterialPreset defaultPreset = _customization.GetCurrentPreset(car.Id, _defaultPreset);
			if (defaultPreset != null)
			{
				_initialPreset = defaultPreset;
			}
			else
			{
				_initialPreset = _defaultPreset;
			}

			onColorChanged?.Invoke(_initialPreset);
		}

		/// <summary>
		/// The liveries tab has no preset to initialise.
		/// </summary>
		private void UpdateCurrentTab()
		{
			switch ((Tab)_tabs.CurrentTab())
			{
				case Tab.OfficialColors:
					_officialColorsView.InitColors(_initialPreset, _defaultPreset);
					break;
				case Tab.CustomColors:
					_customColorView.InitColors(_initialPreset, _defaultPreset);
					break;
				case Tab.Liveries:
					break;
			}
		}

		/// <summary>
		/// Every tab switch throws away an unsaved color preview. While shown, the livery tab
		/// enters orbit mode, cancels a pending HUD return and shows the selectors. Other tabs
		/// leave orbit mode, and the livery view is hidden only if its tab is interactable.
		/// </summary>
		private void OnTabChanged(int index)
		{
			CancelColorChange();
			UpdateCurrentTab();
			if (isShown)
			{
				if (_tabs.CurrentTab() == (int)Tab.Liveries)
				{
					_customLiveriesView.Show();
					onOrbitTransition?.Invoke(true, null);
					_showHudDelay = null;
					SetCustomizationPartVisibility(true);
				}
				else
				{
					if(_liveryTab.interactable)
						_customLiveriesView.Hide();
					onOrbitTransition?.Invoke(false, _carPaint);
					SetCustomizationPartVisibility(false);
				}
			}
		}

		private void HideSpinner()
		{
			_spinner.Visible = false;
		}

		private void ShowSpinner()
		{
			_spinner.Visible = true;
		}

		/// <summary>
		/// Clears the delay timer by calling ShowHud when it finishes. The hide tween has priority
		/// over the show tween, and each finished tween snaps its controls to the end pose.
		/// </summary>
		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);

			// Set again every frame so the view keeps advancing; the only place it is turned off
			// is below, once the hide tween ends and the view is not shown.
			NeedsAdvance = true;

			if (_showHudDelay != null && !_showHudDelay.Play(dt))
			{
				SetCustomizationPartVisibility(false);
				ShowHud();
			}

			if (_hideHud != null && !_hideHud.Play(dt))
			{
				_hideHud = null;
				backButton.X = -160f;
				_officialColorsView.panel.X = _officialColorsView.panel.AnchorBounds.Width;
				_customColorView.panel.X = _customColorView.panel.AnchorBounds.Width;
				if (!isShown)
					NeedsAdvance = false;
			}
			else if (_showHud != null && !_showHud.Play(dt))
			{
				_showHud = null;
				backButton.X = 0;
				_officialColorsView.panel.X = 0;
				_customColorView.panel.X = 0;
			}
		}

		private void SetCustomizationPartVisibility(bool isVisible)
		{
			foreach (var customizationPart in _customizationParts)
				customizationPart.Visible = isVisible;
		}

		/// <summary>
		/// Shows the tab bar, slides the HUD from its current position to 0, and cancels any
		/// pending hide or delayed show.
		/// </summary>
		private void ShowHud()
		{
			_tabs.tabBarContainer.Visible = true;

			if (_tabs.CurrentTab() == (int)Tab.Liveries)
			{
				_customLiveriesView.Show();
			}

			_showHud = new Tween<float>(TimeSpan.FromSeconds(_hudAnimDuration), _hudPositionValue, 0, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
			_showHud.OnUpdate += UpdateHudPosition;

			_hideHud = null;
			_showHudDelay = null;

			onOrbitTransition?.Invoke(false, _carPaint);
		}

		/// <summary>
		/// A hide tween that is already running is not restarted, so repeated touches during the
		/// slide do not reset it.
		/// </summary>
		private void HideHud()
		{
			_showHud = null;
			_showHudDelay = null;

			_tabs.tabBarContainer.Visible = false;

			if (_liveryTab.interactable && _customLiveriesView.Visible)
				_customLiveriesView.Hide();

			if (_hideHud == null)
			{
				_hideHud = new Tween<float>(TimeSpan.FromSeconds(_hudAnimDuration), _hudPositionValue, 1, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
				_hideHud.OnUpdate += UpdateHudPosition;
			}
		}

		/// <summary>
		/// Ignored on the livery tab. The orbit notification fires only if no hide is in progress,
		/// so one drag does not raise it twice.
		/// </summary>
		private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			if (_tabs.CurrentTab() == (int)Tab.Liveries)
				return;

			_orbiting = true;

			if (_hideHud == null)
			{
				onOrbitTransition?.Invoke(true, null);
			}
			SetCustomizationPartVisibility(true);

			HideHud();
		}

		/// <summary>
		/// Subscribed on the stage, so a release anywhere counts. The delayed return is scheduled
		/// only if the HUD is not already sliding back.
		/// </summary>
		private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (_tabs.CurrentTab() == (int)Tab.Liveries)
				return;

			if (_orbiting)
			{
				if (_showHud == null)
				{
					_showHudDelay = new Silence(TimeSpan.FromSeconds((double)_showHudDelayDuration));
				}

				_orbiting = false;
			}
		}

		/// <summary>
		/// A value of 0.5 puts the back button at -80 and each panel half of its width to the
		/// right.
		/// </summary>
		private void UpdateHudPosition(float value, float progress)
		{
			_hudPositionValue = value;
			backButton.X = -value * 160f;
			_officialColorsView.panel.X = value * _officialColorsView.panel.AnchorBounds.Width;
			_customColorView.panel.X = value * _customColorView.panel.AnchorBounds.Width;
		}

		/// <summary>
		/// The subviews are built with _customization as it stands now; OnPush assigns the
		/// customization component to each of them afterwards.
		/// </summary>
		private void CreateTabs(float width, float height)
		{
			_tabs = new TabsContainer(width, height - _topBarHeight, TabsContainer.Layout.BottomLeftToRight, _tabHeight);
			_tabs.Y = _topBarHeight;
			_tabs.onTabChanged += OnTabChanged;
			AddChild(_tabs);

			string[] tabNames = Enum.GetNames(typeof(Tab));
			// The width is shared equally among the enum members, giving three tabs.
			float tabWidth = width / tabNames.Length;

			_officialColorsView = new OfficialColorsView(width, height - _tabHeight - _topBarHeight, _customization);
			_officialColorsView.onColorChanged += UpdateColor;
			_officialColorsView.onResetToDefault += ResetToDefaultColor;
			_officialColorsView.onSavePreset += SaveStaticPreset;

			_customColorView = new CustomColorView(width, height - _tabHeight - _topBarHeight, _customization);
			_customColorView.onColorChanged += UpdateColor;
			_customColorView.onSavePreset += SaveCustomPreset;

			_customLiveriesView = new CustomLiveriesView(width, height - _tabHeight - _topBarHeight, _customization, _cameraController);
			_customLiveriesView.onSaveLiverySet += SaveCustomLiverySet;

			_officialColorsTab = CreateTabButton(tabWidth, _tabHeight, "//Official Colors");
			_tabs.AddTab(_officialColorsTab, _officialColorsView);

			_customColorsTab = CreateTabButton(tabWidth, _tabHeight, "//Custom Colors");
			_tabs.AddTab(_customColorsTab, _customColorView);

			_liveryTab = CreateTabButton(tabWidth, _tabHeight, "//Liveries");
			_tabs.AddTab(_liveryTab, _customLiveriesView);
		}

		private Toggle CreateTabButton(float width, float height, string name)
		{
			// The states differ only in text color, background image and optional tint.
			var normal = CreateTabButtonState(width, height, name, 0X6E7387, Assets.common.panel_bg, 0x343942);
			var highlighted = CreateTabButtonState(width, height, name, 0XFFFFFF, Assets.friends.tab_bg);
			var active = CreateTabButtonState(width, height, name, 0X6E7387, Assets.friends.tab_bg);
			var disabled = CreateTabButtonState(width, height, name, 0X6E7387, Assets.common.panel_bg, 0x1B212C);

			return new Toggle(width, height, highlighted, normal, active, disabled);
		}

		/// <summary>
		/// The label starts 68 units in and fills the remaining width at full height, centered
		/// vertically.
		/// </summary>
		private ContainerControl CreateTabButtonState(float width, float height, string text, UInt32 textColor, string bgImg, UInt32 bgColor = 0xFFFFFF)
		{
			ContainerControl cont = new ContainerControl();
			cont.AnchorBounds = new Rectangle(0, 0, width, height);

			BitmapBase bg = new BitmapBase(bgImg);
			bg.Width = width;
			bg.Height = height;
			// White is the default color, and it means no tint is applied.
			if (bgColor != 0xFFFFFF)
				bg.Tint(bgColor);
			cont.AddChild(bg);

			Textfield label = new Textfield();
			label.FontName = "rajdhani_semibold";
			label.TextColor = textColor;
			label.X = 68;
			label.Align = TextFormatAlign.Left;
			label.VAlign = TextFormatVAlign.Middle;
			label.AntiSpillType = AntiSpillType.None;
			label.FontSize = 35;
			label.Width = width - 68;
			label.Height = height;
			label.Text = text;
			label.Multiline = false;
			cont.AddChild(label);

			return cont;
		}

		/// <summary>
		/// Builds a full-view half-transparent black overlay with a spinning bitmap centered on it,
		/// which Init and SetContent keep hidden.
		/// </summary>
		private void CreateSpinner()
		{
			_spinner = new ContainerControl();
			_spinner.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);

			Sprite inputs = Draw.DrawRectangle(_spinner.AnchorBounds, 0x0);
			inputs.Alpha = 0.5f;
			_spinner.AddChild(inputs);

			//Spinning sprite
			Spin spinnyContainer = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
			spinnyContainer.X = (_spinner.AnchorBounds.Width - spinnyContainer.AnchorBounds.Width) / 2;
			spinnyContainer.Y = (_spinner.AnchorBounds.Height - spinnyContainer.AnchorBounds.Height) / 2;
			spinnyContainer.Start();
			_spinner.AddChild(spinnyContainer);

			BitmapBase spinny = new BitmapBase(Assets.common.spinner);
			spinny.Width = _spinnerSize;
			spinny.Height = _spinnerSize;
			spinnyContainer.spinnyContainer.AddChild(spinny);

			AddChild(_spinner);
		}
	}
}
