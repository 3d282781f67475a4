/*
 * Builds and runs a blueprint shop screen with eight offer slots filled from a ShopComponent, a
 * blueprint currency counter, a countdown to the next automatic refresh and a paid manual refresh
 * button. Init builds the display tree once. OnPush binds the shop component, reads the player
 * level, fills the slots and subscribes to shop events. Advance then updates the countdown every
 * tick until OnPop. Tapping a purchasable offer shows a BlueprintBuyWindow, while the back key,
 * the close button or a tap on the backdrop pops the menu. The IFastAccess members read and write
 * fields by numeric token, numbered by their order in GetBlueprintShopMenuFastToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings;
using UserInterface.Bridges;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Newtonsoft.Json;
using UserInterface.Assets;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Config;
using System;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Widgets;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Menus;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine;
using Ixtarex.Util;
using static UserInterface.Bridges.MenuInteractions;

namespace UserInterface.Menus.BlueprintShop
{
    /// <summary>
    /// Blueprint Shop
    /// </summary>
    /// <seealso cref="UserInterface.Controls.MenuBase" />
    public class BlueprintShopMenu : MenuBase,IFastAccess
    {
    private ContainerControl _header;
    private ContainerControl _refreshBox;
    private ContainerControl _refreshLabelBox;
    private BitmapBase _timeIco;
    private TextWithIcon _refreshCost;
    private TextBase _refreshTimelabel;
    private Textfield _refreshNowlabel;
    private FancyButton _refreshButton;
    private TopBarWindow _window;
    /// <summary>
    /// Height of the header strip. It sizes the header and the refresh box, and it is subtracted
    /// from the height of the offer area so the grid sits below the header.
    /// </summary>
    private const float _headerHeight = 180;
    private RectangleSprite _blocker;
    private CurrencyButton _dustButton;
    private CurrencyButton _eventDustButton;
    private ContainerControl _blueprintOffersContainer;
    private List<BlueprintOffer> _blueprintOfferList;
    private ShopComponent _shopComponent;
    private BlueprintBuyWindow _buyPopup;
    /// <summary>
    /// Read once in OnPush and passed to every offer in Refresh, so a level change while the menu
    /// is open is not reflected until the next push.
    /// </summary>
    private int _playerLevel;
    private PlayerProfileBridge _playerBridgeInstance;
    /// <summary>
    /// Lazily built map from type and field name to token, shared by all instances and filled on
    /// the first call to GetBlueprintShopMenuFastToken.
    /// </summary>
    private static Dictionary<FastTokenKey, int> __FastAccessMap;
    public BlueprintShopMenu()
		{
        this.IsKeepingBelowVisible = true;
    }
    public override void OnBackKeyPress() 
    {
      // The back key first closes an open buy popup and only pops the menu when no popup is
      // showing.
      if(_buyPopup.Visible == true)
      {
        _buyPopup.Visible = false;
        UserInterface.Utilities.HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnBuyConfirmationClose");
        return;
      }
      MenuStack.Pop();      
    }
    protected override void OnPush(object sender, MenuEventArgs e)
    {
      base.OnPush(sender, e);
      // Param must be a ShopComponent, because _buyPopup and every refresh below use it without a
      // null check. _buyPopup is created in Init, so Init has to run before this push.
      _shopComponent = e.Param as ShopComponent;
      _buyPopup.SetShopComponent(_shopComponent);
      var _progression = Game.Utils.Extensions.GameExt.GetPlayerProgression(Game.GameDll.World);
      _playerLevel = _progression.Player.Level;
      _playerBridgeInstance = Root.GetBridge<PlayerProfileBridge>();
      Refresh();
      RefreshTimePanel();
      RefreshBlueprintCurrency();
      // These subscriptions are removed in UnregisterBaseListeners. Without that, the shop would
      // keep calling into a closed menu.
      _shopComponent.OnItemsRefreshed += RefreshItems;
      _shopComponent.OnItemUpdated += OnItemUpdated;
      NeedsAdvance = true;
      Interactions.StateChanged(MenusTypes.BLUEPRINT_SHOP,MenuStates.Shown);
      // Called after the slots are filled and the subscriptions are set up.
      _shopComponent.SetItemsSeen();
    }

    private void OnItemUpdated(ShopComponent.IItem item) 
    {
      Refresh();
      RefreshBlueprintCurrency();
    }

    public override void Advance(ref TimeSpan dt)
    {
      // The countdown text is rebuilt on every tick.
      base.Advance(ref dt);
      RefreshTimePanel();
      // NeedsAdvance is set again each tick so the menu keeps receiving Advance calls. OnPop
      // clears it to stop them.
      NeedsAdvance = true;
    }
    protected override void OnPop(object sender, EventArgs e)
    {
      base.OnPop(sender, e);
      NeedsAdvance = false;
      Interactions.StateChanged(MenusTypes.BLUEPRINT_SHOP,MenuStates.Hidden);
      Interactions.ClearRegisteredControl(MenusTypes.BLUEPRINT_SHOP_OFFERLIST);
    }
    protected override void UnregisterBaseListeners()
    {
      base.UnregisterBaseListeners();
      _blocker.TouchTap -= onBlocker; 
      _shopComponent.OnItemsRefreshed -= RefreshItems;
      _shopComponent.OnItemUpdated -= OnItemUpdated;
    }

    private void onBlocker(object sender, TouchEventArgs touchEvent)
    {
      MenuStack.Pop();
    }

    private void RefreshItems() 
    {
      Refresh();
      RefreshBlueprintCurrency();
    }

    private void RefreshBlueprintCurrency() 
    {
      _dustButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.BLUEPRINT_CURRENCY);
    }

    private void RefreshTimePanel() 
    {
      // The remaining time is the shop's NextRefresh minus the current server time.
      var _timeLeft = _shopComponent.NextRefresh - ServerTime.Now;
      // Only the first cost entry is shown. If RefreshCost is null or empty, the button keeps its
      // previous icon and text, which start as "0".
      if(_shopComponent.RefreshCost != null && _shopComponent.RefreshCost.Count > 0)
      {
        _refreshCost. SetIcon(_shopComponent.RefreshCost[0].Token.ProductionWheelIcon);
        _refreshCost.SetText(_shopComponent.RefreshCost[0].Amount.ToString(), 2000f); 
      }
      _refreshTimelabel.Text = Game.Utils.LocStringExtensions.LocString("menu.ITEM_REFRESHES_IN", new object[] 
      {
          TextUtilities.LocalizedFormatTime(_timeLeft)
      }); ;
      
    }
    
    private void Refresh() 
    {
      // A null Items list is treated as empty, so every slot is cleared.
      IEnumerable<ShopComponent.IItem> items = _shopComponent.Items ?? Enumerable.Empty<ShopComponent.IItem>();
      var _allItems = items.ToList();
      // Slots are matched to items by index, and only the container's children are visited, so
      // items past the eighth are not shown. For example, with five items, slots 0 to 4 get items
      // and slots 5 to 7 get null and level -1.
      for(int i = 0; i < _blueprintOffersContainer.NumChildren; i++) 
      {
            // Only BlueprintOffer controls are added to this container in CreateList, so the cast
            // yields an offer for each child.
            var _buildingOffer = _blueprintOffersContainer.GetChildAt(i) as BlueprintOffer;
            if(i < _allItems.Count) 
            {   
                _buildingOffer.SetContent(_allItems[i], _playerLevel);
            }else 
            {
                _buildingOffer.SetContent(null, -1);   
            }
       }
    }
    protected override void Init()
    {
        base.Init();
        Rectangle _viewport = LocalViewport;
        Name = nameof(BlueprintShopMenu);
      // The blocker covers the whole viewport and is added first, so it sits behind everything
      // else. Its near-zero alpha hides it while it still receives taps, and a tap outside the
      // window pops the menu.
      _blocker = new RectangleSprite(_viewport, Color32.Black, Color32.Black, 1f, -1f, -1f);
      _blocker.Alpha= 0.000001f;
      _blocker.TouchTap += onBlocker;
      AddChild(_blocker);

      ContainerControl _container = new ContainerControl();
      // The content container starts below the HUD top bar and is shorter by the same height, so
      // the window is centered in the space that is left.
      _container.AnchorBounds = new Rectangle(0, 0, _viewport.Width, _viewport.Height - HUD.HUD.topBarHeight);
      _container.X = _viewport.X;
      _container.Y = _viewport.Y + HUD.HUD.topBarHeight;
      _container.MouseEnabled = false;
      AddChild(_container);

      
      Vector2 _windowSize = MenuUtils.GetMenuSize(_viewport, 0, 0);
      _window = new TopBarWindow(_windowSize.X, _windowSize.Y, "menu.RESEARCH_CENTER".LocString(), TopBarWindow.Style.LargeMenu, 0, false, true, "");
      _window.AnchorReference = AnchorReference.Parent;
      _window.HAnchor = HorizontalAnchor.CENTER;
      _window.VAnchor = VerticalAnchor.CENTER;
      _container.AddChild(_window);

      _window.closeButton.TouchTap += OnClose;
      CreateList();
      CreateHeader();

      // _eventDustButton may be null here. The tap handler is attached only when it has been
      // assigned.
      if(_eventDustButton != null) 
      {
        _eventDustButton.TouchTap += OnEventCurrencyTapped;
      }
      // The popup is added last so it draws above the window and the blocker. It stays hidden
      // until an offer is tapped.
      _buyPopup = new BlueprintBuyWindow(Interactions);
      _buyPopup.Visible = false;
      AddChild(_buyPopup);

  }

  /// <summary>
  /// Bumps the event currency button's background and then waits 420 milliseconds.
  /// </summary>
  private async void OnEventCurrencyTapped(object sender, TouchEventArgs touchEvent) 
  {
    var _stack = MenuStack;
    _eventDustButton.BumpBg();
    await Task.Delay(420);
  }
    private void OnClose(object sender, TouchEventArgs touchEvent)
    {
      MenuStack.Pop();
    } 
    private void CreateList()
    {
      GridLayout _gridOrganizer = new GridLayout();
      _gridOrganizer.Orientation = GridLayout.GridLayoutOrientation.Vertical;
      _gridOrganizer.HAnchor = HorizontalAnchor.CENTER;
      _gridOrganizer.VAnchor = VerticalAnchor.CENTER;
      _gridOrganizer.CellHeight = 0.5f;
      _gridOrganizer.CellWidth = 0.25f; 
      _blueprintOffersContainer = new ContainerControl();
      // The offer area is the window content minus 60 horizontally and minus the header height
      // plus 50 vertically. Y = 195 places it just below the 180-high header.
      _blueprintOffersContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width - 60, _window.content.AnchorBounds.Height - _headerHeight - 50);
      _blueprintOffersContainer.X = 25;
      _blueprintOffersContainer.Y = 195;
      _window.content.AddChild(_blueprintOffersContainer);
      _blueprintOfferList = new List<BlueprintOffer>();
       // Exactly eight offer slots are created, and their Index values run from 0 to 7. Refresh
       // relies on this fixed set of children.
       for(int i = 0; i < 8; i ++) 
      {
        BlueprintOffer _blueprintOffer = new BlueprintOffer();
        _blueprintOffer.TouchTap += OnTapOffer;
        _blueprintOffer.Index = i;
        _blueprintOfferList.Add(_blueprintOffer);
        _blueprintOffersContainer.AddChild(_blueprintOffer);
       }
      // The grid layout is attached after all offers are added, so it arranges all eight.
      _gridOrganizer.Container = _blueprintOffersContainer;
      // The same eight offers are registered under BLUEPRINT_SHOP_OFFERLIST, and OnPop clears that
      // registration.
      Interactions.RegisterControl<BlueprintOffer>(MenusTypes.BLUEPRINT_SHOP_OFFERLIST, _blueprintOfferList.ToArray());
    }

    

    private void OnTapOffer(object sender, TouchEventArgs touchEvent)
    {
        // CurrentTarget is the offer whose handler fired, so a tap on a child element still
        // resolves to the offer.
        BlueprintOffer _offer = touchEvent.CurrentTarget as BlueprintOffer;
         // Only offers that have data, are not empty or locked, and are not maxed
         // out open the purchase popup. Taps on any other offer do nothing.
         if(_offer != null && _offer.Data != null && _offer.Data.State != ShopComponent.EItemState.Empty 
            && _offer.Data.State != ShopComponent.EItemState.Locked
            && _offer.Data.State != ShopComponent.EItemState.Empty && !_offer.IsMaxedOut) 
            {
               Interactions.StateChanged(MenusTypes.BLUEPRINT_SHOP_PURCHASE_MENU,MenuStates.Shown);
               _buyPopup.Visible = true;
               // Visibility is set before the content is filled. The last argument is passed as
               // false.
               _buyPopup.SetContent(_offer.Data, _offer.IsMaxedOut, false);              
               UserInterface.Utilities.HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnBuyConfirmationOpen");                
            }
        
    }

        private void CreateHeader()
    {
      _header = new ContainerControl();
      _header.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _headerHeight);
      _window.content.AddChild(_header);
    
      _dustButton = new CurrencyButton(275, 80, Constants.BLUEPRINT_CURRENCY);
      _dustButton.X = 60;
      // The currency button is centered vertically in the 180-high header. With its 80 height that
      // gives Y = 90 - 40 = 50.
      _dustButton.Y = _header.AnchorBounds.Height * 0.5f - _dustButton.AnchorBounds.Height * 0.5f;
      _header.AddChild(_dustButton);

      CreateRefreshBox();

    }

    private void CreateRefreshBox()
    {
        _refreshBox = new ContainerControl();
        _refreshBox.AnchorBounds = new Rectangle(0, 0, 1060, _headerHeight);
        // The 1060-wide refresh box is right-aligned by placing its left edge at the header width
        // minus its own width.
        _refreshBox.X = _header.AnchorBounds.Width - _refreshBox.AnchorBounds.Width;
        _header.AddChild(_refreshBox);

        _refreshLabelBox = new ContainerControl();
        _refreshLabelBox.AnchorBounds = new Rectangle(0, 0, 635, 55);
        // The label box is centered vertically: (180 - 55) / 2 = 62.5.
        _refreshLabelBox.Y = _refreshBox.AnchorBounds.Height * 0.5f - _refreshLabelBox.AnchorBounds.Height * 0.5f;
        _refreshBox.AddChild(_refreshLabelBox);
        SkewedMask _skew = new SkewedMask(_refreshLabelBox.AnchorBounds.Width, _refreshLabelBox.AnchorBounds.Height, 14, false, 0xffffff, false, 1, 0); 
        _refreshLabelBox.AddChild(_skew);
        Colorize.Tint(_skew, 0xee2d50, 100);
        _timeIco = new BitmapBase();
        _timeIco.Img = "Menus/assets/png/" + common.icn_timer;
        // The icon is 35 high, 10 less than the box on each side. Copying ScaleY into ScaleX keeps
        // the image's aspect ratio after the height is set.
        _timeIco.Height = _refreshLabelBox.AnchorBounds.Height - 20;
        _timeIco.ScaleX = _timeIco.ScaleY;
        _timeIco.Y = 10;
        _refreshLabelBox.AddChild(_timeIco);

        _refreshTimelabel = new TextBase();
        _refreshTimelabel.Name = nameof(_refreshTimelabel);
        _refreshTimelabel.FontName = "rajdhani_semibold";
        _refreshTimelabel.Align = TextFormatAlign.LEFT;
        _refreshTimelabel.VAlign = TextFormatVAlign.MIDDLE;
        _refreshTimelabel.FontSize = 30;
        _refreshTimelabel.TextColor = 0xffffff;
        _refreshTimelabel.Width = _refreshLabelBox.AnchorBounds.Width;
        _refreshTimelabel.Height = _refreshLabelBox.AnchorBounds.Height;
        _refreshTimelabel.AntiSpillType = AntiSpillType.Squeeze;
        // This sample time string sets the label text used to measure TextWidth for the centering
        // below. RefreshTimePanel later replaces the text, but the positions are not recalculated.
        _refreshTimelabel.Text = Game.Utils.LocStringExtensions.LocString("menu.ITEM_REFRESHES_IN", new object[] 
        {
            "4H 32M 55S"
        });
        _refreshLabelBox.AddChild(_refreshTimelabel);

        // The icon, a 10 gap and the text are centered as one group: the icon goes at half the box
        // width minus half the group width, and the text follows after the gap.
        float _timeContentWidth = _timeIco.Width + 10 + _refreshTimelabel.TextWidth;
        _timeIco.X = _refreshLabelBox.AnchorBounds.Width * 0.5f - _timeContentWidth * 0.5f;
        _refreshTimelabel.X = _timeIco.X + _timeIco.Width + 10;

        _refreshButton = CreateRefreshButton(415, 80, out _refreshCost, out _refreshNowlabel, 10, 40, 25);
        // The button sits 20 from the right edge of the refresh box: 1060 - 415 - 20 = 625. It is
        // centered on the label box's midline: 62.5 + 27.5 - 40 = 50.
        _refreshButton.X = _refreshBox.AnchorBounds.Width - _refreshButton.AnchorBounds.Width - 20;
        _refreshButton.Y = _refreshLabelBox.Y + _refreshLabelBox.AnchorBounds.Height * 0.5f - _refreshButton.AnchorBounds.Height * 0.5f;
        _refreshButton.TouchTap += OnTapRefresh;
        _refreshBox.AddChild(_refreshButton);

    }

    private void OnTapRefresh(object sender, TouchEventArgs touchEvent)
    {
        // The menu does not update itself here. New items arrive through the OnItemsRefreshed
        // subscription made in OnPush.
        _shopComponent.ManualRefresh();
    }

    /// <summary>
    /// Builds a green nine-slice button. The cost display and the label are returned through out
    /// parameters so the caller can keep them in fields and update them later.
    /// </summary>
    private FancyButton CreateRefreshButton(float width, float height, out TextWithIcon payAmount, out Textfield refreshLabel, int iconMargins = 10, int fontSize = 40, int currencyIcoMargin = 25)
    {
      NineSliceSprite _containerUp = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_green, width, height,  0, 26, 0, 26);
      NineSliceSprite _containerDown = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_green, width, height,  0, 26, 0, 26);
      // The pressed sprite is the same image darkened by a tint, and it is passed for both of the
      // last two button states.
      Colorize.Tint(_containerDown, 0,20);
      FancyButton _btnWithPlus = new FancyButton(_containerUp.Width, _containerUp.Height, _containerUp, _containerDown, _containerDown);
      // The margin scales with the button width. For the 415-wide refresh button it is 70.55.
      float _plusMargin = width * 0.17f;
      payAmount = new TextWithIcon(_btnWithPlus.AnchorBounds.Width - 15, _btnWithPlus.AnchorBounds.Height, 
      "rajdhani_semibold", fontSize, "Menus/assets/png/" + currencies.icon_race, height - currencyIcoMargin, 5, TextFormatAlign.CENTER, TextFormatVAlign.MIDDLE, true);
      payAmount.SetTextColor(0x04161D);
      // The cost starts as "0" until RefreshTimePanel sets the real amount.
      payAmount.SetText("0", 2000f);
      payAmount.X = _btnWithPlus.AnchorBounds.Width - payAmount.AnchorBounds.Width -_plusMargin * 0.5f;
      payAmount.Icon.Y = 8;
      _btnWithPlus.additionalContent.AddChild(payAmount);

      refreshLabel = new Textfield();
      // The label gets whatever width remains after the cost icon, the cost text measured for "0",
      // and the margin. The Squeeze anti-spill setting keeps longer translations inside that
      // width.
      refreshLabel.Width = _btnWithPlus.AnchorBounds.Width - payAmount.Icon.Width - payAmount.Label.Width - _plusMargin;
      refreshLabel.Height = _btnWithPlus.AnchorBounds.Height ;
      refreshLabel.FontSize = 35;
      refreshLabel.FontName = "rajdhani_semibold";
      refreshLabel.TextColor = 0x04161D;
      refreshLabel.AntiSpillType = AntiSpillType.Squeeze;
      refreshLabel.Align = TextFormatAlign.LEFT;
      refreshLabel.VAlign = TextFormatVAlign.MIDDLE;
      refreshLabel.Text = "menu.REFRESH_NOW".LocString();
      refreshLabel.X = 35;
      _btnWithPlus.additionalContent.AddChild(refreshLabel);

      return _btnWithPlus;
    }

    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      // A non-zero level passes the request to the next level with level reduced by one. Only
      // level 0 refers to this class's own fields.
      if (level != 0)
      {
        SetFastValueAtLevel(token, level - 1, value);
        return;
      }
      switch (token)
      {
        // Each token number equals the field's position in the fieldNames list plus one. Both
        // switches and that list must stay in the same order.
        case 1: _header = (ContainerControl)value; break;
        case 2: _refreshBox = (ContainerControl)value; break;
        case 3: _refreshLabelBox = (ContainerControl)value; break;
        case 4: _timeIco = (BitmapBase)value; break;
        case 5: _refreshCost = (TextWithIcon)value; break;
        case 6: _refreshTimelabel = (TextBase)value; break;
        case 7: _refreshNowlabel = (Textfield)value; break;
        case 8: _refreshButton = (FancyButton)value; break;
        case 9: _window = (TopBarWindow)value; break;
        case 10: _blocker = (RectangleSprite)value; break;
        case 11: _dustButton = (CurrencyButton)value; break;
        case 12: _eventDustButton = (CurrencyButton)value; break;
        case 13: _blueprintOffersContainer = (ContainerControl)value; break;
        case 14: _blueprintOfferList = (List<BlueprintOffer>)value; break;
        case 15: _shopComponent = (ShopComponent)value; break;
        case 16: _buyPopup = (BlueprintBuyWindow)value; break;
        case 17: _playerLevel = (int)value; break;
        case 18: _playerBridgeInstance = (PlayerProfileBridge)value; break;
        // Any token outside 1 to 18 at level 0 throws.
        default: throw new FastAccessException(token);
      }
    }

    object IFastAccess.GetFastValue(int token, int level)
    {
      if (level != 0)
      {
        return GetFastValueAtLevel(token, level - 1);
      }
      switch (token)
      {
        case 1: return _header;
        case 2: return _refreshBox;
        case 3: return _refreshLabelBox;
        case 4: return _timeIco;
        case 5: return _refreshCost;
        case 6: return _refreshTimelabel;
        case 7: return _refreshNowlabel;
        case 8: return _refreshButton;
        case 9: return _window;
        case 10: return _blocker;
        case 11: return _dustButton;
        case 12: return _eventDustButton;
        case 13: return _blueprintOffersContainer;
        case 14: return _blueprintOfferList;
        case 15: return _shopComponent;
        case 16: return _buyPopup;
        case 17: return _playerLevel;
        case 18: return _playerBridgeInstance;
        default: throw new FastAccessException(token);
      }
    }

    /// <summary>
    /// The method is synchronized, so concurrent first calls build the map only once.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected static int GetBlueprintShopMenuFastToken(FastTokenKey fastTokenKey, int level)
    {
      if (__FastAccessMap == null)
      {
        const string typeKey = "[UserInterface.dll]UserInterface.Menus.BlueprintShop.BlueprintShopMenu";
        string[] fieldNames = new string[]
        {
          "_header", "_refreshBox", "_refreshLabelBox", "_timeIco", "_refreshCost", "_refreshTimelabel",
          "_refreshNowlabel", "_refreshButton", "_window", "_blocker", "_dustButton", "_eventDustButton",
          "_blueprintOffersContainer", "_blueprintOfferList", "_shopComponent", "_buyPopup", "_playerLevel",
          "_playerBridgeInstance"
        };
        var map = new Dictionary<FastTokenKey, int>(18);
        for (int i = 0; i < fieldNames.Length; i++)
        {
          // Tokens start at 1, so _header gets 1 and _playerBridgeInstance gets 18.
          map[new FastTokenKey(typeKey, fieldNames[i])] = i + 1;
        }
        __FastAccessMap = map;
      }
      int token;
      if (__FastAccessMap.TryGetValue(fastTokenKey, out token))
      {
        // The level is packed into bits 24 and up. For example, _window at level 0 is 9, and at
        // level 1 it is 9 | (1 << 24) = 16777225.
        return token | (level << 24);
      }
      // Names not found in the map are looked up on MenuBase with the level increased by one,
      // which matches how SetFastValue and GetFastValue strip one level per step.
      return MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
    }
}
}
