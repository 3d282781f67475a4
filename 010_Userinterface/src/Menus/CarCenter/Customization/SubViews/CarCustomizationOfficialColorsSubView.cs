/*
 * Shows a bottom panel with a horizontal scrolling list of paint presets for one car, above an
 * orbit camera for viewing the car. Init builds the controls when the view reaches the stage, and
 * OnResize repeats the layout. OnPush needs Init to have run first: it reads the push arguments
 * and fills the list through InitColors. Tapping an item runs SelectColor, which records the
 * choice in _colorIndex and raises onColorChanged for preview. Only OnPop writes the choice back
 * through SaveColor.
 */
using System.Collections.Generic;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Menus.CarCenter.Customization.Components;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Car = Game.Data.Cars.Car;
using Flash = Ixtarex.Engine.UI.Flash;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
	internal class CarCustomizationOfficialColorsSubView : CarCustomizationSubView
	{
		public delegate void OnColorChanged(CustomizationComponent.MaterialPreset preset);

		private Car _car;
		public OnColorChanged onColorChanged;

		private TopBarWindow _window;
		private ScrollingList _colorsScrollingList;

		/// <summary>
		/// Index into _colors of the selected entry. OnColorsData compares against it so that rows
		/// re-bound while scrolling keep their highlight.
		/// </summary>
		private int _colorIndex;
		/// <summary>
		/// Ordered as follows: an optional "custom" entry, then "default", then the car's static
		/// presets. List positions are the scrolling list's item indices.
		/// </summary>
		private List<KeyValuePair<string, CustomizationComponent.MaterialPreset>> _colors = new List<KeyValuePair<string, CustomizationComponent.MaterialPreset>>();

		public CustomizationComponent Customization;

		private CustomizationComponent.MaterialPreset _initialColor;
		private CustomizationComponent.MaterialPreset _defaultColor;
		private CustomizationComponent.MaterialPreset _currentColor;

		private OrbitCameraController _cameraController;

		public override void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			// The camera controller is created in Init on AddedToStage, so a null value means the
			// view was pushed before being staged. The view then pops itself without reading args.
			if (_cameraController == null)
			{
				ViewStack.Pop();
				return;
			}
			
			CustomizationArgs customArgs = args[0] as CustomizationArgs;
			_car = customArgs.car;
			Customization = customArgs.customization;
			_defaultColor = customArgs.defaultPreset;
			// _initialColor keeps the paint the car had on entry. InitColors compares it with the
			// default to decide whether a "custom" entry is needed.
			_initialColor = _currentColor = customArgs.currentPreset;
			_cameraController.OrbitCamera = customArgs.orbitCamera;
			_cameraController.Enabled = true;
			
			InitColors();
		}

		public override void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
		{
			base.OnPop(actionArgs);

			// _colors is empty if OnPush returned early, and SaveColor would then index past its
			// end.
			if (_colors.Count > 0)
			{
				SaveColor();
			}
		}

		public CarCustomizationOfficialColorsSubView()
		{
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}

		/// <summary>
		/// Undoes every subscription made in the constructor and Init, so a later AddedToStage
		/// would run Init on a fresh set of handlers.
		/// </summary>
		private void Destroy(object sender, System.EventArgs e)
		{
			this.Stage.StageResized -= OnResize;

			AddedToStage -= Init;
			RemovedFromStage -= Destroy;

			_colorsScrollingList.ItemData -= OnColorsData;
			_colorsScrollingList.ItemTap -= OnColorTap;

			_window.backButton.TouchTap -= OnBackButton;
			_window.closeButton.TouchTap -= OnBackButton;
		}

		private void Init(object sender, System.EventArgs e)
		{
			var localViewport = LocalViewport;
			AnchorBounds = new Flash.Geom.Rectangle(0, 0, localViewport.Width, localViewport.Height);

			// Created first and added as the first child, so the window added after it is drawn
			// above the camera's input area.
			_cameraController = new OrbitCameraController(AnchorBounds.Width, AnchorBounds.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
			AddChild(_cameraController);

			_window = new TopBarWindow(AnchorBounds.Width, 355f, LocStringExtensions.LocString("menu.OFFICIAL_COLORS", false), TopBarWindow.Style.Footer, 0f, true);
			// Puts the window at the bottom of the view, with its height fixed at 355.
			_window.Y = AnchorBounds.Height - _window.AnchorBounds.Height;
			_window.backButton.TouchTap += OnBackButton;
			_window.closeButton.TouchTap += OnBackButton;
			_window.backButton.Name = "OfficialColorBackButton";
			_window.closeButton.Name = "OfficialColorCloseButton";
			AddChild(_window);


			var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();

			_window.backButton.X = safeAreaInsets.Left;

			// Places the title 10 units to the right of the back button's right edge, which in
			// turn is offset by the left safe-area inset.
			_window.topBar.GetChildByName("title").X = (_window.backButton.X + _window.backButton.Width) + 10;

			_window.closeButton.X = _window.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width - safeAreaInsets.Right;

			// Widens the top bar background by the right inset so it still reaches the screen edge
			// after the close button is moved inward.
			_window.topBar.GetChildByName("topBarBg").Width = _window.topBar.AnchorBounds.Width + safeAreaInsets.Right;

			// These sizes are static, so they apply to every item of this type. They are taken
			// from the content height: 300 gives items 210 wide and 270 high.
			CarCustomizationOfficialColorItem.width = (_window.content.AnchorBounds.Height) * 0.7f;
			CarCustomizationOfficialColorItem.height = (_window.content.AnchorBounds.Height) * 0.9f;
			var colorScrollingListLayout = new HorizontalLayout()
			{
				VSpacing = 0f,
				HSpacing = 20f,
				HAnchor = HorizontalAnchor.LEFT,
				VAnchor = VerticalAnchor.CENTER
			};

			// For content 1000 wide with items 210 wide, the inner bounds run from x 105 with
			// width 790. The outer bounds run from x -210 with width 1420, one item width past
			// each side.
			var innerBounds = new Flash.Geom.Rectangle(CarCustomizationOfficialColorItem.width * 0.5f, 0,
				_window.content.AnchorBounds.Width - CarCustomizationOfficialColorItem.width,
				_window.content.AnchorBounds.Height);
			var outerBounds = new Flash.Geom.Rectangle(-CarCustomizationOfficialColorItem.width, 0,
				_window.content.AnchorBounds.Width + CarCustomizationOfficialColorItem.width * 2,
				_window.content.AnchorBounds.Height);

			var colorListMask = new RectangleSprite(new Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f);
			colorListMask.MouseEnabled = colorListMask.MouseChildren = false;
			_colorsScrollingList = new ScrollingList(typeof(CarCustomizationOfficialColorItem))
			{
				Layout = colorScrollingListLayout,
				InnerBounds = innerBounds,
				OuterBounds = outerBounds,
				Mask = colorListMask
			};
			colorListMask.Name = "listMask";
			_colorsScrollingList.AddChild(colorListMask);
			_colorsScrollingList.ItemData += OnColorsData;
			_colorsScrollingList.ItemTap += OnColorTap;
			_window.content.AddChild(_colorsScrollingList);

			Stage.StageResized += OnResize;
		}

		private void OnResize(object sender, System.EventArgs e)
		{
			var localViewport = LocalViewport;
			AnchorBounds = new Flash.Geom.Rectangle(0, 0, localViewport.Width, localViewport.Height);
			_cameraController.Width = AnchorBounds.Width;
			_cameraController.Height = AnchorBounds.Height;
			_window.WindowWidth = AnchorBounds.Width;
			_window.Y = AnchorBounds.Height - _window.AnchorBounds.Height;

			// The mask is found by the name given to it in Init. It is resized to the content area
			// again after the window width changes.
			var mask = _colorsScrollingList.GetChildByName("listMask") as RectangleSprite;
			if (mask != null)
			{
				mask.Width = _window.content.AnchorBounds.Width;
				mask.Height = _window.content.AnchorBounds.Height;
			}

			var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();

			_window.backButton.X = safeAreaInsets.Left;

			_window.topBar.GetChildByName("title").X = (_window.backButton.X + _window.backButton.Width) + 10;

			_window.closeButton.X = _window.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width - safeAreaInsets.Right;

			_window.topBar.GetChildByName("topBarBg").Width = _window.topBar.AnchorBounds.Width + safeAreaInsets.Right;
		}

		private void OnColorTap(object sender, ListViewItemEventArgs e)
		{
			SelectColor(e.ItemIndex);
		}

		private void OnColorsData(object sender, ListViewItemEventArgs e)
		{
			var color = _colors[e.ItemIndex];

			var item = e.DisplayItem as CarCustomizationOfficialColorItem;
			item?.SetContent(color.Value.MainColorBody, color.Key, e.ItemIndex, _colorIndex == e.ItemIndex);

			// The item is marked custom only for the entry InitColors adds under the "custom" key.
			if (color.Key == "custom")
			{
				item.SetCustom(true);
			}
			else
			{
				item.SetCustom(false);
			}
		}

		/// <summary>
		/// Example: static presets [a, b] and current preset "b". The first lookup gives 1, _colors
		/// becomes [default, a, b], and the second lookup gives 2. If the current preset is not a
		/// static one, index 0 is selected instead, which is "custom" when that entry was added and
		/// "default" otherwise.
		/// </summary>
		private void InitColors()
		{
			var colorId = Customization.GetCurrentStaticPreset(_car.Id);

			_colorIndex = Customization.GetStaticPresets(_car).FindIndex(p => p.Key == colorId);

			_colors = new List<KeyValuePair<string, CustomizationComponent.MaterialPreset>>();

			if (_colorIndex == -1)
			{
				// A "custom" entry is added only when the entry paint has no static preset and its
				// main body colour differs from the default.
				if (_initialColor.MainColorBody != _defaultColor.MainColorBody)
				{
					_colors.Add(new KeyValuePair<string, CustomizationComponent.MaterialPreset>("custom", _initialColor));
				}
			}

			_colors.Add(new KeyValuePair<string, CustomizationComponent.MaterialPreset>("default", _defaultColor));
			_colors.AddRange(Customization.GetStaticPresets(_car));

			if (_colorIndex == -1)
			{
				_colorIndex = 0;
			}
			else
			{
				_colorIndex = _colors.FindIndex(p => p.Key == colorId);
			}

			// ItemCount is set before SelectColor so that the displayed items exist and carry the
			// right index.
			_colorsScrollingList.ItemCount = _colors.Count;
			SelectColor(_colorIndex);
		}

		/// <summary>
		/// Only items currently displayed are highlighted here. Items that scroll into view later
		/// take their state from _colorIndex in OnColorsData.
		/// </summary>
		private void SelectColor(int index)
		{
			var colorsList = _colorsScrollingList.GetDisplayedItems();

			foreach (var item in colorsList)
			{
				var cItem = item as CarCustomizationOfficialColorItem;
				if (cItem.index == index)
				{
					cItem.Select();
				}
				else
				{
					cItem.Deselect();
				}
			}

			_colorIndex = index;
			_currentColor = _colors[index].Value;
			// Listeners receive the preset for live preview. The choice itself is not saved until
			// the view is popped.
			onColorChanged?.Invoke(_currentColor);
		}

		private void SaveColor()
		{
			// The "custom" entry keeps the car's current paint, so nothing is saved for it. Any
			// other entry except "default" is saved by its key as a static preset id. "default"
			// resets the car's material preset instead.
			if (_colors[_colorIndex].Key == "custom")
			{
				return;
			}

			if (_colors[_colorIndex].Key != "default")
			{
				SaveStaticColor(_colors[_colorIndex].Key);
			}
			else
			{
				ResetToDefaultColor();
			}
		}

		private void SaveStaticColor(string colorId)
		{
			Customization.SelectStaticPreset(colorId, _car.Id);
		}

		private void ResetToDefaultColor()
		{
			Customization.ResetMaterialPreset(_car.CarID);
		}

		/// <summary>
		/// The back and close buttons both use this handler, so both pop the view, which saves the
		/// selection in OnPop.
		/// </summary>
		private void OnBackButton(object sender, TouchEventArgs touchEvent)
		{
			ViewStack.Pop();
		}
	}
}
