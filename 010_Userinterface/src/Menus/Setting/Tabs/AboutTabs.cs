/*
 * Builds the About tab of a settings window: three side-by-side columns of link buttons and a
 * footer that shows the player's friend code. The constructor builds the columns in order, and
 * each column's position comes from the one before it. Buttons either open pages through the
 * world's global BrowserComponent or show popups through the root PopupManager. Being added to the
 * stage subscribes to language changes and rebuilds the footer; being removed unsubscribes, so the
 * footer text follows the language only while the tab is on stage.
 */
using EngineOnline.Engine;
using Game;
using Game.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Popups;
using UserInterface.Popups.Credits;
using UserInterface.Popups.ParentalInfo;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Float = System.Single;

namespace UserInterface.Menus.Setting.Tabs {
	[FastAccess]
	internal class AboutTabs : MenuBase {
		RootManager _root;
		/// <summary>
		/// Supplies the sizes used for the columns and the footer: its anchor bounds, its close
		/// button and its content area.
		/// </summary>
		TopBarWindow _windows;
		BrowserComponent inGameBrowser;
		List<String> _listButtonName = new List<String>();
		TextBase _ixtarexId;
		/// <summary>
		/// Gathers every button that CreateLayoutContent places, across all three columns.
		/// </summary>
		List<FancyButton> _listBtn = new List<FancyButton>();
		FancyButton _privacyPolicyBtn;
		FancyButton _parentalInfoBtn;
		FancyButton _termOfUserBtn;
		FancyButton _creditBtn;
		FancyButton _eulaBtn;
		ContainerControl _leftContainer;
		ContainerControl _centerContainer;
		ContainerControl _rightContainer;
		ContainerControl _footer;
		/// <summary>
		/// Serves three purposes: the horizontal gap before each column, the vertical spacing
		/// between buttons, and the footer's margin from the bottom of the content area.
		/// </summary>
		const Float _subLayoutDistance = 20;
		/// <summary>
		/// Used as the footer height and also as the height of every button.
		/// </summary>
		const Float _footerheight = 70;
		public AboutTabs(RootManager root, TopBarWindow windows)
		{
			_root = root;
			_windows = windows;
			AddedToStage += new EventHandler(Init);
			RemovedFromStage += new EventHandler(Uninit);
			// Fetched once here, and the privacy policy, terms of use and EULA buttons all call
			// into this instance.
			inGameBrowser = _root.Stage.World.GetGlobalComponent<BrowserComponent>();

			// The order matters: the center column is placed from the left column's X and Width,
			// and the right column is placed from the center column's.
			CreateLeftLayout();
			CreateCenterLayout();
			CreateRightLayout();
		}
		/// <summary>
		/// This finalizer runs only when the object is garbage collected; Uninit is what removes
		/// the LanguageChanged handler while the tab is in use.
		/// </summary>
		~AboutTabs()
		{
			AddedToStage -= new EventHandler(Init);
			RemovedFromStage -= new EventHandler(Uninit);
		}
		/// <summary>
		/// Ignores both cultures and reformats the friend code from the cached alias. If Stage,
		/// World, social or the component is null, the text is left unchanged.
		/// </summary>
		void OnLanguageChanged(Culture? from, Culture to)
		{
			GameSocialComponent comp = Stage?.World?.GetSocial()?.GetUserComponent<GameSocialComponent>();
			if (comp != null) {
				_ixtarexId.Text = string.Format("menu.YOUR_FRIEND_CODE".LocString(), comp.CachedAlias);
			}
		}
		void Init(object sender, System.EventArgs e)
		{
			GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;
			// The footer is built on every add to stage, not once in the constructor, so each add
			// puts in a new footer and a new _ixtarexId and refreshes the friend code.
			CreateFooter();
		}
		void Uninit(object sender, System.EventArgs e)
		{
			GameDll.World.GetLocalization().LanguageChanged -= OnLanguageChanged;
		}
		void CreateLeftLayout()
		{
			List<FancyButton> btnList = new List<FancyButton>();
			_leftContainer = new ContainerControl();
			// The left column gets an empty title string; only the center column shows a heading.
			CreateBackGroup(_leftContainer, "", 0);

			_privacyPolicyBtn = MenuUtils.CreateNineSliceButton(300, _footerheight, "Menus/assets/png/" + settings.button, "settings.ABOUT_PRIVACY_POLICY".LocString(), 40, 0x89e3f3, TextFormatAlign.Left, null, 0, 0, 20, false, true, "settings.ABOUT_PRIVACY_POLICY", "rajdhani_semibold", 0);
			_privacyPolicyBtn.Name = "settings.ABOUT_PRIVACY_POLICY".LocString();
			_privacyPolicyBtn.onClick += PrivacyPolicyBtnOnClick;
			btnList.Add(_privacyPolicyBtn);

			_parentalInfoBtn = MenuUtils.CreateNineSliceButton(300, _footerheight, "Menus/assets/png/" + settings.button, "settings.ABOUT_PARENTAL_INFO".LocString(), 40, 0x89e3f3, TextFormatAlign.Left, null, 0, 0, 20, false, true, "settings.ABOUT_PARENTAL_INFO", "rajdhani_semibold", 0);
			_parentalInfoBtn.Name = "settings.ABOUT_PARENTAL_INFO".LocString();
			_parentalInfoBtn.onClick += ParentalInfoBtnOnClick;
			btnList.Add(_parentalInfoBtn);

			CreateLayoutContent(_leftContainer, "about_leftLayout", btnList);
		}
		void CreateCenterLayout()
		{
			List<FancyButton> btnList = new List<FancyButton>();
			_centerContainer = new ContainerControl();
			CreateBackGroup(_centerContainer, "settings.ABOUT_LEGAL", _leftContainer.X + _leftContainer.Width);

			_termOfUserBtn = MenuUtils.CreateNineSliceButton(300, _footerheight, "Menus/assets/png/" + settings.button, "settings.ABOUT_TERM_OF_USER".LocString(), 40, 0x89e3f3, TextFormatAlign.Left, null, 0, 0, 20, false, true, "settings.ABOUT_TERM_OF_USER", "rajdhani_semibold", 0);
			_termOfUserBtn.Name = "settings.ABOUT_TERM_OF_USER".LocString();
			_termOfUserBtn.onClick += TermOfUsserBtnOnClick;
			btnList.Add(_termOfUserBtn);

			_creditBtn = MenuUtils.CreateNineSliceButton(300, _footerheight, "Menus/assets/png/" + settings.button, "settings.ABOUT_CREDIT".LocString(), 40, 0x89e3f3, TextFormatAlign.Left, null, 0, 0, 20, false, true, "settings.ABOUT_CREDIT", "rajdhani_semibold", 0);
			_creditBtn.Name = "settings.ABOUT_CREDIT".LocString();
			_creditBtn.onClick += CreditBtnOnClick;
			btnList.Add(_creditBtn);

			CreateLayoutContent(_centerContainer, "about_centerLayout", btnList);
		}
		void CreateRightLayout()
		{
			List<FancyButton> btnList = new List<FancyButton>();
			_rightContainer = new ContainerControl();
			CreateBackGroup(_rightContainer, "", _centerContainer.X + _centerContainer.Width);

			_eulaBtn = MenuUtils.CreateNineSliceButton(300, _footerheight, "Menus/assets/png/" + settings.button, "settings.ABOUT_EULA".LocString(), 40, 0x89e3f3, TextFormatAlign.Left, null, 0, 0, 20, false, true, "settings.ABOUT_EULA", "rajdhani_semibold", 0);
			_eulaBtn.Name = "settings.ABOUT_EULA".LocString();
			_eulaBtn.onClick += EulaBtnOnClick;
			btnList.Add(_eulaBtn);

			CreateLayoutContent(_rightContainer, "about_rightLayout", btnList);
		}
		void CreateBackGroup(ContainerControl container,string text,Float containerPosX)
		{
			// Each column takes a third of the window width left over after the close button. For
			// example, with a width of 1920 and a close button of 120, each column is (1920 - 120)
			// / 3 = 600 wide.
			container.AnchorBounds = new Rectangle(0, 0, (_windows.AnchorBounds.Width - _windows.closeButton.Width) / 3, _windows.AnchorBounds.Height);
			container.X = containerPosX + _subLayoutDistance;
			AddChild(container);

			// A nearly transparent rectangle covers the whole anchor bounds, so the container has
			// content of full column size without any visible fill.
			Sprite backGroundTransparent = new Sprite();
			Draw.DrawRectangle(container.AnchorBounds, 0x00FF00, backGroundTransparent);
			backGroundTransparent.Alpha = 0.000001f;
			container.AddChild(backGroundTransparent);

			TextBase title = new TextBase
			{
				StringID = text,
				Width = container.AnchorBounds.Width,
				X = 0,
				Y = 50,
				Height = 86 ,
				FontName = "rajdhani_semibold",
				TextColor = 0x89e3f3,
				Align = TextFormatAlign.Left,
				VAlign = TextFormatVAlign.Center,
				AntiSpillType = AntiSpillType.None,
				FontSize = 50
			};
			container.AddChild(title);

			// The title underline sits at Y 150 and is inset 50 from each side of the title width.
			BitmapBase lineTitle = new BitmapBase("Menus/assets/png/" + levelup.mfx_ray_blue, false, 50, 50)
			{
				X = 50,
				Y = 150,
				Width = title.Width - 100,
				Height = 5
			};
			container.AddChild(lineTitle);

			Sprite background = new Sprite();
			// A faint 600-tall panel starts right under the title line and matches the line's
			// width.
			Draw.DrawRectangle(new Rectangle(lineTitle.X, lineTitle.Y+lineTitle.Height, lineTitle.Width,600), 0xCCFFFF, background);
			background.Alpha = 0.05F;
			container.AddChild(background);

			// The bottom line sits below the panel, at 150 + 5 + 600 = 755 when the panel height
			// is 600.
			BitmapBase lineBottom = new BitmapBase("Menus/assets/png/" + levelup.mfx_ray_blue, false, 50, 50)
			{
				X = lineTitle.X,
				Y = lineTitle.Y+ lineTitle.Height+ background.Height,
				Width = lineTitle.Width,
				Height = lineTitle.Height
			};
			container.AddChild(lineBottom);
		}
		void CreateLayoutContent(ContainerControl container, string name, List<FancyButton> list)
		{
			ContainerControl textAndbtn = new ContainerControl();
            textAndbtn.Name = name;
			// The button area is 50 narrower and 350 shorter than the column and is centered
			// inside it.
			textAndbtn.AnchorBounds = new Rectangle(0, 0, container.AnchorBounds.Width - 50f, container.AnchorBounds.Height - 350f);
			textAndbtn.AnchorReference = AnchorReference.Parent;
			textAndbtn.HAnchor = HorizontalAnchor.Center;
			textAndbtn.VAnchor = VerticalAnchor.Center;
			container.AddChild(textAndbtn);

			// Buttons stack from the top of the centered area with 20 between them, in the order
			// given in the list.
			textAndbtn.Layout = new VerticalLayout
			{
				VSpacing = _subLayoutDistance,
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Top
			};
			for (int i = 0; i < list.Count; i++)
			{
				textAndbtn.AddChild(list[i]);
				_listBtn.Add(list[i]);
			}
		}
		void CreateFooter()
		{
			// Removing the previous footer stops repeated stage adds from stacking several footers
			// and friend-code labels on top of each other.
			if (_footer != null) {
				RemoveChild(_footer);
			}
			_footer = new ContainerControl();
			_footer.AnchorBounds = new Rectangle(0, 0, _windows.content.AnchorBounds.Width, _footerheight);
			_footer.MouseChildren = _footer.MouseChildren = false;
			AddChild(_footer);

			_footer.X = 0;
			// Places the footer 20 above the bottom of the content area. For example, a content
			// height of 1000 gives 1000 - 70 - 20 = 910.
			_footer.Y = _windows.content.AnchorBounds.Height - _footer.AnchorBounds.Height - _subLayoutDistance;

			_ixtarexId = new TextBase();
			_ixtarexId.Name = "_timeLabel";
			_ixtarexId.Width = _footer.AnchorBounds.Width;
			_ixtarexId.Height = _footer.AnchorBounds.Height;
			_ixtarexId.FontName = "rajdhani_semibold";
			_ixtarexId.Align = TextFormatAlign.Left;
			_ixtarexId.VAlign = TextFormatVAlign.Center;
			_ixtarexId.TextColor = 0x94969a;
			_ixtarexId.FontSize = 32;
			_ixtarexId.AntiSpillType = AntiSpillType.Squeeze;
			_ixtarexId.Multiline = false;
			_ixtarexId.MouseEnabled = false;
			// This placeholder text is replaced as soon as the alias is read below.
			_ixtarexId.Text = "#";
			_footer.AddChild(_ixtarexId);

			// Looks up the social component for the authenticated user's FedId. The cached alias
			// fills the first placeholder of the localized friend-code string.
			GameSocialComponent comp = _root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(base.Stage.World.GetAuthentication().FedId);
			_ixtarexId.Text = string.Format("menu.YOUR_FRIEND_CODE".LocString(), comp.CachedAlias);
		}
		/// <summary>
		/// Opens the privacy policy through the in-game browser component instead of building a
		/// popup.
		/// </summary>
		void PrivacyPolicyBtnOnClick()
		{
			inGameBrowser.ShowPrivacyPolicy();
		}
		void ParentalInfoBtnOnClick()
		{
			// The popup is created from its type alone, with no data passed in; the credits button
			// works the same way.
			_root.PopupManager.ShowPopup(new PopupData(typeof(ParentalInfoPopup), null));
		}
		void TermOfUsserBtnOnClick()
		{
			inGameBrowser.ShowTermsOfUse();
		}
		void CreditBtnOnClick()
		{
			_root.PopupManager.ShowPopup(new PopupData(typeof(CreditsPopup), null));
		}
		void EulaBtnOnClick()
		{
			inGameBrowser.ShowEULA();
		}
	}
}
