/*
 * Builds a graphics settings tab with a GPU quality slider and its Low/Medium/High labels, a
 * separator line, an anti-aliasing checkbox and a reset button. The tab is seeded from
 * GraphicsSettingsBridge, falling back to the loaded GPU profile and PostProcessManager's render
 * scale when the bridge holds empty or zero values. Checkbox taps and the two Update methods
 * change only fields. Those fields are written through the bridge and saved when the restart
 * popup's OK callback exits the application. Reset saves cleared values and then shows that same
 * popup.
 */
namespace UserInterface.Setting.Tabs
{
	using System.Text;
	using atlas;
	using UserInterface.Controls;
	using Game.Utils;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Layout;
	using UserInterface.Components.Generic;
	using UserInterface.Widgets;
	using UserInterface.Popups;
	using UserInterface.Popups.Params;
	using UserInterface.Bridges.Setting;
	using UserInterface.Utilities;
	using UserInterface.Managers;
	using UserInterface.Widgets.FlatGrey;

	internal class GraphicsView : MenuBase, IFastAccess
	{
		/// <summary>
		/// Lazily creates an instance with the parameterless constructor, which leaves _root,
		/// _windows and the bridge null and builds no content. Because the two-argument constructor
		/// also assigns _instance, once it has run this property returns that fully built view.
		/// </summary>
		public static GraphicsView Instance
		{
			get
			{
				if (_instance == null) _instance = new GraphicsView();

				return _instance;
			}
		}

		private static GraphicsView _instance = null;
		private RootManager _root;
		private TopBarWindow _windows;

		private BitmapBase line;

		private Sprite _basicSlot;
		private Sprite _basicHandle;
		private ScrollBar _basicSlider;
		/// <summary>
		/// Layout measurements in pixels; _withSlotSlider is the slider width and also spaces the
		/// three quality labels.
		/// </summary>
		private float _distanceFromCheckBoxtoText = 70;
		private float _checkboxSize = 60;
		private float _withSlotSlider = 1200;

		private float _heightSlotSlider = 20;

		// Actual value for settings
		public float _renderScaleValue = 0.0f;
		/// <summary>
		/// Starting slider position: 0, 0.5 or 1 for low, medium or high, chosen in
		/// Create_GraphicContent.
		/// </summary>
		private float _basicGPUValue;
		public string _GPUSettingUser;

		/// <summary>
		/// Slider positions matched to the profile names "GPU_LOW", "GPU_MEDIUM" and "GPU_HIGH".
		/// </summary>
		private const float _GPULowValue = 0f;
		private const float _GPUMediumValue = 0.5f;
		private const float _GPUHighValue = 1f;

		private float _qualityTextPosX = 50;
		private float _qualityTextPosY = 50;

		public bool _enableFXAA;
		public bool _isFullScreenUserSetting;

		private CheckBox _fullScreenCheckbox;
		private CheckBox _antiAliasCheckbox;

		private FancyButton _applyButton;
		private FancyButton _resetButton;
		
		private TextBase _applyButtonLabel;
		private TextBase _resetButtonLabel;
		private GraphicsSettingsBridge _graphicsSettingBridge;

		public GraphicsView()
		{
		}

