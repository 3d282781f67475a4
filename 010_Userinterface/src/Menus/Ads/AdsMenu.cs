/*
 * Shows a menu that offers an incentive ad, or a "no more ads" panel when none is available. Init
 * builds a dimmed full-viewport backdrop, loads the window template below the HUD top bar and
 * wires up the button, tooltips and close handlers. OnPush subscribes to the ads component's truck
 * availability event and picks which panel to show, and OnPop unsubscribes again. Watching an ad,
 * or availability running out, closes every menu above the HUD. Fields and name-looked-up children
 * are also reachable through integer tokens.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using Constants = UserInterface.Config.Constants;
using Color32 = Ixtarex.Engine.Color32;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Ads
{
	public class AdsMenu : MenuBase, IFastAccess
	{
		public AdsMenu()
		{
		}

		/// <summary>
		/// Each of these properties searches the loaded template by child name on every access, so
		/// they return null until Init has loaded _windowContainer. The later ones also depend on
		/// _window and _hasAdsContainer being found.
		/// </summary>
		private TopBarWindow _window
		{
			get
			{
				return this._windowContainer.GetChildByName("TopBarWindow") as TopBarWindow;
			}
		}

		private ContainerControl _hasAdsContainer
		{
			get
			{
				return this._window.content.GetChildByName("HasAdsContainer") as ContainerControl;
			}
		}

		private ContainerControl _noMoreAdsContainer
		{
			get
			{
				return this._window.content.GetChildByName("NoMoreAdsContainer") as ContainerControl;
			}
		}

		private ToolTipHitZone _keyToolTip
		{
			get
			{
				return this._window.content.GetChildByName("KeyToolTip") as ToolTipHitZone;
			}
		}

		private ToolTipHitZone _hcToolTip
		{
			get
			{
				return this._window.content.GetChildByName("HcToolTip") as ToolTipHitZone;
			}
		}

		private IAPButton _watchAdsButton
		{
			get
			{
				return this._hasAdsContainer.GetChildByName("WatchAdsButton") as IAPButton;
			}
		}

		protected override void Init()
		{
			base.Init();
			Rectangle lv = base.LocalViewport;
			// A nearly transparent black rectangle the size of the local viewport is added first,
			// so it sits beneath everything added after it.
			RectangleSprite child = new RectangleSprite(lv, Color32.Black, Color32.Black, 1f, -1f, -1f)
			{
				Alpha = 1E-06f
			};
			base.AddChild(child);
			RectangleSprite dimBackground = new RectangleSprite(base.LocalViewport, Color32.FromARGB(4279578179U), Color32.FromARGB(4279578179U), 1f, -1f, -1f);
			dimBackground.AnchorReference = AnchorReference.Viewport;
			dimBackground.VAnchor = VerticalAnchor.Stretch;
			dimBackground.HAnchor = HorizontalAnchor.Stretch;
			dimBackground.Alpha = 0.8f;
			base.AddChild(dimBackground);
			// The menu area starts below the HUD top bar and is shorter by the same amount. For
			// example, a viewport 1080 high with a 100-high top bar gives an area 980 high
			// starting at Y + 100. Mouse input is disabled on the area itself.
			ContainerControl menuArea = new ContainerControl();
			menuArea.AnchorBounds = new Rectangle(0f, 0f, lv.Width, lv.Height - HUD.HUD.topBarHeight);
			menuArea.X = lv.X;
			menuArea.Y = lv.Y + HUD.HUD.topBarHeight;
			menuArea.MouseEnabled = false;
			base.AddChild(menuArea);
			this._windowContainer = (DisplayObject.CreateFromFile("Menus/UITemplates/menu/ads_menu/ads_menu.ui") as ContainerControl);
			menuArea.AddChild(this._windowContainer);
			this._windowContainer.AnchorReference = AnchorReference.Parent;
			this._windowContainer.HAnchor = HorizontalAnchor.Center;
			this._windowContainer.VAnchor = VerticalAnchor.Center;
			// Init always shows the ads panel first. OnPush sets the real state each time the menu
			// is pushed.
			this._hasAdsContainer.Visible = true;
			this._noMoreAdsContainer.Visible = false;
			BitmapBase adIcon = new BitmapBase();
			adIcon.Img = "Menus/assets/png/ads_menu/icon_button_ads.png";
			this._watchAdsButton.Button.additionalContent.AddChild(adIcon);
			TextBase watchAdsLabel = this._watchAdsButton.Button.additionalContent.GetChildByName("Label") as TextBase;
			watchAdsLabel.Align = TextFormatAlign.Left;
			watchAdsLabel.Text = "menu.WATCH_AN_AD".LocString(false);
			// Icon and label are centered together as one group: total width is icon + 10 gap +
			// text. For example, a 40 wide icon, 100 wide text and 200 wide button give groupWidth = 150,
			// icon X = 25, text X = 75.
			adIcon.Y = this._watchAdsButton.Button.AnchorBounds.Height * 0.5f - adIcon.Height * 0.5f;
			float groupWidth = adIcon.Width + 10f + watchAdsLabel.TextWidth;
			adIcon.X = this._watchAdsButton.Button.AnchorBounds.Width * 0.5f - groupWidth * 0.5f;
			watchAdsLabel.X = adIcon.X + adIcon.Width + 10f;
			this._window.SetTitle("menu.MENU_ADS".LocString(false));
			this._watchAdsButton.onClick += this.OnWatchAds;
			this._keyToolTip.TooltipData = new TokenToolTipData("tool_storage_1c".ToToken());
			this._keyToolTip.TooltipData.ShowDesc = true;
			this._hcToolTip.TooltipData = new TokenToolTipData(Constants.CURRENCYID_HARD.ToToken());
			this._hcToolTip.TooltipData.ShowDesc = true;
			this._window.closeButton.onClick += this.OnClose;
			// This may be null; every later use checks for that before calling into it.
			this._gameAdsComponent = GameExt.GetGameAdsComponent(GameDll.World);
		}

		/// <summary>
		/// Subscribes on every push so that availability changes reach the open menu. The ads panel
		/// is shown when an ad is available or the debug toggle is set. If the component is
		/// missing, or neither holds, it falls through to the no-more-ads panel.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			if (this._gameAdsComponent != null)
			{
				this._gameAdsComponent.TruckAvailabilityChangeEvent += this.OnAvailabilityChanged;
				this._hasAds = this._gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.AdsTruck);
				if (this._hasAds || MenuUtils.s_dbgToggleShowAdsButton)
				{
					this._hasAdsContainer.Visible = true;
					this._noMoreAdsContainer.Visible = false;
					return;
				}
			}
			this._hasAdsContainer.Visible = false;
			this._noMoreAdsContainer.Visible = true;
		}

		/// <summary>
		/// Undoes the subscription made in OnPush so the handler does not run after the menu is
		/// gone.
		/// </summary>
		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);
			if (this._gameAdsComponent != null)
			{
				this._gameAdsComponent.TruckAvailabilityChangeEvent -= this.OnAvailabilityChanged;
			}
		}

		/// <summary>
		/// The ad plays only when the component exists and the last known state was available. The
		/// handler is detached right after the ad starts. Either way, all menus above the HUD are
		/// closed, including this one.
		/// </summary>
		private void OnWatchAds()
		{
			if (this._gameAdsComponent != null && this._hasAds)
			{
				this._gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.AdsTruck);
				this._gameAdsComponent.TruckAvailabilityChangeEvent -= this.OnAvailabilityChanged;
			}
			base.MenuStack.PopAllAbove(typeof(HUD.HUD));
		}

		private void OnClose()
		{
			base.MenuStack.Pop();
		}

		/// <summary>
		/// While the HUD is locked, changes are ignored and neither _hasAds nor the panels change.
		/// If the ad is available or the debug toggle is set, the ads panel stays shown and the
		/// menu stays open. Otherwise the panel switches, the handler detaches and the menus above
		/// the HUD close. With no component at all, the menus close straight away.
		/// </summary>
		private void OnAvailabilityChanged(object sender, bool status)
		{
			if (this._gameAdsComponent != null)
			{
				if (this._gameAdsComponent.GetHudIsLocked())
				{
					return;
				}
				this._hasAds = status;
				if (this._hasAds || MenuUtils.s_dbgToggleShowAdsButton)
				{
					this._hasAdsContainer.Visible = true;
					this._noMoreAdsContainer.Visible = false;
					return;
				}
				this._hasAdsContainer.Visible = false;
				this._noMoreAdsContainer.Visible = true;
				this._gameAdsComponent.TruckAvailabilityChangeEvent -= this.OnAvailabilityChanged;
				base.MenuStack.PopAllAbove(typeof(HUD.HUD));
				return;
			}
			else
			{
				base.MenuStack.PopAllAbove(typeof(HUD.HUD));
			}
		}

		/// <summary>
		/// Tokens 4 to 9 name properties that look up children by name and have no setter, so
		/// writes to them are accepted and ignored rather than thrown.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				this._windowContainer = (ContainerControl)value;
				return;
			case 2:
				this._hasAds = (bool)value;
				return;
			case 3:
				this._gameAdsComponent = (GameAdsComponent)value;
				return;
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
				return;
			default:
				throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this._windowContainer;
			case 2:
				return this._hasAds;
			case 3:
				return this._gameAdsComponent;
			case 4:
				return this._window;
			case 5:
				return this._hasAdsContainer;
			case 6:
				return this._noMoreAdsContainer;
			case 7:
				return this._keyToolTip;
			case 8:
				return this._hcToolTip;
			case 9:
				return this._watchAdsButton;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Works like the other token maps: indices 1 to 3 are stored fields, 4 to 9 are the
		/// looked-up children, and any key not found is passed to MenuBase one level up.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetAdsMenuFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (AdsMenu.__FastAccessMap == null)
			{
				AdsMenu.__FastAccessMap = new Dictionary<FastTokenKey, int>(9)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_windowContainer"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_hasAds"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_gameAdsComponent"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_window"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_hasAdsContainer"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_noMoreAdsContainer"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_keyToolTip"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_hcToolTip"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Ads.AdsMenu", "_watchAdsButton"),
						9
					}
				};
			}
			int num;
			if (AdsMenu.__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				return num | level << 24;
			}
			return MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
		}

		private ContainerControl _windowContainer;

		/// <summary>
		/// Holds the last reported availability. It is set in OnPush and in OnAvailabilityChanged,
		/// and OnWatchAds checks it before playing an ad.
		/// </summary>
		private bool _hasAds = false;

		private GameAdsComponent _gameAdsComponent;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;
	}
}
