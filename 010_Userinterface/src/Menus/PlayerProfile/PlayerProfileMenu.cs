/*
 * Builds a player profile screen: a dimmed full-viewport blocker, and under the top bar a window
 * with a header and a footer. The header holds the avatar, XP gauge, empire name, server name,
 * friend code, and buttons for editing the name, credits and the daily login calendar; the footer
 * holds a horizontal scrolling list of upcoming unlocks. Init creates every control first and only
 * then SetInfo fills them from the PlayerProfileBridge and the social component, so the fields
 * must exist before any data is written. RefreshName re-lays out the header buttons around the
 * current name, and runs again each time the menu regains focus. The IFastAccess members and the
 * static token map expose the seventeen instance fields by numeric token, passing unknown tokens
 * or higher levels to MenuBase.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Game.Components.Legal;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Assets;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges.PlayerProfile.VO;
using UserInterface.Controls;
using UserInterface.Menus.EmpireName;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.LoginBonus;
using UserInterface.Popups;
using UserInterface.Popups.Credits;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.PlayerProfile
{
	public class PlayerProfileMenu : MenuBase, IFastAccess
	{
		private PlayerProfileBridge _playerBridgeInstance;

		private TopBarWindow _window;

		private ContainerControl _header;

		private BitmapBase _playerAvatar;

		private TextBase _serverName;

		private TextBase _friendCode;

		private XpGaugeBtn _xpBar;

		private TextBase _name;

		private FancyButton _btnEditName;

		private FancyButton _btnCredits;

		private FancyButton _btnDailyLogin;

		private ContainerControl _footer;

		private TextBase _footerTitle;

		private ScrollingList _unlockList;

		private Sprite _blocker;

		private List<PlayerProfileComponent.ILevelUpInfo> _dataList;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		private float _itemsSpacing = -50f;

		public PlayerProfileMenu()
		{
			// The blocker drawn in Init is only 80% opaque, so whatever this flag leaves visible
			// below the menu shows through dimmed.
			IsKeepingBelowVisible = true;
		}

		protected override void Init()
		{
			base.Init();
			Rectangle localViewport = LocalViewport;
			// Covers the whole local viewport and is added first, so every later child draws above
			// it.
			_blocker = Draw.DrawRectangle(localViewport, 1388099u);
			_blocker.Alpha = 0.8f;
			AddChild(_blocker);
			ContainerControl containerControl = new ContainerControl();
			// The container is the viewport minus the top bar, shifted down by the bar's height;
			// with a viewport 1080 high and a bar 100 high it is 980 high and starts 100 below the
			// viewport top.
			containerControl.AnchorBounds = new Rectangle(0f, 0f, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
			containerControl.X = localViewport.X;
			containerControl.Y = localViewport.Y + HUD.HUD.topBarHeight;
			containerControl.MouseEnabled = false;
			AddChild(containerControl);
			Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 0f, 0f);
			_window = new TopBarWindow("menu.PLAYER_PROFILE".LocString(), TopBarWindow.Style.MediumMenu, 0f);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			containerControl.AddChild(_window);
			_header = new ContainerControl();
			_window.content.AddChild(_header);
			_footer = new ContainerControl();
			_window.content.AddChild(_footer);
			// Order matters: CreateFooter sizes the footer from the header's height, and SetInfo
			// writes into controls that both Create methods build.
			CreateHeader();
			CreateFooter();
			SetInfo();
		}

		private void SetInfo()
		{
			_playerBridgeInstance = Root.GetBridge<PlayerProfileBridge>();
			GameSocialComponent userComponent = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
			_serverName.Text = userComponent.Session.Federation.DatacenterName.ToLocalUpper();
			// The cached alias is shown with a leading '#', replacing the placeholder set in
			// CreateHeader.
			_friendCode.Text = "#" + userComponent.CachedAlias;
			PlayerVO playerInfos = _playerBridgeInstance.GetPlayerInfos();
			_xpBar.refreshData(playerInfos);
			RefreshName(playerInfos);
			_dataList = _playerBridgeInstance.GetUpcomingFeatures();
			// Only the count is given to the list; each visible item is filled later through
			// OnItemData.
			_unlockList.ItemCount = _dataList.Count;
		}

		private void RefreshName(PlayerVO PlayerInfo)
		{
			// An empty EmpireName falls back to the localized default name.
			_name.Text = ((PlayerInfo.EmpireName == "") ? "menu.DEFAULT_EMPIRE_NAME".LocString() : PlayerInfo.EmpireName);
			_btnEditName.X = _name.X + _name.TextWidth + 20f;
			FancyButton dailyLoginButton = _btnDailyLogin;
			FancyButton btnCredits = _btnCredits;
			float buttonY;
			// Centres the edit button on the name's text line; with name.Y 60, TextHeight 40 and a
			// button 94 high this gives 60 + 20 - 47 = 33, and the credits and daily login buttons
			// share that Y.
			float editNameY = (_btnEditName.Y = _name.Y + _name.TextHeight * 0.5f - _btnEditName.AnchorBounds.Height * 0.5f);
			btnCredits.Y = buttonY = editNameY;
			dailyLoginButton.Y = buttonY;
			// The three buttons are chained left to right with 20-unit gaps, starting 20 units
			// after the rendered name, so a longer name pushes all of them right.
			_btnCredits.X = _btnEditName.X + _btnEditName.Width + 20f;
			_btnDailyLogin.X = _btnCredits.X + _btnCredits.Width + 20f;
		}

		private void OpenEditName()
		{
			// If the name editor is already on the stack, the menus above it are popped instead of
			// pushing a second instance.
			if (base.MenuStack.Contains(typeof(NameYourEmpireMenu)))
			{
				base.MenuStack.PopAllAbove(typeof(NameYourEmpireMenu));
			}
			else
			{
				base.MenuStack.Push(typeof(NameYourEmpireMenu));
			}
		}

		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();
			// Only the close button is wired here; the header buttons get their handlers in
			// CreateHeader.
			_window.closeButton.onClick += CloseMenu;
		}

		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();
			_window.closeButton.onClick -= CloseMenu;
			_btnDailyLogin.onClick -= OpenDailyLoginCalendar;
		}

		protected override void OnFocusIn(object sender, System.EventArgs e)
		{
			base.OnFocusIn(sender, e);
			// Re-reads player info on focus so a name changed elsewhere, such as in the name
			// editor, shows up and the buttons shift to match.
			RefreshName(_playerBridgeInstance.GetPlayerInfos());
			// Any null link in the chain makes the comparison with true fail, so the button is
			// disabled unless the calendar component exists and reports availability.
			_btnDailyLogin.interactable = Stage?.World?.GetPlayerProfile()?.GetComponent<GameRewardCalendarComponent>()?.IsAvailable() == true;
		}

		private void CloseMenu()
		{
			base.MenuStack.Pop();
		}

		private void CreateHeader()
		{
			// The header is a fixed 220 units high and spans the window content's width.
			_header.AnchorBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, 220f);
			Sprite gradient = Draw.DrawRectangle(new Rectangle(0f, 0f, _header.AnchorBounds.Width, _header.AnchorBounds.Height), 0u);
			gradient.Alpha = 0.3f;
			_header.AddChild(gradient);
			_playerAvatar = new BitmapBase();
			_playerAvatar.Img = friends.img_friend_generic;
			// The avatar is 40 units shorter than the header (180 of 220); copying ScaleY into
			// ScaleX keeps its aspect ratio, and the Y below centres it, leaving 20 units above
			// and below.
			_playerAvatar.Height = _header.AnchorBounds.Height - 40f;
			_playerAvatar.ScaleX = _playerAvatar.ScaleY;
			_header.AddChild(_playerAvatar);
			_playerAvatar.X = 20f;
			_playerAvatar.Y = _header.AnchorBounds.Height * 0.5f - _playerAvatar.Height * 0.5f;
			_xpBar = DisplayObject.Create<XpGaugeBtn>();
			_xpBar.X = 54f + _playerAvatar.X + _playerAvatar.Width * 0.7f;
			_xpBar.Y = 120f;
			_header.AddChild(_xpBar);
			_name = new TextBase();
			_name.FontName = "rajdhani_semibold";
			_name.FontSize = 40;
			_name.TextColor = 9036787u;
			_name.Align = TextFormatAlign.LEFT;
			_name.VAlign = TextFormatVAlign.MIDDLE;
			// Placeholder text, overwritten by RefreshName during SetInfo.
			_name.Text = "MY NAME";
			_name.X = _playerAvatar.X + _playerAvatar.Width + 20f;
			_name.Y = _playerAvatar.Y + 20f;
			_header.AddChild(_name);
			_serverName = new TextBase();
			// Right-aligned across the header width less 20, so the server name and friend code
			// sit against the right edge, stacked at Y 25 and 75.
			_serverName.Width = _header.AnchorBounds.Width - 20f;
			_serverName.FontName = "rajdhani_semibold";
			_serverName.FontSize = 45;
			_serverName.Align = TextFormatAlign.RIGHT;
			_serverName.VAlign = TextFormatVAlign.MIDDLE;
			_serverName.TextColor = 16760832u;
			_header.AddChild(_serverName);
			_serverName.Y = 25f;
			_friendCode = new TextBase();
			_friendCode.Width = _header.AnchorBounds.Width - 20f;
			_friendCode.FontName = "rajdhani_semibold";
			_friendCode.FontSize = 30;
			_friendCode.Align = TextFormatAlign.RIGHT;
			_friendCode.VAlign = TextFormatVAlign.MIDDLE;
			_friendCode.Text = "#4564";
			_friendCode.TextColor = 3832760u;
			_header.AddChild(_friendCode);
			_friendCode.Y = 75f;
			_btnCredits = MenuUtils.CreateNineSliceButton(260f, 94f, "Menus/assets/png/" + common.btn_generique, "menu.CREDITS".LocString(), 40, 3814706u, TextFormatAlign.CENTER, null, 0f, 0f, 20);
			_btnCredits.onClick += ShowCredits;
			_header.AddChild(_btnCredits);
			_btnEditName = MenuUtils.CreateBitmapButton(117f, 94f, common.btn_write, "", "", 35f, 0f);
			// Assigned with = rather than +=, so this handler replaces any the button already had.
			_btnEditName.onClick = OpenEditName;
			_header.AddChild(_btnEditName);
			_btnDailyLogin = MenuUtils.CreateBitmapButton(155f, 115f, racing.button_chapter_selector, "", "");
			_btnDailyLogin.onClick += OpenDailyLoginCalendar;
			_btnDailyLogin.ScaleX = (_btnDailyLogin.ScaleY = 0.86f);
			_header.AddChild(_btnDailyLogin);
			// A missing legal component yields false through ?? and keeps the button visible; when
			// hidden, RefreshName still reserves its slot before placing the credits button.
			if (Game.GameDll.World.GetGlobalComponent<LegalManagerComponent>()?.IsForbiddenPersonalInfomation() ?? false)
			{
				_btnEditName.Visible = false;
			}
		}

		private void OpenDailyLoginCalendar()
		{
			base.MenuStack.Push(typeof(LoginBonusMenu));
		}

		private void ShowCredits()
		{
			Root.PopupManager.ShowPopup(new PopupData(typeof(CreditsPopup), null));
		}

		private void CreateFooter()
		{
			// The footer takes the content height left below the header; with content 800 high it
			// is 580 high and placed at Y 220.
			_footer.AnchorBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _header.AnchorBounds.Height);
			_footer.Y = _header.AnchorBounds.Height;
			_footerTitle = new TextBase();
			_footerTitle.FontName = "Raleway_SemiBoldItalic";
			_footerTitle.Width = _footer.AnchorBounds.Width;
			_footerTitle.FontSize = 50;
			_footerTitle.TextColor = 9036787u;
			_footerTitle.Align = TextFormatAlign.LEFT;
			_footerTitle.VAlign = TextFormatVAlign.MIDDLE;
			_footerTitle.Text = "menu.NEXT_LEVEL_UNLOCKS".LocString();
			_footerTitle.X = 20f;
			_footerTitle.Y = 20f;
			_footer.AddChild(_footerTitle);
			HorizontalLayout layout = new HorizontalLayout();
			// The spacing is negative, so each item is laid out 50 units closer to the previous
			// one than its width would place it.
			layout.HSpacing = _itemsSpacing;
			layout.HAnchor = HorizontalAnchor.LEFT;
			layout.VAnchor = VerticalAnchor.TOP;
			// The inner bounds are 45 units narrower than the outer bounds used for scrolling.
			Rectangle innerBounds = new Rectangle(0f, 0f, _footer.AnchorBounds.Width - 45f, _footer.AnchorBounds.Height);
			Rectangle outerBounds = new Rectangle(0f, 0f, _footer.AnchorBounds.Width, _footer.AnchorBounds.Height);
			// The mask matches the footer size and clips list items scrolled outside it; mouse
			// input is turned off so it does not catch clicks meant for the items.
			RectangleSprite mask = new RectangleSprite(new Rectangle(0f, 0f, _footer.AnchorBounds.Width, _footer.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f);
			mask.MouseEnabled = (mask.MouseChildren = false);
			_unlockList = new ScrollingList(typeof(LevelunlockItem));
			_unlockList.Layout = layout;
			_unlockList.InnerBounds = innerBounds;
			_unlockList.OuterBounds = outerBounds;
			_unlockList.Mask = mask;
			_unlockList.X = 20f;
			// The list starts 10 units below the measured height of the title text.
			_unlockList.Y = _footerTitle.Y + _footerTitle.TextHeight + 10f;
			_unlockList.ItemData += OnItemData;
			_unlockList.AddChild(mask);
			_footer.AddChild(_unlockList);
		}

		private void OnItemData(object sender, ListViewItemEventArgs e)
		{
			LevelunlockItem levelunlockItem = e.DisplayItem as LevelunlockItem;
			// An index past the data reuses the first entry instead of reading out of range.
			if (e.ItemIndex >= _dataList.Count)
			{
				// SetContent returns a task that is not awaited; the item's content appears
				// whenever that task completes.
				levelunlockItem.SetContent(_dataList[0]).FireAndForgetTask();
			}
			else
			{
				levelunlockItem.SetContent(_dataList[e.ItemIndex]).FireAndForgetTask();
			}
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level addresses a field of an ancestor class, so the level is decremented
			// and the call handed to MenuBase.
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				_playerBridgeInstance = (PlayerProfileBridge)value;
				break;
			case 2:
				_window = (TopBarWindow)value;
				break;
			case 3:
				_header = (ContainerControl)value;
				break;
			case 4:
				_playerAvatar = (BitmapBase)value;
				break;
			case 5:
				_serverName = (TextBase)value;
				break;
			case 6:
				_friendCode = (TextBase)value;
				break;
			case 7:
				_xpBar = (XpGaugeBtn)value;
				break;
			case 8:
				_name = (TextBase)value;
				break;
			case 9:
				_btnEditName = (FancyButton)value;
				break;
			case 10:
				_btnCredits = (FancyButton)value;
				break;
			case 11:
				_btnDailyLogin = (FancyButton)value;
				break;
			case 12:
				_footer = (ContainerControl)value;
				break;
			case 13:
				_footerTitle = (TextBase)value;
				break;
			case 14:
				_unlockList = (ScrollingList)value;
				break;
			case 15:
				_blocker = (Sprite)value;
				break;
			case 16:
				// The value is unboxed, so it must arrive as a boxed float.
				_itemsSpacing = (float)value;
				break;
			case 17:
				_dataList = (List<PlayerProfileComponent.ILevelUpInfo>)value;
				break;
			// Token numbers must match the ones assigned in GetPlayerProfileMenuFastToken; an
			// unknown token throws rather than being ignored.
			default:
				// Token numbers must match the ones assigned in GetPlayerProfileMenuFastToken; an unknown token throws
				// rather than being ignored.
				throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			// Mirrors SetFastValue token for token, so the two switches and the map must stay in
			// step when fields are added.
			return token switch
			{
				1 => _playerBridgeInstance, 
				2 => _window, 
				3 => _header, 
				4 => _playerAvatar, 
				5 => _serverName, 
				6 => _friendCode, 
				7 => _xpBar, 
				8 => _name, 
				9 => _btnEditName, 
				10 => _btnCredits, 
				11 => _btnDailyLogin, 
				12 => _footer, 
				13 => _footerTitle, 
				14 => _unlockList, 
				15 => _blocker, 
				16 => _itemsSpacing, 
				17 => _dataList, 
				_ => throw new FastAccessException(token), 
			};
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so the lazy map creation runs on one
		/// thread at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetPlayerProfileMenuFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_playerBridgeInstance"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_window"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_header"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_playerAvatar"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_serverName"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_friendCode"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_xpBar"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_name"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_btnEditName"),
						9
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_btnCredits"),
						10
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_btnDailyLogin"),
						11
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_footer"),
						12
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_footerTitle"),
						13
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_unlockList"),
						14
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_blocker"),
						15
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_itemsSpacing"),
						16
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.PlayerProfile.PlayerProfileMenu", "_dataList"),
						17
					}
				};
			}
			// Keys not owned by this class are looked up in MenuBase with the level raised by one.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out var value))
			{
				return MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			// The token sits in the low bits and the level from bit 24 up; _name (8) found at
			// level 2 gives 8 | (2 << 24) = 33554440.
			return value | (level << 24);
		}
	}
}