		/// <summary>
		/// Every setting field is read from the bridge before Create_GraphicContent runs, because
		/// building the widgets reads those fields for the initial slider and checkbox states.
		/// </summary>
		public GraphicsView(RootManager root, TopBarWindow windows)
		{
			_root = root;
			_windows = windows;

			_graphicsSettingBridge = _root.GetBridge<GraphicsSettingsBridge>();

			_renderScaleValue = _graphicsSettingBridge._renderTargetSizeScale;

			// A stored scale of zero means no user value, so the current
			// PostProcessManager.RenderTargetSizeScale is used. A nonzero value is kept after a
			// ToString/float.Parse round trip.
			_renderScaleValue = (0.0f != _renderScaleValue) ? float.Parse(_renderScaleValue.ToString()) : PostProcessManager.RenderTargetSizeScale;
			_GPUSettingUser = _graphicsSettingBridge._GPUProfile;

			StringBuilder GPUprofil = new StringBuilder();
			// The builder's text after this call is the fallback profile name used on the next
			// line when the bridge's profile is empty.
			atlas.GameOptions.GetLoadedProfileName(GPUprofil, "GPU");

			// Only the exact empty string triggers the fallback; a null profile is not equal to ""
			// and stays null.
			_GPUSettingUser = (_GPUSettingUser != "") ? _GPUSettingUser : GPUprofil.ToString();
			_enableFXAA = _graphicsSettingBridge._EnableFXAA;
			_isFullScreenUserSetting = _graphicsSettingBridge._isFullScreen;

			Create_GraphicContent();

			_instance = this;
		}

		private void Create_GraphicContent()
		{
			Create_Textfield("settings.GRAPHICS_QUALITY", _qualityTextPosX + _distanceFromCheckBoxtoText, _qualityTextPosY, 50);

			// Slider Quality
			_basicSlot = new Sprite();
			_basicHandle = new Sprite();

			// A profile name outside the three cases leaves _basicGPUValue unchanged, by default
			// 0, so the slider starts at the low end. For example, "GPU_MEDIUM" gives 0.5 and a
			// handle halfway along the slot.
			if (_GPUSettingUser != "")
			{
				switch (_GPUSettingUser)
				{
					case "GPU_LOW":
						_basicGPUValue = _GPULowValue;
						break;
					case "GPU_HIGH":
						_basicGPUValue = _GPUHighValue;
						break;
					case "GPU_MEDIUM":
						_basicGPUValue = _GPUMediumValue;
						break;
				}
			}

			// With the defaults, the slider sits at x = 50 + 350 = 400 and y = 50 + 100 = 150, and
			// is 1200 wide and 20 high.
			_basicSlider = new ScrollBar("GPU", _basicSlot, _basicHandle, _qualityTextPosX + 350, _qualityTextPosY + 100, _basicGPUValue, _withSlotSlider, _heightSlotSlider, false);
			AddChild(_basicSlider);

			// These labels read _basicSlot.X and Y, so they must be created after the ScrollBar
			// has positioned the slot. The labels are offset by 0, 600 and 1200, matching slider
			// values 0, 0.5 and 1.
			Create_Textfield("settings.GRAPHICS_LOW", (_basicSlot.X - (50)), _basicSlot.Y + 50, 45);
			Create_Textfield("settings.GRAPHICS_MEDIUM", (_basicSlot.X - (50)) + _withSlotSlider / 2, _basicSlot.Y + 50, 45);
			Create_Textfield("settings.GRAPHICS_HIGH", (_basicSlot.X - (50)) + _withSlotSlider, _basicSlot.Y + 50, 45);

			line = new BitmapBase(UserInterface.Assets.tle.bg_competition2, false, 50, 50);
			line.X = 0;
			// The separator is centred vertically less 100 pixels and spans the window's anchor
			// width; the checkbox below is positioned relative to it.
			line.Y = _windows.Height / 2 - 100;
			line.Width = _windows.AnchorBounds.Width;
			line.Height = 20;
			AddChild(line);

			// CheckBoxFullScreen
			Sprite iconSprite = new Sprite();
			_fullScreenCheckbox = new CheckBox(UserInterface.Assets.specializations.square_incomplete, UserInterface.Assets.specializations.square_completed);
			_fullScreenCheckbox.Checked = _isFullScreenUserSetting;
			_fullScreenCheckbox.TouchTap += Check_FullScreen;

			// CheckBoxAA
			Sprite iconSpriteAA = new Sprite();
			_antiAliasCheckbox = new CheckBox(UserInterface.Assets.specializations.square_incomplete, UserInterface.Assets.specializations.square_completed);

			// The anti-aliasing checkbox sits 150 pixels below the separator and 800 pixels in
			// from the window's right edge, on a 60 by 60 black square.
			CreateCheckBox(_antiAliasCheckbox, _checkboxSize, _checkboxSize, _windows.Width - 800, line.Y + 150, new Vector2(100, 100));

			_antiAliasCheckbox.Checked = _enableFXAA;
			_antiAliasCheckbox.TouchTap += Check_AntiAlias;

			// The label is placed 70 pixels right of the checkbox and 10 pixels higher, so it sits
			// beside the box.
			Create_Textfield("settings.GRAPHICS_ANTI_ALIASING", _antiAliasCheckbox.X + _distanceFromCheckBoxtoText, _antiAliasCheckbox.Y - 10, 45);

			// Reset button
			_resetButton = MenuUtils.CreateNineSliceButton
			(350f, 100f, "Menus/assets/png/" + Assets.common.btn_generique_green, null, 40, 0x3A3532, TextFormatAlign.CENTER);
			// The button is anchored to the parent's right edge at a fixed height of 650.
			_resetButton.AnchorReference = AnchorReference.Parent;
			_resetButton.HAnchor = HorizontalAnchor.RIGHT;
			_resetButton.Y = 650;
			_resetButton.onClick += ResetButtonOnClick;
			AddChild(_resetButton);

			_resetButtonLabel = new TextBase()
			{
				StringID = "settings.GRAPHICS_RESET",
				FontName = Config.Constants.RAJDHANI_SEMIBOLD,
				TextColor = 0x34424E,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.CENTER,
				AntiSpillType = AntiSpillType.None,
				FontSize = 40,
				Width = _resetButton.AnchorBounds.Width,
				Height = _resetButton.AnchorBounds.Height
			};
			// The label is sized to the button's bounds so that centre alignment places the text
			// in the middle of the button.
			_resetButton.additionalContent.AddChild(_resetButtonLabel);

			AddChild(_resetButton);
		}

