/*
 * Builds and runs a modal popup that lists what a purchasable bundle grants and lets the player
 * buy it. Nothing is built in the constructor: when the control is added to the stage, Init
 * creates a dimmed full-viewport backdrop and a centred panel. The panel holds a title, a grid for
 * a plain item list, a hidden scroll pane for the premium pass layout with its two sections, and
 * purchase and close buttons. Callers fill the panel through one of the two SetContent overloads,
 * which must run after Init, since they use the controls Init creates. Each overload switches
 * between the grid and the scroll pane. In this code Visible is only ever set to false: a tap on
 * the backdrop, the close button or the purchase button hides the popup, and a purchase also
 * raises OnPurchase with the stored data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Components;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Data.Misc;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
	public class InfoWindow : ContainerControl
	{

		public delegate void Purchase(GameItemData bundle);

		/// <summary>
		/// Raised by OnPurchaseClick after the popup hides; it may be left null, since the call
		/// uses a null-conditional invoke.
		/// </summary>
		public Purchase OnPurchase;

		private ContainerControl _mainContainer;

		private Ixtarex.Engine.UI.Sprites.NineSliceSprite _bg;

		private TextBase _title;

		private ContainerControl _currencyContainer;

		private ContainerControl _tokenContainer;

		/// <summary>
		/// The data from the most recent SetContent call; it stays null until one runs, and
		/// OnPurchase then receives null.
		/// </summary>
		private GameItemData _data;

		private IAPButton _purchaseButton;

		private FancyButton _closeButton;

		/// <summary>
		/// Scroll pane used only by the calendar overload of SetContent; the other overload hides
		/// it.
		/// </summary>
		private ScrollPane _premiumPassContainer;

		/// <summary>
		/// The "Content" children of the two loaded section templates; token rows are added to
		/// these, not to the section containers themselves.
		/// </summary>
		private ContainerControl _onPurchaseTokenContainer;

		private ContainerControl _perDayTokenContainer;

		private ContainerControl _onPurchaseContainer;

		private ContainerControl _perDayContainer;

		private ContainerControl _scrollPaneContent;

		/// <summary>
		/// Banner laid over the bottom 84 px of the scroll area; it is shown and hidden together
		/// with the scroll pane.
		/// </summary>
		private Ixtarex.Engine.UI.Controls.ContainerControl _premiumHintContainer;

		public InfoWindow()
		{
			// Init reads LocalViewport to size the backdrop, so building the children waits for
			// AddedToStage.
			AddedToStage += Init;
		}

		private void Init(object sender, EventArgs e)
		{
			Visible = false;

			Rectangle bounds = LocalViewport;
			// The backdrop covers the whole viewport at 40% black, and tapping it closes the popup
			// like the close button does.
			var _background = new RectangleSprite(bounds, Color32.Black, Color32.Black);
			_background.Alpha = 0.4f;
			_background.TouchTap += OnTap;
			AddChild(_background);

			ContainerControl fullscreenContainer = new ContainerControl();
			// Holds the panel in the area below the HUD top bar: full width, with the bar's height
			// removed from the top.
			fullscreenContainer.AnchorBounds = new Rectangle(0, 0, bounds.Width, bounds.Height - HUD.topBarHeight);
			fullscreenContainer.X = bounds.X;
			fullscreenContainer.Y = bounds.Y + HUD.topBarHeight;
			fullscreenContainer.MouseEnabled = false;
			AddChild(fullscreenContainer);

			_mainContainer = new ContainerControl();
			// Fixed 1220x870 panel, centred in the viewport; the other positions in this class are
			// worked out from these two numbers.
			_mainContainer.AnchorBounds = new Rectangle(0, 0, 1220, 870);
			fullscreenContainer.AddChild(_mainContainer);
			_mainContainer.AnchorReference = AnchorReference.Viewport;
			_mainContainer.HAnchor = HorizontalAnchor.Center;
			_mainContainer.VAnchor = VerticalAnchor.Center;

			_bg = new NineSliceSprite(
				"Menus/assets/png/" + common.panel_bg_round,
				_mainContainer.AnchorBounds.Width,
				_mainContainer.AnchorBounds.Height);
			_mainContainer.AddChild(_bg);

			_title = new TextBase();
			// A 1098-px title at X 61 leaves a 61-px margin on each side of the 1220 panel, so the
			// centred text keeps clear of the close button.
			_title.Width = _mainContainer.AnchorBounds.Width - 122;
			_title.Height = 60;
			_title.FontSize = 48;
			_title.FontName = "rajdhani_semibold";
			_title.TextColor = 0x3C3C3C;
			_title.AntiSpillType = AntiSpillType.None;
			_title.Align = TextFormatAlign.Center;
			_title.VAlign = TextFormatVAlign.BOTTOM;
			_title.Multiline = false;
			_title.X = 61f;
			_mainContainer.AddChild(_title);
			_tokenContainer = new ContainerControl();
			_tokenContainer.AnchorBounds = new Rectangle(0, 0, 1070, 510);
			_mainContainer.AddChild(_tokenContainer);
			GridLayout tokenLayout = new GridLayout();
			tokenLayout.CellWidth = 0.5f;
			tokenLayout.CellHeight = 0.25f;
			tokenLayout.HAnchor = HorizontalAnchor.Center;
			tokenLayout.VAnchor = VerticalAnchor.Center;
			_tokenContainer.Layout = tokenLayout;

			// This runs before _title.Y is assigned at the end of Init, so InitForPremiumPass
			// reads a title Y of 0 when it places the scroll pane.
			InitForPremiumPass();

			_purchaseButton = new IAPButton();
			_purchaseButton.Name = "purchaseButton";
			_mainContainer.AddChild(_purchaseButton);
			_purchaseButton.HasPrice = true;
			_purchaseButton.FontSize = 50;
			_purchaseButton.ButtonHeight = 88;
			_purchaseButton.ButtonWidth = 450;
			_purchaseButton.ButtonBg = "Menus/assets/png/" + common.btn_generique_green;
			_purchaseButton.Button.onClick += OnPurchaseClick;
			// Centres the button horizontally and puts it 30 px above the panel bottom; with a
			// 450x88 button this gives X 385 and Y 870 - 88 - 30 = 752.
			_purchaseButton.X = _mainContainer.AnchorBounds.Width * 0.5f - _purchaseButton.Button.AnchorBounds.Width * 0.5f;
			_purchaseButton.Y = _mainContainer.AnchorBounds.Height - _purchaseButton.Button.AnchorBounds.Height - 30;

			_closeButton = MenuUtils.CreateBitmapButton(36f, 36f, "Menus/assets/png/" + common.btn_close_purple, "", "");
			_closeButton.Name = "CloseButton";
			_mainContainer.AddChild(_closeButton);
			// Right-aligned with a 30-px margin: 1220 - 36 - 30 = 1154.
			_closeButton.X = _mainContainer.AnchorBounds.Width - _closeButton.AnchorBounds.Width - 30;
			_closeButton.Y = 40;
			_closeButton.TouchTap += OnClose;

			// Centres the title line on the close button: 40 + 18 - 30 = 28.
			_title.Y = _closeButton.Y + _closeButton.AnchorBounds.Height * 0.5f - _title.Height * 0.5f;
		}

		private void InitForPremiumPass()
		{
			// With the title at Y 0 and height 60, y is 75, and the scroll height is 870 - 88 - 35
			// - 75 = 672. This leaves room for the purchase button and a gap below the scroll
			// area.
			float y = _title.Y + _title.Height + 15f;
			float scrollPaneWidth = 1220;
			float scrollPaneHeight = _mainContainer.AnchorBounds.Height - 88f - 35 - y;
			_premiumPassContainer = new ScrollPane();
			_premiumPassContainer.Y = y;
			_premiumPassContainer.Visible = false;
			_mainContainer.AddChild(_premiumPassContainer);
			Sprite bounds = new Sprite();
			bounds.Graphics.BeginFill(0);
			// An invisible rectangle set as the pane's Bounds. Its height is 672 - 84 = 588, so
			// the scrollable area stops where the hint banner begins.
			bounds.Graphics.DrawRect(0f, y, scrollPaneWidth, scrollPaneHeight - 84f);
			bounds.Graphics.EndFill();
			bounds.Alpha = 0;
			bounds.Name = "bounds";
			_premiumPassContainer.AddChild(bounds);
			_premiumPassContainer.Bounds = bounds;
			_scrollPaneContent = new ContainerControl();
			_scrollPaneContent.Name = "content";
			_scrollPaneContent.AnchorBounds = new Rectangle(0, 0, 1220, 1080);
			_premiumPassContainer.AddChild(_scrollPaneContent);
			_premiumPassContainer.Content = _scrollPaneContent;
			_premiumPassContainer.ScrollHorizontally = false;

			Sprite scrollPaneMask = new Sprite();
			scrollPaneMask.Graphics.BeginFill(0);
			// The mask spans the full 672-px height and clips scrolled content to the pane's
			// rectangle.
			scrollPaneMask.Graphics.DrawRect(0f, y, scrollPaneWidth, scrollPaneHeight);
			scrollPaneMask.Graphics.EndFill();
			scrollPaneMask.Name = "scrollPaneMask";
			_premiumPassContainer.AddChild(scrollPaneMask);
			_premiumPassContainer.Mask = scrollPaneMask;
			VerticalLayout layout = new VerticalLayout();
			layout.HAnchor = HorizontalAnchor.Center;
			layout.VAnchor = VerticalAnchor.Center;
			_scrollPaneContent.Layout = layout;
			// The same template is loaded twice, once for the purchase rewards and once for the
			// daily rewards. Each copy must contain "Content" and "TitleUnderlinedView/TitleLabel"
			// children; if one is missing, the lookups below return null and the dereferences
			// throw.
			_onPurchaseContainer = DisplayObject.CreateFromFile("Menus/UITemplates/iap/premium_pass_bundles/components/TitleUnderlinedAndBlockView.ui") as ContainerControl;
			_perDayContainer = DisplayObject.CreateFromFile("Menus/UITemplates/iap/premium_pass_bundles/components/TitleUnderlinedAndBlockView.ui") as ContainerControl;
			_scrollPaneContent.AddChild(_onPurchaseContainer);
			_scrollPaneContent.AddChild(_perDayContainer);
			// A 1220x100 rectangle at near-zero alpha, added after both sections. It is invisible,
			// but it still adds trailing space to the vertical layout.
			Ixtarex.Engine.UI.Sprites.RectangleSprite backGround = new Ixtarex.Engine.UI.Sprites.RectangleSprite(1220, 100, Color32.Black, Color32.Black, 1f, -1f, -1f);
			backGround.Alpha = 0.0001f;
			_scrollPaneContent.AddChild(backGround);

			_onPurchaseTokenContainer = _onPurchaseContainer.GetChildByName("Content") as ContainerControl;
			_perDayTokenContainer = _perDayContainer.GetChildByName("Content") as ContainerControl;
			ContainerControl headerContainer = _onPurchaseContainer.GetChildByName("TitleUnderlinedView") as ContainerControl;
			var title = headerContainer.GetChildByName("TitleLabel") as TextBase;
			title.Text = "menu.IMMEDIATELY_RECEIVE".LocString();
			headerContainer = _perDayContainer.GetChildByName("TitleUnderlinedView") as ContainerControl;
			title = headerContainer.GetChildByName("TitleLabel") as TextBase;
			title.Text = "menu.CONNECT_EVERY_DAY_TO_EARN".LocString();
			VerticalLayout onPurchaseLayout = new VerticalLayout();
			onPurchaseLayout.HAnchor = HorizontalAnchor.Left;
			onPurchaseLayout.VAnchor = VerticalAnchor.Center;
			_onPurchaseTokenContainer.Layout = onPurchaseLayout;
			VerticalLayout perDayLayout = new VerticalLayout();
			perDayLayout.HAnchor = HorizontalAnchor.Left;
			perDayLayout.VAnchor = VerticalAnchor.Center;
			_perDayTokenContainer.Layout = perDayLayout;

			_premiumHintContainer = new ContainerControl();
			_premiumHintContainer.AnchorBounds = new Rectangle(0, 0, _mainContainer.AnchorBounds.Width - 40f, 84f);
			_premiumHintContainer.X = 20f;
			// 75 + 672 - 84 = 663 sets the banner flush with the bottom of the scroll area, over
			// the range left out of the scroll bounds.
			_premiumHintContainer.Y = y + scrollPaneHeight - 84f;
			_premiumHintContainer.Visible = false;
			_mainContainer.AddChild(_premiumHintContainer);
			var _background = new RectangleSprite(_premiumHintContainer.AnchorBounds, Color32.White, Color32.White);
			_background.Alpha = 0.8f;
			_premiumHintContainer.AddChild(_background);
			TextBase text = new TextBase();
			// The text takes the middle 60% of the 1180-px banner: 708 px wide, starting at X 236.
			text.Width = _premiumHintContainer.AnchorBounds.Width * 0.6f;
			text.Height = _premiumHintContainer.AnchorBounds.Height;
			text.X = _premiumHintContainer.AnchorBounds.Width * 0.2f;
			text.FontSize = 30;
			text.FontName = "rajdhani_semibold";
			text.TextColor = 0x3A3532;
			text.AntiSpillType = AntiSpillType.None;
			text.Align = TextFormatAlign.Center;
			text.VAlign = TextFormatVAlign.BOTTOM;
			text.Multiline = true;
			_premiumHintContainer.AddChild(text);
			text.Text = "menu.CONNECT_TO_EARN_ALL_REWARDS".LocString();
		}

		private void OnClose(object sender, TouchEventArgs touchEvent)
		{
			Visible = false;
		}

		private void OnPurchaseClick()
		{
			Visible = false;
			// The popup hides before the callback runs; the stored bundle is passed unchanged.
			OnPurchase?.Invoke(_data);
		}

		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			Visible = false;
		}

		/// <summary>
		/// Grid mode: shows every bundle item in the grid, currencies included, and hides the
		/// premium pass views. It also empties their row containers so rows from an earlier call do
		/// not linger.
		/// </summary>
		public void SetContent(GameItemData data)
		{
			_data = data;

			List<BundleItem> tokens = _data.Items.Where(bi => bi.Token.Type == Token.EType.Currency).ToList();
			IReadOnlyList<BundleItem> nonTokens = _data.Items;

			int i = 0;

			_tokenContainer.RemoveAllChildren();
			_tokenContainer.Visible = true;
			_premiumPassContainer.Visible = false;
			_premiumHintContainer.Visible = false;
			_onPurchaseTokenContainer.RemoveAllChildren();
			_perDayTokenContainer.RemoveAllChildren();

			//Create Tokens

			for (i = 0; i < nonTokens.Count; i++)
			{
				_tokenContainer.AddChild(CreateToken(nonTokens[i].Token, nonTokens[i].Quantity));
			}

			_title.Text = "menu.PURCHASING_GETS_YOU".LocString();

			// The layout must run before the container's Width and Height are read below;
			// otherwise the centring uses stale sizes.
			_tokenContainer.UpdateLayout();

			_purchaseButton.SetPriceOnButton(_data, true);
			_purchaseButton.Visible = true;

			_tokenContainer.X = _mainContainer.AnchorBounds.Width * 0.5f - _tokenContainer.Width * 0.5f;
			// Centres the filled grid inside the panel using its measured size after layout.
			_tokenContainer.Y = _mainContainer.AnchorBounds.Height * 0.5f - _tokenContainer.Height * 0.5f;
		}

		/// <summary>
		/// Premium pass mode: the bundle's own items go in the first section, and each calendar
		/// entry goes in the second. A calendar entry's key is converted with ToToken, and its
		/// Amount is used as the quantity; rows follow the dictionary's enumeration order.
		/// </summary>
		public void SetContent(GameBundleItemData bundle, Dictionary<string, GameRewardCalendarComponent.CalendarReward> dictionary, bool isAlreadyPurchase)
		{
			_data = bundle;

			IReadOnlyList<BundleItem> items = _data.Items;

			int i = 0;

			_tokenContainer.RemoveAllChildren();
			_tokenContainer.Visible = false;
			_onPurchaseTokenContainer.RemoveAllChildren();
			_perDayTokenContainer.RemoveAllChildren();
			// Scrolls the pane back to the top so a popup reopened for a new bundle does not keep
			// the old scroll position.
			_premiumPassContainer.Content.Y = 0;
			_premiumPassContainer.Visible = true;
			_premiumHintContainer.Visible = true;
			
			for (i = 0; i < items.Count; i++)
			{
				_onPurchaseTokenContainer.AddChild(CreateToken(items[i].Token, items[i].Quantity));
			}

			foreach (var pair in dictionary)
			{
				_perDayTokenContainer.AddChild(CreateToken(pair.Key.ToToken(), pair.Value.Amount));
			}

			_title.Text = "menu.PURCHASING_GETS_YOU".LocString();

			// The inner sections are laid out first, so the outer vertical layout stacks them
			// using their final sizes.
			_onPurchaseTokenContainer.UpdateLayout();
			_perDayTokenContainer.UpdateLayout();
			_scrollPaneContent.UpdateLayout();
			_purchaseButton.SetPriceOnButton(_data, true);
			// For a pass the player already owns, the rewards are still listed, but the purchase
			// button is hidden.
			_purchaseButton.Visible = !isAlreadyPurchase;
		}

		/// <summary>
		/// Builds one 450x150 reward row: an icon or blueprint on the left and, starting at X 120,
		/// the quantity line and description. The text block is centred vertically in the row.
		/// </summary>
		private ContainerControl CreateToken(Token token, int amount)
		{
			ContainerControl pictoContainer = new ContainerControl();
			pictoContainer.AnchorBounds = new Rectangle(0, 0, 450, 150);

			const int width = 110;
			string iconPath = token.ProductionWheelIcon;

			// If the token maps to a building, the building's shop image replaces the
			// production-wheel icon.
			Building building = token.ToBuilding();

			if (building != null)
			{
				iconPath = building.ShopImagePath;
			}

			if (token.Type == Token.EType.Blueprint)
			{
				MediumBlueprint blueprint = new MediumBlueprint();
				pictoContainer.AddChild(blueprint);

				blueprint.SetContent(token, false);
				blueprint.Width = (width + 20);
				// Copying ScaleX into ScaleY keeps the aspect ratio after the width is forced to
				// 130 (blueprint) or 110 (icon). The picture is then centred vertically at 75 -
				// height / 2.
				blueprint.ScaleY = blueprint.ScaleX;
				blueprint.Y = pictoContainer.AnchorBounds.Height * 0.5f - blueprint.Height * 0.5f;
			}
			else
			{
				BitmapBase icon = new BitmapBase();
				icon.Img = iconPath;
				pictoContainer.AddChild(icon);
				icon.Width = width;
				icon.ScaleY = icon.ScaleX;
				icon.Y = pictoContainer.AnchorBounds.Height * 0.5f - icon.Height * 0.5f;
			}

			ContainerControl amountNameContainer = new ContainerControl();
			pictoContainer.AddChild(amountNameContainer);
			amountNameContainer.X = width + 10;

			TextBase textAmount = new TextBase();
			textAmount.Width = pictoContainer.AnchorBounds.Width - 50;
			textAmount.Height = 45;
			textAmount.FontSize = 35;
			textAmount.FontName = "Raleway_SemiBoldItalic";
			textAmount.TextColor = 0x3C3C3C;
			textAmount.AntiSpillType = AntiSpillType.None;
			textAmount.Align = TextFormatAlign.Left;
			textAmount.VAlign = TextFormatVAlign.BOTTOM;
			textAmount.Multiline = false;
			amountNameContainer.AddChild(textAmount);
			// The formatted quantity and the token name fill the localized "quantity x item"
			// pattern.
			textAmount.Text = "menu.QUANTITY_X_ITEM".LocString(TextUtilities.FormatNumber(amount, 10, 2, 1), token.Name);

			TextBase tokenDesc = new TextBase();
			tokenDesc.Width = pictoContainer.AnchorBounds.Width - 50;
			tokenDesc.Height = 80;
			tokenDesc.FontSize = 26;
			tokenDesc.FontName = "rajdhani_semibold";
			tokenDesc.TextColor = 0x3C3C3C;
			tokenDesc.AntiSpillType = AntiSpillType.None;
			tokenDesc.Align = TextFormatAlign.Left;
			tokenDesc.VAlign = TextFormatVAlign.MIDDLE;
			tokenDesc.Multiline = true;
			amountNameContainer.AddChild(tokenDesc);

			if (token.Type == Token.EType.PREMIUM_PASS)
			{
				var rewardCalendarComponent = Stage.World.GetPlayerProfile().GetComponent<GameRewardCalendarComponent>();
				var tokenDetails = rewardCalendarComponent.GetCalendarsFromToken(ServerTime.Now, token.ID);
				// Pass descriptions are format strings taking the calendar length in days; only
				// the first calendar returned for this token is used, and an empty result leaves
				// the description blank.
				var calendar = tokenDetails.FirstOrDefault();
				tokenDesc.Text = calendar != null ? token.Desc.LocString(rewardCalendarComponent.GetNumberOfDays(calendar.CalendarID)) : string.Empty;
			}
			else
			{
				tokenDesc.Text = token.Desc;
			}

			// The description sits 5 px below the measured text height of the quantity line, not
			// below its fixed 45-px box.
			tokenDesc.Y = textAmount.Y + textAmount.TextHeight + 5;


			var maxWidth = textAmount.TextWidth > tokenDesc.TextWidth ? textAmount.TextWidth : tokenDesc.TextWidth;

			// The text block's bounds come from the measured text. For example, with a 40-px
			// quantity line and a 60-px description, the height is 40 + 60 + 10 = 110, and the
			// block's Y becomes 75 - 55 = 20.
			amountNameContainer.AnchorBounds = new Rectangle(0, 0, maxWidth, textAmount.TextHeight + tokenDesc.TextHeight + 10);
			amountNameContainer.Y = pictoContainer.AnchorBounds.Height * 0.5f - amountNameContainer.AnchorBounds.Height * 0.5f;

			return pictoContainer;
		}

		/// <summary>
		/// Builds a compact 250x75 cell: a picture followed by the formatted amount, with the pair
		/// centred as one group.
		/// </summary>
		private ContainerControl CreateCurrency(Token token, int amount)
		{
			ContainerControl pictoContainer = new ContainerControl();
			pictoContainer.AnchorBounds = new Rectangle(0, 0, 250, 75);

			TextBase text = new TextBase();
			text.Width = pictoContainer.AnchorBounds.Width;
			text.Height = pictoContainer.AnchorBounds.Height;
			text.FontSize = 37;
			text.FontName = "Raleway_SemiBoldItalic";
			text.TextColor = 0x3C3C3C;
			text.AntiSpillType = AntiSpillType.None;
			text.Align = TextFormatAlign.Left;
			text.VAlign = TextFormatVAlign.BOTTOM;
			text.Multiline = false;
			pictoContainer.AddChild(text);
			// The number is set before the positions are worked out, because TextWidth is measured
			// from this text.
			text.Text = TextUtilities.FormatNumber(amount, 10, 2, 1);

			if (token.Type == Token.EType.Blueprint)
			{
				MediumBlueprint blueprint = new MediumBlueprint();
				blueprint.SetContent(token, false);
				pictoContainer.AddChild(blueprint);
				blueprint.Y = pictoContainer.AnchorBounds.Height * 0.5f - blueprint.AnchorBounds.Height * 0.5f;

				// The group width is the blueprint width plus a 10-px gap plus the text width; the
				// group is then centred on the cell's midpoint of 125.
				var contentWidth = blueprint.AnchorBounds.Width + 10 + text.TextWidth;
				blueprint.X = pictoContainer.AnchorBounds.Width * 0.5f - contentWidth * 0.5f;
				text.X = blueprint.X + 10 + blueprint.AnchorBounds.Width;
			}
			else
			{
				BitmapBase picto = new BitmapBase();
				picto.Img = token.ProductionWheelIcon;
				pictoContainer.AddChild(picto);
				// The picture is scaled to the full 75-px height, keeping its aspect ratio. For a
				// square picture and 60 px of text, the group width is 75 + 10 + 60 = 145. The
				// picture then sits at X 52.5 and the text at X 137.5.
				picto.Height = pictoContainer.AnchorBounds.Height;
				picto.ScaleX = picto.ScaleY;
				picto.Y = pictoContainer.AnchorBounds.Height * 0.5f - picto.Height * 0.5f;

				var contentWidth = picto.Width + 10 + text.TextWidth;
				picto.X = pictoContainer.AnchorBounds.Width * 0.5f - contentWidth * 0.5f;
				text.X = picto.X + 10 + picto.Width;
			}

			return pictoContainer;
		}
	}
}
