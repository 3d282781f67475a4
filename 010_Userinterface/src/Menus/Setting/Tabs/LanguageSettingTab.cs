/*
 * Builds the language tab of the settings window: three side-by-side columns, each a decorated
 * panel holding a vertical stack of language buttons. The constructor reads the supported
 * languages first, then builds the columns from left to right, placing each after the one before
 * it. The current language's button is disabled as the selected one. Clicking another button
 * disables that one instead, records its code, switches the game's language at once and asks the
 * player profile to refresh.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game;
using Game.Utils;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Setting.Tabs
{
	internal partial class LanguageSettingTab : MenuBase
	{
		private List<LanguageSupported> _listLanguageSupported = new List<LanguageSupported>();
		private List<FancyButton> _listButton = new List<FancyButton>();
		private RootManager _root;
		private TopBarWindow _windows;
		private ContainerControl _leftContainer;
		private ContainerControl _centerContainer;
		private ContainerControl _rightContainer;
		/// <summary>
		/// Starts as the active language code and follows each button click.
		/// </summary>
		public string userSettingLanguage = "";
		private GreaseSettingsComponent _greaseSetting;
		
		/// <summary>
		/// Serves both as the gap between columns and as the vertical spacing between buttons.
		/// </summary>
		private const float _subLayoutDistance = 20f;
		private const int numberButtonOnSubLayout = 5;
		
		public LanguageSettingTab(RootManager root, TopBarWindow windows) : base()
		{
			_root = root;
			_windows = windows;
			
			_greaseSetting = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			userSettingLanguage = GameDll.World.GetLocalization().Language.LanguageCode;
			
			// Must run before the layouts, because they read this list to create the buttons.
			ReceiveListLanguageSupported();
			// Order matters: the centre and right columns are placed from the X and Width of the
			// column built before them.
			CreateLeftLayout();
			CreateCenterLayout();
			CreateRightLayout();
		}
		
		public void ActivateAllButtons()
		{
			for (int i = 0; i < _listButton.Count; i++)
			{
				_listButton[i].interactable = true;
			}
		}
		
		public void SelectButton(FancyButton button)
		{
			// Every button is re-enabled, then only the chosen one is turned off, so the current
			// choice cannot be clicked again.
			ActivateAllButtons();
			button.interactable = false;
		}
		
		private void ReceiveListLanguageSupported()
		{
			var languageList = GameDll.World.GetLocalizationFormatter().SupportedLanguages;
			foreach (var language in languageList)
			{
				LanguageSupported supportedLanguage;
				supportedLanguage.languageCode = language.ToString();
				// The display name comes from a key built from the upper-cased code, e.g. code fr
				// reads settings.LANGUAGE_NAME_FR.
				supportedLanguage.languageName = ("settings.LANGUAGE_NAME_" + language.ToUpper()).LocString(false);
        			_listLanguageSupported.Add(supportedLanguage);
			}
		}
		
		private void CreateLeftLayout() 
		{
			_leftContainer = new ContainerControl();
			CreateBackGroup(_leftContainer, "", 0);
			// The left column takes entries 0 to 4, the centre 5 to 9 and the right 10 to 14, so
			// at most 15 languages get buttons.
			CreateLayoutContent(_leftContainer, "", 0, 5);
		}
		
		private void CreateCenterLayout()
		{
			_centerContainer = new ContainerControl();
			// Starts at the left column's right edge. With the 20 gap added in CreateBackGroup, a
			// left column 480 wide at X 20 puts this one at 520.
			CreateBackGroup(_centerContainer, "", _leftContainer.X + _leftContainer.Width);
			CreateLayoutContent(_centerContainer, "", 5, 10);
		}
		
		private void CreateRightLayout()
		{
			_rightContainer = new ContainerControl();
			CreateBackGroup(_rightContainer, "", _centerContainer.X + _centerContainer.Width);
			CreateLayoutContent(_rightContainer, "", 10, 15);
		}
		
		private void CreateBackGroup(ContainerControl container, string text, float containerPosX)
		{
			// Each column gets a third of the window width minus its close button, e.g. (1500 -
			// 60) / 3 = 480, and the full window height.
			container.AnchorBounds = new Rectangle(0, 0, (_windows.AnchorBounds.Width - _windows.closeButton.Width)/3, _windows.AnchorBounds.Height);
			container.X = containerPosX + _subLayoutDistance;
			AddChild(container);
			
			var hitArea = new Sprite();
			Draw.DrawRectangle(container.AnchorBounds, 0x00FF00, hitArea);
			// A tiny but non-zero alpha keeps the rectangle drawn over the whole anchor area while
			// leaving it invisible.
			hitArea.Alpha = 0.000001f;
			container.AddChild(hitArea);
			
			var title = new Textfield();
			title.Text = text;
			title.Width = container.AnchorBounds.Width;
			title.X = 0;
			title.Y = 50;
			title.Height = 86;
			title.FontName = "rajdhani_semibold";
			title.TextColor = 0x89E3F3;
			title.Align = TextFormatAlign.Center;
			title.VAlign = TextFormatVAlign.Bottom;
			title.AntiSpillType = AntiSpillType.None;
			title.FontSize = 50;
			container.AddChild(title);
			
			// The top rule is 5 high at Y 150, inset 50 from each side of the column.
			var top = new BitmapBase(("Menus/assets/png/" + UserInterface.Assets.levelup.mfx_ray_blue), false, 50, 50);
			top.X = 50;
			top.Y = 150;
			top.Width = title.Width - 100;
			top.Height = 5;
			container.AddChild(top);
			
			var blueBox = new Sprite();
			// A faint box runs from Y 155 down 600, and the bottom rule sits right under it at
			// 755.
			Draw.DrawRectangle(new Rectangle(top.X, top.Y + top.Height, top.Width, 600), 0xCCFFFF, blueBox);
			blueBox.Alpha = 0.05f;
			container.AddChild(blueBox);
			
			var bottom = new BitmapBase(("Menus/assets/png/" + UserInterface.Assets.levelup.mfx_ray_blue), false, 50, 50);
			bottom.X = top.X;
			bottom.Y = top.Y + top.Height + blueBox.Height;
			bottom.Width = top.Width;
			bottom.Height = top.Height;
			container.AddChild(bottom);
		}
		
		private void CreateLayoutContent(ContainerControl container, string name, int begin, int end) 
		{
			var layout = new ContainerControl();
			layout.Name = name;
			// The button area is 50 narrower and 350 shorter than its column, and the parent
			// anchors centre it in the column.
			layout.AnchorBounds = new Rectangle(0f, 0, container.AnchorBounds.Width - 50, container.AnchorBounds.Height - 350);
			layout.AnchorReference = AnchorReference.Parent;
			layout.HAnchor = HorizontalAnchor.Center;
			layout.VAnchor = VerticalAnchor.Middle;
			container.AddChild(layout);
			
			layout.Layout = new VerticalLayout
			{
				VSpacing = _subLayoutDistance,
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Middle
			};
			
			// A column whose start index is at or past the end of the list gets no buttons.
			// Otherwise end is clamped, e.g. 7 languages give the centre entries 5 and 6 and the
			// right column none.
			if (_listLanguageSupported.Count > begin)
			{
				if (_listLanguageSupported.Count < end)
				{
					end = _listLanguageSupported.Count;
				}
				
				for (var i = begin; i < end; i++)
				{
					LanguageSupported language = _listLanguageSupported[i];
					string languageFont = GetLanguageFont(language);
					
					var button = MenuUtils.CreateNineSliceButton(300, 70, "Menus/assets/png/" + settings.button, language.languageName, 40,
					0x89E3F3, TextFormatAlign.Center,
					null, 0, 0, 20, false, true, "", languageFont);
					
					button.Name = language.languageName;
					
					var localization = GameDll.World.GetLocalization();
					// This compares against the live localization, so the active language's button
					// starts disabled. It is not in _listButton yet, so SelectButton leaves it
					// off.
					if (localization.Language.LanguageCode == language.languageCode)
					{
						SelectButton(button);
					}
					
					// button and language are declared inside the loop body, so each handler
					// captures its own pair.
					button.onClick += () =>
					{
						SelectButton(button);
						userSettingLanguage = language.languageCode;
						OnUserSettingLanguage(userSettingLanguage);
					};
					
					layout.AddChild(button);
					_listButton.Add(button);
				}
			}
		}
		
		/// <summary>
		/// Five language codes get a dedicated font; every other code uses rajdhani_semibold.
		/// </summary>
		private string GetLanguageFont(LanguageSupported language)
		{
			if (language.languageCode == LanguageInfo.ChineseSimplifiedMandarin.LanguageCode)
			{
				return "NotoSansCJKsc-Bold";
			}
			else if (language.languageCode == LanguageInfo.ChineseTraditionalCantonese.LanguageCode)
			{
				return "NotoSansCJKtc-Bold";
			}
			else if (language.languageCode == LanguageInfo.Japanese.LanguageCode)
			{
				return "NotoSansCJKjp-Bold";
			}
			else if (language.languageCode == LanguageInfo.Korean.LanguageCode)
			{
				return "NotoSansCJKkr-Bold";
			}
			else if (language.languageCode == LanguageInfo.Russian.LanguageCode)
			{
				return "NotoSans-Condensed";
			}
			
			return "rajdhani_semibold";
		}
		
		private void OnUserSettingLanguage(string code)
		{
			GameDll.World.GetLocalization().SetLanguage(code, false);
			// The refresh is skipped when there is no player profile.
			GameDll.World.GetPlayerProfile()?.ForceRefreshCRM();
		}
	}
}