		/// <summary>
		/// Adds a centred caption with a fixed 50 by 86 box at the given position. No reference is
		/// kept, so the caption cannot be changed later.
		/// </summary>
		private void Create_Textfield(string stringID, float X, float Y, int FontSize)
		{
			TextBase txt = new TextBase
			{
				StringID = stringID,
				Width = 50,
				X = X,
				Y = Y,
				Height = 86,
				FontName = Config.Constants.RAJDHANI_SEMIBOLD,
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.CENTER,
				AntiSpillType = AntiSpillType.None,
				FontSize = FontSize
			};
			AddChild(txt);
		}

		/// <summary>
		/// A tap flips the checkbox and mirrors its state into the field. Nothing is saved until
		/// ExitApplication runs.
		/// </summary>
		private void Check_FullScreen(object sender, TouchEventArgs touchEvent)
		{
			_fullScreenCheckbox.Checked = !_fullScreenCheckbox.Checked;
			_isFullScreenUserSetting = _fullScreenCheckbox.Checked;
		}

		private void Check_AntiAlias(object sender, TouchEventArgs touchEvent)
		{
			_antiAliasCheckbox.Checked = !_antiAliasCheckbox.Checked;
			_enableFXAA = _antiAliasCheckbox.Checked;
		}

		/// <summary>
		/// Draws a black widthBg by heightBg square at the position, then adds the checkbox at the
		/// same point after the square so that it is drawn on top. The checked image is shifted by
		/// (-7.5, -7) to line up over the square.
		/// </summary>
		private void CreateCheckBox(CheckBox checkBox, float widthBg, float heightBg, float posX, float posY, Vector2 size)
		{
			Sprite iconSprite = new Sprite();
			iconSprite.X = posX;
			iconSprite.Y = posY;

			iconSprite.Graphics.BeginFill(Color32.Black);
			iconSprite.Graphics.DrawRect(0, 0, widthBg, heightBg);
			iconSprite.Graphics.EndFill();

			this.AddChild(iconSprite);

			checkBox.X = iconSprite.X;
			checkBox.Y = iconSprite.Y;
			checkBox.Size = size;
			this.AddChild(checkBox);
			checkBox.CheckedAsset.X = -7.5f;
			checkBox.CheckedAsset.Y = -7f;
		}

