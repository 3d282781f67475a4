/*
 * Fills a storage-upgrade purchase popup from one GameBundleItemData: it sets the title,
 * purchase-limit text, rebate and timer boxes, price button, a row of currency boxes and a grid of
 * bundle items. The grid's .ui template is picked either by name or by how many items there are.
 * Child controls are looked up by name under TopBarWindow.content on every access. In the shown
 * code TopBarWindow is assigned only through the fast-access setter, so it must be in place before
 * any child is read. Designer properties push their values into the view when set, and the
 * token-related ones rebuild the grid, but only once a bundle is present. Button clicks go both to
 * the callbacks passed to SetContent and to the base class events. The IFastAccess members map
 * numeric tokens to this class's fields and properties and hand unknown or higher-level tokens to
 * the base class.
 */
using Game;
using Game.Components.CRM;
using Game.Data;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace UserInterface.Popups.IAPBundlePopup
{
    /// <summary>
    /// Children below are found by name under TopBarWindow.content, so these names must match the
    /// nodes in the loaded layout; a node of another type comes back as null because of the as
    /// casts.
    /// </summary>
    [UIAsset("Menus/UITemplates/popup/crm/storage_upgrade_pack.ui")]
    
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\IAPSotrageUpgradePopup.cs", "", 23)]
    public class IAPSotrageUpgradePopup : IAPPopupContentBase, Ixtarex.Aspects.IFastAccess
    {
        
        /// <summary>
        /// Like every child property here, this runs a fresh GetChildByName on each read and caches
        /// nothing.
        /// </summary>
        private UserInterface.Controls.TextBase _title
        {
            get => TopBarWindow.content.GetChildByName("Title") as UserInterface.Controls.TextBase;
        }

        
        private UserInterface.Controls.TextBase _quantity
        {
            get => TopBarWindow.content.GetChildByName("QuantityLabel") as UserInterface.Controls.TextBase;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _infoButton
        {
            get => TopBarWindow.content.GetChildByName("InfoButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _purchaseButton
        {
            get => TopBarWindow.content.GetChildByName("PurchaseButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
        }

        
        private UserInterface.Controls.BitmapBase _charImage
        {
            get => TopBarWindow.content.GetChildByName("charImage") as UserInterface.Controls.BitmapBase;
        }

        
        private UserInterface.Controls.BitmapBase _bg
        {
            get => TopBarWindow.content.GetChildByName("Bg") as UserInterface.Controls.BitmapBase;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPResizableContainer _tokenDisplayContainer
        {
            get => TopBarWindow.content.GetChildByName("tokenDisplayContainer") as UserInterface.Popups.IAPBundlePopup.Component.IAPResizableContainer;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPTokenHorizontalLayout _currency
        {
            get => TopBarWindow.content.GetChildByName("currencyDisplayContainer") as UserInterface.Popups.IAPBundlePopup.Component.IAPTokenHorizontalLayout;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPRebateBox _rebateBox
        {
            get => TopBarWindow.content.GetChildByName("IAPRebateBox") as UserInterface.Popups.IAPBundlePopup.Component.IAPRebateBox;
        }

        
        private UserInterface.Popups.IAPBundlePopup.Component.IAPTimeBox _timeBox
        {
            get => TopBarWindow.content.GetChildByName("IAPTimeBox") as UserInterface.Popups.IAPBundlePopup.Component.IAPTimeBox;
        }

        
        private UserInterface.Controls.TextBase _earlyBuyLabel
        {
            get => TopBarWindow.content.GetChildByName("earlyBuyLabel") as UserInterface.Controls.TextBase;
        }

        
        private UserInterface.Controls.TextBase _purchaseLimit
        {
            get => TopBarWindow.content.GetChildByName("PurchaseLimit") as UserInterface.Controls.TextBase;
        }

        /// <summary>
        /// The 0.3 default is only stored; it reaches _bg only when the BgAlpha setter or
        /// fast-access token 13 runs.
        /// </summary>
        private float _bgAlpha = 0.3f;
        public float BgAlpha
        {
            get
            {
                return _bgAlpha;
            }

            set
            {
                _bgAlpha = value; 
                _bg.Alpha = _bgAlpha;
            }
        }

        /// <summary>
        /// -1 means no limit, and CreateTokenContainer then sizes by the real item count. Any other
        /// value replaces that count when picking a template, and it is also passed to the token
        /// container.
        /// </summary>
        private int _tokenLimit = -1;
        public int TokenLimit
        {
            get
            {
                return _tokenLimit;
            }

            set
            {
                _tokenLimit = value; 
                RefreshTokenDisplay();
            }
        }

        private string _bgImagepath;
        public string BgImagepath
        {
            get
            {
                return _bgImagepath;
            }

            set
            {
                _bgImagepath = value; 
                // Setting null still yields the bare folder prefix, because string concatenation
                // treats null as empty.
                _bg.Img = "Menus/assets/png/" + _bgImagepath;
                
            }
        }

        private string _charImagepath;
        public string CharImagepath
        {
            get
            {
                return _charImagepath;
            }

            set
            {
                _charImagepath = value; 
                _charImage.Img = "Menus/assets/png/" + _charImagepath;
            }
        }

        /// <summary>
        /// Empty means the grid template is chosen by item count. Otherwise this is the file name,
        /// without ".ui", of a template under storage_token_display.
        /// </summary>
        private string _tokenDisplayTemplate = "";
        public string TokenDisplayTemplate
        {
            get
            {
                return _tokenDisplayTemplate;
            }
            set
            {
                _tokenDisplayTemplate = value;
                RefreshTokenDisplay();
            }
        }

        /// <summary>
        /// When true, every bundle item, currencies included, goes into the token grid and all
        /// currency boxes are hidden.
        /// </summary>
        private bool _displayCurrencyInTokenBox = false;
        public bool DisplayCurrencyInTokenBox
        {
            get
            {
                return _displayCurrencyInTokenBox;
            }

            set
            {
                _displayCurrencyInTokenBox = value;
                RefreshTokenDisplay();
            }
        }

        /// <summary>
        /// When true, the separate quantity label is hidden and the flag is passed to the token
        /// container instead.
        /// </summary>
        private bool _displayQuantityOnToken = false;
        public bool DisplayQuantityOnToken
        {
            get
            {
                return _displayQuantityOnToken;
            }

            set
            {
                _displayQuantityOnToken = value;
                RefreshTokenDisplay();
            }
        }

        /// <summary>
        /// Every child lookup dereferences this window. No code shown here sets it except
        /// fast-access token 12.
        /// </summary>
        private TopBarWindow TopBarWindow;

        private IAPTokenRowContainer _tokenContainer;
        /// <summary>
        /// Rebuilt by RefreshTokenDisplay. SetContent reads it afterwards to fill the quantity
        /// label.
        /// </summary>
        private List<BundleItem> _tokenList;
        private Action<GameItemData> _onBuy;
        private Action<GameBundleItemData> _onInfo;
        /// <summary>
        /// Reads and writes the base class's _data field, so assigning here replaces whatever
        /// base.SetContent stored there.
        /// </summary>
        private GameBundleItemData gameBundle { get { return _data; } set { _data = value; } }

        public IAPSotrageUpgradePopup()
        {
        }

        /// <summary>
        /// Only the first bundle is used, and an empty list makes dataList[0] throw. Passing null
        /// callbacks means clicks raise only the base events.
        /// </summary>
        public override void SetContent(List<GameBundleItemData> dataList)
        {
            base.SetContent(dataList);
            gameBundle = dataList[0];
            SetContent(gameBundle, null, null);
        }

        /// <summary>
        /// The order matters: the rebate box must be filled before _earlyBuyLabel reads its
        /// HasTime, and the quantity label needs _tokenList, which RefreshTokenDisplay fills.
        /// </summary>
        public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
            base.SetContent(data, onBuy, onInfo);
            this._onBuy = onBuy;
            this._onInfo = onInfo;
            gameBundle = data as GameBundleItemData;
            // Cleared first so a popup reused for a bundle with no Remaining value does not keep
            // the old limit text.
            _purchaseLimit.Text = "";
            if (data.Remaining != null)
            {
                _purchaseLimit.Text = LocStringExtensions.LocString("menu.IAP_ONLY_LEFT", new object[] { data.Remaining });
            }
            // The window's own title is blanked; the bundle name goes into the _title control
            // instead.
            TopBarWindow.SetTitle("");
            
            LocalizationComponent locSys = GameDll.World.GetGlobalComponent<LocalizationComponent>();
            // ApplyIdealFont is applied to the bundle name before it is shown.
            _title.Text = locSys.ApplyIdealFont(gameBundle.Name);
            _rebateBox.SetContent(gameBundle);
            _earlyBuyLabel.Visible = _rebateBox.HasTime;
            _purchaseButton.SetPriceOnButton(gameBundle, true);
            _timeBox.SetContent(gameBundle);
            SetCurrencies();
            RefreshTokenDisplay();

            // Shows the first grid item's quantity, for example a first item with quantity 5 gives
            // "X5". The label is hidden when quantities sit on the tokens or the grid is empty.
            _quantity.Visible = !DisplayQuantityOnToken;
            if (_tokenList.Count != 0)
            {
                _quantity.Text = "X" + _tokenList[0].Quantity;
            }
            else
            {
                _quantity.Visible = false;
            }
        }

        /// <summary>
        /// Walks children named currency0, currency1 and so on until a lookup returns no
        /// IAPCurrencyBox, and box i shows the i-th currency item. For example, 2 currencies and 4
        /// boxes leave boxes 0 and 1 visible and boxes 2 and 3 hidden. The whole step is skipped
        /// when the container is absent.
        /// </summary>
        private void SetCurrencies()
        {
            List<BundleItem> currencies = gameBundle.Items.Where(bi => bi.Token.Type == Token.EType.Currency).ToList();                       
            if (_currency != null)
            {
                int i = 0;
                IAPCurrencyBox box = _currency.GetChildByName("currency" + i) as IAPCurrencyBox;
                while (box != null)
                {
                    if (!DisplayCurrencyInTokenBox)
                    {
                        if (currencies.Count > i)
                        {
                            box.Visible = true;
                            box.SetContent(currencies[i]);
                        }
                        else
                        {
                            box.Visible = false;
                        }
                    }
                    else
                    {
                        box.Visible = false;
                    }
                    i++;
                    box = _currency.GetChildByName("currency" + i) as IAPCurrencyBox;
                }
                // Runs after all visibility changes so the layout accounts for which boxes are now
                // shown.
                _currency.UpdateLayout();
            }
        }

        /// <summary>
        /// Called by SetContent and by the token-related setters. Until a bundle is set it returns
        /// at once, so designer values written earlier only take effect on the next SetContent.
        /// </summary>
        private void RefreshTokenDisplay()
        {
            if (gameBundle == null)
            {
                return;
            }
            if (DisplayCurrencyInTokenBox)
            {
                _tokenList = gameBundle.Items.ToList();
            }
            else
            {
                // In this mode only a third currency, at index 2, joins the grid, appended after
                // the non-currency items. For example, items [currency A, currency B, currency C,
                // shelf] give the list [shelf, currency C].
                List<BundleItem> currencies = gameBundle.Items.Where(bi => bi.Token.Type == Token.EType.Currency).ToList();
                _tokenList = gameBundle.Items.Where(bi => !(bi.Token.Type == Token.EType.Currency)).ToList();
                if (currencies.Count >= 3)
                    _tokenList.Add(currencies[2]);
            }

            // A new container is built on every refresh, discarding the previous one.
            CreateTokenContainer();
            _tokenContainer?.SetContent(_tokenList, this.DisplayQuantityOnToken, _tokenLimit);
        }

        /// <summary>
        /// Picks the template from the item count, or from _tokenLimit when that is not -1. Counts
        /// map as 1 to display_1, 2 to display_2, 3 or 4 to display_4, and everything else, 0
        /// included, to display_6. For example, 5 items with a limit of 2 choose display_2.
        /// </summary>
        private void CreateTokenContainer()
        {
            string path = "";
            // Old grids are removed first, so repeated refreshes do not stack containers.
            _tokenDisplayContainer.RemoveAllChildren();
            int tokenCount = _tokenList.Count;
            if (!(_tokenLimit == -1))
            {
                tokenCount = _tokenLimit;
            }
            // A named template overrides the count-based choice entirely.
            if (_tokenDisplayTemplate != "")
            {
                path = "Menus/UITemplates/iap/storage_token_display/" + _tokenDisplayTemplate + ".ui";
            }
            else
            {
                switch (tokenCount)
                {
                    case 1:
                        path = "Menus/UITemplates/iap/storage_token_display/token_display_1.ui";
                        break;
                    case 2:
                        path = "Menus/UITemplates/iap/storage_token_display/token_display_2.ui";
                        break;
                    case 3:
                    case 4:
                        path = "Menus/UITemplates/iap/storage_token_display/token_display_4.ui";
                        break;
                    case 5:
                    case 6:
                        path = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
                        break;
                    default:
                        path = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
                        break;
                }
            }
            
            _tokenContainer = DisplayObject.CreateFromFile(path) as IAPTokenRowContainer;
            _tokenDisplayContainer.AddChild(_tokenContainer);
            // The new grid is sized to the display area's anchor bounds.
            _tokenContainer.ContainerWidth = _tokenDisplayContainer.AnchorBounds.Width;
            _tokenContainer.ContainerHeight = _tokenDisplayContainer.AnchorBounds.Height;
        }

        /// <summary>
        /// Sizes the popup to the window and subscribes the button handlers. Destroy removes the
        /// same handlers, so repeated Init and Destroy cycles do not pile them up.
        /// </summary>
        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);
            // AnchorBounds is set at origin 0,0 with the window's width and height.
            AnchorBounds = new Rectangle(0f, 0f, TopBarWindow.AnchorBounds.Width, TopBarWindow.AnchorBounds.Height);
            _purchaseButton.onClick += this.OnPurchase;
            _infoButton.onClick += this.OnInfo;
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);
            _purchaseButton.onClick -= this.OnPurchase;
            _infoButton.onClick -= this.OnInfo;
        }

        /// <summary>
        /// Raises the base event first and then the callback given to SetContent. OnPurchase uses
        /// the opposite order.
        /// </summary>
        private void OnInfo()
        {
            this.OnInfoClick?.Invoke(gameBundle);
            _onInfo?.Invoke(gameBundle);
        }

        private void OnPurchase()
        {
            _onBuy?.Invoke(gameBundle);
            OnPurchaseClick?.Invoke(gameBundle);
        }

        /// <summary>
        /// The base class gets its close button from the window, so closing also depends on
        /// TopBarWindow being set.
        /// </summary>
        protected override FancyButton GetCloseButton()
        {
            return TopBarWindow.closeButton;
        }

        private void InitializeEvents()
        {
        }      

        /// <summary>
        /// A nonzero level passes the write one class up with level minus one. Tokens 1 to 12 write
        /// fields directly with no view update, while 13 to 19 go through the property setters and
        /// their side effects. Tokens 20 to 31 are the getter-only child lookups, so writing them
        /// does nothing, and any other token throws FastAccessException.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value){if(level != 0) base.SetFastValueAtLevel(token, level - 1, value); else switch(token){ case 20: break; case 21: break; case 22: break; case 23: break; case 24: break; case 25: break; case 26: break; case 27: break; case 28: break; case 29: break; case 30: break; case 31: break; case 1: _bgAlpha = (float)value; break; case 2: _tokenLimit = (int)value; break; case 3: _bgImagepath = (string)value; break; case 4: _charImagepath = (string)value; break; case 5: _tokenDisplayTemplate = (string)value; break; case 6: _displayCurrencyInTokenBox = (bool)value; break; case 7: _displayQuantityOnToken = (bool)value; break; case 8: _tokenContainer = (IAPTokenRowContainer)value; break; case 9: _tokenList = (List<BundleItem>)value; break; case 10: _onBuy = (Action<GameItemData>)value; break; case 11: _onInfo = (Action<GameBundleItemData>)value; break; case 12: TopBarWindow = (TopBarWindow)value; break; case 13: BgAlpha = (float)value; break; case 14: TokenLimit = (int)value; break; case 15: BgImagepath = (string)value; break; case 16: CharImagepath = (string)value; break; case 17: TokenDisplayTemplate = (string)value; break; case 18: DisplayCurrencyInTokenBox = (bool)value; break; case 19: DisplayQuantityOnToken = (bool)value; break; default: throw new FastAccessException(token);}}
        /// <summary>
        /// Mirrors SetFastValue: a nonzero level defers to the base class, and tokens 20 to 31
        /// perform a live child lookup.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level){return level != 0 ? base.GetFastValueAtLevel(token, level - 1) : token switch {   20 => _title,    21 => _quantity,    22 => _infoButton,    23 => _purchaseButton,    24 => _charImage,    25 => _bg,    26 => _tokenDisplayContainer,    27 => _currency,    28 => _rebateBox,    29 => _timeBox,    30 => _earlyBuyLabel,    31 => _purchaseLimit,    1 => _bgAlpha,    2 => _tokenLimit,    3 => _bgImagepath,    4 => _charImagepath,    5 => _tokenDisplayTemplate,    6 => _displayCurrencyInTokenBox,    7 => _displayQuantityOnToken,    8 => _tokenContainer,    9 => _tokenList,    10 => _onBuy,    11 => _onInfo,    12 => TopBarWindow,    13 => BgAlpha,    14 => TokenLimit,    15 => BgImagepath,    16 => CharImagepath,    17 => TokenDisplayTemplate,    18 => DisplayCurrencyInTokenBox,    19 => DisplayQuantityOnToken,    _ => throw new FastAccessException(token)};}
        /// <summary>
        /// Built lazily on the first GetFastToken call and keyed by assembly-qualified class name
        /// plus member name.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
                        
        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy map build runs once. A
        /// member found here returns its token with the level in bits 24 and up, for example
        /// _tokenLimit at level 1 gives 2 | (1 &lt;&lt; 24) = 16777218. Otherwise the lookup moves
        /// to IAPPopupContentBase with level plus one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level){if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(31){{new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_bgAlpha"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_tokenLimit"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_bgImagepath"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_charImagepath"), 4}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_tokenDisplayTemplate"), 5}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_displayCurrencyInTokenBox"), 6}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_displayQuantityOnToken"), 7}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_tokenContainer"), 8}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_tokenList"), 9}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_onBuy"), 10}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_onInfo"), 11}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "TopBarWindow"), 12}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "BgAlpha"), 13}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "TokenLimit"), 14}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "BgImagepath"), 15}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "CharImagepath"), 16}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "TokenDisplayTemplate"), 17}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "DisplayCurrencyInTokenBox"), 18}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "DisplayQuantityOnToken"), 19}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_title"), 20}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_quantity"), 21}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_infoButton"), 22}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_purchaseButton"), 23}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_charImage"), 24}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_bg"), 25}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_tokenDisplayContainer"), 26}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_currency"), 27}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_rebateBox"), 28}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_timeBox"), 29}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_earlyBuyLabel"), 30}, {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPSotrageUpgradePopup", "_purchaseLimit"), 31}};if(!__FastAccessMap.TryGetValue(fastTokenKey, out var token)) token = IAPPopupContentBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= level << 24; return token;}
    }
}
