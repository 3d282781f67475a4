/*
 * Builds the general settings tab, with up to three side-by-side panels: game options, social
 * sign-in (only when social networks are not forbidden) and community links. The constructor must
 * run the builders in a fixed order because each later panel is placed from the previous panel's X
 * and width, and the status refresh needs the spinner to exist. Sliders and checkboxes write
 * straight into the saved settings or the audio component. Social buttons start a login or logout,
 * show a spinner, and rely on the social component's connection events, subscribed while the tab
 * is on stage, to relabel the buttons and hide the spinner again.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using Game.Social;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Utils;
using Game;
using Ixtarex.Cinematic.Player;
using Game.Components;
using Game.Components.Audio;
using Game.Components.Legal;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Components.Generic;
using CheckBox = UserInterface.Components.Generic.CheckBox;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Utils.Extensions;

namespace UserInterface.Menus.Setting
{
	class GeneralSettingTab : MenuBase
	{
		/// <summary>
		/// Left panel. The social and community panels are positioned from its X and width, so it
		/// must be created first.
		/// </summary>
		private ContainerControl _soundContainer;
		private ContainerControl _socialContainer;
		/// <summary>
		/// Inner box of the social panel that stacks the sign-in buttons vertically.
		/// </summary>
		private ContainerControl _socialLayout;
		private ContainerControl _communityContainer;
		private TopBarWindow _windows;
		private FancyButton _faceBookBtn;
		private FancyButton _microsofrGraphBtn;
		private FancyButton _googlePlayGameBtn;
		private FancyButton _gameCenterBtn;
		private FancyButton _appleBtn;
		private CheckBox _notification;
		private CheckBox _fpsLimitation;
		private CheckBox _dailyQuestShow;

		/// <summary>
		/// Base X, set to 100 in the constructor, for the option labels (X 85) and the checkbox
		/// rows (X 115).
		/// </summary>
		protected float _minPos;

		/// <summary>
		/// Used both as the gap added to each panel's X and as the vertical spacing of the stacked
		/// buttons.
		/// </summary>
		private const float _subLayoutDistance = 20f;
		private FancyButton _customCareBtn;
		private FancyButton _twitterBtn;
		private FancyButton _youtubeBtn;
		private FancyButton _forumBtn;
		private FancyButton _redeemCodeBtn;
		private RootManager _root;
		private ToggleSlider _vfxSlider;
		private ToggleSlider _musicSlider;
		/// <summary>
		/// Localization keys in the same order as the buttons added to _listCommunityBtn. The count
		/// of five is copied to _totalCommunityButtons.
		/// </summary>
		private List<string> _listCommunityBtnName = new List<string>()
		{
			"GENERAL_COMMUNITY_CUSTOMERCARE",
			"GENERAL_COMMUNITY_TWITTER",
			"GENERAL_COMMUNITY_YOUTUBE",
			"GENERAL_COMMUNITY_FORUM",
			"GENERAL_COMMUNITY_REDEEMCODE",
		};
		private GameSocialComponent _social;
		private int _totalCommunityButtons;
		private ContainerControl _spinner;
		private float _spinnerSize = 100f;
		BrowserComponent inGameBrowser;
		GreaseSettingsComponent _gameSettings;
		/// <summary>
		/// Holds all five community buttons in the order customer care, twitter, youtube, forum and
		/// redeem code, whether or not they were added to the layout.
		/// </summary>
		private List<FancyButton> _listCommunityBtn;
		public List<FancyButton> ListCommunityBtn
		{
			get { return _listCommunityBtn; }
		}

		[Debug("Debug")]
		public static bool EnableAppleSignIn { get; set; } = false;
		/// <summary>
		/// A field initializer, so it is evaluated before the constructor body. If the legal
		/// component is missing, the ?? makes it true, so the social panel is not built and the
		/// forum button is hidden.
		/// </summary>
		bool isForBiddenSocialNetWorks = GameDll.World.GetGlobalComponent<LegalManagerComponent>()?.IsForbiddenSocialNetworks() ?? true;
		ToggleSlider _accelerationSlider;

		/// <summary>
		/// Order matters: sound panel, then social panel, then spinner (it reads _socialContainer
		/// and _faceBookBtn), then the status refresh (it hides _spinner). The community panel
		/// comes next and reads _socialContainer or _soundContainer. HideSocialNetworks comes last
		/// because it needs _forumBtn.
		/// </summary>
		public GeneralSettingTab(RootManager root, TopBarWindow windows)
		{
			// The social event handlers are attached and detached with the stage lifetime in
			// OnAdded and OnRemoved, not here.
			AddedToStage += OnAdded;
			RemovedFromStage += OnRemoved;

			_root = root;
			_minPos = 100;
			_windows = windows;

			_listCommunityBtn = new List<FancyButton>();
			inGameBrowser = _root.Stage.World.GetGlobalComponent<BrowserComponent>();
			_totalCommunityButtons = _listCommunityBtnName.Count;
			// First lookup of the social component by the current FedId. OnAdded may replace it
			// later, but only when the credential is valid.
			this._social = _root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(_root.Stage.World.GetAuthentication().FedId);
			_gameSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();

			CreateSoundContent();

			if (!isForBiddenSocialNetWorks)
			{
				CreateSocialContent();
				CreateSpinner();
				if(_social != null)
				{
					// Passing true also records the account-linked analytics event from
					// UpdateStatusAllButton.
					UpdateStatusAllButton(true);
				}
			}

			CreateCommunityContent();
			HideSocialNetworks();
		}

		private void CreateSoundContent()
		{
			_soundContainer = new ContainerControl();

			// Passing 0 places this panel at X 20, after the 20-unit gap is added in
			// CreateBackGroup.
			CreateBackGroup(_soundContainer, "settings.GAME_SETTINGS_TITLE", 0);

			var settings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();

			// Sliders are children of _soundContainer, so their X 150 is relative to that panel.
			_vfxSlider = MenuUtils.CreateOptionToggleSlider(394, 213, "Menus/assets/png/" + Assets.settings.bg_on, "menu.OFF", "menu.ON");
			_vfxSlider.X = 150;
			_vfxSlider.Y = 130;
			_vfxSlider.OnChanged += OnVfxToggleChange;
			// Sets the initial position from the saved value. The OnChanged handler was subscribed
			// just before this call.
			_vfxSlider.SetOn(settings.SavedSettings.IsSFXEnabled);

			var vfxText = new TextBase
			{
				Width = 120,
				X = _minPos - 15,
				Y = _vfxSlider.Y + 60,
				Height = 86,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Right,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				StringID = "settings.GENERAL_VFX",
				FontSize = 50,
			};

			_soundContainer.AddChild(vfxText);
			_soundContainer.AddChild(_vfxSlider);

			// Rows are 120 units apart: VFX at Y 130, music at 250 and pedal side at 370. Each
			// label sits 60 below its slider's Y.
			_musicSlider = MenuUtils.CreateOptionToggleSlider(394, 213, "Menus/assets/png/" + Assets.settings.bg_on, "menu.OFF", "menu.ON");
			_musicSlider.X = 150;
			_musicSlider.Y = _vfxSlider.Y + 120;
			_musicSlider.OnChanged += OnMusicToggleChange;
			_musicSlider.SetOn(settings.SavedSettings.IsMusicEnabled);
			_soundContainer.AddChild(_musicSlider);

			var musicText = new TextBase
			{
				Width = 120,
				X = _minPos - 15,
				Y = _musicSlider.Y + 60,
				Height = 86,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Right,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 50,
				StringID = "settings.GENERAL_BGM",
			};
			_soundContainer.AddChild(musicText);

			// On means the pedal is on the right. The labels are LEFT for off and RIGHT for on.
			_accelerationSlider = MenuUtils.CreateOptionToggleSlider(394, 213, "Menus/assets/png/" + Assets.settings.bg_on, "menu.LEFT", "menu.RIGHT", 40f);
			_accelerationSlider.X = 150;
			_accelerationSlider.Y = _musicSlider.Y + 120;
			_accelerationSlider.OnChanged += OnAccelerateToggleChange;
			_accelerationSlider.SetOn(settings.SavedSettings.IsPedalRight);
			_soundContainer.AddChild(_accelerationSlider);

			var accelerationText = new TextBase
			{
				Width = 120,
				X = _minPos - 15,
				Y = _accelerationSlider.Y + 60,
				Height = 86,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Right,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 50,
				StringID = "menu.ACCELERATION",
			};
			_soundContainer.AddChild(accelerationText);

			// The checkbox rows are added to the tab itself, not to _soundContainer, so their
			// coordinates are tab-relative. This row sits at Y 430 + 120 = 550, and the next two
			// rows follow 65 apart at 615 and 680.
			_dailyQuestShow = new CheckBox(Assets.specializations.square_incomplete, Assets.specializations.square_completed)
			{
				X = _minPos + 15,
				Y = accelerationText.Y + 120,
				Size = new Ixtarex.Engine.Vector2(60f, 60f)
			};

			// A 35 by 35 black square at the checkbox origin. It is drawn before the checkbox is
			// added, so it sits behind it.
			var dailyCheckBG = new Sprite
			{
				Name = "dailyQuestCheckBoxBg",
			};

			dailyCheckBG.Graphics.BeginFill(Color32.Black);
			dailyCheckBG.Graphics.DrawRect(0, 0, 35, 35);
			dailyCheckBG.Graphics.EndFill();
			dailyCheckBG.X = _dailyQuestShow.X;
			dailyCheckBG.Y = _dailyQuestShow.Y;
			AddChild(dailyCheckBG);
			AddChild(_dailyQuestShow);
			// Both the box and its label text toggle the same setting through the same handler.
			_dailyQuestShow.TouchTap += DailyQuestCheckBox;
			// Shifts the checked image slightly up and left of the box's origin.
			_dailyQuestShow.CheckedAsset.X = -7.5f;
			_dailyQuestShow.CheckedAsset.Y = -7;

			// If the settings component is missing, the box keeps its default checked state.
			if (_gameSettings != null)
			{
				_dailyQuestShow.Checked = _gameSettings.SavedSettings.DailyQuestShow;
			}

			// The width reaches to 80 units short of the panel's width, measured from the checkbox
			// X.
			var dailyQuestText = new TextBase
			{
				Width = _soundContainer.AnchorBounds.Width - _dailyQuestShow.X - 80,
				X = _dailyQuestShow.X + 50,
				Y = _dailyQuestShow.Y - 7.5f,
				Height = 50,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Left,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 30,
				StringID = "settings.DAILY_QUEST_SHOW_ON_BOOT",
			};

			dailyQuestText.TouchTap += DailyQuestCheckBox;
			AddChild(dailyQuestText);

			_notification = new CheckBox(Assets.specializations.square_incomplete, Assets.specializations.square_completed)
			{
				X = _minPos + 15,
				Y = _dailyQuestShow.Y + 65,
				Size = new Ixtarex.Engine.Vector2(60f, 60f)
			};

			var checkBG = new Sprite
			{
				Name = "notificationCheckBoxBg",
			};

			checkBG.Graphics.BeginFill(Color32.Black);
			checkBG.Graphics.DrawRect(0, 0, 35, 35);
			checkBG.Graphics.EndFill();
			checkBG.X = _notification.X;
			checkBG.Y = _notification.Y;
			AddChild(checkBG);
			AddChild(_notification);
			_notification.TouchTap += NotificationCheckBox;
			_notification.CheckedAsset.X = -7.5f;
			_notification.CheckedAsset.Y = -7;

			if (_gameSettings != null)
			{
				_notification.Checked = _gameSettings.SavedSettings.EnableNotification;
			}

			var NotificationText = new TextBase
			{
				Width = _soundContainer.AnchorBounds.Width - _notification.X - 80,
				X = _notification.X + 50,
				Y = _notification.Y - 7.5f,
				Height = 50,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Left,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 30,
				StringID = "settings.GENERAL_ENABLE_NOTIFICATION",
			};

			NotificationText.TouchTap += NotificationCheckBox;
			AddChild(NotificationText);

			_fpsLimitation = new CheckBox(Assets.specializations.square_incomplete, Assets.specializations.square_completed)
			{
				X = _minPos + 15,
				Y = _notification.Y + 65,
				Size = new Ixtarex.Engine.Vector2(60f, 60f)
			};

			var checkBG1 = new Sprite
			{
				Name = "fpsLimitationCheckBoxBg",
			};

			checkBG1.Graphics.BeginFill(Color32.Black);
			checkBG1.Graphics.DrawRect(0, 0, 35, 35);
			checkBG1.Graphics.EndFill();
			checkBG1.X = _fpsLimitation.X;
			checkBG1.Y = _fpsLimitation.Y;
			AddChild(checkBG1);
			AddChild(_fpsLimitation);
			_fpsLimitation.TouchTap += FPSLimitationCheckBox;
			_fpsLimitation.CheckedAsset.X = -7.5f;
			_fpsLimitation.CheckedAsset.Y = -7;

			if (_gameSettings != null)
			{
				_fpsLimitation.Checked = _gameSettings.SavedSettings.FPSLimit;
			}

			var FPSLimitationText = new TextBase
			{
				Text = LocStringExtensions.LocString("settings.GENERAL_FPS_LIMITATION") + ":",
				Width = _soundContainer.AnchorBounds.Width - _fpsLimitation.X - 80,
				X = _fpsLimitation.X + 50,
				Y = _fpsLimitation.Y - 7.5f,
				Height = 50,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Left,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 30,
				StringID = "settings.GENERAL_FPS_LIMITATION",
			};

			FPSLimitationText.TouchTap += FPSLimitationCheckBox;
			AddChild(FPSLimitationText);

			//This is a hack in order to get the reference for the values of the global constants
			var FPSLimitValueText = new Textfield
			{
				Text = _gameSettings.SavedSettings.FPSLimit ? GreaseSettingsComponent.FpsLimitUserSetting.ToString() : GreaseSettingsComponent.FpsLimitDefault.ToString(),
				Width = 30,
				X = _fpsLimitation.X + 300,
				Y = _fpsLimitation.Y - 10,
				Height = 50,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Center,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 30
			};

			AddChild(FPSLimitValueText);
		}

		/// <summary>
		/// Builds the sign-in panel to the right of the sound panel. Facebook is always present.
		/// UWP, Android and iOS each add their own platform button.
		/// </summary>
		private void CreateSocialContent()
		{
			_socialContainer = new ContainerControl();
			_socialContainer.Name = "SocialContainer";

			CreateBackGroup(_socialContainer, "settings.GENERAL_SOCIAL_TITLE", _soundContainer.X + _soundContainer.AnchorBounds.Width);

			_socialLayout = new ContainerControl();
			_socialLayout.Name = "SocialLayout";
			// The inner box is 50 units narrower and 350 units shorter than the panel, and is
			// centered in it.
			_socialLayout.AnchorBounds = new Rectangle(0, 0, _socialContainer.AnchorBounds.Width - 50, _socialContainer.AnchorBounds.Height - 350);
			_socialLayout.AnchorReference = AnchorReference.Parent;
			_socialLayout.HAnchor = HorizontalAnchor.Center;
			_socialLayout.VAnchor = VerticalAnchor.Center;
			_socialContainer.AddChild(_socialLayout);

			_socialLayout.Layout = new VerticalLayout()
			{
				VSpacing = _subLayoutDistance,
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Center,
			};

			_faceBookBtn = MenuUtils.CreateNineSliceButton(300, 80, "Menus/assets/png/" + Assets.settings.bg_btn, "menu.SNS_LOGIN_BUTTON", 30, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + Assets.settings.facebook_icon, _subLayoutDistance, 0f, 20, false, true, "menu.SNS_LOGIN_BUTTON");
			_faceBookBtn.onClick += FaceBookBtnOnClick;
			_socialLayout.AddChild(_faceBookBtn);

			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP)
			{
				_microsofrGraphBtn = MenuUtils.CreateNineSliceButton(300, 80, "Menus/assets/png/" + Assets.settings.bg_btn, "menu.SNS_LOGIN_BUTTON", 30, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + Assets.friends.icon_msgraph, _subLayoutDistance, 0f, 20, false, true, "menu.SNS_LOGIN_BUTTON");
				_microsofrGraphBtn.onClick += MicrosoftGraphBtnOnClick;
				_socialLayout.AddChild(_microsofrGraphBtn);
			}
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				_googlePlayGameBtn = MenuUtils.CreateNineSliceButton(300, 80, "Menus/assets/png/" + Assets.settings.bg_btn, "menu.SNS_LOGIN_BUTTON", 30, 0xFFFFFF, TextFormatAlign.Center, Assets.friends.icon_google, _subLayoutDistance, 0f, 20, false, true, "menu.SNS_LOGIN_BUTTON");
				_googlePlayGameBtn.onClick += GooglePlayGameBtnOnClick;
				_socialLayout.AddChild(_googlePlayGameBtn);
			}
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				// The Game Center button gets no click handler and is made non-interactive.
				// UpdateStatusAllButton later uses saturation only to show whether Game Center is
				// logged in.
				_gameCenterBtn = MenuUtils.CreateNineSliceButton(300, 80, "Menus/assets/png/" + Assets.settings.bg_btn, LocStringExtensions.LocString("menu.SNS_GAMECENTER_TEXT"), 30, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + Assets.friends.icon_gamecenter, _subLayoutDistance, 0f, 20, false, true, "menu.SNS_GAMECENTER_TEXT");
				_socialLayout.AddChild(_gameCenterBtn);
				_gameCenterBtn.interactable = false;
				_gameCenterBtn.Desaturate();

				if(EnableAppleSignIn && !string.IsNullOrEmpty(PlatformInfo.Firmware))
				{
					int firmwareMajorVersion;
					// Only the part before the first dot is parsed. For example, "14.2" gives 14,
					// which is at least 13, so the Apple button is added. "12.4", or a value that
					// does not parse, adds nothing.
					if(Int32.TryParse(PlatformInfo.Firmware.Split('.')[0], out firmwareMajorVersion) && firmwareMajorVersion >= 13)
					{
						_appleBtn = MenuUtils.CreateAppleSigninButton(300, 80);
						_appleBtn.onClick += AppleSignInGameBtnOnClick;
						_socialLayout.AddChild(_appleBtn);
					}
				}

			}
		}

		/// <summary>
		/// Builds the third panel from whichever panel is to its left: the social panel when it
		/// exists, otherwise the sound panel.
		/// </summary>
		void CreateCommunityContent()
		{
			_communityContainer = new ContainerControl();

			if (!isForBiddenSocialNetWorks)
			{
				CreateBackGroup(_communityContainer, "settings.GENERAL_COMMUNITY_TITLE", _socialContainer.X + _socialContainer.AnchorBounds.Width);
			}
			else
			{
				CreateBackGroup(_communityContainer, "settings.GENERAL_COMMUNITY_TITLE", _soundContainer.X + _soundContainer.AnchorBounds.Width);
			}

			ContainerControl communityLayout = new ContainerControl();
			communityLayout.Name = "COMMUNITYLAYOUT";
			communityLayout.AnchorBounds = new Rectangle(0, 0, _communityContainer.AnchorBounds.Width - 50, _communityContainer.AnchorBounds.Height - 350);
			communityLayout.AnchorReference = AnchorReference.Parent;
			communityLayout.HAnchor = HorizontalAnchor.Center;
			communityLayout.VAnchor = VerticalAnchor.Center;
			_communityContainer.AddChild(communityLayout);

			communityLayout.Layout = new VerticalLayout()
			{
				VSpacing = _subLayoutDistance,
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Center,
			};

			// Each button's Name is set to its localized label text, so it depends on the current
			// language.
			_customCareBtn = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + Assets.settings.button, LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_CUSTOMERCARE"), 40, 0x89E3F3, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "settings.GENERAL_COMMUNITY_CUSTOMERCARE");
			_customCareBtn.Name = LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_CUSTOMERCARE");
			_customCareBtn.onClick += CustomCareBtnOnClick;

			_twitterBtn = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + Assets.settings.button, LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_TWITTER"), 40, 0x89E3F3, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "settings.GENERAL_COMMUNITY_TWITTER");
			_twitterBtn.Name = LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_TWITTER");
			_twitterBtn.onClick += TwitterBtnOnClick;

			_youtubeBtn = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + Assets.settings.button, LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_YOUTUBE"), 40, 0x89E3F3, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "settings.GENERAL_COMMUNITY_YOUTUBE");
			_youtubeBtn.Name = LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_YOUTUBE");
			_youtubeBtn.onClick += YoutubeBtnOnClick;

			_forumBtn = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + Assets.settings.button, LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_FORUM"), 40, 0x89E3F3, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "settings.GENERAL_COMMUNITY_FORUM");
			_forumBtn.Name = LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_FORUM");
			_forumBtn.onClick += ForumBtnOnClick;

			_redeemCodeBtn = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + Assets.settings.button, LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_REDEEMCODE"), 40, 0x89E3F3, TextFormatAlign.Center, null, 0f, 0f, 20, false, true, "settings.GENERAL_COMMUNITY_REDEEMCODE");
			_redeemCodeBtn.Name = LocStringExtensions.LocString("settings.GENERAL_COMMUNITY_REDEEMCODE");
			_redeemCodeBtn.onClick += RedeemCodeBtnOnClick;

			// Only customer care and forum are placed in the visible layout. All five buttons
			// still go into _listCommunityBtn below.
			communityLayout.AddChild(_customCareBtn);
			communityLayout.AddChild(_forumBtn);

			_listCommunityBtn.Add(_customCareBtn);
			_listCommunityBtn.Add(_twitterBtn);
			_listCommunityBtn.Add(_youtubeBtn);
			_listCommunityBtn.Add(_forumBtn);
			_listCommunityBtn.Add(_redeemCodeBtn);
		}

		void CustomCareBtnOnClick ()
		{
			// Opens customer care through the browser component taken from the world in the
			// constructor.
			inGameBrowser.ShowCustomerCare();
		}

		void TwitterBtnOnClick ()
		{
		}

		void YoutubeBtnOnClick ()
		{
		}

		void ForumBtnOnClick ()
		{
			inGameBrowser.OpenForum();
		}

		void RedeemCodeBtnOnClick ()
		{
		}

		/// <summary>
		/// Unlike the checkbox handlers, this one writes the settings file immediately. Nothing
		/// happens if the settings component is missing.
		/// </summary>
		void OnAccelerateToggleChange(bool isOn)
		{
			var settings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			if (settings != null)
			{
				settings.SavedSettings.IsPedalRight = isOn;
				settings.SaveToFile();
			}
		}

		void OnMusicToggleChange(bool isOn)
		{
			// Music and effects are not stored here; they go through the global audio settings
			// component.
			GameApplication.Instance.World.GetGlobalComponent<AudioSettings>().SetMusicEnable(isOn);
		}

		void OnVfxToggleChange(bool isOn)
		{
			GameApplication.Instance.World.GetGlobalComponent<AudioSettings>().SetSFXEnable(isOn);
		}

		/// <summary>
		/// Sizes a panel to a third of the window width, minus the close button, at full window
		/// height, and adds it to the tab at containerPosX + 20. For example, with a 1860 window
		/// and a 60 close button each panel is 600 wide: sound at X 20, social at 640 and community
		/// at 1260. It then draws the panel's title, a header line, a faint shaded band and a
		/// footer line.
		/// </summary>
		void CreateBackGroup(ContainerControl container, string text, float containerPosX)
		{
			container.AnchorBounds = new Rectangle(0, 0, (this._windows.AnchorBounds.Width - this._windows.closeButton.Width) / 3, _windows.AnchorBounds.Height);
			container.X = containerPosX + _subLayoutDistance;

			AddChild(container);

			var containerBg = new Sprite();
			// Filled at near-zero alpha, so it covers the panel's full bounds without being
			// visibly shown.
			Draw.DrawRectangle(container.AnchorBounds, 0x00ff00, containerBg);
			containerBg.Alpha = 0.000001f;
			container.AddChild(containerBg);

			var vipText = new TextBase
			{
				Text = text,
				Width = container.AnchorBounds.Width,
				X = 0,
				Y = 50,
				Height = 86,
				FontName = "rajdhani_semibold",
				TextColor = 0x89E3F3,
				Align = TextFormatAlign.Center,
				VAlign = TextFormatVAlign.Middle,
				AntiSpillType = AntiSpillType.None,
				FontSize = 50,
				StringID = text,
			};
			container.AddChild(vipText);

			BitmapBase headerLine = new BitmapBase("Menus/assets/png/" + Assets.levelup.mfx_ray_blue, false, 50, 50)
			{
				X = 50,
				Y = 150,
				Width = vipText.Width - 100,
				Height = 5,
			};
			container.AddChild(headerLine);

			var shadow = new Sprite();
			// A 600-high band starting just under the header line, kept faint by its 0.05 alpha.
			Draw.DrawRectangle(new Rectangle(headerLine.X, headerLine.Y + headerLine.Height, headerLine.Width, 600), 0xCCFFFF, shadow);
			shadow.Alpha = 0.05f;
			container.AddChild(shadow);

			// Placed at the bottom of the shaded band, at header Y + header height + shadow
			// height.
			var footerLine = new BitmapBase("Menus/assets/png/" + Assets.levelup.mfx_ray_blue, false, 50, 50)
			{
				X = headerLine.X,
				Y = headerLine.Y + headerLine.Height + shadow.Height,
				Width = headerLine.Width,
				Height = headerLine.Height
			};

			container.AddChild(footerLine);
		}

		/// <summary>
		/// Relabels each sign-in button present on this platform as login or logout, based on its
		/// current login state. Each UpdateStatusButton call also hides the spinner. It is
		/// subscribed to the Facebook, Microsoft Graph and Game API connection responses, and
		/// connected is their result.
		/// </summary>
		private void UpdateStatusAllButton(bool connected)
		{
			if (!this._social.IsLoggedIn(SnsBridge.Facebook))
			{
				this.UpdateStatusButton(_faceBookBtn, "menu.SNS_LOGIN_BUTTON");
			}
			else
			{
				this.UpdateStatusButton(_faceBookBtn, "menu.SNS_LOGOUT_BUTTON");
			}

			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				// Game Center has no label to change, so the button is desaturated while logged
				// out and its filters are cleared while logged in.
				if(!this._social.IsLoggedIn(SnsBridge.GameCenter))
				{
					_gameCenterBtn.Desaturate();
				}
				else
				{
					_gameCenterBtn.ClearFilters();
				}

				if (!this._social.IsLoggedIn(SnsBridge.AppleSignIn))
				{
					// When the Apple button was not created, UpdateStatusButton finds no label
					// through the null-conditional lookup and only hides the spinner.
					this.UpdateStatusButton(_appleBtn, "menu.SNS_LOGIN_BUTTON");
				}
				else
				{
					this.UpdateStatusButton(_appleBtn, "menu.SNS_LOGOUT_BUTTON");
				}
			}

			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				if (!this._social.IsLoggedIn(SnsBridge.GameAPI))
				{
					this.UpdateStatusButton(_googlePlayGameBtn, "menu.SNS_LOGIN_BUTTON");
				}
				else
				{
					this.UpdateStatusButton(_googlePlayGameBtn, "menu.SNS_LOGOUT_BUTTON");
				}
			}

			// Records an analytics event tagged as a Facebook account link whenever connected is
			// true, whichever connection response raised it.
			if (connected)
			{
				GameExt.Record(new GameEvent("uiInteraction").AddPlayerProgress(_root.Stage.World.GetPlayerProfile()).AddParam("UIAction", "facebookAccountLinked").AddParam("UIName", "generalsettings").AddParam("UILocation", "generalsettings").AddParam("UIType", "popUp"));
			}

			if(_microsofrGraphBtn != null)
			{
				// The click handler uses the same check, so the label and the action agree.
				if (!this._social.IsLoggedIn(SnsBridge.MicrosoftGraph))
				{
				   this.UpdateStatusButton(_microsofrGraphBtn, "menu.SNS_LOGIN_BUTTON");
				}
				else
				{
					this.UpdateStatusButton(_microsofrGraphBtn, "menu.SNS_LOGOUT_BUTTON");
				}
			}
		}

		/// <summary>
		/// Finds the child named "Label" in the button's extra content and sets its localization
		/// key. If the button or the label is missing, only the spinner is hidden. Hiding the
		/// spinner here is how every connection response removes it.
		/// </summary>
		private void UpdateStatusButton(FancyButton button, string account_text = "")
		{
			TextBase facebookStatusText = null;

			var content = button?.additionalContent.GetChildByName("Label") as TextBase;
			if (content != null)
			{
				facebookStatusText = content;
			}

			if (facebookStatusText != null)
			{
				facebookStatusText.StringID = account_text;
			}

			_spinner.Visible = false;
		}

		/// <summary>
		/// Shows the spinner, then logs in or out depending on the current state. The spinner stays
		/// until a connection response calls UpdateStatusAllButton, or the back key is pressed.
		/// </summary>
		private void FaceBookBtnOnClick()
		{
			_spinner.Visible = true;
			if (!this._social.IsLoggedIn(SnsBridge.Facebook))
			{
				this._social.LoginToFacebook();
			}
			else
			{
				this._social.LogoutFromFacebook();
			}
		}

		private void MicrosoftGraphBtnOnClick()
		{
			_spinner.Visible = true;
			if (!this._social.IsLoggedIn(SnsBridge.MicrosoftGraph))
			{
				this._social.LoginToMicrosoft();
			}
			else
			{
				this._social.LogoutFromMicrosoft();
			}
		}

		private void GooglePlayGameBtnOnClick()
		{
			_spinner.Visible = true;
			if (!this._social.IsLoggedIn(SnsBridge.GameAPI))
			{
				this._social.LoginToGooglePlayGames();
			}
			else
			{
				this._social.LogoutFromGooglePlayGames();
			}
		}

		private void AppleSignInGameBtnOnClick()
		{
			_spinner.Visible = true;
			if (!this._social.IsLoggedIn(SnsBridge.AppleSignIn))
			{
				this._social.LoginToAppleSignIn();
			}
			else
			{
				this._social.LogoutFromAppleSignIn();
			}
		}

		/// <summary>
		/// Builds a translucent black overlay with a rotating spinner image, adds it to the social
		/// panel, and hides it until a sign-in button is pressed.
		/// </summary>
		void CreateSpinner()
		{
			_spinner = new ContainerControl();
			// Uses the new container's bounds as they are at this moment, before any size has been
			// assigned to it.
			Sprite containerBg = Draw.DrawRectangle(_spinner.AnchorBounds, 0x000000, null);
			containerBg.Alpha = 0.5f;
			_spinner.AddChild(containerBg);

			var spin = new Spin(_spinnerSize, _spinnerSize, 0.5f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
			// Centered horizontally in the social panel with a 30-unit offset to the left, and
			// vertically at mid-height minus half a Facebook button's height.
			spin.X = _socialContainer.AnchorBounds.Width / 2 - 30;
			spin.Y = _socialContainer.AnchorBounds.Height / 2 - _faceBookBtn.Height / 2;
			spin.Start();
			_spinner.AddChild(spin);

			var spinner = new BitmapBase(Assets.common.spinner,false,50f,50f);
			spinner.Width = _spinnerSize;
			spinner.Height = _spinnerSize;
			spin.spinnyContainer.AddChild(spinner);

			_socialContainer.AddChild(_spinner);

			_spinner.Visible = false;
		}

		/// <summary>
		/// Refreshes _social only when the current credential is valid; otherwise the component
		/// found in the constructor is kept. Subscribing here and unsubscribing in OnRemoved keeps
		/// one handler set per stay on the stage.
		/// </summary>
		private void OnAdded (object sender, EventArgs e)
		{
			Credential userCredential = this.Stage.World.GetAuthentication().FedId;
			if (userCredential.IsValid)
			{
				_social = _root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(userCredential);
			}

			if (_social != null && !isForBiddenSocialNetWorks)
			{
				_social.OnFbConnectionResponse += this.UpdateStatusAllButton;
				_social.OnMSGraphConnectionResponse += this.UpdateStatusAllButton;
				_social.OnGameAPIConnectionResponse += this.UpdateStatusAllButton;
			}
		}

		private void OnRemoved (object sender, EventArgs e)
		{
			// Runs even when social networks are forbidden. Removing a handler that was never
			// added is a no-op for C# events.
			if (_social != null)
			{
				_social.OnFbConnectionResponse -= this.UpdateStatusAllButton;
				_social.OnMSGraphConnectionResponse -= this.UpdateStatusAllButton;
				_social.OnGameAPIConnectionResponse -= this.UpdateStatusAllButton;
			}
		}

		/// <summary>
		/// Back only dismisses the spinner. _spinner is null when social networks are forbidden,
		/// hence the check.
		/// </summary>
		public override void OnBackKeyPress()
		{
			if (_spinner != null)
			{
				_spinner.Visible = false;
			}
		}

		/// <summary>
		/// Flips the box and copies the new state into the saved settings. The tap can come from
		/// the box or from its label.
		/// </summary>
		private void NotificationCheckBox (object sender, TouchEventArgs touchEvent)
		{
			_notification.Checked = !_notification.Checked;

			if (_gameSettings != null)
			{
				_gameSettings.SavedSettings.EnableNotification = _notification.Checked;
			}
		}

		private void DailyQuestCheckBox(object sender, TouchEventArgs touchEvent)
		{
			_dailyQuestShow.Checked = !_dailyQuestShow.Checked;

			if (_gameSettings != null)
			{
				_gameSettings.SavedSettings.DailyQuestShow = _dailyQuestShow.Checked;
			}
		}

		/// <summary>
		/// Saves the flag, then applies the matching limit at once: the user limit when checked,
		/// the default otherwise. It is skipped if the game option component is missing.
		/// </summary>
		private void FPSLimitationCheckBox (object sender, TouchEventArgs touchEvent)
		{
			_fpsLimitation.Checked = !_fpsLimitation.Checked;

			if (_gameSettings != null)
			{
				_gameSettings.SavedSettings.FPSLimit = _fpsLimitation.Checked;
			}

			if (_fpsLimitation.Checked)
			{
				GameApplication.Instance.GameDefinition.GetComponent<GameOptionComponent>()?.ApplyPerformanceOption("FPSLimit", GreaseSettingsComponent.FpsLimitUserSetting);
			}
			else
			{
				GameApplication.Instance.GameDefinition.GetComponent<GameOptionComponent>()?.ApplyPerformanceOption("FPSLimit", GreaseSettingsComponent.FpsLimitDefault);
			}
		}

		/// <summary>
		/// With social networks forbidden, the forum button is hidden as well, leaving customer
		/// care as the only visible community button.
		/// </summary>
		void HideSocialNetworks()
		{
			if (isForBiddenSocialNetWorks)
			{
				_forumBtn.Visible = false;
			}
		}
	}
}