		/// <summary>
		/// Clears the fields as well as the saved values, because ExitApplication saves the fields
		/// again when the popup's OK is pressed. On the next construction, the empty profile and
		/// zero scale fall back to the loaded profile and PostProcessManager's scale.
		/// </summary>
		private void ResetButtonOnClick()
		{
			_GPUSettingUser = "";
			_renderScaleValue = 0.0f;
			_enableFXAA = false;
			_isFullScreenUserSetting = false;
			SaveGraphicsSetting("", 0.0f, false, false);
			RestartPopup();
		}

		/// <summary>
		/// Copies all four values into the bridge and then persists them with a single Save call.
		/// </summary>
		public void SaveGraphicsSetting(string gpu, float renderScale, bool enableFXAA, bool fullScreen)
		{
			_graphicsSettingBridge._GPUProfile = gpu;
			_graphicsSettingBridge._renderTargetSizeScale = renderScale;
			_graphicsSettingBridge._EnableFXAA = enableFXAA;
			_graphicsSettingBridge._isFullScreen = fullScreen;

			_graphicsSettingBridge.Save();
		}

		/// <summary>
		/// The popup gets one button only, and its callback is ExitApplication, so accepting it
		/// saves the current field values and quits.
		/// </summary>
		public void RestartPopup()
		{
			GenericPopupData genericPopupdata = new GenericPopupData();
			genericPopupdata.buttons.Add(new GenericPopupData.ButtonData()
			{
				name = "OK".LocString(),
				img = "Menus/assets/png/" + Assets.common.btn_generique_red,
				callback = ExitApplication
			});

			PopupData popupdata = new PopupData(typeof(GenericPopup), genericPopupdata);
			popupdata.title = "menu.RESTART_GAME_TITLE".LocString();
			popupdata.desc = "menu.RESTART_GAME".LocString();

			_root.PopupManager.ShowPopup(popupdata);
		}

		/// <summary>
		/// Saves before asking the device component to exit. If no DeviceEventDispatcherComponent
		/// is found, the settings are still saved but the application keeps running.
		/// </summary>
		private void ExitApplication()
		{
			SaveGraphicsSetting(_GPUSettingUser, _renderScaleValue, _enableFXAA, _isFullScreenUserSetting);
			var device = _root.Stage.World.GetGlobalComponent<Ixtarex.Engine.DeviceEventDispatcherComponent>();
			if (device != null)
			{
				device.ExitApplication(false);
			}
		}
		/// <summary>
		/// Applies the scale to PostProcessManager at once and records it, so the later save stores
		/// the value already in use.
		/// </summary>
		public void UpdateRenderScaleUserSetting(float value)
		{
			PostProcessManager.RenderTargetSizeScale = value;
			_renderScaleValue = value;
		}

		/// <summary>
		/// Only records the profile name; the slider position is not changed here.
		/// </summary>
		public void UpdateGPUUserSetting(string gpu)
		{
			_GPUSettingUser = gpu;
		}

		#region Fast Access

		/// <summary>
		/// A nonzero level delegates to the next MenuBase with level reduced by one, so each class
		/// in the chain handles its own tokens. The numbers match __FastAccessMap. Unboxing needs
		/// the exact type, so for example a boxed double passed for a float token throws, and an
		/// unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				//Force call on to next MenuBase
				this.SetFastValueAtLevel(token, level - 1, value);
				return;
			}

