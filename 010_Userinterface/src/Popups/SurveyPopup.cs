/*
 * Builds a survey invitation dialog inside Show. It layers a translucent full-screen backdrop, a
 * titled window with a close button, a panel with a pointer arrow holding the subtitle and
 * description, a tall tutorial bitmap, and a green button with a glow in the footer. All text, the
 * url and the markAsOpened flag come from the SurveyPopupData payload. Tapping the backdrop or the
 * close button hides the popup. The button opens the url, first recording the opening on the
 * player profile when the flag is set.
 */
using EngineOnline.Engine;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Popups.Params;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups
{
	class SurveyPopup : PopupBase, IFastAccess
	{
		private TopBarWindow _window;

		private const float _hMargins = 30;
		private const float _vMargins = 30;

		/// <summary>
		/// Footer height given to the window; its bottom bar hosts the glow and the action button.
		/// </summary>
		private const float _footerHeight = 174;

		public SurveyPopup() : base()
		{
			Name = "SurveyPopup";
		}

		public override void Show(PopupData data)
		{
			base.Show(data);

			SurveyPopupData surveyData = data.Data as SurveyPopupData;

			Rectangle lc = LocalViewport;

			// Covers the whole viewport at 80% opacity, and a tap on it dismisses the popup.
			Sprite whiteSprite = Draw.DrawRectangle(lc, 0x152e43);
			whiteSprite.Alpha = 0.8f;
			AddChild(whiteSprite);
			whiteSprite.TouchTap += (sender, touchEvent) =>
			{
				Hide();
			};

			_window = new TopBarWindow(1270, 760, surveyData.title, TopBarWindow.Style.MediumMenu, _footerHeight);
			_window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.CENTER;
			_window.closeButton.Visible = true;
			_window.closeButton.onClick += Hide;
			AddChild(_window);

			ContainerControl cc = new ContainerControl();
			cc.AnchorBounds = new Rectangle(0, 0, 764, 390);
			// Right-aligns the panel inside the content area with a 30-unit margin and centres it
			// vertically, e.g. content 1200x560 gives X = 1200 - 764 - 30 = 406 and Y = (560 -
			// 390) / 2 = 85.
			cc.X = _window.content.AnchorBounds.Width - cc.AnchorBounds.Width - _hMargins;
			cc.Y = (_window.content.AnchorBounds.Height - cc.AnchorBounds.Height) / 2;
			_window.content.AddChild(cc);

			NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, cc.AnchorBounds.Width, cc.AnchorBounds.Height);
			cc.AddChild(bg);

			BitmapBase arrow = new BitmapBase(tutorial.pointe);
			arrow.Height = 45;
			// Copying ScaleY to ScaleX keeps the aspect ratio after fixing the height at 45.
			arrow.ScaleX = arrow.ScaleY;
			// Places the arrow just outside the panel's left edge, overlapping it by 2 units.
			arrow.X = -arrow.Width + 2;
			arrow.Y = 70;
			cc.AddChild(arrow);

			Textfield title = new Textfield();
			title.FontName = "Raleway_SemiBoldItalic";
			title.TextColor = 0x34424E;
			// The 90 is the 60-unit left inset plus a 30-unit right margin.
			title.Width = cc.AnchorBounds.Width - 90;
			title.Height = 120;
			title.X = 60;
			title.Y = 30;
			title.Align = TextFormatAlign.LEFT;
			title.VAlign = TextFormatVAlign.BOTTOM;
			title.AntiSpillType = AntiSpillType.None;
			title.FontSize = 35;
			title.Multiline = true;
			title.Text = surveyData.subtitle;
			cc.AddChild(title);

			Textfield desc = new Textfield();
			desc.FontName = "rajdhani_semibold";
			desc.TextColor = 0x34424E;
			desc.Width = cc.AnchorBounds.Width - 90;
			// Fills the panel below the title: 390 - 120 - 60 - 5 = 205, so the description runs
			// from Y 155 to 360 and leaves 30 units at the bottom.
			desc.Height = cc.AnchorBounds.Height - title.Height - 60 - 5;
			desc.X = 60;
			desc.Y = title.Y + title.Height + 5;
			desc.Align = TextFormatAlign.LEFT;
			desc.VAlign = TextFormatVAlign.BOTTOM;
			desc.AntiSpillType = AntiSpillType.None;
			desc.FontSize = 32;
			desc.Multiline = true;
			desc.Text = surveyData.desc;
			cc.AddChild(desc);

			BitmapBase menuchar = new BitmapBase(tutorial.menuchar_gwen);
			menuchar.Height = 515;
			menuchar.ScaleX = menuchar.ScaleY;
			// Centres the bitmap horizontally in the strip left of the panel and its margin.
			menuchar.X = (_window.content.AnchorBounds.Width - cc.AnchorBounds.Width - _hMargins - menuchar.Width) / 2;
			// Bottom-aligns the bitmap with the content area.
			menuchar.Y = _window.content.AnchorBounds.Height - menuchar.Height;
			_window.content.AddChild(menuchar);

			// A 780x220 glow is added before the 640x90 button, so it draws behind it and
			// overhangs it on every side.
			NineSliceSprite glow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 780, 220, 60, 75, 60, 75);
			glow.AnchorReference = AnchorReference.Parent;
			glow.HAnchor = HorizontalAnchor.CENTER;
			glow.VAnchor = VerticalAnchor.CENTER;
			// The glow ignores input so it never swallows taps meant for the button.
			glow.MouseEnabled = glow.MouseChildren = false;
			_window.bottomBar.AddChild(glow);

			FancyButton button = MenuUtils.CreateNineSliceButton(640f, 90f, "Menus/assets/png/" + common.btn_generique_green, surveyData.button,
				40, 0x3A3532, TextFormatAlign.CENTER, null, 0f, 0f, 20, false, true, "", "rajdhani_semibold");
			button.AnchorReference = AnchorReference.Parent;
			button.HAnchor = HorizontalAnchor.CENTER;
			button.VAnchor = VerticalAnchor.CENTER;
			// The lambda reads url and markAsOpened from the payload captured for this Show call.
			button.onClick += () => OpenSurvey(surveyData.url, surveyData.markAsOpened);
			_window.bottomBar.AddChild(button);
		}

		private void OpenSurvey(string url, bool markAsOpened)
		{
			// The profile records the survey as opened before the browser is asked to open the
			// url.
			if (markAsOpened)
			{
				Game.GameDll.World.GetPlayerProfile().OpenSurvey();
			}

			Game.GameDll.World.GetBrowser().OpenUrl(url, true);
		}
	}
}
