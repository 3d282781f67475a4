/*
 * Builds and places a floating tooltip that shows a token, task, building or blueprint in a white
 * popup, with a pointer marker between the popup and an anchor point at the tooltip's origin. The
 * constructor creates the lasting pieces once: window, marker, footer timer, amount circle and
 * recipe grid. SetContent picks a fill path by data type. Each path shows or hides those pieces,
 * drops or creates the find button and the blueprint preview, then calls UpdatePositions.
 * Placement methods clamp the window to the viewport, taken in the parent's coordinates, and the
 * Overflows methods let a caller test edges beforehand.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Misc;
using System.Collections.Generic;
using System.Linq;
using System;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Inventory;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using static Game.Components.Gameplay.Buildings.Generic.BuildingComponent;
using Color = UserInterface.Utilities.Colorize;


namespace UserInterface.Components.Info
{
	using Game.Utils.TokenTables;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Layout;

	internal class TokenTooltip : Control
	{
		/// <summary>
		/// Looked up from the root manager on every access rather than cached; yields null when
		/// there is no root.
		/// </summary>
		private MenuInteractions Interactions => _root?.GetBridge<MenuInteractions>();

		private WhitePopup _window;
		private ContainerControl _footer;
		private BitmapBase _marker;
		private Sprite _markerMask;
		private TextWithIcon _time;
		private Textfield _currentAmount;
		private Textfield _amountX;
		private ContainerControl _amountContainer;
		private ContainerControl _recipeContainer;
		private GridLayout _recipeLayout;
		private Stage _stage;
		private InventoryBridge _inventory;
		/// <summary>
		/// Set only when the find button is created; the tap handler reads its token to redirect.
		/// </summary>
		private TokenToolTipData _tokenToolTipData;

		private FancyButton _findButton;
		/// <summary>
		/// The data last passed to SetTokenContent; the tap handler picks the token or task
		/// redirect by its runtime type.
		/// </summary>
		private IToolTipData _toolTipData;

		private float _titleWidth;

		private const string FONT_NAME = "rajdhani_semibold";
		private const uint TEXT_WHITE = 0xEAECF6;
		private const uint TEXT_GRAY = 0x405F6A;
		private const uint AMOUNT_CIRCLE_COLOR = 0x0096B8;
		private const uint BUILDING_NAME_COLOR = 0x3A3532;
		private const uint RECIPE_TEXT_COLOR = 0x3A3532;
		private const uint RED = 0xFF0000;
		private const int _columns = 2;
		private const float _hMargins = 70.0f;
		private const float _vMargins = 30.0f;
		private const float _footerHeight = 55.0f;
		private const float _itemWidth = 250.0f;
		/// <summary>
		/// Used as a general spacing unit as well as the recipe row height: 1.5 times it (15) pads
		/// the title bar, and it sets the amount circle's overhang.
		/// </summary>
		private const float _itemHeight = 10f;
		private const float _buildingHeight = 250.0f;
		private const float _amountCircleSize = 86.0f;
		/// <summary>
		/// Horizontal gap between the tooltip origin (the anchor point) and the near edge of the
		/// window; the marker sits inside this gap.
		/// </summary>
		private const float _posOffset = 100.0f;
		private const float _posYOffset = 20.0f;

		private RootManager _root;

		/// <summary>
		/// Passed through to the token redirect when the find button is tapped.
		/// </summary>
		public bool IsTrafficInteractionBubble = false;
		/// <summary>
		/// Exists only while blueprint content is shown; the building and token paths remove it and
		/// null it. Several placement methods change offsets while it is non-null or visible.
		/// </summary>
		private BigBlueprint _bigBluePrint;
		/// <summary>
		/// Full width given at construction; SetContent restores the window to it because the
		/// blueprint path narrows the window to 60%.
		/// </summary>
		private float _width;

		public TokenTooltip(float width, Stage stage, InventoryBridge inventory)
		{
			_stage = stage;
			_inventory = inventory;
			_root = _stage.GetRoot();

			// The window is centred vertically on the origin (Y = -height / 2), so a 175-high
			// window spans -87.5 to 87.5, and it starts _posOffset to the right.
			float height = 175.0f;

			_width = width;
			AnchorBounds = new Rectangle(0, 0, width, height);

			_window = new WhitePopup(width, height, "TITLE");
			_window.Y = -height / 2;
			_window.X = _posOffset;
			_window.closeButton.Visible = false;
			_window.MouseEnabled = false;
			AddChild(_window);
			_titleWidth = _window.title.Width;

			// The 60x60 marker ends where the window begins (X = 100 - 60 = 40) and is centred on
			// the origin (Y = -30).
			_marker = new BitmapBase(common.tooltip_marker);
			_marker.Width = 60;
			_marker.Height = 60;
			_marker.X = _posOffset - _marker.Width;
			_marker.MouseEnabled = _marker.MouseChildren = false;
			_marker.Y = -_marker.Width / 2;

			// Mask rectangle matches the marker's size; the placement methods move its X and Y
			// together with the marker.
			_markerMask = new Sprite();
			_markerMask.Graphics.BeginFill(0xffff);
			_markerMask.Graphics.DrawRect(new Rectangle(0, 0, _marker.Width, _marker.Height));
			_markerMask.Graphics.EndFill();
			_markerMask.MouseEnabled = _markerMask.MouseChildren = false;
			_markerMask.X = _marker.X;
			_markerMask.Y = _marker.Y;

			AddChild(_marker);
			AddChild(_window);

			// Footer strip is anchored to the bottom of the window; ResizeWindow and
			// UpdatePositions re-anchor it after the height changes.
			_footer = new ContainerControl();
			_footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
			_footer.Y = _window.AnchorBounds.Height - _footerHeight;
			_footer.MouseEnabled = _footer.MouseChildren = false;
			_window.content.AddChild(_footer);

			_time = new TextWithIcon(width, _footerHeight, FONT_NAME, 40, common.icn_timer, 48, _itemHeight, TextFormatAlign.Left, TextFormatVAlign.Middle);
			_time.SetTextColor(TEXT_GRAY);
			_time.SetIconColor(TEXT_GRAY);
			_time.MouseEnabled = _time.MouseChildren = false;
			_time.X = _vMargins + _window.topBarHeight / 2;
			_footer.AddChild(_time);

			// The amount circle overhangs the window's top-right corner: Y = -10 and X = width -
			// 86 + 10, so 10 units stick out above and to the right.
			_amountContainer = new ContainerControl();
			_amountContainer.AnchorBounds = new Rectangle(0, 0, _amountCircleSize, _amountCircleSize);
			_amountContainer.Y = -_itemHeight;
			_amountContainer.X = _window.AnchorBounds.Width - _amountCircleSize + _itemHeight;
			_amountContainer.MouseChildren = _amountContainer.MouseEnabled = false;
			_window.AddChild(_amountContainer);

			BitmapBase bg = new BitmapBase(common.circle);
			bg.Tint(AMOUNT_CIRCLE_COLOR, 100);
			bg.Width = _amountCircleSize;
			bg.Height = _amountCircleSize;
			_amountContainer.AddChild(bg);

			// The "x" and the number are placed side by side inside the circle by UpdatePositions
			// once the number's rendered width is known.
			_amountX = new Textfield();

			_amountX.Width = _itemHeight * 2.5f;
			_amountX.Y = -_itemHeight/ 5f;
			_amountX.Height = _amountCircleSize;
			_amountX.FontName = FONT_NAME;
			_amountX.TextColor = TEXT_WHITE;
			_amountX.Align = TextFormatAlign.Right;
			_amountX.VAlign = TextFormatVAlign.Middle;
			_amountX.MouseEnabled = false;
	
			_amountX.FontSize = 35;
			_amountX.Text = "x";
			_amountContainer.AddChild(_amountX);

			_currentAmount = new Ixtarex.Engine.UI.Flash.Text.Textfield();
			_currentAmount.FontName = FONT_NAME;
			_currentAmount.TextColor = TEXT_WHITE;
			_currentAmount.Width = _amountCircleSize;
			_currentAmount.Height = _amountCircleSize;
			_currentAmount.Align = TextFormatAlign.Left;
			_currentAmount.VAlign = TextFormatVAlign.Middle;
			_currentAmount.AntiSpillType = AntiSpillType.None;
			_currentAmount.FontSize = 45;
			_currentAmount.Text = "";
			_currentAmount.MouseEnabled = false;
			_amountContainer.AddChild(_currentAmount);

			// Starts two cells wide and centred; UpdateTokens and UpdateHierarchy resize and
			// recentre it for each content.
			_recipeContainer = new ContainerControl();
			_recipeContainer.AnchorBounds = new Rectangle(0, 0, _itemWidth * 2, _itemHeight);
			_recipeContainer.X = (width - _recipeContainer.AnchorBounds.Width) / 2;
			_recipeContainer.MouseEnabled = _recipeContainer.MouseChildren = false;
			_window.content.AddChild(_recipeContainer);

			// The grid lays out the container's children in cells of _itemWidth by CellHeight. The
			// content paths switch CellHeight between _itemHeight and _buildingHeight before
			// refilling.
			_recipeLayout = new GridLayout();
			_recipeLayout.CellWidth = _itemWidth;
			_recipeLayout.CellHeight = _itemHeight;
			_recipeLayout.HAnchor = HorizontalAnchor.Center;
			_recipeLayout.VAnchor = VerticalAnchor.Center;
			_recipeLayout.Container = _recipeContainer;
		}

		public override void Show()
		{
			Visible = true;
		}

		/// <summary>
		/// Besides hiding, tells the menu interaction system the tooltip is hidden and drops the
		/// find-button registration made by SetTokenContent.
		/// </summary>
		public override void Hide()
		{
			Visible = false;
			Interactions.StateChanged(Game.Tutorial.MenusTypes.TokenToolTip, MenuInteractions.MenuStates.Hidden);
			Interactions.ClearRegisteredControl(Game.Tutorial.MenusTypes.TokenDetailButton);
		}

		/// <summary>
		/// Puts the window left of the origin. pos is the tooltip's X in the parent's space. With
		/// width 400, pos 300 and viewport X 0, the window X is first -500; since 300 - 500 &lt; 0
		/// it becomes -300, so the left edge meets the viewport. The clamp is skipped when pos is
		/// 0.
		/// </summary>
		public void SetLeftPosition(float pos)
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			const float posOffset = 100.0f;

			_window.X = -_window.AnchorBounds.Width - posOffset;
			if ((pos + _window.X) < globalViewport.X && pos != 0)
			{
				_window.X = globalViewport.X - pos;
			}

			// The window is centred first and then clamped. The bottom check runs first, so when
			// the window is taller than the viewport its bottom edge is kept in view.
			_window.Y = -_window.AnchorBounds.Height / 2;
			if ((Y + _window.Y + _window.AnchorBounds.Height) > (globalViewport.Y + globalViewport.Height))
			{
				_window.Y = (globalViewport.Y + globalViewport.Height) - _window.AnchorBounds.Height - Y;
			}
			else if ((Y + _window.Y) < globalViewport.Y)
			{
				_window.Y = globalViewport.Y - Y;
			}

			// ScaleX -1 mirrors the marker about its X so it points right; X = -100 + 60 - 2 =
			// -42, so it spans -102 to -42 and overlaps the window's right edge by 2.
			_markerMask.X = _window.X + _window.AnchorBounds.Width - 2;
			_marker.ScaleX = -1;
			_marker.X = -posOffset + _marker.Width - 2;

			// Moves the blueprint preview to the left so it sits on the same side as the window.
			if(_bigBluePrint != null && _bigBluePrint.Visible == true)
			{
				_bigBluePrint.X = -_bigBluePrint.FrameWidth * 0.65f;
			}
		}

		/// <summary>
		/// Mirror of SetRightPosition's counterpart. With pos 900, width 400 and viewport right
		/// 1280: 900 + 100 + 400 = 1400 &gt; 1280, so X = 1280 - 400 - 900 = -20, and the window
		/// can then cover the origin.
		/// </summary>
		public void SetRightPosition(float pos)
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			const float posOffset = 100.0f;
			_window.X = posOffset;
			if ((pos + _window.X + _window.AnchorBounds.Width) > (globalViewport.X + globalViewport.Width))
			{
				_window.X = (globalViewport.X + globalViewport.Width) - _window.AnchorBounds.Width - pos;
			}

			_window.Y = -_window.AnchorBounds.Height / 2;
			if ((Y + _window.Y + _window.AnchorBounds.Height) > (globalViewport.Y + globalViewport.Height))
			{
				_window.Y = (globalViewport.Y + globalViewport.Height) - _window.AnchorBounds.Height - Y;
			}
			else if ((Y + _window.Y) < globalViewport.Y)
			{
				_window.Y = globalViewport.Y - Y;
			}

			// Unflipped marker at X = 100 - 60 + 2 = 42 spans 42 to 102, overlapping the window's
			// left edge by 2.
			_markerMask.X = _window.X - _markerMask.Width + 2;
			_marker.ScaleX = 1;
			_marker.X = posOffset - _marker.Width + 2;

			if (_bigBluePrint != null && _bigBluePrint.Visible == true)
			{
				_bigBluePrint.X = _bigBluePrint.FrameWidth * 0.55f;
			}
		}

		/// <summary>
		/// Re-centres vertically and resets the marker to the origin before clamping. At the top
		/// the window's top edge ends _posOffsetY (20) below the viewport top, with the marker 20
		/// below that. At the bottom the marker stays centred.
		/// </summary>
		public void SetArrowPosition()
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);

			_window.Y = -_window.AnchorBounds.Height / 2;

			_marker.Y = -_marker.Width / 2;
			_markerMask.Y = _marker.Y;
			if ((Y + _window.Y + _window.AnchorBounds.Height) > (globalViewport.Y + globalViewport.Height))
			{
				_window.Y = (globalViewport.Y + globalViewport.Height) - _window.AnchorBounds.Height - Y;
				_markerMask.Y = _marker.Y = -_marker.Width / 2;
			}
			else if ((Y + _window.Y) < globalViewport.Y)
			{
				_window.Y = globalViewport.Y - (Y  - _posYOffset);
				_markerMask.Y = _marker.Y = _window.Y + _posYOffset;
			}
		}

		/// <summary>
		/// Reads the window's current X, so the answer depends on which placement method ran last.
		/// </summary>
		public bool OverflowsRight(float pos)
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			if ((pos + _window.X + _window.AnchorBounds.Width) >(globalViewport.X + globalViewport.Width))
			{
				return true;
			}
			return false;
		}

		public bool OverflowsLeft(float pos)
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			// A visible preview extends left of the window, so half its width is added to the left
			// test.
			float bigBlueprintWidth = 0;
			if (_bigBluePrint != null && _bigBluePrint.Visible == true)
			{
				bigBlueprintWidth = _bigBluePrint.AnchorBounds.Width * 0.5f;
			}
			if ((pos + _window.X - bigBlueprintWidth) < globalViewport.X)
			{
				return true;
			}
			return false;
		}

		public bool OverflowsTop()
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			// Reserves 225 units above the origin whenever a preview object exists, visible or
			// not.
			int posDiff = 0;
			if (_bigBluePrint != null)
			{
				posDiff = 225;
			}
			if (Y - posDiff < globalViewport.Y)
			{
				return true;
			}
			return false;
		}

		public bool OverflowsBottom()
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			// Uses the tooltip's own AnchorBounds height (175 from construction), not the window's
			// current height.
			if ((Y + AnchorBounds.Height) > (globalViewport.Y + globalViewport.Height))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the whole tooltip to the viewport top, plus 205 when a preview exists, and shifts
		/// the marker back by the same amount so it keeps pointing at the old screen spot. For
		/// example, Y 50 and viewport Y 0 give offset 50, so the marker moves from -30 to 20.
		/// </summary>
		public void SetTopPos()
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			int posDiff = 0;
			if (_bigBluePrint != null)
			{
				posDiff = 205;
			}
			float newYPos = globalViewport.Y + posDiff;
			float YOffsetm = Y - newYPos;
			Y = newYPos;
			_marker.Y += YOffsetm;
			_markerMask.Y += YOffsetm;
			// Caps the marker at the window bottom minus 140 (20 + 2 * 60) so it stays beside the
			// window, then adds the preview offset.
			_markerMask.Y = _marker.Y = Math.Min(_marker.Y, (_window.Y + _window.Height) - (_posYOffset + _marker.Height * 2)) + posDiff;

			if (_bigBluePrint != null && _bigBluePrint.Visible == true)
			{
				// With a visible preview the marker is also held within the top third of the
				// window.
				_markerMask.Y = _marker.Y = Math.Min(_marker.Y, _window.Y + _window.Height / 3);
			}
		}

		/// <summary>
		/// Same as SetTopPos for the bottom edge: the tooltip's 175-high bounds are placed flush
		/// with the viewport bottom and the marker is shifted back.
		/// </summary>
		public void SetBottomPos()
		{
			Rectangle globalViewport = Parent.GlobalToLocal(this.Stage.GlobalViewport);
			float newYPos = globalViewport.Y + globalViewport.Height - AnchorBounds.Height;
			float YOffsetm= Y - newYPos;
			Y = newYPos;
			_marker.Y += YOffsetm;
			_markerMask.Y += YOffsetm;
			_markerMask.Y = _marker.Y = Math.Min(_marker.Y, (_window.Y + _window.Height) - (_posYOffset + _marker.Height * 2));

			if (_bigBluePrint != null && _bigBluePrint.Visible == true)
			{
				_markerMask.Y = _marker.Y = Math.Min(_marker.Y, _window.Y + _window.Height / 3);
			}
		}

		public void SetContent(IToolTipData toolTipData)
		{
			// Resets to full width and a height of 110 before each fill, so narrowing or resizing
			// from an earlier content does not carry over.
			_window.Resize(_width, 110);

			if (toolTipData is BuildingToolTipData)
			{
				SetBuildingContent(toolTipData as BuildingToolTipData);
			}
			else
			{
				// Blueprint-type tokens take the preview path, except the one whose id equals
				// BLUEPRINT_TOKENS; everything else that is not a building uses the token path.
				if (toolTipData is TokenToolTipData && (toolTipData as TokenToolTipData).Data.Type == global::Game.Data.Token.EType.Blueprint && (toolTipData as TokenToolTipData).Data.Id != Constants.BLUEPRINT_TOKENS)
				{
					SetTokenBluePrintContent(toolTipData as TokenToolTipData);
				}
				else
				{
					SetTokenContent(toolTipData);
				}
			}

			SetLeftPosition(X);
		}

		/// <summary>
		/// Hides the amount circle and footer and narrows the window to 60%. It creates the preview
		/// only when none exists, otherwise reusing it, and reports no menu state. SetContent
		/// places the tooltip again afterwards.
		/// </summary>
		void SetTokenBluePrintContent(TokenToolTipData tokenToolTipData)
		{	
			_amountContainer.Visible = false;
			_footer.Visible = _time.Visible = false;
			_window.Resize(_width * 0.6f, 110);

			SetLeftPosition(X);
			_window.SetTitle(global::Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT", false));
			_window.SetDesc(tokenToolTipData.Desc);

			if (_findButton != null)
			{
				_findButton.Visible = false;
				_window.content.RemoveChild(_findButton);
				_findButton = null;
			}

			if (_bigBluePrint == null)
			{
				_bigBluePrint = new BigBlueprint();
				
				// Preview is scaled to 70% and starts up and to the left of the window's origin.
				_bigBluePrint.ScaleX = _bigBluePrint.ScaleY = 0.7f;
				_bigBluePrint.X = -_bigBluePrint.Width + 15;
				_bigBluePrint.Y = -110;
				_window.AddChild(_bigBluePrint);
			}
			_bigBluePrint.SetContent(tokenToolTipData.Data);
			_bigBluePrint.Visible = true;
			UpdatePositions();
		}

		private void SetBuildingContent(BuildingToolTipData buildingTooltip)
		{
			_amountContainer.Visible = false;
			// The footer is hidden before ResizeWindow so the first resize uses the short height.
			// It is then re-shown from ShowDuration, and the UpdatePositions call at the end
			// resizes again with the final visibility.
			_footer.Visible = _time.Visible =  false;
			
			_recipeLayout.CellHeight = _buildingHeight;

			// The hierarchy is reversed before display; rows are numbered from 1 in that order.
			List<Building> buildings = buildingTooltip.Data.GetBuildingHierarchy().Reverse().ToList();
			ResizeWindow();
			UpdateHierarchy(buildings);

			_window.SetTitle(buildingTooltip.Name);

			string description = buildingTooltip.ShowDesc ? buildingTooltip.Desc : "";
			_window.SetDesc(description);

			_footer.Visible = _time.Visible = buildingTooltip.ShowDuration;
			if (buildingTooltip.ShowDuration)
			{
				_time.SetText(TextUtilities.FormatTime(TimeSpan.FromSeconds(buildingTooltip.Duration)), 2000);
			}

			if(_findButton != null)
			{
				_findButton.Visible = false;
				_window.content.RemoveChild(_findButton);
				_findButton = null;
			}

			if (_bigBluePrint != null)
			{
				_bigBluePrint.Visible = false;
				_window.RemoveChild(_bigBluePrint);
				_bigBluePrint = null;
			}
			UpdatePositions();
		}

		/// <summary>
		/// Row width is one cell for a single building and two cells otherwise, centred in the
		/// content; with content width 600 and one building, X = (600 - 250) / 2 = 175. Every row
		/// but the last gets an arrow.
		/// </summary>
		private void UpdateHierarchy(List<Building> buildings)
		{
			_recipeContainer.RemoveAllChildren();

			if (buildings.Count > 0)
			{
				float width = buildings.Count < 2 ? _itemWidth * buildings.Count : _itemWidth * 2;
				_recipeContainer.AnchorBounds = new Rectangle(0, 0, width, _itemHeight);
				_recipeContainer.X = (_window.content.AnchorBounds.Width - width) / 2;

				for (int i = 0; i < buildings.Count; i++)
				{
					bool hasBuilding = GetNumberOfBuildings(buildings[i], _stage.World) > 0;
					ContainerControl building = CreateBuilding(_itemWidth, _itemHeight, buildings[i], i + 1, i < buildings.Count - 1, hasBuilding);
					_recipeContainer.AddChild(building);
				}

				_recipeLayout.UpdateLayout();
			}
		}

		private void SetTokenContent(IToolTipData toolTipData)
		{
			List<TokenAmount> tokens = new List<TokenAmount>();
			_toolTipData = toolTipData;

			// The token list is built only when the description is hidden. The list is then passed
			// to UpdateTokens, which shows the recipe rows.
			if (!toolTipData.ShowDesc)
			{
				ITokenTable recipe = null;
				if (toolTipData.TokenTable != null)
				{
					recipe = toolTipData.TokenTable;
				}
				else if (toolTipData.Recipe != null)
				{
					recipe = toolTipData.Recipe.TokenList;
				}

				// One row is made per TokenTable entry; in that case recipe refers to the same
				// table.
				if (toolTipData.TokenTable != null)
				{
					for (int i = 0; i < toolTipData.TokenTable.Count; i++)
					{
						tokens.Add(new TokenAmount
						{
							token = recipe[i].Token,
							amount = recipe[i].Amount
						});
					}
				}
			}

			// Resets the row height in case a building fill left it at 250.
			_recipeLayout.CellHeight = _itemHeight;
			UpdateTokens(tokens);
			_window.SetTitle(toolTipData.Name);

			// Timer shows only when ShowTime is set and the duration is non-zero; otherwise its
			// text is cleared.
			if (toolTipData.ShowTime && toolTipData.Duration != 0)
			{
				_time.Visible = true;
				_time.SetText(TextUtilities.FormatTime(TimeSpan.FromSeconds(toolTipData.Duration)), 2000);
			}
			else
			{
				_time.Visible = false;
				_time.SetText("", 2000);
			}

			string description = toolTipData.ShowDesc ? toolTipData.Desc : "";
			// For flash-sale gift tokens the description is replaced by localised text holding the
			// day count of the first calendar linked to the token at the current server time. With
			// no calendar the previous description stays.
			if (toolTipData is TokenToolTipData && (toolTipData as TokenToolTipData).Data != null && (toolTipData as TokenToolTipData).Data.Type == global::Game.Data.Token.EType.FlashSaleGift)
			{
				Token token = (toolTipData as TokenToolTipData).Data;
				GameRewardCalendarComponent comp = Stage.World.GetPlayerProfile().GetComponent<GameRewardCalendarComponent>();
				var calendarData = comp.GetCalendarsFromToken(global::Game.Utils.ServerTime.Now, token.ID);
				if (calendarData.Count() > 0)
					description = global::Game.Utils.LocStringExtensions.LocString(token.Desc, comp.GetNumberOfDays(calendarData.FirstOrDefault().CalendarID));
			}

			_window.SetDesc(description);

			_currentAmount.Text = toolTipData.CurrentQuantity.ToString();
			// The amount circle shows the current quantity only when ShowCurrentQuantity is set.
			_amountContainer.Visible = toolTipData.ShowCurrentQuantity;
			// The button is rebuilt on every call. The old one is removed and dropped, and its tap
			// subscription goes with it.
			if (_findButton != null)
			{
				_findButton.Visible = false;
				_window.content.RemoveChild(_findButton);
				_findButton = null;
			}

			// A button is made for a token with a finder, or for a task with any of its three
			// hints, and only when ShowFind is set.
			if (((toolTipData is TokenToolTipData && (toolTipData as TokenToolTipData).Data.HasFinder) || (toolTipData is TaskToolTipData && (((toolTipData as TaskToolTipData).Data.Hint != null || (toolTipData as TaskToolTipData).Data.AltHint != null || (toolTipData as TaskToolTipData).Data.FinderHint != null)))) && toolTipData.ShowFind)
			{
				_tokenToolTipData = toolTipData as TokenToolTipData;
				_findButton = CreateFinderButton(
				base.AnchorBounds.Width * 0.25f, base.AnchorBounds.Height * 0.5f, "Menus/assets/png/" + common.btn_generique_blue, null,
				35, TEXT_WHITE, TextFormatAlign.Right, "Menus/assets/png/" + common.icon_find,  _vMargins
				);

				_findButton.Y = _itemHeight * 1.5f;
				_findButton.X = _itemHeight * 0.8f;
				_window.content.AddChild(_findButton);

				// These offsets are overwritten by UpdatePositions, which places the title bar one
				// _itemHeight right of the button.
				_window.topBar.X = _findButton.X + _findButton.Width + _vMargins;
				_window.topBar.Y = _findButton.Y;

				_findButton.Visible = true;
				_findButton.TouchTap += _findButton_TouchTap;
			}
			else
			{
				_window.topBar.X = _itemHeight * 1.5f;
				_window.topBar.Y = _itemHeight * 1.5f;
			}

			// Footer visibility follows ShowDuration separately from the timer; UpdatePositions
			// anchors the footer at the bottom only when both are visible.
			_footer.Visible = toolTipData.ShowDuration;
			if (_bigBluePrint != null)
			{
				_bigBluePrint.Visible = false;
				_window.RemoveChild(_bigBluePrint);
				_bigBluePrint = null;
			}
			UpdatePositions();
			// Registers whatever button exists now, which is null when none was created, then
			// reports the tooltip as shown.
			Interactions.RegisterControl<FancyButton>(Game.Tutorial.MenusTypes.TokenDetailButton, _findButton);
			Interactions.StateChanged(Game.Tutorial.MenusTypes.TokenToolTip, MenuInteractions.MenuStates.Shown);

		}

		private void _findButton_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			if (_toolTipData is TokenToolTipData)
			{
				// For token data _tokenToolTipData is the same object as _toolTipData, so its Data
				// is the tapped token.
				MenuUtils.RedirectFromToken(_tokenToolTipData.Data, Stage, IsTrafficInteractionBubble);
			}
			else if (_toolTipData is TaskToolTipData)
			{
				MenuUtils.RedirectFromTask((_toolTipData as TaskToolTipData).Data, Stage, (_toolTipData as TaskToolTipData).AchievementId);
			}
		}

		/// <summary>
		/// Height is the title bar height plus 110 with the footer, or plus 27.5 without it. A
		/// title bar of 80 gives 190 or 107.5. Width is kept, and the window is resized only when
		/// the height changes.
		/// </summary>
		private void ResizeWindow()
		{
			float contentHeight = _window.topBar.AnchorBounds.Height;
			contentHeight += _footer.Visible ? _footerHeight + 55.0f : (_footerHeight / 2) + 0.0f;

			if (contentHeight != _window.AnchorBounds.Height)
			{
				_window.Resize(_window.AnchorBounds.Width, contentHeight);

				_footer.Y = _window.content.AnchorBounds.Height - _footerHeight;
			}
		}

		private void UpdateTokens(List<TokenAmount> tokens)
		{
			_recipeContainer.RemoveAllChildren();

			if (tokens.Count > 0)
			{
				float width = tokens.Count < 2 ? _itemWidth * tokens.Count : _itemWidth * 2;
				_recipeContainer.AnchorBounds = new Rectangle(0, 0, width, _itemHeight);
				_recipeContainer.X = (_window.content.AnchorBounds.Width - width) / 2;

				for (int i = 0; i < tokens.Count; i++)
				{

					// Owned count comes from the inventory, with 0 when the inventory or its
					// Inventory is null.
					int have = _inventory?.Inventory?.GetToken(tokens[i].token.Id) ?? 0;
					ContainerControl building = CreateToken(_itemWidth, _itemHeight, tokens[i].token, have, tokens[i].amount);
					_recipeContainer.AddChild(building);
				}

				_recipeLayout.UpdateLayout();
			}
		}

		/// <summary>
		/// Order matters here: text widths are set before UpdateTopBarPositions so the text wraps
		/// to the new width, and ResizeWindow then sizes the window to the wrapped title bar.
		/// </summary>
		private void UpdatePositions()
		{

			if (_findButton != null && _findButton.Visible)
			{
				_findButton.Y = _itemHeight * 1.5f;
				_findButton.X = _itemHeight * 1.5f;

				_window.topBar.X = _findButton.X + _findButton.Width + _itemHeight;
				_window.topBar.Y = _findButton.Y;
			}
			else
			{
				_window.topBar.X = _itemHeight * 1.5f;
				_window.topBar.Y = _itemHeight * 1.5f;
			}
			
			// Description width is the window width minus the title bar's left offset minus 15
			// right padding; the title is 25 narrower still.
			_window.desc.Width = _window.AnchorBounds.Width - _window.topBar.X - (1.5f * _itemHeight);
			_window.title.Width = _window.desc.Width - 25;
			_window.UpdateTopBarPositions();
			ResizeWindow();
			if (_footer.Visible && _time.Visible)
			{
				_footer.Y = _window.AnchorBounds.Height - _footerHeight;
			}
			else
			{
				// Without a visible footer and timer, the text block is centred vertically and
				// lifted by 30. Height 120, title 30 and desc 40 give (120 - 70) / 2 - 30 = -5.
				int titleHeight = _window.title.Text != "" ? _window.title.TextHeight : 0;
				int descHeight = _window.desc.Text != "" ? _window.desc.TextHeight : 0;
				_window.topBar.Y = (_window.AnchorBounds.Height - (titleHeight + descHeight)) / 2 - _vMargins;

				if (_findButton != null && _findButton.Visible)
				{
					_findButton.Y = _window.topBar.Y;
				}
			}

			if (_amountContainer.Visible)
			{
				// The "x" and the number are centred as a pair in the 86 circle. A number 40 wide
				// with the "x" at 25 gives x at (86 - 25 - 40) / 2 = 10.5 and the number at 35.5.
				_currentAmount.Width = _currentAmount.GetLineMetrics(0).Width;
				_amountX.X = (_amountCircleSize - _amountX.Width - _currentAmount.Width) / 2;
				_currentAmount.X = _amountX.X + _amountX.Width;
			}
		}

		private ContainerControl CreateBuilding(float width, float height, Building building, int step, bool showArrow, bool showCheckmark)
		{
			ContainerControl container = new ContainerControl();
			container.AnchorBounds = new Rectangle(0, 0, width, height);

			// The arrow is a quarter of the cell width (62.5 for 250) and sticks 25 past the
			// cell's right edge, pointing to the next row.
			if (showArrow)
			{
				BitmapBase arrow = new BitmapBase(shop.arrow);
				arrow.Height = width / 4;
				arrow.Width = arrow.Height;
				arrow.X = width - arrow.Width + 25;
				arrow.Y = (height - arrow.Height) / 2;
				container.AddChild(arrow);
			}

			Textfield buildingName = new Textfield();
			buildingName.FontName = FONT_NAME;
			buildingName.TextColor = BUILDING_NAME_COLOR;

			buildingName.Width = width;
			buildingName.Height = 50;
			buildingName.Y = height - 50;

			buildingName.Align = TextFormatAlign.Right;
			buildingName.VAlign = TextFormatVAlign.Middle;

			buildingName.AntiSpillType = AntiSpillType.None;
			buildingName.FontSize = 24;
			// Names are shown as "step. name" in a 50-high field along the cell's bottom.
			buildingName.Text = step.ToString() + ". " + building.Name;
			buildingName.Multiline = true;
			container.AddChild(buildingName);

			return container;
		}

		/// <summary>
		/// Each row shows an icon and an owned/needed pair. When needed exceeds owned, red is
		/// passed as the first of the three colours; otherwise all three are the recipe colour.
		/// </summary>
		private ContainerControl CreateToken(float width, float height, Token token, int owned, int needed)
		{
			ContainerControl container = new ContainerControl();
			container.AnchorBounds = new Rectangle(0, 0, width, height);

			ImageLoaderBase tokenIcon = new ImageLoaderBase(height - _itemHeight, height - _itemHeight);
			tokenIcon.X = 5;
			tokenIcon.FullImagePath = token.ProductionWheelIcon;

			container.AddChild(tokenIcon);

			TextASlashB amount = new TextASlashB(width - height, height, _posYOffset, FONT_NAME, 45);
			amount.X = height;
			container.AddChild(amount);
			amount.SetValues(owned.ToString(), needed.ToString());
			if (needed > owned)
			{
				amount.SetColors(RED, RECIPE_TEXT_COLOR, RECIPE_TEXT_COLOR);
			}
			else
			{
				amount.SetColors(RECIPE_TEXT_COLOR, RECIPE_TEXT_COLOR, RECIPE_TEXT_COLOR);
			}

			return container;
		}

		/// <summary>
		/// Makes two copies of the find bitmap, each scaled to the given width with a uniform
		/// scale. The second copy is darkened by a black tint and passed as both the second and
		/// third state images.
		/// </summary>
		public static UserInterface.Widgets.FancyButton CreateFinderButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = RECIPE_TEXT_COLOR, TextFormatAlign textAlign = TextFormatAlign.Right, string icon = null,  float iconMargins = 0f, float textMargins = 0f)
		{
			BitmapBase bgBitmap = new BitmapBase(common.btn_find);
			bgBitmap.Width = width;
			bgBitmap.ScaleY = bgBitmap.ScaleX;

			BitmapBase bgBitmap2 = new BitmapBase(common.btn_find);
			bgBitmap2.Width = width;
			bgBitmap2.ScaleY = bgBitmap2.ScaleX;

			bgBitmap2.Tint(0x000000, 20);

			UserInterface.Widgets.FancyButton button = new FancyButton(bgBitmap.Width, bgBitmap.Height, bgBitmap, bgBitmap2, bgBitmap2, 0, new UserInterface.Widgets.FancyButton.TapAnimationParams());
			return button;
		}
	}
}