			switch (token)
			{
				case 1:
					_root = (RootManager)value;
					break;
				case 2:
					_windows = (TopBarWindow)value;
					break;
				case 3:
					line = (BitmapBase)value;
					break;
				case 4:
					_basicSlot = (Sprite)value;
					break;
				case 5:
					_basicHandle = (Sprite)value;
					break;
				case 6:
					_basicSlider = (ScrollBar)value;
					break;
				case 7:
					_distanceFromCheckBoxtoText = (float)value;
					break;
				case 8:
					_checkboxSize = (float)value;
					break;
				case 9:
					_withSlotSlider = (float)value;
					break;
				case 10:
					_heightSlotSlider = (float)value;
					break;
				case 11:
					_renderScaleValue = (float)value;
					break;
				case 12:
					_basicGPUValue = (float)value;
					break;
				case 13:
					_GPUSettingUser = (string)value;
					break;
				case 14:
					_qualityTextPosX = (float)value;
					break;
				case 15:
					_qualityTextPosY = (float)value;
					break;
				case 16:
					_enableFXAA = (bool)value;
					break;
				case 17:
					_isFullScreenUserSetting = (bool)value;
					break;
				case 18:
					_fullScreenCheckbox = (CheckBox)value;
					break;
				case 19:
					_antiAliasCheckbox = (CheckBox)value;
					break;
				case 20:
					_applyButton = (FancyButton)value;
					break;
				case 21:
					_resetButton = (FancyButton)value;
					break;
				case 22:
					_applyButtonLabel = (TextBase)value;
					break;
				case 23:
					_resetButtonLabel = (TextBase)value;
					break;
				case 24:
					_graphicsSettingBridge = (GraphicsSettingsBridge)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirror of SetFastValue that returns the field for each token. A nonzero level is
		/// forwarded with level minus one.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
				return this.GetFastValueAtLevel(token, level - 1);

			switch (token)
			{
				case 1:
					return _root;
				case 2:
					return _windows;
				case 3:
					return line;
				case 4:
					return _basicSlot;
				case 5:
					return _basicHandle;
				case 6:
					return _basicSlider;
				case 7:
					return _distanceFromCheckBoxtoText;
				case 8:
					return _checkboxSize;
				case 9:
					return _withSlotSlider;
				case 10:
					return _heightSlotSlider;
				case 11:
					return _renderScaleValue;
				case 12:
					return _basicGPUValue;
				case 13:
					return _GPUSettingUser;
				case 14:
					return _qualityTextPosX;
				case 15:
					return _qualityTextPosY;
				case 16:
					return _enableFXAA;
				case 17:
					return _isFullScreenUserSetting;
				case 18:
					return _fullScreenCheckbox;
				case 19:
					return _antiAliasCheckbox;
				case 20:
					return _applyButton;
				case 21:
					return _resetButton;
				case 22:
					return _applyButtonLabel;
				case 23:
					return _resetButtonLabel;
				case 24:
					return _graphicsSettingBridge;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Static field-name-to-token table, shared by all instances and built on the first
		/// GetFastAccessToken call.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap = null;
		protected int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(24) {
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_root"), 1},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_windows"), 2},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "line"), 3},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_basicSlot"), 4},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_basicHandle"), 5},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_basicSlider"), 6},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_distanceFromCheckBoxtoText"), 7},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_checkboxSize"), 8},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_withSlotSlider"), 9},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_heightSlotSlider"), 10},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_renderScaleValue"), 11},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_basicGPUValue"), 12},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_GPUSettingUser"), 13},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_qualityTextPosX"), 14},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_qualityTextPosY"), 15},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_enableFXAA"), 16},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_isFullScreenUserSetting"), 17},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_fullScreenCheckbox"), 18},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_antiAliasCheckbox"), 19},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_applyButton"), 20},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_resetButton"), 21},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_applyButtonLabel"), 22},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_resetButtonLabel"), 23},
					{new FastTokenKey("[UserInterface.dll]UserInterface.Setting.Tabs.GraphicsView", "_graphicsSettingBridge"), 24},
				};

			int token;
			// A name that is not found is looked up one level further up. A found token carries
			// the level in bits 24 and above; for example, _enableFXAA (16) at level 2 gives 16 |
			// (2 << 24) = 33554448.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= level << 24;

			return token;
		}
		#endregion
	}
}
